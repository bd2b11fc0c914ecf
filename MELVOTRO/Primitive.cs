/*
 * The base of all drawn shapes: a set of OpenGL buffers holding mCount rectangles, each drawn as
 * two triangles from six 16-bit indices. Setup runs createBufTCN to create the buffers, then
 * bufferDataRect to size them. draw binds the texture and each present buffer, points its
 * attribute at it and issues glDrawElements. Attribute locations are static and read from
 * GLL.sProg, so every primitive shares them and they must be enabled once the program is current.
 * A buffer id of 0 means that attribute is absent. mPX, mPY, mPW and mPH hold the on-screen
 * rectangle used for hit tests and moves.
 */
using System.Runtime.InteropServices;

namespace MELVOTRO
{
	public partial class Primitive
	{
		public static int sAtrClr;
		public static int sAtrNor;
		public static int sAtrPos;
		public static int sAtrTex;

		public int mCount = 0;
		public uint mBufClr = 0;
		public uint mBufInd = 0;
		public uint mBufNor = 0;
		public uint mBufPos = 0;
		public uint mBufTex = 0;
		public int mTexID = 0;
		public float mPX = 0.0f;
		public float mPY = 0.0f;
		public float mPW = 0.0f;
		public float mPH = 0.0f;

		public static int EnableAtrClr(string name)
		{
			// This needs a linked program in GLL.sProg. The location stays enabled as a vertex
			// attribute array for all later draws.
			Primitive.sAtrClr = GL.getAttribLocation(GLL.sProg, name);
			GL.enableVertexAttribArray(Primitive.sAtrClr);
			return Primitive.sAtrClr;
		}

		public static int EnableAtrPos(string name)
		{
			Primitive.sAtrPos = GL.getAttribLocation(GLL.sProg, name);
			GL.enableVertexAttribArray(Primitive.sAtrPos);
			return Primitive.sAtrPos;
		}

		public static int EnableAtrTex(string name)
		{
			Primitive.sAtrTex = GL.getAttribLocation(GLL.sProg, name);
			GL.enableVertexAttribArray(Primitive.sAtrTex);
			return Primitive.sAtrTex;
		}

		public static void VertexAttribPointerClr()
		{
			// Each vertex has four unsigned bytes, normalized to 0..1 (255 becomes 1.0).
			GL.vertexAttribPointer(Primitive.sAtrClr, 4, UCL.GL.GL_UNSIGNED_BYTE, 1, 0, 0);
		}

		public static void VertexAttribPointerNor()
		{
			GL.vertexAttribPointer(Primitive.sAtrNor, 3, UCL.GL.GL_FLOAT, 1, 0, 0);
		}

		public static void VertexAttribPointerPos()
		{
			// Stride 0 and offset 0 mean tightly packed data from the start of whichever
			// GL_ARRAY_BUFFER is bound, so the matching buffer must be bound first.
			GL.vertexAttribPointer(Primitive.sAtrPos, 3, UCL.GL.GL_FLOAT, 0, 0, 0);
		}

		public static void VertexAttribPointerTex()
		{
			GL.vertexAttribPointer(Primitive.sAtrTex, 2, UCL.GL.GL_FLOAT, 0, 0, 0);
		}

		public void bindBufferInd()
		{
			GL.bindBuffer(UCL.GL.GL_ELEMENT_ARRAY_BUFFER, this.mBufInd);
		}

		public void bindBufferClr()
		{
			GL.bindBuffer(UCL.GL.GL_ARRAY_BUFFER, this.mBufClr);
		}

		public void bindBufferNor()
		{
			GL.bindBuffer(UCL.GL.GL_ARRAY_BUFFER, this.mBufNor);
		}

		public void bindBufferPos()
		{
			GL.bindBuffer(UCL.GL.GL_ARRAY_BUFFER, this.mBufPos);
		}

		public void bindBufferTex()
		{
			GL.bindBuffer(UCL.GL.GL_ARRAY_BUFFER, this.mBufTex);
		}

		public unsafe void bufferDataArray(long size)
		{
			GL.bufferData(UCL.GL.GL_ARRAY_BUFFER, size, null, UCL.GL.GL_STATIC_DRAW);
		}

		public unsafe void bufferDataElement(long size)
		{
			GL.bufferData(UCL.GL.GL_ELEMENT_ARRAY_BUFFER, size, null, UCL.GL.GL_STATIC_DRAW);
		}

