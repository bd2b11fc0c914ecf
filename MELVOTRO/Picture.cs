/*
 * A rectangle on screen backed by a nearest-filtered texture. The texture is either built from a
 * Bitmap or created empty at a given pixel size. Pixel edits go to that texture, while setPXY
 * moves the quad.
 */
using System;
using System.Drawing;

namespace MELVOTRO
{
	public class Picture : PrimitiveEx
	{
		private Texture mTex;

		public Picture(float x, float y, float rwidth, float rheight, Bitmap bmp)
		{
			this.createBufTCN(true, false, false);
			this.bufferDataRect(1);
			this.setRect(0, x, y, rwidth, rheight, 0.0f, 0.0f, 1.0f, 1.0f);
			this.setTexture(new Texture(bmp));
		}

		public Picture(float x, float y, float rwidth, float rheight, int twidth, int theight)
		{
			this.createBufTCN(true, false, false);
			this.bufferDataRect(1);
			this.setRect(0, x, y, rwidth, rheight, 0.0f, 0.0f, 1.0f, 1.0f);
			this.setTexture(new Texture(twidth, theight));
		}

		public void clearPixel(uint pixel)
		{
			this.mTex.clearPixel(pixel);
			GC.KeepAlive(this);
		}

		public void setPXY(float px, float py)
		{
			this.setRectPXY(0, px, py);
		}

		public void setPixel(int x, int y, uint pixel)
		{
			this.mTex.setPixel(x, y, pixel);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// This edits pixels of the texture. It differs from the inherited setRect(index, ...)
		/// overload, which places a quad.
		/// </summary>
		public void setRect(int x, int y, int width, int height, uint clr)
		{
			this.mTex.setRect(x, y, width, height, clr);
			GC.KeepAlive(this);
		}

		public void setTexture(Texture tex)
		{
			this.mTex = tex;
			// Binding first makes the filter call apply to this texture.
			this.mTex.bind();
			GL.texParameterFilter(UCL.GL.GL_NEAREST);
			this.mTexID = this.mTex.mID;
		}
	}
}
