/*
 * Converts between an ARGB8888 pixel buffer and TUDot byte arrays, and matches a map image against
 * tiles. Every TUDot starts with a 10-byte header that setHeader writes and getBitmap reads. Byte
 * 5 is the type, and bytes 6-9 hold the little-endian width and height. getTUDot_main sends types
 * 0-5 to getTUDotRetro, which packs the pixels into 2-colour cells or nibbles. Other types get a
 * block coding whose type byte carries the colour format and pattern depth, with bits 5-6 telling
 * which coding follows. getBitmap reads that type byte back to pick the matching decoder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace MELVOTRO
{
	public partial class TUD
	{
		//--------
		// TUDot生成
		// *bp=ARGB8888のポインタ
		// type=形式(負:自動・0-5:レトロ形式・128-131:色フォーマット指定)
		// width,height=画像サイズ
		// cmplv=圧縮レベル(負:最小サイズ・0:無圧縮・1:色テーブル符号化・2:パターンと色テーブル符号化)
		//--------
		public static unsafe byte[] getTUDot_main(uint* bp , int type , int width , int height , int cmplv)
		{
			byte[] result;
			// Retro types skip the colour analysis and palette work below.
			if ( type >= 0 && type <= 5 )
			{
				result = getTUDotRetro(bp , type , width , height);
				Info("サイズ:" + result.Length + "byte");
				return result;
			}
			// Type 128+: bits 0-1 colour format, bits 2-3 pattern depth, bit 4 8x2 blocks.
			byte depth = checkBitDepth(bp , width , height);
			byte t;
			if ( type >= 128 )
			{
				// Keeps bits 7 and 0-1 of the caller's type and puts the measured depth into bits
				// 2-3.
				t = (byte)((type & 0x83) | (depth << 2));
			}
			else
			{
				t = (byte)(0x80 | (depth << 2) | checkColorFormat(bp , width , height));
			}
			// Bits per channel, from format 0-3 as 1, 2, 4 or 8; for example t&3 of 2 gives
			// ARGB4444.
			byte cd = (byte)(1 << (t & 3));
			// Pattern bits per pixel, 1-4; depth 2 gives 3 bits.
			byte pd = (byte)((t >> 2 & 3) + 1);
			List<uint> clr = listColor(bp , width , height);
			// The palette keeps the colours as stored, so colours that become equal in a smaller
			// format are counted once.
			if ( cd != 8 )
			{
				List<uint> list = new List<uint>();
				for ( int i = 0; i < clr.Count; i++ )
				{
					uint c;
					if ( cd == 4 )
						c = toARGB8888from4(toARGB4444(clr[(i)]));
					else if ( cd == 2 )
						c = toARGB8888from2(toARGB2222(clr[(i)]));
					else
						c = toARGB8888from1(toARGB1111(clr[(i)]));
					if ( !list.Contains(c) )
						list.Add(c);
				}
				clr = list;
			}
			Info("サイズ:" + width + "x" + height + " 色形式:ARGB" + cd + cd + cd + cd + " ブロック:" + sBlockShape[(t >> 4) & 1] + " 色深度:" + pd + "bit 色数:" + clr.Count);
			byte[] plain = null;
			byte[] index = null;
			byte[] fc = null;
			byte[] fa = null;
			// Plain data is built for level 0 and for automatic selection.
			if ( cmplv <= 0 )
			{
				plain = toType128(bp , width , height , t);
			}
			// The palette count is one byte, so more than 256 colours stay uncompressed.
			if ( cmplv != 0 && clr.Count <= 256 )
			{
				// Bits per palette index: 5 colours give log2(5)=2.32, so 3 bits; a single colour
				// gives 0 bits.
				int kb = (int)Math.Ceiling(Math.Log((double)(clr.Count) , 2.0));
				// Bit 32 keeps 3-bit patterns unrounded, as toIndexColor and toFugou* expect.
				index = toIndexColor(bp , width , height , (byte)(t | 32) , clr);
				// getValueBit returns at most 64 bits, so a block's colour-index table must fit
				// in 64 bits to be coded as one value.
				if ( (kb << pd) <= 64 )
				{
					// Level 2 or higher, or automatic, tries pattern plus colour-table coding
					// first.
					if ( cmplv < 0 || cmplv >= 2 )
					{
						fa = toFugouAll(index);
						if ( fa == null )
							Info("パターン数または色テーブル数が256を超えました。");
					}
					// Colour-table coding runs for level 1, for automatic, or when the pattern
					// coding returned null.
					if ( cmplv < 0 || cmplv == 1 || fa == null )
					{
						fc = toFugouColor(index);
						if ( fc == null )
							Info("色テーブル数が256を超えました。");
					}
				}
			}
			if ( cmplv < 0 )
			{
				// Automatic: the smallest of all codings.
				result = plain;
				if ( index != null && index.Length < result.Length )
					result = index;
				if ( fc != null && fc.Length < result.Length )
					result = fc;
				if ( fa != null && fa.Length < result.Length )
					result = fa;
			}
			else
			{
				// A positive level falls back through the richer codings; with more than 256
				// colours none were built, so plain data is made here.
				result = fa ?? fc ?? index ?? plain ?? toType128(bp , width , height , t);
			}
			// Bits 5-6 of the chosen type byte name the coding, the same field getBitmap reads as
			// mode.
			Info("圧縮:" + ((result[(5)] & 0x60) == 0x60 ? "パターン・色テーブル符号化" : (result[(5)] & 0x40) != 0 ? "色テーブル符号化" : (result[(5)] & 0x20) != 0 ? "インデックスカラー" : "なし") + " サイズ:" + result.Length + "byte");
			return result;
		}

		//--------
		// レトロ形式の生成
		// 0:MZ-700 2x2ドットのパターンバイト(bit0左上・bit1右上・bit2左下・bit3右下)と色バイト(前景<<4|背景)
		// 1:MSX1 16色 1ドット4bit(偶数ドットが下位)
		// 2:MSX1 横8ドットのパターンバイト(bit7が左)と色バイト(前景<<4|背景)
		// 3-5:0をtoMZ7BG1/2/4で変換
		//--------
		private static unsafe byte[] getTUDotRetro(uint* bp , int type , int width , int height)
		{
			int i, j, k;
			byte[] tud = null;
			byte[] clr = new byte[8];
			byte[] bit = new byte[8];
			int cells;
			if ( type == 1 )
			{
				Info("サイズ:" + width + "x" + height + " MSX1 16色");
				// Two pixels per byte, rounded up: 5 pixels need 3 bytes after the header.
				tud = new byte[10 + (width * height + 1) / 2];
				setHeader(tud , 1 , (ushort)width , (ushort)height);
				for ( i=0;i<width*height;i++ )
				{
					byte c = toMSX1(bp[i]);
					// The even pixel is assigned first, so the odd pixel's OR lands on a byte that
					// already holds its partner.
					if ( (i & 1) != 0 )
						tud[(10 + i / 2)] |= (byte)(c << 4);
					else
						tud[(10 + i / 2)] = c;
				}
				return tud;
			}
			if ( type == 2 )
			{
				Info("サイズ:" + width + "x" + height + " MSX1 横8ドット2色");
				// Bytes per row, rounded up: a width of 10 gives 2.
				int sw = (width + 7) / 8;
				cells = sw * height;
				// A pattern plane of cells bytes follows the header, then a colour plane of the
				// same size.
				tud = new byte[10 + cells * 2];
				setHeader(tud , 2 , (ushort)width , (ushort)height);
				for ( j=0;j<height;j++ )
				{
					for ( i=0;i<sw;i++ )
					{
						int n = 0;
						// The last byte of a row may cover fewer than 8 pixels; n counts them, and
						// bits run from bit 7 downward.
						for ( k=0;k<8 && i * 8 + k < width;k++ )
						{
							clr[(n)] = toMSX1(bp[j * width + i * 8 + k]);
							bit[(n)] = (byte)(7 - k);
							n++;
						}
						// getFgBg rewrites clr in place, so each entry ends up as either fg or bg.
						byte col = getFgBg(clr , n , sMSX1COLOR);
						byte ptn = 0;
						for ( k=0;k<n;k++ )
						{
							// The low nibble is the background; any other pixel sets its pattern
							// bit.
							if ( clr[(k)] != (col & 15) )
								ptn |= (byte)(1 << bit[(k)]);
						}
						tud[(10 + j * sw + i)] = ptn;
						tud[(10 + cells + j * sw + i)] = col;
					}
				}
				return tud;
			}
			Info("サイズ:" + width + "x" + height + " MZ-700 デジタル8色 2x2ドット");
			// 2x2 cells, rounded up: a 5x3 image gives 3x2 cells.
			int cw = (width + 1) / 2;
			int ch = (height + 1) / 2;
			cells = cw * ch;
			tud = new byte[10 + cells * 2];
			setHeader(tud , 0 , (ushort)width , (ushort)height);
			for ( j=0;j<ch;j++ )
			{
				for ( i=0;i<cw;i++ )
				{
					int n = 0;
					// k selects pattern bit 0 top-left, 1 top-right, 2 bottom-left or 3
					// bottom-right.
					for ( k=0;k<4;k++ )
					{
						int x = i * 2 + (k & 1);
						int y = j * 2 + (k >> 1);
						// Cells on an odd edge skip positions outside the image, so n may be below
						// 4.
						if ( x < width && y < height )
						{
							clr[(n)] = toMZ7(bp[y * width + x]);
							bit[(n)] = (byte)k;
							n++;
						}
					}
					byte col = getFgBg(clr , n , sMZ7COLOR);
					byte ptn = 0;
					for ( k=0;k<n;k++ )
					{
						if ( clr[(k)] != (col & 15) )
							ptn |= (byte)(1 << bit[(k)]);
					}
					tud[(10 + j * cw + i)] = ptn;
					tud[(10 + cells + j * cw + i)] = col;
				}
			}
			// Conversions stack: type 5 applies BG1, BG2 and BG4 in turn.
			if ( type >= 3 )
				tud = toMZ7BG1(tud);
			if ( type >= 4 )
				tud = toMZ7BG2(tud);
			if ( type >= 5 )
				tud = toMZ7BG4(tud);
			return tud;
		}

		//--------
		// 2色の決定
		// clr=色番号(num個)・背景は先頭の色、前景は残りで最も多い色
		// 他の色は近い方に置き換える
		// 返し値=前景<<4|背景
		//--------
		private static byte getFgBg(byte[] clr , int num , uint[] pal)
		{
			int i, j;
			// Background is the first colour; fg starts equal to it, so a single-colour cell
			// returns the same nibble twice.
			byte bg = clr[(0)];
			byte fg = bg;
			int max = 0;
			for ( i=0;i<num;i++ )
			{
				int cnt = 0;
				for ( j=0;j<num;j++ )
				{
					if ( clr[(j)] == clr[(i)] )
						cnt++;
				}
				// The strict > keeps the first of equally frequent colours: {2,5,5,7} gives bg 2
				// and fg 5.
				if ( clr[(i)] != bg && cnt > max )
				{
					max = cnt;
					fg = clr[(i)];
				}
			}
			// Each remaining colour moves to whichever of bg and fg is nearer by diff; a tie goes
			// to fg.
			for ( i=0;i<num;i++ )
			{
				if ( clr[(i)] != bg && clr[(i)] != fg )
				{
					if ( diff(pal[clr[(i)]] , pal[bg]) < diff(pal[clr[(i)]] , pal[fg]) )
						clr[(i)] = bg;
					else
						clr[(i)] = fg;
				}
			}
			return (byte)(fg << 4 | bg);
		}

		//--------
		// TUDotから画像を作成
		//--------
		public static unsafe Bitmap getBitmap(byte[] src)
		{
			// The array stays pinned only while decoding; the returned Bitmap holds its own
			// pixels.
			fixed ( byte* p = src )
			{
				return getBitmap(p);
			}
		}

		//--------
		// TUDotから画像を作成
		// *src=TUDotデーター
		// 返し値=Format32bppArgbの画像
		//--------
		public static unsafe Bitmap getBitmap(byte* src)
		{
			int i, j;
			byte type = src[5];
			int width = src[6] | src[7] << 8;
			int height = src[8] | src[9] << 8;
			Bitmap bitmap = new Bitmap(width , height , PixelFormat.Format32bppArgb);
			// Format32bppArgb rows are exactly width*4 bytes, so dst can be indexed as j*width+i.
			BitmapData bitmapData = bitmap.LockBits(new Rectangle(0 , 0 , width , height) , ImageLockMode.WriteOnly , PixelFormat.Format32bppArgb);
			uint* dst = (uint*)bitmapData.Scan0;
			if ( (type & 128) != 0 )
			{
				int bw = 4;
				int bh = 4;
				if ( (type & 16) != 0 )
				{
					bw = 8;
					bh = 2;
				}
				// Block counts round up: a width of 10 with bw 4 gives 3.
				int nx = (width + bw - 1) / bw;
				int ny = (height + bh - 1) / bh;
				int nb = nx * ny;
				byte pd = (byte)((type >> 2 & 3) + 1);
				// Colours per block, 2^pd.
				byte cnum = (byte)(1 << pd);
				byte cd = (byte)(1 << (type & 3));
				uint* argb = stackalloc uint[16];
				int mode = type & 0x60;
				// Pattern depth as stored: plain data rounds 3 bits up to 4 (toType128).
				byte pds = pd;
				if ( mode == 0 && pd == 3 )
					pds = 4;
				int pa = 10;		// 先頭パターン(byte)
				int pia = 0;		// パターン番号(bit)
				byte pib = 0;		// パターン番号のbit数
				int ia = 0;			// パレット(byte)
				byte kb = 0;		// パレット番号のbit数
				int ca = 0;			// 色(byte:無圧縮・bit:他)
				int tia = 0;		// 色テーブル番号(bit)
				byte tib = 0;		// 色テーブル番号のbit数
				// Each 16-pixel block stores 16*pd bits, which is 2*pd bytes, so the palette
				// starts after nb of them.
				int pos = 10 + nb * pd * 2;
				if ( mode == 0x60 )
				{
					// src[10] holds the pattern count minus one; pattern numbers of pib bits each,
					// one per block, follow the q patterns, and pos rounds up to the next byte.
					int q = src[10] + 1;
					pa = 11;
					pib = (byte)Math.Ceiling(Math.Log((double)q , 2.0));
					pia = (11 + q * pd * 2) << 3;
					pos = 11 + q * pd * 2 + (nb * pib + 7) / 8;
				}
				if ( mode == 0 )
				{
					ca = 10 + nb * pds * 2;
				}
				else
				{
					// The palette holds k colours of 4*cd bits each: cd 4 and k 3 take 6 bytes,
					// while cd 1 and k 3 take (3+1)/2=2 bytes.
					int k = src[pos] + 1;
					ia = pos + 1;
					kb = (byte)Math.Ceiling(Math.Log((double)k , 2.0));
					pos = ia + (k * cd + 1) / 2;
					// In modes other than 0, ca and the table addresses count bits.
					ca = pos << 3;
					if ( mode != 0x20 )
					{
						// t colour tables of cnum kb-bit indices each follow the count byte, and
						// the table numbers start at the next byte boundary after them.
						int t = src[pos] + 1;
						ca = (pos + 1) << 3;
						tib = (byte)Math.Ceiling(Math.Log((double)t , 2.0));
						tia = ((ca + t * kb * cnum + 7) >> 3) << 3;
					}
				}
				for ( j=0;j<ny;j++ )
				{
					for ( i=0;i<nx;i++ )
					{
						int block = j * nx + i;
						if ( mode == 0 )
						{
							// Mode 0 stores cnum colours of cd/2 bytes each per block.
							getBlockColor(argb , src , ca + block * (cnum * cd / 2) , cnum , cd);
						}
						else if ( mode == 0x20 )
						{
							// Index mode gives each block its own cnum palette indices.
							getBlockColorIndex(argb , src , ca + block * kb * cnum , pd , cd , ia , kb);
						}
						else
						{
							// Table modes share tables: the block's table number selects which
							// one.
							int ti = (int)getValueBit(src , tia + block * tib , tib);
							getBlockColorIndex(argb , src , ca + ti * kb * cnum , pd , cd , ia , kb);
						}
						int p = pa + block * pds * 2;
						if ( mode == 0x60 )
						{
							// Pattern coding shares patterns: the block's pattern number selects
							// one of the q stored patterns.
							p = pa + (int)getValueBit(src , pia + block * pib , pib) * pd * 2;
						}
						getBlockData(dst + (j * bh * width + i * bw) , width , height , argb , src , p , i , j , bw , bh , pds);
					}
				}
			}
			else if ( type == 1 )
			{
				for ( i=0;i<width*height;i++ )
				{
					byte c = src[10 + i / 2];
					if ( (i & 1) != 0 )
						c = (byte)(c >> 4);
					dst[i] = sMSX1COLOR[c & 15];
				}
			}
			else if ( type == 2 )
			{
				int sw = (width + 7) / 8;
				int cells = sw * height;
				for ( j=0;j<height;j++ )
				{
					for ( i=0;i<width;i++ )
					{
						byte ptn = src[10 + j * sw + i / 8];
						byte col = src[10 + cells + j * sw + i / 8];
						// A set pattern bit selects the foreground in the high nibble.
						if ( (ptn >> (7 - (i & 7)) & 1) != 0 )
							col = (byte)(col >> 4);
						dst[j * width + i] = sMSX1COLOR[col & 15];
					}
				}
			}
			else
			{
				// MZ-700: type 0 holds one pattern/colour pair per 2x2 cell; 3-5 hold a pair table
				// and maps of cells, 2x2 cells and 4x4 cells.
				int cw = (width + 1) / 2;
				int ch = (height + 1) / 2;
				// Map widths in 2x2 and 4x4 groups of cells: cw 5 gives mw2 3 and mw4 2.
				int mw2 = (cw + 1) / 2;
				int mw4 = (mw2 + 1) / 2;
				int n = cw * ch;
				int ptn = 10;
				int col = 10 + n;
				int map = 0;
				int blk = 0;
				int area = 0;
				if ( type >= 3 )
				{
					// src[10] is the pair count minus one; n pattern bytes, then n colour bytes,
					// then the map.
					n = src[10] + 1;
					ptn = 11;
					col = 11 + n;
					map = 11 + n * 2;
				}
				if ( type >= 4 )
				{
					// Each block entry lists 4 pair numbers in top-left, top-right, bottom-left,
					// bottom-right order.
					int m = src[map] + 1;
					blk = map + 1;
					map = blk + m * 4;
				}
				if ( type >= 5 )
				{
					// Each area entry lists 4 block numbers in the same order.
					int a = src[map] + 1;
					area = map + 1;
					map = area + a * 4;
				}
				for ( j=0;j<height;j++ )
				{
					for ( i=0;i<width;i++ )
					{
						int cx = i / 2;
						int cy = j / 2;
						int k;
						if ( type == 3 )
						{
							k = src[map + cy * cw + cx];
						}
						else if ( type == 4 )
						{
							k = src[map + cy / 2 * mw2 + cx / 2];
							k = src[blk + k * 4 + (cy & 1) * 2 + (cx & 1)];
						}
						else if ( type == 5 )
						{
							k = src[map + cy / 4 * mw4 + cx / 4];
							k = src[area + k * 4 + (cy / 2 & 1) * 2 + (cx / 2 & 1)];
							k = src[blk + k * 4 + (cy & 1) * 2 + (cx & 1)];
						}
						else
						{
							k = cy * cw + cx;
						}
						byte c = src[col + k];
						// The bit number (j&1)*2+(i&1) matches the encoder's k order.
						if ( (src[ptn + k] >> ((j & 1) * 2 + (i & 1)) & 1) != 0 )
							c = (byte)(c >> 4);
						// Only 8 colours exist, so 3 bits index the palette.
						dst[j * width + i] = sMZ7COLOR[c & 7];
					}
				}
			}
			// The bits must be unlocked before the bitmap is usable by the caller.
			bitmap.UnlockBits(bitmapData);
			return bitmap;
		}

		//--------
		// マップ画像とタイル画像からマップデーターを作成
		// sw,sh=タイルの幅と高さ(ドット)
		// 返し値=マップのマスごとに一致したタイル番号(なければ255)
		//--------
		public static unsafe byte[] getMap(Bitmap map , Bitmap tile , byte sw , byte sh)
		{
			int width = map.Width;
			int height = map.Height;
			// One byte per tile-sized cell, rounded up: a 100x50 map with 16x16 tiles gives 7*4=28
			// bytes.
			byte[] dst = new byte[((width + sw - 1) / sw) * ((height + sh - 1) / sh)];
			BitmapData mapData = map.LockBits(new Rectangle(0 , 0 , width , height) , ImageLockMode.ReadOnly , PixelFormat.Format32bppArgb);
			BitmapData tileData = tile.LockBits(new Rectangle(0 , 0 , tile.Width , tile.Height) , ImageLockMode.ReadOnly , PixelFormat.Format32bppArgb);
			fixed ( byte* p = dst )
			{
				getMap(p , (uint*)mapData.Scan0 , width , height , (uint*)tileData.Scan0 , tile.Width , tile.Height , sw , sh , 1 , 1);
			}
			tile.UnlockBits(tileData);
			map.UnlockBits(mapData);
			return dst;
		}

		//--------
		// BitValue
		//--------
		public static unsafe ulong getValueBit(byte[] src , int bitidx , byte bitsize)
		{
			// The array is pinned only for the read.
			fixed ( byte* p = src )
			{
				return getValueBit(p , bitidx , bitsize);
			}
		}
	}
}
