namespace IxtaDor
{
	public partial class GU:GL
	{
		private static float[] sTexQuadVert = new float[12];
		private static float[] sTexQuadCoord = new float[8];
		/// <summary>
		/// Draws one textured quad with the fixed-function arrays; the caller has bound the
		/// texture and turned on TEXTURE_2D, VERTEX_ARRAY and TEXTURE_COORD_ARRAY. uwidth and
		/// vheight are the end coordinates, not sizes, so DrawTexture's flip (u 1 to 0) works.
		/// </summary>
		private static void DrawTexCoordMain(
			float x, float y, float z, float width, float height,
			float u, float v, float uwidth, float vheight
		)
		{
			float[] vert = sTexQuadVert;
			float[] tc = sTexQuadCoord;

			// The corners go in the zigzag order of FillRectZ, so a strip of 4 gives two
			// triangles.
			vert [0] = x;			vert [1] = y;			vert [2] = z;
			vert [3] = x;			vert [4] = y + height;	vert [5] = z;
			vert [6] = x + width;	vert [7] = y;			vert [8] = z;
			vert [9] = x + width;	vert [10] = y + height;	vert [11] = z;
			tc [0] = u;				tc [1] = v;
			tc [2] = u;				tc [3] = vheight;
			tc [4] = uwidth;		tc [5] = v;
			tc [6] = uwidth;		tc [7] = vheight;

			GL.VertexPointer<float> (3, FLOAT, 0, vert);
			GL.TexCoordPointer<float> (2, FLOAT, 0, tc);
			GL.DrawArrays (TRIANGLE_STRIP, 0, 4);
		}
	}
}
