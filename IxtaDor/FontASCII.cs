/*
 * Draws strings of printable ASCII (space through '~', 95 characters) from a texture atlas that
 * holds one rendered glyph per character. The atlas and three GPU buffers are built on the first
 * draw and rebuilt on the next draw after any font property changes. That rebuild is triggered by
 * setting mPosition to null. Each draw writes one textured quad per character into the cached
 * arrays, uploads them, and draws the quads as two triangles each in the given ABGR color. The
 * previous color is restored afterwards.
 */
using System;
using System.Drawing;

namespace IxtaDor
{
	public class FontASCII
	{
		private Font mFont;

		public string FontName
		{
		    get
		    {
		        return mFont.Name;
		    }
		    set
		    {
		        mFont = new Font(value, mFont.Size, mFont.Style, mFont.Unit);
		        mPosition = null;
		    }
		}

		public float FontSize
		{
		    get
		    {
		        return mFont.Size;
		    }
		    set
		    {
				// A size of zero is ignored, so the current font and cached atlas stay as they
				// are.
				if (value == 0f)
				{
					return;
				}

		        mFont = new Font(mFont.FontFamily, value, mFont.Style, mFont.Unit);
		        mPosition = null;
		    }
		}

		public FontStyle FontStyle
		{
		    get
		    {
		        return mFont.Style;
		    }
		    set
		    {
		        mFont = new Font(mFont.FontFamily, mFont.Size, value, mFont.Unit);
		        mPosition = null;
		    }
		}

		/// <summary>
		/// Holds the pixel width of each rendered glyph, indexed by character code minus ' ', so
		/// 'A' (65) is entry 33.
		/// </summary>
		private int[] mCharWidth = new int[(int)'~' - ' ' + 1];

		private BufData mPosition;
		private BufData mTexCoord;
		private BufData mIndices;
		private uint mTexture;
		private int mWidth;
		private int mHeight;

        /// <summary>
        /// The font is stored as given. Nothing is built until the first draw.
        /// </summary>
        public FontASCII(Font font)
        {
            this.mFont = font;
        }

