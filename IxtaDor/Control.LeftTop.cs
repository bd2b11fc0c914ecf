namespace IxtaDor
{
    public partial class Control
    {
        /// <summary>
        /// X as an int, in the WinForms way; setting it moves the primitive through setX.
        /// </summary>
        public int Left
        {
            get
            {
                return (int)mX;
            }
            set
            {
                setX(value);
            }
        }
        /// <summary>
        /// Y as an int; setting it moves the primitive through setY.
        /// </summary>
        public int Top
        {
            get
            {
                return (int)mY;
            }
            set
            {
                setY(value);
            }
        }
    }
}
