using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using IxtaDor;
using Xunit;

namespace Tests
{
	/// <summary>IxtaDor drawing, controls, fonts and matrices, called in-process.</summary>
	public class IxtaDorDrawTests
	{
		/// <summary>
		/// These subclasses only expose the protected primitive so its buffers can be checked.
		/// </summary>
		class Box : IxtaDor.TextBox { public Primitive Pri => mPri; }
		class Ctl : IxtaDor.Control { public Ctl(float x, float y, float w, float h) : base(x, y, w, h) { } public Primitive Pri => mPri; }

		static TexFont Font()
		{
			var tf = new TexFont(new TexTile(Texture.Create(256), 16));
			tf.initHCode();
			// A magnification of 1 keeps the sizes that create produces equal to the ones asked
			// for.
			tf.mMagW = tf.mMagH = 1;
			return tf;
		}

		static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

		/// <summary>Draws s with a FontASCII on a GL window (the shader programs need one).</summary>
		static FontASCII DrawAscii(FontASCII f, string s, float aw)
		{
			// The shader programs need the 160x120 GL window, so it must exist while draw runs.
			using (new CZ(CZ.GX_Init_b(160, 120, 4, 0), 0x100))
				f.draw(s, 0, 0, 0, 0xFFFFFFFF, aw, 1, 0);
			return f;
		}

		/// <summary>
		/// Widths are indexed from the space character, so 'm' is entry 109 - 32 = 77.
		/// </summary>
		static int WidthOfM(FontASCII f) => ((int[])Field(f, "mCharWidth"))['m' - ' '];

		[Fact]
		public void ControlWithoutASizeTakesABackColor()
		{
			new Ctl(5, 5, 0, 0).BackColor = 0xFF0000FF;
		}

		[Fact]
		public void ControlMovedByLocationMovesItsRect()
		{
			var c = new Ctl(0, 0, 10, 10);
			c.Location = new Point(20, 30);
			Assert.True(c.Pri.contains(25, 35));
		}

		[Fact]
		public void TextBoxRectHasTheDefaultSize()
		{
			var pos = (float[])new Box().Pri.mBufData[3].Data;
			// Width and height come from differences between corner coordinates in the position
			// buffer (slot 3).
			Assert.Equal(new float[] { IxtaDor.TextBox.WIDTH, IxtaDor.TextBox.HEIGHT }, new[] { pos[6] - pos[0], pos[1] - pos[4] });
		}

		[Fact]
		public void PaletteOfAnImageWithPartialBlocksStaysInsideTheImage()
		{
			var d = new Data2(6, 5, 8);
			// Columns 4 and 5 of every row get colour 1. Nothing outside the 6x5 image may add a
			// colour to the palette.
			for (int y = 0; y < 5; y++) { d[y, 4] = 1; d[y, 5] = 1; }
			Assert.Equal(new[] { "0", "1" }, d.getPalette().Select(p => string.Join(",", Enumerable.Range(0, p.Count).Select(i => p[i]))).ToArray());
		}

		[Fact]
		public void FontAsciiRebuildsItsGlyphsAfterAFontChange()
		{
			var f = DrawAscii(new FontASCII(new Font(FontFamily.GenericMonospace, 10, GraphicsUnit.Pixel)), "m", 1);
			int w10 = WidthOfM(f);
			f.FontSize = 40;
			// Going from size 10 to 40 should roughly quadruple the width. Asking only for more
			// than double leaves room for rounding.
			Assert.True(WidthOfM(DrawAscii(f, "m", 1)) > w10 * 2);
		}

		[Fact]
		public void FontAsciiSamplesWholeGlyphsAtAWidthScale()
		{
			var f = DrawAscii(new FontASCII(new Font(FontFamily.GenericMonospace, 20, GraphicsUnit.Pixel)), "m", 2);
			var tex = (float[])((BufData)Field(f, "mTexCoord")).Data;
			// One glyph spans its pixel width over the texture width in texture coordinates,
			// whatever width scale was given to draw.
			Assert.Equal(WidthOfM(f) / (float)(int)Field(f, "mWidth"), tex[2] - tex[0], 5);
		}

		[Fact]
		public void DrawingTextGivesBackTheUniformColourSetBeforeIt()
		{
			using (new CZ(CZ.GX_Init_b(160, 120, 4, 0), 0x100))
			{
				GU.U_ColorABGR(0xFF0000FF);
				GX.DrawASCII("A", 0, 0, 0, 0xFF00FF00);
				// Read as ABGR, 0xFF0000FF has red and alpha at full and blue and green at zero,
				// giving {1, 0, 0, 1}.
				Assert.Equal(new float[] { 1, 0, 0, 1 }, GU.sColor);
			}
		}

		[Fact]
		public void MeasureWidthIsInLogicalUnitsAtAnyMag()
		{
			GX.FontSize = 16;
			GX.Mag = 1;
			int w1 = GX.MeasureWidth("HELLO WORLD");
			GX.Mag = 2;
			// Two units either way allow for rounding at the larger magnification.
			try { Assert.InRange(GX.MeasureWidth("HELLO WORLD"), w1 - 2, w1 + 2); }
			finally { GX.Mag = 1; }
		}

		[Fact]
		public void MulIsTheFourByFourProduct()
		{
			float[] m = M4.Scale(2, 3, 4, M4.CreateIdentity());
			// Translating a copy of m must match T x m, so Mul takes its operands in the order
			// Translate uses.
			float[] expected = M4.Translate(1, 2, 3, M4.Clone(m));
			Assert.Equal(expected, M4.Mul(M4.Translate(1, 2, 3, M4.CreateIdentity()), m));
		}

		[Fact]
		public void TexFontCreateUsesTheColoursAndTheGlyphSize()
		{
			var pri = Font().create("A", 0, 0, 16, 24, 0xFF0000FF, 0);
			var pos = (float[])pri.mBufData[3].Data;
			Assert.Equal(0xFF0000FFu, ((uint[])pri.mBufData[1].Data)[0]);
			Assert.Equal(new float[] { 16, 24 }, new[] { pos[6] - pos[0], pos[1] - pos[4] });
		}

		[Fact]
		public void PriCharsMovesAfterALongerStringFollowsItsBackColours()
		{
			var pc = new PriChars(Font());
			pc.setString("AB");
			pc.clearBackColor(0xFF0000FF);
			pc.setString("ABCD");
			pc.X = 5;
			Assert.Equal(5, pc.X);
		}

		[Fact]
		public void ScalingUploadedDataMarksItForUploadAgain()
		{
			var bd = new BufData(GL.ARRAY_BUFFER, GL.STATIC_DRAW, GL.FLOAT, 3, 0);
			bd.setData(new float[] { 1, 2, 3 });
			bd.bufferSubData();
			// Scaling data already sent with bufferSubData must clear IsSubData so the data is
			// sent again.
			bd.mul(2);
			Assert.False(bd.IsSubData);
		}
	}
}
