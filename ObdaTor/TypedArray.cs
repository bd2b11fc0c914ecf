/*
 * Wraps a managed T[] as an ArrayBuffer with typed-array style members: element count, byte
 * length, indexer, append, resize, clone and copy-in. TypedArray.From wraps a caller's array
 * directly without copying it. Data passes between buffers through ary(), which hands out the
 * backing array itself. Members that replace mData leave earlier ary() results pointing at the
 * array they had before.
 */
using UT=ObdaTor.UT;
using GL=TUGL.GL;

namespace ObdaTor {
    public partial class TypedArrayBuffer<T> : ArrayBuffer{
        private T[] mData;

        public virtual int byteLength{
            get{
	            // e.g. a BYTES_PER_ELEMENT of 4 with 10 elements gives 40.
	            return BYTES_PER_ELEMENT * this.length
                ;
            }
        }

        public virtual int length{
            get{
	            return this.mData.Length
                ;
            }
        }

        public T this[int idx]{
            get{
	            return this.mData[idx]
                ;
            }
            set{
                this.mData[idx] = value;
            }
        }

        public TypedArrayBuffer(int length){
            this.mData = new T[length]
            ;
        }

        public TypedArrayBuffer(T[] data){
            // The caller's array is kept as is, so writes through either side show in both.
            this.mData = data
            ;
        }

        public virtual void add(ArrayBuffer ab){
            this.mData = UT.JoinArray<T>(
                this.mData
                ,ab.ary()
            )
            ;
        }

        public virtual System.Array ary(){
	        return this.mData
            ;
        }

        public virtual ArrayBuffer clone(){
	        return new TypedArrayBuffer<T>(
                 UT.DeepClone<T>(this.mData)
            )
            ;
        }

        public virtual void resize(int newSize){
            // Array.Resize copies into a new array, dropping elements past newSize or padding with
            // default(T).
            System.Array.Resize<T>(
                ref this.mData
                ,newSize
            )
            ;
        }

        public virtual void set(System.Array ary){
            this.set(
                ary
                ,0
            )
            ;
        }

        public virtual void set(System.Array ary, int offset){
            // CopyTo throws if ary does not fit from offset or its element type cannot be stored
            // in T.
            ary.CopyTo(this.mData, offset)
            ;
        }

        /// <summary>
        /// MarshalAs U1 makes the bool a one-byte value when marshalled.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool set(ArrayBuffer ab){
	        return this.set(
                ab
                ,0
            )
            ;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool set(ArrayBuffer ab, int offset){
	        T[] result = null; 
            result = UT.SetArray<T>(
                ab.ary()
                ,this.mData
                ,offset
            )
            ;
	        // True means SetArray returned the same array instance; otherwise the returned array
	        // replaces mData and false is returned.
	        bool ret =(
	            this.mData == result 
        		? true 
		        : false
            )
            ;
            this.mData = result;
            return ret;
        }

    }

    public class TypedArray {
        public static ArrayBuffer From<T>(T[] data) {
            return new TypedArrayBuffer<T>(
                data
            );
        }
    }

}
