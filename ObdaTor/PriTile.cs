/*
 * Builds a grid of unit rectangles as one merged primitive. The first cell is written into this
 * object. Every other cell is built as its own primitive and merged in with add, which rebases its
 * indices.
 */
using System;

namespace ObdaTor {
	public class PriTile : PrimitiveEx {
		int mClm;
		int mRow;

		public PriTile(int clm, int row, byte pnct) {
			int clc, rwc, i;
			PrimitiveEx pri = null;
			ushort[] ind = null;
			try {
				mClm = clm;
				mRow = row;
				// Cells sit 2 units apart. For clm=2, row=1 the second quad spans x 2..3, and add
				// offsets its indices by 4, giving 0,1,2,2,1,3,4,5,6,6,5,7.
				for (rwc = 0; rwc < row; rwc++) {
					for (clc = 0; clc < clm; clc++) {
						if (clc == 0 && rwc == 0) {
							createRectZ(0.0f, 0.0f, 0.0f, 1.0f, 1.0f, pnct);
							continue;
						}
						pri = new PrimitiveEx();
						pri.createRectZ(clc*2.0f, rwc*2.0f, 0.0f, 1.0f, 1.0f, pnct);
						add(pri);
					}
				}
				ind = (ushort[])mData[INDICES].ary();
				for(i=0; i < 12 && i < ind.Length; i++) {
					Console.Write(" "+ind[i]);
				}
			} catch {
				Dispose(true);
				throw;
			}
		}
		/// <summary>
		/// 9 sets bit 1 of pnct, so createRectZ adds texture coordinates, and leaves bit 2 clear,
		/// so it adds no colors.
		/// </summary>
		public PriTile(int clm, int row):
			this(clm, row, 9) {}
	}
}
