/*
 * Draws a horizontal bar into a Canvas. The client area is split where mValueN falls between
 * mValueL and mValueR, with the left part in mColorL and the right part in mColorR. Every setter
 * redraws at once.
 */
namespace IxtaDor
{
    public class Gauge : Canvas
    {
        protected uint mColorL;
        protected uint mColorR;
        protected float mValueL;
        protected float mValueR;
        protected float mValueN;
        public Gauge(int width, int height) : base(width, height)
        {
        }
        public void setColorL(uint abgr)
        {
            mColorL = abgr;
            renew();
        }
        public void setColorR(uint abgr)
        {
            mColorR = abgr;
            renew();
        }
        public void setValueL(float val)
        {
            mValueL = val;
            renew();
        }
        public void setValueR(float val)
        {
            mValueR = val;
            renew();
        }
        public void setValueN(float val)
        {
            mValueN = val;
            renew();
        }
        /// <summary>
        /// Example: L 0, R 200 and N 50 on a 100-wide client give a rate of 0.25 and a 25-pixel
        /// left fill. When L equals R, the image is left untouched.
        /// </summary>
        protected void renew()
        {
            var range = mValueR - mValueL;
            if (range == 0) { return; }
            int width, height;
            var rate = (mValueN - mValueL) / range;
            width = getClientWidth();
            height = getClientHeight();
            var clientWidthL = (int)((float)width * rate);
            fillRect(0, 0, clientWidthL, height, mColorL);
            fillRect(clientWidthL, 0, width - clientWidthL, height, mColorR);
        }
    }
}
