using System;
namespace IxtaDor
{
    /// <summary>
    /// A width, a height and a buffer of 16-bit values, where the buffer is expected to hold width
    /// * height elements.
    /// </summary>
    public class TURawImage16
    {
        private int mWidth;
        private int mHeight;
        private Uint16Array mBuf;

        public TURawImage16(int width, int height, Uint16Array buf)
        {
            // Logs the size at each construction and reads buf.length, so a null buffer fails
            // here.
            System.Console.WriteLine("TURawImage#TURawImage16 width=" + width + " height=" + height + " buf->length=" + buf.length);
            mWidth = width;
            mHeight = height;
            mBuf = buf;
        }

        /// <summary>
        /// This constructor method creates a new Uint16Array(x*y) to be given to
        /// this overloaded constructor method.
        /// </summary>
        ///
        ///<param name="width">
        ///@param height
        ///</param>

        public TURawImage16(int width, int height)
            : this(width, height, new Uint16Array(width * height))
        {
        }

        /// <summary>
        /// This property returns mbuf.
        /// </summary>
        ///
        public Uint16Array buffer
        {
            get
            {
                return mBuf;
            }
        }

        /// <summary>
        /// This property returns mWidth.
        /// </summary>
        ///
        public int width
        {
            get
            {
                return mWidth;
            }
        }

        /// <summary>
        /// This property returns mHeight.
        /// </summary>
        ///
        public int height
        {
            get
            {
                return mHeight;
            }
        }
    }
}
