/*
 * Gives a control a pixel image (TURawImage) that is sent to its primitive as the texture when it
 * is drawn. Every drawing call offsets its coordinates by getPBM, the sum of padding, border width
 * and margin, so callers work in client coordinates, and every drawing call sets mRepaint. draw
 * calls checkRepaint, which re-sends the image only when something has changed. Each style setter
 * rebuilds the frame through renewPBM, which starts by clearing the whole image to the fore
 * colour, so calling a setter wipes anything drawn earlier.
 */
using System.Drawing;

namespace IxtaDor
{
    public class Canvas : Control
    {
        public static int DEPTH = 32;
        private TURawImage mTURI;
        private uint mForeColor;
        private uint mBorderColor;
        private uint mBorderBColor;
        private float mPadding;
        private float mBorderWidth;
        private float mBorderBWidth;
        private float mMargin;
        private Font mFont;
        /// <summary>
        /// Starts true so that the first draw uploads the image even if nothing has been drawn yet.
        /// </summary>
        private bool mRepaint = true;
        /// <summary>
        /// The Control base creates a textured, coloured rect at 0,0, and the image matches the
        /// control size in pixels.
        /// </summary>
        public Canvas(int width, int height, int depth)
            : base(0, 0, width, height, GU.Format.T2F_C4UB_V3F)
        {
            mTURI = new TURawImage(width, height, depth);
            setBackColor(0xFFFFFFFF);
        }
        public Canvas(int width, int height) : this(width, height, DEPTH)
        {
        }
        public Font Font
        {
            get { return getFont(); }
            set { setFont(value); }
        }
        public int Depth
        {
            get { return mTURI.Depth; }
        }
        /// <summary>
        /// Fills only the client area, starting getPBM in from each edge, so the frame from
        /// renewPBM stays. Alpha test is pushed off for the fill and popped back afterwards.
        /// </summary>
        public void clear(uint val)
        {
            mTURI.pushAlphaTest(false);
            mTURI.fillRect((int)getPBM(), (int)getPBM(),
                           getClientWidth(), getClientHeight(), val);
            mTURI.popAlphaTest();
            mRepaint = true;
        }
        public void clear()
        {
            clear(0);
        }
        public override void draw()
        {
            checkRepaint();
            base.draw();
        }
        public void drawAlpha(int x, int y, byte[] buf, int stride,
                              uint abgr, int width, int height)
        {
            mTURI.drawAlpha((int)toCX(x), (int)toCY(y),
                               buf, stride, abgr, width, height);
            mRepaint = true;
        }

