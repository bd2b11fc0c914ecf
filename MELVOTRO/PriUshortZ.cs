//３桁の数を文字表示するプリミティブ
//テクスチャ生成用の文字列は全角を使用
//文字０１２３４５６７８９の順に並べる

namespace MELVOTRO
{
    public partial class PriUshortZ : MELVOTRO.PrimitiveEx
    {
        public PriUshortZ(float x, float y, float width, float height, uint fc, uint bc) : this(x,y,3,width,height, fc, bc, true){}

        private float mWidth;
        private float mHeight;

        private int mKeta;
        private bool mZenkaku;

        /// <summary>
        /// Glyphs are rendered at height × mTexMag pixels, so the digit texture is drawn smaller
        /// than it was rendered. Being static, a change here affects only textures built
        /// afterwards.
        /// </summary>
        public static float mTexMag = 3;

        public PriUshortZ(float x, float y, byte keta, float width, float height, uint fc, uint bc, bool zenkaku)
        {
            mKeta = keta;
            mWidth = width;
            mZenkaku = zenkaku;

            createBufTCN(true, false, false);
            bufferDataRect(keta);
            // Half-width digits get half the given per-digit width, e.g. 24 instead of 48.
            if(!mZenkaku) mWidth /= 2;
            // Every digit quad starts on the first glyph, and each glyph spans one sixteenth of
            // the texture width.
            for (int i = 0; i < keta; i++) setRect(i, x + i * mWidth, y, mWidth, height, 0.0f, 0.0f, 0.0625f, 1.0f);
            MELVOTRO.Texture tc = null;
            if (mZenkaku)
            {
                tc = new TexIntZ((int)(height * mTexMag) , fc, bc);
            }
            else
            {
                tc = new TexIntH((int)(height * mTexMag), fc, bc);
            }
            mTexID = tc.mID;
        }
        public PriUshortZ(float x, float y, byte keta, float height, uint fc, uint bc, bool zenkaku)
        {
            mKeta = keta;
            mZenkaku = zenkaku;

            createBufTCN(true, false, false);
            bufferDataRect(keta);
            // Cells here are square, or half as wide as tall when half-width.
            mWidth = height;
            if (!mZenkaku) mWidth /= 2;
            for (int i = 0; i < keta; i++) setRect(i, x + i * mWidth, y, mWidth, height, 0.0f, 0.0f, 0.0625f, 1.0f);
            MELVOTRO.Texture tc = null;
            if (mZenkaku)
            {
                tc = new TexIntZ((int)(height * mTexMag), fc, bc);
            }
            else
            {
                tc = new TexIntH((int)(height * mTexMag), fc, bc);
            }
            mTexID = tc.mID;
        }
        public PriUshortZ(float x, float y, byte keta, float height, uint fc, uint bc) : this(x, y, keta, height, fc, bc, true){
        }
        public PriUshortZ(float x, float y, byte keta, float height) : this(x, y, keta, height, 0xffffffff, 0x0) { }

        /// <summary>
        /// Glyph n starts at u = n/16. n is expected to be 0–9, the positions of the digits in the
        /// texture string.
        /// </summary>
        public void setNum(byte idx, byte n)
        {
            setRectTXYWH(idx, ((float)n)/16.0f, 0, 0.0625f, 1.0f);
        }
        public void setPXY(float px, float py)
        {
            for (int i = 0; i < mKeta; i++)
            {
                setRectPXY(i, px, py);
                // Cells stay adjacent because each is placed one cell width further right.
                px += mWidth;
            }
        }
        /// <summary>
        /// Digits fill from the rightmost cell, so leading cells show 0. With keta 3, 42 shows as
        /// 042, and 1234 shows as 234 because higher digits are dropped.
        /// </summary>
        public void setVal(ushort val)
        {
            for (int i = mKeta - 1; i >= 0; i--)
            {
                setNum((byte)i, (byte)(val%10));
                val /= 10;
            }
        }
    }
}
