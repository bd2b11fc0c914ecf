using System;
using System.Collections.Generic;
using System.Drawing;
namespace IxtaDor
{
    /// <summary>
    /// Grid of pixel values stored row-major in a BitArray, so element (x, y) lives at index y *
    /// Width + x. Width and height are kept separately from the array and are not checked against
    /// its length.
    /// </summary>
    public class Data2
    {
        private int mWidth;
        private int mHeight;
        private BitArray mData;

        /// <summary>
        /// This property returns Width / 4, rounded up.
        /// </summary>
        ///
        public int BWidth
        {
            get
            {
                // Counts 4x4 blocks across, counting a partial block as whole; for example, a
                // width of 10 gives (10 + 3) >> 2 = 3.
                var ret = (mWidth + 3) >> 2;
                return ret;
            }
        }

        /// <summary>
        /// This property returns Height / 4, rounded up.
        /// </summary>
        ///
        public int BHeight
        {
            get
            {
                // Counts 4x4 blocks down, counting a partial block as whole; for example, a height
                // of 5 gives 2.
                var ret = (mHeight + 3) >> 2;
                return ret;
            }
        }

        /// <summary>
        /// This property returns Width.
        /// </summary>
        ///
        public int Width
        {
            get
            {
                var ret = mWidth;
                return ret;
            }
        }

        /// <summary>
        /// This property returns Height.
        /// </summary>
        ///
        public int Height
        {
            get
            {
                var ret = mHeight;
                return ret;
            }
        }

        /// <summary>
        /// This property returns 1 &lt;&lt; UT.Digit2(Width).
        /// </summary>
        ///
        public int Width2
        {
            get
            {
                // The result is a power of two derived from UT.Digit2 of the width.
                var ret = (1 << UT.Digit2(mWidth));
                return ret;
            }
        }

        public int Height2
        {
            get
            {
                var ret = (1 << UT.Digit2(mHeight));
                return ret;
            }
        }

        /// <summary>
        /// This property returns the bit depth of the data.
        /// </summary>
        ///
        public int Depth
        {
            get
            {
                var ret = mData.Depth;
                return ret;
            }
        }

        public BitArray Data
        {
            get
            {
                BitArray ret = (BitArray)(mData);
                return ret;
            }
        }

        /// <summary>
        /// This property returns the buffer of the data.
        /// </summary>
        ///
        public byte[] Buf
        {
            get
            {
                return mData.Buffer;
            }
        }

        /// <summary>
        /// This index operation method returns y * Width + x element.
        /// </summary>
        ///
        ///<param name="x">
        ///@param y
        ///</param>

        public uint this[int y, int x]
        {
            get
            {
                // There is no bounds check, so an x of Width or more reads from the next row
                // rather than failing.
                return mData[y * mWidth + x];
            }
            set
            {
                mData[y * mWidth + x] = value;
            }
        }

        public Data2(int width, int height, BitArray data)
        {
            mWidth = width;
            mHeight = height;
            mData = data;
        }

        /// <summary>
        /// This constructor method creates a new BitArray(width * height, depth) before
        /// calling overloaded constructor methods.
        /// </summary>
        ///
        ///<param name="width">
        ///@param height
        ///@param depth
        ///</param>

        public Data2(int width, int height, int depth) : this(width, height, new BitArray(width * height, depth))
        {
        }

        /// <summary>
        /// Leaves the data null; joinRight treats a null buffer as empty and adopts the first
        /// joined piece.
        /// </summary>
        public Data2()
        {
        }

        /// <summary>
        /// This class method copies the rows sy &lt;= y &lt; Height and the columns
        /// sx &lt;= x &lt; Width of src to dst with its offset value (dx, dy).
        /// </summary>
        ///
        ///<param name="src">
        ///@param  dst
        ///@param  sx
        ///@param  sy
        ///@param  dx
        ///@param  dy
        ///</param>

        public static void BlockCopy(Data2 src, int sx, int sy, Data2 dst, int dx, int dy)
        {
            // The copy runs from row sy to src.Height and from column sx to src.Width; the size of
            // dst is not checked here.
            var y = 0;
            while (y < src.Height - sy)
            {
                LineCopy(src, sx, sy + y, dst, dx, dy + y);
                y++;
            }
        }

        /// <summary>
        /// This class method gets a Data2 instance in grayscale of the specified
        /// bitmap with the specified width.
        /// </summary>
        ///
        ///<param name="bm">
        ///@param width
        ///</param>

        public static Data2 CreateGrayScale(Bitmap bm, int width)
        {
            byte[] buf = null;
            buf = PF.GetGrayScale(bm, width);
            var ret = new Data2(width, bm.Height, new BitArray(buf.Length, 8, buf));
            return ret;
        }

        /// <summary>
        /// This class method gets grayscale pixel values from the specified bitmap.
        /// </summary>
        ///
        ///<param name="bm">
        ///</param>

        public static Data2 CreateGrayScale(Bitmap bm)
        {
            var ret = CreateGrayScale(bm, bm.Width);
            return ret;
        }

        /// <summary>
        /// This class method gets grayscale pixel values from the specified bitmap
        /// with a width that is a multiple of four.
        /// </summary>
        ///
        ///<param name="bm">
        ///</param>

