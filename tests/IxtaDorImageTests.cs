using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using IxtaDor;
using Xunit;

namespace Tests
{
	/// <summary>
	/// IxtaDor's image, pixel and file helpers (UT, PF, GU, TUPicture, TURawImage, TUImage, JSImageData16), called in-process.
	/// </summary>
	public class IxtaDorImageTests
	{
		static Bitmap Image(int w, int h, Func<int, int, Color> colour)
		{
			var bm = new Bitmap(w, h);
			for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) bm.SetPixel(x, y, colour(x, y));
			return bm;
		}

		[Fact]
		public void FullIntensityChangedToFiveBitsStaysInsideEachChannel()
		{
			// Each 4-bit channel at full, 0xF, becomes 0x1F. Four 5-bit channels give 0xFFFFF.
			Assert.Equal(0xFFFFFu, UT.ChangeDepthRGBA(0xFFFF, 4, 5));
		}

		[Fact]
		public async Task WriteAsyncWritesTheFileAndLetsItGo()
		{
			// A fresh GUID in the name keeps concurrent test runs from sharing a file.
			string path = Path.Combine(Path.GetTempPath(), "tut-" + Guid.NewGuid().ToString("N"));
			try
			{
				await UT.WriteAsync(path, FileMode.Create, new byte[] { 1, 2, 3 });
				// File.ReadAllBytes shares the file only for reading, so this also fails if the
				// write handle is still open.
				Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));
			}
			finally { File.Delete(path); }
		}

		[Fact]
		public void ToRGBA8888KeepsAllFourChannels()
		{
			// Color.FromArgb with three channels gives alpha 255, which becomes the low byte 0xFF.
			Assert.Equal(new uint[] { 0x123456FF }, PF.ToRGBA8888(Image(1, 1, (x, y) => Color.FromArgb(0x12, 0x34, 0x56))));
		}

		[Fact]
		public void CreateGrayScaleKeepsTheRowsOfAnImageWhoseWidthIsNotAMultipleOfFour()
		{
			// Bitmap rows are padded to four-byte multiples. At width 5 the stride can differ from
			// the row width.
			Bitmap g = PF.CreateGrayScale(Image(5, 3, (x, y) => y == 1 ? Color.White : Color.Black));
			for (int y = 0; y < 3; y++)
				for (int x = 0; x < 5; x++) Assert.Equal(y == 1 ? 255 : 0, g.GetPixel(x, y).R);
		}

		[Fact]
		public void GetRGBA4444OfAnEmptyStringGivesNoPixels()
		{
			Assert.Empty(PF.GetRGBA4444("", PF.GetFont(16), Color.White));
		}

		[Fact]
		public void TheFrameLoopStillRunsAfterTenHoursAtSixtyFramesASecond()
		{
			FieldInfo tc = typeof(PF).GetField("sTC", BindingFlags.NonPublic | BindingFlags.Static);
			FieldInfo count = typeof(PF).GetField("sCount", BindingFlags.NonPublic | BindingFlags.Static);
			int runs = 0;
			using (var c = new System.Windows.Forms.Control())
			{
				PF.Init(c);
				PF.StartLoop(60, () => runs++);
				// Ten hours have gone by and every update but the last has run.
				tc.SetValue(null, Environment.TickCount - 36000000);
				count.SetValue(null, 36000 * 60 - 1);
				// sCount is static, so it is reset even if Paint throws.
				try { PF.Paint(c, null); }
				finally { count.SetValue(null, 0); }
			}
			// At least the pending update must run, but no more than one second's worth.
			Assert.InRange(runs, 1, 60);
		}

		[Fact]
		public void FillRectGivesBackTheUniformColourSetBeforeIt()
		{
			using (var f = new Form())
			{
				GU.Init(f);
				GU.U_ColorABGR(0xFF0000FF);
				GU.FillRect(0, 0, 1, 1, 0xFF00FF00);
				Assert.Equal(new float[] { 1, 0, 0, 1 }, GU.sColor);
			}
		}

		[Fact]
		public void ReplacingAColourInARawImageFromImageDataReachesEveryRow()
		{
			// The image is 2 wide and 3 high, so ri[2, 1] lies in the last row.
			TURawImage ri = TURawImage.CreateFromJSImageDataEx(new JSImageDataEx(2, 3), 32);
			ri.replace(0, 0xFF336699);
			Assert.Equal(0xFF336699u, ri[2, 1]);
		}

		[Fact]
		public void ASemiTransparentPixelBlendsAtSixteenBits()
		{
			var ri = new TURawImage(1, 1, 16);
			ri.setPixel(0, 0, 0xF00F);   // opaque red
			ri.drawPixel(0, 0, 0x80F0);  // green at alpha 8 of 15
			Assert.Equal(0xF087u, ri.getPixel(0, 0));
		}

		[Fact]
		public void DrawAlphaStopsAtTheEndOfAPartialLastRow()
		{
			var ri = new TURawImage(4, 2, 32);
			// Five alpha bytes at width 4 fill one full row and the first pixel of the second. The
			// write must stop there.
			ri.drawAlpha(0, 0, new byte[] { 255, 255, 255, 255, 255 }, 4, 0xFFFFFFFF);
			Assert.Equal(0xFFFFFFFFu, ri.getPixel(0, 1));
			Assert.Equal(0u, ri.getPixel(1, 1));
		}

		[Fact]
		public void ABlankTUImageHoldsEveryPixel()
		{
			TUImage t = TUImage.Create(4, 3, 8, 8);
			t[2, 3] = 0x11223344;
			Assert.Equal(0x11223344u, t[2, 3]);
		}

		[Fact]
		public void ATUImageOfABitmapGivesBackItsColours()
		{
			// Alpha 200 and 201 are partial, so the round trip must keep alpha as well as colour.
			Bitmap bm = Image(2, 1, (x, y) => Color.FromArgb(200 + x, 10, 20, 30));
			Bitmap r = PF.GetBitmap(PF.GetTUImage(bm));
			Assert.Equal(bm.GetPixel(1, 0), r.GetPixel(1, 0));
		}

		[Fact]
		public void ImageData16FromAnArrayOfPixelsHasTheFullHeight()
		{
			// Twelve pixels at width 3 give a height of 4.
			Assert.Equal(4, new JSImageData16(new Uint16Array(12), 3).height);
		}
	}
}
