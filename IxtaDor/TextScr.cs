/*
 * A control whose primitive is a single textured rect with its own Texture of the given size.
 * Pixels reach that texture only through the texSubImage2D overloads, which forward generic arrays
 * or an ArrayBuffer straight to it. setPosition moves or resizes the rect.
 */
namespace IxtaDor
{
    public class TextScr : Control
    {
        public TextScr(ushort width, ushort height)
        {
            mPri = new Primitive(GU.Format.T2F_V3F);
            mPri.createRect(0, 0, 0, width, height, 0);
            mPri.mTexture = new Texture(); mPri.mTexture.renew(width, height);
            // Texture coordinates run from 0 to 1, so the whole texture maps onto the rect, and
            // nearest filtering is requested.
            mPri.setRect2(GU.BufType.TEXCOORD, 0, 0, 0, 1, 1);
            GU.TexParameterFilter(GU.NEAREST);
        }
        public Texture Tex { get { return mPri.mTexture; } }
        public void setPosition(float x, float y, float z,
                                float width, float height)
        {
            mPri.setPosition(0, x, y, z, width, height);
        }
        public void texSubImage2D<T>(int x, int y, int width, int height,
                                     T[] pixels)
        {
            mPri.mTexture.texSubImage2D(x, y, width, height, pixels);
        }
        public void texSubImage2D(int x, int y, int width, int height,
                                  ArrayBuffer pixels)
        {
            mPri.mTexture.texSubImage2D(x, y, width, height, pixels);
        }
    }
}
