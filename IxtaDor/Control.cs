/*
 * Base visual element that owns a Primitive (mPri) and keeps it matched to the position and size
 * held by ControlBase. Each position or size setter calls renewRect, and setBackColor pushes the
 * colour into the primitive. An image passed to setRawImage is held until the next draw, when
 * checkRawImage uploads it once and drops it. Every draw overload does nothing while Visible is
 * false or mPri is null.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace IxtaDor
{
    public partial class Control : ControlBase
    {
        protected uint mBackColor;
        protected Primitive mPri;
        /// <summary>
        /// mRawImage is a pending upload that is cleared once checkRawImage has sent it.
        /// </summary>
        protected TURawImage mRawImage; public bool Visible = true;
        private float mBasePoint;
        public float BasePoint
        {
            get
            {
                return mBasePoint;
            }
            set
            {
                mBasePoint = value;
            }
        }
        /// <summary>
        /// The primitive is created before setWH, so renewRect reshapes this one instead of
        /// creating a C4UB_V3F rect.
        /// </summary>
        public Control(float x, float y, float width, float height,
            GU.Format format) : this(x, y)
        {
            mPri = Primitive.CreateRect(format);
            setWH(width, height);
            renewBackColor();
        }
        /// <summary>
        /// With no format given, setWH creates a C4UB_V3F rect through renewRect only if width and
        /// height are both positive. Otherwise mPri stays null and renewBackColor skips it.
        /// </summary>
        public Control(float x, float y, float width, float height)
            : this(x, y)
        {
            setWH(width, height);
            renewBackColor();
        }
        public Control(float x, float y)
        {
            mX = x;
            mY = y;
        }
        public Control()
        {
        }
        public uint BackColor
        {
            get
            {
                return mBackColor;
            }
            set
            {
                setBackColor(value);
            }
        }
        /// <summary>
        /// Truncates to int on read, so 10.7 reads back as 10. Setting moves the primitive through
        /// setXY.
        /// </summary>
        public Point Location
        {
            get
            {
                return new Point((int)mX, (int)mY);
            }
            set
            {
                setXY(value.X, value.Y);
            }
        }
        /// <summary>
        /// Sets up the texture at the image's size and copies its buffer. Clearing mRawImage makes
        /// later draws skip the upload until a new image is set.
        /// </summary>
        public void checkRawImage()
        {
            if (mRawImage != null)
            {
                mPri.setTexture(GU.RGBA, mRawImage.Width, mRawImage.Height, GU.RGBA, GU.UNSIGNED_BYTE);
                mPri.texSubImage2D(0, 0, mRawImage.Width, mRawImage.Height, mRawImage.getBuffer());
                mRawImage = null;
            }
        }
        public virtual void draw(float tx, float ty, float tz)
        {
            if (Visible && mPri != null)
            {
                checkRawImage();
                mPri.draw(tx, ty, tz);
            }
        }
        public virtual void draw(float tx, float ty)
        {
            if (Visible && mPri != null)
            {
                checkRawImage();
                mPri.draw(tx, ty);
            }
        }
        public virtual void draw()
        {
            if (Visible && mPri != null)
            {
                checkRawImage();
                mPri.draw();
            }
        }
        public virtual void drawABGR(uint abgr, float tx, float ty)
        {
            if (Visible && mPri != null)
            {
                checkRawImage();
                mPri.drawABGR(abgr, tx, ty);
            }
        }
        public float getX()
        {
            return mX;
        }
        public float getY()
        {
            return mY;
        }
        public float getZ()
        {
            return mZ;
        }
        public float getWidth()
        {
            return mWidth;
        }
        public float getHeight()
        {
            return mHeight;
        }
        /// <summary>
        /// Half-open test: the left and top edges count as inside, the right and bottom edges do
        /// not. For example, x 10 with width 20 contains x from 10 up to just under 30.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isContains(float x, float y)
        {
            return mX <= x && mY <= y &&
                x < mX + mWidth && y < mY + mHeight;
        }
        /// <summary>
        /// Used by renewRect; a zero or negative side means there is no rect to build.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isRect()
        {
            return mWidth > 0 && mHeight > 0;
        }
        public void setBackColor(uint value)
        {
            mBackColor = value;
            renewBackColor();
        }
        public void setRawImage(TURawImage turi)
        {
            mRawImage = turi;
        }
        public override void setX(float x)
        {
            base.setX(x);
            renewRect();
        }
        public override void setXY(float x, float y)
        {
            base.setXY(x, y);
            renewRect();
        }
        public override void setY(float y)
        {
            base.setY(y);
            renewRect();
        }
        public override void setZ(float z)
        {
            base.setZ(z);
            renewRect();
        }
        public override void setWidth(float width)
        {
            base.setWidth(width);
            renewRect();
        }
        public override void setHeight(float height)
        {
            base.setHeight(height);
            renewRect();
        }
        public override void setWH(float width, float height)
        {
            base.setWH(width, height);
            renewRect();
        }
        protected void renewBackColor()
        {
            if (mPri == null) { return; }
            mPri.renewColor(mBackColor);
        }
        /// <summary>
        /// Returns early until both sides are positive, so setting the width and then the height
        /// builds the rect only on the second call. The first time it is needed with no primitive,
        /// it creates a plain coloured rect.
        /// </summary>
        protected virtual void renewRect()
        {
            if (!isRect()) { return; }
            if (mPri == null)
            {
                mPri = Primitive.CreateRect(GU.Format.C4UB_V3F);
            }
            mPri.renewRect3(mX, mY, mZ, mWidth, mHeight);
        }
    }
}
