/*
 * Lays out 32-bit character codes as textured quads. Codes listed in mHCode use fixed cells of the
 * mHK tile, and any other code gets a cell of the mZK tile that is rendered on first use and then
 * cached. setChars writes quads into the caller's primitive, putting each character's shadow quad
 * (when the shadow colour's top byte is non-zero) before its foreground quad, and returns the
 * total advance so callers can size backgrounds. The instance scale mMagW/mMagH is copied from the
 * static sMagW/sMagH at construction and multiplies each call's own scale.
 */
namespace IxtaDor {
    using System.Collections.Generic;

    public class TexFont {
        public const int FONTSIZE = 24;
        public static float sMagW = 1f;
        public static float sMagH = 1f;
        public const int TEXSIZE = 1024;
        public Dictionary<int, int> mHCode = new Dictionary<int, int>();
        public Dictionary<int, int> mZIndex = new Dictionary<int, int>();
        public Dictionary<int, int> mZTexWidth = new Dictionary<int, int>();
        public int mZCount = 0;

        public TexTile mHK;
        public TexTile mZK;
        public float mHWidth = 8f;
        public float mHHeight = 12f;
        public float mZWidth = 12f;
        public float mZHeight = 12f;
        public float mLineHeight = 12f;
        public float mMagW;
        public float mMagH;

