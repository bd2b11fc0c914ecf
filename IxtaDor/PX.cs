/*
 * Sets up a scaled drawing surface with depth testing and an origin-centered orthographic
 * projection, and keeps the scale in a static field.
 */
using System;
using System.Windows.Forms;

namespace IxtaDor {
    public class PX : GX {
        private static float sScale;

        /// <summary>
        /// With width 256 and scale 3, the surface is 768 pixels wide while the projection spans
        /// -128 to 128.
        /// </summary>
        public static IntPtr[] Init(Form form, float width, float height, float scale) {
            IntPtr[] aPtr = null;

            // 設定
            aPtr = GX.Init(form, (int)(width * scale), (int)(height * scale));

            // Ｚテストを行う
            GX.UseDepth();

            // 行列初期化
            GU.U_LoadIdentity();

            // 直行投影
            GU.U_Ortho(-width / 2, width / 2, -height / 2, height / 2, -128, 127);

            // Zoom
            sScale = scale;

            GU.Reverse = 0;

            return aPtr;
        }
    }
}
