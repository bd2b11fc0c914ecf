/*
 * Pairs a Uint16Array holding one element per pixel with the image width and height; given only a
 * width, the height is the element count divided by the width, rounded down.
 */
namespace IxtaDor {
	public class JSImageData16 {
		protected Uint16Array mData;
		protected int mWidth;
		protected int mHeight;
		
		public JSImageData16(Uint16Array data, int width, int height) {
			mData = data;
			mWidth = width;
			mHeight = height;
		}
		public JSImageData16(Uint16Array data, int width) :
			this(data, width, data.length / width) {
		}
		public JSImageData16(int width, int height) :
			this(new Uint16Array(width * height), width, height) {
		}
		public Uint16Array data {
			get {
				return mData;
			}
		}
		public int width {
			get {
				return mWidth;
			}
		}
		public int height {
			get {
				return mHeight;
			}
		}
	}
}
