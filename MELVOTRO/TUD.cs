/*
 * Converts 32-bit ARGB pixel data into a block-coded TUD byte format and into more compact forms
 * derived from it, along with colour-matching and bit-packing helpers. getTUDot locks a Bitmap and
 * hands its pixels to getTUDot_main. toType128 splits an image into 4x4 or 8x2 blocks and stores,
 * for each block, a bit-packed pattern of local colour indices and a small colour table; the type
 * byte at header offset 5 sets the block shape and the depths. toIndexColor rewrites that output
 * against one shared palette, and toFugouAll and toFugouColor deduplicate its patterns and colour
 * tables into lists addressed by bit-packed indices. toMZ7BG1, toMZ7BG2 and toMZ7BG4 form a chain
 * in which each stage deduplicates 2x2 groups of the previous stage's indices, with at most 256
 * entries per stage; the only shared state is sNoInfo, which each getTUDot call overwrites and
 * Info reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;

namespace MELVOTRO
{
	public partial class TUD
	{
		/// <summary>
		/// Palette searched by toMSX. Entry 0 is fully transparent and is returned only for
		/// transparent input; the search itself compares against entries 1 to 15.
		/// </summary>
		public static uint[] sMSXCOLOR = {
			0x00000000,
			0xff000000,
			0xff22dd22,
			0xff66ff66,
			0xff2222ff,
			0xff4466ff,
			0xffaa2222,
			0xff44ddff,
			0xffff2222,
			0xffff6666,
			0xffdddd22,
			0xffdddd88,
			0xff228822,
			0xffdd44aa,
			0xffaaaaaa,
			0xffffffff
		};
		/// <summary>
		/// Palette searched by toMSX1. As with sMSXCOLOR, index 0 is kept for input with alpha
		/// below 128, and entries 1 to 15 are the candidates.
		/// </summary>
		public static uint[] sMSX1COLOR = {
			0x00000000,
			0xff000000,
			0xff3eb849,
			0xff74d07d,
			0xff5955e0,
			0xff8076f1,
			0xffb95e51,
			0xff65dbef,
			0xffdb6559,
			0xffff897d,
			0xffccc35e,
			0xffded087,
			0xff3aa241,
			0xffb766b5,
			0xffcccccc,
			0xffffffff
		};
		/// <summary>
		/// Eight colours compared by toMZ7, whose result is an index from 0 to 7 into this array.
		/// </summary>
		public static uint[] sMZ7COLOR = {
			0xFF000000,
			0xFF0000FF,
			0xFFFF0000,
			0xFFFF00FF,
			0xFF00FF00,
			0xFF00FFFF,
			0xFFFFFF00,
			0xFFFFFFFF
		};
		public static byte[] sMSX1GRB332 = {
			0x11, 0x41, 0x14, 0x44, 0x11, 0x41, 0x14, 0x44, 
			0x61, 0xD1, 0x64, 0x44, 0x81, 0x46, 0x4D, 0x44, 
			0x66, 0x66, 0x4D, 0xD4, 0x66, 0xD6, 0xDD, 0xD4, 
			0x68, 0xD8, 0xDD, 0xDD, 0x88, 0x88, 0xDD, 0xDD, 
			0x11, 0x41, 0x14, 0x44, 0xC1, 0x4C, 0xC4, 0x44, 
			0x61, 0x46, 0x64, 0x44, 0x16, 0x46, 0x4D, 0xD4, 
			0x66, 0x66, 0x4D, 0xD4, 0x66, 0xD6, 0xDD, 0xD4, 
			0x68, 0xD8, 0xDD, 0xDD, 0x88, 0x98, 0xDD, 0xDD, 
			0xC1, 0x1C, 0xC4, 0x54, 0x1C, 0x4C, 0xC4, 0x54, 
			0x6C, 0x6C, 0x65, 0x45, 0xC6, 0xC6, 0x4D, 0x45, 
			0xC6, 0xE6, 0x5D, 0xD5, 0x66, 0x96, 0xDD, 0x5D, 
			0x68, 0x69, 0xDD, 0xDD, 0x88, 0x89, 0xDD, 0xDD, 
			0x1C, 0xCC, 0xC5, 0x55, 0xCC, 0xCC, 0xC5, 0x55, 
			0x6C, 0xDC, 0xC5, 0x55, 0x6C, 0xDC, 0x4E, 0x55, 
			0x26, 0xC9, 0xDE, 0xD5, 0xA6, 0xC9, 0xDE, 0xF5, 
			0xA8, 0x99, 0xED, 0xFD, 0xA8, 0x99, 0x99, 0xDF, 
			0xCC, 0xCC, 0x5C, 0x75, 0xCC, 0xCC, 0x5C, 0x75, 
			0xCC, 0xEC, 0x5E, 0x75, 0xAC, 0x63, 0x5E, 0x75, 
			0xAC, 0xCE, 0xEE, 0xF5, 0x6A, 0x6E, 0xEE, 0x5E, 
			0x8A, 0xA9, 0x9E, 0x4F, 0x8A, 0xA9, 0x9E, 0xDF, 
			0xC2, 0xC2, 0x7E, 0x57, 0xC2, 0xC2, 0x7E, 0x57, 
			0xC2, 0xC3, 0x7E, 0x57, 0xA2, 0xC3, 0x7E, 0x57, 
			0xCA, 0x2E, 0xEE, 0xF7, 0xCA, 0xAE, 0xEE, 0xFE, 
			0xAA, 0xBA, 0xBE, 0x5F, 0x8A, 0xA9, 0xBE, 0xFF, 
			0x22, 0x22, 0x27, 0x77, 0x22, 0x22, 0x27, 0x77, 
			0x22, 0x23, 0x37, 0x77, 0xA2, 0x33, 0x3E, 0x77, 
			0x2A, 0xA3, 0x3E, 0xF7, 0xAA, 0xBA, 0xBE, 0x7F, 
			0xAA, 0xBA, 0xBB, 0xEF, 0xAA, 0xBA, 0xFB, 0xFF, 
			0x22, 0x32, 0x73, 0x77, 0x22, 0x23, 0x73, 0x77, 
			0x32, 0x23, 0x73, 0x77, 0x33, 0x33, 0x73, 0xF7, 
			0x2A, 0xA3, 0x3E, 0x7F, 0x3A, 0xA3, 0xBE, 0x7F, 
			0xAA, 0xBA, 0xFB, 0xFF, 0xAA, 0xBA, 0xAF, 0xFF 
		};
		public static byte[] sX1GRB332 = {
			0x00, 0x08, 0x01, 0x09, 0x00, 0x08, 0x01, 0x09, 
			0x10, 0x18, 0x11, 0x19, 0x10, 0x18, 0x11, 0x19, 
			0x02, 0x0A, 0x03, 0x0B, 0x02, 0x0A, 0x03, 0x0B, 
			0x12, 0x1A, 0x13, 0x1B, 0x12, 0x1A, 0x13, 0x1B, 
			0x00, 0x08, 0x01, 0x09, 0x00, 0x08, 0x01, 0x09, 
			0x10, 0x18, 0x11, 0x19, 0x10, 0x18, 0x11, 0x19, 
			0x02, 0x0A, 0x03, 0x0B, 0x02, 0x0A, 0x03, 0x0B, 
			0x12, 0x1A, 0x13, 0x1B, 0x12, 0x1A, 0x13, 0x1B, 
			0x20, 0x28, 0x21, 0x29, 0x20, 0x28, 0x21, 0x29, 
			0x30, 0x38, 0x31, 0x39, 0x30, 0x38, 0x31, 0x39, 
			0x22, 0x2A, 0x23, 0x2B, 0x22, 0x2A, 0x23, 0x2B, 
			0x32, 0x3A, 0x33, 0x3B, 0x32, 0x3A, 0x33, 0x3B, 
			0x20, 0x28, 0x21, 0x29, 0x20, 0x28, 0x21, 0x29, 
			0x30, 0x38, 0x31, 0x39, 0x30, 0x38, 0x31, 0x39, 
			0x22, 0x2A, 0x23, 0x2B, 0x22, 0x2A, 0x23, 0x2B, 
			0x32, 0x3A, 0x33, 0x3B, 0x32, 0x3A, 0x33, 0x3B, 
			0x04, 0x0C, 0x05, 0x0D, 0x04, 0x0C, 0x05, 0x0D, 
			0x14, 0x1C, 0x15, 0x1D, 0x14, 0x1C, 0x15, 0x1D, 
			0x06, 0x0E, 0x07, 0x0F, 0x06, 0x0E, 0x07, 0x0F, 
			0x16, 0x1E, 0x17, 0x1F, 0x16, 0x1E, 0x17, 0x1F, 
			0x04, 0x0C, 0x05, 0x0D, 0x04, 0x0C, 0x05, 0x0D, 
			0x14, 0x1C, 0x15, 0x1D, 0x14, 0x1C, 0x15, 0x1D, 
			0x06, 0x0E, 0x07, 0x0F, 0x06, 0x0E, 0x07, 0x0F, 
			0x16, 0x1E, 0x17, 0x1F, 0x16, 0x1E, 0x17, 0x1F, 
			0x24, 0x2C, 0x25, 0x2D, 0x24, 0x2C, 0x25, 0x2D, 
			0x34, 0x3C, 0x35, 0x3D, 0x34, 0x3C, 0x35, 0x3D, 
			0x26, 0x2E, 0x27, 0x2F, 0x26, 0x2E, 0x27, 0x2F, 
			0x36, 0x3E, 0x37, 0x3F, 0x36, 0x3E, 0x37, 0x3F, 
			0x24, 0x2C, 0x25, 0x2D, 0x24, 0x2C, 0x25, 0x2D, 
			0x34, 0x3C, 0x35, 0x3D, 0x34, 0x3C, 0x35, 0x3D, 
			0x26, 0x2E, 0x27, 0x2F, 0x26, 0x2E, 0x27, 0x2F, 
			0x36, 0x3E, 0x37, 0x3F, 0x36, 0x3E, 0x37, 0x3F 
		};
		public static ushort[] sPC88GRB332 = {
			0x0000, 0x0208, 0x0041, 0x0249, 0x0080, 0x0288, 0x00c1, 0x02c9, 
			0x0010, 0x0218, 0x0051, 0x0259, 0x0090, 0x0298, 0x00d1, 0x02d9, 
			0x0402, 0x060a, 0x0443, 0x064b, 0x0482, 0x068a, 0x04c3, 0x06cb, 
			0x0412, 0x061a, 0x0453, 0x065b, 0x0492, 0x069a, 0x04d3, 0x06db, 
			0x0100, 0x0308, 0x0141, 0x0349, 0x0180, 0x0388, 0x01c1, 0x03c9, 
			0x0110, 0x0318, 0x0151, 0x0359, 0x0190, 0x0398, 0x01d1, 0x03d9, 
			0x0502, 0x070a, 0x0543, 0x074b, 0x0582, 0x078a, 0x05c3, 0x07cb, 
			0x0512, 0x071a, 0x0553, 0x075b, 0x0592, 0x079a, 0x05d3, 0x07db, 
			0x0020, 0x0228, 0x0061, 0x0269, 0x00a0, 0x02a8, 0x00e1, 0x02e9, 
			0x0030, 0x0238, 0x0071, 0x0279, 0x00b0, 0x02b8, 0x00f1, 0x02f9, 
			0x0422, 0x062a, 0x0463, 0x066b, 0x04a2, 0x06aa, 0x04e3, 0x06eb, 
			0x0432, 0x063a, 0x0473, 0x067b, 0x04b2, 0x06ba, 0x04f3, 0x06fb, 
			0x0120, 0x0328, 0x0161, 0x0369, 0x01a0, 0x03a8, 0x01e1, 0x03e9, 
			0x0130, 0x0338, 0x0171, 0x0379, 0x01b0, 0x03b8, 0x01f1, 0x03f9, 
			0x0522, 0x072a, 0x0563, 0x076b, 0x05a2, 0x07aa, 0x05e3, 0x07eb, 
			0x0532, 0x073a, 0x0573, 0x077b, 0x05b2, 0x07ba, 0x05f3, 0x07fb, 
			0x0804, 0x0a0c, 0x0845, 0x0a4d, 0x0884, 0x0a8c, 0x08c5, 0x0acd, 
			0x0814, 0x0a1c, 0x0855, 0x0a5d, 0x0894, 0x0a9c, 0x08d5, 0x0add, 
			0x0c06, 0x0e0e, 0x0c47, 0x0e4f, 0x0c86, 0x0e8e, 0x0cc7, 0x0ecf, 
			0x0c16, 0x0e1e, 0x0c57, 0x0e5f, 0x0c96, 0x0e9e, 0x0cd7, 0x0edf, 
			0x0904, 0x0b0c, 0x0945, 0x0b4d, 0x0984, 0x0b8c, 0x09c5, 0x0bcd, 
			0x0914, 0x0b1c, 0x0955, 0x0b5d, 0x0994, 0x0b9c, 0x09d5, 0x0bdd, 
			0x0d06, 0x0f0e, 0x0d47, 0x0f4f, 0x0d86, 0x0f8e, 0x0dc7, 0x0fcf, 
			0x0d16, 0x0f1e, 0x0d57, 0x0f5f, 0x0d96, 0x0f9e, 0x0dd7, 0x0fdf, 
			0x0824, 0x0a2c, 0x0865, 0x0a6d, 0x08a4, 0x0aac, 0x08e5, 0x0aed, 
			0x0834, 0x0a3c, 0x0875, 0x0a7d, 0x08b4, 0x0abc, 0x08f5, 0x0afd, 
			0x0c26, 0x0e2e, 0x0c67, 0x0e6f, 0x0ca6, 0x0eae, 0x0ce7, 0x0eef, 
			0x0c36, 0x0e3e, 0x0c77, 0x0e7f, 0x0cb6, 0x0ebe, 0x0cf7, 0x0eff, 
			0x0924, 0x0b2c, 0x0965, 0x0b6d, 0x09a4, 0x0bac, 0x09e5, 0x0bed, 
			0x0934, 0x0b3c, 0x0975, 0x0b7d, 0x09b4, 0x0bbc, 0x09f5, 0x0bfd, 
			0x0d26, 0x0f2e, 0x0d67, 0x0f6f, 0x0da6, 0x0fae, 0x0de7, 0x0fef, 
			0x0d36, 0x0f3e, 0x0d77, 0x0f7f, 0x0db6, 0x0fbe, 0x0df7, 0x0fff 
		};
		public static byte[] sMSX1A27 = {
			0x11, 0x14, 0x44, 0x66, 0x1D, 0x4D, 0x88, 0x8D, 
			0xDD, 0xCC, 0x5C, 0x57, 0x1A, 0xEE, 0x55, 0x8A, 
			0x99, 0xDF, 0x22, 0x27, 0x77, 0x2A, 0x33, 0x7F, 
			0xAA, 0xBB, 0xFF
		};
		public static byte[] sX1A27 = {
			0x00, 0x01, 0x11, 0x02, 0x12, 0x13, 0x22, 0x23, 
			0x33, 0x04, 0x14, 0x15, 0x24, 0x07, 0x35, 0x26, 
			0x36, 0x37, 0x44, 0x45, 0x55, 0x46, 0x47, 0x57, 
			0x66, 0x67, 0x77
		};

		/// <summary>
		/// Shared across calls. getTUDot overwrites it each time, so the last caller's noinfo
		/// choice also silences or enables Info output from later calls such as the toMZ7BG stages.
		/// </summary>
		private static bool sNoInfo = false;
		/// <summary>
		/// Names for the two block shapes. Elsewhere, bit 4 (value 16) of the type byte selects 8x2
		/// blocks; otherwise blocks are 4x4.
		/// </summary>
		public static string[] sBlockShape = { "4x4", "8x2" };
		private static void Info(string s)
		{
			if (!sNoInfo)
				Console.WriteLine(s);
		}



		//--------
		// 191216 LINEデータをパターンに分割してリストに追加
		// *src=入力画像
		// dst=出力データー
		//--------
		public static unsafe void AddPtn( List<Int32> dst , uint* src , int width , int height )
		{
			// Cuts the image into 2x2 pixel cells and appends each cell's four 32-bit values
			// (top-left, top-right, bottom-left, bottom-right) to dst, unless the same four values
			// already sit at a multiple-of-4 offset there. Width and height are halved with
			// truncation, so an odd last column or row is skipped: width 5 gives w = 2, and only
			// columns 0 to 3 are read.
			uint* pixels;
			Int32[] block = null;
			int n;	// パターンデーター
			int i, j;
			bool flag;
			int w,h;

			w = width/2;
			h = height/2;
			block = new Int32[(4)];
			for ( i=0;i<h;i++ )
			{
				// Cell row i starts 2*i image rows down, at its left edge.
				pixels = src + (i*width*2);
				for ( j=0;j<w;j++ )
				{
					// The pointer steps right, back, down a row, right, right and up a row. The
					// net move is +2, which leaves it on the next cell's top-left pixel.
					block[(0)] = *(Int32*)pixels;
					pixels++;
					block[(1)] = *(Int32*)pixels;
					pixels--;
					pixels= pixels+width;
					block[(2)] = *(Int32*)pixels;
					pixels++;
					block[(3)] = *(Int32*)pixels;
					pixels++;
					pixels = pixels-width;
					// 同じパターンがあるかの確認
					flag = false;
					// Linear search in steps of 4, so dst must hold whole 4-value groups. The cost
					// grows with the number of distinct cells already collected.
					for ( n=0;n<dst.Count;n=n+4 )
					{
						if ( dst[(n + 0)] == block[(0)] && dst[(n + 1)] == block[(1)] && dst[(n + 2)] == block[(2)] && dst[(n + 3)] == block[(3)] )
						{
							flag = true;
							break;
						}
					}
					// ない場合追加
					if ( flag == false )
					{
						dst.AddRange( block );
					}
				}
			}
		}
		//--------
		// 191216 LINEデータをパターンに分割してリストに追加
		// *src=入力画像
		// dst=出力データー
		//--------
		public static unsafe void AddPtn( List<Int32> dst , IntPtr src , int width , int height )
		{
			// Same as the pointer overload; the IntPtr must address width*height 32-bit pixels.
			AddPtn(dst , (uint*)src , width , height);
		}



		/// <summary>
		/// Lays out a flat list of 2x2 cells, in the order AddPtn produces them, into a 32bpp ARGB
		/// bitmap. Cells fill left to right, each covering two rows, and the width is
		/// src.Length/height. For 16 values and height 2 the width is 8, and cells j = 0 to 3 land
		/// at x = 0, 2, 4, 6 on rows 0 and 1. src.Length should be a multiple of height, and the
		/// width even, so that no cell straddles a row boundary.
		/// </summary>
		public static Bitmap CreateBitmap(int[] src , int height)
		{
			int i, j;
			Bitmap result = null;
			int width;
			int[] data = null;

			width = src.Length/height;
			result = new Bitmap(width , height);

			BitmapData bmpData = result.LockBits(new Rectangle(0 , 0 , result.Width , result.Height) , ImageLockMode.WriteOnly , PixelFormat.Format32bppArgb);

			data = new int[(src.Length)];
			for ( j=0;j<src.Length/4;j++ )
			{
				int x = (j*2) % width;
				int y = (j*2) / width * 2;
				for ( i=0;i<4;i++ )
				{
					// Within a cell, i/2 selects the row and i%2 the column. This matches AddPtn's
					// top-left, top-right, bottom-left, bottom-right order.
					data[(y + i / 2) * width + x + i % 2] = src[(j * 4 + i)];
				}
			}
			IntPtr ptr = bmpData.Scan0;
			// Copies src.Length ints straight to Scan0, relying on a 32bpp row stride of exactly
			// width*4 bytes.
			Marshal.Copy(data , 0 , ptr , src.Length);
			result.UnlockBits(bmpData);

			return result;
		}

		/// <summary>
		/// Parses a hexadecimal string. Any failure prints a message and yields 0, so a result of 0
		/// does not tell "0" apart from invalid input.
		/// </summary>
		public static byte ToByteH(string s)
		{
			byte result;
			try
			{
				result = Convert.ToByte(s , 16);
			}
			catch ( Exception )
			{
				Console.WriteLine("数値変換に失敗しました。");
				result = (byte)0;
			}
			return result;
		}

		/// <summary>
		/// Classifies one channel value by the coarsest expansion that reproduces it exactly: 0 for
		/// 0 or 255 (1-bit, ×255), 1 for 85 or 170 (2-bit, ×85), 2 for any other multiple of 17
		/// (4-bit, ×17), and 3 otherwise. For example, 51 = 3×17 gives 2 and 100 gives 3. The order
		/// of the tests matters because 0 and 255 are also multiples of 17 and 85.
		/// </summary>
		public static byte getColorFormat_main(byte val)
		{
			byte result;
			if ( val == 0 || val == 255 )
			{
				result = 0;
			}
			else if ( val == 85 || val == 170 )
			{
				result = 1;
			}
			else if ( val / 17 * 17 == val )
			{
				result = 2;
			}
			else
			{
				result = 3;
			}
			return result;
		}


		/// <summary>
		/// Returns the highest getColorFormat_main class among the four bytes, shifting the value
		/// one byte at a time. For 0xFF55AA00, the bytes 00, AA, 55 and FF classify as 0, 1, 1 and
		/// 0, so the result is 1.
		/// </summary>
		public static byte getColorFormat(uint argb)
		{
			byte format = getColorFormat_main((byte)argb);
			argb = argb >> 8;
			byte max;
			if ( format > getColorFormat_main((byte)argb) )
			{
				max = format;
			}
			else
			{
				max = getColorFormat_main((byte)argb);
			}
			format = max;
			argb = argb >> 8;
			if ( format > getColorFormat_main((byte)argb) )
			{
				max = format;
			}
			else
			{
				max = getColorFormat_main((byte)argb);
			}
			format = max;
			argb = argb >> 8;
			if ( format > getColorFormat_main((byte)argb) )
			{
				max = format;
			}
			else
			{
				max = getColorFormat_main((byte)argb);
			}
			return max;
		}

		/// <summary>
		/// Collects the distinct colours of the bw×bh rectangle at pixel position (bx, by), clipped
		/// at the right and bottom image edges, in row-major order of first appearance. That order
		/// matters: setBlockData uses each colour's position in this list as the pixel's pattern
		/// value and writes its table in the same order. A rectangle wholly outside the image
		/// yields an empty list.
		/// </summary>
		public static unsafe List<uint> getColorList(uint* bp , int width , int height , int bx , int by , int bw , int bh)
		{
			List<uint> result = null;
			int i, j;
			result = new List<uint>();
			for ( i=0;i<bh;i++ )
			{
				int y = by + i;
				if ( y >= height )
				{
					break;
				}
				for ( j=0;j<bw;j++ )
				{
					int x = bx + j;
					if ( x >= width )
					{
						break;
					}
					uint item = bp[y * width + x];
					if ( !result.Contains(item) )
					{
						result.Add(item);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Maps the rectangle's distinct colour count to a depth code: up to 2 colours gives 0, up
		/// to 4 gives 1, up to 8 gives 2, and more gives 3. Three colours, for example, give 1.
		/// </summary>
		public static unsafe byte getBitDepth(uint* bp , int width , int height , int bx , int by , int bw , int bh)
		{
			byte bitDepth;
			List<uint> colorList = getColorList(bp , width , height , bx , by , bw , bh);
			if ( colorList.Count <= 2 )
			{
				bitDepth = 0;
			}
			else
			{
				if ( colorList.Count <= 4 )
				{
					bitDepth = 1;
				}
				else if ( colorList.Count <= 8 )
				{
					bitDepth = 2;
				}
				else
				{
					bitDepth = 3;
				}
			}
			return bitDepth;
		}

		/// <summary>
		/// Takes the highest depth code over all 4x4 blocks, and separately over all 8x2 blocks. It
		/// keeps the 4x4 code unless the 8x2 code is lower or the height is not a multiple of 4; in
		/// either of those cases it returns the 8x2 code with bit 2 (value 4) set. Example: a 4x4
		/// maximum of 2 and an 8x2 maximum of 1 give 1|4 = 5. With equal maxima and a height that
		/// is a multiple of 4, the plain 4x4 code is kept.
		/// </summary>
		public static unsafe byte checkBitDepth(uint* bp , int width , int height)
		{
			int i, j;
			int depth4x4 = 0;
			for ( j=0;j<height;j=j+4 )
			{
				for ( i=0;i<width;i=i+4 )
				{
					int max;
					if ( depth4x4 > getBitDepth(bp , width , height , i , j , 4 , 4) )
					{
						max = depth4x4;
					}
					else
					{
						max = getBitDepth(bp , width , height , i , j , 4 , 4);
					}
					depth4x4 = max;
				}
			}
			int depth8x2 = 0;
			for ( j=0;j<height;j=j+2 )
			{
				for ( i=0;i<width;i=i+8 )
				{
					int max;
					if ( depth8x2 > getBitDepth(bp , width , height , i , j , 8 , 2) )
					{
						max = depth8x2;
					}
					else
					{
						max = getBitDepth(bp , width , height , i , j , 8 , 2);
					}
					depth8x2 = max;
				}
			}
			byte depth = (byte)depth4x4;
			if ( depth8x2 < depth4x4 || (height & 3) != 0 )
			{
				depth = (byte)(depth8x2 | 4);
			}
			return depth;
		}

		/// <summary>
		/// Returns the highest getColorFormat class over all width*height pixels, a value from 0 to
		/// 3; an empty image gives 0.
		/// </summary>
		public static unsafe byte checkColorFormat(uint* bp , int width , int height)
		{
			byte format = 0;
			int i = width * height;
			while ( i > 0 )
			{
				byte max;
				if ( format > getColorFormat(*bp) )
				{
					max = format;
				}
				else
				{
					max = getColorFormat(*bp);
				}
				format = max;
				bp++;
				i = i - 1;
			}
			return format;
		}

		/// <summary>
		/// Produces Base64 with '-' and '_' in place of '+' and '/', and with the padding removed;
		/// fromText reverses this. Five bytes encode to eight characters ending in one '=', which
		/// is dropped here and restored there.
		/// </summary>
		public static string toText(byte[] src)
		{
			string text = null;
			text = Convert.ToBase64String(src);
			text = text.Replace('+' , '-');
			text = text.Replace('/' , '_');
			char[] trimChars = new char[]
			{
				'='
			};
			text = text.Trim(trimChars);
			return text;
		}

		public static byte[] fromText(string src)
		{
			src = src.Replace('-' , '+');
			src = src.Replace('_' , '/');
			// Restores '=' padding until the length is a multiple of 4, since
			// Convert.FromBase64String requires padded input.
			while ( (src.Length & 3) != 0 )
			{
				src += "=";
			}
			return Convert.FromBase64String(src);
		}


		//--------
		// 191111 色情報変換
		//--------
		public static uint toARGB8888(uint src , int cd)
		{
			// Expands packed colour values when cd is 1, 2 or 4 bits per channel, first truncating
			// src to 16 bits. Any other cd returns src unchanged as an 8-bit-per-channel value.
			uint result;
			if ( cd == 1 )
			{
				result = toARGB8888from1((ushort)src);
			}
			else
			{
				if ( cd == 2 )
				{
					result = toARGB8888from2((ushort)src);
				}
				else
				{
					if ( cd == 4 )
					{
						result = toARGB8888from4((ushort)src);
					}
					else
					{
						result = src;
					}
				}
			}
			return result;
		}

		//--------
		// 191112 ARGB4444色情報変換
		//--------
		public static uint toARGB8888from4(ushort argb4444)
		{
			// Each 4-bit field is scaled by 17, so 0 maps to 0 and 15 to 255, and the top nibble
			// becomes the top byte. Example: 0xF80C gives 255, 136, 0 and 204, that is 0xFF8800CC.
			uint num = (uint)((argb4444 >> 12 & 15) * 17);
			num = num << 8;
			num += (uint)((argb4444 >> 8 & 15) * 17);
			num = num << 8;
			num += (uint)((argb4444 >> 4 & 15) * 17);
			num = num << 8;
			num += (uint)((uint)(argb4444 & 15) * 17);
			return num;
		}

		//--------
		// 191112 ARGB2222色情報変換
		//--------
		public static uint toARGB8888from2(ushort argb2222)
		{
			// Each 2-bit field is scaled by 85 (giving 0, 85, 170 or 255), with bits 7-6 becoming
			// the top byte. Example: 0xE4 = 11 10 01 00 gives 0xFFAA5500.
			uint num = (uint)((argb2222 >> 6 & 3) * 85);
			num = num << 8;
			num += (uint)((argb2222 >> 4 & 3) * 85);
			num = num << 8;
			num += (uint)((argb2222 >> 2 & 3) * 85);
			num = num << 8;
			num += (uint)((uint)(argb2222 & 3) * 85);
			return num;
		}

		//--------
		// 191112 ARGB1111色情報変換
		//--------
		public static uint toARGB8888from1(ushort argb1111)
		{
			// Each bit becomes 0 or 255, with bit 3 becoming the top byte. Example: 0x9 (1001)
			// gives 0xFF0000FF.
			uint num = (uint)((argb1111 >> 3 & 1) * 255);
			num = num << 8;
			num += (uint)((argb1111 >> 2 & 1) * 255);
			num = num << 8;
			num += (uint)((argb1111 >> 1 & 1) * 255);
			num = num << 8;
			num += (uint)((uint)(argb1111 & 1) * 255);
			return num;
		}


		public static byte to27(uint argb8888)
		{
			// Quantises each of the three low bytes to 0, 1 or 2: dividing by 64 gives 0 to 3, and
			// b - b/2 maps 0, 1, 2, 3 to 0, 1, 1, 2. Byte 0 is weighted 1, byte 1 is weighted 9
			// and byte 2 is weighted 3, giving a result from 0 to 26; alpha is ignored. Example:
			// 0xFF80FF40 gives 1 + 2×9 + 1×3 = 22.
			byte b = (byte)((argb8888 & 255u) / 64u);
			b = (byte)(b - (b >> 1));
			byte b2 = b;
			argb8888 = argb8888 >> 8;
			b = (byte)((argb8888 & 255u) / 64u);
			b = (byte)(b - (b >> 1));
			b2 = (byte)(b2 + b * 9u);
			argb8888 = argb8888 >> 8;
			b = (byte)((argb8888 & 255u) / 64u);
			b = (byte)(b - (b >> 1));
			b2 = (byte)(b2 + b * 3u);
			return b2;
		}

		/// <summary>
		/// Alpha below 128 returns 0. Otherwise it picks the sMSX1COLOR entry from 1 to 15 whose
		/// largest single-channel difference is smallest, keeping the lower index on ties. The
		/// starting bound of 256 exceeds any possible difference, so entry 1 is always taken first
		/// and opaque input never yields 0.
		/// </summary>
		public static byte toMSX1(uint argb8888)
		{
			int num = (int)argb8888 & 255;
			argb8888 = argb8888 >> 8;
			int num2 = (int)argb8888 & 255;
			argb8888 = argb8888 >> 8;
			int num3 = (int)argb8888 & 255;
			argb8888 = argb8888 >> 8;
			int num4 = (int)argb8888;
			byte result;
			if ( num4 < 128 )
			{
				result = 0;
			}
			else
			{
				int num5 = 256;
				byte b = 0;
				byte b2 = 1;
				for ( ; b2 < 16; b2++ )
				{
					byte b3 = (byte)Math.Abs((int)(sMSX1COLOR[(int)b2] & 255u) - num);
					byte b4 = (byte)Math.Abs((int)(sMSX1COLOR[(int)b2] >> 8 & 255u) - num2);
					if ( (int)b3 < (int)b4 )
					{
						b3 = b4;
					}
					b4 = (byte)Math.Abs((int)(sMSX1COLOR[(int)b2] >> 16 & 255u) - num3);
					if ( (int)b3 < (int)b4 )
					{
						b3 = b4;
					}
					if ( num5 > (int)b3 )
					{
						num5 = (int)b3;
						b = b2;
					}
				}
				result = b;
			}
			return result;
		}

		/// <summary>
		/// Rounds byte 0 to 0..3 (v*6/255 gives 0 to 6, then (x+1)/2) into bits 0-1. Bytes 1 and 2
		/// are rounded to 0..7 the same way using 14, into bits 5-7 and bits 2-4 respectively.
		/// Example: 0xFFFF8000 gives 0 + 4×32 + 7×4 = 156.
		/// </summary>
		public static byte toGRB332(uint argb8888)
		{
			byte b = (byte)(((argb8888 & 255u) * 6u / 255u + 1u) / 2u);
			argb8888 = argb8888 >> 8;
			b = (byte)((int)b + (int)((argb8888 & 255u) * 14u / 255u + 1u) / 2 * 32);
			argb8888 = argb8888 >> 8;
			b = (byte)((int)b + (int)((argb8888 & 255u) * 14u / 255u + 1u) / 2 * 4);
			return b;
		}
		
		/// <summary>
		/// Reads bitsize bits starting at bit index bitidx, where bit k lives in byte k/8 at
		/// position k%8 (least significant first); the bit at bitidx becomes bit 0 of the result.
		/// Example: src = {0xB4}, bitidx 2 and bitsize 3 read bits 2, 3 and 4 as 1, 0, 1 and return
		/// 5. It reads setValueBit's layout and returns at most 64 bits.
		/// </summary>
		public static unsafe ulong getValueBit(byte* src , int bitidx , byte bitsize)
		{
			ulong value = 0uL;
			bitidx += bitsize;
			while ( bitsize-- != 0 )
			{
				bitidx--;
				value = value << 1;
				int index = bitidx >> 3;
				byte bit = (byte)(bitidx & 7);
				value += (ulong)((src[index] >> bit) & 1);
			}
			return value;
		}
		
		/// <summary>
		/// Expands cnum colour-table entries, starting at byte offset ca, into ARGB8888, mirroring
		/// setBlockData's table layout. Entries are 4 bytes for cd 8, a 2-byte little-endian value
		/// for cd 4, one byte for cd 2, and two entries per byte for cd 1, with the even entry in
		/// the low nibble. Other cd values leave dst untouched.
		/// </summary>
		public static unsafe void getBlockColor(uint* dst , byte* src , int ca , byte cnum , byte cd)
		{
			int i;
			if ( cd == 8 )
			{
				i = 0;
				while ( i < cnum )
				{
					dst[i] = *(uint*)(src + ca + i * 4);
					i++;
				}
			}
			if ( cd == 4 )
			{
				for ( i=0;i<cnum;i++ )
				{
					dst[i] = toARGB8888from4(*(ushort*)(src + ca + i * 2));
				}
			}
			if ( cd == 2 )
			{
				for ( i=0;i<cnum;i++ )
				{
					dst[i] = toARGB8888from2(src[ca + i]);
				}
			}
			if ( cd == 1 )
			{
				for ( i=0;i<cnum;i++ )
				{
					byte argb1111 = src[ca + i / 2];
					if ( (i & 1) != 0 )
					{
						argb1111 = (byte)(argb1111 >> 4);
					}
					else
					{
						argb1111 = (byte)(argb1111 & 15u);
					}
					dst[i] = toARGB8888from1(argb1111);
				}
			}
		}

		public static unsafe void getBlockColorFugou(uint* dst , byte* src , byte* clpos , byte* cdpos)
		{
		}

		/// <summary>
		/// Fills 2^pd colours from a palette. Each entry reads a cbs-bit index at bit offset ca (a
		/// bit offset here, unlike getBlockColor's byte offset) and looks it up in the palette at
		/// byte offset ia, whose entry size follows cd as in getBlockColor. Indices are cut to a
		/// byte, so cbs is expected to be 8 or less.
		/// </summary>
		public static unsafe void getBlockColorIndex(uint* dst , byte* src , int ca , byte pd , byte cd , int ia , byte cbs)
		{
			int i;
			int cnum = 1 << pd;
			byte index;
			if ( cd == 8 )
			{
				for ( i=0;i<cnum;i++ )
				{
					index = (byte)getValueBit(src , ca , cbs);
					dst[i] = *(uint*)(src + ia + index * 4);
					ca += cbs;
				}
			}
			if ( cd == 4 )
			{
				for ( i=0;i<cnum;i++ )
				{
					index = (byte)getValueBit(src , ca , cbs);
					dst[i] = toARGB8888from4(*(ushort*)(src + ia + index * 2));
					ca += cbs;
				}
			}
			if ( cd == 2 )
			{
				for ( i=0;i<cnum;i++ )
				{
					index = (byte)getValueBit(src , ca , cbs);
					dst[i] = toARGB8888from2(src[ia + index]);
					ca += cbs;
				}
			}
			if ( cd == 1 )
			{
				for ( i=0;i<cnum;i++ )
				{
					index = (byte)getValueBit(src , ca , cbs);
					byte argb1111 = src[ia + index / 2];
					if ( (index & 1) != 0 )
					{
						argb1111 = (byte)(argb1111 >> 4);
					}
					else
					{
						argb1111 = (byte)(argb1111 & 15u);
					}
					dst[i] = toARGB8888from1(argb1111);
					ca += cbs;
				}
			}
		}

		/// <summary>
		/// Decodes one block into an image of the given width. dst must already point at the
		/// block's top-left pixel, since the method only advances it by bw per row plus width-bw to
		/// reach the next row. Pixel p's value is pd bits at bit offset pa*8 + p*pd and selects a
		/// colour from argb. Pixels past the right edge still consume bits but are not written,
		/// matching setBlockData; rows past the bottom end the block.
		/// </summary>
		public static unsafe void getBlockData(uint* dst , int width , int height , uint* argb , byte* src , int pa , int bx , int by , int bw , int bh , byte pd)
		{
			int i, j;
			int y = by * bh;
			int pixel = 0;
			for ( j=0;j<bh;j++ )
			{
				if ( y >= height )
				{
					break;
				}
				int x = bx * bw;
				for ( i=0;i<bw;i++ )
				{
					if ( x < width )
					{
						*dst = argb[getValueBit(src , (pa << 3) + pd * pixel , pd)];
					}
					x++;
					pixel++;
					dst = dst + 1;
				}
				y++;
				dst = dst + (width - bw);
			}
		}

		/// <summary>
		/// Lists the distinct colours of the whole image in order of first appearance. Each pixel
		/// does a linear search, so time grows with the number of pixels times the number of
		/// distinct colours.
		/// </summary>
		public static unsafe List<uint> listColor(uint* bp , int width , int height)
		{
			List<uint> list = new List<uint>();
			int count = width * height;
			while ( count-- != 0 )
			{
				if ( !list.Contains(*bp) )
				{
					list.Add(*bp);
				}
				bp++;
			}
			return list;
		}

		/// <summary>
		/// Stores noinfo in the shared sNoInfo before converting. It then locks the whole bitmap
		/// read-only as 32bpp ARGB, so GDI+ supplies that format whatever the bitmap's own format,
		/// and unlocks it after getTUDot_main returns.
		/// </summary>
		public static unsafe byte[] getTUDot(Bitmap bm , int type , int cmplv , bool noinfo)
		{
			BitmapData bitmapData = null;
			byte[] tud = null;
			sNoInfo = noinfo;
			bitmapData = bm.LockBits(new Rectangle(0 , 0 , bm.Width , bm.Height) , ImageLockMode.ReadOnly , PixelFormat.Format32bppArgb);
			tud = getTUDot_main((uint*)bitmapData.Scan0 , type , bm.Width , bm.Height , cmplv);
			bm.UnlockBits(bitmapData);
			return tud;
		}

		//--------
		// 191112 ヘッダー取得
		// c1・c2ヘッダーの文字コード
		//--------
		public static int getHeader(byte[] src, sbyte c1, sbyte c2)
		{
			// Splits the bytes into tokens (a run of non-digits followed by a run of digits) and
			// parses the digits after the first token whose first byte equals c1 or c2. Example:
			// "W320H200" with c1 'H' yields the tokens "W320" and "H200" and returns 200. It
			// returns -1 when no token matches, and -2 when parsing fails, such as for a matching
			// token with no digits or with a second non-digit, like "XY12".
			int i;
			byte[][] block = null;
			int result;
			string s = null;
			block = spliteType(src);
			try
			{
				for ( i=0;i<block.Length;i++ )
				{
					if ( block[(i)][(0)] == c1 || block[(i)][(0)] == c2 )
					{
						s = Encoding.ASCII.GetString(block[(i)] , 1 , block[(i)].Length - 1);
						result = Int32.Parse(s);
						return result;
					}
				}
			}
			catch (Exception)
			{
				return -2;
			}
			result = -1;
			return result;
		}

		//--------
		// 191112 ヘッダー取得
		// s=文字列
		//--------
		public static int getHeader(string s , sbyte c1 , sbyte c2)
		{
			// Encodes the string as ASCII before tokenising, so characters outside ASCII become
			// '?' and cannot match.
			byte[] bytes = Encoding.ASCII.GetBytes(s);
			return getHeader(bytes , c1 , c2);
		}

		//--------
		// 191112 TU.DOT判定
		//--------
		public static unsafe bool isTUDot(byte* src)
		{
			// Checks only the three signature bytes that setHeader writes at offsets 0 to 2; src
			// must have at least three readable bytes.
			int result;
			if ( src[0] == 84 && src[1] == 85 && src[2] == 68 )
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result != 0;
		}

		//--------
		// 191112 ヘッダー作成
		//--------
		public static void setHeader(byte[] buf , byte type , ushort width , ushort height)
		{
			// Writes the 10-byte header that every TUD buffer starts with: four signature bytes, 1
			// at offset 4, the type byte at offset 5, and width and height as little-endian 16-bit
			// values at offsets 6-7 and 8-9. The buffer must be at least 10 bytes long.
			buf[(0)] = 84;
			buf[(1)] = 85;
			buf[(2)] = 68;
			buf[(3)] = 32;
			buf[(4)] = 1;
			buf[(5)] = type;
			buf[(6)] = (byte)(width);
			buf[(7)] = (byte)((uint)width >> 8);
			buf[(8)] = (byte)(height);
			buf[(9)] = (byte)((uint)height >> 8);
		}

		//--------
		// 191112 数字か判定
		//--------
		public static bool isNum(byte c)
		{
			int result;
			if ( c >= 48 && c <= 57 )
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result != 0;
		}

		//--------
		// 191112 データーを文字列で切り取る
		// src=切り取り元
		// 返し値=切り取った配列
		//--------
		public static byte[][] spliteType(byte[] src)
		{
			// Cuts src into consecutive tokens, each a run of non-digit bytes followed by a run of
			// digit bytes. Either run may be empty but never both, so every token has at least one
			// byte and every byte lands in exactly one token. Example: "A1B22" gives "A1" and
			// "B22", and "12X" gives "12" and "X".
			int i;
			byte[] data = null;
			List<byte[]> list = null;
			list = new List<byte[]>();
			i = 0;
			while ( i < src.Length )
			{
				int num = i;
				while ( i < src.Length && !isNum(src[(i)]) )
				{
					i++;
				}
				while ( i < src.Length && isNum(src[(i)]) )
				{
					i++;
				}
				int num2 = i - num;
				data = new byte[num2];
				Buffer.BlockCopy(src , num , data , 0 , num2);
				list.Add(data);
			}
			return list.ToArray();
		}

		//--------
		// 191112 色平均
		//--------
		public static uint average(uint argb1 , uint argb2)
		{
			// Averages each channel with truncation without overflowing 32 bits. The alpha bytes
			// are halved before adding, because their sum would not fit, while the lower channels
			// are summed first and then halved. Example: 0xFF204060 and 0x80406080 give
			// 0xBF305070.
			uint num = ((argb1 & 4278190080u) >> 1) + ((argb2 & 4278190080u) >> 1) & 4278190080u;
			num += ((argb1 & 16711680u) + (argb2 & 16711680u) >> 1 & 16711680u);
			num += ((argb1 & 65280u) + (argb2 & 65280u) >> 1 & 65280u);
			num += ((argb1 & 255u) + (argb2 & 255u) >> 1 & 255u);
			return num;
		}

		//--------
		// 191112 ARGB明るさ取得
		// 返し値:-1透明・それ以外明るさ
		//--------
		public static unsafe int bright(short* argb)
		{
			// Returns -1 when element 3 is below 128. Otherwise it returns element 1 ×4 + element
			// 2 ×2 + element 0, a value from 0 to 1785 for channels of 0 to 255.
			int result;
			if ( argb[3] < 128 )
			{
				result = -1;
			}
			else
			{
				result = argb[1] * 4 + argb[2] * 2 + argb[0];
			}
			return result;
		}

		/// <summary>
		/// Applies the same weighting as the pointer overload to a packed value: bits 8-15 ×4, bits
		/// 16-23 ×2 and bits 0-7 ×1, with -1 for alpha below 128. Example: 0xFF102030 gives 0x20×4
		/// + 0x10×2 + 0x30 = 128 + 32 + 48 = 208.
		/// </summary>
		public static int bright(uint argb)
		{
			int result;
			if ( argb >> 24 < 128u )
			{
				result = -1;
			}
			else
			{
				uint num = (uint)((byte)(argb >> 16 & 255u));
				uint num2 = (uint)((byte)(argb >> 8 & 255u));
				uint num3 = (uint)((byte)(argb & 255u));
				result = (int)(num2 * 4u + num * 2u + num3);
			}
			return result;
		}

		public static unsafe int diff(short* argb1 , short* argb2)
		{
			// Any alpha difference returns that difference times 768. This exceeds the largest
			// colour-only distance of 3×255 = 765, so an alpha mismatch always ranks farther than
			// any colour mismatch. Otherwise it sums the absolute differences of elements 0 to 2.
			int num = Math.Abs(argb1[3] - argb2[3]);
			int result;
			if ( num > 0 )
			{
				result = num * 768;
			}
			else
			{
				num = 0;
				for ( int i = 0; i < 3; i++ )
				{
					num += Math.Abs(argb1[i] - argb2[i]);
				}
				result = num;
			}
			return result;
		}

		public static unsafe int diff(uint abgr1 , uint abgr2)
		{
			return diff(abgr1 , abgr2 , null);
		}

		//--------
		// 191113 差分計測
		// *abgr1,abgr2=比較もと
		// *dp=差分
		//--------
		public static unsafe int diff(uint abgr1 , uint abgr2 , short* dp)
		{
			// Uses the same alpha rule as the pointer form. Otherwise it compares the three low
			// bytes, adding dp[0], dp[1] and dp[2] to the second value's bytes 0, 1 and 2 when dp
			// is given. Example: a byte 0 of 100 against a byte 0 of 80 with dp[0] = 10
			// contributes |100 - 90| = 10.
			int num = Math.Abs((int)(abgr1 >> 24) - (int)(abgr2 >> 24));
			int result;
			if ( num > 0 )
			{
				result = num * 768;
			}
			else
			{
				num = 0;
				for ( int i = 0; i <= 16; i = i + 8 )
				{
					int num2 = (int)(abgr2 >> i & 255u);
					if ( dp != null )
					{
						num2 += dp[i / 8];
					}
					num += Math.Abs((int)(abgr1 >> i & 255u) - num2);
				}
				result = num;
			}
			return result;
		}

		//----
		// 191111 MSX色変換
		// *argb=入力・exc=除外値
		//----
		public static unsafe byte toMSX(short* argb , byte exc)
		{
			// Compares elements 0, 1 and 2 with bytes 0, 1 and 2 of sMSXCOLOR entries 1 to 15 and
			// returns the entry with the smallest largest-channel difference. It skips the index
			// exc and keeps the lower index on ties. exc also controls transparency: alpha below
			// 128 gives 0 only when exc is nonzero, so with exc 0 transparent input is matched
			// like opaque input. The bound 999 exceeds any difference, so an entry is always
			// chosen in the matching path.
			uint num;
			if ( argb[3] < 128 && exc != 0 )
			{
				num = 0u;
			}
			else
			{
				ushort[] array = new ushort[(16)];
				for ( int i = 1; i < 16; i++ )
				{
					num = sMSXCOLOR[i];
					int num2;
					if ( Math.Abs((int)(num >> 16 & 255u) - argb[2]) > Math.Abs((int)(num >> 8 & 255u) - argb[1]) )
					{
						num2 = Math.Abs((int)(num >> 16 & 255u) - argb[2]);
					}
					else
					{
						num2 = Math.Abs((int)(num >> 8 & 255u) - argb[1]);
					}
					int num3;
					if ( num2 > Math.Abs((int)(num & 255u) - argb[0]) )
					{
						num3 = num2;
					}
					else
					{
						num3 = Math.Abs((int)(num & 255u) - argb[0]);
					}
					array[(i)] = (ushort)num3;
				}
				int num4 = 999;
				byte b = 0;
				for ( int i = 1; i < 16; i++ )
				{
					if ( num4 > array[(i)] && i != (int)exc )
					{
						num4 = array[(i)];
						b = (byte)i;
					}
				}
				num = (uint)b;
			}
			return (byte)num;
		}

		//----
		// 191111 MSX色変換
		// *argb=入力
		//----
		public static unsafe byte toMSX(short* argb)
		{
			// 255 lies outside 1 to 15, so no entry is excluded and transparent input still yields
			// 0.
			return toMSX(argb , 255);
		}

		/// <summary>
		/// Computes the sum of absolute differences over the three low bytes against each of the
		/// eight sMZ7COLOR entries, ignoring alpha. The lowest index wins ties, and the bound 999
		/// exceeds the maximum sum of 765.
		/// </summary>
		public static byte toMZ7(uint abgr)
		{
			ushort[] array = new ushort[(8)];
			uint num = abgr >> 16 & 255u;
			uint num2 = abgr >> 8 & 255u;
			uint num3 = abgr & 255u;
			for ( int i = 0; i < 8; i++ )
			{
				array[(i)] = (ushort)(Math.Abs((int)(sMZ7COLOR[i] >> 16 & 255u) - (int)num) + 
					Math.Abs((int)(sMZ7COLOR[i] >> 8 & 255u) - (int)num2) + 
					Math.Abs((int)(sMZ7COLOR[i] & 255u) - (int)num3));
			}
			short num4 = 999;
			byte b = 0;
			for ( int i = 0; i < 8; i++ )
			{
				if ( (int)num4 > (int)array[(i)] )
				{
					num4 = (short)(array[(i)]);
					b = (byte)i;
				}
			}
			return b;
		}

		/// <summary>
		/// Reads width and height from a TUD header and treats the data as two byte planes holding
		/// one value per 2x2 cell: the first plane at offset 10, the second num3 bytes later. Each
		/// cell's pair of values is looked up among the pairs seen so far and added if new, and the
		/// cell stores the pair's index. The output is type 3: header, pair count minus 1 at offset
		/// 10, all first-plane values, all second-plane values, then the cell index map.
		/// </summary>
		public static byte[] toMZ7BG1(byte[] src)
		{
			int i, j, k;
			int num = src[6] | src[7] << 8;
			int num2 = src[8] | src[9] << 8;
			// The cell count rounds both sides up: width 5 and height 3 give 3 × 2 = 6 cells, the
			// same number of iterations the two loops below make.
			int num3 = ((num + 1) / 2) * ((num2 + 1) / 2);
			byte[] array = new byte[256];
			byte[] array2 = new byte[256];
			byte[] array3 = new byte[num3];
			int num4 = 0;
			int num5 = 0;
			for ( j=0;j<num2;j=j+2 )
			{
				for ( i=0;i<num;i=i+2 )
				{
					for ( k=0;k<num4;k++ )
					{
						if ( array[(k)] == src[num5 + 10] && array2[(k)] == src[num5 + 10 + num3] )
						{
							break;
						}
					}
					if ( k == num4 )
					{
						// At most 256 pairs fit a one-byte index; a new pair beyond that is
						// reported and not stored.
						if ( num4 != 256 )
						{
							array[(num4)] = src[num5 + 10];
							array2[(num4)] = src[num5 + 10 + num3];
							num4++;
						}
						else
						{
							Console.WriteLine("パターン数オーバー256");
						}
					}
					array3[(num5)] = (byte)k;
					num5++;
				}
			}
			Info("パターン数:" + num4);
			byte[] array4 = new byte[num4 * 2 + 11 + num3];
			setHeader(array4 , 3 , (ushort)num , (ushort)num2);
			array4[(10)] = (byte)(num4 - 1);
			Buffer.BlockCopy(array , 0 , array4 , 11 , num4);
			Buffer.BlockCopy(array2 , 0 , array4 , num4 + 11 , num4);
			Buffer.BlockCopy(array3 , 0 , array4 , num4 * 2 + 11 , num3);
			return array4;
		}

		/// <summary>
		/// Second stage, reading toMZ7BG1's type-3 output: b is its pair count, and num3 is the
		/// start of its cell map of num4 × num5 entries. It groups that map into 2x2 blocks of
		/// indices and deduplicates each block's four bytes (top-left, top-right, bottom-left,
		/// bottom-right) into at most 256 entries. The output is type 4: header, the pair tables
		/// copied unchanged, block count minus 1, four bytes per block, then the block index map of
		/// num6 × num7. Example: width 10 gives num4 = 5 and num6 = 3.
		/// </summary>
		public static byte[] toMZ7BG2(byte[] src)
		{
			int i, j, k;
			byte[] array = null;
			int num = src[6] | src[7] << 8;
			int num2 = src[8] | src[9] << 8;
			int b = src[10] + 1;
			int num3 = b * 2 + 11;
			int num4 = (num + 1) / 2;
			int num5 = (num2 + 1) / 2;
			int num6 = (num4 + 1) / 2;
			int num7 = (num5 + 1) / 2;
			// When num4 or num5 is odd, the second row or column of the last blocks lies past the
			// map; these extra bytes keep those reads inside the array.
			Array.Resize(ref src , src.Length + num4 + 1);
			array = new byte[1024];
			byte[] array3 = new byte[num6 * num7];
			int num8 = 0;
			int num9 = 0;
			for ( j=0;j<num7;j++ )
			{
				for ( i=0;i<num6;i++ )
				{
					for ( k=0;k<num8;k++ )
					{
						int num11 = k * 4;
						if ( array[(num11)] == src[num3 + j * 2 * num4 + i * 2] && 
							array[(num11 + 1)] == src[num3 + j * 2 * num4 + i * 2 + 1] && 
							array[(num11 + 2)] == src[num3 + (j * 2 + 1) * num4 + i * 2] && 
							array[(num11 + 3)] == src[num3 + (j * 2 + 1) * num4 + i * 2 + 1] )
						{
							break;
						}
					}
					if ( k == num8 )
					{
						if ( num8 != 256 )
						{
							array[(num8 * 4)] = src[num3 + j * 2 * num4 + i * 2];
							array[(num8 * 4 + 1)] = src[num3 + j * 2 * num4 + i * 2 + 1];
							array[(num8 * 4 + 2)] = src[num3 + (j * 2 + 1) * num4 + i * 2];
							array[(num8 * 4 + 3)] = src[num3 + (j * 2 + 1) * num4 + i * 2 + 1];
							num8++;
						}
						else
						{
							Console.WriteLine("ブロック数オーバー256");
						}
					}
					array3[(num9)] = (byte)k;
					num9++;
				}
			}
			Info("ブロック数:" + num8);
			byte[] array4 = new byte[b * 2 + 12 + num8 * 4 + num6 * num7];
			TUD.setHeader(array4 , 4 , (ushort)num , (ushort)num2);
			array4[(10)] = (byte)(b - 1);
			Buffer.BlockCopy(src , 11 , array4 , 11 , b * 2);
			array4[(b * 2 + 11)] = (byte)(num8 - 1);
			Buffer.BlockCopy(array , 0 , array4 , b * 2 + 12 , num8 * 4);
			Buffer.BlockCopy(array3 , 0 , array4 , b * 2 + 12 + num8 * 4 , num6 * num7);
			return array4;
		}

		/// <summary>
		/// Third stage, reading toMZ7BG2's type-4 output: num3 is its block count, and num5 is the
		/// start of its block map, which is num8 entries wide. It groups that map into 2x2 areas in
		/// the same way. The output is type 5: header, the pairs and blocks copied, area count
		/// minus 1, four bytes per area, then the area index map of num10 × num11.
		/// </summary>
		public static byte[] toMZ7BG4(byte[] src)
		{
			int i, j, k;
			byte[] array = null;
			int num = src[6] | src[7] << 8;
			int num2 = src[8] | src[9] << 8;
			int b = src[10] + 1;
			int num3 = src[b * 2 + 11] + 1;
			int num5 = b * 2 + 12 + num3 * 4;
			int num6 = (num + 1) / 2;
			int num7 = (num2 + 1) / 2;
			int num8 = (num6 + 1) / 2;
			int num9 = (num7 + 1) / 2;
			int num10 = (num8 + 1) / 2;
			int num11 = (num9 + 1) / 2;
			Array.Resize(ref src , src.Length + num8 + 1);
			array = new byte[1024];
			byte[] array3 = new byte[num10 * num11];
			int num12 = 0;
			int num13 = 0;
			for ( j=0;j<num11;j++ )
			{
				for ( i=0;i<num10;i++ )
				{
					for ( k=0;k<num12;k++ )
					{
						int num15 = k * 4;
						if ( array[(num15)] == src[num5 + j * 2 * num8 + i * 2] && 
							array[(num15 + 1)] == src[num5 + j * 2 * num8 + i * 2 + 1] && 
							array[(num15 + 2)] == src[num5 + (j * 2 + 1) * num8 + i * 2] && 
							array[(num15 + 3)] == src[num5 + (j * 2 + 1) * num8 + i * 2 + 1] )
						{
							break;
						}
					}
					if ( k == num12 )
					{
						if ( num12 != 256 )
						{
							array[(num12 * 4)] = src[num5 + j * 2 * num8 + i * 2];
							array[(num12 * 4 + 1)] = src[num5 + j * 2 * num8 + i * 2 + 1];
							array[(num12 * 4 + 2)] = src[num5 + (j * 2 + 1) * num8 + i * 2];
							array[(num12 * 4 + 3)] = src[num5 + (j * 2 + 1) * num8 + i * 2 + 1];
							num12++;
						}
						else
						{
							Console.WriteLine("エリア数オーバー256");
						}
					}
					array3[(num13)] = (byte)k;
					num13++;
				}
			}
			Info("エリア数:" + num12);
			byte[] array4 = new byte[b * 2 + 12 + num3 * 4 + 1 + num12 * 4 + num10 * num11];
			setHeader(array4 , 5 , (ushort)num , (ushort)num2);
			// Up to the end of the block table, the output repeats the input layout, so one offset
			// serves as both source and destination in the copies below.
			int destinationOffset = 10;
			array4[(destinationOffset)] = (byte)(b - 1);
			destinationOffset++;
			Buffer.BlockCopy(src , destinationOffset , array4 , destinationOffset , b * 2);
			destinationOffset += b * 2;
			array4[(destinationOffset)] = (byte)(num3 - 1);
			destinationOffset++;
			Buffer.BlockCopy(src , destinationOffset , array4 , destinationOffset , num3 * 4);
			destinationOffset += num3 * 4;
			array4[(destinationOffset)] = (byte)(num12 - 1);
			destinationOffset++;
			Buffer.BlockCopy(array , 0 , array4 , destinationOffset , num12 * 4);
			destinationOffset += num12 * 4;
			Buffer.BlockCopy(array3 , 0 , array4 , destinationOffset , num10 * num11);
			return array4;
		}

		//--------
		// 191111 X1色変換
		//--------
		public static byte toX1(uint rgb888)
		{
			// Sets bit 0 from byte 0, bit 2 from byte 1 and bit 1 from byte 2 whenever that byte
			// is 128 or more, giving 0 to 7 and ignoring alpha. Example: 0xFF80FF00 gives 4 + 2 =
			// 6.
			byte b = 0;
			if ( (rgb888 & 255u) >= 128u )
			{
				b = (byte)((int)b + 1);
			}
			rgb888 = rgb888 >> 8;
			if ( (rgb888 & 255u) >= 128u )
			{
				b = (byte)((int)b + 4);
			}
			rgb888 = rgb888 >> 8;
			if ( (rgb888 & 255u) >= 128u )
			{
				b = (byte)((int)b + 2);
			}
			return b;
		}

		//--------
		// 191112 BitValue
		//--------
		public static void setValueBit(byte[] dst , int bitidx , byte bitsize , ulong val)
		{
			// Writes the low bitsize bits of val, least significant first, starting at bit index
			// bitidx in getValueBit's layout. Each target bit is cleared before it is set, and
			// other bits are left alone; 255 - (1 << bit) is evaluated before the &. Example:
			// bitidx 6, bitsize 4 and val 0b1011 set bits 6 and 7 of byte 0, clear bit 0 of byte 1
			// and set its bit 1.
			while ( bitsize-- != 0 )
			{
				int index = bitidx >> 3;
				byte bit = (byte)(bitidx & 7);
				dst[(index)] = (byte)(dst[(index)] & 255 - (1 << bit));
				dst[(index)] = (byte)(dst[(index)] | ((val & 1uL) << bit));
				val = val >> 1;
				bitidx++;
			}
		}

		//--------
		// 191112 ARGB8888をARGB4444に変換
		//--------
		public static ushort toARGB4444(uint argb)
		{
			// Rounds each byte to the nearest of 16 levels with (v+8)/17, placing byte 0 in bits
			// 0-3 and alpha in bits 12-15, the layout toARGB8888from4 expands. Example: 128
			// becomes 136/17 = 8, which expands back to 136.
			ushort num = (ushort)(((argb & 255u) + 8u) / 17u);
			argb = argb >> 8;
			num += (ushort)(((ushort)(argb & 255u) + 8) / 17 << 4);
			argb = argb >> 8;
			num += (ushort)(((ushort)(argb & 255u) + 8) / 17 << 8);
			argb = argb >> 8;
			num += (ushort)(((ushort)(argb & 255u) + 8) / 17 << 12);
			return num;
		}

		//--------
		// 191112 ARGB8888をARGB2222に変換
		//--------
		public static byte toARGB2222(uint argb)
		{
			// Rounds each byte to 0..3 with (v+42)/85, placing byte 0 in bits 0-1 and alpha in
			// bits 6-7, matching toARGB8888from2. Example: 128 becomes 170/85 = 2, which expands
			// to 170.
			byte b = (byte)(((argb & 255u) + 42u) / 85u);
			argb = argb >> 8;
			b += (byte)((((argb & 255u) + 42u) / 85u) << 2);
			argb = argb >> 8;
			b += (byte)((((argb & 255u) + 42u) / 85u) << 4);
			argb = argb >> 8;
			b += (byte)((((argb & 255u) + 42u) / 85u) << 6);
			return b;
		}

		//--------
		// 191112 ARGB8888をAGRB1111に変換
		//--------
		public static byte toAGRB1111(uint argb)
		{
			// Each byte becomes 1 when it is 128 or more. Unlike toARGB1111, byte 1 goes to bit 2
			// and byte 2 to bit 1; byte 0 goes to bit 0 and alpha to bit 3.
			byte b = (byte)(((argb & 255u) + 127u) / 255u);
			argb = argb >> 8;
			b += (byte)((((argb & 255u) + 127u) / 255u) << 2);
			argb = argb >> 8;
			b += (byte)((((argb & 255u) + 127u) / 255u) << 1);
			argb = argb >> 8;
			b += (byte)((((argb & 255u) + 127u) / 255u) << 3);
			return b;
		}

		//--------
		// 191112 ARGB8888をARGB1111に変換
		//--------
		public static byte toARGB1111(uint argb)
		{
			// Each byte becomes 1 when it is 128 or more, from byte 0 in bit 0 up to alpha in bit
			// 3; this is the layout toARGB8888from1 expands.
			byte b = (byte)(((argb & 255u) + 127u) / 255u);
			argb = argb >> 8;
			b += (byte)((((argb & 255u) + 127u) / 255u) << 1);
			argb = argb >> 8;
			b += (byte)((((argb & 255u) + 127u) / 255u) << 2);
			argb = argb >> 8;
			b += (byte)((((argb & 255u) + 127u) / 255u) << 3);
			return b;
		}

		//--------
		// 191112 パターンデータのセット
		// *dst=パターンデーター配列
		// pa=パターン配列位置
		// ca=色配列位置
		// *bp=画像データー
		// width,height=画像サイズ
		// bx,by=ブロックXY
		// bw,bh=ブロックSize
		// pd=pattern-depth
		// cd=color-depth
		//--------
		public static unsafe void setBlockData(byte[] dst , int pa , int ca , uint* bp , int width , int height , int bx , int by , int bw , int bh , byte pd , byte cd)
		{
			// Encodes block (bx, by), given in block units, of size bw×bh. Each pixel's position
			// in the block's colour list is written as pd bits from bit offset pa*8 in row-major
			// order. The list itself is written as a colour table from byte offset ca at cd bits
			// per channel. The list must hold at most 2^pd colours for the indices to fit. Rows
			// past the bottom edge write no bits, and table slots beyond the list's length are
			// left as they are.
			List<uint> colorList = getColorList(bp , width , height , bx * bw , by * bh , bw , bh);
			int col = 1;
			int bit = pa << 3;
			for ( int i = 0; i < bh; i++ )
			{
				int y = by * bh + i;
				if ( y >= height )
				{
					break;
				}
				int x = bx * bw;
				// Pixels right of the image edge write nothing, but bit still advances. Every
				// block therefore keeps a fixed bw*bh*pd-bit pattern record.
				for ( col = 0; col < bw; col++ )
				{
					if ( x < width )
					{
						setValueBit(dst , bit , pd , (ulong)colorList.IndexOf(bp[y * width + x]));
					}
					x++;
					bit += pd;
				}
			}
			// A cd other than 8, 4 or 2 is treated as 1 bit per channel.
			for ( int i = 0; i < colorList.Count; i++ )
			{
				uint color = colorList[(i)];
				if ( (int)cd == 8 )
				{
					dst[(ca)] = (byte)(color);
					ca++;
					color = color >> 8;
					dst[(ca)] = (byte)(color);
					ca++;
					color = color >> 8;
					dst[(ca)] = (byte)(color);
					ca++;
					color = color >> 8;
					dst[(ca)] = (byte)(color);
					ca++;
				}
				else
				{
					if ( (int)cd == 4 )
					{
						color = toARGB4444(color);
						dst[(ca)] = (byte)(color);
						ca++;
						color = color >> 8;
						dst[(ca)] = (byte)(color);
						ca++;
					}
					else
					{
						if ( (int)cd == 2 )
						{
							dst[(ca)] = toARGB2222(color);
							ca++;
						}
						else
						{
							color = toARGB1111(color);
							// In 1-bit mode, two entries share a byte. An even entry assigns the
							// low nibble, which also clears the high one; the following odd entry
							// ORs into the high nibble, and only then does ca advance.
							if ( (i & 1) != 0 )
							{
								dst[(ca)] = (byte)(dst[(ca)] | (color << 4));
								ca++;
							}
							else
							{
								dst[(ca)] = (byte)(color);
							}
						}
					}
				}
			}
		}
		
		//--------
		// 191111 Dot生成（type128）
		// width,height=テクスチャーサイズ
		// *bp=RGBAのポインタ
		// type=モード
		//--------
		public static unsafe byte[] toType128(uint* bp , int width , int height , byte type)
		{
			// The type byte selects everything: bit 4 (16) chooses 8x2 blocks over 4x4, bits 2-3
			// give pd - 1 so that each pixel takes 1 to 4 bits, and bits 0-1 give log2 of the
			// colour depth, so cd = 1, 2, 4 or 8 bits per channel. Every block holds 16 pixels, so
			// its pattern is pd*2 bytes, and its table of 2^pd entries of 4*cd bits each is
			// idxStep bytes. Example: type 0x05 gives 4x4 blocks, pd 2 and cd 2, with a 4-byte
			// pattern and a 4-byte table.
			byte bw;
			byte bh;
			if ( (type & 16) != 0 )
			{
				bw = 8;
				bh = 2;
			}
			else
			{
				bw = 4;
				bh = 4;
			}
			int blocksX = (width + bw - 1) / bw;
			int blocksY = (height + bh - 1) / bh;
			int len = blocksX * blocksY;
			byte paColDe = (byte)((type >> 2 & 3) + 1);
			byte cbitsize = (byte)((1 << (int)(type & 3)) & 255);
			int idxStep = (1 << (int)paColDe) * (int)cbitsize / 2;
			// With pd 3 and bit 5 (32) clear, patterns widen to 4 bits per pixel, but only after
			// idxStep is fixed, so the tables stay sized for 8 colours. Example: type 0x08 gives
			// 8-byte patterns and 4-byte tables.
			if ( paColDe == 3 && (type & 32) == 0 )
			{
				paColDe++;
			}
			// Layout: 10-byte header, then all block patterns back to back in row-major block
			// order, then all colour tables in the same order.
			byte[] array = new byte[len * (int)paColDe * 2 + 10 + len * idxStep];
			setHeader(array , type , (ushort)width , (ushort)height);
			int patternOffset = 10;
			int colorOffset = len * (int)paColDe * 2 + 10;
			for ( int j = 0; j < blocksY; j++ )
			{
				for ( int i = 0; i < blocksX; i++ )
				{
					setBlockData(array , patternOffset , colorOffset , bp , width , height , i , j , bw , bh , paColDe , cbitsize);
					patternOffset += (int)paColDe * 2;
					colorOffset += idxStep;
				}
			}
			return array;
		}

		//--------
		// 191112 Dot生成（インデックスカラー）
		// bp=Argdポインタ
		// width,height=画像サイズ
		// type=形式
		// clr=色配列
		//--------
		public static unsafe byte[] toIndexColor(uint* bp, int width, int height , byte type , List<uint> clr)
		{
			// Builds toType128's output for the same type and copies its first len*pd*2 + 10
			// bytes. It then appends the shared palette clr (count minus 1, then the colours at cd
			// bits per channel). Finally, each block's colour table is replaced by 2^pd palette
			// indices of indexBits bits each.
			byte bw = 4;
			byte bh = 4;
			if ((type & 16) != 0)
			{
				bw = 8;
				bh = 2;
			}
			int blocksX = (width + bw - 1) / bw;
			int blocksY = (height + bh - 1) / bh;
			int len = blocksX * blocksY;
			byte pd = (byte)((type >> 2 & 3) + 1);
			int cnum = 1 << pd;
			byte cd = (byte)((1 << (int)(type & 3)) & 255);
			int entries = len * cnum;
			int pos = len * pd * 2 + 10;
			byte[] plain = toType128(bp , width , height , type);
			// Bits per palette index: 5 colours need ceil(log2 5) = 3, and a single colour needs
			// 0.
			int indexBits = (int)Math.Ceiling(Math.Log((double)(clr.Count) , 2.0));
			// Packed palette size in bytes: count*cd bits halved, rounded up for 1-bit colours.
			// Example: 3 colours at 1 bit give (3+1)/2 = 2 bytes.
			int paletteSize = (clr.Count * cd + 1) / 2;
			int indexBytes = (entries * indexBits + 7) / 8;
			byte[] indexed = new byte[pos + 1 + paletteSize + indexBytes];
			Buffer.BlockCopy(plain , 0 , indexed , 0 , pos);
			indexed[(pos)] = (byte)(clr.Count - 1);
			pos++;
			// In 1-bit mode, colours are packed two per byte with the first in the low nibble, and
			// the loop variable is advanced inside the loop to consume the pair.
			for ( int i = 0; i < clr.Count; i++ )
			{
				uint color = clr[(i)];
				if ( cd == 8 )
				{
					indexed[(pos)] = (byte)(color);
					pos++;
					color = color >> 8;
					indexed[(pos)] = (byte)(color);
					pos++;
					color = color >> 8;
					indexed[(pos)] = (byte)(color);
					pos++;
					color = color >> 8;
					indexed[(pos)] = (byte)(color);
					pos++;
				}
				if ( cd == 4 )
				{
					color = toARGB4444(color);
					indexed[(pos)] = (byte)(color);
					pos++;
					color = color >> 8;
					indexed[(pos)] = (byte)(color);
					pos++;
				}
				if ( cd == 2 )
				{
					color = toARGB2222(color);
					indexed[(pos)] = (byte)(color);
					pos++;
				}
				if ( cd == 1 )
				{
					color = toARGB1111(color);
					indexed[(pos)] = (byte)(color);
					if (i+1<clr.Count )
					{
						i++;
						indexed[(pos)] |= (byte)(toARGB1111(clr[(i)]) << 4);
					}
					pos++;
				}
			}
			// Converts clr in place to the same packed values that appear in the plain tables, so
			// that IndexOf can match them; this changes the caller's list.
			for ( int i = 0; i < clr.Count; i++ )
			{
				if ( cd == 4 )
				{
					clr[(i)] = (uint)(toARGB4444(clr[(i)]));
				}
				if ( cd == 2 )
				{
					clr[(i)] = (uint)(toARGB2222(clr[(i)]));
				}
				if ( cd == 1 )
				{
					clr[(i)] = (uint)(toARGB1111(clr[(i)]));
				}
			}
			// The palette ends on a byte boundary, so the index area begins at that byte's bit
			// offset.
			pos = pos << 3;
			int colorOffset = len * pd * 2 + 10;
			uint val = 0;
			// Walks every table slot of every block, including slots beyond a block's colour
			// count. A value not found in clr writes nothing, so those bits stay zero in the new
			// array.
			for ( int i = 0; i < entries; i++ )
			{
				if ( cd == 8 )
				{
					val = (uint)plain[(colorOffset + 0)];
					val += ((uint)plain[(colorOffset + 1)] << 8);
					val += ((uint)plain[(colorOffset + 2)] << 16);
					val += ((uint)plain[(colorOffset + 3)] << 24);
					colorOffset += 4;
				}
				if ( cd == 4 )
				{
					val = (uint)plain[(colorOffset + 0)];
					val += ((uint)plain[(colorOffset + 1)] << 8);
					colorOffset += 2;
				}
				if ( cd == 2 )
				{
					val = (uint)plain[(colorOffset + 0)];
					colorOffset++;
				}
				if ( cd == 1 )
				{
					// Even slots take the low nibble and odd slots the high nibble before moving
					// on, mirroring setBlockData's 1-bit packing.
					if ((i & 1) != 0)
					{
						val = (uint)plain[(colorOffset)] >> 4;
						colorOffset++;
					}
					else
					{
						val = (uint)plain[(colorOffset)] & 15u;
					}
				}
				int index = clr.IndexOf(val);
				if (index >= 0)
				{
					setValueBit(indexed , pos , (byte)indexBits , (ulong)index);
				}
				pos += indexBits;
			}
			return indexed;
		}

		//--------
		// 191111 BitValue
		//--------
		public static unsafe ulong getUint64(byte[] src , int idx , int size)
		{
			// Little-endian read of size bytes starting at idx; size must be 8 or less for the
			// value to fit.
			ulong num = 0uL;
			idx += size;
			while ( size-- != 0 )
			{
				num = num << 8;
				idx--;
				num += (ulong)(src[(idx)]);
			}
			return num;
		}

		//--------
		// 191112 Uint64セット
		//--------
		public static void setUint64(byte[] src , int idx , int size , ulong val)
		{
			// Little-endian write of the low size bytes of val; any higher bytes are dropped.
			while ( size-- != 0 )
			{
				src[(idx)] = (byte)(val);
				idx++;
				val = val >> 8;
			}
		}

		//--------
		// 191112 パターンリスト取得
		//--------
		public static unsafe List<ulong> getPatternList(byte[] src)
		{
			// Lists the distinct block patterns of a toType128-style buffer in order of first
			// appearance. Each pattern is read as a pd*2-byte little-endian value, which is at
			// most 8 bytes since pd is at most 4.
			List<ulong> list = new List<ulong>();
			byte type = src[(5)];
			byte bw;
			byte bh;
			if ( (type & 16) != 0 )
			{
				bw = 8;
				bh = 2;
			}
			else
			{
				bw = 4;
				bh = 4;
			}
			int blocksX = ((src[(6)] | src[(7)] << 8) + bw - 1) / bw;
			int blocksY = ((src[(8)] | src[(9)] << 8) + bh - 1) / bh;
			int len = blocksX * blocksY;
			byte pd = (byte)((type >> 2 & 3) + 1);
			int pos = 10;
			for ( int j = 0; j < len; j++ )
			{
				ulong pattern = getUint64(src , pos , pd * 2);
				pos += pd * 2;
				if ( list.Contains(pattern) == false )
				{
					list.Add(pattern);
				}
			}
			return list;
		}

		//--------
		// 191112 色リスト取得
		//--------
		public static unsafe List<ulong> getColorNameList(byte[] src)
		{
			// Reads toIndexColor's layout: the palette count at paletteAt, the packed palette,
			// then each block's 2^pd palette indices. It returns the distinct per-block index sets
			// in order of first appearance, each read as one value of indexBits*2^pd bits, which
			// must not exceed 64 bits.
			byte depthColorData = src[(5)];
			List<ulong> list = new List<ulong>();
			byte bw;
			byte bh;
			if ( (depthColorData & 16) != 0 )
			{
				bw = 8;
				bh = 2;
			}
			else
			{
				bw = 4;
				bh = 4;
			}
			int blocksX = ((src[(6)] | src[(7)] << 8) + bw - 1) / bw;
			int blocksY = ((src[(8)] | src[(9)] << 8) + bh - 1) / bh;
			int len = blocksX * blocksY;
			byte pd = (byte)((depthColorData >> 2 & 3) + 1);
			int cnum = 1 << pd;
			byte cd = (byte)((1 << (int)(depthColorData & 3)) & 255);
			int paletteAt = len * pd * 2 + 10;
			int paletteCount = src[(paletteAt)] + 1;
			int paletteSize = (paletteCount * cd + 1) / 2;
			// Bits per index into the global palette. Each block's colour table is cnum of these
			// indices read as one value.
			int indexBits = (int)Math.Ceiling(Math.Log((double)paletteCount , 2.0));
			// + binds before <<, so this is (paletteAt + 1 + paletteSize) × 8, a bit offset.
			int pos = paletteAt + 1 + paletteSize << 3;
			for ( int j = 0; j < len; j++ )
			{
				ulong val = getValueBit(src , pos , (byte)(indexBits * cnum));
				pos += indexBits * cnum;
				if ( list.Contains(val) == false )
				{
					list.Add(val);
				}
			}
			return list;
		}


		//----
		// 方向データーの取得
		// *dst=出力先
		// *src=入力画像
		// width,height=サイズ
		// tile=タイルデーター
		//----
		public static unsafe void getMap(byte* dst , uint* src , int width , int height , uint* tile , int tw , int th , byte sw , byte sh , byte cw , byte ch)
		{
			// Labels each sw×sh cell of src with the first tile n whose pixels match exactly, or
			// 255 when none does; tiles come from a tw×th sheet cut into num × num2 cells numbered
			// row-major. dst is filled group by group, each group covering cw×ch cells (sw*cw by
			// sh*ch pixels), with cells in row-major order inside the group. Example: cw = ch = 2
			// writes cells (0,0), (1,0), (0,1), (1,1), then moves to the next group. width and
			// height must be multiples of the group size, and tw and th multiples of sw and sh, so
			// that all reads stay in bounds.
			int b = 0;
			int num = (tw + (int)sw - 1) / (int)sw;
			int num2 = (th + (int)sh - 1) / (int)sh;
			int num3 = num * num2;
			for ( int j = 0; j < height; j += (int)sh * (int)ch )
			{
				for ( int i = 0; i < width; i += (int)sw * (int)cw )
				{
					for ( int l = 0; l < (int)ch; l++ )
					{
						int num4 = j + l * (int)sh;
						for ( int k = 0; k < (int)cw; k++ )
						{
							int num5 = i + k * (int)sw;
							dst[b] = 255;
							for ( int n = 0; n < num3; n++ )
							{
								bool flag = true;
								for ( int i2 = 0; i2 < (int)sh && flag == true; i2++ )
								{
									for ( int i3 = 0; i3 < (int)sw && flag == true; i3++ )
									{
										// Tile n sits at tile row n/num and tile column n%num.
										// Example: num 4 with sw = sh = 8 puts tile 5 at pixel (8,
										// 8) of the sheet.
										if ( src[(num4 + i2) * width + num5 + i3] != tile[(n / num * (int)sh + i2) * tw + n % num * (int)sw + i3] )
										{
											flag = false;
										}
									}
								}
								if (flag)
								{
									dst[b] = (byte)n;
									break;
								}
							}
							b++;
						}
					}
				}
			}
		}
		
		//----
		// 060116 符号化データー変換
		// src=入力
		// return =出力
		//----
		public static byte[] toFugouAll(byte[] src)
		{
			// Re-encodes toIndexColor output. The pattern area becomes a list of distinct patterns
			// plus one index per block, and the colour-table area becomes the palette, a list of
			// distinct index sets and one index per block. Layout: header with bits 5 and 6 of the
			// type set, pattern count minus 1, patterns of pd*2 bytes, bit-packed pattern indices
			// padded to a byte, palette count and palette, table count minus 1, bit-packed tables
			// padded to a byte, then bit-packed table indices. It returns null when either list
			// exceeds 256 entries, since each count is stored minus one in a byte.
			byte[] coded = null;
			int width = src[6] | src[7] << 8;
			int height = src[8] | src[9] << 8;
			byte bw;
			byte bh;
			if ( (src[5] & 16) != 0 )
			{
				bw = 8;
				bh = 2;
			}
			else
			{
				bw = 4;
				bh = 4;
			}
			int blocksX = (width + bw - 1) / bw;
			int blocksY = (height + bh - 1) / bh;
			int len = blocksX * blocksY;
			byte pd = (byte)((src[5] >> 2 & 3) + 1);
			int cnum = 1 << pd;
			byte cd = (byte)((1 << (int)(src[5] & 3)) & 255);
			int paletteAt = len * pd * 2 + 10;
			int srcPos = paletteAt;
			int paletteCount = src[paletteAt] + 1;
			int paletteSize = (paletteCount * cd + 1) / 2;
			int indexBits = (int)Math.Ceiling(Math.Log((double)paletteCount , 2.0));
			List<ulong> patternList = getPatternList(src);
			int patternBytes = patternList.Count * pd * 2;
			// With one distinct pattern this is 0 bits, so the pattern index area is empty; 5
			// patterns need 3 bits.
			int patternIndexBits = (int)Math.Ceiling(Math.Log((double)(patternList.Count) , 2.0));
			int patternIndexBytes = (len * patternIndexBits + 7) / 8;
			List<ulong> colorNameList = getColorNameList(src);
			int tableBytes = (colorNameList.Count * indexBits * cnum + 7) / 8;
			int tableIndexBits = (int)Math.Ceiling(Math.Log((double)(colorNameList.Count) , 2.0));
			int tableIndexBytes = (len * tableIndexBits + 7) / 8;
			if ( patternList.Count > 256 || colorNameList.Count > 256 )
			{
				coded = null;
			}
			else
			{
				coded = new byte[patternBytes + 11 + patternIndexBytes + 1 + paletteSize + 1 + tableBytes + tableIndexBytes];
				Buffer.BlockCopy(src , 0 , coded , 0 , 10);
				// 159 clears bits 5 and 6, and 96 then sets both.
				coded[(5)] &= 159;
				coded[(5)] |= 96;
				int pos = 10;
				coded[(pos)] = (byte)(patternList.Count - 1);
				pos++;
				for ( int i = 0; i < patternList.Count; i++ )
				{
					setUint64(coded , pos , pd * 2 , patternList[(i)]);
					pos += pd * 2;
				}
				pos = pos << 3;
				srcPos = 10;
				for ( int i = 0; i < len; i++ )
				{
					ulong pattern = getUint64(src , srcPos , pd * 2);
					srcPos += pd * 2;
					setValueBit(coded , pos , (byte)patternIndexBits , (ulong)patternList.IndexOf(pattern));
					pos += patternIndexBits;
				}
				// + binds before >>, so this rounds the bit offset up to the next whole byte.
				pos = pos + 7 >> 3;
				Buffer.BlockCopy(src , paletteAt , coded , pos , paletteSize + 1);
				pos += paletteSize + 1;
				coded[(pos)] = (byte)(colorNameList.Count - 1);
				pos++;
				pos = pos << 3;
				for ( int i = 0; i < colorNameList.Count; i++ )
				{
					setValueBit(coded , pos , (byte)(indexBits * cnum) , colorNameList[(i)]);
					pos += indexBits * cnum;
				}
				// Pads to a byte boundary and converts back to a bit offset for the table indices.
				pos = pos + 7 >> 3;
				pos = pos << 3;
				// The source colour-table area starts after the palette count byte and paletteSize
				// palette bytes, as a bit offset.
				srcPos = paletteAt + 1 + paletteSize << 3;
				for ( int i = 0; i < len; i++ )
				{
					ulong val = getValueBit(src , srcPos , (byte)(indexBits * cnum));
					srcPos += indexBits * cnum;
					setValueBit(coded , pos , (byte)tableIndexBits , (ulong)colorNameList.IndexOf(val));
					pos += tableIndexBits;
				}
				pos = pos + 7 >> 3;
			}
			return coded;
		}

		//----
		// 060116 符号化データー変換（色のみ）
		// src=入力
		// return =出力
		//----
		public static byte[] toFugouColor(byte[] src)
		{
			// Works like toFugouAll but keeps the header and the per-block pattern area unchanged,
			// deduplicating only the colour tables. After the patterns come the palette, table
			// count minus 1, the distinct tables padded to a byte, then one bit-packed table index
			// per block. In the type byte, bit 6 is set and bit 5 cleared. It returns null when
			// there are more than 256 distinct tables.
			byte[] coded = null;
			int width = src[6] | src[7] << 8;
			int height = src[8] | src[9] << 8;
			byte bw;
			byte bh;
			if ( (src[5] & 16) != 0 )
			{
				bw = 8;
				bh = 2;
			}
			else
			{
				bw = 4;
				bh = 4;
			}
			int blocksX = (width + bw - 1) / bw;
			int blocksY = (height + bh - 1) / bh;
			int len = blocksX * blocksY;
			byte pd = (byte)((src[5] >> 2 & 3) + 1);
			int cnum = 1 << pd;
			byte cd = (byte)((1 << (int)(src[5] & 3)) & 255);
			int paletteAt = len * pd * 2 + 10;
			int srcPos = paletteAt;
			int paletteCount = src[paletteAt] + 1;
			int paletteSize = (paletteCount * cd + 1) / 2;
			int indexBits = (int)Math.Ceiling(Math.Log((double)paletteCount , 2.0));
			List<ulong> colorNameList = getColorNameList(src);
			int tableBytes = (colorNameList.Count * indexBits * cnum + 7) / 8;
			int tableIndexBits = (int)Math.Ceiling(Math.Log((double)(colorNameList.Count) , 2.0));
			int tableIndexBytes = (len * tableIndexBits + 7) / 8;
			if ( colorNameList.Count > 256 )
			{
				coded = null;
			}
			else
			{
				coded = new byte[paletteAt + 1 + paletteSize + 1 + tableBytes + tableIndexBytes];
				Buffer.BlockCopy(src , 0 , coded , 0 , paletteAt);
				coded[(5)] &= 159;
				coded[(5)] |= 64;
				int pos = paletteAt;
				Buffer.BlockCopy(src , paletteAt , coded , pos , paletteSize + 1);
				pos += paletteSize + 1;
				coded[(pos)] = (byte)(colorNameList.Count - 1);
				pos++;
				pos = pos << 3;
				for ( int i = 0; i < colorNameList.Count; i++ )
				{
					setValueBit(coded , pos , (byte)(indexBits * cnum) , colorNameList[(i)]);
					pos += indexBits * cnum;
				}
				pos = pos + 7 >> 3;
				pos = pos << 3;
				// Same bit offset as in getColorNameList: just past the palette count byte and the
				// packed palette.
				srcPos = paletteAt + 1 + paletteSize << 3;
				for ( int i = 0; i < len; i++ )
				{
					ulong val = getValueBit(src , srcPos , (byte)(indexBits * cnum));
					srcPos += indexBits * cnum;
					setValueBit(coded , pos , (byte)tableIndexBits , (ulong)colorNameList.IndexOf(val));
					pos += tableIndexBits;
				}
				pos = pos + 7 >> 3;
			}
			return coded;
		}
	}
}