        public void drawAlpha(int x, int y, byte[] buf, int stride, uint abgr)
        {
            mTURI.drawAlpha((int)toCX(x), (int)toCY(y),
                               buf, stride, abgr);
            mRepaint = true;
        }
        public void drawLine(int x1, int y1, int x2, int y2, uint abgr,
                             int width)
        {
            mTURI.drawLine((int)toCX(x1), (int)toCY(y1),
                            (int)toCX(x2), (int)toCY(y2), abgr, width);
            mRepaint = true;
        }
        public void drawLine(int x1, int y1, int x2, int y2, uint abgr)
        {
            drawLine(x1, y1, x2, y2, abgr, 1);
        }
        public void drawRect(int x, int y, int width, int height, uint abgr)
        {
            mTURI.drawRect((int)toCX(x), (int)toCY(y), width, height, abgr);
            mRepaint = true;
        }
        public void drawString(string s, int x, int y, uint abgr, Font font)
        {
            mTURI.drawString(s, (int)toCX(x), (int)toCY(y), abgr, font);
            mRepaint = true;
        }
        public void fill(int x, int y, uint abgr)
        {
            mTURI.fill((int)toCX(x), (int)toCY(y), abgr);
            mRepaint = true;
        }
        public void fillRect(int x, int y, int width, int height, uint abgr)
        {
            mTURI.fillRect((int)toCX(x), (int)toCY(y), width, height, abgr);
            mRepaint = true;
        }
        public float getClientX()
        {
            return mX + getPBM();
        }
        public float getClientY()
        {
            return mY + getPBM();
        }
        /// <summary>
        /// Control width minus the inset on both sides. For example, width 64 with a PBM of 3 gives
        /// 58.
        /// </summary>
        public int getClientWidth()
        {
            return (int)(mWidth - getPBM() * 2);
        }
        public int getClientHeight()
        {
            return (int)(mHeight - getPBM() * 2);
        }
        public Font getFont()
        {
            return mFont;
        }
        /// <summary>
        /// Inset from the control edge to the client area. For example, padding 2, border 1 and
        /// margin 0 give 3.
        /// </summary>
        public float getPBM()
        {
            return mPadding + mBorderWidth + mMargin;
        }
        /// <summary>
        /// Paints the frame as nested filled rectangles, each one inset further and drawn over the
        /// previous one. With a border-B width, the fills are border-B colour, border colour, then
        /// border-B colour again, and finally the fore colour. For example, padding 2, border 5 and
        /// border-B 1 give fills at insets 2, 3 and 6, with the fore colour at 7.
        /// </summary>
        public void renewPBM()
        {
            mTURI.clear(mForeColor);
            // With no border width the image stays a plain fill of the fore colour.
            if (mBorderWidth > 0)
            {
                mTURI.pushAlphaTest(false);
                float offset = mPadding;
                if (mBorderBWidth > 0)
                {
                    mTURI.fillRect((int)offset, (int)offset,
                                (int)(mWidth - offset * 2), (int)(mHeight - offset * 2),
                                mBorderBColor);
                    offset += mBorderBWidth;
                    mTURI.fillRect((int)offset, (int)offset,
                                (int)(mWidth - offset * 2), (int)(mHeight - offset * 2),
                                mBorderColor);
                    offset += mBorderWidth - mBorderBWidth * 2;
                    mTURI.fillRect((int)offset, (int)offset,
                                (int)(mWidth - offset * 2), (int)(mHeight - offset * 2),
                                mBorderBColor);
                    offset += mBorderBWidth;
                }
                else
                {
                    mTURI.fillRect((int)mPadding, (int)mPadding,
                                (int)(mWidth - mPadding * 2),
                                (int)(mHeight - mPadding * 2), mBorderColor);
                    offset += mBorderWidth;
                }
                mTURI.fillRect((int)offset, (int)offset,
                                (int)(mWidth - offset * 2), (int)(mHeight - offset * 2),
                                mForeColor);
                mTURI.popAlphaTest();
            }
            mRepaint = true;
        }
        public void setBorderColor(uint abgr)
        {
            mBorderColor = abgr;
            renewPBM();
        }
        public void setBorderBColor(uint abgr)
        {
            mBorderBColor = abgr;
            renewPBM();
        }
        public void setBorderBWidth(float val)
        {
            mBorderBWidth = val;
            renewPBM();
        }
        public void setBorderWidth(float val)
        {
            mBorderWidth = val;
            renewPBM();
        }
        /// <summary>
        /// Places the control so that its client area, not its outer edge, lands at x, y.
        /// </summary>
        public void setClientXY(float x, float y)
        {
            setXY(x - getPBM(), y - getPBM());
        }
        public void setFont(Font font)
        {
            mFont = font;
        }
        public void setForeColor(uint abgr)
        {
            mForeColor = abgr;
            renewPBM();
        }
        public void setMargin(float val)
        {
            mMargin = val;
            renewPBM();
        }
        public void setPadding(float val)
        {
            mPadding = val;
            renewPBM();
        }
        public void setPixel(int x, int y, uint abgr)
        {
            mTURI.setPixel((int)toCX(x), (int)toCY(y), abgr);
            mRepaint = true;
        }
        /// <summary>
        /// Converts a client coordinate into an image coordinate; every drawing method above uses
        /// it.
        /// </summary>
        public float toCX(float x)
        {
            return x + getPBM();
        }
        public float toCY(float y)
        {
            return y + getPBM();
        }
        /// <summary>
        /// Re-specifies the texture at full control size and copies the whole buffer each time, not
        /// just the changed region.
        /// </summary>
        private void checkRepaint()
        {
            if (!mRepaint) { return; }
            mRepaint = false;
            mPri.setTexture(GU.RGBA, (int)mWidth, (int)mHeight,
                          GU.RGBA, GU.UNSIGNED_BYTE);
            mPri.texSubImage2D(0, 0, (int)mWidth, (int)mHeight,
                             mTURI.getBuffer());
        }
        protected override void renewRect()
        {
            base.renewRect();
        }
    }
}
