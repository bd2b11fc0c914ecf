/*
 * Draws one string with a single foreground colour and a single shadow colour through TexFont.
 * When the background colour's top byte is non-zero, it also puts a rectangle behind the text, as
 * wide as the laid-out text and one scaled line high. The background is rebuilt only when
 * setString returns a new width.
 */
namespace IxtaDor {
    public class PriStr : Primitive {
        private TexFont mTF;
        private float mX;
        private float mY;
        private float mWidth;
        private uint mFABGR;
        private uint mSABGR;
        private uint mBABGR;
        private Primitive mPriBack;

        private void renewBack() {
            if (mBABGR >> 24 == 0) return;
            if (mPriBack == null) {
                mPriBack = Primitive.CreateRect(GU.Format.C4UB_V3F);
            }
            renewBackColor();
            mPriBack.renewRect3(mX, mY, 0, mWidth, mTF.mLineHeight * mTF.mMagH);
        }

        private void renewBackColor() {
            if (mPriBack != null) {
                mPriBack.renewColor(mBABGR);
            }
        }

        public PriStr(TexFont tf, float x, float y, uint fabgr, uint sabgr) {
            mTexture = tf.getTexture();
            mTF = tf;
            mX = x;
            mY = y;
            mFABGR = fabgr;
            mSABGR = sabgr;
        }

        public static PriStr Create(string s, TexFont tf, float x, float y, uint fabgr, uint sabgr, uint babgr) {
            var pri = default(PriStr);
            pri = new PriStr(tf, x, y, fabgr, sabgr);
            // This is set before setString, since setString is what builds the background.
            pri.mBABGR = babgr;
            pri.setString(s);
            return pri;
        }

        public static PriStr Create(string s, TexFont tf, float x, float y, uint fabgr, uint sabgr) {
            return Create(s, tf, x, y, fabgr, sabgr, 0u);
        }

        public override void draw() {
            if (this.mPriBack != null) this.mPriBack.draw();
            base.draw();
        }
        public void setString(string s) {
            var n = mTF.setString(this, s, mX, mY, mFABGR, mSABGR);
            // An unchanged width leaves nothing to redo; an empty first string keeps the width at
            // 0, so no background is made.
            if (mWidth == n) return;
            mWidth = n;
            renewBack();
        }
    }
}
