namespace IxtaDor {
    using System;
    using Drawing = System.Drawing;

    /// <summary>
    /// Picks a gray-scale source: it uses the FontData when one is set, and passes the text to
    /// TexFont only when none is.
    /// </summary>
    public class TUFont {
        private FontData mFontData;
        private TexFont mTexFont;
        public byte mShadow = 85;
        public TUFont() {
        }
        public Drawing.Font Font {
            get {
                return this.mFontData.Font;
            }
            set {
                // The first assignment takes the shared GU.sFontData, so setting Font here changes
                // that shared object for every user of it.
                if (this.mFontData == null) {
                    this.mFontData = GU.sFontData;
                }
                this.mFontData.Font = value;
            }
        }
        public void setBufData(Primitive pri, String s, float x, float y, float z, float aw, float ah, int rev) {
            if (this.mFontData != null) {
                pri.setBufData(this.mFontData.getGrayScale4(s), x, y, z, aw, ah, rev);
                return;
            }
            if (this.mTexFont == null) {
                // The default TexFont allocates its own texture, so it is created only on first
                // use.
                this.mTexFont = new TexFont();
            }
            this.mTexFont.setBufDataGrayScale4(pri, s, x, y, z, aw, ah, rev, mShadow);
        }
    }
}
