/*
 * Stores a packed image in one byte array: a 10-byte header followed by row-major pixel values of
 * Depth bits each, read and written through BitArray.Get and BitArray.Set. Create builds the
 * header with level 0 and appends the packed bytes from CreateBuffer; the other members decode
 * header fields or turn one pixel into a System.Drawing.Color.
 */
using System.Collections.Generic;

namespace IxtaDor {
	public class TUImage {
		private byte[] mBuf;
		
		/// <summary>
		/// Layout: four fixed signature bytes, level + 0x30, alpha depth in the high and RGB depth
		/// in the low nibble of byte 5, then width and height as little-endian 16-bit values, so
		/// only their low 16 bits survive.
		/// </summary>
		private static List<byte> GetHeader(int width, int height, int depth_rgb, int depth_alpha, int level) {
			List<byte> ret = null;
			System.Console.WriteLine("TUImage#GetHeader depth_rgb=" + depth_rgb + " depth_alpha=" + depth_alpha);
			ret = new List<byte>();
			ret.Add(0x54);
			ret.Add(0x55);
			ret.Add(0x49);
			ret.Add(0x20);
			ret.Add((byte)(level + 0x30));
			ret.Add((byte)((depth_alpha << 4) | depth_rgb));
			ret.Add((byte)width);
			ret.Add((byte)(width >> 8));
			ret.Add((byte)height);
			ret.Add((byte)(height >> 8));
			return ret;
		}
		public byte[] Buf {
			get {
				return mBuf;
			}
		}
		/// <summary>
		/// Bits per pixel: RGB depth 4 and alpha depth 4 give 4 * 3 + 4 = 16.
		/// </summary>
		public int Depth {
			get {
				int ret = DepthRGB * 3 + DepthAlpha;
				return ret;
			}
		}
		public int DepthRGB {
			get {
				int ret = mBuf[5] & 15;
				return ret;
			}
		}
		public int DepthAlpha {
			get {
				int ret = mBuf[5] >> 4;
				return ret;
			}
		}
		public byte Level {
			get {
				byte ret = (byte)(mBuf[4] - 0x30);
				return ret;
			}
		}
		public ushort Width {
			get {
				ushort ret = (ushort)(mBuf[6] | (mBuf[7] << 8));
				return ret;
			}
		}
		public ushort Height {
			get {
				ushort ret = (ushort)(mBuf[8] | (mBuf[9] << 8));
				return ret;
			}
		}
		/// <summary>
		/// Pixels start at byte 10, right after the header; the arguments come as [y, x], which
		/// getPixel32 swaps back.
		/// </summary>
		public uint this[int y, int x] {
			get {
				uint ret = BitArray.Get(Depth, mBuf, 10, y * Width + x);
				return ret;
			}
			set {
				BitArray.Set(Depth, mBuf, 10, y * Width + x, value);
			}
		}
		public TUImage(byte[] buf, int depth_rgb, int depth_alpha) {
			mBuf = buf;
		}
		public TUImage(byte[] buf) {
			mBuf = buf;
		}
		
		public static TUImage Create(int width, int height, int depth_rgb, int depth_alpha, byte[] pixels) {
			List<byte> temp = null;
			System.Console.WriteLine("TUImage#Create width=" + width + " height=" + height + " depth_rgb=" + depth_rgb + " depth_alpha=" + depth_alpha + " pixels->Length=" + pixels.Length);
			temp = GetHeader(width, height, depth_rgb, depth_alpha, 0);
			temp.AddRange(CreateBuffer(depth_rgb, depth_alpha, pixels));
			TUImage ret = new TUImage(temp.ToArray());
			return ret;
		}
		public static TUImage Create(int width, int height, int depth_rgb, int depth_alpha) {
			System.Console.WriteLine("TUImage#Create width=" + width + " height=" + height + " depth_rgb=" + depth_rgb + " depth_alpha=" + depth_alpha);
			TUImage ret = Create(width, height, depth_rgb, depth_alpha, new byte[(width * height) << 2]);
			return ret;
		}
		/// <summary>
		/// pixels.Length &gt;&gt; 2 rounds down, so bytes past the last full group of four are
		/// ignored.
		/// </summary>
		public static byte[] CreateBuffer(int depth_rgb, int depth_alpha, byte[] pixels) {
			BitArray ret = null;
			// One packed value per 4 input bytes, with the first byte in the highest colour bits; the
			// 4th byte, alpha, goes above them only when alpha depth is nonzero.
			ret = new BitArray(pixels.Length >> 2, depth_rgb * 3 + depth_alpha);
			for (int i = 0; i < ret.Count; i ++) {
				int idx = i << 2;
				uint temp;
				temp = 0;
				// With alpha, bytes 0x10, 0x20, 0x30, 0x40 pack to 0x40102030; without it the
				// value is 0x102030.
				temp += pixels[idx];
				idx ++;
				temp <<= 8;
				temp += pixels[idx];
				idx ++;
				temp <<= 8;
				temp += pixels[idx];
				idx ++;
				if (depth_alpha > 0) {
					temp += (uint)pixels[idx] << 24;
					idx ++;
				}
				ret[i] = temp;
			}
			return ret.Buffer;
		}
		/// <summary>
		/// Red comes from bits 0 to 7, green from 8 to 15, blue from 16 to 23 and alpha from 24 to
		/// 31, so 0x40102030 gives A 0x40, R 0x30, G 0x20, B 0x10.
		/// </summary>
		public System.Drawing.Color getColor(int x,
				int y) {
			uint temp = getPixel32(x, y);
			System.Drawing.Color ret = System.Drawing.Color.FromArgb((int)(temp >> 24), (int)(temp & 255), (int)((temp >> 8) & 255), (int)((temp >> 16) & 255));
			return ret;
		}
		public uint getPixel32(int x,
				int y) {
			return this[y, x];
		}
	}
}
