namespace ObdaTor {
	public partial class PrimitiveEx {
		/// <summary>
		/// Keeps a copy of data as the CPU side of slot bt, like setDataType(int, ArrayBuffer).
		/// </summary>
		public void setDataType<T>(int bt, T[] data)
		{
			setDataType(bt, TypedArray.From(data));
		}
	}
}
