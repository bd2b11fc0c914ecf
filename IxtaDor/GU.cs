/*
 * Draws 2D and 3D primitives on OpenGL through a GL base class, with its own matrix stack and
 * colour in place of fixed-function state. Init creates the context and compiles seven shader
 * programs, one per Format. Each fill goes through EnableProg, which makes a program current and
 * uploads the top of sMatList and sColor. The U_ methods change that matrix and colour, so they
 * must run before the next uniform() upload to take effect. Client-array and capability helpers
 * turn on only what was off and report it, so callers can restore the earlier state afterwards.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace IxtaDor
{
	public partial class GU:GL
	{
		/// <summary>
		/// The first four values index Program.mIndex, and all five index the columns of
		/// sFormatSize, so the order must not change.
		/// </summary>
		public enum BufType
		{
			TEXCOORD = 0,
			COLOR,
			NORMAL,
			POSITION,
			INDICES,
			MAX
		};
		/// <summary>
		/// The value indexes sProgList and the rows of sFormatSize. NONE (7) is past the end of
		/// both and cannot be passed to EnableProg or GetSize.
		/// </summary>
		public enum Format
		{
			V3F = 0,
			T2F_V3F,
			T2FA_V3F,
			C4UB_V3F,
			N3F_V3F,
			T2F_C4UB_V3F,
			T2FA_C4UB_V3F,
			NONE
		}

		/// <summary>
		/// Holds one linked shader program, the location of each attribute by name, and the
		/// locations of its matrix and colour uniforms.
		/// </summary>
		public class Program
		{
			/// <summary>
			/// Tracks which program Enable last made current, so switching can disable the old
			/// program's attribute arrays.
			/// </summary>
			public static Program sUse;
			public uint mProg;
			public int mUnifMatrix;
			public int mUnifColor;
			public Dictionary<string, uint> mAtr;
			/// <summary>
			/// Attribute locations in BufType order (TEXCOORD, COLOR, NORMAL, POSITION). These are
			/// handed to Buffers.drawElements.
			/// </summary>
			public uint[] mIndex;
			public Dictionary<string, uint> Atr {
				get { return mAtr; }
			}
			public uint[] Index {
				get { return mIndex; }
			}
			public Program (
				string vert,
				string frag,
				string[] atr,
				int[] index,
				string uMatrix,
				string uColor
			)
			{
				mAtr = new Dictionary<string, uint> ();
				mIndex = new uint[4];

				mProg = LinkProgram (vert, frag);

				// On a failed link it only writes to the console, and the location lookups below
				// still run on the program.
				if (GetProgramiv (mProg, LINK_STATUS) == 0) {
					Console.WriteLine ("IxtaDor.GU.Program#Program ★★★エラー★★★");
				}

				mUnifMatrix = GetUniformLocation (mProg, uMatrix);
				mUnifColor = GetUniformLocation (mProg, uColor);

				foreach (string s in atr) {
					mAtr [s] = (uint)GetAttribLocation (mProg, s);
				}

				// index holds one entry per BufType slot, each an index into atr or -1. For index
				// {0, 1, -1, 2} with atr {"texcoord","color","position"}, slots 0, 1 and 3 get
				// those locations and slot 2 keeps 0.
				for (int i = 0; i < 4; i++) {
					if (index [i] >= 0)
						mIndex [i] = mAtr [atr [index [i]]];
				}
			}
			public void disableVertexAttribArray()
			{
				foreach (var j in mAtr) {
					DisableVertexAttribArray (j.Value);
				}
			}
			/// <summary>
			/// Returns early when self is already current. Otherwise it disables the old program's
			/// arrays, records self, and either enables self's arrays and binds it, or binds
			/// program 0 when self is null.
			/// </summary>
			public static void Enable(GU.Program self)
			{
				if (sUse == self)
					return;

				if (sUse != null)
					sUse.disableVertexAttribArray ();

				sUse = self;

				if (self == null) {
					UseProgram (0);
				} else {
					self.enableVertexAttribArray ();
					UseProgram (self.mProg);
				}
			}
			public void enable()
			{
				GU.Program.Enable(this);
			}
			public void enableVertexAttribArray()
			{
				foreach (var j in mAtr) {
					EnableVertexAttribArray (j.Value);
				}
			}
			/// <summary>
			/// Sends the matrix on top of the stack (untransposed) and the current sColor. Later U_
			/// calls reach the shader only after this runs again.
			/// </summary>
			public void uniform()
			{
				GL.UniformMatrix4fv (mUnifMatrix, 1, 0, sMatList [sMatIdx]);	// 行列設定
				GL.Uniform4fv (mUnifColor, 1, sColor);							// 色設定
			}
			/// <summary>
			/// An attribute name not passed to the constructor throws KeyNotFoundException from the
			/// dictionary lookup.
			/// </summary>
			public void vertexAttribPointer(
				string index, int size, uint type, byte normalized,
				int stride, int pointer
			)
			{
				GL.VertexAttribPointer
				(
					mAtr[index], size, type, normalized, stride, pointer
				);
			}
		}
		/// <summary>
		/// Bit n of a kind mask stands for ARY[n], so these flags must stay in the same order as
		/// ARY.
		/// </summary>
		public static byte KIND_VERTEX = 1;				// POSITION
		public static byte KIND_NORMAL = 2;				// NORMAL
		public static byte KIND_COLOR = 4;				// COLOR
		public static byte KIND_INDEX = 8;				// INDICES
		public static byte KIND_TEXCOORD = 16;			// TEXCOORD
		/// <summary>
		/// The number of kind bits, matching the five entries of ARY and the loop bound in
		/// EnableClientState and DisableClientState.
		/// </summary>
		public static byte KIND_SIZE = 5;
		
		private static Stack<uint> sDelTexID = new Stack<uint>();
		/// <summary>
		/// Entry n is the client array for kind bit n.
		/// </summary>
		public static uint[] ARY =  {
			VERTEX_ARRAY,
			NORMAL_ARRAY,
			COLOR_ARRAY,
			INDEX_ARRAY,
			TEXTURE_COORD_ARRAY
		};
		/// <summary>
		/// Matrix stack of boxed Matrix4x4 values. sMatIdx is the top, and uniform() reads that
		/// slot.
		/// </summary>
		private static ValueType[] sMatList = { Matrix4x4.Identity };
		private static int sMatIdx = 0;
		private static bool sRGBA4444;
		private static Buffers sBCube, sBRectX, sBRectY, sBRectZ;
		private static Buffers sBRectXN, sBRectYN, sBRectZN;
		private static int sReverse = 0;				// 三角形の描画順序(0…表、1…裏)
		protected static float sFontSize = 24f;
		/// <summary>
		/// One row per Format up to NONE and one column per BufType; GetSize reads it. Row T2F_V3F
		/// {2,0,0,3,1} gives 2 for TEXCOORD and 3 for POSITION.
		/// </summary>
		protected static int[,] sFormatSize =
		{
			{ 0, 0, 0, 3, 1 },
			{ 2, 0, 0, 3, 1 },
			{ 2, 0, 0, 3, 1 },
			{ 0, 1, 0, 3, 1 },
			{ 0, 0, 3, 3, 1 },
			{ 2, 1, 0, 3, 1 },
			{ 2, 1, 0, 3, 1 }
		};
		public static float[] sColor = { 1, 1, 1, 1 };
		/// <summary>
		/// Static initialisers run in textual order, so sFontSize is already 24 when this font is
		/// built in pixel units.
		/// </summary>
		public static Font sSystemFont =
			new Font(
				"MS Gothic", sFontSize, FontStyle.Regular, GraphicsUnit.Pixel
			);
		public static FontData sFontData = new FontData (sSystemFont);
		/// <summary>
		/// Filled by InitProg, one entry per Format value 0 to 6. Each entry stays null until Init
		/// runs.
		/// </summary>
		private static GU.Program[] sProgList = new GU.Program[7];
		public static bool RGBA4444 {
			get { return sRGBA4444; }
			set { sRGBA4444 = value; }
		}
		public static int Reverse {
			get { return sReverse; }
			set { sReverse = value; }
		}
		/// <summary>
		/// Builds a static float-position buffer plus an index buffer 0,1,2,3. Drawn as a triangle
		/// strip, four vertices make the two triangles of one quad.
		/// </summary>
		private static Buffers CreateBRect(float[] pos)
		{
			Buffers bufs = null;
			ushort[] ind = null;
			/*
			B_VERTEX  = 3
			B_INDEX   = 4
			BIND_BUF  = 34962
			BIND_ELEM = 34963
			STATIC    = 35044
			UNSIGNED65 = 5123
			FLOAT      = 5126
			*/
			bufs = new Buffers ();
			bufs.mBufData [Buffers.B_VERTEX] =
				new BufData (
					ARRAY_BUFFER, STATIC_DRAW, FLOAT, 3, 0
				);
			bufs.mBufData [Buffers.B_VERTEX].setData<float>(pos);
			bufs.mBufData [Buffers.B_INDEX] =
				new BufData (ELEMENT_ARRAY_BUFFER, STATIC_DRAW, UNSIGNED_SHORT);
			// The index order 0..3 relies on pos listing the corners in strip order.
			ind = new ushort[4];
			ind [0] = 0;
			ind [1] = 1;
			ind [2] = 2;
			ind [3] = 3;
			bufs.mBufData [Buffers.B_INDEX].setData<ushort>(ind);
			return bufs;
		}
		/// <summary>
		/// Same as CreateBRect, with a second float buffer of one 3-component normal per vertex.
		/// </summary>
		private static Buffers CreateBRectN(float[] pos, float[] nor)
		{
			Buffers bufs = null;
			ushort[] ind = null;
			bufs = new Buffers ();
			bufs.mBufData [Buffers.B_VERTEX] =
				new BufData (ARRAY_BUFFER, STATIC_DRAW, FLOAT, 3, 0);
			bufs.mBufData [Buffers.B_VERTEX].setData<float>(pos);
			bufs.mBufData [Buffers.B_NORMAL] =
				new BufData (ARRAY_BUFFER, STATIC_DRAW, FLOAT, 3, 0);
			bufs.mBufData [Buffers.B_NORMAL].setData<float> (nor);
			bufs.mBufData [Buffers.B_INDEX] =
				new BufData (ELEMENT_ARRAY_BUFFER, STATIC_DRAW, UNSIGNED_SHORT);
			ind = new ushort[4];
			ind [0] = 0;
			ind [1] = 1;
			ind [2] = 2;
			ind [3] = 3;
			bufs.mBufData [Buffers.B_INDEX].setData<ushort>(ind);
			return bufs;
		}
		/// <summary>
		/// Draws one prebuilt unit quad scaled by sx, sy, sz and moved to x, y, z. The matrix is
		/// pushed and popped around the draw. sColor is given back the uniform colour it held
		/// before this call.
		/// </summary>
		private static void FillRectMain(
			GU.Format f, Buffers buf,
			float x, float y, float z,
			float sx, float sy, float sz, uint abgr
		)
		{
			GU.Program prog = null;
			float[] color = null;

			prog = EnableProg (f);
			prog.enableVertexAttribArray ();
			// Saves a copy because U_ColorABGR overwrites sColor in place.
			color = GetCurrentColor ();
			U_ColorABGR (abgr);
			U_PushMatrix ();
			U_Translate (x, y, z);
			U_Scale (sx, sy, sz);

			// EnableProg has already uploaded, but with the old colour and matrix. This second
			// upload sends the abgr colour and the translated, scaled matrix.
			prog.uniform ();
			buf.drawElements (prog.Index, TRIANGLE_STRIP);

			U_PopMatrix ();
			// Restores the colour by swapping in the saved copy, so sColor now refers to a new
			// array.
			sColor = color;
		}
		/// <summary>
		/// Fills sProgList in Format order. Each vertex shader passes the uniform colour through
		/// (times a per-vertex colour where there is one) and multiplies the position by mvpMatrix.
		/// The index arrays map BufType slots to attribute names.
		/// </summary>
		private static void InitProg()
		{
			// シェーダソース
			//
			// attribute グローバル(書き込み専用)変数
			// vertexもfragmentもシェーダテンプレートで指定できない
			// 1つのプログラムで複数の頂点属性変数を宣言できる
			//
			// uniform グローバル(読み込み専用)変数
			// vertexにもfragmentにも複数のuniform変数を宣言できる
			//
			// varying 補間変数
			// 使用する側(fragment)と同じ変数名で同じ型で宣言する
			// このシェーダではvertexで宣言
			//
			sProgList [0] = new GU.Program 
			(
				"attribute vec3 position;" +
				"uniform mat4 mvpMatrix;" +
				"uniform vec4 gColor;" +
				"varying vec4 vColor;" +
				"void main(void){" +
					"vColor=gColor;" +
					"gl_Position=mvpMatrix*vec4(position,1.0);"+
				"}",
				"precision mediump float;" +
				"varying vec4 vColor;" +
				"void main(void){" +
					"gl_FragColor = vColor;" +
				"}",
				new string[]{ "position" },
				new int[]{ -1, -1, -1, 0 },
				"mvpMatrix", "gColor"
			);

			// Texture times colour. Fragments whose result has alpha exactly 0 are discarded.
			sProgList [1] = new GU.Program 
			(
				"attribute vec2 texcoord;" +
				"attribute vec3 position;" +
				"uniform mat4 mvpMatrix;" +
				"uniform vec4 gColor;" +
				"varying vec2 vTexCoord;" +
				"varying vec4 vColor;" +
				"void main(void){" +
					"vColor=gColor;" +
					"vTexCoord=texcoord;" + 
					"gl_Position=mvpMatrix*vec4(position,1.0);"+
				"}",
				"precision mediump float;" +
				"uniform sampler2D texture;" +
				"varying vec2 vTexCoord;" +
				"varying vec4 vColor;" +
				"void main(void){" +
					"vec4 smpColor=texture2D(texture,vTexCoord)*vColor;" +
					"if(smpColor.a==0.0)" +
						"discard;" +
					"gl_FragColor=smpColor;" +
				"}",
				new string[]{ "texcoord", "position" },
				new int[]{ 0, -1, -1, 1 },
				"mvpMatrix", "gColor"
			);

			// Uses only the texel's alpha, so the drawn colour comes from gColor alone, shaped by
			// the texture's coverage.
			sProgList [2] = new GU.Program ( 
				"attribute vec2 texcoord;" +
				"attribute vec3 position;" +
				"uniform mat4 mvpMatrix;" +
				"uniform vec4 gColor;" +
				"varying vec2 vTexCoord;" +
				"varying vec4 vColor;" +
				"void main(void){" +
					"vColor=gColor;" +
					"vTexCoord=texcoord;" + 
					"gl_Position=mvpMatrix*vec4(position,1.0);"+
				"}",
				"precision mediump float;" +
				"uniform sampler2D texture;" +
				"varying vec2 vTexCoord;" +
				"varying vec4 vColor;" +
				"void main(void){" +
					"vec4 smpColor=vec4(1,1,1,texture2D(texture,vTexCoord).a);" +
					"if(smpColor.a==0.0)" +
						"discard;" +
					"gl_FragColor=vColor*smpColor;" +
				"}",
				new string[]{ "texcoord", "position" },
				new int[]{ 0, -1, -1, 1 },
				"mvpMatrix", "gColor"
			);

			sProgList [3] = new GU.Program ( 
				"attribute vec4 color;" +
				"attribute vec3 position;" +
				"uniform mat4 mvpMatrix;" +
				"uniform vec4 gColor;" +
				"varying vec4 vColor;" +
				"void main(void){" +
					"vColor=gColor*color;" +
					"gl_Position=mvpMatrix*vec4(position,1.0);"+
				"}",
				"precision mediump float;" +
				"varying vec4 vColor;" +
				"void main(void){" +
					"gl_FragColor=vColor;" +
				"}",
				new string[]{ "color", "position" },
				new int[]{ -1, 0, -1, 1 },
				"mvpMatrix", "gColor"
			);

			// Diffuse term clamped to 0.1..1.0, so lit faces never go below one tenth of gColor.
			sProgList [4] = new GU.Program (
				"attribute vec3 normal;" +
				"attribute vec3 position;" +
				"uniform mat4 mvpMatrix;" +
				"uniform vec4 gColor;" +
				"varying vec4 vColor;" +
				"void main(void){" +
					"vec4 nm=normalize(mvpMatrix*vec4(normal,1.0));" +
					"float diffuse=clamp(dot(gl_LightSource[0].position.xyz,nm.xyz),0.1,1.0);" +
					"vColor=gColor*vec4(vec3(diffuse),1.0);" +
					"gl_Position=mvpMatrix*vec4(position,1.0);"+
				"}",
				"precision mediump float;" +
				"varying vec4 vColor;" +
				"void main(void){" +
					"gl_FragColor=vColor;" +
				"}",
				new string[]{ "normal", "position" },
				new int[]{ -1, -1, 0, 1 },
				"mvpMatrix", "gColor"
			);

			// Per-vertex colour and texture combined. Program 6 below differs only in using the
			// texel's alpha alone.
			sProgList [5] = new GU.Program ( 
				"attribute vec2 texcoord;" +
				"attribute vec4 color;" +
				"attribute vec3 position;" +
				"uniform mat4 mvpMatrix;" +
				"uniform vec4 gColor;" +
				"varying vec2 vTexCoord;" +
				"varying vec4 vColor;" +
				"void main(void){" +
					"vColor=gColor*color;" +
					"vTexCoord=texcoord;" + 
					"gl_Position=mvpMatrix*vec4(position,1.0);"+
				"}",
				"precision mediump float;" +
				"uniform sampler2D texture;" +
				"varying vec2 vTexCoord;" +
				"varying vec4 vColor;" +
				"void main(void){" +
					"vec4 smpColor=texture2D(texture,vTexCoord);" +
					"if(smpColor.a==0.0)" +
						"discard;" +
					"gl_FragColor=vColor*smpColor;" +
				"}",
				new string[]{ "texcoord", "color", "position" },
				new int[]{ 0, 1, -1, 2 },
				"mvpMatrix", "gColor"
			);

			sProgList [6] = new GU.Program ( 
				"attribute vec2 texcoord;" +
				"attribute vec4 color;" +
				"attribute vec3 position;" +
				"uniform mat4 mvpMatrix;" +
				"uniform vec4 gColor;" +
				"varying vec2 vTexCoord;" +
				"varying vec4 vColor;" +
				"void main(void){" +
					"vColor=gColor*color;" +
					"vTexCoord=texcoord;" + 
					"gl_Position=mvpMatrix*vec4(position,1.0);"+
				"}",
				"precision mediump float;" +
				"uniform sampler2D texture;" +
				"varying vec2 vTexCoord;" +
				"varying vec4 vColor;" +
				"void main(void){" +
					"vec4 smpColor=vec4(1,1,1,texture2D(texture,vTexCoord).a);" +
					"if(smpColor.a==0.0)" +
						"discard;" +
					"gl_FragColor=vColor*smpColor;" +
				"}",
				new string[]{ "texcoord", "color", "position" },
				new int[]{ 0, 1, -1, 2 },
				"mvpMatrix", "gColor"
			);
		}
		/// <summary>
		/// Returns 0 in place of a shader id when compilation fails, after writing to the console.
		/// </summary>
		public static uint CompileShader(uint type, string source)
		{
			uint shader = CreateShader (type);
			GL.ShaderSource (shader, source);
			GL.CompileShader (shader);
			if (GL.GetShaderiv (shader, COMPILE_STATUS) == 0) {
				Console.WriteLine("IxtaDor.GU#CompileShader ED ★★★エラー★★★");
				return 0;
			}
			return shader;
		}
		/// <summary>
		/// Creates a texture and binds it, so the next texture calls act on it.
		/// </summary>
		public static uint BindTexture()
		{
			uint texture = CreateTexture ();
			GL.BindTexture (texture);
			return texture;
		}
		/// <summary>
		/// Only pushes the id on sDelTexID; nothing here deletes a texture.
		/// </summary>
		public static void DelTexID(uint id)
		{
			sDelTexID.Push (id);
		}
		/// <summary>
		/// Byte 0 of abgr is red, and the bytes above it are green, blue and alpha, each scaled to
		/// 0..1. 0xFF0000FF gives r=1, g=0, b=0, a=1.
		/// </summary>
		public static void ClearColor(uint abgr)
		{
			GL.ClearColor(
				(float)(abgr & 0xFF) / 0xFF,
				(float)(abgr >> 8 & 0xFF) / 0xFF,
				(float)(abgr >> 16 & 0xFF) / 0xFF,
				(float)(abgr >> 24) / 0xFF
			);
		}
		/// <summary>
		/// Same byte order as ClearColor, passed as unsigned bytes to the fixed-function colour.
		/// </summary>
		public static void ColorABGR(uint abgr)
		{
			GL.Color4ub(
				(byte)(abgr & 0xFF),
				(byte)(abgr >> 8 & 0xFF),
				(byte)(abgr >> 16 & 0xFF),
				(byte)(abgr >> 24)
			);
		}
		/// <summary>
		/// The link is left to LinkProgram.
		/// </summary>
		public static uint CreateProgram(string vert, string frag)
		{
			uint prog = CreateProgram ();
			uint vs;
			uint fs;

			vs = CompileShader (VERTEX_SHADER, vert);
			fs = CompileShader (FRAGMENT_SHADER, frag);

			AttachShader (prog, vs);
			AttachShader (prog, fs);
			// Deleting after attaching only flags the shaders, and GL frees them once they are
			// detached from the program.
			DeleteShader (vs);
			DeleteShader (fs);

			return prog;
		}
		/// <summary>
		/// Pixels must be packed 16-bit RGBA at 4 bits per channel to match UNSIGNED_SHORT_4_4_4_4.
		/// Filtering is NEAREST, and the new texture stays bound.
		/// </summary>
		public static uint CreateTexImage<T>(int width, int height, T[] pixels)
		{
			uint bind = BindTexture ();
			TexParameterFilter (NEAREST);
			GL.TexImage2D<T>
			(
				TEXTURE_2D, 0,
				RGBA,
				width, height, 0, RGBA, UNSIGNED_SHORT_4_4_4_4,
				pixels
			);
			return bind;
		}
		/// <summary>
		/// IsEnable and IsEnableClientState switch the state on and return whether it was already
		/// on. After the draw, only what was off before is switched back off.
		/// </summary>
		public static void DrawTexCoord(
			float x, float y, float z, float width, float height,
		    float u, float v, float uwidth, float vheight	
		)
		{
			bool texture, vertexArray, texCoordArray;

			texture = IsEnable (TEXTURE_2D) != 0;
			vertexArray = IsEnableClientState (VERTEX_ARRAY) != 0;
			texCoordArray = IsEnableClientState (TEXTURE_COORD_ARRAY) != 0;

			DrawTexCoordMain (
				x, y, z, width, height,
				u, v, uwidth, vheight
			);

			if(texture == false)
				Module1.glDisable(TEXTURE_2D);
			if(vertexArray == false)
				Module1.glDisableClientState(VERTEX_ARRAY);
			if(texCoordArray == false)
				Module1.glDisableClientState(TEXTURE_COORD_ARRAY);
		}
		public static void DrawTexture (
			uint texture, float x, float y, float z,
		    float width, float height, float u, float v,
		    float uwidth, float vheight
		)
		{
			Module1.glBindTexture (TEXTURE_2D, texture);
			DrawTexCoord (x, y, z, width, height, u, v, uwidth, vheight);
		}
		/// <summary>
		/// Bit 0 of atr sets u and bit 1 sets v, and uwidth and vheight are their complements. With
		/// atr 0 it draws u=0, v=0, uwidth=1, vheight=1, the whole texture.
		/// </summary>
		public static void DrawTexture(
			uint texture, float x, float y, float z,
		    float width, float height, int atr
		)
		{
			int right = atr & 1;
			int vert = (atr >> 1) & 1;

			DrawTexture (texture, x, y, z, width, height,
				right, vert, right ^ 1, vert ^ 1);
		}
		public static void DrawTexture(
			uint texture, float x, float y, float z,
		    float width, float height
		)
		{
			EnableProg (Format.T2FA_C4UB_V3F);
			// After EnableProg sets up the T2FA_C4UB_V3F program, this unbinds it with program 0
			// and disables its attribute arrays before the draw.
			Program.Enable (null);
			_DrawTexture (texture, x, y, z, width, height);
		}
		public static void _DrawTexture(
			uint texture, float x, float y, float z,
		    float width, float height
		)
		{
			DrawTexture (texture, x, y, z, width, height, 0, 0, 1, 1);
		}
		public  static void DrawTextureMain(
			uint texture, float x, float y, float z,
		    float width, float height, float u, float v, float uwidth, float vheight
		)
		{
			Module1.glBindTexture (TEXTURE_2D, texture);
			DrawTexCoordMain (x, y, z, width, height, u, v, uwidth, vheight);
		}
		/// <summary>
		/// Disables the array for each set bit of kind. Given the mask from EnableClientState, it
		/// turns off only what that call turned on.
		/// </summary>
		public static void DisableClientState(byte kind)
		{
			for (int n = 0; n < 5; n++) {
				if ((kind & (1 << n)) != 0)
					GL.DisableClientState (ARY [n]);
			}
		}
		/// <summary>
		/// Enables the requested arrays, draws, then turns off only the arrays that were off
		/// before.
		/// </summary>
		public static void DrawInterleavedElements<T,U>(int kind, uint format, int stride,
			T[] pointer, uint mode, int count, uint type, U[] indices)
		{
			byte turnedOn = EnableClientState (kind);
			GL.InterleavedArrays<T> (format, stride, pointer);
			GL.DrawElements (mode, count, type, indices);
			DisableClientState (turnedOn);
		}
		/// <summary>
		/// Returns a mask of the requested arrays that were off and are now on. For kind 17 (vertex
		/// and texcoord) with vertex already on, it returns 16.
		/// </summary>
		public static byte EnableClientState (int kind)
		{
			byte turnedOn = 0;

			for (int n = 0; n < 5; n++) {
				if ((kind & (1 << n)) != 0)
					turnedOn |= (byte)(((IsEnableClientState (ARY [n]) == 0) ?1:0) << n);
			}
			return turnedOn;
		}
		/// <summary>
		/// Before Init, sProgList holds null and uniform() throws NullReferenceException.
		/// </summary>
		public static Program EnableProg(GU.Format f)
		{
			GU.Program prog = null;

			prog = sProgList[(int)f];
			GU.Program.Enable (prog);
			prog.uniform ();
			return prog;
		}
		public static void FillCube (
			float x, float y, float z, float len_x, float len_y, float len_z,
			uint abgr)
		{
		}
		public static void FillRect(RectangleF rect, uint abgr)
		{
			FillRect (rect.X, rect.Y, rect.Width, rect.Height, abgr);
		}
		/// <summary>
		/// Draws in the z = 0 plane.
		/// </summary>
		public static void FillRect(float x, float y,
			float width, float height, uint abgr)
		{
			FillRectZ (x, y, 0, width, height, abgr);
		}
		public static void FillRects(RectangleF[] rects, uint abgr)
		{
			for (int n = 0; n < rects.Length; n++)
				FillRect (rects [n], abgr);
		}
		/// <summary>
		/// The unit quad lies in the x = 0 plane from (0,0,0) to (0,1,1). It is stretched by len_y
		/// and len_z, the x scale 1 does not move it, and then it is placed at x, y, z.
		/// </summary>
		public static void FillRectX(float x, float y, float z,
			float len_y, float len_z, uint abgr)
		{
			float[] x0y0 = null;

			if (sBRectX == null) {
				x0y0 = new float[]{
					0, 0, 0, 0, 0, 1, 0, 1, 0, 0, 1, 1
				};
				sBRectX = CreateBRect (x0y0);
			}
			FillRectMain (Format.V3F, sBRectX, x, y, z, 1, len_y, len_z, abgr);
		}
		/// <summary>
		/// Same quad as FillRectX, with every normal pointing along -x.
		/// </summary>
		public static void FillRectXN(float x, float y, float z,
			float len_y, float len_z, uint abgr)
		{
			float[] x0y0 = null;
			float[] nor = null;

			if (sBRectXN == null) {
				x0y0 = new float[]{
					0, 0, 0, 0, 0, 1, 0, 1, 0, 0, 1, 1
				};
				nor = new float[]{
					-1, 0, 0, -1, 0, 0, -1, 0, 0, -1, 0, 0
				};
				sBRectXN = CreateBRectN (x0y0, nor);
			}
			FillRectMain (Format.N3F_V3F, sBRectXN,
				x, y, z, 1, len_y, len_z, abgr);
		}
		/// <summary>
		/// Unit quad in the y = 0 plane, stretched by len_x and len_z.
		/// </summary>
		public static void FillRectY(float x, float y, float z,
			float len_x, float len_z, uint abgr)
		{
			float[] x0z0  = null;

			if (sBRectY == null) {
				x0z0 = new float[]{
					0, 0, 0, 0, 0, 1, 1, 0, 0, 1, 0, 1
				};
				sBRectY = CreateBRect (x0z0);
			}
			FillRectMain (Format.V3F, sBRectY, x, y, z,
				len_x, 1, len_z, abgr);
		}
		/// <summary>
		/// Same quad as FillRectY, with every normal pointing along -y.
		/// </summary>
		public static void FillRectYN(float x, float y, float z,
			float len_x, float len_z, uint abgr)
		{
			float[] x0z0 = null;
			float[] nor = null;

			if (sBRectYN == null) {
				x0z0 = new float[]{
					0, 0, 0, 0, 0, 1, 1, 0, 0, 1, 0, 1
				};
				nor = new float[]{
					0, -1, 0, 0, -1, 0, 0, -1, 0, 0, -1, 0
				};
				sBRectYN = CreateBRectN (x0z0, nor);
			}
			FillRectMain (Format.N3F_V3F, sBRectYN,
				x, y, z, len_x, 1, len_z, abgr);
		}
		/// <summary>
		/// Unit quad in the z = 0 plane, corners listed in strip order (0,0),(0,1),(1,0),(1,1).
		/// With len_x 4 and len_y 2, corner (1,1,0) scales to (4,2,0) and then moves by x, y, z.
		/// </summary>
		public static void FillRectZ(float x, float y, float z,
			float len_x, float len_y, uint abgr)
		{
			float[] x0y0  = null;

			if (sBRectZ == null) {
				x0y0 = new float[]{
					0, 0, 0, 0, 1, 0, 1, 0, 0, 1, 1, 0
				};
				sBRectZ = CreateBRect (x0y0);
			}
			FillRectMain (Format.V3F, sBRectZ, x, y, z,
				len_x, len_y, 1, abgr);
		}
		/// <summary>
		/// Same quad as FillRectZ, with every normal pointing along +z.
		/// </summary>
		public static void FillRectZN(float x, float y, float z,
			float len_x, float len_y, uint abgr)
		{
			float[] x0y0 = null;
			float[] nor = null;

			if (sBRectZN == null) {
				x0y0 = new float[]{
					0, 0, 0, 0, 1, 0, 1, 0, 0, 1, 1, 0
				};
				nor = new float[]{
					0, 0, 1, 0, 0, 1, 0, 0, 1, 0, 0, 1
				};
				sBRectZN = CreateBRectN (x0y0, nor);
			}
			FillRectMain (Format.N3F_V3F, sBRectZN,
				x, y, z, len_x, len_y, 1, abgr);
		}
		/// <summary>
		/// A copy of the uniform colour sColor that U_ColorABGR sets, so a draw can give it back.
		/// </summary>
		public static float[] GetCurrentColor()
		{
			return (float[])sColor.Clone ();
		}
		/// <summary>
		/// An f of NONE is past the table's rows and throws IndexOutOfRangeException.
		/// </summary>
		public static int GetSize(GU.Format f, GU.BufType bt)
		{
			return sFormatSize [(int)f, (int)bt];
		}
		/// <summary>
		/// InitProg compiles shaders, so it has to come after GL.Init has made a context for the
		/// control's handle.
		/// </summary>
		public static nint[] Init(System.Windows.Forms.Control control)
		{
			nint[] p = null;
			PF.Init (control);
			p = GL.Init (control.Handle);
			InitProg ();
			return p;
		}
		/// <summary>
		/// Despite the name, it switches cap on when it was off. It returns the earlier state,
		/// which DrawTexCoord uses to restore it.
		/// </summary>
		public static byte IsEnable(uint cap)
		{
			byte enabled = IsEnabled (cap);
			if (enabled == 0)
				Enable (cap);
			return enabled;
		}
		/// <summary>
		/// Like IsEnable, it switches the client array on when it was off and returns the earlier
		/// state.
		/// </summary>
		public static byte IsEnableClientState(uint ary)
		{
			byte enabled;

			enabled = IsEnabled (ary);
			if (enabled == 0)
				GL.EnableClientState (ary);
			return enabled;
		}
		public static bool IsColor(GU.Format fmt)
		{
			switch (fmt) {
			case GU.Format.C4UB_V3F:
			case GU.Format.T2F_C4UB_V3F:
			case GU.Format.T2FA_C4UB_V3F:
				return true;
			}
			return false;
		}
		public static bool IsTexture(GU.Format fmt)
		{
			switch (fmt) {
			case GU.Format.T2F_V3F:
			case GU.Format.T2FA_V3F:
			case GU.Format.T2F_C4UB_V3F:
			case GU.Format.T2FA_C4UB_V3F:
				return true;
			}
			return false;
		}
		public static uint LinkProgram(string vert, string frag)
		{
			uint prog = CreateProgram (vert, frag);

			GL.LinkProgram (prog);
			return prog;
		}
		/// <summary>
		/// With RGBA4444 set, the bitmap goes through PF.ToRGBA4444 and CreateTexImage. Otherwise
		/// GL.TexImage2D uploads the bitmap directly, also with NEAREST filtering.
		/// </summary>
		public static uint LoadTexture(Bitmap bm)
		{
			uint bind;
			if(sRGBA4444)
				bind = CreateTexImage<ushort>(bm.Width, bm.Height, PF.ToRGBA4444(bm));
			else{
				bind = BindTexture ();
				TexParameterFilter(NEAREST);
				GL.TexImage2D (bm);
			}
			return bind;
		}
		public static uint LoadTexture(string filename)
		{
			return LoadTexture (new Bitmap (filename));
		}
		/// <summary>
		/// Cuts the bitmap into tiles row by row and loads each as its own texture. Integer
		/// division drops partial tiles: 100x64 in 32x32 tiles gives 3 by 2, so 6 ids.
		/// </summary>
		public static uint[] LoadTextureDiv(Bitmap bm, int width, int height)
		{
			int c, m, n, x, y;
			uint[] p = null;
			m = bm.Width / width;
			n = bm.Height / height;
			p = new uint[m * n];
			for (y = 0, c = 0; y < n; y++) {
				for (x = 0; x < m; x++, c++) {
					Rectangle rc = new Rectangle (x * width, y * height, width, height);
					p [c] = LoadTexture (bm.Clone (rc, bm.PixelFormat));
				}
			}
			return p;
		}
		public static uint[] LoadTextureDiv(string filename, int width, int height)
		{
			return LoadTextureDiv (new Bitmap (filename), width, height);
		}
		/// <summary>
		/// Applies one filter to both minification and magnification of the bound texture.
		/// </summary>
		public static void TexParameterFilter(int param)
		{
			Module1.glTexParameteri (TEXTURE_2D, TEXTURE_MIN_FILTER, param);
			Module1.glTexParameteri (TEXTURE_2D, TEXTURE_MAG_FILTER, param);
		}
		public static void TexParameterWrap(int param)
		{
			Module1.glTexParameteri (TEXTURE_2D, TEXTURE_WRAP_S, param);
			Module1.glTexParameteri (TEXTURE_2D, TEXTURE_WRAP_T, param);
		}
		/// <summary>
		/// Same byte order as ClearColor. Only sColor changes, and the shader sees it at the next
		/// uniform() call.
		/// </summary>
		public static void U_ColorABGR(uint abgr)
		{
			sColor [0] = (float)(abgr & 0xFF) / 0xFF;
			sColor [1] = (float)(abgr >> 8 & 0xFF) / 0xFF;
			sColor [2] = (float)(abgr >> 16 & 0xFF) / 0xFF;
			sColor [3] = (float)(abgr >> 24 & 0xFF) / 0xFF;
		}
		/// <summary>
		/// Resets only the top of the stack, so lower entries saved by U_PushMatrix keep their
		/// values.
		/// </summary>
		public static void U_LoadIdentity()
		{
			Matrix4x4 c = Matrix4x4.Identity;
			sMatList [sMatIdx] = c;
		}
		public static void U_LookAt(

			float eyex, float eyey, float eyez,
			float centerx, float centery, float centerz,
			float upx, float upy, float upz
		)
		{
			Matrix4x4 c;
			Vector3 center, eye, up;
			up = new Vector3 (upx, upy, upz);
			center = new Vector3 (centerx, centery, centerz);
			eye = new Vector3 (eyex, eyey, eyez); 
			// As with every U_ transform, the new matrix is multiplied on the left of the current
			// one. Under System.Numerics row vectors, it therefore acts on vertices before the
			// existing transforms.
			c = Matrix4x4.Multiply (
				Matrix4x4.CreateLookAt (eye, center, up),
				(Matrix4x4)sMatList [sMatIdx]
			);
			sMatList [sMatIdx] = c;
		}
		public static void U_Ortho(float left, float right,
			float bottom, float top, float zNear, float zFar)
		{
			Matrix4x4 c = Matrix4x4.Multiply (
				Matrix4x4.CreateOrthographicOffCenter
					(left, right, bottom, top, zNear, zFar),
				(Matrix4x4)sMatList [sMatIdx]
			);
			sMatList [sMatIdx] = c;
		}
		public static void U_Frustum(float left, float right,
			float bottom, float top, float zNear, float zFar)
		{
			Matrix4x4 c = Matrix4x4.Multiply (
				Matrix4x4.CreatePerspectiveOffCenter
					(left, right, bottom, top, zNear, zFar),
				(Matrix4x4)sMatList [sMatIdx]
			);
			sMatList [sMatIdx] = c;
		}
		/// <summary>
		/// Only moves the top down; the slot above keeps its old matrix until the next push
		/// overwrites it.
		/// </summary>
		public static void U_PopMatrix()
		{
			sMatIdx--;
		}
		/// <summary>
		/// Copies the current top into a new slot above it, so later transforms change only the
		/// copy until U_PopMatrix.
		/// </summary>
		public static void U_PushMatrix()
		{
			int n;
			ValueType[] list = null;
			sMatIdx++;
			// Grows the array by one slot whenever the stack outgrows it.
			if (sMatIdx >= sMatList.Length) {
				n = sMatList.Length;
				list = sMatList;
				sMatList = new ValueType[n + 1];
				Array.Copy (list, sMatList, n);
			}
			// Unboxing and re-boxing gives the new slot its own matrix, separate from the one
			// below.
			sMatList [sMatIdx] = (ValueType)(Matrix4x4)sMatList [sMatIdx - 1];
		}
		/// <summary>
		/// FillRectMain calls U_Translate and then this, so each vertex is scaled first and
		/// translated second.
		/// </summary>
		public static void U_Scale(float x, float y, float z)
		{
			Matrix4x4 c = Matrix4x4.Multiply (
				Matrix4x4.CreateScale (x, y, z),
				(Matrix4x4)sMatList [sMatIdx]
			);
			sMatList [sMatIdx] = c;
		}
		public static void U_Translate(float x, float y, float z)
		{
			Matrix4x4 c = Matrix4x4.Multiply (
				Matrix4x4.CreateTranslation (x, y, z),
				(Matrix4x4)sMatList [sMatIdx]
			);
			sMatList [sMatIdx] = c;
		}
		public static Dictionary<uint, byte>	sTypeSize = null;
		/// <summary>
		/// Builds the byte sizes on first use. A type not listed throws KeyNotFoundException.
		/// </summary>
		public static byte get_TypeSize(uint type)
		{
			if (sTypeSize == null) {
				sTypeSize = new Dictionary<uint, byte> ();
				sTypeSize.Add (BYTE, 1);
				sTypeSize.Add (SHORT, 2);
				sTypeSize.Add (INT, 4);
				sTypeSize.Add (FLOAT, 4);		// int, float
				sTypeSize.Add (UNSIGNED_BYTE, 1);
				sTypeSize.Add (UNSIGNED_SHORT, 2);
				sTypeSize.Add (UNSIGNED_INT, 4);// uint
			}
			return sTypeSize [type];
		}
	}
}
