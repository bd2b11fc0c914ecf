/*
 * Tile-map control built on a PriTile, which the constructor stores both in mPriTile and in the
 * inherited mPri so that Control's draw methods draw it. Every setIndex overload ends in
 * PriTile.setTexCoord, and setIndexAll ends in setTexCoordAll, so cell data is written straight
 * into the tile primitive. The constructor then fills every cell with index 0. drawFull repeats
 * the whole tile area across a region.
 */
namespace IxtaDor
{
    public class BG : Control
    {
        private PriTile mPriTile;
        /// <summary>
        /// Backs BX, BY, BWidth and BHeight at indices 0 to 3; drawFull() passes them as its start
        /// point and end limits.
        /// </summary>
        public float[] mF = new float[4];
        public BG(PriTile pt)
        {
            mPriTile = pt;
            mPri = pt;
            clear();
        }
        /// <summary>
        /// Pixel height of one full copy of the map. For example, 10 rows of size 16 give 160,
        /// which is the vertical step drawFull uses between copies.
        /// </summary>
        public int AreaHeight
        {
            get
            {
                return mPriTile.Row * mPriTile.Size;
            }
        }
        public int AreaWidth
        {
            get
            {
                return mPriTile.Column * mPriTile.Size;
            }
        }
        public float BHeight
        {
            get
            {
                return mF[3];
            }
            set
            {
                mF[3] = value;
            }
        }
        public float BWidth
        {
            get
            {
                return mF[2];
            }
            set
            {
                mF[2] = value;
            }
        }
        public float BX
        {
            get
            {
                return mF[0];
            }
            set
            {
                mF[0] = value;
            }
        }
        public float BY
        {
            get
            {
                return mF[1];
            }
            set
            {
                mF[1] = value;
            }
        }
        /// <summary>
        /// Walks every row and column of the PriTile and writes idx into layer 0 of each cell.
        /// </summary>
        public void clear(int idx)
        {
            for (int row = 0; row < mPriTile.Row; row++)
            {
                for (int column = 0; column < mPriTile.Column; column++)
                {
                    setIndex(idx, column, row);
                }
            }
        }
        public void clear()
        {
            clear(0);
        }
        /// <summary>
        /// Starting at x, y, it draws one copy per step of AreaWidth and AreaHeight while the
        /// position stays below width and height, so those two act as end coordinates rather than
        /// sizes. For example, x 0, width 320 and AreaWidth 160 draw at 0 and 160.
        /// </summary>
        public void drawFull(float x, float y, float width, float height)
        {
            for (float posY = y; posY < height; posY += AreaHeight)
            {
                for (float posX = x; posX < width; posX += AreaWidth)
                {
                    draw(posX, posY);
                }
            }
        }
        public void drawFull()
        {
            drawFull(BX, BY, BWidth, BHeight);
        }
        /// <summary>
        /// Each array entry is one layer, so entry n goes to layer n at the same x, y.
        /// </summary>
        public void setIndex(byte[][,] mapa, int x, int y)
        {
            for (int layer = 0; layer < mapa.Length; layer++)
            {
                setIndex(mapa[layer], x, y, layer);
            }
        }
        public void setIndex(byte[][,] mapa)
        {
            setIndex(mapa, 0, 0);
        }
        public void setIndex(byte[,] map, int x, int y, int layer)
        {
            mPriTile.setTexCoord(map, x, y, layer);
        }
        public void setIndex(byte[,] map, int x, int y)
        {
            setIndex(map, x, y, 0);
        }
        public void setIndex(byte[] ary, int x, int y, int layer)
        {
            mPriTile.setTexCoord(ary, x, y, layer);
        }
        public void setIndex(byte[] ary, int x, int y)
        {
            setIndex(ary, x, y, 0);
        }
        public void setIndex(int idx, int x, int y, int layer)
        {
            mPriTile.setTexCoord(idx, x, y, layer);
        }
        public void setIndex(int idx, int x, int y)
        {
            setIndex(idx, x, y, 0);
        }
        /// <summary>
        /// Passes the whole array to the PriTile in one call instead of cell by cell.
        /// </summary>
        public void setIndexAll(byte[] map3)
        {
            mPriTile.setTexCoordAll(map3);
        }
    }
}
