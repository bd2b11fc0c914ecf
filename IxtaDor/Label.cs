/*
 * Shows text as a textured primitive built by TUFont. Setting Text rebuilds the vertex data at the
 * current position and takes the size from it.
 */
using System.Drawing;

namespace IxtaDor
{
    public class Label : Control
    {
        private string mText;
        private TUFont mTUFont = new TUFont();
        public Label()
        {
            mPri = Primitive.CreateRect(GU.Format.T2FA_C4UB_V3F);
        }
        public Font Font
        {
            get { return mTUFont.Font; }
            set { mTUFont.Font = value; }
        }
        public string Text
        {
            get { return mText; }
            set
            {
                float[] position = null;
                mText = value;
                mTUFont.setBufData(mPri, value, mX, mY, mZ, 1, 1, 0);
                // Entries 6 and 7 of the position data are taken as the text's width and height.
                position = (float[])mPri.getDataPosition();
                mWidth = position[6];
                mHeight = position[7];
            }
        }
    }
}
