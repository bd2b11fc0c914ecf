namespace IxtaDor {
	public partial class Buffers {
		/// <summary>
		/// Short names for the mBufData slots GU uses: (int)Type.POSITION, NORMAL and INDICES.
		/// </summary>
		public const int B_VERTEX = (int)Type.POSITION;
		public const int B_NORMAL = (int)Type.NORMAL;
		public const int B_INDEX = (int)Type.INDICES;
	}

}
