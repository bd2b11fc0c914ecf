/*
 * Draws a single quad whose four vertices are edited in place in mBufData: buffer 1 holds one
 * colour per vertex, and buffer 3 holds x, y, z for each of the four vertices in turn. From the
 * setters, vertex 0 is (X, Y+Height), 1 is (X, Y), 2 is (X+Width, Y+Height) and 3 is (X+Width, Y).
 */
namespace IxtaDor {
    public class PriRect : Primitive {
        public uint Color {
            get {
                // Reports vertex 0's colour; the setter paints all four vertices alike.
                return this.mBufData[1][0];
            }
            set {
                for (int i = 0; (i < 4); i++) {
                    this.mBufData[1][i] = value;
                }
            }
        }

        public float Height {
            get {
                BufData bd;
                bd = this.mBufData[3];
                return (bd.get_FloatAB(1) - bd.get_FloatAB(4));
            }
            set {
                BufData bd;
                bd = this.mBufData[3];
                // Moves only the Y+Height edge (vertices 0 and 2) relative to vertex 1's Y, which
                // itself stays put.
                bd.set_FloatAB(1, (bd.get_FloatAB(4) + value));
                bd.set_FloatAB(7, bd.get_FloatAB(1));
            }
        }
        public float Width {
            get {
                BufData bd;
                bd = this.mBufData[3];
                return (bd.get_FloatAB(6) - bd.get_FloatAB(0));
            }
            set {
                BufData bd;
                bd = this.mBufData[3];
                bd.set_FloatAB(6, (bd.get_FloatAB(0) + value));
                bd.set_FloatAB(9, bd.get_FloatAB(6));
            }
        }

        public float X {
            get {
                return this.mBufData[3].get_FloatAB(0);
            }
            set {
                BufData bd;
                // Width is read before any coordinate changes, so the quad keeps its size: with X
                // 10 and Width 5, moving to X 20 puts the right edge at 25.
                float width = this.Width;
                bd = this.mBufData[3];
                bd.set_FloatAB(0, value);
                bd.set_FloatAB(3, value);
                bd.set_FloatAB(6, (value + width));
                bd.set_FloatAB(9, (value + width));
            }
        }
        public float Y {
            get {
                return this.mBufData[3].get_FloatAB(4);
            }
            set {
                BufData bd;
                float height = this.Height;
                bd = this.mBufData[3];
                bd.set_FloatAB(1, (value + height));
                bd.set_FloatAB(4, value);
                bd.set_FloatAB(7, (value + height));
                bd.set_FloatAB(10, value);
            }
        }
        public float Z {
            get {
                return this.mBufData[3].get_FloatAB(2);
            }
            set {
                BufData bd;
                bd = this.mBufData[3];
                bd.set_FloatAB(2, value);
                bd.set_FloatAB(5, value);
                bd.set_FloatAB(8, value);
                bd.set_FloatAB(11, value);
            }
        }

        public PriRect(GU.Format format)
            : base(format) {
            // Both constructors call createRect because every property reads or writes mBufData[1]
            // and mBufData[3].
            this.createRect(1f, 1f);
        }

        public PriRect() {
            this.createRect(1f, 1f);
        }
    }
}
