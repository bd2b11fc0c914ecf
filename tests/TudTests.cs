/*
 * Checks tud's encode, decode and text forms, then map, by round-tripping pictures and comparing
 * every pixel. Pixels stores width and height first, so a size change also fails equality. Save
 * takes raw ARGB uints. The last test calls TUD.CreateBitmap directly.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace Tests
{
	/// <summary>
	/// tut tud (TUDot encode, decode, text) and tut map.
	/// </summary>
	public class TudTests
	{
		static void Save(string path, int w, int h, Func<int, int, uint> f)
		{
			using (var b = new Bitmap(w, h))
			{
				for (int y = 0; y < h; y++)
					for (int x = 0; x < w; x++)
						b.SetPixel(x, y, Color.FromArgb((int)f(x, y)));
				b.Save(path);
			}
		}

		static int[] Pixels(string path)
		{
			using (var b = new Bitmap(path))
			{
				// The two extra slots hold width and height ahead of the pixels.
				int[] ret = new int[b.Width * b.Height + 2];
				ret[0] = b.Width; ret[1] = b.Height;
				for (int i = 2; i < ret.Length; i++) ret[i] = b.GetPixel((i - 2) % b.Width, (i - 2) / b.Width).ToArgb();
				return ret;
			}
		}

		// Colours that fit ARGB2222 (and so every wider format): blocks of one to six colours.
		static uint C2222(int x, int y) => (uint)((((x * 3 + y * 5) / (1 + y % 3)) % 6) switch
		{ 0 => 0xFF000000, 1 => 0xFFFFFFFF, 2 => 0xFF55AA00, 3 => 0x00000000, 4 => 0xAAFF0055, _ => 0xFF0000FF });

		[Theory]
		[InlineData("ARGB2222")]
		[InlineData("ARGB8888")]
		public void EncodeThenDecodeGivesTheSamePixelsAtEachLevel(string format)
		{
			using (var t = new Tut())
			{
				// 13x9 gives odd sizes. Every C2222 channel is 0x00, 0x55, 0xAA or 0xFF, the four
				// 2-bit levels. (0,0) gives (0*3+0*5)/1 % 6 = 0, which is opaque black.
				Save(t.PathOf("p.png"), 13, 9, C2222);
				foreach (string lv in new[] { "0", "1", "2" })
				{
					// Each level overwrites p.tud and then r.png.
					t.Run("tud", "p.png", "/format:" + format, "/cmplv:" + lv, "/out:p.tud");
					Assert.Equal("TUD ", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(t.PathOf("p.tud")), 0, 4));
					t.Run("tud", "/decode:p.tud", "/out:r.png");
					Assert.Equal(Pixels(t.PathOf("p.png")), Pixels(t.PathOf("r.png")));
				}
			}
		}

		[Theory]
		[InlineData(0)]
		[InlineData(1)]
		[InlineData(2)]
		[InlineData(3)]
		[InlineData(4)]
		[InlineData(5)]
		public void RetroTypesComeBackPixelForPixel(int type)
		{
			using (var t = new Tut())
			{
				// Black and white, in every retro palette, in 2x2 cells of odd count.
				Save(t.PathOf("p.png"), 18, 10, (x, y) => ((x / 2 + y / 2 * 3) % 5 == 0) != ((x + y) % 2 == 0 && x > 9) ? 0xFFFFFFFFu : 0xFF000000u);
				t.Run("tud", "p.png", "/type:" + type);
				t.Run("tud", "/decode:p.tud", "/out:r.png");
				Assert.Equal(Pixels(t.PathOf("p.png")), Pixels(t.PathOf("r.png")));
			}
		}

		[Fact]
		public void TextRoundTripsThroughTudAndPng()
		{
			using (var t = new Tut())
			{
				// /text with no source prints the missing-source message.
				Assert.Contains("変換元ファイルを指定してください。", t.Run("tud", "/text"));
				Save(t.PathOf("p.png"), 7, 5, C2222);
				string text = t.Run("tud", "p.png", "/text").Trim();
				Assert.DoesNotContain("\n", text);
				t.Run("tud", "p.png");
				// Decoding to a .txt output must write exactly the text form printed above.
				t.Run("tud", "/decode:p.tud", "/out:p.txt");
				Assert.Equal(text, File.ReadAllText(t.PathOf("p.txt")));
				t.Run("tud", "/text:" + text, "/out:b.tud");
				// Encoding from the text form must give the same bytes as encoding the picture.
				Assert.Equal(File.ReadAllBytes(t.PathOf("p.tud")), File.ReadAllBytes(t.PathOf("b.tud")));
				t.Run("tud", "/text:" + text, "/decode", "/out:b.png");
				Assert.Equal(Pixels(t.PathOf("p.png")), Pixels(t.PathOf("b.png")));
			}
		}

		[Fact]
		public void MapGivesTheTileOfEachCellOr255()
		{
			using (var t = new Tut())
			{
				uint[] tc = { 0xFF000000, 0xFFFF0000, 0xFF00FF00 };
				// Three 4x4 tiles in a row; tile 2 has a dot of its own.
				Save(t.PathOf("tiles.png"), 12, 4, (x, y) => x / 4 == 2 && x % 4 == 1 && y == 1 ? 0xFFFFFFFF : tc[x / 4]);
				int[] cells = { 2, 0, 1, 9 };
				// Cell c sits at y/4*2+x/4 and uses tiles 2, 0 and 1, then blue, which matches no
				// tile.
				Save(t.PathOf("map.png"), 8, 8, (x, y) => { int c = cells[y / 4 * 2 + x / 4]; return c == 9 ? 0xFF0000FF : c == 2 && x % 4 == 1 && y % 4 == 1 ? 0xFFFFFFFF : tc[c]; });
				t.Run("map", "map.png", "tiles.png", "4", "4", "out.bin");
				// One byte per cell in row order, with 255 where no tile matches.
				Assert.Equal(new byte[] { 2, 0, 1, 255 }, File.ReadAllBytes(t.PathOf("out.bin")));
			}
		}

		[Fact]
		public void CreateBitmapPutsEachRowOfBlocksTwoPixelsBelowTheLast()
		{
			// Four 2x2 blocks of a 4x4 image, each filled with its own number.
			int[] src = new int[16];
			// Entry i is opaque with blue i/4+1, so each run of four entries shares one value.
			for (int i = 0; i < 16; i++) src[i] = unchecked((int)0xFF000000) | (i / 4 + 1);
			// With width 4, pixel (x,y) must equal src[(y/2*2+x/2)*4]. Pixel (3,2) maps to block
			// 3, which is src[12] = 4.
			using (Bitmap b = MELVOTRO.TUD.CreateBitmap(src, 4))
				for (int y = 0; y < 4; y++)
					for (int x = 0; x < 4; x++)
						Assert.Equal(src[(y / 2 * 2 + x / 2) * 4], b.GetPixel(x, y).ToArgb());
		}
	}
}
