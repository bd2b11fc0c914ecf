using System;

namespace MELVOTRO
{
    /// <summary>
    /// The native half of TUWaveIn; placeholders until the issue that writes the wave input.
    /// </summary>
    public partial class TUWaveIn
    {
        public TUWaveIn()
        {
            throw new NotImplementedException();
        }
        public uint prepare(int idx)
        {
            throw new NotImplementedException();
        }
        public uint buffer(int idx)
        {
            throw new NotImplementedException();
        }
    }
}
