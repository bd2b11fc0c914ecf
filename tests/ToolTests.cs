/*
 * Runs the tut tool's subcommands as a user would, inside the directory a Tut gives. Each test
 * writes input files through PathOf, calls Run and checks the files or printed text that come
 * back. Save and Pixels turn a colour function into a bitmap and a bitmap back into row-major ARGB
 * ints, so picture tests compare whole images. SplitLine is called directly. The tum output is
 * loaded back with Model.CreateFromBin while the current directory points at the test directory.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Xunit;

namespace Tests
{
	/// <summary>
	/// tut b2t, t2b, b64, index, mtp, tup and tum, run as a user runs them.
	/// </summary>
	public class ToolTests
	{
		[Fact]
		public void B2tThenT2bGivesBackTheSameBytes()
		{
			using (var t = new Tut())
			{
				byte[] data = new byte[40];
				// Each byte is i*7+3, cast down to a byte, so it wraps. i=0 gives 0x03 and i=1
				// gives 0x0a, which matches the expected lower-case prefix. i=37 gives 262, stored
				// as 6.
				for (int i = 0; i < data.Length; i++) data[i] = (byte)(i * 7 + 3);
				File.WriteAllBytes(t.PathOf("in.dat"), data);
				string text = t.Run("b2t", "in.dat");
				Assert.StartsWith("0x03,0x0a,", text);
				// Trim drops the final line end, so the split counts only lines that hold data.
				// The 40 bytes must come out as exactly three lines.
				Assert.Equal(3, text.Trim().Split('\n').Length);
				File.WriteAllText(t.PathOf("in.txt"), text);
				t.Run("t2b", "in.txt", "out.dat");
				Assert.Equal(data, File.ReadAllBytes(t.PathOf("out.dat")));
			}
		}

		[Fact]
		public void T2bReadsBinaryAndDecimalAndNamesTheOutputAfterTheInput()
		{
			using (var t = new Tut())
			{
				// With no arguments t2b prints usage text instead of converting.
				Assert.Contains("tut t2b", t.Run("t2b"));
				// One input mixes binary, decimal after a space and upper-case hex, and ends with
				// a comma. 0b101 is 5 and 0x1F is 31, giving 5, 200, 31.
				File.WriteAllText(t.PathOf("d.txt"), "0b101, 200,0x1F,");
				File.WriteAllText(t.PathOf("D1"), "7");
				// When no output name is given, it comes from the input. d.txt must give d.bin,
				// and the extension-less upper-case D1 must give D1.BIN.
				t.Run("t2b", "d.txt");
				t.Run("t2b", "D1");
				Assert.Equal(new byte[] { 5, 200, 31 }, File.ReadAllBytes(t.PathOf("d.bin")));
				Assert.True(File.Exists(t.PathOf("D1.BIN")));
			}
		}

		[Fact]
		public void B64PrintsBase64()
		{
			using (var t = new Tut())
			{
				File.WriteAllBytes(t.PathOf("a"), Encoding.ASCII.GetBytes("hello"));
				// "hello" in Base64 is aGVsbG8=. Trim removes the printed line end.
				Assert.Equal("aGVsbG8=", t.Run("b64", "a").Trim());
			}
		}

		[Fact]
		public void IndexKeepsLineEndsAndReadsLines()
		{
			using (var t = new Tut())
			{
				// Running index alone prints its usage, which names the read form.
				Assert.Contains("tut index read", t.Run("index"));
				// CR LF, CR alone and LF, and a last line with no line end.
				File.WriteAllText(t.PathOf("f.txt"), "ab\r\ncd\rxy\nlast");
				t.Run("index", "create", "f.txt");
				// The index holds one little-endian 32-bit offset per line, each just past that
				// line's end. "ab\r\n" ends at 4, "cd\r" at 7 and "xy\n" at 10. The unterminated
				// "last" ends at 14, the file length.
				Assert.Equal(new byte[] { 4, 0, 0, 0, 7, 0, 0, 0, 10, 0, 0, 0, 14, 0, 0, 0 }, File.ReadAllBytes(t.PathOf("f.bin")));
				// Lines count from 0, and read prints the line with "\n" whatever its own ending
				// was.
				Assert.Equal("cd\n", t.Run("index", "read", "f.txt", "1"));
				Assert.Equal("last\n", t.Run("index", "read", "f.txt", "3"));
				// Four lines means index 4 is out of range and prints the range message instead of
				// text.
				Assert.Equal("行番号が範囲外です。\n", t.Run("index", "read", "f.txt", "4"));
				// append adds a fifth line, which becomes readable as 4.
				t.Run("index", "append", "f.txt", "more");
				Assert.Equal("more\n", t.Run("index", "read", "f.txt", "4"));
				t.Run("index", "write", "f.txt", "CD", "1");
				Assert.Equal("CD\n", t.Run("index", "read", "f.txt", "1"));
			}
		}

		[Fact]
		public void SplitLineLeavesTheLineEndsOut()
		{
			byte[] data = Encoding.ASCII.GetBytes("ab\r\ncd\rxy\n\nlast\n");
			// The empty line between "xy\n" and "last" and the final "\n" produce no entries, so
			// four strings come back.
			Assert.Equal(new[] { "ab", "cd", "xy", "last" }, IxtaDor.UT.SplitLine(data).ConvertAll(b => Encoding.ASCII.GetString(b)).ToArray());
		}

		/// <summary>
		/// new Bitmap(w, h) is 32-bit ARGB, so alpha values returned by f survive into the saved
		/// file.
		/// </summary>
		static void Save(string path, int w, int h, Func<int, int, Color> f)
		{
			using (var b = new Bitmap(w, h))
			{
				for (int y = 0; y < h; y++)
					for (int x = 0; x < w; x++)
						b.SetPixel(x, y, f(x, y));
				b.Save(path);
			}
		}

		static int[] Pixels(string path)
		{
			using (var b = new Bitmap(path))
			{
				int[] ret = new int[b.Width * b.Height];
				// Entry i is pixel (i % Width, i / Width). At width 4, i=5 is (1,1).
				for (int i = 0; i < ret.Length; i++) ret[i] = b.GetPixel(i % b.Width, i / b.Width).ToArgb();
				return ret;
			}
		}

		[Fact]
		public void MtpMakesTheGivenColourTransparent()
		{
			using (var t = new Tut())
			{
				// The left two columns are red and the right two blue. /src:FFFF0000 is red's ARGB
				// value.
				Save(t.PathOf("p.png"), 4, 2, (x, y) => x < 2 ? Color.Red : Color.Blue);
				t.Run("mtp", "p.png", "q.png", "/src:FFFF0000");
				int[] q = Pixels(t.PathOf("q.png"));
				// q[0] is the top-left red pixel, and its alpha byte must now be 0.
				Assert.Equal(0, q[0] >> 24);
				// q[3] is the top-right pixel, which must keep its blue unchanged.
				Assert.Equal(Color.Blue.ToArgb(), q[3]);
			}
		}

		// 12-bit colours (RGB444) with full alpha fit the default format.
		static Color C444(int v) => Color.FromArgb(255, (v >> 8 & 15) * 17, (v >> 4 & 15) * 17, (v & 15) * 17);

		[Theory]
		[InlineData(10, 6, 3, "65535")]     // a few colours, index table used
		[InlineData(10, 6, 3, "0")]         // "no index colours"
		[InlineData(40, 20, 300, "65535")]  // more than 256 index colours
		public void TupDecodesBackToTheSamePixels(int w, int h, int colours, string index)
		{
			using (var t = new Tut())
			{
				// Pixel k gets C444((k % colours) * 13). With 3 colours, k=4 gives 13 = 0x00D, so
				// blue is 13*17 = 221. Up to 299*13 = 3887 every value stays within 12 bits and
				// stays distinct. Both image sizes hold at least as many pixels as colours.
				Save(t.PathOf("p.png"), w, h, (x, y) => C444((y * w + x) % colours * 13));
				string o = t.Run("tup", "p.png", "/bpp:4", "/block:0", "/index:" + index);
				Assert.Contains("p.tup", o);
				// The printed index count must equal the colour count, or 0 when /index:0 turns
				// the table off.
				Assert.Contains("インデックス: " + (index == "0" ? 0 : colours), o);
				t.Run("tup", "p.tup", "/decode", "/out:r.png");
				Assert.Equal(Pixels(t.PathOf("p.png")), Pixels(t.PathOf("r.png")));
			}
		}

		[Fact]
		public void TupKeepsToTheIndexLimit()
		{
			using (var t = new Tut())
			{
				Assert.Contains("tut tup", t.Run("tup"));
				// Values (y*8+x)*5 run 0 to 315, giving 64 distinct colours against a limit of 16.
				Save(t.PathOf("p.png"), 8, 8, (x, y) => C444((y * 8 + x) * 5));
				Assert.Contains("インデックス: 16", t.Run("tup", "p.png", "/index:16"));
				Assert.True(File.Exists(t.PathOf("p.tup")));
			}
		}

		[Fact]
		public void TupKeepsTransparencyInSingleColourBlocks()
		{
			using (var t = new Tut())
			{
				// d is four times the squared distance from the centre (7.5, 7.5). Centre pixel
				// (7,7) gives 2, which is red. Corner (0,0) gives 450, which is fully transparent.
				Save(t.PathOf("s.png"), 16, 16, (x, y) => { int d = (2 * x - 15) * (2 * x - 15) + (2 * y - 15) * (2 * y - 15);
					return d < 40 ? Color.Red : d < 200 ? Color.Yellow : Color.FromArgb(0, 0, 0, 0); });
				t.Run("tup", "s.png");
				t.Run("tup", "s.tup", "/decode", "/out:r.png");
				Assert.Equal(Pixels(t.PathOf("s.png")), Pixels(t.PathOf("r.png")));
			}
		}

		[Fact]
		public void TupMapsColoursLeftOutOfTheIndexToTheNearestKept()
		{
			using (var t = new Tut())
			{
				// Three 4-pixel-wide bands use red 17, 238 and 255. With two index colours, 17 and
				// 238 are kept. 255 is 17 from 238, so it must decode as 238.
				int[] r = { 17, 238, 255 };
				Save(t.PathOf("p.png"), 12, 4, (x, y) => Color.FromArgb(r[x / 4], 0, 0));
				Assert.Contains("インデックス: 2", t.Run("tup", "p.png", "/index:2"));
				t.Run("tup", "p.tup", "/decode", "/out:r.png");
				int[] q = Pixels(t.PathOf("r.png")), n = { 17, 238, 238 };
				// i % 12 / 4 picks the band; i=10 falls in band 2, which is expected as 238.
				for (int i = 0; i < q.Length; i++) Assert.Equal(Color.FromArgb(n[i % 12 / 4], 0, 0).ToArgb(), q[i]);
			}
		}

		[Fact]
		public void TupDecodesAPictureOfAnotherFormatWithAnIndex()
		{
			using (var t = new Tut())
			{
				// Each step in x adds 2 to the red nibble and 1 to green. x=1, y=2 gives 0x21A,
				// which is (34, 17, 170).
				Save(t.PathOf("p.png"), 8, 4, (x, y) => C444(x * 0x210 + y * 5));
				Assert.Contains("RGB222(+A1)", t.Run("tup", "p.png", "/format:1"));
				t.Run("tup", "p.tup", "/decode", "/out:r.png");
				Assert.Equal(0, t.ExitCode);
				// Format 1 is narrower than these colours, so only a clean exit and an 8x4 = 32
				// pixel result are checked.
				Assert.Equal(32, Pixels(t.PathOf("r.png")).Length);
			}
		}

		[Fact]
		public void TumConvertsAnIniModelThatModelReadsBack()
		{
			using (var t = new Tut())
			{
				Assert.Contains("tut tum", t.Run("tum"));
				// The model files come from data/model beside the test binaries.
				string src = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "model");
				foreach (string f in Directory.GetFiles(src)) File.Copy(f, t.PathOf(Path.GetFileName(f)));
				// A texture name that is not ASCII.
				File.WriteAllText(t.PathOf("m.ini"), File.ReadAllText(t.PathOf("m.ini")).Replace("tex.png", "テクスチャ.png"));
				// The texture is written under its new name so the converted model can find it.
				Save(t.PathOf("テクスチャ.png"), 2, 2, (x, y) => Color.White);
				t.Run("tum", "m.ini", "/out:m.tum");
				string cwd = Environment.CurrentDirectory;
				try
				{
					// The current directory is process-wide, so finally puts it back for the tests
					// that follow.
					Environment.CurrentDirectory = t.Dir;
					ObdaTor.Model m = ObdaTor.Model.CreateFromBin(File.ReadAllBytes(t.PathOf("m.tum")), null);
					Assert.Equal(3, m.mPrim.mCInd);
				}
				finally { Environment.CurrentDirectory = cwd; }
			}
		}
	}
}
