/*
 * Draws a push button into a Canvas image. Each text change calls renew, which clears the client
 * area to a translucent colour and paints a raised bevel, or a sunken one when mIsDownColor is
 * set. It then draws the text centred, passing it through PF.GetBitmap and PF.GetGrayScale and
 * blending it in opaque black with drawAlpha.
 */
using System.Drawing;

namespace IxtaDor
{
    public class Button : Canvas
    {
        /// <summary>
        /// Read only when a Button is constructed, so changing them affects only Buttons created
        /// afterwards.
        /// </summary>
        public static int WIDTH = 64;
        public static int HEIGHT = 32;

        protected string mText;
        protected bool mIsMouseDown;
        protected bool mIsMouseContains;
        protected bool mIsDownColor;
        public Button() : base(WIDTH, HEIGHT)
        {
        }
        public string Text
        {
            get { return mText; }
            set { setText(value); }
        }
        public void setText(string value)
        {
            mText = value;
            renew();
        }
        protected virtual void drawText()
        {
            if (mText == null) { return; }
            var bitmap = PF.GetBitmap(mText, Font);
            var gray = PF.GetGrayScale(bitmap);
            // Centring example: a 64-wide button with a 40-wide bitmap gives x 12. In the pressed
            // state the text moves one pixel right and down to follow the sunken bevel.
            var x = (mWidth - bitmap.Width) / 2.0f;
            var y = (mHeight - bitmap.Height) / 2.0f;
            if (mIsDownColor)
            {
                x = x + 1.0f;
                y = y + 1.0f;
            }
            drawAlpha((int)x, (int)y, gray, bitmap.Width, 0xFF000000);
        }
        protected virtual void renew()
        {
            clear(0xAA000000);
            if (mIsDownColor)
            {
                // Pressed look: only darker top and left edges with no light lines, and the face
                // starts one pixel further in.
                drawRect(1, 1, (int)(mWidth - 2), 1, 0xFF888888);
                drawRect(1, 2, 1, (int)(mHeight - 3), 0xFF999999);
                fillRect(2, 2, (int)(mWidth - 3), (int)(mHeight - 3), 0xFFDDDDDD);
            }
            else
            {
                drawRect(1, 1, (int)(mWidth - 2), 1, 0xFFFFFFFF);
                drawRect(2, 2, (int)(mWidth - 4), 1, 0xFFFFFFFF);
                drawRect(1, 2, 1, (int)(mHeight - 3), 0xFFEEEEEE);
                drawRect(2, 3, 1, (int)(mHeight - 5), 0xFFEEEEEE);
                drawRect((int)(mWidth - 3), 3, 1, (int)(mHeight - 5), 0xFF999999);
                drawRect((int)(mWidth - 2), 2, 1, (int)(mHeight - 3), 0xFF999999);
                drawRect(3, (int)(mHeight - 3), (int)(mWidth - 6), 1, 0xFF888888);
                drawRect(2, (int)(mHeight - 2), (int)(mWidth - 4), 1, 0xFF888888);
                fillRect(3, 3, (int)(mWidth - 6), (int)(mHeight - 6), 0xFFDDDDDD);
            }
            drawText();
        }
    }
}
