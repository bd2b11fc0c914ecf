/*
 * Sets up a window through GX and can start a PF loop that calls the given action, while static
 * helpers run the form and add text labels.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace IxtaDor {
    public class MX : Form {
        private MVideo mMV;

        public MX(int time, System.Action interval) : this() {
           // Integer division, so a time of 4 gives 15 and a time of 0 throws
           // DivideByZeroException.
           PF.StartLoop(60 / time, null, interval);
        }

        public MX() {
            this.SetStyle(ControlStyles.Opaque, true );
            GX.Init(this, 256, 192, 3f, 1);
    
            // インスタンス作成
            mMV = new MVideo();
        }

        public static void CLS() {
        }

        public static void RUN(int time, System.Action interval) {
            // Blocks until the form is closed.
            Application.Run(new MX(time, interval));
        }

        public static void RUN() {
            Application.Run(new MX());
        }

        public static void PRINT(string s) {
            // Each call adds a new label at the same position, so later texts overlap earlier
            // ones.
            Label ms = new Label();
            ms.Font = new Font("MS Gothic", 9, FontStyle.Regular, GraphicsUnit.Pixel);
            ms.Text = s;
            ms.Left = 50;
            ms.Top = 50;
            GX.Controls.Add(ms);
        }
    }
}
