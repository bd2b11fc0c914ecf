/*
 * Lays a grid of lazily created PriLabel cells over a background rectangle. Cell pitch is fontsize
 * / mag on both axes: width 100, height 50, fontsize 12 and mag 2 give 6-unit cells, ceil(100/6) =
 * 17 columns and ceil(50/6) = 9 rows, so 153 slots.
 */
namespace IxtaDor {
    using System;
    using Drawing = System.Drawing;

    public class PriText : PriRect {
        private PriLabel[] mName;    //  名前のグループのプリミティブ
        private Drawing.Font mFont = null;   // フォント
        private int mClm;   // 列数
        private int mRow;   //　行数
        private float mMag = 1f;
        public PriText(float width, float height, int fontsize, float mag)
            : base(GU.Format.C4UB_V3F) {
            this.Width = width;
            this.Height = height;
            // Colour 0 leaves every byte at zero, the top byte included.
            this.Color = 0U;
            this.mFont = PF.GetFont(fontsize);
            mMag = mag;

            float cw, ch;
            cw = fontsize / mag;
            ch = fontsize / mag;
            this.mClm = (int)Math.Ceiling(width / cw);
            this.mRow = (int)Math.Ceiling(height / ch);
            this.mName = new PriLabel[this.mClm * this.mRow];
        }
        public override void draw() {
            base.draw();
            GU.U_PushMatrix();
            // Labels are placed relative to the rectangle's corner and drawn 2 units further along
            // Z; the matrix is restored afterwards.
            GU.U_Translate(this.X, this.Y, this.Z + 2);
            for (int i = 0; i < this.mName.Length; i++) {
                if (this.mName[i] != null) this.mName[i].draw();
            }
            GU.U_PopMatrix();
        }
        public PriLabel getName(int clm, int row) {
            // Slots are row-major, so clm must stay below the column count; a larger clm lands on
            // a later row.
            int rp = (row * this.mClm) + clm; //   ポジションを計算
            if (this.mName[rp] == null) {
                // A label is made once per cell with this grid's font and Mag; later calls return
                // the same label, so setString and setColor act on it.
                this.mName[rp] = new PriLabel(this.mFont);
                this.mName[rp].Mag = mMag;
                this.mName[rp].X = clm * this.mFont.Size / mMag; //  座標を決定
                this.mName[rp].Y = row * this.mFont.Size / mMag;
            }
            return this.mName[rp];
        }
        public void setColor(int clm, int row, uint abgr8888) {
            this.getName(clm, row).Color = abgr8888;
        }
        public void setName(int clm, int row, PriLabel pri) {
            this.mName[row * this.mClm + clm] = pri;
        }
        public void setString(int clm, int row, string str, uint abgr8888) {
            this.setString(clm, row, str);
            this.setColor(clm, row, abgr8888);
        }
        public void setString(int clm, int row, string str) {
            this.getName(clm, row).Text = str;
        }
    }
}
