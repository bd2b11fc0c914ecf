namespace IxtaDor {
	public partial class Buffers {

		/// <summary>
		/// The values index mBufData. INDICES must stay last before MAX, because drawing sets up
		/// vertex attributes for every slot except INDICES.
		/// </summary>
		public enum Type {
			TEXCOORD = 0,
			COLOR = 1,
			NORMAL = 2,
			POSITION = 3,
			INDICES = 4,
			MAX
		}


		public BufData[] mBufData;

		public Buffers() {
			mBufData = new BufData[(int)Type.MAX];
		}

		/// <summary>
		/// BufData返す
		/// bufデータの取得・BufDataの生成を行います
		/// </summary>
		/// <param name="t">返すBufDataの属性</param>
		/// <returns> 指定された属性のBufData</returns>
		public BufData getData(Buffers.Type t) {
			if (mBufData[(int)t] == null) {
				// A slot created here is a static float array buffer with 3 components, even for
				// TEXCOORD; INDICES gets a ushort element buffer, as drawElements reads it.
				mBufData[(int)t] = t == Type.INDICES ? new BufData(GL.ELEMENT_ARRAY_BUFFER, GL.STATIC_DRAW, GL.UNSIGNED_SHORT)
					: new BufData(GL.ARRAY_BUFFER, GL.STATIC_DRAW, GL.FLOAT, 3, 0);
			}
			return mBufData[(int)t];
		}

		/// <summary>
		/// BufData対象の描出
		/// インデックス指定での、描画
		/// </summary>
		/// <param name="index">インデックス配列へのポインター</param>
		/// <param name="mode">mode 図形のトポロジーを表す定数 GL_TRIANGLE_STRIP, GL_TRIANGLES, GL_POINTS, GL_LINES, GL_LINE_LOOP,GL_LINE_STRIP, GL_TRIANGLE_FAN, GL_QUAD_STRIP, GL_QUADS, GL_POLYGON 又はそのいずれか。</param>
		public void drawElements(uint[] index, uint mode) {
			int lp;
			for (lp = 0; lp < (int)Type.MAX; lp += 1) {
				if (mBufData[lp] == null) { continue; }
				mBufData[lp].bindBuffer();
				// A full upload happens only the first time, or after setData grew the array.
				// Right after binding, that upload goes into this buffer.
				if (!mBufData[lp].IsBufData) {
					mBufData[lp].bufferData();
				}
				if (lp != (int)Type.INDICES) {
					// index is read at the position of each used slot, so it needs at least as
					// many entries as the highest used slot below INDICES.
					mBufData[lp].vertexAttribPointer(index[lp]);
				}
			}
			// The index buffer was the last one bound in the loop. If the INDICES slot was never
			// filled, this throws NullReferenceException.
			mBufData[(int)Type.INDICES].drawElements(mode);
		}
	}

}
