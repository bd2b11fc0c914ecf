using System;
using System.Runtime.InteropServices;

namespace IxtaDor
{
  // A JS-style typed-array buffer seen through its element array.
  public interface ArrayBuffer
  {
    int byteLength { get; }
    int length { get; }
    Array ary();
    ArrayBuffer clone();
    void add(ArrayBuffer ab);
    bool set(int off, ArrayBuffer ab);
    unsafe void* ptr();
  }

  public partial class TypedArrayBuffer<T>
  {
    private GCHandle mPin;

    public int BYTES_PER_ELEMENT => Marshal.SizeOf(typeof(T));

    // Pinned address of the current array; add, resize and set may replace it, so the pin follows.
    public unsafe virtual void* ptr()
    {
      if (!mPin.IsAllocated || mPin.Target != (object)mData)
      {
        if (mPin.IsAllocated) mPin.Free();
        mPin = GCHandle.Alloc(mData, GCHandleType.Pinned);
      }
      return (void*)mPin.AddrOfPinnedObject();
    }

    ~TypedArrayBuffer()
    {
      if (mPin.IsAllocated) mPin.Free();
    }
  }

  public partial class UT
  {
    public static T[] JoinArray<T>(T[] first, Array second)
    {
      T[] ret = new T[first.Length + second.Length];
      first.CopyTo(ret, 0);
      second.CopyTo(ret, first.Length);
      return ret;
    }

    public static T[] DeepCopy<T>(T[] src)
    {
      return (T[])src.Clone();
    }

    // Writes src into dst at off and returns dst; when it does not fit, returns a longer copy.
    public static T[] SetArray<T>(Array src, T[] dst, int off)
    {
      if (off + src.Length > dst.Length)
      {
        T[] ret = new T[off + src.Length];
        dst.CopyTo(ret, 0);
        dst = ret;
      }
      src.CopyTo(dst, off);
      return dst;
    }
  }
}
