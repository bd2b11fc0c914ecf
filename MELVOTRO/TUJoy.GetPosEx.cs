namespace MELVOTRO
{
    public partial class TUJoy
    {
        private const uint JOY_RETURNALL = 0xFF;
        private const uint JOYERR_NOERROR = 0;

        /// <summary>
        /// Reads joystick sIdx. Returns a negative value when it cannot be read (no joystick);
        /// otherwise the STICK bit layout: bit0 up, bit1 right, bit2 down, bit3 left (axis
        /// outside the middle half of 0..65535), bits 4-7 buttons 1-4; 0 when nothing is pressed.
        /// </summary>
        public static unsafe int GetPosEx()
        {
            JOYINFOEX ji = new JOYINFOEX();
            ji.dwSize = (uint)sizeof(JOYINFOEX);
            ji.dwFlags = JOY_RETURNALL;
            uint r = Module1.joyGetPosEx(sIdx, &ji);
            if (r != JOYERR_NOERROR)
            {
                return -1;
            }
            int ret = 0;
            if (ji.dwYpos < 0x4000) ret |= 1;
            if (ji.dwXpos > 0xC000) ret |= 2;
            if (ji.dwYpos > 0xC000) ret |= 4;
            if (ji.dwXpos < 0x4000) ret |= 8;
            ret |= (int)((ji.dwButtons & 0xF) << 4);
            return ret;
        }
    }
}
