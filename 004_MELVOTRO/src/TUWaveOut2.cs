using System;
using System.Runtime.InteropServices;

namespace MELVOTRO
{
    /// <summary>
    /// The native half of TUWaveOut; placeholders until the issue that writes the wave output.
    /// </summary>
    public partial class TUWaveOut
    {
        public TUWaveOut(IntPtr hwnd)
        {
            throw new NotImplementedException();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool getFlagDone(int idx)
        {
            throw new NotImplementedException();
        }
        unsafe public uint play(int idx, sbyte* data, uint length)
        {
            throw new NotImplementedException();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isDone()
        {
            throw new NotImplementedException();
        }
    }
}
