/*
 * Runs a fixed-rate update loop on one WinForms control and converts text and bitmaps into packed
 * pixel arrays. Init stores the control and hooks its key events, and StartLoop then hooks its
 * Paint event. Each paint works out how many update steps are due from elapsed time and the target
 * rate, then requests another paint, so the loop keeps itself going. Key state lives in the shared
 * counter table, which the key handlers and TickKey update. Text is measured on one shared
 * off-screen Graphics, drawn with cached pixel-sized fonts, and read back through LockBits or
 * GetPixel into the various packings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System.Diagnostics;

namespace IxtaDor
{
    public partial class PF
    {
        /// <summary>
        /// Per-key counter: missing or 0 means never seen, a positive value counts update steps
        /// held (1 on the first), a negative value counts steps since release (-1 at release).
        /// </summary>
        static Dictionary<Keys, int> sKey = new Dictionary<Keys, int>();

        /// <summary>
        /// Number of update steps run since StartLoop; Paint compares it with the steps due to
        /// decide how many to run.
        /// </summary>
        static int sCount;
        static System.Windows.Forms.Control sControl;
        /// <summary>
        /// Font cache keyed by pixel size; fonts already cached keep the sFontName they were built
        /// with.
        /// </summary>
        static Dictionary<int, Font> sDFont = new Dictionary<int, Font>();
        static int sFPS;
        static Graphics sGraphics;
        static Action sLoop;
        static Action sPaint;
        static Random sRandom = new Random();
        static Stopwatch sStopwatch;
        /// <summary>
        /// Environment.TickCount taken at StartLoop, the zero point for working out how many steps
        /// are due.
        /// </summary>
        static int sTC;

        public static TextFormatFlags sTextFormat =
        TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding;

        public static string sFontName = "MS Gothic";

        public static int LoopCount
        {
            get { return sCount; }
        }

        /// <summary>
        /// Returns false when it had to create and start the stopwatch just now.
        /// </summary>
        private static bool CheckStopwatch()
        {
            if (sStopwatch != null) return true;
            StartStopwatch();
            return false;
        }

        private static void EvKeyDown(object sender, KeyEventArgs e)
        {
            Keys key = e.KeyCode;
            // Leaves a positive counter alone, so repeated KeyDown events while a key is held do
            // not reset its held count.
            if (!sKey.ContainsKey(key) || sKey[key] <= 0) sKey[key] = 1;
        }

        private static void EvKeyUp(object sender, KeyEventArgs e)
        {
            sKey[e.KeyCode] = -1;
        }

        private static void EvMouseDown(object sender, MouseEventArgs e)
        {
        }

        private static void EvMouseUp(object sender, MouseEventArgs e)
        {
        }

        private static void EvMouseMove(object sender, MouseEventArgs e)
        {
        }

        private static Graphics GetGraphics()
        {
            if (sGraphics == null)
            {
                // The 16x16 bitmap only gives MeasureText a device; nothing is drawn on it.
                sGraphics = Graphics.FromImage(new Bitmap(16, 16));
                sGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            }
            return sGraphics;
        }

        public static System.Windows.Forms.Control Control
        {
            get
            {
                return sControl;
            }
        }

        public static int Height
        {
            get
            {
                // Needs Init first; sControl is null until then, and this and the other size
                // properties would throw.
                return sControl.Height;
            }
        }

        public static int Width
        {
            get
            {
                return sControl.Width;
            }
        }

        public static int ClientHeight
        {
            get
            {
                return sControl.ClientSize.Height;
            }
        }

        public static int ClientWidth
        {
            get
            {
                return sControl.ClientSize.Width;
            }
        }

        public static Bitmap CreateBitmapABGR(uint[] pixels, int width, int height)
        {
            Bitmap img = null;
            img = new Bitmap(width, height);
            SetBitmapABGR(img, pixels);
            return img;
        }

        public static Bitmap CreateBitmapGrayScale(int width, int height)
        {
            int i;
            Bitmap bm = null;
            ColorPalette cp = null;

            bm = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            cp = bm.Palette;

            // Builds a 256-entry ramp so that index i shows as RGB (i, i, i), letting raw byte
            // values act as gray levels.
            for (i = 0; i < 256; ++i) cp.Entries[i] = Color.FromArgb(i, i, i);
            bm.Palette = cp;

            return bm;
        }

        public static Bitmap CreateGrayScale(Bitmap bm)
        {
            Bitmap bm1 = null;
            BitmapData bmd = null;

            // Rows are padded to a multiple of 4 bytes to match the stride of an 8bpp bitmap;
            // width 5 gives 8-byte rows, so one Marshal.Copy of the whole buffer lines up row by
            // row, and the pad bytes stay 0.
            byte[] gr = GetGrayScale4(bm);
            bm1 = CreateBitmapGrayScale(bm.Width, bm.Height);
            bmd = bm1.LockBits(new Rectangle(0, 0, bm1.Width, bm1.Height), ImageLockMode.WriteOnly, bm1.PixelFormat);
            Marshal.Copy(gr, 0, bmd.Scan0, gr.Length);
            bm1.UnlockBits(bmd);
            return bm1;
        }

        public static Font GetFont(int size)
        {
            if (size <= 0) return null;
            // Size is in pixels because of GraphicsUnit.Pixel; sizes of zero or less return null
            // without touching the cache.
            if (!sDFont.ContainsKey(size)) sDFont[size] = new Font(sFontName, size, FontStyle.Regular, GraphicsUnit.Pixel);
            return sDFont[size];
        }

        public static uint[] GetABGR8888FromGrayScale(byte[] src)
        {
            int i;
            uint[] dst = null;
            dst = new uint[src.Length];
            // The gray value becomes the alpha byte over white: 0x80 gives 0x80FFFFFF.
            for (i = 0; i < src.Length; ++i) dst[i] = (uint)((src[i] << 24) | 0xFFFFFF);
            return dst;
        }

        public static ushort[] GetRGBA444FromGrayScale(byte[] src)
        {
            int i;
            ushort[] dst = null;
            dst = new ushort[src.Length];
            // Keeps the top 4 bits of the gray value in the low nibble and sets the other 12 bits:
            // 0x80 gives 0xFFF8, 0xFF gives 0xFFFF.
            for (i = 0; i < src.Length; ++i) dst[i] = (ushort)((src[i] >> 4) | 0xFFF0);
            return dst;
        }

        public static byte[] GetGrayScale(Bitmap bm, int width)
        {
            int x, y, b;
            byte[] c, dst = null;
            int m = width * bm.Height;

            dst = new byte[m];
            // Indexing assumes 4 bytes per pixel with no row padding, so the bitmap must be in a
            // 32-bit format; width only sets the output row pitch and must be at least bm.Width.
            c = GetData(bm);
            for (y = 0; y < bm.Height; ++y)
            {
                for (x = 0; x < bm.Width; ++x)
                {
                    b = ((y * bm.Width + x) << 2);
                    // Bytes in a 32-bit ARGB buffer come in blue, green, red order; the weights
                    // 37, 366 and 109 add up to 512, so >> 9 keeps the result in 0..255 (white
                    // gives 255).
                    dst[y * width + x] = (byte)((c[b + 0] * 37 + c[b + 1] * 366 + c[b + 2] * 109) >> 9);
                }
            }
            return dst;
        }

        public static byte[] GetGrayScale(Bitmap bm)
        {
            return GetGrayScale(bm, bm.Width);
        }

        public static byte[] GetGrayScale4(Bitmap bm)
        {
            return GetGrayScale(bm, (bm.Width + 3) / 4 * 4);
        }

        public static int GetKey(Keys key)
        {
            if (!sKey.ContainsKey(key)) return 0;
            return sKey[key];
        }

        public static Bitmap GetNImage(string s, int fontsize)
        {
            // Text is drawn in white, 0xFFFFFFFF being opaque white in ABGR.
            Bitmap im = GetBitmap(s, GetFont(fontsize), (uint)0xFFFFFFFF);
            return im;
        }

        public static Bitmap GetNImage(string s, Font font)
        {
            Bitmap im = GetBitmap(s, font, (uint)0xFFFFFFFF);
            return im;
        }

        public static Bitmap GetNImageLF(string s, Font font)
        {
            int f, i, m, t;
            Bitmap[] bms = null;
            string[] ss = null;

            bms = null;
            // Two passes: the first renders each line and totals the size, the second stacks the
            // lines on one canvas.
            ss = s.Split('\n');
            bms = new Bitmap[ss.Length];
            m = 0;
            f = 0;
            for (i = 0; i < ss.Length; i++)
            {
                bms[i] = GetBitmap(ss[i], font);
                if (bms[i] == null)
                {
                    // A line that renders to null still takes up the height of the first line's
                    // bitmap, so for "A\n\nB" the blank middle line counts as one line high; if
                    // the first line is null, blank lines add no height.
                    if (bms[0] != null) f += bms[0].Height;
                    continue;
                }
                // The canvas width is that of the widest line; shorter lines stay left-aligned at
                // x = 0.
                m = Math.Max(m, bms[i].Width);
                f += bms[i].Height;
            }
            Bitmap im = new Bitmap(m, f);
            Graphics g = Graphics.FromImage(im);
            t = 0;
            for (i = 0; i < ss.Length; i++)
            {
                if (bms[i] == null)
                {
                    if (bms[0] != null) t += bms[0].Height;
                    continue;
                }
                g.DrawImage(bms[i], 0, t);
                t += bms[i].Height;
            }
            return im;
        }

        public static Bitmap GetBitmap(TUPicture tup)
        {
            int x, y;
            Bitmap bm = null;
            bm = new Bitmap((int)tup.Width, (int)tup.Height);
            for (y = 0; y < tup.Height; ++y)
            {
                for (x = 0; x < tup.Width; ++x)
                {
                    Color col = tup.getSDColor(x, y);
                    // Copies pixel by pixel with SetPixel, so time grows with Width * Height.
                    bm.SetPixel(x, y, col);
                }
            }
            return bm;
        }

        public static Bitmap GetBitmap(TUImage tui)
        {
            int x, y;
            Bitmap bm = null;
            bm = new Bitmap((int)tui.Width, (int)tui.Height);
            for (y = 0; y < tui.Height; ++y)
            {
                for (x = 0; x < tui.Width; ++x)
                {
                    Color col = tui.getColor(x, y);
                    bm.SetPixel(x, y, col);
                }
            }
            return bm;
        }

        public static Bitmap GetBitmap(int c32, Font font, ValueType color)
        {
            string s = null;
            // The (char) cast keeps the low 16 bits as the first character, and a positive upper
            // half is added as a second one: 0x00420041 gives "AB".
            s = "" + (char)c32;
            c32 = c32 >> 16;
            if (c32 > 0) s += (char)c32;
            Bitmap bm = GetBitmap(s, font, color);
            return bm;
        }

        public static Bitmap GetBitmap(string s, Font font, ValueType color)
        {
            Graphics g;
            Bitmap bm = null;
            g = null;

            Size size = Measure(s, font);
            int w = (int)Math.Ceiling((double)size.Width);
            int h = (int)Math.Ceiling((double)size.Height);

            // Returns null when either measured dimension is zero, and callers here check for that
            // null.
            if (w == 0 || h == 0)
            {
                return null;
            }

            bm = new Bitmap(w, h);

            g = Graphics.FromImage(bm);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            System.Drawing.Point Pos = new System.Drawing.Point(0, 0);
            // color must be a boxed System.Drawing.Color, or this cast throws
            // InvalidCastException; the text is placed at the top-left with the shared format
            // flags, which match Measure.
            TextRenderer.DrawText(g, s, font, Pos, (System.Drawing.Color)color, sTextFormat);

            return bm;
        }

        public static Bitmap GetBitmap(string s, Font font, uint abgr)
        {
            Bitmap bm = null;
            // UT.GetColorFromABGR turns the packed value into a Color before the ValueType
            // overload runs.
            Color col = UT.GetColorFromABGR(abgr);
            bm = GetBitmap(s, font, col);
            return bm;
        }

        public static Bitmap GetBitmap(string s, Font font)
        {
            Bitmap bm = GetBitmap(s, font, (uint)0xFFFFFFFF);
            return bm;
        }

        public static ushort GetRGBA4444(Bitmap bm, int x, int y)
        {
            ushort n = ToRGBA4444(bm.GetPixel(x, y));
            return n;
        }

        public static ushort[] GetRGBA4444(string s, Font font, ValueType color)
        {
            int x, y, l;
            ushort[] n;
            Bitmap bm = null;
            byte[] b;
            bm = null;
            b = null;
            n = null;

            bm = GetBitmap(s, font, color);
            // Text that measures to zero size gives an empty array, not null.
            if (bm == null) return new ushort[0];

            int w = bm.Width, h = bm.Height, p = 0;
            b = GetData(bm);
            n = new ushort[w * h];

            for (y = 0; y < h; y++)
            {
                l = y * w;
                for (x = 0; x < w; x++)
                {
                    p = l + x;
                    int ip = p << 2;
                    // The same weighted sum as GetGrayScale, but >> 13 divides by 8192 to leave a
                    // 4-bit level 0..15 (white gives 15).
                    int c = (b[ip] * 37 + b[ip + 1] * 366 + b[ip + 2] * 109) >> 13;
                    // A nonzero level goes in the low nibble under 0xFFF; a zero level writes the
                    // fixed value 0xF00A.
                    if (c != 0) n[p] = (ushort)(c | 0xFFF0);
                    else n[p] = 0xF00A;
                }
            }

            return n;
        }

        public static uint GetRGBA8888(Bitmap bm, int x, int y)
        {
            uint n = ToRGBA8888(bm.GetPixel(x, y));
            return n;
        }

        public static long GetStopwatchTicks()
        {
            CheckStopwatch();
            // The first call starts the stopwatch, so it returns about zero and later calls count
            // from that moment.
            return sStopwatch.ElapsedTicks;
        }

        public static void Init(System.Windows.Forms.Control control)
        {
            // Must run before StartLoop, Invalidate or the size properties, since they all use
            // sControl.
            sControl = control;
            control.KeyDown += new KeyEventHandler(EvKeyDown);
            control.KeyUp += new KeyEventHandler(EvKeyUp);
            control.MouseDown += new MouseEventHandler(EvMouseDown);
            control.MouseUp += new MouseEventHandler(EvMouseUp);
            control.MouseMove += new MouseEventHandler(EvMouseMove);
            Module1.timeBeginPeriod(1);
        }

        public static void Invalidate()
        {
            // Raising a repaint is what triggers the next Paint pass once StartLoop has hooked it.
            sControl.Invalidate();
        }

        public static bool IsKeyDown(Keys key)
        {
            // Only a positive counter counts as held; released keys (negative) and unseen keys
            // (absent) are both false.
            bool b = sKey.ContainsKey(key) && (sKey[key] > 0) ? true : false;
            return b;
        }

        public static Size Measure(string s, Font font)
        {
            // An int.MaxValue bound lets the text lay out at its natural size without wrapping.
            Size sc = new Size(int.MaxValue, int.MaxValue);
            Size si = TextRenderer.MeasureText(GetGraphics(), s, font, sc, sTextFormat);
            return si;
        }

        public static void Paint(object sender, PaintEventArgs e)
        {
            int c = 0;

            c = System.Environment.TickCount;

            // Steps due are elapsed ms * fps / 1000 minus the steps already run; the long cast
            // keeps the product from overflowing int. At 60 fps after 100 ms, 6 are due, so with
            // sCount 4 two steps run.
            c = (int)((long)(c - sTC) * sFPS / 1000) - sCount;
            if (c > 0)
            {
                do
                {
                    sCount++;
                    // sLoop sees key counters before TickKey advances them, so a newly pressed key
                    // reads 1 during its first step.
                    if (sLoop != null) sLoop();
                    TickKey();
                    c--;
                } while (c > 0);
                // Paints once per batch of updates, and only if at least one step ran.
                if (sPaint != null) sPaint();
            }
            Task.Delay(1).Wait();
            // Asking for another repaint after each Paint keeps the loop running without a timer.
            sControl.Invalidate();
        }

        public static int Rand(int minValue, int maxValue)
        {
            // maxValue is exclusive, as in Random.Next.
            int i = sRandom.Next(minValue, maxValue);
            return i;
        }

        public static int Rand(int maxValue)
        {
            int i = sRandom.Next(maxValue);
            return i;
        }

        public static void SetBitmapABGR(Bitmap bm, uint[] pixels)
        {
            int i;
            for (i = 0; i < pixels.Length; i++)
            {
                // Unpacks A from the top byte, B from bits 16-23, G from bits 8-15 and R from the
                // low byte: 0xFF0000FF gives opaque red.
                Color col = Color.FromArgb
                    ((int)(pixels[i] >> 24),
                    (int)pixels[i] & 0xFF,
                    (int)(pixels[i] >> 8) & 0xFF,
                    (int)(pixels[i] >> 16) & 0xFF);
                // Pixels are row-major, so index i is at (i % width, i / width); the array must
                // not hold more than width * height entries.
                bm.SetPixel(i % bm.Width, i / bm.Width, col);
            }
        }

        public static void TickKey()
        {
            List<Keys> ks = null;
            // Works on a copy of the keys because setting a value through the indexer while
            // enumerating the dictionary's own key collection would throw.
            ks = new List<Keys>(sKey.Keys);
            foreach (Keys key in ks)
            {
                // Held counts go up and released counts go down, stopping at int.MaxValue and
                // int.MinValue so they never wrap.
                if (sKey[key] > 0 && sKey[key] < int.MaxValue) sKey[key]++;
                if (sKey[key] < 0 && sKey[key] > int.MinValue) sKey[key]--;
            }
        }

        public static ushort[] ToRGBA4444(Bitmap bm)
        {
            int x, y, p;
            ushort[] n = null;
            int w = bm.Width, h = bm.Height;
            n = new ushort[w * h];
            p = 0;
            for (y = 0; y < h; y++)
            {
                for (x = 0; x < w; x++)
                {
                    n[p] = GetRGBA4444(bm, x, y);
                    p++;
                }
            }
            return n;
        }

        public static ushort ToRGBA4444(Color c)
        {
            // Dividing by 17 maps 0..255 onto 0..15 exactly; R takes the top nibble and A the
            // lowest, so opaque red gives 0xF00F.
            ushort n = (ushort)(((c.R / 17) << 12) | ((c.G / 17) << 8) | ((c.B / 17) << 4) | (c.A / 17));
            return n;
        }

        public static uint[] ToRGBA8888(Bitmap bm)
        {
            int x, y, p;
            uint[] n = null;
            int w = bm.Width, h = bm.Height;
            n = new uint[w * h];
            p = 0;
            for (y = 0; y < h; y++)
            {
                for (x = 0; x < w; x++)
                {
                    n[p] = GetRGBA8888(bm, x, y);
                    p++;
                }
            }
            return n;
        }

        public static uint ToRGBA8888(Color c)
        {
            // R goes in the top byte and A in the low byte, the opposite of GetDataABGR8888.
            uint n = (uint)(c.R << 24) | (uint)(c.G << 16) | (uint)(c.B << 8) | c.A;
            return n;
        }

        public static byte[] GetData(Bitmap bm)
        {
            BitmapData bmd = null;
            byte[] n = null;
            bmd = LockBits(bm);
            // Stride * Height takes in any row padding, so the buffer is exactly what LockBits
            // exposes.
            int d = bmd.Stride * bm.Height;
            n = new byte[d];
            Marshal.Copy(bmd.Scan0, n, 0, d);
            bm.UnlockBits(bmd);
            return n;
        }

        public static BitArray GetBitDataG1(Bitmap bm)
        {
            int x, y, p;
            BitArray n = null;
            n = new BitArray(bm.Width * bm.Height);
            p = 0;
            for (y = 0; y < bm.Height; y++)
            {
                for (x = 0; x < bm.Width; x++, p++)
                {
                    Color c = bm.GetPixel(x, y);
                    // An entry is set when any of R, G, B or A is 128 or more, and clear
                    // otherwise.
                    n[p] = (uint)((c.R >> 7) | (c.G >> 7) | (c.B >> 7) | (c.A >> 7));
                }
            }
            return n;
        }

        public static ushort[] GetDataABGR1121(Bitmap bm)
        {
            int x, y, p;
            ushort[] n = null;
            n = new ushort[bm.Width * bm.Height];
            p = 0;
            for (y = 0; y < bm.Height; y++)
            {
                for (x = 0; x < bm.Width; x++, p++)
                {
                    Color c = bm.GetPixel(x, y);
                    // Packs R in bit 0, the top 2 bits of G in bits 1-2, B in bit 3 and A in bit
                    // 4, each from the top bits of its channel.
                    n[p] = (ushort)((c.R >> 7) | ((c.G >> 6) << 1) | ((c.B >> 7) << 3) | ((c.A >> 7) << 4));
                }
            }
            return n;
        }

        public static ushort[] GetDataABGR1242(Bitmap bm)
        {
            int x, y, p;
            ushort[] n = null;
            n = new ushort[bm.Width * bm.Height];
            p = 0;
            for (y = 0; y < bm.Height; y++)
            {
                for (x = 0; x < bm.Width; x++, p++)
                {
                    Color c = bm.GetPixel(x, y);
                    // Packs R in bits 0-1, G in bits 2-5, B in bits 6-7 and A in bit 8.
                    n[p] = (ushort)((c.R >> 6) | ((c.G >> 4) << 2) | ((c.B >> 6) << 6) | ((c.A >> 7) << 8));
                }
            }
            return n;
        }

        public static ushort[] GetDataABGR1444(Bitmap bm)
        {
            int x, y, p;
            ushort[] n = null;
            n = new ushort[bm.Width * bm.Height];
            p = 0;
            for (y = 0; y < bm.Height; y++)
            {
                for (x = 0; x < bm.Width; x++, p++)
                {
                    Color c = bm.GetPixel(x, y);
                    // Packs R in bits 0-3, G in bits 4-7, B in bits 8-11 and a 1-bit alpha in bit
                    // 12.
                    n[p] = (ushort)((c.R >> 4) | ((c.G >> 4) << 4) | ((c.B >> 4) << 8) | ((c.A >> 7) << 12));
                }
            }
            return n;
        }

        public static byte[] GetDataABGR4444(Bitmap bm, int x, int y, int width, int height)
        {
            int ix, iy, p;
            byte[] n = null;
            // Two bytes per pixel; the region from (x, y) of width by height must lie inside the
            // bitmap, or GetPixel throws.
            n = new byte[(width * height) << 1];
            p = 0;
            for (iy = 0; iy < height; iy++)
            {
                for (ix = 0; ix < width; ix++)
                {
                    Color c = bm.GetPixel(x + ix, y + iy);

                    // The first byte holds R in the low nibble and G in the high one; the second
                    // holds B low and A high.
                    n[p] = (byte)((c.R >> 4) | ((c.G >> 4) << 4)); p++;
                    n[p] = (byte)((c.B >> 4) | ((c.A >> 4) << 4)); p++;
                }
            }
            return n;
        }

        public static byte[] GetDataABGR4444(Bitmap bm)
        {
            byte[] n = GetDataABGR4444(bm, 0, 0, bm.Width, bm.Height);
            return n;
        }

        public static uint[] GetDataABGR8888(Bitmap bm, int x, int y, int width, int height)
        {
            int ix, iy, p;
            uint[] n = null;
            n = new uint[width * height];
            p = 0;
            for (iy = 0; iy < height; iy++)
            {
                for (ix = 0; ix < width; ix++, p++)
                {
                    Color c = bm.GetPixel(x + ix, y + iy);
                    // R in the low byte through A in the top byte: opaque red gives 0xFF0000FF.
                    n[p] = (uint)(c.R | (c.G << 8) | (c.B << 16) | (c.A << 24));
                }
            }
            return n;
        }

        public static uint[] GetDataABGR8888(Bitmap bm)
        {
            uint[] n = GetDataABGR8888(bm, 0, 0, bm.Width, bm.Height);
            return n;
        }

        public static uint[] GetDataABGR(Image im)
        {
            uint[] n = GetDataABGR8888(new Bitmap(im));
            return n;
        }

        public static uint[] GetDataUint(Bitmap bm)
        {
            byte[] data = null;
            uint[] dataint = null;
            data = GetData(bm);
            // Rounds up so that any trailing bytes still fit; the raw bytes are copied as they
            // are, padding included.
            dataint = new uint[(data.Length + 3) / 4];
            Buffer.BlockCopy(data, 0, dataint, 0, data.Length);
            return dataint;
        }

        public static TUImage GetTUImage(Bitmap bm, int depth_rgb, int depth_alpha)
        {
            TUImage t = TUImage.Create(bm.Width, bm.Height, depth_rgb, depth_alpha, GetData(bm));
            return t;
        }

        public static TUImage GetTUImage(Bitmap bm, string depth)
        {
            int depth1 = UT.GetDepth(depth);
            // The value from UT.GetDepth is split so that the low 4 bits become depth_rgb and the
            // bits above become depth_alpha.
            TUImage t = GetTUImage(bm, depth1 & 0xF, depth1 >> 4);
            return t;
        }

        public static TUImage GetTUImage(Bitmap bm)
        {
            TUImage t = GetTUImage(bm, "RGBA8888");
            return t;
        }

        public static TUPicture GetTUPicture(Bitmap bm, byte type, ushort index)
        {
            byte[] data = null;
            data = GetDataABGR4444(bm);
            // data.Length >> 1 is the pixel count, since GetDataABGR4444 writes two bytes per
            // pixel.
            TUPicture tup = TUPicture.CreateFromAry(bm.Width, new BitArray(data.Length >> 1, 16, data), type, index);
            return tup;
        }

        public static TUPicture GetTUPicture(Bitmap bm, byte type)
        {
            TUPicture tup = GetTUPicture(bm, type, 0xFFFF);
            return tup;
        }

        public static BitmapData LockBits(Bitmap bm)
        {
            BitmapData bmd;
            Rectangle r = new Rectangle(0, 0, bm.Width, bm.Height);
            // Locks in the bitmap's own pixel format, so the bytes come in that layout; the caller
            // must call UnlockBits, as GetData does.
            bmd = bm.LockBits(r, ImageLockMode.ReadOnly, bm.PixelFormat);
            return bmd;
        }

        public static void StartLoop(int fps, Action loop, Action paint)
        {
            sFPS = fps;
            sLoop = loop;
            sPaint = paint;
            // Subscribes Paint on the control stored by Init, which must have run first.
            sControl.Paint += new PaintEventHandler(Paint);
            // Marks the starting time for the step count; Paint will not run any steps until a
            // full step interval has passed since this point.
            sTC = System.Environment.TickCount;
        }

        public static void StartLoop(int fps, Action loop)
        {
            StartLoop(fps, loop, null);
        }

        public static void StartStopwatch()
        {
            sStopwatch = new Stopwatch();
            sStopwatch.Start();
        }
    }
}
