namespace MELVOTRO {
    public partial class Canvas {
        /// <summary>
        /// Joystick bits in the STICK layout, or a negative value when no joystick can be read.
        /// </summary>
        protected static int STD_JoyGetPos() {
            return TUJoy.GetPosEx();
        }
        /// <summary>
        /// Expands an ARGB2222 colour byte to 0xAARRGGBB, each 2-bit channel times 85; e.g. 0xFF
        /// is opaque white and 0x00 fully transparent.
        /// </summary>
        protected static uint ToARGB8888D8(byte clr) {
            return TUD.toARGB8888from2(clr);
        }
    }
}
