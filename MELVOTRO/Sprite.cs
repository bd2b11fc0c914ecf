/*
 * Draws a clm × row grid of equal-size quads from one texture. setSprN picks a texture row for
 * each cell from a byte array in row-major order. setXY places the grid with its top-left at a
 * given point.
 */
namespace MELVOTRO
{
    //スプライトのプリミティブ
    //n[clm*row]をセット
    //sWH幅、高さ

    public class Sprite : MELVOTRO.PrimitiveEx
    {
        public Sprite(byte clm, byte row, float pw, float ph, int texid)
        {
            mClm = clm;
            mRow = row;
            mPW = pw;
            mPH = ph;
            mTexID = texid;
            createBufTCN(true, false, false);
            bufferDataRect(clm * row);
        }
        private byte mClm;
        private byte mRow;
        private float mPW;
        private float mPH;

        public byte getClm() { return mClm; }
        public byte getRow() { return mRow; }

        public unsafe void setSprN(byte* np, float tw, float th)
        {
            int j = 0;
            for (int i1 = 0; i1 < mRow; i1++)
                for (int i2 = 0; i2 < mClm; i2++)
                {
                    // Byte n selects texture row n at v = th·n, always from u 0. For example, th
                    // 0.125 and n 3 give v 0.375. np must point to at least clm·row bytes.
                    setRect(j, i2 * mPW, i1 * mPH, mPW, mPH, 0, th * (*(np + j)), tw, th);
                    j++;
                }
        }
        public void setXY(float px, float py)
        {
            int i = 0;
            for (int i1 = 0; i1 < mRow; i1++)
                for (int i2 = 0; i2 < mClm; i2++)
                {
                    setRectPXYWH(i, px + i2 * mPW, py + i1 * mPH, mPW, mPH);
                    i++;
                }
        }
    }
}
