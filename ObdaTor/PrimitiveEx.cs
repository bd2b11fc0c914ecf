/*
 * Keeps a CPU copy of each vertex attribute and of the index list, one slot per buffer type in
 * mData, and records in dg which slots must go to the GPU. Shape builders and setters write the
 * slots through setData, which flags a slot 2 when its buffer is new or resized and 1 when it
 * changed in place. rotateZ, scale and translate rewrite the position array returned by ary() and
 * set bit 1. draw creates GPU buffers for flagged slots that have none and re-uploads the other
 * flagged slots before the base draw. add merges another primitive by appending each slot and
 * rebasing the appended indices.
 */
using System;
using System.Runtime.InteropServices;
using Numerics = System.Numerics;

namespace ObdaTor {
	public partial class PrimitiveEx : Primitive {
		/// <summary>
		/// Indexed by buffer-type constants such as POSITION and INDICES; a slot is null until
		/// something sets it.
		/// </summary>
		protected ArrayBuffer[] mData = new ArrayBuffer[TYPE_MAX];

		/// <summary>
		/// Upload flag per slot: 0 nothing pending, 1 contents changed, 2 buffer new or resized;
		/// draw acts on any nonzero value.
		/// </summary>
		protected byte[] dg = new byte[TYPE_MAX];

		/// <summary>
		/// The cast through object lets the generic method return the array; if T does not match
		/// the returned array type, it throws InvalidCastException at run time.
		/// </summary>
		public static T[] CreateNormal<T>(ArrayBuffer pos, ArrayBuffer ind)
		{
			return (T[]) (object) TUGL.CreateNormal((float[]) pos.ary(), (ushort[]) ind.ary());
		}

		/// <summary>
		/// Same corner order as RectZ, with 2 floats per vertex instead of 3.
		/// </summary>
		public static float[] Rect2(float x, float y, float width, float height)
		{
			return new float[] {
				x, y,
				x + width, y,
				x, y + height,
				x + width, y + height
			};
		}

		/// <summary>
		/// Four vertices of 3 floats: bottom-left, bottom-right, top-left, top-right for a positive
		/// height. This is the order the index list 0,1,2,2,1,3 expects for two triangles.
		/// </summary>
		public static float[] RectZ(float x, float y, float z, float width, float height)
		{
			return new float[] {
				x, y, z,
				x + width, y, z,
				x, y + height, z,
				x + width, y + height, z
			};
		}

		/// <summary>
		/// Six faces of four vertices each (24 vertices, 72 floats). Every face uses RectZ's corner
		/// order, so createRectangler can repeat one quad index pattern per face.
		/// </summary>
		public static float[] Rectangler(float x, float y, float z, float lx, float ly, float lz)
		{
			return new float[] {
				x, y, z + lz,
				x + lx, y, z + lz,
				x, y + ly, z + lz,
				x + lx, y + ly, z + lz,

				x, y, z + lz,
				x, y + ly, z + lz,
				x, y, z,
				x, y + ly, z,

				x, y + ly, z + lz,
				x + lx, y + ly, z + lz,
				x, y + ly, z,
				x + lx, y + ly, z,

				x + lx, y + ly, z + lz,
				x + lx, y, z + lz,
				x + lx, y + ly, z,
				x + lx, y, z,

				x + lx, y, z + lz,
				x, y, z + lz,
				x + lx, y, z,
				x, y, z,

				x, y, z,
				x, y + ly, z,
				x + lx, y, z,
				x + lx, y + ly, z};
		}

		/// <summary>
		/// The vertex count and index start are read before merging because they must describe this
		/// primitive alone. With one rectangle here (4 vertices, 6 indices), a second rectangle's
		/// indices 0..3 are appended from position 6 and become 4..7.
		/// </summary>
		public void add(PrimitiveEx p)
		{
			int i, vertexCount = 0;
			if (mData[POSITION] != null) vertexCount = mData[POSITION].length / 3;
			int indexStart = 0;
			if (mData[INDICES] != null) indexStart = mData[INDICES].length;

			// When a slot here is still null, addData stores the other primitive's buffer object
			// itself rather than a copy. Indices are merged last, after the positions.
			addData(TEXCOORD, p);
			addData(COLOR, p);
			addData(NORMAL, p);
			addData(POSITION, p);
			addData(INDICES, p);
			int bt = INDICES;
			// mCInd becomes the merged index count; only the appended range is rebased before the
			// indices are uploaded.
			this.mCInd = mData[bt].length;
			ushort[] ind = (ushort[]) mData[bt].ary();
			for (i = indexStart; i < mCInd; i++) {
				ind[i] = (ushort) (ind[i] + vertexCount);
			}

			this.bufferData(bt);
		}

