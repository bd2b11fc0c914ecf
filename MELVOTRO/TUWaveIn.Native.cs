using System;

namespace MELVOTRO
{
    /// <summary>
    /// The native half of TUWaveIn: the device handle, the format and the two recording slots.
    /// </summary>
    public partial class TUWaveIn
    {
        unsafe public TUWaveIn()
        {
            mpHWaveIn = (HWAVEIN__**)MELVOTRO.Module1.hh((uint)sizeof(HWAVEIN__*));
            *mpHWaveIn = null;
            // PCM mono at SPS samples/s, sBPS bits each.
            mpWaveFormatEx = (tWAVEFORMATEX*)MELVOTRO.Module1.hh((uint)sizeof(tWAVEFORMATEX));
            *mpWaveFormatEx = new tWAVEFORMATEX();
            mpWaveFormatEx->wFormatTag = 1; // WAVE_FORMAT_PCM
            mpWaveFormatEx->nChannels = 1;
            mpWaveFormatEx->nSamplesPerSec = (uint)SPS;
            mpWaveFormatEx->nBlockAlign = (ushort)(sBPS / 8);
            mpWaveFormatEx->nAvgBytesPerSec = (uint)(SPS * (sBPS / 8));
            mpWaveFormatEx->wBitsPerSample = (ushort)sBPS;
            mpWaveFormatEx->cbSize = 0;

            // Two slots of sMS milliseconds each, so one fills while the other is read.
            uint length = (uint)(SPS * sBPS / 8 * sMS / 1000);
            mpWaveHdr = new wavehdr_tag*[2];
            mData = new IntPtr[2];
            for (int i = 0; i < 2; i++)
            {
                mData[i] = (IntPtr)MELVOTRO.Module1.hh(length);
                mpWaveHdr[i] = (wavehdr_tag*)MELVOTRO.Module1.hh((uint)sizeof(wavehdr_tag));
                *mpWaveHdr[i] = new wavehdr_tag();
                mpWaveHdr[i]->lpData = (sbyte*)mData[i];
                mpWaveHdr[i]->dwBufferLength = length;
            }
            // One second of blocks for getVolume.
            mVolume = new int[1000 / sMS];
            // Double buffering stays off until startDB.
            mDBIdx = -1;
        }
        unsafe public uint prepare(int idx)
        {
            mpWaveHdr[idx]->dwFlags = 0;
            uint u = MELVOTRO.Module1.waveInPrepareHeader(*(int*)mpHWaveIn, mpWaveHdr[idx], (uint)sizeof(wavehdr_tag));
            GC.KeepAlive(this);
            return u;
        }
        unsafe public uint buffer(int idx)
        {
            uint u = MELVOTRO.Module1.waveInAddBuffer(*(int*)mpHWaveIn, mpWaveHdr[idx], (uint)sizeof(wavehdr_tag));
            GC.KeepAlive(this);
            return u;
        }
    }
}