        public static Data2 CreateGrayScale4(Bitmap bm)
        {
            // Rounds the width up to a multiple of four, for example 13 becomes 16. The extra
            // columns are whatever PF.GetGrayScale puts there for that width.
            var ret = CreateGrayScale(bm, ((bm.Width + 3) >> 2) << 2);
            return ret;
        }

        /// <summary>
        /// This class method copies the elements sx &lt;= x &lt; Width of the row sy
        /// of src to dst with its offset value (dx, dy).
        /// </summary>
        ///
        ///<param name="src">
        ///@param  dst
        ///@param sx
        ///@param  sy
        ///@param  dx
        ///@param  dy
        ///</param>

        public static void LineCopy(Data2 src, int sx, int sy, Data2 dst, int dx, int dy)
        {
            var x = 0;
            while (x < src.Width - sx)
            {
                dst[dy, dx + x] = src[sy, sx + x];
                x++;
            }
        }

        /// <summary>
        /// This class method joins Data2 instances side by side, each one
        /// to the right of the previous one.
        /// </summary>
        ///
        ///<param name="da">
        ///</param>

        public static Data2 JoinRight(Data2[] da)
        {
            int i;
            // An empty array returns a Data2 with null data and zero size.
            Data2 ret = null;
            ret = new Data2();
            i = 0;
            while (i < da.Length)
            {
                ret.joinRight(da[i]);
                i++;
            }
            return ret;
        }

        /// <summary>
        /// This instance method returns the sorted distinct values of the 4x4 block (bx, by).
        /// </summary>
        ///
        ///<param name="bx">
        ///@param by
        ///</param>

        public BitArray getPalette(int bx, int by)
        {
            var l = new List<uint>();
            int iy, ix;
            uint data;
            BitArray ret = null;
            iy = 0;
            while (iy < 4 && ((by << 2) | iy) < mHeight)
            {
                ix = 0;
                while (ix < 4 && ((bx << 2) | ix) < mWidth)
                {
                    // Block (bx, by) covers pixels 4*bx to 4*bx+3, cut at the right and bottom
                    // edges; the shifts and ORs are the same as by*4+iy and bx*4+ix.
                    data = this[(by << 2) | iy, (bx << 2) | ix];

                    if (!(l.Contains(data)))
                    {
                        l.Add(data);
                    }
                    ix++;
                }
                iy++;
            }
            // Sorting makes two blocks with the same set of values give equal arrays, so
            // getPalette() can find duplicates by sequence.
            l.Sort();
            ret = new BitArray(l.Count, Depth);
            ret.set(l.ToArray());
            return ret;
        }

        /// <summary>
        /// This instance method enumerates the distinct palettes of all 4x4 blocks.
        /// </summary>
        ///

        public List<BitArray> getPalette()
        {
            int ix, iy;
            var l = new List<BitArray>();
            BitArray data = null;
            iy = 0;
            while (iy < BHeight)
            {
                ix = 0;
                while (ix < BWidth)
                {
                    data = getPalette(ix, iy);
                    // A linear search over every palette found so far, so the cost grows with the
                    // number of distinct palettes.
                    if (UT.FindSequenceIndex(l, data) < 0)
                    {
                        l.Add(data);
                    }
                    ix++;
                }
                iy++;
            }
            return l;
        }

        /// <summary>
        /// This instance method joins a data to right side.
        /// </summary>
        ///
        ///<param name="data">
        ///</param>

        public void joinRight(Data2 data)
        {
            // The first piece is adopted by reference rather than copied, so a later resize
            // replaces mData and leaves the source untouched. Writes made before that resize still
            // reach the shared array.
            if (mData == null)
            {
                mWidth = data.mWidth;
                mHeight = data.mHeight;
                mData = data.mData;
            }
            else
            {
                var oWidth = mWidth;
                // The height stays that of the first piece. A taller later piece would copy rows
                // past the new height.
                resize(oWidth + data.Width, mHeight);
                BlockCopy(data, 0, 0, this, oWidth, 0);
            }
        }

        /// <summary>
        /// This instance method resizes a data.
        /// </summary>
        ///
        ///<param name="width">
        ///@param height
        ///</param>

        public void resize(int width, int height)
        {
            int x, y;
            BitArray cpy = null;
            // Pixels outside the old area stay at the initial value of the new BitArray. If the
            // new size is smaller, writes past it are not checked by this loop.
            cpy = new BitArray(width * height, mData.Depth);
            y = 0;
            while (y < mHeight)
            {
                x = 0;
                while (x < mWidth)
                {
                    cpy[y * width + x] = mData[y * mWidth + x];
                    x++;
                }
                y++;
            }
            mWidth = width;
            mHeight = height;
            mData = cpy;
        }

        /// <summary>
        /// This instance method copies dt into this data at the position (x, y).
        /// </summary>
        ///
        ///<param name="x">
        ///@param y
        ///@param dt
        ///</param>

        public void set(int x, int y, Data2 dt)
        {
            BlockCopy(dt, 0, 0, this, x, y);
        }
    }
}