        /// <summary>
        /// Returns true when the code already has a cell or one was just rendered, and false when
        /// there is no mZK or all mZK.Count cells are used. Cells are handed out in order and never
        /// freed, and the width that texSubImageC32 returns is kept for the advance.
        /// </summary>
        protected bool addZTex(int c32) {
            if (mZK == null) return false;    //   Z用テクスチャがない場合
            if (mZTexWidth.ContainsKey(c32)) return true;    //   すでにテクスチャがある場合
            if (mZK.Count <= mZCount) return false;           //   ＺＫからもう引けない場合
            mZTexWidth[c32] = (int)mZK.texSubImageC32(mZCount, UT.ToString_C32(c32));
            mZIndex[c32] = mZCount++;
            return true;
        }
        /// <summary>
        /// -2 means there is no half-width tile and -1 means the code is not mapped; setChars
        /// treats both as not half-width.
        /// </summary>
        protected int getHankakuCode(int c32) {
            if (mHK == null) return -2;  //   mHKがない場合
            if (!mHCode.ContainsKey(c32)) return -1;  //   半角コードがない場合
            return mHCode[c32];
        }
        protected int getZIndex(int c32) {
            if (!addZTex(c32)) return -2;
            if (!mZIndex.ContainsKey(c32)) return -1;
            return mZIndex[c32];
        }
        public TexFont(TexTile hk, TexTile zk) {
            mMagW = sMagW;
            mMagH = sMagH;
            mHK = hk;
            mZK = zk;
        }
        public TexFont(TexTile hk) {
            mMagW = sMagW;
            mMagH = sMagH;
            mHK = hk;
        }
        public TexFont() {
            mMagW = sMagW;
            mMagH = sMagH;
            // Without a half-width tile, getTexture falls back to this tile's texture.
            mZK = new TexTile(Texture.Create(TEXSIZE), 42);
        }
        public Primitive create(string s, float x, float y, float hw, float hh, uint fabgr, uint sabgr) {
            Primitive r = null;
            int[] ca = null;
            ca = UT.ToChar32(s);
            r = new Primitive();
            r.mTexture = mHK.mTexture;
            // hw and hh become scales relative to the glyph cell before the instance scale is
            // applied: hw 16 over mHWidth 8 gives 2. This path needs mHK to be set.
            setString(r, s, x, y, fabgr, sabgr, hw / mHWidth, hh / mHHeight);
            return r;
        }
        public Texture getTexture() {
            if (mHK != null) return mHK.mTexture;
            return mZK.mTexture;
        }
        public void initHCode(int length, byte start) {
            mHCode = new Dictionary<int, int>();
            // For example, initHCode(95, 32) maps code 32 to cell 0 and code 126 to cell 94; the
            // old map is replaced.
            for (int i = 0; i < length; i++) mHCode[i + start] = i;
        }
        public void initHCode(int length) {
            initHCode(length, 0);
        }
        public void initHCode() {
            initHCode(256);
        }
        public float setChars(Primitive pri, int[] ca, float x, float y, uint[] fabgr, uint[] sabgr, float magw, float magh) {
            magw = magw * mMagW;
            magh = magh * mMagH;
            int cr;  //   カレントの頂点数
            float rx = 0f;  //   スプライト間のオフセット
            int cp;  //   半角コード
            cr = 0;
            for (int i = 0; i < ca.Length; i++) {
                cp = getHankakuCode(ca[i]);  //   半角コードを求める
                // Colour arrays shorter than the text reuse their last entry for the remaining
                // characters.
                uint cc = fabgr[System.Math.Min(i, fabgr.Length - 1)], sc = sabgr[System.Math.Min(i, sabgr.Length - 1)];
                if (cp >= 0) { //   半角コードの場合
                    float w, h, ty;  //   幅と高さ
                    w = mHWidth * magw;
                    h = mHHeight * magh;
                    // Centres the half-width glyph vertically within the line height.
                    ty = y + (mLineHeight - mHHeight) * 0.5f * magh;
                    if (sc >> 24 != 0) mHK.setRect(pri, cr++, rx + x + magw / 2f, ty, 0, w, h, sc, cp);
                    mHK.setRect(pri, cr++, rx + x, ty, 0, w, h, cc, cp);
                    rx += w;
                } else {
                    int cz = getZIndex(ca[i]);
                    if (cz < 0) {
                        // A code that cannot get a cell still advances the pen by the unscaled
                        // mZWidth, which leaves a gap.
                        rx += mZWidth;
                        continue;
                    }
                    float w, h;  //   幅と高さ
                    w = mZWidth * magw;
                    h = mZHeight * magh;
                    if (sc >> 24 != 0) mZK.setRect(pri, cr++, rx + x + magw / 2f, y, 0, w, h, sc, cz);
                    mZK.setRect(pri, cr++, rx + x, y, 0, w, h, cc, cz);
                    // The advance is proportional to the rendered glyph width: a glyph filling
                    // half of pTileWidth moves the pen by w/2.
                    rx += w * mZTexWidth[ca[i]] / mZK.pTileWidth;
                }
            }
            return rx;  //   最後の幅を返す
        }
        public float setChars(Primitive pri, int[] ca, float x, float y, uint[] fabgr, uint[] sabgr) {
            return setChars(pri, ca, x, y, fabgr, sabgr, 1, 1);
        }
        public float setChars(Primitive pri, int[] ca, float x, float y, uint fabgr, uint sabgr, float magw, float magh) {
            return setChars(pri, ca, x, y, new uint[] { fabgr }, new uint[] { sabgr }, magw, magh);
        }
        public void writeFontImage(int c32, TURawImage turi) {
            // Throws KeyNotFoundException for a code that is not in mHCode; otherwise the image is
            // written at that code's cell origin.
            int rp = mHCode[c32];
            mHK.mTexture.bind();
            mHK.mTexture.texSubImage2Df(mHK.getTX(rp), mHK.getTY(rp), turi);
        }
        public void setBufDataGrayScale4(Primitive pri, string s, float x, float y, float z, float aw, float ah, int rev, byte a) {
        }
        public float setString(Primitive pri, string s, float x, float y, uint fabgr, uint sabgr, float magw, float magh) {
            return setChars(pri, UT.ToChar32(s), x, y, fabgr, sabgr, magw, magh);
        }
        public float setString(Primitive pri, string s, float x, float y, uint fabgr, uint sabgr) {
            return setString(pri, s, x, y, fabgr, sabgr, 1, 1);
        }
        public float setString(Primitive pri, string s, float x, float y, uint fabgr) {
            // A shadow colour of 0 has a zero top byte, so no shadow quads are written.
            return setString(pri, s, x, y, fabgr, 0u);
        }
    }
}
