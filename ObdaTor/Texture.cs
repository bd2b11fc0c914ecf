/*
 * Wraps one OpenGL 2D texture. Constructors create it, bind it, set nearest filtering and then
 * allocate or fill its storage. Later calls resize it or upload pixels into it. Only the
 * constructors and bind bind the texture, so other calls rely on it already being bound.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace ObdaTor {
	public class Texture {
		public ushort mWidth;
		public ushort mHeight;
		public uint mFormat;
		public uint mType;
		public uint mID;

		/// <summary>
		/// Storage is allocated with RGBA internal format and no pixels; format and type are kept
		/// for later uploads and reallocation.
		/// </summary>
		public Texture(ushort width, ushort height, uint format, uint type) {
			this.mWidth = width;
			this.mHeight = height;
			this.mFormat = format;
			this.mType = type;
			mID = GL.CreateTexture();
			this.bind();
			TUGL.TexParameterFilter(GL.NEAREST);
			GL.TexImage2D(GL.TEXTURE_2D, 0, GL.RGBA, width, height, 0, format, type);
		}

		public Texture(ushort width, ushort height, uint format):
			this(width, height, format, GL.UNSIGNED_BYTE) {}

		public Texture(ushort width, ushort height):
			this(width, height, GL.RGBA) {}

		/// <summary>
		/// Size comes from the bitmap, and mFormat is set to BGRA_EXT for later uploads and
		/// reallocation.
		/// </summary>
		private Texture(Bitmap bm) {
			mWidth = (ushort)bm.Width;
			mHeight = (ushort)bm.Height;
			mFormat = GL.BGRA_EXT;
			mType = GL.UNSIGNED_BYTE;
			mID = GL.CreateTexture();
			bind();
			TUGL.TexParameterFilter(GL.NEAREST);
			TUGL.TexImage2D(bm);
		}

		public static Texture CreateFromImage(Bitmap bm) {
			return new Texture(bm);
		}

		public void bind() {
			GL.BindTexture(GL.TEXTURE_2D, mID);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool maxSize(int width, int height) {
			bool r = false;
			if (mWidth < width) {
				mWidth = (ushort)width;
				r = true;
			}
			if (mHeight < height) {
				mHeight = (ushort)height;
				r = true;
			}
			if (r) {
				GL.TexImage2D(
					GL.TEXTURE_2D, 0, GL.RGBA, mWidth, mHeight, 0, mFormat, mType);
			}
			return r;
		}

		public void texSubImage2D<T>(int x, int y, int width, int height, T[] pixels) {
			GL.TexSubImage2D<T>(x, y, width, height, mFormat, mType, pixels);
		}

		public void texSubImage2D(int x, int y, Bitmap bm) {
			TUGL.TexSubImage2D(x, y, bm);
		}
	}
}
