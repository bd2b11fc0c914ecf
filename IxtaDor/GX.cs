/*
 * Static drawing layer, derived from GU, for a Windows Forms control. Init sizes the control,
 * calls GU.Init, and sets an orthographic projection in logical pixels (client pixels divided by
 * Mag). It also hooks Resize and Paint. Paint clears the screen, draws every Control and then
 * every Primitive in list order, and swaps buffers. Font sizes are stored in logical units and
 * multiplied by Mag for the underlying fonts, while string drawing scales by 1/Mag. The wider Init
 * overloads set Mag and the resize mode before passing control to the narrower ones.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace IxtaDor
{
    public class GX : GU
    {
        private static uint sColorABGR = 0xFFFFFFFF;
        private static FontASCII sFontASCII = new FontASCII(
            new Font("MS Gothic", sFontSize, FontStyle.Regular,
                     GraphicsUnit.Pixel));
        private static float sWidth;
        private static float sHeight;
        private static float sZ = 0;
        private static float sMag = 1;
        public static uint sClearMask = COLOR_BUFFER_BIT;
        /// <summary>
        /// Resize mode. A positive value keeps the logical size and snaps Mag to steps of
        /// 1/sResize. A negative value keeps Mag and resizes the logical area. Zero only re-centres
        /// the viewport.
        /// </summary>
        public static int sResize = 0;
        private static Primitive sPrimitiveDrawString;
        private static Primitive sPrimitiveRect;
        public static List<Control> Controls = new List<Control>();
        public static List<Primitive> Primitives = new List<Primitive>();
        private static Primitive sPriDrawString;
        private static Primitive sPriDrawTexture;
        public static IntPtr[] Init(System.Windows.Forms.Control control, int width, int height,
                                    float mag, int resize)
        {
            Mag = mag;
            sResize = resize;
            return Init(control, width, height);
        }
        public static IntPtr[] Init(System.Windows.Forms.Control control, int width, int height,
                                    float mag)
        {
            Mag = mag;
            return Init(control, width, height);
        }
        /// <summary>
        /// Font size is a fifteenth of the shorter side and the TexFont scale is side/180. For
        /// 480x320 that gives FontSize 21 (integer division) and a scale of about 1.78. The client
        /// size becomes the logical size times Mag, rounded up.
        /// </summary>
        public static IntPtr[] Init(System.Windows.Forms.Control control, int width, int height)
        {
            var side = System.Math.Min(width, height);
            FontSize = side / 15;
            TexFont.sMagH = (float)side / 180;
            TexFont.sMagW = TexFont.sMagH;
            control.ClientSize = new Size((int)Math.Ceiling(width * sMag),
                                          (int)Math.Ceiling(height * sMag));
            return Init(control);
        }
        /// <summary>
        /// The logical size is derived back from the actual client size divided by Mag, and the
        /// result of GU.Init is returned unchanged.
        /// </summary>
        public static IntPtr[] Init(System.Windows.Forms.Control control)
        {
            IntPtr[] array = null;
            array = IxtaDor.GU.Init(control);
            Init((control.ClientSize.Width / sMag),
                 (control.ClientSize.Height / sMag));
            control.Resize += new EventHandler(Resize);
            control.Paint += new PaintEventHandler(Paint);
            return array;
        }
        public static uint Color { get { return sColorABGR; } set { sColorABGR = value; } }
        public static float Width { get { return (sWidth); } }
        public static float Height { get { return (sHeight); } }
        public static float Z { get { return (sZ); } set { sZ = value; } }
        public static string FontName
        {
            get { return sFontData.FontName; }
            set { sFontData.FontName = value; sFontASCII.FontName = value; }
        }
        /// <summary>
        /// Kept unscaled; both fonts receive value times Mag, so 21 at Mag 2 gives 42-pixel fonts.
        /// </summary>
        public static float FontSize
        {
            get { return sFontSize; }
            set
            {
                sFontSize = value;
                sFontData.FontSize = value * sMag;
                sFontASCII.FontSize = value * sMag;
            }
        }
        /// <summary>
        /// Rescales both fonts immediately, so text keeps the same logical size.
        /// </summary>
        public static float Mag
        {
            get { return sMag; }
            set
            {
                sMag = value;
                sFontData.FontSize = sFontSize * sMag;
                sFontASCII.FontSize = sFontSize * sMag;
            }
        }
        public static FontStyle FontStyle
        {
            get { return sFontData.FontStyle; }
            set { sFontData.FontStyle = value; sFontASCII.FontStyle = value; }
        }
        public static void Clear()
        {
            GL.Clear(sClearMask);
        }
        /// <summary>
        /// Saves the current colour array, sets abgr for the ASCII draw, then puts the saved array
        /// back into sColor. The 1/sMag scale cancels the Mag already applied to the font size.
        /// </summary>
        public static void DrawASCII(string s, float x, float y, float z,
                                     uint abgr)
        {
            float[] color = null;
            color = GetCurrentColor();
            U_ColorABGR(abgr);
            sFontASCII.draw(s, x, y, z, abgr, 1 / sMag,
                        1 / sMag, 0);
            sColor = color;
        }
        public static void DrawControls()
        {
            for (int i = 0; i < Controls.Count; i++)
            {
                Controls[i].draw();
            }
        }
        public static void DrawPrimitives()
        {
            for (int i = 0; i < Primitives.Count; i++)
            {
                Primitives[i].draw();
            }
        }
        /// <summary>
        /// Creates one shared primitive on first use and rebuilds its buffer from the string on
        /// every call. mx and my are logical scale factors, divided by Mag as in DrawASCII.
        /// </summary>
        public static void DrawString(string s, float x, float y, float z,
                                      uint abgr, float mx, float my)
        {
            if (sPriDrawString == null)
            {
                sPriDrawString = Primitive.CreateRect(GU.Format.T2FA_V3F);
            }
            sPriDrawString.setBufData(s, sFontData, x, y, z,
                                      mx / sMag,
                                      my / sMag, 0);
            sPriDrawString.drawABGR(abgr);
        }
        public static void DrawString(string s, float x, float y, float z,
                                      uint abgr)
        {
            if (sPriDrawString == null)
            {
                sPriDrawString = Primitive.CreateRect(GU.Format.T2FA_V3F);
            }
            sPriDrawString.setBufData(s, sFontData, x, y, z,
                                        1 / sMag, 1 / sMag, 0);
            sPriDrawString.drawABGR(abgr);
        }
        public static void DrawString(string s, float x, float y, float z)
        {
            DrawString(s, x, y, z, sColorABGR);
        }
        public static void DrawString(string s, float x, float y)
        {
            DrawString(s, x, y, sZ, sColorABGR);
        }
        /// <summary>
        /// Binds the texture and then draws a shared rect, created once with texture coordinates
        /// from 0 to 1.
        /// </summary>
        public static void DrawTexture(uint texture, float x, float y, float z,
                                       float width, float height)
        {
            GL.BindTexture(TEXTURE_2D, texture);
            if (sPriDrawTexture == null)
            {
                sPriDrawTexture = Primitive.CreateRect(GU.Format.T2F_V3F,
                                                       0, 0, 0, 1, 1);
            }
            sPriDrawTexture.draw(x, y, z, width, height, 1);
        }
        /// <summary>
        /// The font is measured at Mag scale, so dividing by sMag returns logical pixels, truncated
        /// to int.
        /// </summary>
        public static int MeasureWidth(string s)
        {
            return (int)(sFontData.measureWidth(s) / sMag);
        }
        /// <summary>
        /// Turns on depth and alpha testing and makes Clear also clear the depth buffer.
        /// </summary>
        public static void UseDepth()
        {
            GL.Enable(DEPTH_TEST);
            GL.Enable(ALPHA_TEST);
            GL.AlphaFunc(GEQUAL, 0.0f);
            sClearMask = DEPTH_BUFFER_BIT | COLOR_BUFFER_BIT;
        }
        /// <summary>
        /// The projection runs x from 0 at the left to width, y from 0 at the top down to height,
        /// and z from -128 to 127. Blending uses source alpha.
        /// </summary>
        protected static void Init(float width, float height)
        {
            sWidth = width;
            sHeight = height;
            GL.SwapIntervalEXT(1);
            U_Ortho(0, width, height, 0, -128, 127);
            GL.Enable(BLEND);
            GL.BlendFunc(SRC_ALPHA, ONE_MINUS_SRC_ALPHA);
            Clear();
        }
        /// <summary>
        /// Nothing is cleared or swapped while both lists are empty.
        /// </summary>
        protected static void Paint(object sender, PaintEventArgs e)
        {
            if (Controls.Count == 0 && Primitives.Count == 0)
            {
                return;
            }
            Clear();
            DrawControls();
            DrawPrimitives();
            GL.SwapBuffers();
        }
        /// <summary>
        /// Positive-mode example: sResize 4, logical 320x240 and client 800x500 give min(2.5,
        /// 2.083), which snaps to 2.0. The viewport is then 640x480 at offset 80, 10. FontSize =
        /// FontSize reapplies the new Mag to the fonts.
        /// </summary>
        protected static void Resize(object sender, EventArgs e)
        {
            if (sResize > 0)
            {
                sMag = Math.Min(PF.ClientWidth / sWidth,
                                 PF.ClientHeight / sHeight);
                sMag = (float)(int)(sMag * sResize) / sResize;
                FontSize = FontSize;
            }
            else if (sResize < 0)
            {
                // Keeps Mag and resizes the logical area to fill the client, so the projection is
                // rebuilt from identity.
                sWidth = PF.ClientWidth / sMag;
                sHeight = PF.ClientHeight / sMag;
                U_LoadIdentity();
                U_Ortho(0, sWidth, sHeight, 0, -128, 127);
            }
            var width = (int)Math.Ceiling(sWidth * sMag);
            var height = (int)Math.Ceiling(sHeight * sMag);
            GL.Viewport((PF.ClientWidth - width) >> 1,
                        (PF.ClientHeight - height) >> 1,
                        width, height);
            PF.Invalidate();
        }
    }
}
