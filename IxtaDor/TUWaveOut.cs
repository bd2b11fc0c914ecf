/*
 * Plays PCM sound through a wave-out handle using indexed buffer slots: play copies a byte range
 * into a new native block for the slot, replacing its old block, then calls the pointer-based
 * overload. playDB alternates slots 0 and 1, and CreateSquare builds square-wave samples in this
 * format.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace IxtaDor
{
    public partial class TUWaveOut
    {
        public const int M_WOM_DONE = 957;

        unsafe HWAVEOUT__** mpHWaveOut;
        unsafe wavehdr_tag*[] mpWaveHdr;
        IntPtr[] mDataPtr;
        int[] mDataLen;
        public int mDBIdx;
        public static int SAMPLE_SEC = 44100;
        public static int BIT_SAMPLE = 16;

        public TUWaveOut() : this(IntPtr.Zero)
        {
        }

        public static byte[] CreateSquare(float f, int ms, short volume)
        {
            byte[] abBuf = null;
            // Bytes per second times ms / 1000; for example, 100 ms gives 88200 * 100 / 1000 =
            // 8820 bytes.
            abBuf = new byte[SAMPLE_SEC * BIT_SAMPLE / 8 * ms / 1000];
            for (int i = 0; i < abBuf.Length>>1; i++)
            {
                // Parity of the truncated 2i*f/SAMPLE_SEC selects -volume or +volume, flipping
                // every SAMPLE_SEC/(2f) samples; f = 441 flips every 50 samples. Samples are
                // stored low byte first.
                int val = ((((int)((float)(i * 2) * f / (float)SAMPLE_SEC)) % 2) * 2 - 1) * volume;
                abBuf[i << 1] = (byte)val;
                abBuf[(i << 1) | 1] = (byte)(val >> 8);
            }

            return abBuf;
        }

        public Boolean getFlagDoneDB()
        {
            if(mDBIdx < 0)
            {
                return true;
            }
            return getFlagDone(mDBIdx);
        }

        public unsafe uint play(int idx, byte[] buf, uint offset, uint length)
        {
            length = Math.Min(length, (uint)buf.Length - offset);
            if (mDataPtr[idx] != (IntPtr)0)
            {
                WMM1.delete((void*)mDataPtr[idx], 0);
            }
            mDataPtr[idx] = (IntPtr)WMM1.mc(length);
            mDataLen[idx] = (int)length;

            Marshal.Copy(buf, (int)offset, mDataPtr[idx], (int)length);
            GC.KeepAlive(this);
            return play(idx, mDataPtr[idx], (uint)mDataLen[idx]);
        }

        public uint play(int idx, byte[] buf)
        {
            return play(idx, buf, 0, (uint)buf.Length);
        }

        public uint playDB(byte[] buf)
        {
            // A negative mDBIdx climbs unmasked, so -2 plays slot 0 and -1 plays slot 1, then it
            // wraps to 0; while it is negative, getFlagDoneDB reports done.
            uint ret = play(mDBIdx & 1, buf);
            mDBIdx++;
            if (mDBIdx >= 0)
            {
                mDBIdx &= 1;
            }
            return ret;
        }

        public unsafe uint reset()
        {
            uint ret = WMM1.waveOutReset((int)*mpHWaveOut);
            GC.KeepAlive(this);
            return ret;
        }
        public uint setVolume(ushort val)
        {
            return setVolumeLR(val, val);
        }

        public unsafe uint setVolumeLR(ushort left, ushort right)
        {
            uint ret;
            // Left goes in the low word and right in the high word, so left 0xFFFF with right
            // 0x8000 packs to 0x8000FFFF.
            ret = WMM1.waveOutSetVolume((int)*mpHWaveOut, (uint)(((left & 0xffff) | ((right & 0xffff) << 16))));
            GC.KeepAlive(this);
            return ret;
        }
    }
}
