/*
 * Builds a column×row grid of quads per layer in one primitive and sets each quad's texture
 * coordinates to a tile of a TexTile. The quad index is layer×column×row + row×column + column,
 * and setPosition places that quad at (c×size_x, r×size_y, layer×2). With 4 columns and 3 rows,
 * cell (1, 2) of layer 1 is quad 21 at (size_x, 2×size_y, 2). setTexTile must run before any
 * setTexCoord, which reaches the tile through mTexTile.
 */
namespace IxtaDor {
    public class PriTile : Primitive {
        private int mColumn;

        private int mLayers;

        private int mRow;

        private int mSizeX;

        private int mSizeY;
        private TexTile mTexTile;

        private void setPosition() {
            for (int l = 0; (l < this.mLayers); l = (l + 1)) {
                for (int r = 0; (r < this.mRow); r = (r + 1)) {
                    for (int c = 0; (c < this.mColumn); c = (c + 1)) {
                        this.setRect3(GU.BufType.POSITION, ((r * this.mColumn) + c + (l * this.mColumn * this.mRow)), (c * this.mSizeX), (r * this.mSizeY),
                            (l * 2), this.mSizeX, this.mSizeY);
                    }
                }
            }
        }

        public PriTile(int column, int row, int size_x, int size_y, int layers, TexTile textile)
            : this(column, row, size_x, size_y, layers) {
            this.setTexTile(textile);
        }
        public PriTile(int column, int row, int size_x, int size_y, int layers) {
            mColumn = column;
            mRow = row;
            mSizeX = size_x;
            mSizeY = size_y;
            mLayers = layers;
            this.createTile((column * row * layers));
            this.setPosition();
        }

        public PriTile(int column, int row, int size_x, int size_y)
            : this(column, row, size_x, size_y, 1) {
        }

        public PriTile(int column, int row, int size)
            : this(column, row, size, size) {
        }

        /// <summary>
        /// Returns only the horizontal tile size.
        /// </summary>
        public int Size {
            get {
                return this.mSizeX;
            }
        }

        public int Column {
            get {
                return this.mColumn;
            }
        }

        public int Row {
            get {
                return this.mRow;
            }
        }

        /// <summary>
        /// Counts the cells in one layer, not across all layers.
        /// </summary>
        public int Length {
            get {
                return (this.mColumn * this.mRow);
            }
        }

        public void setTexCoord(byte[][,] map, int x, int y) {
            for (int l = 0; (l < map.Length); l = (l + 1)) {
                this.setTexCoord(map[l], x, y, l);
            }
        }

        public void setTexCoord(byte[,] map, int x, int y, int layer) {
            int col = map.GetLength(1);
            int row = map.GetLength(0);
            // The map is indexed [row, column] and repeats in both directions. These loops add the
            // map width or height until each offset is at least that size, which keeps the modulo
            // below non-negative: an x of -3 on a 10-wide map becomes 17, so column 0 reads map
            // column 7.
            for (; (x < col); x = (x + col)) ;
            for (; (y < row); y = (y + row)) ;
            for (int r = 0; (r < this.mRow); r = (r + 1)) {
                int ry = ((r + y) % row);
                for (int c = 0; (c < this.mColumn); c = (c + 1)) {
                    int rx = ((c + x) % col);
                    this.setTexCoord(map[ry, rx], c, r, layer);
                }
            }
        }

        public void setTexCoord(byte[,] map, int x, int y) {
            this.setTexCoord(map, x, y, 0);
        }

        public void setTexCoord(byte[,] map) {
            this.setTexCoord(map, 0, 0);
        }

        public void setTexCoord(byte[] ary, int x, int y, int layer, int offset, int length) {
            for (int l = 0; (l < length); l = (l + 1)) {
                // Values are written in reading order: past the last column the write wraps to the
                // next row, and past the last row back to the top. With 4 columns, a start at (3,
                // 0) puts the second value at (0, 1).
                for (; (x >= this.mColumn); x = (x - this.mColumn)) {
                    y = (y + 1);
                }
                for (; (y >= this.mRow); y = (y - this.Row)) ;
                int idx = ary[offset];
                this.setTexCoord(idx, x, y, layer);
                offset = (offset + 1);
                x = (x + 1);
            }
        }

        public void setTexCoord(byte[] ary, int x, int y, int layer) {
            this.setTexCoord(ary, x, y, layer, 0, ary.Length);
        }

        public void setTexCoord(byte[] ary, int x, int y) {
            this.setTexCoord(ary, x, y, 0);
        }

        public void setTexCoord(byte[] ary) {
            this.setTexCoord(ary, 0, 0);
        }

        public void setTexCoord(int idx, int x, int y, int layer) {
            this.mTexTile.setRect2TexCoord(this, (((layer * this.mColumn * this.mRow) + (y * this.mColumn)) + x), idx);
        }

        public void setTexCoord(int idx, int x, int y) {
            this.setTexCoord(idx, x, y, 0);
        }

        public void setTexCoordAll(byte[] map) {
            // The map holds whole layers back to back, each Length bytes long; the integer
            // division leaves out any trailing partial layer.
            for (int i = 0; i < (map.Length / this.Length); i++) {
                this.setTexCoord(map, 0, 0, i, (i * this.Length), this.Length);
            }
        }

        public void setTexTile(TexTile val) {
            // Also takes the tile's texture as the one this primitive draws with.
            this.mTexTile = val;
            this.mTexture = val.mTexture;
        }
    }
}
