/*
 * Renders a string into one gray-scale image by drawing each character to a bitmap with the stored
 * font and joining the results left to right. The two-argument constructor also records a line
 * height: the larger of Font.Height and the measured height of a sample character.
 */
using System;
using System.Drawing;

namespace IxtaDor
{
	public class FontTex
	{
		private int mTexSize;
		private int mFontSize;
		private Font mFont;
		private bool mColor;

		public FontTex(int texsize, Font font, bool color)
		{
			mTexSize = texsize;
			mFont = font;
			mColor = color;
		}

		public FontTex(int texsize, Font font)
		{
			Size fSize = PF.Measure("あ", font);
			int fHeight = font.Height;
			if ((int)fSize.Height > fHeight)
			{
				fHeight = (int)fSize.Height;
			}

			mFontSize = fHeight;

			mTexSize = texsize;
			mFont = font;
		}

		public Data2 getGrayScale4(string s)
		{
			string str = null;

			Data2 bm = new Data2();
			for (int i = 0; i < s.Length; ++i)
			{
				str = null;
				// A surrogate pair is rendered as a single character. A lone high surrogate at the
				// end of the string makes Substring throw.
				if (Char.IsSurrogate(s[i]))
				{
					str = s.Substring(i, 2);
					++i;
				}
				else
				{
					str = "" + s[i];
				}
				Color color = Color.White;
				bm.joinRight(Data2.CreateGrayScale4(
					PF.GetBitmap(str, mFont, color)));
			}
			return bm;
		}
	}
}
