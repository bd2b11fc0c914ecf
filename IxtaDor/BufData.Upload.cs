namespace IxtaDor {
	public partial class BufData {
		/// <summary>
		/// 配列全体をバインド中のバッファへ転送する（バッファの領域を作り直す）
		/// </summary>
		public unsafe void bufferData() {
			Module1.glBufferData(mTarget, mAB.byteLength, mAB.ptr(), mUsage);
			// The GPU copy now has the whole array, so neither a full nor a partial upload is owed.
			mIsBufData = true;
			mIsSubData = true;
		}

		/// <summary>
		/// 配列の一部をバインド中のバッファへ転送する
		/// </summary>
		/// <param name="offset">先頭からのバイト位置</param>
		/// <param name="size">転送するバイト数</param>
		public unsafe void bufferSubData(int offset, int size) {
			Module1.glBufferSubData(mTarget, offset, size, (byte*)mAB.ptr() + offset);
		}
	}

}
