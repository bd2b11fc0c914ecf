/*
 * Keeps a CPU copy of a texture's pixels and uploads the whole buffer again after every clear or
 * setPixel. The buffer and texture sides are 1 shifted by UT.Digit2 of the picture size, and the
 * texture coordinates map only the picture's width×height part onto the rectangle.
 */
namespace IxtaDor {
    using Drawing = System.Drawing;
    using System.Windows.Forms;

    public class PriPicture : PriRect {
        public ushort mCX = 0;
        public ushort mCY = 0;
        private uint[] mTexImg;
        private int mTexWidth;
        private int mTexHeight;
        private int mPicWidth;
        private int mPicHeight;

        public PriPicture(int width, int height) {
            this.Width = width;
            this.Height = height;
            mPicWidth = width;
            mPicHeight = height;
            mTexWidth = (1 << UT.Digit2(width));
            mTexHeight = (1 << UT.Digit2(height));
            mTexImg = new uint[mTexWidth * mTexHeight];
            renewTexture(mTexWidth, mTexHeight);
            texSubImage2D();
            this.setTexCoord(0, 0, 0, ((float)width / mTexWidth), ((float)height / mTexHeight));
        }
        /// <summary>
        /// Fills the whole texture-sized buffer, including any area beyond the picture's own width
        /// and height.
        /// </summary>
        public void clear(uint abgr8888) {
            for (int j = 0; (j < mTexHeight); j++) {
                for (int i = 0; (i < mTexWidth); i++) {
                    mTexImg[((j * mTexWidth) + i)] = abgr8888;
                }
            }
            texSubImage2D();
        }
        /// <summary>
        /// Sets the cursor used by setPixel(uint); writes do not advance it.
        /// </summary>
        public void locate(ushort x, ushort y) {
            this.mCX = x;
            this.mCY = y;
        }
        public void setPixel(uint abgr8888, int x, int y) {
            // The row stride is the texture width, not the picture width.
            mTexImg[((y * mTexWidth) + x)] = abgr8888;
            texSubImage2D();
        }

        public void setPixel(uint abgr8888) {
            mTexImg[((mCY * mTexWidth) + mCX)] = abgr8888;
            texSubImage2D();
        }
        public void texSubImage2D() {
            mTexture.bind();
            mTexture.texSubImage2D<uint>(0, 0, mTexWidth, mTexHeight, mTexImg);
        }
    }
}
