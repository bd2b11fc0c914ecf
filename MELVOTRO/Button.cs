/*
 * Draws a framed two-line text button from a stack of rectangles. The black base rect, a white
 * rect inset 3 and a black rect inset 4 leave a one-pixel white border. The innermost rect, inset
 * 7, is the focus fill that setFocus recolours together with both labels.
 */
using System;

//ボタン
//矩形を3つ使って描画
//文字は表示するがタッチには反応しない

namespace MELVOTRO
{
    public class Button : Rect
    {
        private Rect mRct1;
        private Rect mRct2;
        private Rect mRct3;
        private Label mLbl1;
        private Label mLbl2;

        public Button(float x, float y, float width, float height, string s1, string s2) : base(x,y,width,height, 0xff000000) 
        {
            mRct1 = new MELVOTRO.Rect(x + 3, y + 3, width - 6, height - 6, 0xffffffff);
            mRct2 = new MELVOTRO.Rect(x + 4, y + 4, width - 8, height - 8, 0xff000000);
            mRct3 = new MELVOTRO.Rect(x + 7, y + 7, width - 14, height - 14, 0xff000000);
            mLbl1 = new MELVOTRO.Label(x + 8, y + 8, s1, 16);
            mLbl2 = new MELVOTRO.Label(x + 8, y + 24, s2, 8);
        }

        public override void draw()
        {
            base.draw();
            mRct1.draw();
            mRct2.draw(); 
            mRct3.draw();
            mLbl1.draw();
            mLbl2.draw();
            GC.KeepAlive(this);
        }

        public void setFocus(bool val)
        {
            // Focus turns the inner fill white and swaps the two colours passed to each label,
            // inverting the text against the fill.
            if (val)
            {
                mRct3.setColor(0xffffffff);
                mLbl1.setColor(0xff000000, 0xffffffff);
                mLbl2.setColor(0xff000000, 0xffffffff);
            }
            else
            {
                mRct3.setColor(0xff000000);
                mLbl1.setColor(0xffffffff, 0xff000000);
                mLbl2.setColor(0xffffffff, 0xff000000);
            }
            GC.KeepAlive(this);
        }
    }
}
