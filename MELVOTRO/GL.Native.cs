using System;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text;

namespace MELVOTRO
{
	/// <summary>
	/// The native half of GL: thin pass-throughs to the OpenGL entry points in Module1.
	/// </summary>
	public partial class GL
	{
		public const uint ARRAY_BUFFER = 0x8892;
		public const uint ELEMENT_ARRAY_BUFFER = 0x8893;
		public const uint STATIC_DRAW = 0x88E4;
		public const uint FLOAT = 0x1406;
		public const uint TRIANGLES = 4;
		public const uint UNSIGNED_SHORT = 0x1403;

		/// <summary>
		/// Texture filter values for texParameterFilter.
		/// </summary>
		public static class filter
		{
			public const int LINEAR = 0x2601;
			public const int NEAREST = 0x2600;
		}

		// The bindings IxtaDor.GL already has serve under MELVOTRO's names.

		/// <summary>
		/// The name comes without a terminator; IxtaDor's form adds the zero byte.
		/// </summary>
		public static int getAttribLocation(uint program, byte[] name)
		{
			return IxtaDor.GL.GetAttribLocation(program, name);
		}

		/// <summary>
		/// The name must already end with a zero byte.
		/// </summary>
		public static int getUniformLocation(uint program, byte[] name)
		{
			return IxtaDor.GL.GetUniformLocation(program, name);
		}

		public static void shaderSource(uint shader, byte[] source)
		{
			IxtaDor.GL.ShaderSource(shader, source);
		}

		/// <summary>
		/// Creates a shader of the given type, compiles it and attaches it to program. Returns
		/// null on success, or the compile log when compiling fails (nothing is attached then).
		/// </summary>
		public static unsafe string attachShaderSource(uint program, uint type, byte[] source)
		{
			uint shader = Module1.glCreateShader(type);
			GL.shaderSource(shader, source);
			Module1.glCompileShader(shader);
			int status = 0;
			Module1.glGetShaderiv(shader, UCL.GL.GL_COMPILE_STATUS, &status);
			if (status == 0)
			{
				int len = 0;
				Module1.glGetShaderiv(shader, UCL.GL.GL_INFO_LOG_LENGTH, &len);
				byte[] log = new byte[len + 1];
				fixed (byte* p = log)
				{
					Module1.glGetShaderInfoLog(shader, log.Length, &len, (sbyte*)p);
				}
				return Encoding.ASCII.GetString(log, 0, len);
			}
			Module1.glAttachShader(program, shader);
			return null;
		}

		public static void bufferSubData<T>(uint target, long offset, T[] data)
		{
			GCHandle h = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				unsafe
				{
					GL.bufferSubData(target, offset, Buffer.ByteLength(data), h.AddrOfPinnedObject().ToPointer());
				}
			}
			finally
			{
				h.Free();
			}
		}

		public static unsafe void bufferSubData(uint target, long offset, long size, void* data)
		{
			Module1.glBufferSubData(target, (nint)offset, (nint)size, data);
		}

		public static void bufferData<T>(uint target, T[] data, uint usage)
		{
			GCHandle h = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				unsafe
				{
					GL.bufferData(target, Buffer.ByteLength(data), h.AddrOfPinnedObject().ToPointer(), usage);
				}
			}
			finally
			{
				h.Free();
			}
		}

		/// <summary>
		/// A null data pointer only allocates size bytes.
		/// </summary>
		public static unsafe void bufferData(uint target, long size, void* data, uint usage)
		{
			Module1.glBufferData(target, (nint)size, data, usage);
		}

		public static uint createBuffer()
		{
			return IxtaDor.GL.CreateBuffer();
		}

		public static void bindBuffer(uint target, uint buffer)
		{
			IxtaDor.GL.BindBuffer(target, buffer);
		}

		public static void enableVertexAttribArray(int index)
		{
			Module1.glEnableVertexAttribArray((uint)index);
		}

		/// <summary>
		/// offset is a byte offset into the buffer bound to GL_ARRAY_BUFFER.
		/// </summary>
		public static unsafe void vertexAttribPointer(int index, int size, uint type, byte normalized, int stride, int offset)
		{
			Module1.glVertexAttribPointer((uint)index, size, type, normalized, stride, (void*)offset);
		}

		public static uint createTexture()
		{
			return IxtaDor.GL.CreateTexture();
		}

		public static uint createProgram()
		{
			return IxtaDor.GL.CreateProgram();
		}

		public static void linkProgram(uint program)
		{
			IxtaDor.GL.LinkProgram(program);
		}

		public static void useProgram(uint program)
		{
			IxtaDor.GL.UseProgram(program);
		}

		public static void uniform4fv(int location, int count, float[] v)
		{
			IxtaDor.GL.Uniform4fv(location, count, v);
		}

		public static unsafe void uniform4fv(int location, int count, float* v)
		{
			Module1.glUniform4fv(location, count, v);
		}

		/// <summary>
		/// The System.Numerics layout (row vectors, row-major) is the same 16 floats GL expects
		/// column-major, so the matrix is passed as it is.
		/// </summary>
		public static unsafe void uniformMatrix4fv(int location, int count, byte transpose, Matrix4x4 m)
		{
			Module1.glUniformMatrix4fv(location, count, transpose, &m.M11);
		}

		/// <summary>
		/// offset is a byte offset into the bound element buffer.
		/// </summary>
		public static unsafe void drawElements(uint mode, int count, uint type, int offset)
		{
			Module1.glDrawElements(mode, count, type, (void*)offset);
		}
	}
}
