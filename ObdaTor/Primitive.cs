/*
 * Manages the GL buffer objects of one indexed mesh. mBuf holds one buffer name per slot
 * (texcoord, color, normal, position, indices), indexed by the static slot constants, and
 * BUFFER_TARGET gives each slot its GL target. Buffers are created through TUGL, either from an
 * array or by size, and bufferData or bufferSubData later refill them, binding the slot's buffer
 * first. draw binds the vertex slots that an Attrib mask selects, then draws mCInd indices.
 * Dispose deletes every nonzero buffer and resets its slot to zero.
 */
using System;

namespace ObdaTor {

	public class Primitive : IDisposable {

		public static int TEXCOORD=0;
		public static int COLOR=1;
		public static int NORMAL=2;
		public static int POSITION=3;
		public static int INDICES=4;
		public static int TYPE_MAX=5;
		/// <summary>
		/// Entries follow the slot constants: the four vertex slots use ARRAY_BUFFER and slot 4
		/// (INDICES) uses ELEMENT_ARRAY_BUFFER.
		/// </summary>
		public static uint[] BUFFER_TARGET=new uint[5]{ GL.ARRAY_BUFFER, GL.ARRAY_BUFFER, GL.ARRAY_BUFFER, GL.ARRAY_BUFFER, GL.ELEMENT_ARRAY_BUFFER };
		/// <summary>
		/// Five entries, one per slot; a value of 0 means the slot has no buffer, which
		/// releaseBuffer relies on.
		/// </summary>
		public uint[] mBuf = new uint[INDICES+1];

		/// <summary>
		/// Number of indices drawElements reads; set only by CreatePrimitive and
		/// createBufferIndices, e.g. 36 for a cube of 12 triangles.
		/// </summary>
		public int mCInd;
		public uint mMode = GL.TRIANGLES;

		private void destructor() {
			finalizer();
		}

