/*
 * Builds a linearly filtered texture fsize·16 wide and fsize high holding the full-width digits
 * 0–9 and then full-width spaces, in colours fc and bc.
 */
using System.Drawing;

//数字の３桁の数を作る（全角）

namespace MELVOTRO
{
    public class TexIntZ : MELVOTRO.Texture
    {
        public TexIntZ(int fsize, uint fc, uint bc) : base(fsize * 16, fsize)
        {
            GL.texParameterFilter(GL.filter.LINEAR);
            Color color1, color2;
            color2 = Color.FromArgb((int)bc);
            color1 = Color.FromArgb((int)fc);
            GL.texSubImage2D(0, 0, WL.getBitmap("０１２３４５６７８９　　　　　　", (float)fsize, color1, color2));
        }
    }
}
