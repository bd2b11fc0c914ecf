/*
 * Tracks the current shader program in sProg and builds programs from vertex and fragment source
 * in four steps: create, attach both shaders, link, use. The uniform helpers look up locations by
 * name on sProg at every call, and Primitive's attribute lookups read the same field. The program
 * that should receive data must therefore be set through enableProgram or ChangeProgram first.
 * Matrices sent through uniformMatrix4fv are also remembered by name in sUniMat.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace MELVOTRO
{
	public partial class GLL
	{
		public static uint sProg;
		/// <summary>
		/// Holds the last matrix uploaded for each uniform name. It is written before the upload
		/// and keyed only by name, not by program.
		/// </summary>
		public static Dictionary<string, Matrix4x4> sUniMat = new Dictionary<string, Matrix4x4>();

		public static void ChangeProgram(uint prog)
		{
			GL.useProgram(prog);
			GLL.sProg = prog;
		}

		public static void attachShaderSource(uint prog, string vert, string frag)
		{
			// A non-null return is an attach or compile message. It is printed, and the fragment
			// shader is still attached afterwards.
			string msg = GL.attachShaderSourceVertex(prog, vert);
			if ((msg != null))
			{
				Console.WriteLine(("えらー[" + msg + "]"));
			}
			msg = GL.attachShaderSourceFragment(prog, frag);
			if ((msg != null))
			{
				Console.WriteLine(("えらー[" + msg + "]"));
			}
		}

		public static void createProgram()
		{
			GLL.sProg = GL.createProgram();
		}

		public static void createProgramAttach(string vert, string frag)
		{
			GLL.createProgram();
			GLL.attachShaderSource(GLL.sProg, vert, frag);
		}

		public static uint enableProgram(string vert, string frag)
		{
			// This replaces sProg with the new program before linking, so any earlier program id
			// is no longer tracked here.
			GLL.createProgramAttach(vert, frag);
			GL.linkProgram(GLL.sProg);
			GL.useProgram(GLL.sProg);
			return GLL.sProg;
		}

		public static int getUniformLocation(string name)
		{
			return GL.getUniformLocation(GLL.sProg, name);
		}

		public static void uniformLocation4fv(string name, int count, float[] val)
		{
			GL.uniform4fv(GLL.getUniformLocation(name), count, val);
		}

		public static unsafe void uniformLocation4fv(string name, int count, float* val)
		{
			GL.uniform4fv(GLL.getUniformLocation(name), count, val);
		}

		public static void uniformMatrix4fv(string name, Matrix4x4 val)
		{
			GLL.sUniMat[name] = val;
			// The transpose flag is 0, and the location is looked up again on every call.
			GL.uniformMatrix4fv(GLL.getUniformLocation(name), 1, 0, val);
		}

		public static void uniformMatrixOrtho(string name, float left, float right, float bottom, float top, float zNear, float zFar)
		{
			Matrix4x4 m = Matrix4x4.CreateOrthographicOffCenter(left, right, bottom, top, zNear, zFar);
			GLL.uniformMatrix4fv(name, m);
		}
	}
}
