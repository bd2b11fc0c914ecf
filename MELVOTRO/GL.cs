/*
 * A thin static layer over native OpenGL calls and System.Numerics matrix helpers. String
 * arguments become ASCII byte arrays before they reach the byte-array overloads. Buffer and
 * texture helpers fix the target as the array buffer, the element buffer or the 2D texture. Matrix
 * helpers build a Matrix4x4 and flatten it into a 16-element float array. Texture uploads lock a
 * Bitmap read-only, pass its pixel pointer to the native call as BGRA bytes, and unlock it
 * afterwards. The viewport is kept in static fields so the parameterless overload can apply it
 * again with the stored scale.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Numerics;
using System.Text;

namespace MELVOTRO
{
	public partial class GL
	{
		/// <summary>
		/// These hold the last viewport set by viewport(x, y, width, height, scale). The
		/// parameterless viewport() applies them again, with width and height multiplied by
		/// sVpScale.
		/// </summary>
		public static int sVpX = 0;
		public static int sVpY = 0;
		public static float sVpWidth = 0.0f;
		public static float sVpHeight = 0.0f;
		public static float sVpScale = 1.0f;

		public static unsafe void drawElements(uint mode, int count, uint type, void* indices)
		{
			Module1.glDrawElements(mode, count, type, indices);
		}

		public static int getAttribLocation(uint program, string name)
		{
			// Encoding.ASCII turns any non-ASCII character into '?', so attribute names must be
			// plain ASCII.
			return GL.getAttribLocation(program, Encoding.ASCII.GetBytes(name));
		}

		public static int getUniformLocation(uint program, string name)
		{
			byte[] cname = Encoding.ASCII.GetBytes(name);
			// Array.Resize appends one zero byte, which gives the native call a NUL-terminated
			// name: "uMat" becomes 5 bytes ending in 0.
			Array.Resize(ref cname, cname.Length + 1);
			return GL.getUniformLocation(program, cname);
		}

		public static void shaderSource(uint shader, string source)
		{
			GL.shaderSource(shader, Encoding.ASCII.GetBytes(source));
		}

		public static BitmapData LockBits(Bitmap bm)
		{
			Rectangle rect = new Rectangle(0, 0, bm.Width, bm.Height);
			// The lock keeps the bitmap's own pixel format. The texture helpers below hand the
			// data to OpenGL as BGRA unsigned bytes.
			return bm.LockBits(rect, ImageLockMode.ReadOnly, bm.PixelFormat);
		}

		public static string attachShaderSource(uint program, uint type, string source)
		{
			return GL.attachShaderSource(program, type, Encoding.ASCII.GetBytes(source));
		}

		public static string attachShaderSourceFragment(uint program, string source)
		{
			return GL.attachShaderSource(program, UCL.GL.GL_FRAGMENT_SHADER, Encoding.ASCII.GetBytes(source));
		}

		public static string attachShaderSourceVertex(uint program, string source)
		{
			return GL.attachShaderSource(program, UCL.GL.GL_VERTEX_SHADER, Encoding.ASCII.GetBytes(source));
		}

		public static void bufferSubDataArray<T>(long offset, T[] data)
		{
			GL.bufferSubData<T>(UCL.GL.GL_ARRAY_BUFFER, offset, data);
		}

		public static unsafe void bufferSubDataArray(long offset, long size, void* data)
		{
			GL.bufferSubData(UCL.GL.GL_ARRAY_BUFFER, offset, size, data);
		}

		public static void bufferSubDataElement<T>(long offset, T[] data)
		{
			GL.bufferSubData<T>(UCL.GL.GL_ELEMENT_ARRAY_BUFFER, offset, data);
		}

		public static unsafe void bufferSubDataElement(long offset, long size, void* data)
		{
			GL.bufferSubData(UCL.GL.GL_ELEMENT_ARRAY_BUFFER, offset, size, data);
		}

		public static void clearColor(float red, float green, float blue, float alpha)
		{
			Module1.glClearColor(red, green, blue, alpha);
			// The depth buffer is cleared along with the color buffer, so this call also resets
			// depth for the next frame.
			Module1.glClear(UCL.GL.GL_COLOR_BUFFER_BIT | UCL.GL.GL_DEPTH_BUFFER_BIT);
		}

		public static void enableDepth()
		{
			// Depth is cleared to 0, and GL_GEQUAL passes a fragment when its depth is greater
			// than or equal to the stored value. Larger depth values therefore end up in front,
			// the reverse of the OpenGL default of clearing to 1 with GL_LESS.
			Module1.glClearDepth(0);
			Module1.glDepthFunc(UCL.GL.GL_GEQUAL);
			Module1.glEnable(UCL.GL.GL_DEPTH_TEST);
		}

		public static void enableBlend()
		{
			Module1.glEnable(UCL.GL.GL_BLEND);
			// This is standard alpha blending: result = src * srcAlpha + dst * (1 - srcAlpha).
			Module1.glBlendFunc(UCL.GL.GL_SRC_ALPHA, UCL.GL.GL_ONE_MINUS_SRC_ALPHA);
		}

		public static unsafe void init(System.IntPtr ip)
		{
			Module1.MELVOTRO_init(ip.ToInt32());
		}

		public static unsafe void swapBuffers()
		{
			Module1.SwapBuffers(Module1.ds);
		}

		public static unsafe void texImage2D(Bitmap bm)
		{
			BitmapData bmd = GL.LockBits(bm);
			// The upload reads the locked memory, so UnlockBits must come after it. OpenGL copies
			// the pixels before glTexImage2D returns, so unlocking afterwards is allowed.
			Module1.glTexImage2D(UCL.GL.GL_TEXTURE_2D, 0, UCL.GL.GL_RGBA, bm.Width, bm.Height, 0, UCL.GL.GL_BGRA, UCL.GL.GL_UNSIGNED_BYTE, bmd.Scan0.ToPointer());
			bm.UnlockBits(bmd);
		}

		public static void texParameterFilter(int param)
		{
			Module1.glTexParameteri(UCL.GL.GL_TEXTURE_2D, UCL.GL.GL_TEXTURE_MIN_FILTER, param);
			Module1.glTexParameteri(UCL.GL.GL_TEXTURE_2D, UCL.GL.GL_TEXTURE_MAG_FILTER, param);
		}

		public static void texParameterFilterNearest()
		{
			texParameterFilter(UCL.GL.GL_NEAREST);
		}

		public static unsafe void texSubImage2D(int x, int y, Bitmap bm)
		{
			BitmapData bmd = GL.LockBits(bm);
			// Writes the bitmap at (x, y) in the bound texture. The rectangle must fit inside the
			// texture's allocated size.
			Module1.glTexSubImage2D(UCL.GL.GL_TEXTURE_2D, 0, x, y, bm.Width, bm.Height, UCL.GL.GL_BGRA, UCL.GL.GL_UNSIGNED_BYTE, bmd.Scan0.ToPointer());
			bm.UnlockBits(bmd);
		}

		public static Matrix4x4 createMatrix4x4(float[] src)
		{
			// src needs at least 16 elements. They fill M11..M44 row by row, which reverses the
			// flattening done by the helpers below.
			return new Matrix4x4(src[0], src[1], src[2], src[3], src[4], src[5], src[6], src[7], src[8], src[9], src[10], src[11], src[12], src[13], src[14], src[15]);
		}

		public static float[] lookAt(float eyeX, float eyeY, float eyeZ, float centerX, float centerY, float centerZ, float upX, float upY, float upZ, float[] dst)
		{
			// Passing a 16-element dst reuses that array and avoids an allocation; null creates a
			// new array.
			if (dst == null)
			{
				dst = new float[16];
			}
			Vector3 eye;
			Vector3 center;
			Vector3 up = new Vector3(upX, upY, upZ);
			center = new Vector3(centerX, centerY, centerZ);
			eye = new Vector3(eyeX, eyeY, eyeZ);
			var t = System.Numerics.Matrix4x4.CreateLookAt(eye, center, up);
			// Rows are flattened in order, so the translation row M41..M43 lands in dst[12..14],
			// where a column-major OpenGL matrix keeps it. The array can go to a uniform without
			// transposing.
			dst[0] = t.M11;
			dst[1] = t.M12;
			dst[2] = t.M13;
			dst[3] = t.M14;
			dst[4] = t.M21;
			dst[5] = t.M22;
			dst[6] = t.M23;
			dst[7] = t.M24;
			dst[8] = t.M31;
			dst[9] = t.M32;
			dst[10] = t.M33;
			dst[11] = t.M34;
			dst[12] = t.M41;
			dst[13] = t.M42;
			dst[14] = t.M43;
			dst[15] = t.M44;
			return dst;
		}

		public static float[] lookAt(float eyeX, float eyeY, float eyeZ, float centerX, float centerY, float centerZ, float upX, float upY, float upZ)
		{
			return GL.lookAt(eyeX, eyeY, eyeZ, centerX, centerY, centerZ, upX, upY, upZ, null);
		}

		public static float[] multiply(float[] val1, float[] val2, float[] dst)
		{
			if (dst == null)
			{
				dst = new float[16];
			}
			Matrix4x4 m1 = GL.createMatrix4x4(val1);
			// The operands are swapped because System.Numerics uses row vectors. Multiply(val2,
			// val1), once flattened, equals val1 × val2 in OpenGL column-major terms, so
			// multiply(projection, view) yields projection·view and applies view first.
			var t = System.Numerics.Matrix4x4.Multiply(GL.createMatrix4x4(val2), m1);
			dst[0] = t.M11;
			dst[1] = t.M12;
			dst[2] = t.M13;
			dst[3] = t.M14;
			dst[4] = t.M21;
			dst[5] = t.M22;
			dst[6] = t.M23;
			dst[7] = t.M24;
			dst[8] = t.M31;
			dst[9] = t.M32;
			dst[10] = t.M33;
			dst[11] = t.M34;
			dst[12] = t.M41;
			dst[13] = t.M42;
			dst[14] = t.M43;
			dst[15] = t.M44;
			return dst;
		}

		public static float[] multiply(float[] val1, float[] val2)
		{
			return GL.multiply(val1, val2, null);
		}

		public static float[] ortho(float left, float right, float bottom, float top, float zNear, float zFar, float[] dst)
		{
			if (dst == null)
			{
				dst = new float[16];
			}
			var t = System.Numerics.Matrix4x4.CreateOrthographicOffCenter(left, right, bottom, top, zNear, zFar);
			dst[0] = t.M11;
			dst[1] = t.M12;
			dst[2] = t.M13;
			dst[3] = t.M14;
			dst[4] = t.M21;
			dst[5] = t.M22;
			dst[6] = t.M23;
			dst[7] = t.M24;
			dst[8] = t.M31;
			dst[9] = t.M32;
			dst[10] = t.M33;
			dst[11] = t.M34;
			dst[12] = t.M41;
			dst[13] = t.M42;
			dst[14] = t.M43;
			dst[15] = t.M44;
			return dst;
		}

		public static float[] ortho(float left, float right, float bottom, float top, float zNear, float zFar)
		{
			return GL.ortho(left, right, bottom, top, zNear, zFar, null);
		}

		public static float[] perspective(float fovy, float aspect, float zNear, float zFar, float[] dst)
		{
			if (dst == null)
			{
				dst = new float[16];
			}
			// fovy is in degrees: 60 becomes about 1.047 radians. CreatePerspectiveFieldOfView
			// throws ArgumentOutOfRangeException if the angle is not strictly between 0 and π, or
			// if zNear and zFar are not positive with zNear < zFar.
			var t = System.Numerics.Matrix4x4.CreatePerspectiveFieldOfView((float)(fovy * (double)(float)Math.PI / 180), aspect, zNear, zFar);
			dst[0] = t.M11;
			dst[1] = t.M12;
			dst[2] = t.M13;
			dst[3] = t.M14;
			dst[4] = t.M21;
			dst[5] = t.M22;
			dst[6] = t.M23;
			dst[7] = t.M24;
			dst[8] = t.M31;
			dst[9] = t.M32;
			dst[10] = t.M33;
			dst[11] = t.M34;
			dst[12] = t.M41;
			dst[13] = t.M42;
			dst[14] = t.M43;
			dst[15] = t.M44;
			return dst;
		}

		public static float[] perspective(float fovy, float aspect, float zNear, float zFar)
		{
			return GL.perspective(fovy, aspect, zNear, zFar, null);
		}

		public static void viewport(float x, float y, float width, float height, float scale)
		{
			// x and y are truncated but not scaled; only width and height get the scale.
			GL.sVpX = (int)x;
			GL.sVpY = (int)y;
			GL.sVpWidth = width;
			GL.sVpHeight = height;
			GL.sVpScale = scale;
			GL.viewport();
		}

		public static void viewport()
		{
			// Example: width 800, height 600 and scale 1.5 give a 1200×900 viewport. Fractions are
			// truncated toward zero.
			Module1.glViewport(GL.sVpX, GL.sVpY, (int)((double)GL.sVpWidth * GL.sVpScale), (int)((double)GL.sVpHeight * GL.sVpScale));
		}
	}
}
