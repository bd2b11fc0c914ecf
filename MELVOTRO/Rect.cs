/*
 * A single textured quad whose screen rectangle (mPX, mPY, mPW, mPH) and texture sub-rectangle
 * (mTX, mTY, mTW, mTH) can be changed separately. It can be built on a given texture, on a new
 * empty texture, or on a 1×1 texture holding one ARGB color, which nearest filtering stretches
 * into a solid fill.
 */
using System;

namespace MELVOTRO
{
	public class Rect : PrimitiveEx
	{
		public Texture mTex;
		public float mTX = 0.0f;
		public float mTY = 0.0f;
		/// <summary>
		/// Texture coordinates default to the whole texture, 0..1 in both directions.
		/// </summary>
		public float mTW = 1.0f;
		public float mTH = 1.0f;

		public Rect(float x, float y, float width, float height, int tw, int th) : this(x, y, width, height, new Texture(tw, th))
		{
		}

		public Rect(float x, float y, float width, float height, Texture tex)
		{
			this.createBufTCN(true, false, false);
			this.bufferDataRect(1);
			this.mPX = x;
			this.mPY = y;
			this.mPW = width;
			this.mPH = height;
			this.setRect(0, x, y, width, height, 0.0f, 0.0f, 1.0f, 1.0f);
			this.mTex = tex;
			this.mTex.bind();
			GL.texParameterFilter(UCL.GL.GL_NEAREST);
			this.mTexID = this.mTex.mID;
		}

		public Rect(float x, float y, float width, float height, uint argb)
		{
			this.createBufTCN(true, false, false);
			this.bufferDataRect(1);
			this.mPX = x;
			this.mPY = y;
			this.mPW = width;
			this.mPH = height;
			this.setRect(0, x, y, width, height, 0.0f, 0.0f, 1.0f, 1.0f);
			// A one-pixel texture set to argb makes the quad a solid color; setColor later
			// rewrites this pixel.
			this.mTex = new Texture(1, 1);
			this.mTex.bind();
			this.mTex.setPixel(0, 0, argb);
			GL.texParameterFilter(UCL.GL.GL_NEAREST);
			this.mTexID = this.mTex.mID;
		}

		public void setColor(uint argb)
		{
			// Binding first makes the pixel write go to this texture.
			this.mTex.bind();
			this.mTex.setPixel(0, 0, argb);
			GC.KeepAlive(this);
		}

		public void setPXY(float px, float py)
		{
			this.setRectPXY(0, px, py);
		}

		public void setPWH(float pw, float ph)
		{
			this.mPW = pw;
			this.mPH = ph;
			// The current position is kept; only the size changes.
			this.setRectPXYWH(0, this.mPX, this.mPY, pw, ph);
		}

		public void setPXYWH(float px, float py, float pw, float ph)
		{
			this.mPX = px;
			this.mPY = py;
			this.mPW = pw;
			this.mPH = ph;
			this.setRectPXYWH(0, px, py, pw, ph);
		}

		public void setTXY(float tx, float ty)
		{
			this.mTX = tx;
			this.mTY = ty;
			// The current texture width and height are kept; only the sampled origin shifts.
			this.setRectTXYWH(0, tx, ty, this.mTW, this.mTH);
		}

		public void setTXYWH(float tx, float ty, float tw, float th)
		{
			this.mTX = tx;
			this.mTY = ty;
			this.mTW = tw;
			this.mTH = th;
			this.setRectTXYWH(0, tx, ty, tw, th);
		}
	}
}
