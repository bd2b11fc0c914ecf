using System;

namespace IxtaDor
{
    public partial class TUMCI
    {
        const uint MCI_PLAY = 0x0806;
        const uint MCI_SETAUDIO = 0x0873;
        const uint MCI_DGV_SETAUDIO_ITEM = 0x00800000;
        const uint MCI_DGV_SETAUDIO_VALUE = 0x01000000;

        /// <summary>
        /// MCI_PLAY_PARMS (mmsystem.h)
        /// </summary>
        struct MCI_PLAY_PARMS
        {
            public uint dwCallback;
            public uint dwFrom;
            public uint dwTo;
        }

        /// <summary>
        /// MCI_DGV_SETAUDIO_PARMS (digitalv.h)
        /// </summary>
        struct MCI_DGV_SETAUDIO_PARMS
        {
            public uint dwCallback;
            public uint dwItem;
            public uint dwValue;
            public uint dwOver;
            public uint lpstrAlgorithm;
            public uint lpstrQuality;
        }

        /// <summary>
        /// Sets one audio item (for example MCI_DGV_SETAUDIO_VOLUME) of the device to value.
        /// </summary>
        public unsafe uint setAudio(uint item, uint value)
        {
            MCI_DGV_SETAUDIO_PARMS parms = new MCI_DGV_SETAUDIO_PARMS();
            parms.dwItem = item;
            parms.dwValue = value;
            // The parameter block goes out as a 32-bit address, as sendCommand declares it.
            return sendCommand(MCI_SETAUDIO, MCI_DGV_SETAUDIO_ITEM | MCI_DGV_SETAUDIO_VALUE, (uint)&parms);
        }

        /// <summary>
        /// Plays from the current position; flags is 0 or _WAIT.
        /// </summary>
        public unsafe uint play(uint flags)
        {
            MCI_PLAY_PARMS parms = new MCI_PLAY_PARMS();
            return sendCommand(MCI_PLAY, flags, (uint)&parms);
        }
    }
}
