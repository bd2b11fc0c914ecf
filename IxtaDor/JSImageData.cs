/*
 * Pairs a byte array of four bytes per pixel with its width and height; the array is either
 * allocated zero-filled or taken from the caller.
 */
namespace IxtaDor {
	public class JSImageData {
		protected byte[] mData;
		protected ulong mWidth;
		protected ulong mHeight;
		
		public JSImageData(ulong width, ulong height) {
			mData = new byte[width * height << 2];
			mWidth = width;
			mHeight = height;
		}
		public JSImageData(byte[] ary, ulong width, ulong height) {
			mData = ary;
			mWidth = width;
			mHeight = height;
		}
		/// <summary>
		/// 64 bytes at width 4 give (64 / 4) &gt;&gt; 2 = 4 rows.
		/// </summary>
		public JSImageData(byte[] ary, ulong width) :
			this(ary, width, (ulong)ary.Length / width >> 2) {
		}
		public byte[] data {
			get {
				return mData;
			}
		}
		public ulong width {
			get {
				return mWidth;
			}
		}
		public ulong height {
			get {
				return mHeight;
			}
		}
	}
}
