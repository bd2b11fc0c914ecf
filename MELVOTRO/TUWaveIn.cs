/*
 * Records audio input through waveIn calls on Module1, rotating between two buffers and keeping a
 * ring of rough loudness scores. One of the open methods writes the device handle into mpHWaveIn,
 * and start, stop and close then read it back. startDB prepares and queues both buffers before
 * starting. Each MM_WIM_DATA message, whether it arrives at a window or at onMsg, passes the
 * current index to buffer, swaps the index and scores the other buffer into mVolume. getVolume
 * sums that ring.
 */
using System;
using System.Runtime.InteropServices;

namespace MELVOTRO
{
    public partial class TUWaveIn
    {
        public delegate void OnMsg(IntPtr hwi, uint uMsg, IntPtr dwInstance, IntPtr dwParam1, IntPtr dwParam2);
        private static int SPS = 44100; // Sample Per Second
        private const uint CALLBACK_WINDOW = 0x10000;
        private const uint CALLBACK_FUNCTION = 0x30000;
        private const uint MM_WIM_CLOSE = 0x3BF;
        private const uint MM_WIM_DATA = 0x3C0;
        /// <summary>
        /// Points to the storage that receives the device handle; every later call reads it back as
        /// an int.
        /// </summary>
        unsafe HWAVEIN__** mpHWaveIn;
        unsafe tWAVEFORMATEX* mpWaveFormatEx;
        public static int sMS = 200;
        public static int sBPS = 16;
        unsafe wavehdr_tag*[] mpWaveHdr;
        unsafe public uint close()
        {
            // Frees the handle allocated in openCF; after open or openCW there is none to free.
            if (mGCHC.IsAllocated) mGCHC.Free();
            // GC.KeepAlive(this) keeps this object from being collected until the native call has
            // returned.
            uint u = MELVOTRO.Module1.waveInClose(*(int*)mpHWaveIn);
            GC.KeepAlive(this);
            return u;
        }

        unsafe public uint open()
        {
            // uint.MaxValue is -1 as a device id, which the waveIn API treats as the wave mapper;
            // passing 0 flags means no callback is registered.
            uint to = MELVOTRO.Module1.waveInOpen(
                mpHWaveIn,
                uint.MaxValue,
                mpWaveFormatEx,
                0,
                0,
                0
                );
            GC.KeepAlive(this);
            return to;
        }

        unsafe public uint openCW(IntPtr handle)
        {
            uint u;
            // The window handle is passed as the callback target, and CALLBACK_WINDOW tells the
            // device to post its messages to that window.
            u = (uint)handle.ToInt32();
            uint to = MELVOTRO.Module1.waveInOpen(
                mpHWaveIn,
                uint.MaxValue,
                mpWaveFormatEx,
                u,
                0,
                CALLBACK_WINDOW
            );
            GC.KeepAlive(this);
            return to;
        }
        unsafe public uint openCF()
        {
            // The delegate has to be kept in mOM and pinned by a GCHandle, because native code
            // keeps calling the function pointer after this method returns; a collected delegate
            // would leave that pointer dangling.
            mOM = onMsg;
            mGCHC = GCHandle.Alloc(mOM);

            IntPtr p = Marshal.GetFunctionPointerForDelegate(mOM);
            uint u;

            u = (uint)p.ToInt32();
            uint to = MELVOTRO.Module1.waveInOpen(
                mpHWaveIn,
                uint.MaxValue,
                mpWaveFormatEx,
                u,
                0,
                CALLBACK_FUNCTION
            );
            GC.KeepAlive(this);
            return to;
        }

        public OnMsg mOM;
        unsafe public void test()
        {

        }

        unsafe public void onMsg(IntPtr hwi, uint uMsg, IntPtr dwInstance, IntPtr dwParam1, IntPtr dwParam2)
        {
            onMsgMM(uMsg);
        }

        /// <summary>
        /// Returns true for the data and close messages it recognises and false for anything else;
        /// onMsg ignores the result.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool onMsgMM(uint uMsg)
        {
            switch (uMsg)
            {
                case MM_WIM_DATA:
                    {
                        onMsgMM_WIN_DATA();
                        return true;
                    }
                case MM_WIM_CLOSE:
                    {
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }
        public int mDBIdx;
        public int mVolIdx;
        /// <summary>
        /// A negative mDBIdx turns handling off. Otherwise, with mDBIdx 0, buffer(0) is called, the
        /// index becomes 1, and mData[0], the buffer just handed over, is scored.
        /// </summary>
        unsafe public void onMsgMM_WIN_DATA()
        {
            if (mDBIdx < 0)
            {
                return;
            }
            buffer(mDBIdx);
            mDBIdx = 1 - mDBIdx;


            // A negative mVolIdx skips scoring. Each score is the sum of |128 − byte| over the
            // first 100 bytes, so a byte of 138 adds 10. The index wraps to 0 at mVolume.Length,
            // which makes mVolume a ring.
            if (mVolIdx >= 0)
            {
                mVolume[mVolIdx] = 0;
                byte* p = (byte*)mData[1 - mDBIdx];
                for (int i = 0; i < 100; i++)
                {
                    mVolume[mVolIdx] += Math.Abs(128 - p[i]);
                }
                mVolIdx++;
                if (mVolIdx == mVolume.Length)
                {
                    mVolIdx = 0;
                }

            }
        }
        unsafe public uint start()
        {
            uint u;
            u = MELVOTRO.Module1.waveInStart(*(int*)mpHWaveIn);
            GC.KeepAlive(this);
            return u;
        }
        unsafe public uint stop()
        {
            uint u;
            u = MELVOTRO.Module1.waveInStop(*(int*)mpHWaveIn);
            GC.KeepAlive(this);
            return u;
        }
        public GCHandle mGCHC;
        /// <summary>
        /// Adds up every ring entry. With 5 entries of 200, the result is 1000.
        /// </summary>
        public uint getVolume()
        {
            int d = 0;
            for (int i = 0; i < mVolume.Length; i++)
            {
                d += mVolume[i];
            }
            return (uint)d;
        }
        public int[] mVolume;
        /// <summary>
        /// Both buffers have to be prepared and queued before start, so that the device has
        /// somewhere to write from the first message on.
        /// </summary>
        public uint startDB()
        {
            mDBIdx = 0;
            prepare(0);
            prepare(1);
            buffer(0);
            buffer(1);
            return start();
        }
        public IntPtr[] mData;
    }
}
