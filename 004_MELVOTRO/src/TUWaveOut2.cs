using System;
using System.Runtime.InteropServices;

namespace MELVOTRO
{
    /// <summary>
    /// The native half of TUWaveOut: opens the wave device and queues the two slots.
    /// </summary>
    public partial class TUWaveOut
    {
        const uint WAVE_MAPPER = 0xFFFFFFFF;
        const uint CALLBACK_WINDOW = 0x10000;
        const uint WHDR_DONE = 0x1;
        const uint WHDR_PREPARED = 0x2;

        unsafe public TUWaveOut(IntPtr hwnd)
        {
            mpHWaveOut = (HWAVEOUT__**)MELVOTRO.Module1.hh((uint)sizeof(HWAVEOUT__*));
            *mpHWaveOut = null;
            // PCM mono at SAMPLE_SEC samples/s, BIT_SAMPLE bits each.
            tWAVEFORMATEX wf = new tWAVEFORMATEX();
            wf.wFormatTag = 1; // WAVE_FORMAT_PCM
            wf.nChannels = 1;
            wf.nSamplesPerSec = (uint)SAMPLE_SEC;
            wf.nBlockAlign = (ushort)(BIT_SAMPLE / 8);
            wf.nAvgBytesPerSec = (uint)(SAMPLE_SEC * wf.nBlockAlign);
            wf.wBitsPerSample = (ushort)BIT_SAMPLE;
            wf.cbSize = 0;
            // With a window, MM_WOM_DONE (M_WOM_DONE) is posted to it; otherwise the done flags are polled.
            MELVOTRO.Module1.waveOutOpen(mpHWaveOut, WAVE_MAPPER, &wf, (uint)hwnd.ToInt64(), 0, hwnd != IntPtr.Zero ? CALLBACK_WINDOW : 0);

            // Two slots, so playDB can fill one while the other plays.
            mpWaveHdr = new wavehdr_tag*[2];
            mDataPtr = new IntPtr[2];
            mDataLen = new int[2];
            for (int i = 0; i < 2; i++)
            {
                mpWaveHdr[i] = (wavehdr_tag*)MELVOTRO.Module1.hh((uint)sizeof(wavehdr_tag));
                *mpWaveHdr[i] = new wavehdr_tag();
            }
            mDBIdx = 0;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool getFlagDone(int idx)
        {
            // A slot that was never written has nothing playing, so it counts as done.
            bool b = mpWaveHdr[idx]->lpData == null || (mpWaveHdr[idx]->dwFlags & WHDR_DONE) != 0;
            GC.KeepAlive(this);
            return b;
        }
        unsafe public uint play(int idx, sbyte* data, uint length)
        {
            wavehdr_tag* hdr = mpWaveHdr[idx];
            if ((hdr->dwFlags & WHDR_PREPARED) != 0)
            {
                MELVOTRO.Module1.waveOutUnprepareHeader(*(int*)mpHWaveOut, hdr, (uint)sizeof(wavehdr_tag));
            }
            *hdr = new wavehdr_tag();
            hdr->lpData = data;
            hdr->dwBufferLength = length;
            uint u = MELVOTRO.Module1.waveOutPrepareHeader(*(int*)mpHWaveOut, hdr, (uint)sizeof(wavehdr_tag));
            if (u == 0)
            {
                u = MELVOTRO.Module1.waveOutWrite(*(int*)mpHWaveOut, hdr, (uint)sizeof(wavehdr_tag));
            }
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
