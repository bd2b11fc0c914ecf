/*
 * Plays audio through waveOut calls on Module1, keeping one native copy of the data for each slot
 * index. Byte arrays are copied into native memory before playback, and playDB alternates between
 * slots 0 and 1. CreateSquare builds 16-bit square-wave sample data.
 */
using System;
using System.Runtime.InteropServices;

namespace MELVOTRO
{
    public partial class TUWaveOut
    {
        public static int BIT_SAMPLE = 16;
        public static int SAMPLE_SEC = 44100; // 44.1kHz 
        unsafe HWAVEOUT__** mpHWaveOut;
        unsafe wavehdr_tag*[] mpWaveHdr;
        public TUWaveOut():this(IntPtr.Zero)
        {
        }
        static public byte[] CreateSquare(float f, int ms,short volume)
        {
            // The size is evaluated left to right. For ms 200 it is 44100*16/8 = 88200, then
            // *200/1000 = 17640 bytes, which is 8820 samples.
            byte[] buf = new byte[SAMPLE_SEC * BIT_SAMPLE / 8 * ms / 1000];
            for (int i = 0; i < buf.Length/2; i++)
            {
                // floor(2*i*f/44100) % 2 alternates between 0 and 1, and *2−1 maps that to −1 or
                // +1 before scaling by volume. For f 441, the sign flips every 50 samples, a
                // 100-sample period. Each sample is stored low byte first.
                int val = ((int)((double)(i * 2) * f / SAMPLE_SEC) % 2 * 2 - 1) * volume;

                buf[i<<1] = (byte)val;
                buf[i << 1 | 1] = (byte)(val >> 8);
            }
            return buf;
        }


        IntPtr[] mDataPtr;
        int[] mDataLen;
        [return: MarshalAs(UnmanagedType.U1)]
        public bool getFlagDoneDB()
        {
            // A negative mDBIdx reports done without querying a slot.
            if (mDBIdx < 0)
            {
                return true;
            }
            return getFlagDone(mDBIdx);
        }
        public int mDBIdx;
        unsafe public uint play(int idx,IntPtr data,uint length)
        {
            uint u = play(idx, (sbyte*)data, length);
            GC.KeepAlive(this);
            return u;
        }

        public const int M_WOM_DONE = 957;
        unsafe public uint play(int idx, byte[] buf, uint offset, uint length)
        {
            // The length is clamped to what remains after offset. For a 100-byte buffer at offset
            // 40 with length 100, 60 bytes are copied.
            length = Math.Min(length, (uint)buf.Length - offset);
            // The slot owns its native block until the next play on the same index frees it and
            // replaces it.
            if (mDataPtr[idx] != IntPtr.Zero)
            {
                MELVOTRO.Module1.delete((void*)mDataPtr[idx]);
            }

            mDataPtr[idx] = (IntPtr)MELVOTRO.Module1.hh(length);
            mDataLen[idx] = (int)length;
            Marshal.Copy(buf, (int)offset, mDataPtr[idx],(int)length);
            GC.KeepAlive(this);
            return play(idx, mDataPtr[idx],(uint)mDataLen[idx]);
        }
        public uint play(int idx, byte[] buf)
        {
            return play(idx, buf, 0, (uint)buf.Length);

        }

        public uint setVolume(UInt16 val)
        {
            return setVolumeLR(val, val);
        }
        unsafe public uint setVolumeLR(UInt16 left,UInt16 right)
        {
            // Left goes in the low 16 bits and right in the high 16, so left 0xFFFF with right
            // 0x8000 gives 0x8000FFFF.
            uint u = MELVOTRO.Module1.waveOutSetVolume(*(int*)mpHWaveOut, ((uint)((left & 0xFFFF) | (right & 0xFFFF) << 16)));
            GC.KeepAlive(this);
            return u;
        }

        public uint playDB(byte[] buf)
        {
            if (buf == null)
            {
                // A null buffer returns all ones and leaves mDBIdx unchanged.
                return 0xFFFFFFFF;
            }
            uint u = play(mDBIdx & 1, buf);
            // From 0, slot 0 is played and the index becomes 1. From 1, slot 1 is played and the
            // index becomes 2, which is masked back to 0.
            mDBIdx++;
            if (mDBIdx >= 0)
            {
                mDBIdx = mDBIdx & 1;
            }
            return u;

        }
        unsafe public uint reset()
        {
            uint u = MELVOTRO.Module1.waveOutReset(*(int*)mpHWaveOut);
            GC.KeepAlive(this);
            return u;
        }
    }
}
