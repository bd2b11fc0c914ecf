namespace MELVOTRO
{
	public partial class Texture
	{
		/// <summary>
		/// argb is 0xAARRGGBB; stored little-endian it is the B, G, R, A bytes GL_BGRA expects.
		/// </summary>
		public unsafe void setPixel(int x, int y, uint argb)
		{
			this.subImage2D(x, y, 1, 1, &argb);
		}

		/// <summary>
		/// Fills the whole mWidth by mHeight texture with one colour.
		/// </summary>
		public unsafe void clearPixel(uint argb)
		{
			this.setRect(0, 0, this.mWidth, this.mHeight, argb);
		}

		/// <summary>
		/// Fills width by height texels from x, y with one colour.
		/// </summary>
		public unsafe void setRect(int x, int y, int width, int height, uint argb)
		{
			uint[] buf = new uint[width * height];
			for (int i = 0; i < buf.Length; i++)
			{
				buf[i] = argb;
			}
			fixed (uint* p = buf)
			{
				this.subImage2D(x, y, width, height, p);
			}
		}
	}
}
