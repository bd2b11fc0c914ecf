/*
 * Builds its look as a new TURawImage on each renew: a translucent edge, a raised bevel, a light
 * face and the centred text. The image is then passed to the primitive through setRawImage. The
 * Font and Text setters each call renew, so every change redraws the whole image. Unlike Button,
 * it creates a new image each time instead of drawing into a Canvas.
 */
using System.Drawing;

namespace IxtaDor
{
    public class TextBox : Control
    {
        public static int DEPTH = 32;
        public static int WIDTH = 64;
        public static int HEIGHT = 32;

        private Font mFont;
        private int mDepth;
        protected string mText;
        public TextBox()
        {
            mDepth = DEPTH;
            // mWidth and mHeight are still zero here, so the rect takes the sizes they are set to
            // afterwards.
            mPri = Primitive.CreateRect(GU.Format.T2F_C4UB_V3F, 0, 0, 0,
                                        WIDTH, HEIGHT);
            mPri.renewColor(0xEEFFFFFF);
            mWidth = WIDTH;
            mHeight = HEIGHT;
            renew();
        }
        public Font Font
        {
            get { return getFont(); }
            set { setFont(value); }
        }
        public string Text
        {
            get { return mText; }
            set { setText(value); }
        }
        public virtual TURawImage getRawImage()
        {
            TURawImage image = null;
            // The image is sized to the control at that moment, which is 64 by 32 at depth 32 with
            // the defaults.
            image = new TURawImage((int)mWidth, (int)mHeight, mDepth);
            image.drawRect(0, 0, (int)mWidth, (int)mHeight, 0xAA000000);
            // These one-pixel rects form a two-pixel bevel, white and light grey on the top and
            // left and darker greys on the right and bottom.
            image.drawRect(1, 1, (int)(mWidth - 2), 1, 0xFFFFFFFF);
            image.drawRect(2, 2, (int)(mWidth - 4), 1, 0xFFFFFFFF);
            image.drawRect(1, 2, 1, (int)(mHeight - 3), 0xFFEEEEEE);
            image.drawRect(2, 3, 1, (int)(mHeight - 5), 0xFFEEEEEE);
            image.drawRect((int)(mWidth - 3), 3, 1, (int)(mHeight - 5), 0xFFCCCCCC);
            image.drawRect((int)(mWidth - 2), 2, 1, (int)(mHeight - 3), 0xFFCCCCCC);
            image.drawRect(3, (int)(mHeight - 3), (int)(mWidth - 6), 1, 0xFFBBBBBB);
            image.drawRect(2, (int)(mHeight - 2), (int)(mWidth - 4), 1, 0xFFBBBBBB);
            image.fillRect(3, 3, (int)(mWidth - 6), (int)(mHeight - 6), 0xFFDDDDDD);
            drawText(image);
            return image;
        }
        public Font getFont()
        {
            return mFont;
        }
        public void renew()
        {
            mPri.setRawImage(getRawImage());
        }
        public void setFont(Font font)
        {
            mFont = font;
            renew();
        }
        public void setText(string value)
        {
            mText = value;
            renew();
        }
        protected virtual void drawText(TURawImage turi)
        {
            if (mText == null) { return; }
            var bitmap = PF.GetBitmap(mText, Font);
            var gray = PF.GetGrayScale(bitmap);
            // Centring example: a 64x32 box with a 30x12 bitmap places the text at 17, 10.
            turi.drawAlpha((int)((mWidth - bitmap.Width) / 2.0f),
                           (int)((mHeight - bitmap.Height) / 2.0f),
                           gray, bitmap.Width, 0xFF000000);

        }
    }
}
