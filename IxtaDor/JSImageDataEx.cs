/*
 * Adds 32-bit pixel access to the four-bytes-per-pixel image. Each pixel is stored little-endian,
 * its first byte holding bits 0 to 7 and its fourth bits 24 to 31, so getPixel returns what
 * setPixel stored. getPixels and getPixelsABGR4444 flatten the image row by row, and clone copies
 * a rectangle into a new image.
 */
namespace IxtaDor {
	public class JSImageDataEx : JSImageData {
		public JSImageDataEx(int width, int height) : base((ulong)width, (ulong)height) {
		}
		public JSImageDataEx clone(int x, int y, int width, int height) {
			JSImageDataEx ret = null;
			ret = new JSImageDataEx(width, height);
			for (int dy = 0; dy < height; dy ++) {
				for (int dx = 0; dx < width; dx ++) {
					ret.setPixel(dx, dy, getPixel(x + dx, y + dy));
				}
			}
			return ret;
		}
		public uint getPixel(int x,
				int y) {
			int ix = index(x, y);
			uint ret = data[ix];
			ix ++;
			ret |= (uint)data[ix] << 8;
			ix ++;
			ret |= (uint)data[ix] << 16;
			ix ++;
			ret |= (uint)data[ix] << 24;
			return ret;
		}
		/// <summary>
		/// Passes the pixel to UT.ChangeDepthRGBA with 8 and 4 and keeps the low 16 bits of the
		/// result.
		/// </summary>
		public ushort getPixelABGR4444(int x,
				int y) {
			ushort ret = (ushort)UT.ChangeDepthRGBA(getPixel(x, y), 8, 4);
			return ret;
		}
		public ushort[] getPixelsABGR4444() {
			ushort[] ret = null;
			int idx = 0;
			ret = new ushort[width * height];
			for (int y = 0; (ulong)y < height; y ++) {
				for (int x = 0; (ulong)x < width; x ++) {
					ret[idx] = getPixelABGR4444(x, y);
					idx ++;
				}
			}
			return ret;
		}
		public uint[] getPixels() {
			uint[] ret = null;
			int idx = 0;
			ret = new uint[width * height];
			for (int y = 0; (ulong)y < height; y ++) {
				for (int x = 0; (ulong)x < width; x ++) {
					ret[idx] = getPixel(x, y);
					idx ++;
				}
			}
			return ret;
		}
		/// <summary>
		/// The product is formed in long so y * width cannot overflow int before the shift: width
		/// 100, (2, 3) gives 302 &lt;&lt; 2 = 1208.
		/// </summary>
		public int index(int x,
				int y) {
			int ret = (int)((y * (long)mWidth + x) << 2);
			return ret;
		}
		public void setPixel(int x,
				int y,
				uint val) {
			int ix = index(x, y);
			data[ix] = (byte)(val & 0xFF);
			ix ++;
			val >>= 8;
			data[ix] = (byte)(val & 0xFF);
			ix ++;
			val >>= 8;
			data[ix] = (byte)(val & 0xFF);
			ix ++;
			val >>= 8;
			data[ix] = (byte)val;
		}
	}
}
