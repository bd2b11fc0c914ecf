namespace MELVOTRO
{
	public partial class Primitive
	{
		/// <summary>
		/// Writes quad idx: its six indices (two triangles over its four vertices), its position
		/// and its texture rectangle.
		/// </summary>
		public void setRect(int idx, float px, float py, float pw, float ph, float tx, float ty, float tw, float th)
		{
			int v = idx * 4;
			ushort[] ind = new ushort[6];
			ind[0] = (ushort)(v + 0);
			ind[1] = (ushort)(v + 1);
			ind[2] = (ushort)(v + 2);
			ind[3] = (ushort)(v + 2);
			ind[4] = (ushort)(v + 1);
			ind[5] = (ushort)(v + 3);
			this.bindBufferInd();
			GL.bufferSubDataElement<ushort>(idx * 6 * 2, ind);
			this.setRectPXYWH(idx, px, py, pw, ph);
			this.setRectTXYWH(idx, tx, ty, tw, th);
		}

		/// <summary>
		/// Writes the four corners of quad idx (z = 0) in the order bottom-left, top-left,
		/// bottom-right, top-right of a y-down screen, and keeps the values in mPX..mPH so
		/// setRectPXY can reuse the size.
		/// </summary>
		public void setRectPXYWH(int idx, float px, float py, float pw, float ph)
		{
			this.mPX = px;
			this.mPY = py;
			this.mPW = pw;
			this.mPH = ph;
			float[] pos = new float[12];
			pos[0] = px;
			pos[1] = py + ph;
			pos[2] = 0.0f;
			pos[3] = px;
			pos[4] = py;
			pos[5] = 0.0f;
			pos[6] = px + pw;
			pos[7] = py + ph;
			pos[8] = 0.0f;
			pos[9] = px + pw;
			pos[10] = py;
			pos[11] = 0.0f;
			this.bindBufferPos();
			GL.bufferSubDataArray<float>(idx * 12 * 4, pos);
		}

		/// <summary>
		/// Writes the texture coordinates of quad idx in the same corner order as the positions;
		/// v grows downward with y because bitmaps are uploaded top row first.
		/// </summary>
		public void setRectTXYWH(int idx, float tx, float ty, float tw, float th)
		{
			float[] tex = new float[8];
			tex[0] = tx;
			tex[1] = ty + th;
			tex[2] = tx;
			tex[3] = ty;
			tex[4] = tx + tw;
			tex[5] = ty + th;
			tex[6] = tx + tw;
			tex[7] = ty;
			this.bindBufferTex();
			GL.bufferSubDataArray<float>(idx * 8 * 4, tex);
		}
	}
}
