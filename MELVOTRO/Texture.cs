/*
 * Wraps one OpenGL 2D texture id and the bind calls on it. Every constructor creates the texture,
 * binds it and sets nearest filtering. The size constructor then allocates empty RGBA storage, and
 * the Bitmap constructor uploads the image into that storage. A static cache of the last bound id
 * lets Bind skip redundant glBindTexture calls, and every upload binds first.
 */
using System.Drawing;

namespace MELVOTRO
{
	public partial class Texture
	{

		/// <summary>
		/// The last id bound through Bind, shared by all textures.
		/// </summary>
		private static int sID = 0;
		public int mID = 0;
		public int mWidth = 0;
		/// <summary>
		/// The size given at construction; image2D does not update these fields.
		/// </summary>
		public int mHeight = 0;

		public Texture(Bitmap bm) : this(bm.Width, bm.Height)
		{
			this.subImage2D(0, 0, bm);
		}

		public Texture(int width, int height) : this()
		{
			mWidth = width;
			mHeight = height;
			this.image2D(width, height);
		}

		public Texture()
		{
			this.create();
			this.bind();
			GL.texParameterFilterNearest();
		}

		public static void Bind(int id)
		{
			if ((Texture.sID != id))
			{
				Texture.sID = id;
				Module1.glBindTexture(UCL.GL.GL_TEXTURE_2D, (uint)id);
			}
		}

		public void bind()
		{
			Texture.Bind(this.mID);
		}

		public void create()
		{
			this.mID = (int)GL.createTexture();
		}

		public unsafe void image2D(int width, int height)
		{
			this.bind();
			// Null data allocates uninitialized storage of width×height and replaces any previous
			// size. The content comes later from subImage2D.
			Module1.glTexImage2D(UCL.GL.GL_TEXTURE_2D, 0, UCL.GL.GL_RGBA, width, height, 0, UCL.GL.GL_BGRA, UCL.GL.GL_UNSIGNED_BYTE, null);
		}

		public void subImage2D(int x, int y, Bitmap bm)
		{
			this.bind();
			GL.texSubImage2D(x, y, bm);
		}

		public unsafe void subImage2D(int x, int y, int width, int height, void* pixels)
		{
			this.bind();
			Module1.glTexSubImage2D(UCL.GL.GL_TEXTURE_2D, 0, x, y, width, height, UCL.GL.GL_BGRA, UCL.GL.GL_UNSIGNED_BYTE, pixels);
		}
	}
}
