/*
 * Shows one cell of a TexTile on a textured rect. Any change to mCIdx, mCClm or mCRow reapplies
 * the texture coordinates through TexTile.setTexCoord.
 */
namespace IxtaDor
{
    public class Sprite : Control
    {
        private TexTile mTexTile;
        private int mCIdx;
        private int mCClm;
        private int mCRow;
        public Sprite(float width, float height, TexTile textile, int cidx,
                        int cclm, int crow)
            : base()
        {
            mPri = Primitive.CreateRect(GU.Format.T2F_V3F);
            setWH(width, height);
            mTexTile = textile;
            mCClm = cclm;
            mCRow = crow;
            // setCIdx runs last so that the texture coordinates are computed with the TexTile and
            // both other values already set.
            setCIdx(cidx);
        }
        public int getCIdx()
        {
            return mCIdx;
        }
        public void setCClm(int val)
        {
            mCClm = val;
            setTexCoord();
        }
        public void setCIdx(int cidx)
        {
            mCIdx = cidx;
            setTexCoord();
        }
        public void setCRow(int val)
        {
            mCRow = val;
            setTexCoord();
        }
        private void setTexCoord()
        {
            mTexTile.setTexCoord(mPri, mCIdx, mCClm, mCRow);
        }
    }
}
