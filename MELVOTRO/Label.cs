/*
 * A textured rectangle that shows a text string. WL.getBitmap renders the string at mTexMag times
 * the requested height, and the result is uploaded as a linear-filtered texture. The texture is
 * drawn on one quad whose width is the bitmap width divided back by mTexMag, so the text is
 * sampled down from a larger image. Changing the color re-renders into the existing texture.
 * Changing the text also reallocates the texture to the new bitmap size and resizes the quad.
 */
using System;
using System.Drawing;

namespace MELVOTRO
{
	public class Label : PrimitiveEx
	{
		/// <summary>
		/// This is the oversampling factor for text bitmaps: a height of 20 renders glyphs 60
		/// pixels tall.
		/// </summary>
		public static float mTexMag = 3.0f;

		private Texture mTex;
		private float mHeight = 0.0f;
		private string mStr = null;
		private uint mFC = 0;
		private uint mBC = 0;

		public Label(float x, float y, string s, float width, float height, uint fc, uint bc)
		{
			this.mStr = s;
			this.mHeight = height;
			this.mFC = fc;
			this.mBC = bc;
			Bitmap bm = this.getBitmap();
			this.createBufTCN(true, false, false);
			this.bufferDataRect(1);
			// The quad width scales the natural width by width/height. For example, "AB" at height
			// 20 gives a 60×60 bitmap with natural width 20, and a width of 40 makes the quad 40
			// wide.
			this.setRect(0, x, y, (float)((double)bm.Width / MELVOTRO.Label.mTexMag * width / height), height, 0.0f, 0.0f, 1.0f, 1.0f);
			this.mTex = new Texture(bm);
			// The new Texture is still bound here, so the linear filter applies to it and replaces
			// the nearest filter set by its constructor.
			GL.texParameterFilter(UCL.GL.GL_LINEAR);
			// Primitive.draw binds mTexID, so this links the quad to its texture.
			this.mTexID = this.mTex.mID;
			this.mPX = x;
			this.mPY = y;
			this.mPW = (float)((double)bm.Width / MELVOTRO.Label.mTexMag * width / height);
			this.mPH = height;
		}

		public Label(float x, float y, string s, float height, uint fc, uint bc)
		{
			this.mStr = s;
			this.mHeight = height;
			this.mFC = fc;
			this.mBC = bc;
			Bitmap bm = this.getBitmap();
			this.createBufTCN(true, false, false);
			this.bufferDataRect(1);
			this.setRect(0, x, y, (float)((double)bm.Width / MELVOTRO.Label.mTexMag), height, 0.0f, 0.0f, 1.0f, 1.0f);
			this.mTex = new Texture(bm);
			GL.texParameterFilter(UCL.GL.GL_LINEAR);
			this.mTexID = this.mTex.mID;
			this.mPX = x;
			this.mPY = y;
			this.mPW = (float)((double)bm.Width / MELVOTRO.Label.mTexMag);
			this.mPH = height;
		}

		/// <summary>
		/// The defaults are opaque white text on 0x00000000, which is fully transparent black.
		/// </summary>
		public Label(float x, float y, string s, float height) : this(x, y, s, height, 0xffffffff, 0x00000000)
		{
		}

		public Bitmap getBitmap()
		{
			Color bg = Color.FromArgb((int)this.mBC);
			Color fg = Color.FromArgb((int)this.mFC);
			Bitmap bm = WL.getBitmap(this.mStr, (float)((double)this.mHeight * MELVOTRO.Label.mTexMag), fg, bg);
			GC.KeepAlive(this);
			return bm;
		}

		public void setColor(uint fc, uint bc)
		{
			this.mFC = fc;
			this.mBC = bc;
			// The same string and height give a bitmap of the same size, so it can overwrite the
			// texture at (0, 0) without reallocating.
			using (Bitmap bm = this.getBitmap()) this.mTex.subImage2D(0, 0, bm);
			GC.KeepAlive(this);
		}

		public void setPXY(float px, float py)
		{
			this.setRectPXY(0, px, py);
		}

		public void setText(string s)
		{
			// getBitmap would return null for a null string, so the label is left unchanged.
			if (s == null)
			{
				GC.KeepAlive(this);
				return;
			}
			this.mStr = s;
			Bitmap bm = this.getBitmap();
			this.setRect(0, this.mPX, this.mPY, (float)((double)bm.Width / MELVOTRO.Label.mTexMag), this.mHeight, 0.0f, 0.0f, 1.0f, 1.0f);
			// The text length may have changed, so the storage is reallocated to the new bitmap
			// size before uploading.
			this.mTex.image2D(bm.Width, bm.Height);
			this.mTex.subImage2D(0, 0, bm);
			bm.Dispose();
			GC.KeepAlive(this);
		}
	}
}
