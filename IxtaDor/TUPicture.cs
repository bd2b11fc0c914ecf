/*
 * Encodes and decodes a block-palette image. The picture is cut into BSize-square blocks; mColor
 * holds 2^BPP palette entries per block and mPixel one BPP-bit palette index per pixel, both
 * addressed by the row-major block number from bindex. When the global index mIndex is non-empty,
 * palette entries store slots in it instead of 12-bit colours, and mIndexColor maps colours back
 * to slots. CreateFromAry encodes a pixel array, CreateFromBin reads the layout createAllBytes
 * writes, and getABGR4444 decodes one pixel.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace IxtaDor {
	public class TUPicture {
		/// <summary>
		/// Length of mHed, which opens the serialized form ahead of the index count.
		/// </summary>
		public static int HEADER = 10;
		/// <summary>
		/// Indexed by pFormat, bits 4 to 6 of Type: bit 6 is pFormatA and bits 4 and 5 are
		/// pFormatRGB.
		/// </summary>
		public static string[] sFormatName = new string[] {
			"RGB111(+A1)",
			"RGB222(+A1)",
			"RGB444(+A1)",
			"RGB888(+A1)",
			"RGBA1111",
			"RGBA2222",
			"RGBA4444",
			"RGBA8888"
		};
		
		private byte[] mHed;
		private TUBlockData mColor;
		private TUBlockData mPixel;
		/// <summary>
		/// Entries are 12 bits wide; an empty array means palette entries hold colours directly.
		/// </summary>
		private BitArray mIndex;
		/// <summary>
		/// Colour to slot map with 4096 entries; colours not listed in mIndex point at slot 0
		/// unless setIndex redirects them.
		/// </summary>
		private ushort[] mIndexColor;
		/// <summary>
		/// Pixels outside the image read as 0, which IsAlpha treats as transparent, so blocks
		/// overhanging the right or bottom edge are padded with transparent pixels.
		/// </summary>
		private static uint GetPixel(int width, BitArray pixels, int x, int y) {
			uint ret;
			int height = pixels.Count / width;
			if (x < 0 || y < 0 || x >= width || y >= height) {
				ret = 0;
			} else {
				ret = pixels[y * width + x];
			}
			return ret;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		private static bool IsAlpha(uint abgr, int bit) {
			bool ret = (abgr >> bit) == 0 ? true : false;
			return ret;
		}
		/// <summary>
		/// Blocks are numbered row by row: with Column 13, block (2, 1) is 15.
		/// </summary>
		private int bindex(int bx,
				int by) {
			int ret = by * Column + bx;
			return ret;
		}
		/// <summary>
		/// Each block gets 2^BPP records of DepthColor bits; DepthColor depends on mIndex, so the
		/// index must exist first.
		/// </summary>
		private void createColor(byte[] buf,
				int off) {
			mColor = new TUBlockData(
				Column * Row,
				(int)BPP,
				(int)DepthColor,
				buf,
				off
			);
		}
		private void createColor() {
			mColor = new TUBlockData(
				Column * Row,
				(int)BPP,
				(int)DepthColor
			);
		}
		/// <summary>
		/// Reads a little-endian 16-bit entry count and that many 12-bit entries, builds the
		/// reverse map and returns the offset just past the entries.
		/// </summary>
		private int createIndex(byte[] buf,
				int off) {
			int len = buf[off];
			off ++;
			len |= buf[off] << 8;
			off ++;
			mIndex = new BitArray(len, 12, buf, off);
			off += mIndex.pByteLength;
			createIndexColor();
			int ret = off;
			return ret;
		}
		/// <summary>
		/// A colour listed twice maps to its later slot.
		/// </summary>
		private void createIndexColor() {
			mIndexColor = new ushort[4096];
			for (int i = 0; i < mIndex.Count; i ++) {
				mIndexColor[(int)mIndex[i]] = (ushort)i;
			}
		}
		/// <summary>
		/// Record bits of 2 * BSizeBit give BSize * BSize records per block, each a BPP-bit palette
		/// index.
		/// </summary>
		private void createPixel(byte[] buf,
				int off) {
			mPixel = new TUBlockData(
				Column * Row,
				BSizeBit + BSizeBit,
				(int)BPP,
				buf,
				off
			);
		}
		private void createPixel() {
			mPixel = new TUBlockData(
				Column * Row,
				BSizeBit + BSizeBit,
				(int)BPP
			);
		}
		/// <summary>
		/// Copies block (bx, by) row by row into BSize * BSize entries, the order setBlock reads
		/// them in.
		/// </summary>
		private BitArray getBlockPixels(int width,
				BitArray pixels,
				int bx,
				int by) {
			BitArray ret = null;
			ret = new BitArray(BSize * BSize, pixels.Depth);
			for (int idx = 0, dy = 0; dy < BSize; dy ++) {
				for (int dx = 0; dx < BSize; dx ++, idx ++) {
					ret[idx] = GetPixel(width,
						pixels,
						(bx << BSizeBit) + dx,
						(by << BSizeBit) + dy
					);
				}
			}
			return ret;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		private bool isAlpha(int bx,
				int by) {
			bool ret = (getPaletteMain(bx, by, 0) <= getPaletteMain(bx, by, 1)) ? true : false;
			return ret;
		}
		/// <summary>
		/// dx | dy &lt;&lt; BSizeBit numbers pixels row by row in the block: with BSizeBit 3, (5,
		/// 2) is record 21.
		/// </summary>
		private void setPixelMain(int bx,
				int by,
				int dx,
				int dy,
				ushort val) {
			mPixel.set(
				bindex(bx, by),
				dx |
				(dy << BSizeBit),
				val
			);
		}
		/// <summary>
		/// Bits 0 and 1 of Type select a block side of 4, 8, 16 or 32 pixels.
		/// </summary>
		public byte BSizeBit {
			get {
				byte ret = (byte)((mHed[5] & 3) + 2);
				return ret;
			}
		}
		/// <summary>
		/// Bits 2 and 3 of Type give 1 to 4 bits per palette index.
		/// </summary>
		public byte BPP {
			get {
				byte ret = (byte)(((mHed[5] >> 2) & 3) + 1);
				return ret;
			}
		}
		public byte pFormat {
			get {
				byte ret = (byte)((mHed[5] >> 4) & 7);
				return ret;
			}
		}
		public byte pFormatRGB {
			get {
				byte ret = (byte)((mHed[5] >> 4) & 3);
				return ret;
			}
		}
		public byte pFormatA {
			get {
				byte ret = (byte)((mHed[5] >> 6) & 1);
				return ret;
			}
		}
		/// <summary>
		/// (pFormatA + 3) &lt;&lt; pFormatRGB: format 6 (RGB 2, A 1) gives 4 &lt;&lt; 2 = 16 and
		/// format 2 gives 3 &lt;&lt; 2 = 12.
		/// </summary>
		public byte pFormatBit {
			get {
				byte ret = (byte)((pFormatA + 3) << pFormatRGB);
				return ret;
			}
		}
		public ushort BSize {
			get {
				ushort ret = (ushort)((1 << BSizeBit));
				return ret;
			}
		}
		/// <summary>
		/// Rounds up: width 100 with 8-pixel blocks gives (100 + 7) &gt;&gt; 3 = 13 columns.
		/// </summary>
		public ushort Column {
			get {
				ushort ret = (ushort)((Width + BSize - 1) >> BSizeBit);
				return ret;
			}
		}
		public ushort CountIndex {
			get {
				ushort ret = (ushort)mIndex.Count;
				return ret;
			}
		}
		/// <summary>
		/// Without an index an entry holds a colour of pFormatBit bits; with one it holds a slot
		/// whose width comes from Digit2Index.
		/// </summary>
		public byte DepthColor {
			get {
				byte ret;
				if (CountIndex == 0) {
					ret = pFormatBit;
				} else {
					ret = Digit2Index;
				}
				return ret;
			}
		}
		public byte Digit2Index {
			get {
				byte ret = (byte)UT.Digit2(mIndex.Count);
				return ret;
			}
		}
		/// <summary>
		/// Largest palette index; in a block flagged by isAlpha it stands for a transparent pixel.
		/// </summary>
		public byte DMax {
			get {
				byte ret = (byte)((1 << BPP) - 1);
				return ret;
			}
		}
		public ushort Row {
			get {
				ushort ret = (ushort)((Height + BSize - 1) >> BSizeBit);
				return ret;
			}
		}
		public byte Type {
			get {
				byte ret = mHed[5];
				return ret;
			}
			set {
				mHed[5] = value;
			}
		}
		public ushort Width {
			get {
				ushort ret = (ushort)(mHed[6] | (mHed[7] << 8));
				return ret;
			}
			set {
				mHed[6] = (byte)value;
				mHed[7] = (byte)(value >> 8);
			}
		}
		public ushort Height {
			get {
				ushort ret = (ushort)(mHed[8] | (mHed[9] << 8));
				return ret;
			}
			set {
				mHed[8] = (byte)value;
				mHed[9] = (byte)(value >> 8);
			}
		}
		/// <summary>
		/// Builds the header only; mIndex, mColor and mPixel stay null until set up.
		/// </summary>
		public TUPicture(int width, int height, byte type) {
			mHed = new byte[HEADER];
			mHed[0] = 0x54;	// T
			mHed[1] = 0x55;	// U
			mHed[2] = 0x50;	// P
			mHed[3] = 0x20;
			mHed[4] = 0x31;	// 1
			Type = type;
			Width = (ushort)width;
			Height = (ushort)height;
		}
		/// <summary>
		/// Leaves mHed null; CreateFromBin assigns it before any property reads it.
		/// </summary>
		public TUPicture() {
		}
		/// <summary>
		/// The order is required: setIndex reads pFormatBit from the header, createColor needs the
		/// finished index for DepthColor, and setPixels writes into mColor and mPixel. Height is
		/// pixels.Count / width, rounded down.
		/// </summary>
		public static TUPicture CreateFromAry(int width, BitArray pixels, byte type, ushort index) {
			TUPicture ret = null;
			ret = new TUPicture(width, pixels.Count / width, type);
			ret.setIndex(pixels, index);
			ret.createColor();
			ret.createPixel();
			ret.setPixels(width, pixels);
			return ret;
		}
		/// <summary>
		/// Reads the sections in createAllBytes order; the index must be read before createColor,
		/// because the palette entry width depends on it.
		/// </summary>
		public static TUPicture CreateFromBin(byte[] buf) {
			TUPicture ret = null;
			int off;
			ret = new TUPicture();
			off = HEADER;
			ret.mHed = new byte[off];
			System.Buffer.BlockCopy(buf, 0, ret.mHed, 0, off);
			off = ret.createIndex(buf, off);
			off += 2;
			ret.createColor(buf, off);
			off += ret.mColor.pByteLength;
			ret.createPixel(buf, off);
			return ret;
		}
		/// <summary>
		/// Sums the absolute differences of UT.SubBit results at offsets 0, 4 and 8, four bits
		/// each; setBlock and setIndex take the smallest sum as the nearest colour.
		/// </summary>
		public static int DiffBGR(ushort bgr1, ushort bgr2) {
			int ret =
				System.Math.Abs(UT.SubBit(bgr1, 0, 4) - UT.SubBit(bgr2, 0, 4)) +
				System.Math.Abs(UT.SubBit(bgr1, 4, 4) - UT.SubBit(bgr2, 4, 4)) +
				System.Math.Abs(UT.SubBit(bgr1, 8, 4) - UT.SubBit(bgr2, 8, 4));
			return ret;
		}
		
		/// <summary>
		/// Layout: header, 16-bit little-endian index count, index entries, two zero bytes, palette
		/// data, pixel data; len adds exactly these sizes.
		/// </summary>
		public byte[] createAllBytes() {
			byte[] ret = null;
			int off;
			int len;
			len = mColor.pByteLength + HEADER + mPixel.pByteLength;
			len += mIndex.pByteLength + 2;
			len += 2;
			ret = new byte[len];
			System.Buffer.BlockCopy(mHed, 0, ret, 0, mHed.Length);
			off = mHed.Length;
			ret[off] = (byte)mIndex.Count;
			off ++;
			ret[off] = (byte)(mIndex.Count >> 8);
			off ++;
			System.Buffer.BlockCopy(mIndex.mBuf, 0, ret, off, mIndex.pByteLength);
			off += mIndex.pByteLength;
			ret[off] = 0;
			off ++;
			ret[off] = 0;
			off ++;
			System.Buffer.BlockCopy(mColor.mBA.mBuf, 0, ret, off, mColor.pByteLength);
			off += mColor.pByteLength;
			System.Buffer.BlockCopy(mPixel.mBA.mBuf, 0, ret, off, mPixel.pByteLength);
			return ret;
		}
		/// <summary>
		/// Decodes every pixel through getABGR4444 into 16-bit entries, row by row.
		/// </summary>
		public BitArray createBitArray() {
			BitArray ret = null;
			ret = new BitArray(Width * Height, 16);
			for (int y = 0; y < Height; y ++) {
				for (int x = 0; x < Width; x ++) {
					ret[y * Width + x] = getABGR4444(x, y);
				}
			}
			return ret;
		}
		public ushort getABGR4444(int x,
				int y) {
			ushort ret = getColorPalette(
				x >> BSizeBit,
				y >> BSizeBit,
				getPixel(x, y)
			);
			return ret;
		}
		public ushort getColorPalette(int bx,
				int by,
				int dot) {
			ushort ret;
			if (dot == DMax && isAlpha(bx, by)) {
				ret = 0;
			} else {
				ret = getPalette(bx, by, dot);
			}
			return ret;
		}
		/// <summary>
		/// Opaque entries get 15 placed just above the colour bits: with pFormatBit 12, colour
		/// 0x0ABC becomes 0xFABC. Index DMax in a transparent block gives 0.
		/// </summary>
		public ushort getPalette(int bx,
				int by,
				int idx) {
			ushort ret;
			if (idx == DMax && isAlpha(bx, by)) {
				ret = 0;
			} else {
				ret = (ushort)(getPaletteMain(bx, by, idx) | (15 << pFormatBit));
			}
			return ret;
		}
		/// <summary>
		/// Without an index the stored value is the colour; with one it is a slot looked up in
		/// mIndex.
		/// </summary>
		public ushort getPaletteMain(int bx,
				int by,
				int idx) {
			ushort ret;
			ushort bgr = (ushort)mColor.get(
				bindex(bx, by),
				idx
			);
			if (CountIndex == 0) {
				ret = bgr;
			} else {
				ret = (ushort)(mIndex[bgr]);
			}
			return ret;
		}
		/// <summary>
		/// Splits coordinates into block and offset: with BSizeBit 3, x = 21 gives block 2, offset
		/// 5.
		/// </summary>
		public byte getPixel(int x,
				int y) {
			byte ret = getPixelMain(
				x >> BSizeBit,
				y >> BSizeBit,
				x & (BSize - 1),
				y & (BSize - 1)
			);
			return ret;
		}
		public byte getPixelMain(int bx,
				int by,
				int dx,
				int dy) {
			byte ret = (byte)mPixel.get(
				bindex(bx,
				by),
				dx |
				(dy << BSizeBit)
			);
			return ret;
		}
		public Color getSDColor(int x,
				int y) {
			Color ret = UT.GetColorFromABGR4444(getABGR4444(x, y));
			return ret;
		}
		/// <summary>
		/// getPaletteMain returns colours and setPalette turns them back into slots, so the swap of
		/// entries 0 and 1 works with or without an index; it happens only when the current order
		/// disagrees with val.
		/// </summary>
		public void setAlpha(int bx,
				int by,
				[MarshalAs(UnmanagedType.U1)] bool val,
				[MarshalAs(UnmanagedType.U1)] bool one) {
			ushort bgr0 = getPaletteMain(bx, by, 0);
			ushort bgr1 = getPaletteMain(bx, by, 1);
			if (one) {
				// With a single color there is nothing to swap, so entry 1 is set to 0 or 4095 (with
				// an index, slot 0 or the last slot, stored unmapped) to force the comparison.
				mColor.set(bindex(bx, by), 1, (uint)((val ? 1 : 0) * (CountIndex == 0 ? 4095 : CountIndex - 1)));
			} else if ((bgr0 <= bgr1 ? 1 : 0) != (val ? 1 : 0)) {
				setPalette(bx, by, 0, bgr1);
				setPalette(bx, by, 1, bgr0);
			}
		}
		/// <summary>
		/// Encodes one block in two passes: transparent pixels get index DMax while the other
		/// colours are counted, then the most frequent colours fill the palette and each opaque
		/// pixel takes its nearest entry.
		/// </summary>
		public void setBlock(int bx,
				int by,
				BitArray pixels) {
			System.Collections.Generic.List<ushort> rank;
			var colors = new System.Collections.Generic.Dictionary<ushort, int>();
			bool alpha = false;
			{
				int idx = 0;
				for (int dy = 0; dy < BSize; dy ++) {
					for (int dx = 0; dx < BSize; dx ++, idx ++) {
						ushort bgr = (ushort)pixels[idx];
						if (IsAlpha(bgr, pFormatBit)) {
							alpha = true;
							setPixelMain(bx, by, dx, dy, DMax);
						} else {
							bgr &= 4095;
							if (!colors.ContainsKey(bgr)) {
								colors.Add(bgr, 0);
							}
							int val = colors[bgr];
							val ++;
							colors[bgr] = val;
						}
					}
				}
				// With no opaque pixel the palette is left as it was; every pixel already holds
				// DMax.
				if (colors.Count == 0) {
					return;
				}
			}
			rank = new System.Collections.Generic.List<ushort>();
			// 多い順にソート
			for (int i = colors.Count - 1; i >= 0; i --) {
				// maxVal starts at 0 and every count is at least 1, so each pass moves one colour
				// into rank.
				ushort maxBgr = 0;
				int maxVal = 0;
				foreach (var pair in colors) {
					if (maxVal < pair.Value) {
						maxVal = pair.Value;
						maxBgr = pair.Key;
					}
				}
				colors.Remove(maxBgr);
				rank.Add(maxBgr);
				// Stops once DMax + 1 colours are ranked: with BPP 2, at most 4 are kept.
				if (rank.Count > DMax) {
					break;
				}
			}
			for (int i = 0; i < rank.Count; i ++) {
				setPalette(bx, by, i, rank[i]);
			}
			// A transparent block needs index DMax for transparency, so the least frequent ranked
			// colour is dropped and entry DMax gets a copy of entry DMax - 1.
			if (alpha && rank.Count > DMax)  {
				setPalette(bx, by, DMax, rank[DMax - 1]);
				rank.RemoveAt(DMax);
			}
			// Runs before the second pass, because a swap moves colours between indices 0 and 1
			// and pixels must be matched to the final order.
			setAlpha(bx, by, alpha, rank.Count == 1);
			{
				int idx = 0;
				for (int dy = 0; dy < BSize; dy ++) {
					for (int dx = 0; dx < BSize; dx ++, idx ++) {
						ushort bgr = (ushort)pixels[idx];
						if (IsAlpha(bgr, pFormatBit)) {
							continue;
						}
						ushort round = 0;
						int min = 65536;
						for (int i = 0; i < rank.Count; i ++) {
							int cur = DiffBGR(bgr, getPalette(bx, by, i));
							// Only a strictly smaller distance replaces the choice, so ties keep
							// the lower index; in a transparent block i stays below DMax, so
							// getPalette never returns 0 here.
							if (min > cur) {
								min = cur;
								round = (ushort)i;
							}
						}
						setPixelMain(bx, by, dx, dy, round);
					}
				}
			}
		}
		/// <summary>
		/// max 0 yields an empty index and direct colours. Otherwise the index keeps the
		/// numerically lowest distinct 12-bit colours among opaque pixels, at most max of them, in
		/// ascending order.
		/// </summary>
		public void setIndex(BitArray pixels,
				ushort max) {
			bool[] flag = null;
			if (max == 0) {
				mIndex = new BitArray(0, 12);
				return;
			}
			flag = new bool[4096];
			{
				int len = 0;
				for (int i = 0; i < pixels.Count; i ++) {
					ushort bgr = (ushort)pixels[i];
					if (!flag[bgr & 4095] && ((bgr >> pFormatBit) != 0)) {
						flag[bgr & 4095] = true;
						len ++;
					}
				}
				if (len > max) {
					len = max;
				}
				mIndex = new BitArray(len, 12);
			}
			{
				int len = 0;
				for (int i = 0; i < 4096 && len < mIndex.Count; i ++) {
					if (flag[i]) {
						mIndex[len] = (uint)i;
						len ++;
					}
				}
			}
			createIndexColor();
			// Colors left out of the index take the slot of the nearest kept color.
			for (int i = 0; i < 4096; i ++) {
				// Unkept colours still point at slot 0, whose colour differs from theirs, which is
				// how this test finds them.
				if (!flag[i] || mIndex[mIndexColor[i]] == i) {
					continue;
				}
				int min = 65536;
				for (int j = 0; j < mIndex.Count; j ++) {
					int cur = DiffBGR((ushort)i, (ushort)mIndex[j]);
					if (min > cur) {
						min = cur;
						mIndexColor[i] = (ushort)j;
					}
				}
			}
		}
		/// <summary>
		/// With an index, bgr is a 12-bit colour and is replaced by its slot; otherwise it is
		/// stored as given.
		/// </summary>
		public void setPalette(int bx,
				int by,
				int idx,
				ushort bgr) {
			if (CountIndex != 0) {
				bgr = mIndexColor[bgr];
			}
			mColor.set(
				bindex(bx, by),
				idx,
				bgr
			);
		}
		/// <summary>
		/// width must be the row length of buf; getBlockPixels pads blocks that reach past the
		/// image.
		/// </summary>
		public void setPixels(int width,
				BitArray buf) {
			int height = buf.Count / width;
			for (int by = 0; by < Row; by ++) {
				for (int bx = 0; bx < Column; bx ++) {
					setBlock(bx, by, getBlockPixels(width, buf, bx, by));
				}
			}
		}
	}
}
