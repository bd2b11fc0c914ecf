using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
namespace IxtaDor
{
    /// <summary>
    /// Pixel image with a depth of 16 or 32 bits. Channels are packed with red lowest, then green,
    /// blue and alpha, each taking depth/4 bits.
    /// </summary>
    public class TURawImage
    {
        public static bool ALPHA_TEST = true;
        private BitArray mBA;
        private int mWidth;
        private int mHeight;

        [MarshalAs(UnmanagedType.U1)]
        private bool mAlphaTest = ALPHA_TEST;
        private Stack<bool> mStackAlphaTest = new Stack<bool>();
        public TURawImage(int width, int height, BitArray ba)
        {
            mWidth = width;
            mHeight = height;
            mBA = ba;
        }
        public TURawImage(int width, int height, int depth)
            : this(width, height, new BitArray(width * height, depth))
        {
        }
        public TURawImage(int width, int height)
            : this(width, height, 16)
        {
        }
        public uint this[int y, int x]
        {
            get
            {
                return getPixel(x, y);
            }
            set
            {
                setPixel(x, y, value);
            }
        }
        ///<param name="value">
        ///</param>

        public bool AlphaTest
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return mAlphaTest;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                mAlphaTest = value;
            }
        }

        /// <summary>
        /// This getter returns the pixel buffer.
        /// </summary>
        ///
        public byte[] Buffer
        {
            get
            {
                return mBA.Buffer;
            }
        }

        public int Depth
        {
            get
            {
                return mBA.Depth;
            }
        }
        public int Width
        {
            get
            {
                return mWidth;
            }
        }
        public int Height
        {
            get
            {
                return mHeight;
            }
        }

        /// <summary>
        /// This class method creates a TURawImage instance from the area
        /// (x, y, width, height) of bm with the specified depth.
        /// </summary>
        ///
        ///<param name="bm">
        ///@param depth
        ///@param x
        ///@param y
        ///@param width
        ///@param height
        ///</param>

        public static TURawImage CreateFromBitmap(Bitmap bm, int depth, int x, int y, int width, int height)
        {
            TURawImage ret;
            if (depth == 16)
            {
                ret = new TURawImage(width, height, new BitArray(width * height, 16, PF.GetDataABGR4444(bm, x, y, width, height)));
            }
            else
            {
                ret = new TURawImage(width, height, new BitArray(width * height, 32, ToByte(PF.GetDataABGR8888(bm, x, y, width, height))));
            }
            return ret;
        }

        /// <summary>
        /// This class method creates a TURawImage instance from bm with the specified depth.
        /// </summary>
        ///
        ///<param name="bm">
        ///@param depth
        ///</param>

        public static TURawImage CreateFromBitmap(Bitmap bm, int depth)
        {
            TURawImage ret;
            if (depth == 16)
            {
                ret = new TURawImage(bm.Width, bm.Height, new BitArray(bm.Width * bm.Height, 16, PF.GetDataABGR4444(bm)));
            }
            else
            {
                ret = new TURawImage(bm.Width, bm.Height, new BitArray(bm.Width * bm.Height, 32, TURawImage.ToByte(PF.GetDataABGR8888(bm))));
            }
            return ret;
        }

        /// <summary>
        /// This class method creates a 32 bits TURawImage instance from bm.
        /// </summary>
        ///
        ///<param name="bm">
        ///</param>

        public static TURawImage CreateFromBitmap(Bitmap bm)
        {
            var ret = CreateFromBitmap(bm, 32);
            return ret;
        }

        /// <summary>
        /// This class method returns TURawImage instance of depth bits per pixel from
        /// the passed depth JSImageDataEx.
        /// </summary>
        ///
        ///<param name="ide">
        ///@param depth
        ///</param>

        public static TURawImage CreateFromJSImageDataEx(JSImageDataEx ide, int depth)
        {
            Byte[] buf = null;
            buf = null;
            if (depth == 16)
            {
                buf = ToByte(ide.getPixelsABGR4444());
            }
            else
            {
                buf = ToByte(ide.getPixels());
            }
            return new TURawImage((int)ide.width, (int)ide.height, new BitArray((int)(ide.width * ide.height), depth, buf));
        }

        public static TURawImage CreateFromTUPicture(TUPicture tup)
        {
            return new TURawImage(tup.Width, tup.Height, tup.createBitArray());
        }

        /// <summary>
        /// This class method gets alpha value from pixel.
        /// </summary>
        ///
        ///<param name="abgr">
        ///@param depth
        ///</param>

        public static byte GetA(uint abgr, int depth)
        {
            byte ret;
            // Each channel has depth/4 bits, so alpha starts at bit 3*gd: bit 12 for 16-bit, bit
            // 24 for 32-bit. The byte cast keeps only the low 8 bits above that.
            var gd = depth >> 2;
            ret = (byte)(abgr >> gd * 3);
            return ret;
        }

        /// <summary>
        /// This class method gets blue value from pixel.
        /// </summary>
        ///
        ///<param name="abgr">
        ///@param depth
        ///</param>

        public static byte GetB(uint abgr, int depth)
        {
            var gd = depth >> 2;
            var ret = (byte)((abgr >> gd * 2) & ((1 << gd) - 1));
            return ret;
        }

        /// <summary>
        /// This class method gets blue, green and red values from pixel.
        /// </summary>
        ///
        ///<param name="abgr">
        ///@param depth
        ///</param>

        public static uint GetBGR(uint abgr, int depth)
        {
            // Keeps the low three channels; for a depth of 16 the mask is 0xFFF.
            var ret = (abgr & ((1u << ((depth * 3) >> 2)) - 1u));
            return ret;
        }

        /// <summary>
        /// This class method returns pixel values from the font and s.
        /// </summary>
        ///
        ///<param name="c32">
        ///@param font
        ///</param>

        public static TURawImage GetChar32(string c32, Font font)
        {
            Bitmap bm = null;
            TURawImage ret = null;
            Size sz;
            var offsetY = (int)(0);
            byte[] gs = null;
            var w = 0;
            ret = null;
            sz = PF.Measure(c32, font);
            w = (int)Math.Ceiling((double)sz.Width);
            bm = PF.GetBitmap(c32, font);
            // Trims a third of the gap between the font's line height and its em size from the
            // top. For example, a height of 19 and a size of 16 give an offset of 1.
            offsetY = (int)((((float)(font.Height) - font.Size) / 3));
            if (offsetY != 0)
            {
                var rc = new Rectangle(0, offsetY, w, (int)(font.Size));
                bm = bm.Clone(rc, bm.PixelFormat);
            }
            gs = PF.GetGrayScale(bm);
            ret = new TURawImage(w, (int)(font.Size));
            // Stride w treats the grayscale buffer as rows w pixels wide.
            ret.drawAlpha(0, 0, gs, w, 0xFFFFU);
            var ret1 = (TURawImage)(ret);
            return ret1;
        }

        /// <summary>
        /// This class method gets green value from pixel.
        /// </summary>
        ///
        ///<param name="abgr">
        ///@param depth
        ///</param>

        public static byte GetG(uint abgr, int depth)
        {
            var gd = depth >> 2;
            var ret = (byte)((abgr >> gd) & ((1 << gd) - 1));
            return ret;
        }

        /// <summary>
        /// This class method extracts the red channel portion of color
        /// data from the specified pixel and depth.
        /// </summary>
        ///
        ///<param name="abgr">
        ///@param depth
        ///</param>

        public static byte GetR(uint abgr, int depth)
        {
            byte ret;
            var gd = depth >> 2;
            ret = (byte)(abgr & ((1 << gd) - 1));
            return ret;
        }

        /// <summary>
        /// This class method returns whether the specified pixel is a maximal alpha value pixel.
        /// </summary>
        ///
        ///<param name="abgr">
        ///</param>

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsMaxAlpha(uint abgr)
        {
            var ret = false;
            return ret;
        }

        /// <summary>
        /// This class method returns the value 0xff.
        /// </summary>
        ///

        public static byte MaxVal()
        {
            byte ret = 0xff;
            return ret;
        }

        /// <summary>
        /// This class method converts channel values to pixel values.
        /// </summary>
        ///
        ///<param name="a">
        ///@param b
        ///@param g
        ///@param r
        ///@param depth
        ///</param>

        public static uint ToABGR(byte a, byte b, byte g, byte r, int depth)
        {
            // Packs depth/4-bit channels from red in the low bits up to alpha, as GetR to GetA
            // read them.
            var gd = depth >> 2;
            var ret = ((uint)(a) << gd * 3)
          | ((uint)(b) << gd * 2) | ((uint)(g) << gd) | r;
            return ret;
        }

        /// <summary>
        /// This class method creates an array of bytes representing the specified pixel array.
        /// </summary>
        ///
        ///<param name="buf">
        ///</param>

        public static Byte[] ToByte(uint[] buf)
        {
            Byte[] ret = null;
            ret = new Byte[buf.Length << 2];
            // The byte order of the copy follows the machine's endianness.
            System.Buffer.BlockCopy(buf, 0, ret, 0, ret.Length);
            return ret;
        }

        /// <summary>
        /// This class method creates an array of bytes representing the specified pixel array.
        /// </summary>
        ///
        ///<param name="buf">
        ///</param>

        public static Byte[] ToByte(ushort[] buf)
        {
            Byte[] ret = null;
            ret = new Byte[buf.Length << 1];
            System.Buffer.BlockCopy(buf, 0, ret, 0, ret.Length);
            return ret;
        }

        /// <summary>
        /// This instance method sets the specified value to all the color data of these pixels.
        /// </summary>
        ///
        ///<param name="abgr">
        ///</param>

        public void clear(uint abgr)
        {
            mBA.clear(abgr);
        }

        /// <summary>
        /// This instance method clears all pixel data using clear(0).
        /// </summary>
        ///

        public void clear()
        {
            clear(0);
        }

        /// <summary>
        /// This instance method creates a copy of the specified area using copy.
        /// </summary>
        ///
        ///<param name="x">
        ///@param y
        ///@param width
        ///@param height
        ///</param>

        public TURawImage clone(int x, int y, int width, int height)
        {
            TURawImage ret = null;
            ret = new TURawImage(width, height, Depth);
            // Copy through getPixel and setPixel, so a source area outside this image gives zeros
            // and destination pixels outside the new image are dropped.
            copy(x, y, ret, 0, 0, width, height);
            return ret;
        }

        /// <summary>
        /// Copies pixel data between dedicated TURawImage objects.
        ///
        /// 専用 TURawImageオブジェクト間で画素データコピーをする。
        /// </summary>
        ///
        ///<param name="sx">
        ///@param  sy
        ///@param dst
        ///@param dx
        ///@param dy
        ///@param width
        ///@param height
        ///</param>

        public void copy(int sx, int sy, TURawImage dst, int dx, int dy, int width, int height)
        {
            int x, y;
            y = 0;
            while (y < height)
            {
                x = 0;
                while (x < width)
                {
                    var abgr = getPixel(sx + x, sy + y);
                    dst.setPixel(dx + x, dy + y,
                                 abgr);
                    x = x + 1;
                }
                y = y + 1;
            }
        }

        /// <summary>
        /// This instance method draws the pixels of the passed TURawImage object at the passed point onto the pixel data that an own instance manages.
        /// </summary>
        ///
        ///<param name="x">
        ///@param y
        ///@param turi
        ///</param>

        public void draw(int x, int y, TURawImage turi)
        {
            int ix, iy;
            iy = 0;
            while (iy < turi.Height)
            {
                ix = 0;
                while (ix < turi.Width)
                {
                    // Draws through drawPixel, so the pixels blend with the alpha test and are
                    // clipped to this image.
                    drawPixel(x + ix, y + iy, turi.getPixel(ix, iy));
                    ix = ix + 1;
                }
                iy = iy + 1;
            }
        }

        /// <summary>
        /// This instance method draws a grayscale image.
        /// </summary>
        ///
        ///<param name="x">
        ///@param y
        ///@param buf
        ///@param stride
        ///@param abgr
        ///@param width
        ///@param height
        ///</param>

        public void drawAlpha(int x, int y, Byte[] buf, int stride, uint abgr, int width, int height)
        {
            int ix, iy;
            uint pixel;
            // lim is the largest channel value at this depth: 15 for 16-bit, 255 for 32-bit.
            // imgHeight is the number of whole rows in buf.
            int depth = mBA.Depth, lim = (1 << (depth >> 2)) - 1, imgHeight = (int)(buf.Length / stride);
            iy = 0;
            while (iy < height)
            {
                ix = 0;
                while (ix < width)
                {
                    // Nearest-neighbour scaling of the source to width by height. The grayscale
                    // value is scaled to lim and capped at the alpha of abgr, then becomes the
                    // alpha above the colour channels of abgr.
                    pixel = (uint)(Math.Min(((byte)(buf[iy * imgHeight // 縦座標
                              / height * stride + ix * stride / width] // 横座標
                              * lim / 255)), GetA(abgr, depth)) << ((depth * 3) >> 2)) // bgr
                      | GetBGR(abgr, depth);
                    drawPixel(x + ix, y + iy, pixel);
                    ix = ix + 1;
                }
                iy = iy + 1;
            }
        }

        /// <summary>
        /// This instance method draws a grayscale image.
        /// </summary>
        ///
        ///<param name="x">
        ///@param y
        ///@param buf
        ///@param stride
        ///@param abgr
        ///</param>

        public void drawAlpha(int x, int y, Byte[] buf, int stride, uint abgr)
        {
            int ix, iy, i = 0;
            uint pixel;
            int depth = mBA.Depth, lim = (1 << (depth >> 2)) - 1;
            iy = 0;
            // Walks buf in rows of stride, so a buffer whose length is not a multiple of stride
            // ends with a partial row.
            while (i < buf.Length)
            {
                ix = 0;
                while (ix < stride && i < buf.Length)
                {
                    pixel = (uint)(Math.Min(((byte)(buf[i] * lim / 255)), GetA(abgr, depth)) << ((depth * 3) >> 2)) // bgr
                      | GetBGR(abgr, depth);
                    drawPixel(x + ix, y + iy, pixel);
                    i = i + 1;
                    ix = ix + 1;
                }
                iy = iy + 1;
            }
        }
        /// <summary>
        /// This instance method draws a system bitmap.
        /// </summary>
        ///
        ///<param name="x">
        ///@param y
        ///@param bm
        ///@param bx
        ///@param by
        ///@param bwidth
        ///@param bheight
        ///</param>

        public void drawBitmap(int x, int y, Bitmap bm, int bx, int by, int bwidth, int bheight)
        {
            draw(x, y, CreateFromBitmap(bm, mBA.Depth, bx, by, bwidth, bheight));
        }
        /// <summary>
        /// This instance method draws a system bitmap.
        /// </summary>
        ///
        ///<param name="x">
        ///@param y
        ///@param bm
        ///</param>

        public void drawBitmap(int x, int y, Bitmap bm)
        {
            draw(x, y, CreateFromBitmap(bm, mBA.Depth));
        }
        /// <summary>
        /// This instance method draws a straight line.
        /// </summary>
        ///
        ///<param name="x1">
        ///@param y1
        ///@param x2
        ///@param y2
        ///@param abgr
        ///@param width
        ///</param>

        public void drawLine(int x1, int y1, int x2, int y2, uint abgr, int width)
        {
            float smooth;
            int i, maxspan, xspan, yspan;
            xspan = x2 - x1;
            yspan = y2 - y1;
            maxspan = Math.Max(Math.Abs(xspan), Math.Abs(yspan));
            // Centres the square pen on the line; for example, a width of 3 gives an offset of 1.
            smooth = (float)(((width) - 1) / 2.0);
            // Stamps a square at the start, then one at each of maxspan evenly spaced steps. If
            // the two points are the same, maxspan is 0 and only one square is drawn.
            fillRect((int)(x1 - smooth), (int)(y1 - smooth), width, width, abgr);
            i = 1;
            while (i <= maxspan)
            {
                fillRect((int)(x1 + (float)xspan * i / maxspan - smooth),
                  (int)(y1 + (float)yspan * i / maxspan - smooth), width, width,
                  abgr);
                i = i + 1;
            }
        }
        /// <summary>
        /// This instance method draws a straight line.
        /// </summary>
        ///
        ///<param name="x1">
        ///@param y1
        ///@param x2
        ///@param y2
        ///@param abgr
        ///</param>

        public void drawLine(int x1, int y1, int x2, int y2, uint abgr)
        {
            drawLine(x1, y1, x2, y2, abgr, 1);
        }

        /// <summary>
        /// This instance method draws an abgr value at x and y, blending it when alpha test is on.
        /// </summary>
        ///
        ///<param name="x">
        ///@param y
        ///@param abgr
        ///</param>

        public void drawPixel(int x, int y, uint abgr)
        {
            if ((((((x) < 0) || ((y) < 0)) || ((x) >= mWidth)) || ((y) >= mHeight)))
            {
                return;
            }
            var dstAlpha = (byte)(getA(x, y));
            // Blending only happens when the alpha test is on and the destination already has
            // alpha. Otherwise the pixel is written as is, and a transparent source then erases.
            if ((((mAlphaTest != false) &&
                  (!(IsMaxAlpha(abgr)))) && (dstAlpha != 0)))
            {
                byte alpha = GetA(abgr, mBA.Depth);
                // A fully transparent source leaves a pixel with alpha untouched.
                if (alpha == 0)
                {
                    return;
                }
                // The blend uses the channel maximum of the depth (15 for 16-bit, 255 for 32-bit),
                // and ToABGR packs the channels at that depth.
                int max = (1 << (mBA.Depth >> 2)) - 1;
                int rev = max - alpha;
                this[y,x] = (uint)(ToABGR((byte)(dstAlpha + (max - dstAlpha) * alpha / max),
                               (byte)((GetB(abgr, mBA.Depth) * alpha + getB(x, y) * rev) / max),
                               (byte)((GetG(abgr, mBA.Depth) * alpha + getG(x, y) * rev) / max),
                               (byte)((GetR(abgr, mBA.Depth) * alpha + getR(x, y) * rev) / max),
                               mBA.Depth
                               ));
                return;
            }
            setPixel(x, y, abgr);
        }
        /// <summary>
        /// This instance method draws a rectangle.
        /// </summary>
        ///
        ///<param name="x">
        ///@param y
        ///@param width
        ///@param height
        ///@param abgr
        ///</param>

        public void drawRect(int x, int y, int width, int height, uint abgr)
        {
            // Edges are filled as four strips so that no corner is drawn twice, which matters when
            // alpha blends.
            fillRect(x, y, (width), 1, abgr);
            fillRect(x, y + 1, 1, (height - 2), abgr);
            fillRect((x + width - 1), y + 1, 1, (height - 2), abgr);
            fillRect(x, (y + height - 1), (width), 1, abgr);
        }

        /// <summary>
        /// This instance method draws the character string s from the position of x and y.
        /// </summary>
        ///
        ///<param name="s">
        ///@param x
        ///@param y
        ///@param abgr
        ///@param font
        ///</param>

        public void drawString(String s, int x, int y, uint abgr, Font font)
        {
            Bitmap bm = null;
            bm = PF.GetBitmap(s, font);
            drawAlpha(x, y, PF.GetGrayScale(bm), bm.Width, abgr);
        }
        /// <summary>
        /// This instance method paints the area which is painted on (x, y)
        /// and is the same pixel value as the paint area on (x, y).
        /// </summary>
        ///
        ///<param name="x">
        ///@param y
        ///@param abgr
        ///</param>

        public void fill(int x, int y, uint abgr)
        {
            // A seed outside the image does nothing.
            if ((((x) < 0) || ((y) < 0)) || ((x) >= mWidth) || ((y) >= mHeight)) return;
            var pix = (uint)(getPixel(x, y)); // 対象ARGB
            byte[] lookupBuf = null;
            // Marks filled pixels so that a fill colour equal to the target colour cannot loop
            // forever.
            lookupBuf = new Byte[mWidth * mHeight];
            lookupBuf[y * mWidth + x] = 1;
            setPixel(x, y, abgr);
            int maxX, minX, maxY, minY;
            minX = maxX = x;
            minY = maxY = y;
            var found = true;
            // Each pass only rescans the bounding box of the last pass's new pixels, widened by
            // one. It repeats until a pass adds nothing.
            while (found)
            {
                found = false;
                var xs = Math.Max(0, minX - 1);
                var xe = Math.Min(mWidth - 1, maxX + 1);
                var ys = Math.Max(0, minY - 1);
                var ye = Math.Min(mHeight - 1, maxY + 1);
                for (var iy = ys; iy <= ye; iy = iy + 1)
                {
                    for (var
                      ix = xs; ix <= xe; ix = ix + 1)
                    {
                        if (lookupBuf[iy * mWidth + ix] != 0) continue;
                        var pix2 = (uint)(getPixel(ix, iy)); // 対象ARGB
                        if (pix2 != pix) continue;
                        // Skips a candidate unless one of its four neighbours is already filled,
                        // so the fill spreads only through edge-connected pixels.
                        if ((((iy == 0) || (lookupBuf[(iy - 1) * mWidth + ix] == 0))
                          && (((iy == mHeight - 1) || (lookupBuf[(iy + 1) * mWidth + ix] == 0))
                              && ((ix == 0) || (lookupBuf[iy * mWidth + ix - 1] == 0))
                              && ((ix == mWidth - 1) || (lookupBuf[iy * mWidth + ix + 1] == 0))))) continue;
                        setPixel(ix, iy, abgr);
                        lookupBuf[iy * mWidth + ix] = 1;
                        if (found == false)
                        {
                            found = true;
                            // The box restarts from this pass's new pixels, not from the whole
                            // filled area.
                            minX = maxX = ix;
                            maxY = minY = iy;
                        }
                        else
                        {
                            if (ix < minX)
                            {
                                minX = ix;
                            }
                            if (ix > maxX)
                            {
                                maxX = ix;
                            }
                            if (iy < minY)
                            {
                                minY = iy;
                            }
                            if (iy > maxY)
                            {
                                maxY = iy;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This instance method paints a area.
        /// </summary>
        ///
        ///<param name="x">
        ///@param y
        ///@param width
        ///@param height
        ///@param abgr
        ///</param>

        public void fillRect(int x, int y, int width, int height, uint abgr)
        {
            int ix, iy;
            iy = 0;
            while (iy < height)
            {
                ix = 0;
                while (ix < width)
                {
                    drawPixel(x + ix, y + iy, abgr);
                    ix = ix + 1;
                }
                iy = iy + 1;
            }
        }

        /// <summary>
        /// This instance method returns the alpha value of getPixel(x, y).
        /// </summary>
        ///
        ///<param name="x">
        ///@param y
        ///</param>

        public byte getA(int x, int y)
        {
            return GetA(getPixel(x, y), mBA.Depth);
        }

        public byte[] getBuffer()
        {
            return mBA.Buffer;
        }

        /// <summary>
        /// This instance method returns the blue value of getPixel(x, y).
        /// </summary>
        ///
        ///<param name="x">
        ///@param y
        ///</param>

        public byte getB(int x, int y)
        {
            return GetB(getPixel(x, y), mBA.Depth);
        }

        /// <summary>
        /// This instance method returns the green value of getPixel(x, y).
        /// </summary>
        ///
        ///<param name="x">
        ///@param y
        ///</param>

        public byte getG(int x, int y)
        {
            return GetG(getPixel(x, y), mBA.Depth);
        }

        /// <summary>
        /// This instance method returns the red value of getPixel(x, y).
        /// </summary>
        ///
        ///<param name="x">
        ///@param y
        ///</param>

        public byte getR(int x, int y)
        {
            return GetR(getPixel(x, y), mBA.Depth);
        }

        /// <summary>
        /// This instance method returns pixel values where this[y][x] or at position (x, y).
        /// </summary>
        ///
        ///<param name="x">
        ///@param y
        ///</param>

        public uint getPixel(int x, int y)
        {
            uint ret;
            // Reads outside the image return 0.
            if ((((((x) < 0) || ((y) < 0)) || ((x) >= mWidth)) || ((y) >= mHeight)))
            {
                ret = (0U);
            }
            else
            {
                ret = (uint)(mBA[y * mWidth + x]);
            }
            return ret;
        }

        /// <summary>
        /// This instance method restores the last flag from the stack of alpha tests.
        /// </summary>
        ///

        public void popAlphaTest()
        {
            // Throws if it is called more times than pushAlphaTest.
            mAlphaTest = ((bool)(mStackAlphaTest.Pop()));
        }

        /// <summary>
        /// This instance method pushes the current flag onto the stack of alpha tests and sets val.
        /// </summary>
        ///
        ///<param name="val">
        ///</param>

        public void pushAlphaTest([MarshalAs(UnmanagedType.U1)] bool val)
        {
            mStackAlphaTest.Push(mAlphaTest);
            mAlphaTest = val;
        }

        /// <summary>
        /// This instance method calls BitArray#replace(src, dst).
        /// </summary>
        ///
        ///<param name="src">
        ///@param dst
        ///</param>

        public void replace(uint src, uint dst)
        {
            mBA.replace(src, dst);
        }

        /// <summary>
        /// This instance method writes bit array data to an own byte array.
        /// </summary>
        ///
        ///<param name="dt">
        ///@param abgr
        ///</param>

        public void set1bitData(byte[] dt, uint abgr)
        {
            int ix, iy;
            var pos = 0;
            iy = 0;
            while (iy < mHeight)
            {
                ix = 0;
                while (ix < mWidth)
                {
                    // Reads one bit per pixel, least significant bit first within each byte, in
                    // row order. A set bit writes abgr and a clear bit writes 0.
                    setPixel(ix, iy, (uint)(((dt[pos >> 3] >> (pos & 7)) & 1)) * abgr);
                    pos = pos + 1;
                    ix = ix + 1;
                }
                iy = iy + 1;
            }
        }

        /// <summary>
        /// This instance method sets the abgr value at x and y.
        /// </summary>
        ///
        ///<param name="x">
        ///@param y
        ///@param abgr
        ///</param>

        public void setPixel(int x, int y, uint abgr)
        {
            // Writes outside the image are dropped.
            if (x < 0 || x >= mWidth || y < 0 || y >= mHeight) return;
            mBA[y * mWidth + x] = abgr;
        }
    }
}
