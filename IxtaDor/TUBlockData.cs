/*
 * Views one BitArray as block groups of 2^recordBit records each. Every public constructor first
 * stores block and recordBit through the private one, then sizes the BitArray to block *
 * 2^recordBit entries of depth bits, optionally over a given buffer; get and set turn a (block,
 * record) pair into one flat entry number.
 */
namespace IxtaDor {
	public class TUBlockData {
		private int mBlock;
		private int mRecordBit;
		public BitArray mBA;
		
		public TUBlockData(int block,
				int recordBit,
				int depth,
				byte[] buf,
				int off) : this(block,
						recordBit) {
			mBA = new BitArray(
				block * (1 << recordBit),
				depth,
				buf,
				off
			);
		}
		public TUBlockData(int block,
				int recordBit,
				int depth,
				byte[] buf) : this(block,
						recordBit) {
			mBA = new BitArray(
				block * (1 << recordBit),
				depth,
				buf
			);
		}
		public TUBlockData(int block,
				int recordBit,
				int depth) : this(block,
						recordBit) {
			mBA = new BitArray(
				block * (1 << recordBit),
				depth
			);
		}
		private TUBlockData(int block,
				int recordBit) {
			mBlock = block;
			mRecordBit = recordBit;
		}
		/// <summary>
		/// recordIndex must stay below 1 &lt;&lt; mRecordBit, or the OR reaches into the next
		/// block: recordBit 4, block 3, record 5 gives 48 | 5 = 53.
		/// </summary>
		private int index(int blockIndex,
				int recordIndex) {
			int ret = (blockIndex << mRecordBit) |
				recordIndex;
			return ret;
		}
		public int pByteLength {
			get {
				int ret = mBA.mBuf.Length;
				return ret;
			}
		}
		
		public uint get(int blockIndex,
				int recordIndex) {
			uint ret = mBA[index(blockIndex, recordIndex)];
			return ret;
		}
		public void set(int blockIndex,
				int recordIndex,
				uint val) {
			mBA[index(blockIndex, recordIndex)] = val;
		}
	}
}
