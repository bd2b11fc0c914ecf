/*
 * Adds per-pixel access to the one-bit image, packing pixels row by row with the first pixel of
 * each byte in its highest bit.
 */
namespace IxtaDor {
	public class JSImageData1Ex : JSImageData1 {
		public JSImageData1Ex(int width, int height) : base(width, height) {
		}
		public int adr(int x,
				int y) {
			int ret = (y * mWidth + x) >> 3;
			return ret;
		}
		/// <summary>
		/// With width 10, pixel (3, 1) is bit 13, so adr gives 13 &gt;&gt; 3 = 1 and bit gives 7 -
		/// 5 = 2.
		/// </summary>
		public int bit(int x,
				int y) {
			int ret = 7 - ((y * mWidth + x) & 7);
			return ret;
		}
		public JSImageData1Ex clone(int x, int y, int width, int height) {
			JSImageData1Ex ret = null;
			ret = new JSImageData1Ex(width, height);
			for (int dy = 0; dy < height; dy ++) {
				for (int dx = 0; dx < width; dx ++) {
					ret.setPixel(dx, dy, getPixel(x + dx, y + dy));
				}
			}
			return ret;
		}
		public int getPixel(int x,
				int y) {
			int ret = (data[adr(x, y)] >> bit(x, y)) & 1;
			return ret;
		}
		/// <summary>
		/// val should be 0 or 1, since it is ORed in unmasked.
		/// </summary>
		public void setPixel(int x,
				int y,
				int val) {
			int ix = adr(x, y);
			int bit = this.bit(x, y);
			data[ix] = (byte)(data[ix] & (~(1 << bit)));
			data[ix] = (byte)(data[ix] | (val << bit));
		}
	}
}
