/*
 * Declares the interface JS-style typed arrays implement, and gives TypedArrayBuffer<T> its
 * element size and a pinned data pointer. The pin follows mData and is freed in the finalizer. UT
 * forwards its array helpers to IxtaDor.UT.
 */
using System.Runtime.InteropServices;

namespace ObdaTor {
    // A JS-style typed-array buffer seen through its element array.
    public interface ArrayBuffer{
        int length{ get; }
        int byteLength{ get; }
        int BYTES_PER_ELEMENT{ get; }
        System.Array ary();
        void add(ArrayBuffer ab);
        ArrayBuffer clone();
        void resize(int newSize);
        void set(System.Array ary, int offset);
        bool set(ArrayBuffer ab, int offset);
        unsafe void* ptr();
    }

    public partial class TypedArrayBuffer<T>{
        private GCHandle mPin;

        public int BYTES_PER_ELEMENT{
            get{
                // Unmanaged size of T: 4 for float, 2 for ushort.
                return Marshal.SizeOf(typeof(T));
            }
        }

        /// <summary>
        /// Pinned address of the current array; add, resize and set may replace it, so the pin follows.
        /// </summary>
        public unsafe virtual void* ptr(){
            // A reference comparison: once mData has been replaced, the old pin is freed and the
            // new array pinned, so the pointer always refers to the current array.
            if(!this.mPin.IsAllocated || this.mPin.Target != (object)this.mData){
                if(this.mPin.IsAllocated) this.mPin.Free();
                this.mPin = GCHandle.Alloc(this.mData, GCHandleType.Pinned);
            }
            return (void*)this.mPin.AddrOfPinnedObject();
        }

        /// <summary>
        /// Frees the pin, which would otherwise hold the array fixed in memory for good.
        /// </summary>
        ~TypedArrayBuffer(){
            if(this.mPin.IsAllocated) this.mPin.Free();
        }
    }

    public partial class UT{
        public static T[] JoinArray<T>(T[] a, System.Array b){
            return IxtaDor.UT.JoinArray<T>(a, b);
        }

        public static T[] DeepClone<T>(T[] src){
            return IxtaDor.UT.DeepCopy<T>(src);
        }

        public static T[] SetArray<T>(System.Array src, T[] dst, int offset){
            return IxtaDor.UT.SetArray<T>(src, dst, offset);
        }
    }
}
