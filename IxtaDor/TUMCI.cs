/*
 * Sends MCI commands for the device in mDeviceID through WMM1.mciSendCommandA; the volume and play
 * helpers pass fixed arguments to setAudio and play.
 */
using System;

namespace IxtaDor
{
    public partial class TUMCI
    {
        public static uint _WAIT = 2;

        const uint MCI_DGV_SETAUDIO_VOLUME = 0x4002;

        uint mDeviceID;
        public uint sendCommand(uint uMsg, uint dwParam1, uint dwParam2)
        {
            uint ret = WMM1.mciSendCommandA(mDeviceID, uMsg, dwParam1, dwParam2);
            // Keeps this object reachable until the native call returns.
            GC.KeepAlive(this);
            return ret;
        }
        public uint setAudioVolume(uint val)
        {
            return setAudio(MCI_DGV_SETAUDIO_VOLUME, val);
        }

        public uint play()
        {
            return play(0);
        }
    }
}
