/*
 * Draws a tiled background map that wraps around at its edges. The constructor lays out column ×
 * row quads in row-major order, each starting on the first texture cell, and setName or
 * setNameRect then pick a texture cell per map cell. addXY and setXY keep the scroll offset mX, mY
 * within one map span. draw renders the mesh four times, shifted back by one map width and height,
 * so a viewport running past the right or bottom edge shows the wrapped start. setViewport must be
 * called before draw, because the viewport size starts at zero.
 */
using System;

namespace MELVOTRO
{
//背景プリミティブ
//範囲で折り返し
//矩形:マス数(column,row),大きさ(width,height),テクスチャ分割数(texclm,texrow)
//ビューポート:ビューポートの位置、大きさ(vpX,vpY,vX,vY)

    public class BG : MELVOTRO.PrimitiveEx
    {
        private int mColumn;
        private int mRow;
        private float mWidth;
        private float mHeight;
        private int mTexClm;
        private int mTexRow;
        private int mVpX = 0;
        private int mVpY = 0;
        private int mVpWidth = 0;
        private int mVpHeight = 0;
        public float mX = 0;
        public float mY = 0;

        public BG(int column, int row, float width, float height, int texclm, int texrow, int texid)
        {
            mColumn = column;
            mRow = row;
            mWidth = width;
            mHeight = height;
            mTexClm = texclm;
            mTexRow = texrow;
            mTexID = texid;
            createBufTCN(true, false, false);
            bufferDataRect(column * row);

            int i, j, counter = 0;
            float ix = (float)1 / texclm;
            float iy = (float)1 / texrow;
            for (j = 0; j < row; j++)
                for (i = 0; i < column; i++)
                {
                    // Quad counter sits at (width·i, height·j), so map cell (x, y) is quad
                    // y·column + x, the index setName relies on.
                    setRect(counter, width * i, (float)height * j, width, height, 0, 0, ix, iy);
                    counter++;
                }
        }
        /// <summary>
        /// Wraps by subtracting or adding a single span, so a step must stay below one full map
        /// width or height.
        /// </summary>
        public void addXY(float x, float y) {
            mX += x;if (mX >= mColumn * mWidth) mX -= mColumn * mWidth; else if (mX < 0) mX += mColumn * mWidth;
            mY += y;if (mY >= mRow * mHeight) mY -= mRow * mHeight; else if (mY < 0) mY += mRow * mHeight;
        }
        public void setXY(float x, float y)
        {
            mX = x;if (mX >= mColumn * mWidth) mX -= mColumn * mWidth; else if (mX < 0) mX += mColumn * mWidth;
            mY = y;if (mY >= mRow * mHeight) mY -= mRow * mHeight; else if (mY < 0) mY += mRow * mHeight;
        }
        public void setViewport(int x, int y, int width, int height)
        {
            mVpX = x; mVpY = y; mVpWidth = width; mVpHeight = height;
        }
        public override void draw()
        {
            GLL.glViewport((int)(mVpX * GL.sVpScale), (int)(mVpY * GL.sVpScale), (int)(mVpWidth * GL.sVpScale), (int)(mVpHeight * GL.sVpScale));
            // The current matrix is saved and restored after the four passes, so primitives drawn
            // later keep their own projection.
            System.Numerics.Matrix4x4 wMat = GLL.sUniMat["mvpMatrix"];
            float y;
            GLL.uniformMatrixOrtho("mvpMatrix", mX, mVpWidth + mX, mVpHeight + mY, mY, -128.0f, 127.0f);
            base.draw();
            // Moving the left edge back by one map width draws a copy just right of the first.
            // With 32 columns of 8 (span 256), mX 200 and a viewport 100 wide, the first pass
            // shows world x 200–256 and this pass fills screen x 56–100 from world x 0.
            float x = mX - mColumn * mWidth;
            GLL.uniformMatrixOrtho("mvpMatrix", x, mVpWidth + x, mVpHeight + mY, mY, -128.0f, 127.0f);
            base.draw();
            y = mY - mRow * mHeight;
            GLL.uniformMatrixOrtho("mvpMatrix", mX, mVpWidth + mX, mVpHeight + y, y, -128.0f, 127.0f);
            base.draw();
            GLL.uniformMatrixOrtho("mvpMatrix", x, mVpWidth + x, mVpHeight + y, y, -128.0f, 127.0f);
            base.draw();
            GLL.uniformMatrix4fv("mvpMatrix", wMat);
            GL.viewport();
            GC.KeepAlive(this);
        }
        public void setName(int x,int y, int ti)
        {
            float ix = (float)1 / mTexClm;
            float iy = (float)1 / mTexRow; 
            // Tile ti is read row-major from the texture grid. With texclm 4, ti 6 gives cell
            // column 2, row 1, so u is 0.5 and v is iy.
            setRectTXYWH(y * mColumn + x, ix * (ti % mTexClm), iy * (ti / mTexClm), ix, iy);
        }
        public void setNameRect(int x,int y, int width, int height, int ti)
        {
            int x2, y2;
            for (y2 = 0; y2 < height; y2++)
                  for (x2 = 0; x2 < width; x2++) setName(x+x2, y + y2, ti);
        }
    }
}