		public void addData(int bt, ArrayBuffer a)
		{
			if (this.mData[bt] == null) {
				this.mData[bt] = a;
			}
			else {
				mData[bt].add(a);
				this.bufferData(bt);
			}
		}

		public void addData(int bt, PrimitiveEx p)
		{
			this.addData(bt, p.mData[bt]);
		}

		/// <summary>
		/// Calls clone() on every slot, so a null slot throws NullReferenceException. Positions and
		/// indices are always flagged 2 so draw creates their GPU buffers; the other types are
		/// flagged only when non-empty.
		/// </summary>
		public PrimitiveEx clone()
		{
			PrimitiveEx p = null;
			p = new PrimitiveEx();
			int bt;
			for (bt = 0; bt < TYPE_MAX; bt++) {
				p.mData[bt] = mData[bt].clone();
			}

			p.mCInd = mCInd;
			p.dg[POSITION] = 2;
			p.dg[INDICES] = 2;
			if (p.mData[TEXCOORD].length != 0) {
				p.dg[TEXCOORD] = 2;
			}

			if (p.mData[COLOR].length != 0) {
				p.dg[COLOR] = 2;
			}

			if (p.mData[NORMAL].length != 0) {
				p.dg[NORMAL] = 2;
			}

			return p;
		}

		public void addBufferData<T>(int bt, T[] data)
		{
			return;
		}

		public override void bufferData<T>(int bt, T[] data, uint usage)
		{
			this.setDataType<T>(bt, data);
			base.bufferData<T>(bt, data, usage);
		}

		/// <summary>
		/// setDataType replaces mData[bt] with data.clone() before the upload, so the slot
		/// afterwards holds the clone, not the argument.
		/// </summary>
		public void bufferData(int bt, ArrayBuffer data, uint usage)
		{
			setDataType(bt, data);
			GX.BufferData(Primitive.BUFFER_TARGET[bt], mBuf[bt], data, usage);
		}

		public void bufferData(int bt, ArrayBuffer data)
		{
			this.bufferData(bt, data, GL.STATIC_DRAW);
		}

		public void bufferData(int bt)
		{
			this.bufferData(bt, this.mData[bt]);
		}

		/// <summary>
		/// The offset is in bytes but the CPU copy is indexed in elements. Floats written at byte
		/// offset 16 land at element 4.
		/// </summary>
		public override void bufferSubData<T>(int bt, ulong offset, T[] data)
		{
			ArrayBuffer buf = null;
			buf = TypedArray.From(data);
			this.mData[bt].set(buf, (int) (offset / (ulong) buf.BYTES_PER_ELEMENT));
			base.bufferSubData<T>(bt, offset, data);
		}

		public override void createBufferData<T>(int bt, T[] data, uint usage)
		{
			this.setDataType<T>(bt, data);
			base.createBufferData(bt, data, usage);
		}

		public void createBufferData(int bt, uint usage)
		{
			// Stores the new GPU buffer handle in mBuf; a handle of 0 is what draw treats as not
			// yet created.
			this.mBuf[bt] = GX.CreateBufferData(Primitive.BUFFER_TARGET[bt], this.mData[bt], usage);
		}

		public void createBufferData(int bt)
		{
			this.createBufferData(bt, GL.STATIC_DRAW);
		}

		public void createBufferColor()
		{
			createColor();
			createBufferColor((ulong) (this.mData[COLOR].byteLength));
		}

		public void createBuffer<T>(int bt, int len)
		{
			this.mData[bt] = new TypedArrayBuffer<T>(len);
		}

		public void createColor()
		{
			// One uint per vertex, since positions hold 3 floats per vertex.
			this.createBuffer<uint>(COLOR, this.mData[POSITION].length / 3);
		}

		public void createTexCoord()
		{
			// Two floats per vertex: 12 position floats (4 vertices) give 8 texture-coordinate
			// floats.
			this.createBuffer<float>(TEXCOORD, this.mData[POSITION].length / 3 * 2);
		}

		public void createNormal()
		{
			this.setData(NORMAL, CreateNormal<float>(this.mData[POSITION], this.mData[INDICES]));
		}

		public void createBufferTexCoord()
		{
			this.createTexCoord();
			// Byte size is vertices × 2 floats × 4 bytes; 4 vertices give 32.
			this.createBufferTexCoord((ulong) (this.mData[POSITION].length / 3 * 8));
		}

