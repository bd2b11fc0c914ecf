/*
 * Holds a control's position, depth and size, and tests whether it overlaps another control. Each
 * property setter forwards to a virtual setX, setY, setZ, setWidth or setHeight method, so a
 * subclass that overrides one of these sees property writes as well as direct calls.
 */
namespace IxtaDor {
    public class ControlBase {
        protected float mX;
        protected float mY;
        protected float mZ;
        protected float mWidth;
        protected float mHeight;
        /// <summary>
        /// Chains to the two-argument constructor for the position, then sets the size; Z stays 0
        /// in every constructor.
        /// </summary>
        public ControlBase(float x, float y, float width, float height)
            : this(x, y) {
            this.mWidth = width;
            this.mHeight = height;
        }
        public ControlBase(float x, float y) {
            this.mX = x;
            this.mY = y;
        }
        public ControlBase() {
        }
        public float X {
            get {
                return this.mX;
            }
            set {
                this.setX(value);
            }
        }
        public float Y {
            get {
                return this.mY;
            }
            set {
                this.setY(value);
            }
        }
        public float Z {
            get {
                return this.mZ;
            }
            set {
                this.setZ(value);
            }
        }
        public float Width {
            get {
                return this.mWidth;
            }
            set {
                this.setWidth(value);
            }
        }
        public float Height {
            get {
                return this.mHeight;
            }
            set {
                this.setHeight(value);
            }
        }
        /// <summary>
        /// Passes both rectangles to UT.IsCollision, reading the other control through its
        /// properties and this one through its fields.
        /// </summary>
        public bool isCollision(ControlBase s) {
            return UT.IsCollision(this.mX, this.mY, this.mWidth, this.mHeight, s.X, s.Y, s.Width, s.Height);
        }
        public virtual void setX(float x) {
            this.mX = x;
        }
        /// <summary>
        /// Writes both fields directly instead of going through setX and setY, so overrides of
        /// those are not called here; setWH does the same for the size.
        /// </summary>
        public virtual void setXY(float x, float y) {
            this.mX = x;
            this.mY = y;
        }
        public virtual void setY(float y) {
            this.mY = y;
        }
        public virtual void setZ(float z) {
            this.mZ = z;
        }
        public virtual void setWidth(float width) {
            this.mWidth = width;
        }
        public virtual void setHeight(float height) {
            this.mHeight = height;
        }
        public virtual void setWH(float width, float height) {
            this.mWidth = width;
            this.mHeight = height;
        }
    }
}
