using System;

namespace IxtaDor
{
    public partial class TUWaveOut
    {
        public TUWaveOut(IntPtr hwnd)
        {
            throw new NotImplementedException();
        }

        public bool getFlagDone(int idx)
        {
            throw new NotImplementedException();
        }

        public uint play(int idx, IntPtr data, uint length)
        {
            throw new NotImplementedException();
        }
    }
}
