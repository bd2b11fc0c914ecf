/*
 * Renders a string to a bitmap with a System.Drawing font and uploads it as a texture on a
 * rectangle. The rectangle is sized as the bitmap size divided by Mag, so a 40×16 bitmap at Mag 2
 * shows as 20×8.
 */
namespace IxtaDor {
    using Drawing = System.Drawing;

    public class PriLabel : PriRect {
        private float mMag = 1f;
        private string mText;
        private Drawing.Font mFont;
        private int mImageWidth;
        private int mImageHeight;
        private void renewWH() {
            this.Width = this.mImageWidth / this.mMag;
            this.Height = this.mImageHeight / this.mMag;
        }
        /// <summary>
        /// Changing Mag re-derives the size from the last bitmap, so it takes effect without
        /// re-rendering the text.
        /// </summary>
        public float Mag {
            get {
                return this.mMag;
            }
            set {
                this.mMag = value;
                this.renewWH();
            }
        }

        public string Text {
            get {
                return this.mText;
            }
            set {
                var text = this.mText = value;
                // An empty string only zeroes the width; the previous texture stays in place.
                if (text.Length == 0) {
                    this.Width = 0;
                } else {
                    var image = PF.GetNImageLF(text, mFont);
                    int wt, ht;
                    this.mImageWidth = image.Width;
                    this.mImageHeight = image.Height;
                    this.renewWH();
                    // Each texture side is 1 shifted left by UT.Digit2 of the bitmap side; the
                    // texture coordinates then cover only the bitmap's share of the texture.
                    wt = 1 << UT.Digit2(image.Width);
                    ht = 1 << UT.Digit2(image.Height);
                    this.renewTexture(wt, ht);
                    mTexture.texSubImage2D<uint>(0, 0, image.Width, image.Height, PF.GetABGR8888FromGrayScale(PF.GetGrayScale(image)));
                    this.setTexCoord(0, 0, 0, (float)image.Width / mTexture.Width, (float)image.Height / mTexture.Height);
                }
            }
        }
        public PriLabel(Drawing.Font font) {
            this.mFont = font;
        }

        public PriLabel(int fontsize) {
            this.mFont = PF.GetFont(fontsize);
        }
    }
}
