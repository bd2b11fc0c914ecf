using System;

namespace IxtaDor
{
    public partial class TUWaveOut
    {
        const uint WAVE_MAPPER = 0xFFFFFFFF;
        const uint CALLBACK_WINDOW = 0x10000;
        const uint WHDR_DONE = 0x1;
        const uint WHDR_PREPARED = 0x2;

        public unsafe TUWaveOut(IntPtr hwnd)
        {
            mpHWaveOut = Open(hwnd, SAMPLE_SEC, BIT_SAMPLE, out mpWaveHdr);
            mDataPtr = new IntPtr[2];
            mDataLen = new int[2];
            mDBIdx = 0;
        }

        /// <summary>
        /// Opens the wave device for PCM mono at sps samples/s, bits each, and makes the two
        /// headers, so that playDB can fill one slot while the other plays. MELVOTRO's TUWaveOut
        /// shares it.
        /// </summary>
        internal static unsafe HWAVEOUT__** Open(IntPtr hwnd, int sps, int bits, out wavehdr_tag*[] hdr)
        {
            HWAVEOUT__** hwo = (HWAVEOUT__**)WMM1.mc((uint)sizeof(HWAVEOUT__*));
            *hwo = null;
            tWAVEFORMATEX wf = new tWAVEFORMATEX();
            wf.wFormatTag = 1; // WAVE_FORMAT_PCM
            wf.nChannels = 1;
            wf.nSamplesPerSec = (uint)sps;
            wf.nBlockAlign = (ushort)(bits / 8);
            wf.nAvgBytesPerSec = (uint)(sps * wf.nBlockAlign);
            wf.wBitsPerSample = (ushort)bits;
            wf.cbSize = 0;
            // With a window, MM_WOM_DONE (M_WOM_DONE) is posted to it; otherwise the done flags are polled.
            WMM1.waveOutOpen(hwo, WAVE_MAPPER, &wf, (uint)hwnd.ToInt64(), 0, hwnd != IntPtr.Zero ? CALLBACK_WINDOW : 0);
            hdr = new wavehdr_tag*[2];
            for (int i = 0; i < 2; i++)
            {
                hdr[i] = (wavehdr_tag*)WMM1.mc((uint)sizeof(wavehdr_tag));
                *hdr[i] = new wavehdr_tag();
            }
            return hwo;
        }

        public unsafe bool getFlagDone(int idx)
        {
            bool ret = IsDone(mpWaveHdr[idx]);
            GC.KeepAlive(this);
            return ret;
        }

        // A slot that was never written has nothing playing, so it counts as done.
        internal static unsafe bool IsDone(wavehdr_tag* hdr)
        {
            return hdr->lpData == null || (hdr->dwFlags & WHDR_DONE) != 0;
        }

        public unsafe uint play(int idx, IntPtr data, uint length)
        {
            uint ret = Write(mpHWaveOut, mpWaveHdr[idx], (sbyte*)data, length);
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Queues data on the device through hdr, unpreparing what hdr held before.
        /// </summary>
        internal static unsafe uint Write(HWAVEOUT__** hwo, wavehdr_tag* hdr, sbyte* data, uint length)
        {
            if ((hdr->dwFlags & WHDR_PREPARED) != 0)
            {
                WMM1.waveOutUnprepareHeader((int)*hwo, hdr, (uint)sizeof(wavehdr_tag));
            }
            *hdr = new wavehdr_tag();
            hdr->lpData = data;
            hdr->dwBufferLength = length;
            uint ret = WMM1.waveOutPrepareHeader((int)*hwo, hdr, (uint)sizeof(wavehdr_tag));
            if (ret == 0)
            {
                ret = WMM1.waveOutWrite((int)*hwo, hdr, (uint)sizeof(wavehdr_tag));
            }
            return ret;
        }
    }
}
