using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
namespace IxtaDor
{
    public class FontData
    {
        private System.Drawing.Font mFont;

        [MarshalAs(UnmanagedType.U1)]
        private bool mColor;

        public System.Drawing.Font Font
        {
            get
            {
                return mFont;
            }
            set
            {
                mFont = value;
                // Cached glyphs were rendered with the old font, so any font change must empty the
                // cache.
                mData.Clear();
            }
        }

        public string FontName
        {
            get
            {
                return mFont.Name;
            }
            set
            {
                mFont = new Font(value, mFont.Size, mFont.Style, mFont.Unit);
                mData.Clear();
            }
        }

        public float FontHeight
        {
            get
            {
                return mFont.Height;
            }
        }

        public float FontSize
        {
            get
            {
                return mFont.Size;
            }
            set
            {
                // A size of zero is ignored and the current font is kept.
                if ((value) == 0)
                {
                    return;
                }
                mFont = new Font(mFont.FontFamily, value, mFont.Style, mFont.Unit);
                mData.Clear();
            }
        }

        public System.Drawing.FontStyle FontStyle
        {
            get
            {
                return mFont.Style;
            }
            set
            {
                mFont = new Font(mFont.FontFamily, mFont.Size, value, mFont.Unit);
                mData.Clear();
            }
        }
        /// <summary>
        /// Glyph cache keyed by ToInt32 of the character.
        /// </summary>
        private Dictionary<int, Data2> mData = new Dictionary<int, Data2>();
        public FontData(Font font, [MarshalAs(UnmanagedType.U1)] bool color)
        {
            mFont = font;
            mColor = color;
        }
        public FontData(Font font)
            : this(font, false)
        {
        }

        /// <summary>
        /// This class method translates the passed s into a char32_t representable array of strings.
        /// </summary>
        ///
        ///<param name="s">
        ///</param>

        public static string[] ToChar32(string s)
        {
            int i;
            var l = new List<string>();
            i = 0;
            while (i < s.Length)
            {
                // A surrogate pair is taken as one character and the index skips its low half. A
                // lone high surrogate at the end of the string makes Substring throw.
                if (Char.IsSurrogate(s, i))
                {
                    l.Add(s.Substring(i, 2));
                    i++;
                }
                else
                {
                    l.Add("" + s[i]);
                }
                i++;
            }
            return l.ToArray();
        }

        /// <summary>
        /// This class method returns an Int32 value representing the pass string.
        /// </summary>
        ///
        ///<param name="c32">
        ///</param>

        public static int ToInt32(string c32)
        {
            var ret = (int)(c32[0]);
            if (c32.Length > 1)
            {
                // Packs the two UTF-16 units into one key, low unit in the low 16 bits. For "A"
                // the key is 0x41.
                ret |= (int)(c32[1]) << 16;
            }
            return ret;
        }

        /// <summary>
        /// This instance method returns the cached grayscale Data2 instance of a char32_t representable passed string.
        /// </summary>
        ///
        ///<param name="c32">
        ///</param>

        public Data2 getData(string c32)
        {
            var key = ToInt32(c32);
            Data2 ret = null;
            if (!(mData.ContainsKey(key)))
            {
                System.Drawing.Color c = System.Drawing.Color.White;
                // Glyphs are rendered in white, so the grayscale value acts as coverage.
                mData[key] = Data2.CreateGrayScale(PF.GetBitmap(c32, mFont,
                  c));
            }
            // The cached instance is shared between calls; joinRight and resize on a result can
            // adopt or change it.
            ret = mData[key];
            return ret;
        }

        /// <summary>
        /// This instance method returns grayscale data of the passed strings array
        /// with a width that is a multiple of four.
        /// </summary>
        ///
        ///<param name="c32">
        ///</param>

        public Data2 getGrayScale4(String[] c32)
        {
            Data2 ret = null;
            ret = getGrayScale(c32);
            var r = ret.Width & 3;
            if (r > 0)
            {
                // Pads on the right to the next multiple of four; for example, a width of 13
                // becomes 13 + 4 - 1 = 16.
                ret.resize(ret.Width + 4 - r, ret.Height);
            }
            return ret;
        }

        /// <summary>
        /// This instance method returns grayscale data of the given string
        /// with a width that is a multiple of four.
        /// </summary>
        ///
        ///<param name="s">
        ///</param>

        public Data2 getGrayScale4(string s)
        {
            return getGrayScale4(ToChar32(s));
        }

        /// <summary>
        /// This instance method returns grayscale data of the passed strings sequence,
        /// the characters joined side by side.
        /// </summary>
        ///
        ///<param name="c32">
        ///</param>

        public Data2 getGrayScale(string[] c32)
        {
            int i;
            var l = new Data2[c32.Length];
            i = 0;
            while (i < c32.Length)
            {
                l[i] = getData(c32[i]);
                i = i + 1;
            }
            return Data2.JoinRight(l);
        }

        /// <summary>
        /// This instance method returns the total width of the data of the passed strings.
        /// </summary>
        ///
        ///<param name="c32">
        ///</param>

        public int measureWidth(String[] c32)
        {
            int i;
            var width = 0;
            i = 0;
            while (i < c32.Length)
            {
                // Measuring renders and caches every glyph it has not seen, just as drawing does.
                width += getData(c32[i]).Width;
                i = i + 1;
            }
            return width;
        }

        /// <summary>
        /// This instance method returns the total width of the data of the passed string.
        /// </summary>
        ///
        ///<param name="s">
        ///</param>

        public int measureWidth(string s)
        {
            return measureWidth(ToChar32(s));
        }
    }
}