		/// <summary>
		/// Bit 1 of pnct adds texture coordinates and bit 2 adds colors; positions and indices are
		/// always set. rev flips the rectangle vertically in both texture V and geometry.
		/// </summary>
		public void createRectZ(float x, float y, float z, float width, float height, byte pnct, [MarshalAs(UnmanagedType.U1)] bool rev)
		{
			ushort[] ind = null;
			float v1;
			float v2;
			uint[] cl = null;
			ind = null;
			if ((pnct & 1) != 0) {
				v2 = 0.0f;
				v1 = 1.0f;
				// With rev, V runs from 1 down to 0 (start 1, extent -1) instead of from 0 up to
				// 1.
				if (rev) {
					v2 = 1.0f;
					v1 = -1.0f;
				}

				this.setData(TEXCOORD, PrimitiveEx.Rect2(0.0f, v2, 1.0f, v1));
			}

			if ((pnct & 2) != 0) {
				// Four colors with all bits set, one per vertex.
				cl = new uint[4] {uint.MaxValue, uint.MaxValue, uint.MaxValue, uint.MaxValue};
				this.setData<uint>(COLOR, cl);
			}

			// Moving y to the top edge and negating height keeps the same area but swaps the
			// vertex rows. y=0, height=2 puts vertices 0 and 1 at y=2 and vertices 2 and 3 at y=0.
			if (rev) {
				y = y + (height);
				height = -height;
			}

			this.setData(POSITION, PrimitiveEx.RectZ(x, y, z, width, height));
			ind = new ushort[] {0, 1, 2, 2, 1, 3};
			this.setData(INDICES, ind);
			this.mCInd = ind.Length;
		}

		public void createRectZ(float x, float y, float z, float width, float height, byte pnct)
		{
			createRectZ(x, y, z, width, height, pnct, false);
		}

		public void createRectZ(float x, float y, float z, float width, float height)
		{
			// pnct 8 has bits 1 and 2 clear, so only positions and indices are created.
			this.createRectZ(x, y, z, width, height, 8);
		}

		public void createRectangler(float x, float y, float z, float lx, float ly, float lz)
		{
			int i;
			ushort[] ind = null;
			this.setData(POSITION, PrimitiveEx.Rectangler(x, y, z, lx, ly, lz));
			ind = new ushort[36];
			// Face i uses vertices i*4..i*4+3, so face 1 yields 4,5,6,6,5,7. setData then sets
			// mCInd to 36.
			for (i = 0; i < 6; i++) {
				ind[i * 6 + 0] = (ushort) (i * 4);
				ind[i * 6 + 1] = (ushort) (i * 4 + 1);
				ind[i * 6 + 2] = (ushort) (i * 4 + 2);
				ind[i * 6 + 3] = (ushort) (i * 4 + 2);
				ind[i * 6 + 4] = (ushort) (i * 4 + 1);
				ind[i * 6 + 5] = (ushort) (i * 4 + 3);
			}

			this.setData(INDICES, ind);
		}

		public override void draw(Attrib atr)
		{
			int i;
			for (i = 0; i < TYPE_MAX; i++) {
				if (dg[i] == 0) continue;
				// A zero handle means no GPU buffer exists yet, so one is created from the CPU
				// copy and the flag cleared. Otherwise the whole slot is uploaded again with
				// BufferData.
				if (mBuf[i] == 0) {
					mBuf[i] = GX.CreateBufferData(Primitive.BUFFER_TARGET[i], mData[i], GL.STATIC_DRAW);
					dg[i] = 0;
					continue;
				}

				GX.BufferData(Primitive.BUFFER_TARGET[i], mBuf[i], mData[i], GL.STATIC_DRAW);
			}

			base.draw(atr);
		}

		/// <summary>
		/// Rewrites positions only; texture coordinates, colors and indices keep their earlier
		/// values, so rev here flips geometry alone.
		/// </summary>
		public void renewRectZ(float x, float y, float z, float width, float height, [MarshalAs(UnmanagedType.U1)] bool rev)
		{
			if (rev) {
				y = y + (height);
				height = -height;
			}

			this.setData(POSITION, PrimitiveEx.RectZ(x, y, z, width, height));
		}

		public void renewRectZ(float x, float y, float z, float width, float height)
		{
			this.renewRectZ(x, y, z, width, height, false);
		}

