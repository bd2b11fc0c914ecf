/*
 * Adds row-major access to the 16-bit image: index maps (x, y) to y * width + x, and clone copies
 * the width by height rectangle starting at (x, y) into a new image, pixel by pixel.
 */
namespace IxtaDor {
	public class JSImageData16Ex : JSImageData16 {
		public JSImageData16Ex(int width, int height) : base(width, height) {
		}
		public JSImageData16Ex clone(int x, int y, int width, int height) {
			JSImageData16Ex ret = null;
			ret = new JSImageData16Ex(width, height);
			for (int dy = 0; dy < height; dy ++) {
				for (int dx = 0; dx < width; dx ++) {
					ret.setPixel(dx, dy, getPixel(x + dx, y + dy));
				}
			}
			return ret;
		}
		public ushort getPixel(int x,
				int y) {
			ushort ret = mData[index(x, y)];
			return ret;
		}
		public int index(int x,
				int y) {
			int ret = y * mWidth + x;
			return ret;
		}
		public void setPixel(int x,
				int y,
				ushort val) {
			mData[index(x, y)] = val;
		}
	}
}
