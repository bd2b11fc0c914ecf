/*
 * Keeps a CPU-side typed array (mAB) paired with one GL buffer object made in the constructor,
 * plus two flags for how current the GPU copy is: mIsBufData marks the GPU storage as sized for
 * the data, and mIsSubData marks its contents as uploaded. Each mutator clears mIsSubData, and
 * changes that may grow the array also clear mIsBufData. Buffers.drawElements binds each buffer,
 * calls bufferData when IsBufData is false, then sets the attribute pointer, so bindBuffer must
 * come before uploads and vertexAttribPointer.
 */
namespace IxtaDor {
	public partial class BufData {
		private uint mBuffer;
		private byte mNormalized;
		private int mSize;
		private uint mTarget;
		private uint mType;
		private uint mUsage;

		private ArrayBuffer mAB;
		private bool mIsBufData;
		private bool mIsSubData;

		public System.Array Data {
			get { return getData(); }
		}

		public ArrayBuffer AB {
			get { return mAB; }
		}

		public float get_FloatAB(int idx) {
			return ((float[])mAB.ary())[idx];
		}
		public void set_FloatAB(int idx, float value) {
			((float[])mAB.ary())[idx] = value;
			mIsSubData = false;
		}
		[System.Runtime.CompilerServices.IndexerName("UintAB")]
		public uint this[int idx] {
			get {
				return ((uint[])mAB.ary())[idx];
			}
			set {
				((uint[])mAB.ary())[idx] = value;
				mIsSubData = false;
			}
		}

		public bool IsBufData {
			get { return mIsBufData; }
		}
		public bool IsSubData {
			get { return mIsSubData; }
		}

		public int Length {
			get { return mAB.length; }
		}

		public BufData(uint target, uint usage, uint type, int size, byte normalized) :
				this(target, usage, type) {
			mSize = size;
			mNormalized = normalized;
		}

		public BufData(uint target, uint usage, uint type) {
			mTarget = target;
			mUsage = usage;
			mType = type;
			mBuffer = GL.CreateBuffer();
		}

		/// <summary>
		/// 配列を接続する
		/// </summary>
		/// <param name="ab">接続する配列</param>
		public void add(ArrayBuffer ab) {
			mAB.add(ab);
			// The data has grown past the buffer storage on the GPU, so the next upload is a full one.
			mIsBufData = false;
			mIsSubData = false;
		}

		/// <summary>
		/// Adds val to len consecutive ushort entries starting at off, wrapping past 65535; off=2,
		/// len=3 changes entries 2, 3 and 4. A zero val returns before the flag is cleared.
		/// </summary>
		public void addUShort(ushort val, int off, int len) {
			if (val == 0) return;
			var ind = (ushort[])mAB.ary();
			while (len-- != 0) {
				ind[off] += val;
				off += 1;
			}
			mIsSubData = false;
		}

		/// <summary>
		/// バッファデータを使用し：この関数の先に描かれる図形の頂点座標配列として扱わせる
		/// </summary>
		public void bindBuffer() {
			GL.BindBuffer(mTarget, mBuffer);
		}

		/// <summary>
		/// 引数無しのbufferSubDataの呼び出し
		/// </summary>
		public void bufferSubData() {
			// The flag is set first, then all bytes from offset 0 are sent.
			mIsSubData = true;
			bufferSubData(0, mAB.byteLength);
		}

		/// <summary>
		/// 複製する
		/// </summary>
		/// <returns>複製したバッファデータ</returns>
		public BufData clone() {
			BufData d = null;
			// The copy gets its own new GL buffer, and both of its flags start false, so its first
			// draw uploads everything.
			d = new BufData(mTarget, mUsage, mType, mSize, mNormalized);
			d.mAB = mAB.clone();
			return d;
		}

		public void drawElements(uint mode, int count) {
			GL.DrawElements(mode, count, mType, 0);
		}

		public void drawElements(uint mode) {
			// The count is the element count of the array, read from offset 0 of the bound element
			// buffer.
			drawElements(mode, mAB.length);
		}

		/// <summary>
		/// ！！注意・内部表現なので、設定で使用することは推奨しません
		/// </summary>
		/// <returns> !!Note ・ It is an internal expression, so we do not recommend using it in setting</returns>
		public System.Array getData() {
			// The caller may write into the returned array, so the GPU copy is treated as out of
			// date.
			mIsSubData = false;
			return mAB.ary();
		}

		public void mul(float a) {
			int idx;
			var fary = (float[])mAB.ary();
			for (
				idx = 0;
				idx < fary.Length;
				idx += 1) {
				fary[idx] *= a;
			}
			mIsSubData = false;
		}

		public void setArrayBuffer(int off, ArrayBuffer ab) {
			mIsSubData = false;
			// The storage flag stays set only if mAB.set returns true.
			mIsBufData &= mAB.set(off, ab);
		}

		public void setData<T>(T[] value) {
			int oldLength = 0;
			if (mAB != null) {
				oldLength = mAB.length;
			}
			mAB = TypedArray.From(value);
			mIsSubData = false;
			// Only growth forces new storage: going from 6 to 9 elements clears mIsBufData, while
			// going to 4 keeps it.
			if (oldLength < mAB.length) {
				mIsBufData = false;
			}
		}

		/// <summary>
		/// 配列をバッファオブジェクトへ格納
		/// </summary>
		/// <param name="index">配列属性変数のインデックス</param>
		public void vertexAttribPointer(uint index) {
			// Stride 0 means tightly packed, and offset 0 reads from the start of whichever buffer
			// is currently bound.
			GL.VertexAttribPointer(index, mSize, mType, mNormalized, 0, 0);
		}
	}

}
