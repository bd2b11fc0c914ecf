using System;
using System.Numerics;

namespace IxtaDor {
	/// <summary>
	/// The other half of GL: context creation and the GL 1.5/2.0/3.0 calls (buffers, vertex
	/// arrays, shaders, uniforms) that GU, BufData and Primitive use.
	/// </summary>
	public partial class GL {
		public const uint COMPILE_STATUS = 0x8B81;

		public const uint LINK_STATUS = 0x8B82;

		public const uint TEXTURE_MAG_FILTER = 0x2800;

		public const uint TEXTURE_MIN_FILTER = 0x2801;

		public const uint TEXTURE_WRAP_S = 0x2802;

		public const uint TEXTURE_WRAP_T = 0x2803;

		/// <summary>
		/// OpenGLの初期化：ウィンドウにピクセルフォーマットを設定し、描画コンテキストを作成してカレントにする
		/// </summary>
		/// <param name="hwnd">ウィンドウハンドル</param>
		/// <returns>{ デバイスコンテキスト, 描画コンテキスト }。失敗時は両方 0</returns>
		unsafe public static nint[] Init(IntPtr hwnd) {
			PIXELFORMATDESCRIPTOR pfd = new PIXELFORMATDESCRIPTOR();
			pfd.nSize = (ushort)sizeof(PIXELFORMATDESCRIPTOR);
			pfd.nVersion = 1;
			// PFD_DRAW_TO_WINDOW | PFD_SUPPORT_OPENGL | PFD_DOUBLEBUFFER
			pfd.dwFlags = 0x04 | 0x20 | 0x01;
			pfd.iPixelType = 0;		// PFD_TYPE_RGBA
			pfd.cColorBits = 32;
			pfd.cAlphaBits = 8;
			pfd.cDepthBits = 24;
			pfd.iLayerType = 0;		// PFD_MAIN_PLANE

			sHDC = Module1.GetDC(hwnd.ToInt32());
			if (sHDC == null) {
				return new nint[] { 0, 0 };
			}
			int format = Module1.ChoosePixelFormat(sHDC, &pfd);
			if (format == 0 || Module1.SetPixelFormat(sHDC, format, &pfd) == 0) {
				return new nint[] { 0, 0 };
			}
			sHGLRC = Module1.wglCreateContext(sHDC);
			if (sHGLRC == null || Module1.wglMakeCurrent(sHDC, sHGLRC) == 0) {
				return new nint[] { 0, 0 };
			}
			return new nint[] { (nint)sHDC, (nint)sHGLRC };
		}

		/// <summary>
		/// 垂直同期の間隔を設定する
		/// </summary>
		public static bool SwapIntervalEXT(int interval) {
			return Module1.wglSwapIntervalEXT(interval) != 0;
		}

		/// <summary>
		/// 溜まっているエラーを全て取り出して表示する
		/// </summary>
		public static void CheckGLError() {
			uint err;
			while ((err = Module1.glGetError()) != 0) {
				Console.WriteLine("IxtaDor.GL#CheckGLError 0x" + err.ToString("X4"));
			}
		}

		/// <summary>
		/// テクスチャ名を1つ作成する（バインドはしない）
		/// </summary>
		unsafe public static uint CreateTexture() {
			uint id = 0;
			Module1.glGenTextures(1, &id);
			return id;
		}

		/// <summary>
		/// バッファオブジェクト名を1つ作成する
		/// </summary>
		unsafe public static uint CreateBuffer() {
			uint id = 0;
			Module1.glGenBuffers(1, &id);
			return id;
		}

		/// <summary>
		/// 頂点配列オブジェクト名を1つ作成する
		/// </summary>
		unsafe public static uint CreateVertexArray() {
			uint id = 0;
			Module1.glGenVertexArrays(1, &id);
			return id;
		}

		public static void BindBuffer(uint target, uint buffer) {
			Module1.glBindBuffer(target, buffer);
		}

		public static void BindVertexArray(uint array) {
			Module1.glBindVertexArray(array);
		}

		/// <summary>
		/// 頂点属性の登録
		/// </summary>
		/// <param name="offset">バインド中の ARRAY_BUFFER 先頭からのバイト位置</param>
		unsafe public static void VertexAttribPointer(uint index, int size, uint type, byte normalized, int stride, int offset) {
			Module1.glVertexAttribPointer(index, size, type, normalized, stride, (void*)offset);
		}

		public static void EnableVertexAttribArray(uint index) {
			Module1.glEnableVertexAttribArray(index);
		}

		public static void DisableVertexAttribArray(uint index) {
			Module1.glDisableVertexAttribArray(index);
		}

		public static void UseProgram(uint program) {
			Module1.glUseProgram(program);
		}

		/// <summary>
		/// 4x4行列の uniform 設定
		/// </summary>
		/// <param name="value">箱詰めされた Matrix4x4。M11…M44 の並びをそのまま渡す</param>
		unsafe public static void UniformMatrix4fv(int location, int count, byte transpose, ValueType value) {
			Matrix4x4 m = (Matrix4x4)value;
			Module1.glUniformMatrix4fv(location, count, transpose, &m.M11);
		}

		unsafe public static void Uniform4fv(int location, int count, float[] value) {
			fixed (float* p = value) {
				Module1.glUniform4fv(location, count, p);
			}
		}

		public static uint CreateShader(uint type) {
			return Module1.glCreateShader(type);
		}

		/// <summary>
		/// シェーダーソースの登録。長さを明示して渡すので終端の 0 は不要
		/// </summary>
		unsafe public static void ShaderSource(uint shader, byte[] source) {
			fixed (byte* p = source) {
				sbyte* s = (sbyte*)p;
				int len = source.Length;
				Module1.glShaderSource(shader, 1, &s, &len);
			}
		}

		public static void CompileShader(uint shader) {
			Module1.glCompileShader(shader);
		}

		unsafe public static int GetShaderiv(uint shader, uint pname) {
			int v = 0;
			Module1.glGetShaderiv(shader, pname, &v);
			return v;
		}

		public static uint CreateProgram() {
			return Module1.glCreateProgram();
		}

		public static void AttachShader(uint program, uint shader) {
			Module1.glAttachShader(program, shader);
		}

		public static void DeleteShader(uint shader) {
			Module1.glDeleteShader(shader);
		}

		public static void LinkProgram(uint program) {
			Module1.glLinkProgram(program);
		}

		unsafe public static int GetProgramiv(uint program, uint pname) {
			int v = 0;
			Module1.glGetProgramiv(program, pname, &v);
			return v;
		}

		/// <summary>
		/// The string overload sends the name without a terminating zero byte, so one is added
		/// here when missing.
		/// </summary>
		unsafe public static int GetAttribLocation(uint program, byte[] name) {
			if (name.Length == 0 || name[name.Length - 1] != 0) {
				System.Array.Resize(ref name, name.Length + 1);
			}
			fixed (byte* p = name) {
				return Module1.glGetAttribLocation(program, (sbyte*)p);
			}
		}

		/// <summary>
		/// name must already end with a zero byte (the string overload adds it).
		/// </summary>
		unsafe public static int GetUniformLocation(uint program, byte[] name) {
			fixed (byte* p = name) {
				return Module1.glGetUniformLocation(program, (sbyte*)p);
			}
		}

		unsafe public static void GetFloatv(uint pname, float[] data) {
			fixed (float* p = data) {
				Module1.glGetFloatv(pname, p);
			}
		}
	}

}
