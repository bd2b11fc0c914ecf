/*
 * Packs bitmaps into one texture in horizontal shelves. Each shelf keeps its top y and height,
 * plus the x and width of every image placed on it. add places a bitmap on the first shelf of
 * exactly its height that has room right of its last image. Failing that, it opens a new shelf at
 * x 0 below the last shelf. It then uploads the pixels there and returns the position as a
 * fraction of the texture size.
 */
using System.Collections.Generic;
using System.Drawing;

namespace ObdaTor {
	public class TexAtlas : Texture {
		List<int> mLineY = new List<int>();
		List<int> mLineHeight = new List<int>();
		List<List<int>> mLineX = new List<List<int>>();
		List<List<int>> mLineWidth = new List<List<int>>();

		public TexAtlas(ushort width, ushort height, uint format, uint type):
				base(width, height, format, type) {
		}
		public TexAtlas(ushort width, ushort height, uint format):
			this(width, height, format, GL.UNSIGNED_BYTE) {}

		public TexAtlas(ushort width, ushort height):
			this(width, height, GL.RGBA) {}

		public float[] add(Bitmap bm) {
			int c, i, r = 0;
			int p;
			List<int> x = null;
			List<int> w = null;
			c = 0;
			r = 0;
			// On a 256-wide atlas, a shelf holding images at x 0 and 100, each 100 wide, gives p
			// 200: a 50-wide image fits at x 200, a 60-wide one does not.
			for (i = 0; i < mLineHeight.Count; i++) {
				if (mLineHeight[i] != bm.Height) {
					continue;
				}
				int wc = mLineX[i].Count - 1;
				p = mLineX[i][wc] + mLineWidth[i][wc];
				if (mWidth - p < bm.Width) {
					continue;
				}
				c = p;
				r = mLineY[i];
				mLineX[i].Add(c);
				mLineWidth[i].Add(bm.Width);
				break;
			}
			// (0,0) is how the method tells that no existing shelf took the image.
			if (c == 0 && r == 0) {
				int cc = mLineY.Count;
				if (cc > 0) {
					r = mLineY[cc-1] + mLineHeight[cc-1];
				}
				mLineY.Add(r);
				mLineHeight.Add(bm.Height);
				x = new List<int>();
				x.Add(0);
				mLineX.Add(x);
				w = new List<int>();
				w.Add(bm.Width);
				mLineWidth.Add(w);
			}

			texSubImage2D(c, r, bm);
			// A placement at x 200, y 0 on a 256×256 texture returns 0.78125, 0; this is the
			// image's origin, not its far corner.
			return new float[] {
				(float)c/(float)mWidth, (float)r/(float)mHeight};
		}
	}
}
