/*
 * Pairs a byte array of one bit per pixel with its width and height.
 */
namespace IxtaDor {
	public class JSImageData1 {
		protected byte[] mData;
		protected int mWidth;
		protected int mHeight;
		
		public JSImageData1(byte[] data, int width, int height) {
			mData = data;
			mWidth = width;
			mHeight = height;
		}
		/// <summary>
		/// Height is total bits over width: 2 bytes at width 4 give 4 rows.
		/// </summary>
		public JSImageData1(byte[] data, int width) :
			this(data, width, (data.Length << 3) / width) {
		}
		/// <summary>
		/// Rounds up: a 3 by 3 image needs (9 + 7) &gt;&gt; 3 = 2 bytes.
		/// </summary>
		public JSImageData1(int width, int height) :
			this(new byte[(width * height + 7) >> 3], width, height) {
		}
		public byte[] data {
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
