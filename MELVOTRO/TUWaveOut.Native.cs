using System;
using System.Runtime.InteropServices;

namespace MELVOTRO
{
    /// <summary>
    /// The native half of TUWaveOut: opens the wave device and queues the two slots, as
    /// IxtaDor's TUWaveOut does.
    /// </summary>
    public partial class TUWaveOut
    {
        unsafe public TUWaveOut(IntPtr hwnd)
        {
            mpHWaveOut = IxtaDor.TUWaveOut.Open(hwnd, SAMPLE_SEC, BIT_SAMPLE, out mpWaveHdr);
            mDataPtr = new IntPtr[2];
            mDataLen = new int[2];
            mDBIdx = 0;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool getFlagDone(int idx)
        {
            bool b = IxtaDor.TUWaveOut.IsDone(mpWaveHdr[idx]);
            GC.KeepAlive(this);
            return b;
        }
        unsafe public uint play(int idx, sbyte* data, uint length)
        {
            uint u = IxtaDor.TUWaveOut.Write(mpHWaveOut, mpWaveHdr[idx], data, length);
            GC.KeepAlive(this);
            return u;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isDone()
        {
            // Nothing is playing when neither slot is queued.
            return getFlagDone(0) && getFlagDone(1);
        }
    }
}
