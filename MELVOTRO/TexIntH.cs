/*
 * Builds a linearly filtered texture fsize·8 wide and fsize high holding the half-width digits 0–9
 * and a space, in colours fc and bc.
 */
using System.Drawing;

//数字の３桁の数を作る（半角）

namespace MELVOTRO
{
    public class TexIntH : MELVOTRO.Texture
    {
        public TexIntH(int fsize, uint fc, uint bc) : base(fsize * 8, fsize)
        {
            GL.texParameterFilter(GL.filter.LINEAR);
            Color color1, color2;
            color2 = Color.FromArgb((int)bc);
            color1 = Color.FromArgb((int)fc);
            GL.texSubImage2D(0, 0, WL.getBitmap("0123456789 ", (float)fsize, color1, color2));
        }
    }
}
