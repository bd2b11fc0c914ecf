namespace MELVOTRO
{
    public partial class PriUshortZ
    {
        /// <summary>
        /// Shows packed BCD, one digit per nibble, filling from the rightmost cell, e.g. keta 3:
        /// 0x00000123 shows 123. Nibbles A-F pick the blank slots of the digit strip.
        /// </summary>
        public void setBCD(uint bcd)
        {
            for (int i = mKeta - 1; i >= 0; i--)
            {
                setNum((byte)i, (byte)(bcd & 0xF));
                bcd >>= 4;
            }
        }
    }
}
