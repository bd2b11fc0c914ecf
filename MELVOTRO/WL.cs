/*
 * Renders strings into bitmaps on a fixed grid. Each character takes height/2 pixels, or a full
 * height when its code is from 256 through 65376. Characters are drawn one at a time, so the
 * spacing ignores the font's own advances. Fonts are cached per pixel size together with
 * horizontal and vertical offsets, measured once from a drawn cross glyph, and these offsets
 * position every character.
 */
using System.Collections.Generic;
using System.Drawing;

namespace MELVOTRO
{
	public class WL
	{
		private static Bitmap sBMP = new Bitmap(1, 1);
		private static Dictionary<int, Font> sFont = new Dictionary<int, Font>();
		private static Dictionary<int, float> sFDX = new Dictionary<int, float>();
		private static Dictionary<int, float> sFDY = new Dictionary<int, float>();
		public static FontStyle sFontStyle = FontStyle.Bold;

		private static int GetLengthZ(string s)
		{
			int len, i;
			if (s == null)
			{
				return 0;
			}
			len = 0;
			// Counts half-width cells: "aあ" gives 1 + 2 = 3.
			for (i = 0; i <= s.Length - 1; i++)
			{
				len = len + 1;
				if (WL.isZenkaku(s[i]) != 0)
				{
					len = len + 1;
				}
			}
			return len;
		}

		private static byte isZenkaku(char wc)
		{
			byte ret;
			if (((wc >= 256) &&
				(wc <= 65376)))
			{
				ret = 1;
			}
			else
			{
				ret = 0;
			}
			return ret;
		}

		private static void renewFDXY(int tw, int th)
		{
			int x1, x2, y, x, y1, y2;
			Bitmap gbmp = null;
			// Both offsets start at 0 and stay there if the scans below find no run.
			WL.sFDX.Add(tw, 0.0f);
			WL.sFDY.Add(tw, 0.0f);
			gbmp = new Bitmap(tw, th);
			byte a;
			Color pc = Color.White;
			// Draws a symmetric cross glyph to measure where it actually lands in a tw×th cell.
			Graphics.FromImage(gbmp).DrawString("╋", WL.sFont[tw], new SolidBrush(pc), 0.0f, 0.0f);
			x1 = 0;
			x2 = 0;
			for (y = 1; y <= th - 1; y++)
			{
				for (x = 0; x <= tw - 1; x++)
				{
					Color c = gbmp.GetPixel(x, y);
					a = c.A;
					// Rows are scanned from y = 1 for the first opaque run. x1 is its first column
					// and x2 its last.
					if ((x1 == 0) && (a != 0))
					{
						x1 = x;
					}
					if ((x1 != 0) && (x2 == 0) && (a == 0))
					{
						x2 = x - 1;
						break;
					}
				}
				if ((x1 != 0) && (x2 != 0))
				{
					// This centers the run in the cell: tw 60 with a run from 28 to 31 gives (60 -
					// 59) / 2 = 0.5.
					WL.sFDX[tw] = (float)((tw - (x1 + x2)) / 2.0);
					break;
				}
			}
			y1 = 0;
			y2 = 0;
			for (x = 1; x <= tw - 1; x++)
			{
				for (y = 0; y <= th - 1; y++)
				{
					Color c = gbmp.GetPixel(x, y);
					a = c.A;
					if ((y1 == 0) && (a != 0))
					{
						y1 = y;
					}
					if ((y1 != 0) && (y2 == 0) && (a == 0))
					{
						y2 = y - 1;
						break;
					}
				}
				if ((y1 != 0) && (y2 != 0))
				{
					WL.sFDY[tw] = (float)((th - (y1 + y2)) / 2.0);
					break;
				}
			}
		}

		public static void initFont(int size)
		{
			// The early return keeps renewFDXY from adding the same key twice, which
			// Dictionary.Add would reject with an ArgumentException.
			if (WL.sFont.ContainsKey(size))
			{
				return;
			}
			WL.sFont.Add(size, new Font("MS Gothic", size, WL.sFontStyle, GraphicsUnit.Pixel));
			WL.renewFDXY(size, size);
		}

		public static Bitmap getBitmap(string s, float height, Color fc, Color bc)
		{
			int k;
			float dx;
			Bitmap bmp = null;
			Graphics gra = null;
			if (s == null)
			{
				return null;
			}
			// Fonts and offsets are keyed by the height truncated to int, so a height of 20.7 uses
			// size 20.
			WL.initFont((int)height);
			// Width is cells × height / 2, so "aあ" at height 60 gives a 90 × 60 bitmap.
			bmp = new Bitmap((int)((double)WL.GetLengthZ(s) * height / 2.0), (int)height);
			gra = Graphics.FromImage(bmp);
			// The three-argument overload passes Color.Empty, which leaves the background
			// unfilled.
			if (bc != Color.Empty)
			{
				using (SolidBrush b = new SolidBrush(bc)) gra.FillRectangle(b, 0, 0, bmp.Width, bmp.Height);
			}
			dx = WL.sFDX[(int)height];
			for (k = 0; k <= s.Length - 1; k++)
			{
				using (SolidBrush b = new SolidBrush(fc)) gra.DrawString("" + s[k], WL.sFont[(int)height], b, dx, WL.sFDY[(int)height]);
				if (WL.isZenkaku(s[k]) != 0)
				{
					// Wide characters advance by a full height, all others by half a height.
					dx = (float)((double)dx + height);
				}
				else
				{
					dx = (float)(dx + height / 2.0);
				}
			}
			gra.Dispose();
			return bmp;
		}

		public static Bitmap getBitmap(string s, float height, Color fc)
		{
			return WL.getBitmap(s, height, fc, Color.Empty);
		}
	}
}
