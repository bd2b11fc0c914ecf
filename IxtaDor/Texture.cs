/*
 * Wraps one GL texture ID together with its size, internal format, pixel format and type. The
 * constructor creates the ID and applies the shared default filter. The Create factories allocate
 * storage through renew, and the texSubImage2D overloads upload pixels into regions using the
 * stored format and type. Only renew and renewTexture bind the texture, so the other uploads go to
 * whichever texture is currently bound. dispose deletes the ID once and zeroes it, and Dispose
 * delegates to it.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace IxtaDor
{

	public class Texture : System.IDisposable
	{
		protected uint mID;
		protected int mWidth;
		protected int mHeight;

		protected int mInternalformat = GL.RGBA;
		protected uint mFormat = GL.RGBA;
		protected uint mType = GL.UNSIGNED_BYTE;

		public Texture(int internalformat, uint format, uint type)
			: this()
		{
			this.mInternalformat = internalformat;
			this.mFormat = format;
			this.mType = type;
		}
		public Texture()
		{
			mID = GU.CreateTexture();
			GU.TexParameterFilter(sTexParameterFilter);
		}

		public uint ID
		{
			get
			{
				return mID;
			}
		}

		public int Width
		{
			get
			{
				return mWidth;
			}
		}
		public int Height
		{
			get
			{
				return mHeight;
			}
		}

		public static Texture Create(int internalformat, 
			int width, int height, uint format,
			uint type, int param)
		{
			Texture obj = null;

			obj = new Texture(internalformat, format, type);

			obj.renew(width, height);
			// The filter is set after renew, which has bound this texture whenever the size
			// changed from 0 by 0.
			GU.TexParameterFilter(param);
			return obj;
		}
		public static Texture Create(int internalformat, 
			int width, int height, uint format,
			uint type)
		{
			return Create(internalformat, width, height, format, type,
					sTexParameterFilter);
		}
		public static Texture Create(int width, int height)
		{
			Texture obj = null;
			obj = new Texture();
			obj.renew(width, height);
			GU.TexParameterFilter(sTexParameterFilter);
			return obj;
		}
		public static Texture Create(int size)
		{
			return Create(size, size);
		}

		/// <summary>
		/// The bitmap is flipped vertically in place, so the caller's bitmap is changed. Its size
		/// is rounded to powers of two by UT.Digit2, and the bitmap is uploaded at the origin of
		/// that larger texture.
		/// </summary>
		public static Texture Create2p(Bitmap bm)
		{
			Texture texture = null;
			texture = Create(GL.RGBA,
					1 << UT.Digit2(bm.Width),
					1 << UT.Digit2(bm.Height),
					GL.BGRA_EXT,
					GL.UNSIGNED_BYTE);
			bm.RotateFlip(RotateFlipType.RotateNoneFlipY);
			texture.texSubImage2D(bm);
			return texture;
		}

		public void bind()
		{
			GL.BindTexture(mID);
		}

		public void dispose()
		{
			if (mID != 0)
			{
				GU.DelTexID(mID);
				mID = 0;
			}
		}

		/// <summary>
		/// Storage is reallocated only when the size changes, and a call with the same size does
		/// nothing.
		/// </summary>
		public void renew(int width, int height)
		{
			if (mWidth == width && mHeight == height)
			{
				return;
			}
			mWidth = width;
			mHeight = height;
			bind();
			GL.TexImage2D(mInternalformat,
				width, height, mFormat, mType);
		}

		/// <summary>
		/// This only grows the texture, one dimension at a time. For example, a 256x128 texture
		/// asked for 128x512 becomes 256x512.
		/// </summary>
		public void renewMax(int width, int height)
		{
			if (mWidth < width || mHeight < height)
			{
				int maxWidth = System.Math.Max(mWidth, width);
				int maxHeight = System.Math.Max(mHeight, height);
				renew(maxWidth, maxHeight);
			}
		}

		public void renewTexture(int width, int height)
		{
			// Binding first makes sure the texture is bound even when renewMax leaves the size
			// unchanged.
			bind();
			renewMax(width, height);
		}

		public void texImage2D(Bitmap bm)
		{
			GL.TexImage2D(bm);
		}
		public void texSubImage2D<T>(int x, int y, int width, int height, T[] pixels)
		{
			GL.TexSubImage2D<T>(x, y, width, height, mFormat, mType, pixels);
		}

        public unsafe void texSubImage2D(int x, int y, int width, int height,
        	ArrayBuffer pixels)
        {
			Module1.glTexSubImage2D(GL.TEXTURE_2D, 0, x, y,
				width, height, mFormat, mType, pixels.ptr());
        }

		public void texSubImage2D(int x, int y, TURawImage turi)
		{
			// A 16-depth image with an odd width is cloned one pixel wider, so the uploaded row
			// has an even number of pixels.
			if (turi.Depth == 16 && ((turi.Width & 1) == 1))
			{
				TURawImage tur = turi.clone(0, 0, turi.Width+1, turi.Height);
				texSubImage2D<byte>(
					x, y, tur.Width, tur.Height, tur.Buffer);
			}
			else
			{
				texSubImage2D<byte>(
					x, y, turi.Width, turi.Height, turi.Buffer);
			}
		}

        public void texSubImage2D(int x, int y, Bitmap bm)
        {
			GL.TexSubImage2D(x, y, bm);
        }
        public void texSubImage2D(Bitmap bm)
        {
			GL.TexSubImage2D(bm);
        }
		/// <summary>
		/// x and y are fractions of the texture size. For example, x = 0.5 on a 256-wide texture
		/// places the image at column 128.
		/// </summary>
		public void texSubImage2Df(float x, float y, TURawImage turi)
		{
			this.texSubImage2D(
				(int)(mWidth * x), (int)(mHeight * y),turi);
		}

		#region IDisposable メンバ
		protected virtual void Dispose(bool disposing)
		{
			dispose();
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		#endregion

		/// <summary>
		/// Shared filter applied by the constructor and by the Create overloads that take no filter
		/// argument.
		/// </summary>
		public static int sTexParameterFilter = GL.NEAREST;
	}
}