		public void rotateZ(float ar)
		{
			int p;
			float[] buf = null;
			Numerics.Vector3 v;
			// ar is in units of π radians: 0.5 turns (1,0,0) into (0,1,0), rotating about the
			// origin.
			Numerics.Matrix4x4 m = Numerics.Matrix4x4.CreateRotationZ((float) (ar * Math.PI));
			buf = (float[]) (mData[POSITION].ary());
			for (p = 0; p < buf.Length; p = p + 3) {
				v = new Numerics.Vector3(buf[p], buf[p + 1], buf[p + 2]);
				Numerics.Vector3 t = Numerics.Vector3.Transform(v, m);
				buf[p + 0] = t.X;
				buf[p + 1] = t.Y;
				buf[p + 2] = t.Z;
			}

			// The OR keeps a pending 2 (new or resized) instead of lowering it to 1.
			dg[POSITION] = (byte) (dg[POSITION] | 1);
		}

		public void setColor(uint[] data, int offset)
		{
			this.setData(COLOR, data, offset);
		}

		public void setColor(uint[] data)
		{
			this.setColor(data, 0);
		}

		public void setColorAll(uint abgr)
		{
			int p;
			uint[] ary = null;
			// One color per vertex, sized from the current positions.
			ary = new uint[this.mData[POSITION].length / 3];
			for (p = 0; p < ary.Length; p = p + 1) {
				ary[p] = abgr;
			}

			this.setData(COLOR, ary);
		}

		public void setIndices(ushort[] data, int offset)
		{
			this.setData(INDICES, data, offset);
		}

		public void setIndices(ushort[] data)
		{
			this.setIndices(data, 0);
		}

		/// <summary>
		/// mCInd takes data.Length whatever the offset. A null slot gets a new buffer (flag 2). A
		/// slot shorter than offset + data.Length is resized first (flag 2), so length 12 with
		/// offset 8 and 8 items grows to 16. Otherwise data is written in place (flag 1).
		/// </summary>
		public void setData<T>(int bt, T[] data, int offset)
		{
			if (bt == INDICES) this.mCInd = data.Length;
			if (this.mData[bt] == null) {
				this.mData[bt] = new TypedArrayBuffer<T>(data);
				dg[bt] = 2;
			}
			else if (mData[bt].length < offset + data.Length) {
				this.mData[bt].resize(offset + data.Length);
				this.mData[bt].set(data, offset);
				dg[bt] = 2;
			}
			else {
				this.mData[bt].set(data, offset);
				dg[bt] = 1;
			}
		}

		public void setData<T>(int bt, T[] data)
		{
			this.setData(bt, data, 0);
		}

		public void setDataType(int bt, ArrayBuffer data)
		{
			mData[bt] = data.clone();
		}

		public void setNormal(float[] data, int offset)
		{
			this.setData(NORMAL, data, offset);
		}

		public void setNormal(float[] data)
		{
			this.setNormal(data, 0);
		}

		public void setPosition(float[] data, int offset)
		{
			this.setData(POSITION, data, offset);
		}

		public void setPosition(float[] data)
		{
			this.setPosition(data, 0);
		}

		public void setTexCoord(float[] data, int offset)
		{
			this.setData(TEXCOORD, data, offset);
		}

		public void setTexCoord(float[] data)
		{
			this.setTexCoord(data, 0);
		}

		/// <summary>
		/// Scales each vertex about the origin, not about the shape's center.
		/// </summary>
		public void scale(float x, float y, float z)
		{
			int p;
			float[] vtx = null;
			vtx = (float[]) (mData[POSITION].ary());
			for (p = 0; p < vtx.Length; p = p + 3) {
				vtx[p + 0] = (vtx[p + 0] * x);
				vtx[p + 1] = (vtx[p + 1] * y);
				vtx[p + 2] = (vtx[p + 2] * z);
			}

			dg[POSITION] = (byte) (dg[POSITION] | 1);
		}

		public void scale(float x, float y)
		{
			this.scale(x, y, 1.0f);
		}

		public void translate(float x, float y, float z)
		{
			int p;
			float[] vtx = null;
			vtx = (float[]) (mData[POSITION].ary());
			for (p = 0; p < vtx.Length; p = p + 3) {
				vtx[p + 0] = (vtx[p + 0] + x);
				vtx[p + 1] = (vtx[p + 1] + y);
				vtx[p + 2] = (vtx[p + 2] + z);
			}

			dg[POSITION] = (byte) (dg[POSITION] | 1);
		}
	}
}