		/// <summary>
		/// aw and ah scale glyph width and cell height into drawing units. Characters outside '
		/// '..'~' are skipped without advancing, and at most sMaxLength characters are drawn.
		/// </summary>
		public void draw(string s, float x, float y, float z,
            uint abgr, float aw, float ah, int rev)
		{
			// Every atlas cell and every quad uses this rounded-up height of "m" as its size.
			Size fSize = PF.Measure("m", mFont);
			int fontHeight = 
				(int)System.Math.Ceiling((double)fSize.Height);

			// Buffers and the glyph atlas are built on the first draw, and again after a font
			// change.
			if (mPosition == null)
			{
				mPosition = new BufData(GL.ARRAY_BUFFER,
					GL.STATIC_DRAW, GL.FLOAT, 3, 0);
				mPosition.setData(new float[sMaxLength * 4 * 3]);
				mTexCoord = new BufData(GL.ARRAY_BUFFER,
					GL.STATIC_DRAW, GL.FLOAT, 2, 1);
				mTexCoord.setData(new float[sMaxLength * 4 * 2]);
				mIndices = new BufData(GL.ELEMENT_ARRAY_BUFFER,
					GL.STATIC_DRAW, GL.UNSIGNED_SHORT);
				// Each character's quad uses vertices 4i..4i+3 and the triangles (0,1,2) and
				// (2,1,3). sMaxLength * 4 must therefore stay within the ushort range.
				ushort[] indices = new ushort[sMaxLength * 6];
				for (int i = 0; i < sMaxLength; ++i)
				{
					indices[i * 6] = (ushort)(i * 4);
					indices[i * 6 + 1] = (ushort)(i * 4 + 1);
					indices[i * 6 + 2] = (ushort)(i * 4 + 2);
					indices[i * 6 + 3] = (ushort)(i * 4 + 2);
					indices[i * 6 + 4] = (ushort)(i * 4 + 1);
					indices[i * 6 + 5] = (ushort)(i * 4 + 3);
				}
				mIndices.setData(indices);

				// An 8-column by 12-row grid gives 96 cells, enough for the 95 glyphs.
				int bmWidth  = fontHeight * 8;
				int bmHeight = fontHeight * 12;

				// The texture is allocated at power-of-two sizes from UT.Digit2. The atlas only
				// fills its top-left bmWidth by bmHeight area, so texture coordinates divide by
				// mWidth and mHeight rather than by the atlas size.
				mWidth  = 1 << UT.Digit2(bmWidth);
				mHeight = 1 << UT.Digit2(bmHeight);

				mTexture = GU.CreateTexture();
                GL.BindTexture(mTexture);
				GU.TexParameterFilter(GL.NEAREST);
				GL.TexImage2D(GL.ALPHA,
					mWidth, mHeight, GL.ALPHA,
					GL.UNSIGNED_BYTE);

				Data2 bm = new Data2(bmWidth, bmHeight, 8);
				for (int i = 0; i < (int)'~' - ' ' + 1; ++i)
				{
					Color color = Color.White;
					Data2 d = Data2.CreateGrayScale(
						PF.GetBitmap(""+(char)(' '+i), mFont, color));
					// Glyph i goes to column i & 7 and row i >> 3. For example, 'A' (33) lands in
					// column 1, row 4.
					bm.set(fontHeight * (i & 7), fontHeight * (i >> 3), d);
					mCharWidth[i] = d.Width;
				}
				GL.TexSubImage2D<byte>(
					0, 0, bmWidth, bmHeight,
					GL.ALPHA,
					GL.UNSIGNED_BYTE, bm.Buf);
			    GU.CheckGLError();
			}

			float[] posf = (float[])mPosition.Data;
			float[] texf = (float[])mTexCoord.Data;

			int len = 0;
			float fx = x;
			for (int i = 0; i < s.Length; ++i)
			{
				char ch = s[i];
				if (ch < ' ' || '~' < ch)
				{
					continue;
				}
				else
				{
					ch -= ' ';
				}

				// Each quad takes 12 position floats and 8 texture floats. The loop stops once the
				// arrays sized for sMaxLength characters are full.
				if ((len + 1) * 12 > posf.Length || (len + 1) * 8 > texf.Length)
				{
					break;
				}

				float charWidth = (float)mCharWidth[ch] * aw;
				float height = (float)fontHeight * ah;

				// Vertices are written in the order bottom-left, bottom-right, top-left,
				// top-right, which matches the index pattern built above.
				posf[len * 12 + 0] = fx;
				posf[len * 12 + 1] = y;
				posf[len * 12 + 2] = z;
				posf[len * 12 + 3] = fx + charWidth;
				posf[len * 12 + 4] = y;
				posf[len * 12 + 5] = z;
				posf[len * 12 + 6] = fx;
				posf[len * 12 + 7] = y + height;
				posf[len * 12 + 8] = z;
				posf[len * 12 + 9] = fx + charWidth;
				posf[len * 12 + 10] = y + height;
				posf[len * 12 + 11] = z;

				float u1 = (float)((int)ch & 7) * fontHeight / mWidth;
				float v1 = (float)((int)ch >> 3) * fontHeight / mHeight;
				float uw = (float)mCharWidth[ch] / mWidth;
				float vh = (float)fontHeight / mHeight;

				texf[len * 8 + 0] = u1;
				texf[len * 8 + 1] = v1;
				texf[len * 8 + 2] = u1 + uw;
				texf[len * 8 + 3] = v1;
				texf[len * 8 + 4] = u1;
				texf[len * 8 + 5] = v1 + vh;
				texf[len * 8 + 6] = u1 + uw;
				texf[len * 8 + 7] = v1 + vh;

				++len;

				fx += charWidth;
			}

			// The color is saved here because U_ColorABGR replaces it, and GU.sColor is restored
			// after drawing.
			float[] curColor = GU.GetCurrentColor();
			GU.U_ColorABGR(abgr);

            GU.Program prog = GU.EnableProg(GU.Format.T2FA_V3F);
            GL.BindTexture(mTexture);
			mTexCoord.bindBuffer();
            mTexCoord.vertexAttribPointer(prog.Index[0]);
            mTexCoord.bufferData();
			mPosition.bindBuffer();
  			mPosition.vertexAttribPointer(prog.Index[3]);
			mPosition.bufferData();
			mIndices.bindBuffer();
			mIndices.bufferData();
			mIndices.drawElements(GL.TRIANGLES, len * 6);

			GU.sColor = curColor;
		}


		public static int sMaxLength = 256;
	}
}