		public void bufferDataRect(int num)
		{
			// This only allocates: null data reserves storage. Sizes per rectangle: positions 48
			// bytes (4 vertices × 3 floats × 4 bytes), indices 12 (6 × 2 bytes), colors 16 (4 × 4
			// bytes), normals 48, texture coordinates 32 (4 × 2 floats × 4 bytes).
			this.mCount = num;
			this.bindBufferPos();
			this.bufferDataArray(num * 12 * 4);
			Primitive.VertexAttribPointerPos();
			this.bindBufferInd();
			this.bufferDataElement(num * 6 * 2);
			// Optional buffers exist only if createBufTCN created them, so it must run before this
			// method.
			if ((this.mBufClr != 0))
			{
				this.bindBufferClr();
				this.bufferDataArray(num * 4 * 4);
				Primitive.VertexAttribPointerClr();
			}
			if ((this.mBufNor != 0))
			{
				this.bindBufferNor();
				this.bufferDataArray(num * 12 * 4);
				Primitive.VertexAttribPointerNor();
			}
			if ((this.mBufTex != 0))
			{
				this.bindBufferTex();
				this.bufferDataArray(num * 8 * 4);
				Primitive.VertexAttribPointerTex();
			}
		}

		public byte contains(float x, float y)
		{
			byte ret;
			// Strict comparisons exclude the edges: with mPX 10 and mPW 20, x = 15 gives 1, but x
			// = 10 or x = 30 gives 0.
			if (((((this.mPX < x) &&
				(x < ((double)this.mPX + this.mPW))) &&
				(this.mPY < y)) &&
				(y < ((double)this.mPY + this.mPH))))
			{
				ret = 1;
			}
			else
			{
				ret = 0;
			}
			return ret;
		}

		public void createBufTCN(
			[MarshalAs(UnmanagedType.U1)]
		bool tex, 
			[MarshalAs(UnmanagedType.U1)]
		bool clr, 
			[MarshalAs(UnmanagedType.U1)]
		bool nor)
		{
			// The position and index buffers are always created; the flags add color, normal and
			// texture buffers.
			this.mBufPos = GL.createBuffer();
			this.mBufInd = GL.createBuffer();
			if (clr)
			{
				this.mBufClr = GL.createBuffer();
			}
			if (nor)
			{
				this.mBufNor = GL.createBuffer();
			}
			if (tex)
			{
				this.mBufTex = GL.createBuffer();
			}
		}

		public virtual void draw()
		{
			if ((this.mTexID != 0))
			{
				// Binding is skipped when no texture id is set, and Texture.Bind itself skips
				// rebinding the same id.
				Texture.Bind(this.mTexID);
			}
			if ((this.mBufClr != 0))
			{
				this.bindBufferClr();
				Primitive.VertexAttribPointerClr();
			}
			if ((this.mBufNor != 0))
			{
				this.bindBufferNor();
				Primitive.VertexAttribPointerNor();
			}
			if ((this.mBufTex != 0))
			{
				this.bindBufferTex();
				Primitive.VertexAttribPointerTex();
			}
			// Each pointer call follows its own bindBuffer because vertexAttribPointer captures
			// the buffer bound at that moment.
			this.bindBufferPos();
			Primitive.VertexAttribPointerPos();
			// glDrawElements reads indices from the bound element buffer at offset 0, given by the
			// null pointer.
			this.bindBufferInd();
			this.drawElements();
		}

		public unsafe void drawElements()
		{
			// Six indices are drawn per rectangle, so mCount 3 draws 18. GL_UNSIGNED_SHORT limits
			// vertex indices to 65535.
			Module1.glDrawElements(UCL.GL.GL_TRIANGLES, this.mCount * 6, UCL.GL.GL_UNSIGNED_SHORT, null);
		}

		public void move(float dx, float dy)
		{
			// Every rectangle index gets the same target, (mPX + dx, mPY + dy), with the stored
			// mPW and mPH.
			int i = 0;
			while ((i < this.mCount))
			{
				this.setRectPXY(i, (float)((double)this.mPX + dx), (float)((double)this.mPY + dy));
				i++;
			}
		}

		public void setRectPXY(int idx, float px, float py)
		{
			this.setRectPXYWH(idx, px, py, this.mPW, this.mPH);
		}
	}
}