		private void finalizer() {
			releaseBuffer();
		}
		
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing) {
			if(disposing)
				destructor();
			else
				finalizer();
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Normals are derived from pos and ind, and the TEXCOORD slot stays 0, so no texture
		/// coordinates are bound for this primitive.
		/// </summary>
		public static Primitive CreatePrimitive(uint[] clr, float[] pos, ushort[] ind) {
			Primitive pr=null;
			pr=new Primitive();
			float[] nor=TUGL.CreateNormal(pos, ind);
			pr.mBuf[COLOR]=TUGL.CreateBufferData(GL.ARRAY_BUFFER, clr, GL.STATIC_DRAW);
			pr.mBuf[NORMAL]=TUGL.CreateBufferData(GL.ARRAY_BUFFER, nor, GL.STATIC_DRAW);
			pr.mBuf[POSITION]=TUGL.CreateBufferData(GL.ARRAY_BUFFER, pos, GL.STATIC_DRAW);
			pr.mBuf[INDICES]=TUGL.CreateBufferData(GL.ELEMENT_ARRAY_BUFFER, ind, GL.STATIC_DRAW);
			pr.mCInd=ind.Length;
			return pr;
		}	

		/// <summary>
		/// mvp[i] is uploaded to loc before pri[i] is drawn, so mvp needs at least as many matrices
		/// as pri has entries.
		/// </summary>
		public static void DrawLocation(Primitive[] pri, Attrib atr, int loc, float[][] mvp) {
			for(int i=0; i<pri.Length; ++i) {
				GL.UniformMatrix4fv(loc, 1, 0, mvp[i]);
				pri[i].draw(atr);
			}
		}

		public Primitive() {
		}

		/// <summary>
		/// The bind comes first because BufferData acts on whatever buffer is bound to the target.
		/// </summary>
		public virtual void bufferData<T>(int bt, T[] data, uint usage) {
			GL.BindBuffer(BUFFER_TARGET[bt], mBuf[bt]);
			GL.BufferData(BUFFER_TARGET[bt], data, usage);
		}

		public void bufferData<T>(int bt, T[] data) {
			bufferData(bt, data, GL.STATIC_DRAW);
		}

		public void bufferSubColor<T>(ulong offset, T[] data) {
			bufferSubData(COLOR, offset, data);
		}

		public virtual void bufferSubData<T>(int bt, ulong offset, T[] data) {
			GL.BindBuffer(BUFFER_TARGET[bt], mBuf[bt]);
			GL.BufferSubData(BUFFER_TARGET[bt], (long)offset, data);
		}

		public void bufferSubNormal<T>(ulong offset, T[] data) {
			bufferSubData(NORMAL, offset, data);
		}

		public void bufferSubPosition<T>(ulong offset, T[] data) {
			bufferSubData(POSITION, offset, data);
		}

		public void bufferSubTexCoord<T>(ulong offset, T[] data) {
			bufferSubData(TEXCOORD, offset, data);
		}

		/// <summary>
		/// The size is narrowed to int before TUGL.CreateBuffer receives it.
		/// </summary>
		public virtual void createBuffer(int bt, uint target, ulong size, uint usage) {
			mBuf[bt]=TUGL.CreateBuffer(target, (int)size, usage);
		}

		public void createBuffer(int bt, uint target, ulong size) {
			createBuffer(bt, target, size, GL.STATIC_DRAW);
		}

		public void createBufferColor<T>(T[] data, uint usage) {
			createBufferData(COLOR, data, usage);
		}

		public void createBufferColor<T>(T[] data) {
			createBufferColor(data, GL.STATIC_DRAW);
		}

		public void createBufferColor(ulong size, uint usage) {
			createBuffer(COLOR, GL.ARRAY_BUFFER, size, usage);
		}

		public void createBufferColor(ulong size) {
			createBufferColor(size, GL.STATIC_DRAW);
		}

		public virtual void createBufferData<T>(int bt, T[] data, uint usage) {
			mBuf[bt]=TUGL.CreateBufferData<T>(BUFFER_TARGET[bt], data, usage);
		}

		public void createBufferData<T>(int bt, T[] data) {
			createBufferData(bt, data, GL.STATIC_DRAW);
		}

		public void createBufferIndices<T>(T[] data, uint usage) {
			createBufferData(INDICES, data, usage);
			// Stores the element count, not a byte size.
			mCInd=data.Length;
		}

		public void createBufferIndices<T>(T[] data) {
			createBufferIndices(data, GL.STATIC_DRAW);
		}

		public void createBufferNormal<T>(T[] data, uint usage) {
			createBufferData(NORMAL, data, usage);
		}

		public void createBufferNormal<T>(T[] data) {
			createBufferNormal(data, GL.STATIC_DRAW);
		}

		public void createBufferPosition<T>(T[] data, uint usage) {
			createBufferData(POSITION, data, usage);
		}

		public void createBufferPosition<T>(T[] data) {
			createBufferPosition(data, GL.STATIC_DRAW);
		}

		public void createBufferTexCoord<T>(T[] data, uint usage) {
			createBufferData(TEXCOORD, data, usage);
		}

		public void createBufferTexCoord<T>(T[] data) {
			createBufferTexCoord(data, GL.STATIC_DRAW);
		}

		public void createBufferTexCoord(ulong size, uint usage) {
			createBuffer(TEXCOORD, GL.ARRAY_BUFFER, size, usage);
		}

		public void createBufferTexCoord(ulong size) {
			createBufferTexCoord(size, GL.STATIC_DRAW);
		}

		/// <summary>
		/// Bits 0 to 3 of mPNCT pick slots by index; for mask 14 (binary 1110), color, normal and
		/// position are bound and texcoord is skipped.
		/// </summary>
		public virtual void draw(Attrib atr) {
			for(int i=0; i<INDICES; ++i)	if((atr.mPNCT&(1<<i))!=0) {
				GL.BindBuffer(GL.ARRAY_BUFFER, mBuf[i]);
				atr.enableVertex(i);
			}
			GL.BindBuffer(GL.ELEMENT_ARRAY_BUFFER, mBuf[INDICES]);
			// Indices are read as unsigned short from offset 0, so the index buffer must hold
			// ushort values.
			GL.DrawElements(mMode, mCInd, GL.UNSIGNED_SHORT, 0);
		}

		public void releaseBuffer() {
			// Zeroing after deletion makes a second call do nothing.
			for(int i=0; i<TYPE_MAX; ++i)	if(mBuf[i]!=0) {
				TUGL.DeleteBuffer(mBuf[i]);
				mBuf[i]=0;
			}
		}
	}
}
