/*
 * Lays out a character-code array through a TexFont into this primitive's quads, and can add one
 * coloured background quad per character in mPriBack, which is drawn before the characters.
 * renewXY returns early while mChars is null, so X and Y changes only show once setChars or
 * setString has run. TexFont.setChars reuses the last entry of a colour array for any characters
 * past its end.
 */
namespace IxtaDor {
    public class PriChars : Primitive {
        private TexFont mTF;
        public float mX;

        public float mY;
        /// <summary>
        /// A one-element array colours every character; size it with createFABGR before
        /// setForeColor writes any offset above 0.
        /// </summary>
        public uint[] mFABGR;
        public uint[] mSABGR;
        public uint[] mBABGR;
        public int[] mChars;

        public Primitive mPriBack;

        public float mBMargin = 2;    //   バックの余白

        public PriChars(TexFont tf) {
            this.mTF = tf;
            this.mTexture = tf.getTexture();
        }
        public float X {
            get {
                return this.mX;
            }
            set {
                this.mX = value;
                this.renewXY();
            }
        }

        public float Y {
            get {
                return this.mY;
            }
            set {
                this.mY = value;
                this.renewXY();
            }
        }

        public void clearBackColorABGR2222(byte abgr2222) {
            this.clearBackColor(UT.ChangeDepthRGBA(abgr2222, 2, 8));
        }

        /// <summary>
        /// Grows the background to one quad per character and swaps in a fresh mBABGR when its
        /// length differs from mChars, dropping earlier colours; it then paints every cell bc.
        /// </summary>
        public void clearBackColor(uint bc) {
            this.resizeBackColor(mChars.Length);
            if (mBABGR == null || mBABGR.Length != mChars.Length) {
                mBABGR = new uint[mChars.Length];
            }
            for (int i = 0; i < mChars.Length; i++) {
                this.setBackColor(i, bc);
            }
        }
        public void createFABGR(int length) {
            mFABGR = new uint[length];
        }
        public override void draw() {
            if (this.mPriBack != null) {
                mPriBack.draw();
            }
            base.draw();
        }
        public void renewXY() {
            if (mChars == null) return;
            // Background quads are moved only if colours exist; mPriBack already holds
            // mBABGR.Length quads.
            if (mBABGR != null) {
                for (int i = 0; i < mBABGR.Length; i++) {
                    mPriBack.setRect(i, mX + mTF.mHWidth * i, mY, 0, mTF.mHWidth, mTF.mLineHeight, mBABGR[i]);
                }
            }
            mTF.setChars(this, mChars, mX, mY, mFABGR, mSABGR);
        }

        public void resizeBackColor(int length) {
            if (mPriBack == null) {
                mPriBack = Primitive.CreateRect(GU.Format.C4UB_V3F);
            }
            // countVertex()/4 is the quad count; zero-sized quads are added until there are length
            // of them, and the background never shrinks.
            while (mPriBack.countVertex() / 4 < length) {
                mPriBack.addRect(0, 0, 0, 0, 0, 0);
            }
        }

        public void setBackColor(int off, uint bc) {
            mBABGR[off] = bc;
            // Each cell is one half-width glyph wide and one line high, at mX + mHWidth × off;
            // with mHWidth 8 and mX 10, cell 3 starts at 34.
            mPriBack.setRect(off, mX + mTF.mHWidth * off, mY, 0, mTF.mHWidth, mTF.mLineHeight, bc);
        }

        public void setBackColor(uint[] bc) {
            // Keeps the caller's array itself, so later per-cell writes change it; null clears
            // mBABGR and returns before any quad is touched.
            mBABGR = bc;
            if (bc == null) return;
            if (mPriBack == null) {
                mPriBack = Primitive.CreateRect(GU.Format.C4UB_V3F);
            }
            while (mPriBack.countVertex() / 4 < bc.Length) {
                mPriBack.addRect(0, 0, 0, 0, 0, 0);
            }
            for (int i = 0; i < bc.Length; i++) {
                this.setBackColor(i, bc[i]);
            }
        }

        public void setBackColorABGR2222(ushort off, byte abgr2222) {
            this.setBackColor(off, UT.ChangeDepthRGBA(abgr2222, 2, 8));
        }

        public void setForeColor(int off, uint fc) {
            // Only the array changes; the glyph quads pick up the new colour at the next setChars
            // or renewXY.
            mFABGR[off] = fc;
        }
        public void setForeColorABGR2222(ushort off, byte abgr2222) {
            this.setForeColor(off, UT.ChangeDepthRGBA(abgr2222, 2, 8));
        }
        public void setChars(int[] ca) {
            mChars = ca;
            if (mFABGR == null) {
                mFABGR = new uint[] { uint.MaxValue };
            }
            if (mSABGR == null) {
                mSABGR = new uint[] { 4289374890U };
            }
            mTF.setChars(this, ca, mX, mY, mFABGR, mSABGR);
        }

        public void setString(string s) {
            this.setChars(UT.ToChar32(s));
        }
    }
}
