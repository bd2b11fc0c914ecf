using System;

namespace IxtaDor {
	/// <summary>
	/// GLをC#へ移植
	/// </summary>
	///
	public partial class GL {
		/// <summary>
		/// 対象ディスプレイ
		/// </summary>
		private unsafe static HDC__* sHDC;

		/// <summary>
		/// ディスプレイコンテキスト
		/// </summary>
		private unsafe static HGLRC__* sHGLRC;

		public const int ALPHA = 6406;

		public static uint ALPHA_TEST;

		public static uint AMBIENT;

		public static uint ARRAY_BUFFER;

		public static uint BGRA_EXT;

		public static uint BLEND;

		public static uint BYTE;

		public static uint C4UB_V2F;

		public static uint C4UB_V3F;

		public static uint COLOR_ARRAY;

		public static uint COLOR_BUFFER_BIT;

		public static uint CURRENT_COLOR;

		public static uint DEPTH_BUFFER_BIT;

		public static uint DEPTH_TEST;

		public static uint DIFFUSE;

		public static uint DOUBLE;

		public static uint DYNAMIC_DRAW;

		public static uint ELEMENT_ARRAY_BUFFER;

		public static uint FLOAT;

		public static uint FRAGMENT_SHADER;

		public static uint GEQUAL;

		public static uint GREATER;

		public static uint INDEX_ARRAY;

		public static uint INT;

		public static uint LINEAR;

		public static uint LINES;

		public static uint LIGHT0;

		public static uint LIGHTING;

		public static int NEAREST;

		public static uint NORMAL_ARRAY;

		public static uint ONE;

		public static uint ONE_MINUS_SRC_ALPHA;

		public static uint POSITION;

		public static uint PROJECTION;

		public static int REPEAT;

		public const int RGBA = 6408;

		public static uint SHORT;

		public static uint SRC_ALPHA;

		public static uint STATIC_DRAW;

		public static uint STREAM_DRAW;

		public static uint TEXTURE_2D;

		public static uint TEXTURE_COORD_ARRAY;

		public static uint TRIANGLES;

		public static uint TRIANGLE_STRIP;

		public static uint UNSIGNED_BYTE;

		public static uint UNSIGNED_INT;

		public static uint UNSIGNED_SHORT;

		public static uint UNSIGNED_SHORT_4_4_4_4;

		public static uint UNSIGNED_SHORT_4_4_4_4_REV;

		public static uint VERTEX_ARRAY;

		public static uint VERTEX_SHADER;

		/// <summary>
		/// The static constructor gives the fields their values before any member of GL is used, so
		/// static field initializers that read these fields would see zero.
		/// </summary>
		static GL() {
			// 変数の初期化
			// 分類無し
			GL.TRIANGLE_STRIP = 5u;
			GL.TRIANGLES = 4u;
			GL.LINES = 1u;
			GL.LIGHT0 = 16384u;
			GL.LIGHTING = 2896u;
			GL.CURRENT_COLOR = 2816u;
			GL.DEPTH_TEST = 2929u;
			GL.ALPHA_TEST = 3008u;
			GL.TEXTURE_2D = 3553u;
			GL.BLEND = 3042u;
			GL.BGRA_EXT = 32993u;
			GL.UNSIGNED_SHORT = 5123u;
			GL.SHORT = 5122u;
			GL.BYTE = 5120u;
			GL.INT = 5124u;
			GL.UNSIGNED_INT = 5125u;
			GL.FLOAT = 5126u;
			GL.DOUBLE = 5130u;
			GL.SRC_ALPHA = 770u;
			GL.ONE_MINUS_SRC_ALPHA = 771u;
			GL.ONE = 1u;
			// REPEAT and NEAREST are int instead of uint because the texture parameter calls take
			// a signed value.
			GL.REPEAT = 10497;
			GL.STREAM_DRAW = 35040u;
			GL.STATIC_DRAW = 35044u;
			GL.DYNAMIC_DRAW = 35048u;
			GL.ARRAY_BUFFER = 34962u;
			GL.ELEMENT_ARRAY_BUFFER = 34963u;
			GL.VERTEX_ARRAY = 32884u;
			GL.COLOR_ARRAY = 32886u;
			GL.NORMAL_ARRAY = 32885u;
			GL.INDEX_ARRAY = 32887u;
			GL.TEXTURE_COORD_ARRAY = 32888u;
			GL.C4UB_V2F = 10786u;
			GL.C4UB_V3F = 10787u;
			GL.AMBIENT = 4608u;
			GL.DIFFUSE = 4609u;
			GL.POSITION = 4611u;
			// COLOR_BUFFER_BIT and LIGHT0 share the same number; they belong to different
			// parameter kinds, so that does not clash.
			GL.COLOR_BUFFER_BIT = 16384u;
			GL.DEPTH_BUFFER_BIT = 256u;
			GL.PROJECTION = 5889u;
			GL.LINEAR = 9729u;
			GL.NEAREST = 9728;
			GL.GEQUAL = 518u;
			GL.GREATER = 516u;
			GL.UNSIGNED_SHORT_4_4_4_4_REV = 33637u;
			GL.UNSIGNED_SHORT_4_4_4_4 = 32819u;
			GL.UNSIGNED_BYTE = 5121u;
			GL.VERTEX_SHADER = 35633u;
			GL.FRAGMENT_SHADER = 35632u;
		}

		/// <summary>
		/// アルファ比較関数の登録
		/// </summary>
		/// <param name="func">func 比較関数を表す定数 A-GL_NEVER GL_LESS GL_EQUAL GL_LEQUAL GL_GREATER GL_NOTEQUAL GL_GEQUAL GL_ALWAYS のいずれか。</param>
		/// <param name="re">比較の参照値を指定する</param>
		public static void AlphaFunc(uint func, float re) {
			Module1.glAlphaFunc(func, re);
		}

		/// <summary>
		/// テクスチャをアクティブにする
		/// </summary>
		/// <param name="target">テクスチャターゲットを表す定数 A-GL_TEXTURE_1D, GL_TEXTURE_2D , GL_TEXTURE_3D, GL_TEXTURE_CUBE_MAP </param>
		/// <param name="texture">テクスチャ番号を表す符号無し整数</param>
		public static void BindTexture(uint target, uint texture) {
			Module1.glBindTexture(target, texture);
		}

		/// <summary>
		/// This overload always binds to the 2D target.
		/// </summary>
		public static void BindTexture(uint texture) {
			BindTexture(TEXTURE_2D, texture);
		}

		/// <summary>
		/// ブレンド係数の登録
		/// </summary>
		/// <param name="sfactor">sfactor 係数計算に使用されるソースブレンド係数。A-GL_ZERO GL_ONE GL_SRC_COLOR GL_ONE_MINUS_SRC_COLOR GL_DST_COLOR GL_ONE_MINUS_DST_COLOR GL_SRC_ALPHA GL_ONE_MINUS_SRC_ALPHA GL_DST_ALPHA GL_ONE_MINUS_DST_ALPHA GL_CONSTANT_COLOR GL_ONE_MINUS_CONSTANT_COLOR GL_CONSTANT_ALPHA GL_ONE_MINUS_CONSTANT_ALPHA GL_SRC_ALPHA_SATURATE　Bit-A-GL_SRC1_COLOR GL_ONE_MINUS_SRC1_COLOR GL_SRC1_ALPHA GL_ONE_MINUS_SRC1_ALPHA のいずれか。</param>
		/// <param name="dfactor">dfactor 係数計算に使用される表示ブレンド係数。A-GL_ZERO GL_ONE GL_SRC_COLOR GL_ONE_MINUS_SRC_COLOR GL_DST_COLOR GL_ONE_MINUS_DST_COLOR GL_SRC_ALPHA GL_ONE_MINUS_SRC_ALPHA GL_DST_ALPHA GL_ONE_MINUS_DST_ALPHA GL_CONSTANT_COLOR GL_ONE_MINUS_CONSTANT_COLOR GL_CONSTANT_ALPHA GL_ONE_MINUS_CONSTANT_ALPHA のいずれか。</param>
		public static void BlendFunc(uint sfactor, uint dfactor) {
			Module1.glBlendFunc(sfactor, dfactor);
		}

		/// <summary>
		/// フレームバッファのクリア
		/// </summary>
		/// <param name="mask">Mask GL_COLOR_BUFFER_BIT, GL_ACCUM_BUFFER_BIT, GL_STENCIL_BUFFER_BIT のゼロまたは論理和</param>
		public static void Clear(uint mask) {
			Module1.glClear(mask);
		}

		/// <summary>
		/// カラーバッファのクリア値を登録
		/// </summary>
		/// <param name="red">red 赤要素を表す符号無し実数</param>
		/// <param name="green">green 緑要素を表す符号無し実数</param>
		/// <param name="blue">blue 青要素を表す符号無し実数</param>
		/// <param name="alpha">alpha 透明度を表す符号無し実数</param>
		public static void ClearColor(float red, float green, float blue, float alpha) {
			Module1.glClearColor(red, green, blue, alpha);
		}

		/// <summary>
		/// (R, G, B, 1)で色を指定
		/// </summary>
		/// <param name="red">red 赤要素を表す符号無し実数</param>
		/// <param name="green">green 緑要素を表す符号無し実数</param>
		/// <param name="blue">blue 青要素を表す符号無し実数</param>
		public static void Color3ub(byte red, byte green, byte blue) {
			Module1.glColor3ub(red, green, blue);
		}

		/// <summary>
		/// (R, G, B, A)で色を指定
		/// </summary>
		/// <param name="red">red 赤要素を表す符号無し実数</param>
		/// <param name="green">green 緑要素を表す符号無し実数</param>
		/// <param name="blue">blue 青要素を表す符号無し実数</param>
		/// <param name="alpha">alpha 透明度を表す符号無し実数</param>
		public static void Color4ub(byte red, byte green, byte blue, byte alpha) {
			Module1.glColor4ub(red, green, blue, alpha);
		}

		/// <summary>
		/// 色情報の登録
		/// </summary>
		/// <param name="size">size 1要素当たりの符号無し整数和</param>
		/// <param name="type">type データ型</param>
		/// <param name="stride">stride 連続した2頂点情報の先頭アドレスの差</param>
		/// <param name="pointer">pointer 色情報の先頭アドレス</param>
		public unsafe static void ColorPointer<T>(int size, uint type, int stride, T[] pointer) {
			// PF.Ptr turns the managed array into a raw address. GL reads through that pointer
			// later, at draw time, so the array has to stay at that address until drawing is done.
			Module1.glColorPointer(size, type, stride, PF.Ptr(pointer));
		}

		/// <summary>
		/// 色情報の登録
		/// </summary>
		/// <param name="size">size 1要素当たりの符号無し整数和</param>
		/// <param name="type">type データ型</param>
		/// <param name="stride">stride 連続した2頂点情報の先頭アドレスの差</param>
		/// <param name="pointer">pointer 色情報の先頭アドレス</param>
		public unsafe static void ColorPointer(int size, uint type, int stride, IntPtr pointer) {
			Module1.glColorPointer(size, type, stride, (void*)pointer);
		}

		/// <summary>
		/// 配列の許可の取り消し
		/// </summary>
		/// <param name="ary">ary 配列タイプを示す定数 GL_VERTEX_ARRAY, GL_COLOR_ARRAY, GL_NORMAL_ARRAY, GL_TEXTURE_COORD_ARRAY のいずれか。</param>
		public static void DisableClientState(uint ary) {
			Module1.glDisableClientState(ary);
		}

		/// <summary>
		/// 色配列、位置配列の順に配列へ格納された情報
		/// </summary>
		/// <param name="mode">mode 図形のトポロジーを表す定数 GL_TRIANGLE_STRIP, GL_TRIANGLES, GL_POINTS, GL_LINES, GL_LINE_LOOP,GL_LINE_STRIP, GL_TRIANGLE_FAN, GL_QUAD_STRIP, GL_QUADS, GL_POLYGON 又はそのいずれか。</param>
		/// <param name="first">first 頂点インデックスの開始値</param>
		/// <param name="count">count 図形に使用する頂点数のカウント</param>
		public static void DrawArrays(uint mode, int first, int count) {
			Module1.glDrawArrays(mode, first, count);
		}

		/// <summary>
		/// 図形の描出
		/// </summary>
		/// <param name="mode">mode 図形のトポロジーを表す定数 GL_TRIANGLE_STRIP, GL_TRIANGLES, GL_POINTS, GL_LINES, GL_LINE_LOOP,GL_LINE_STRIP, GL_TRIANGLE_FAN, GL_QUAD_STRIP, GL_QUADS, GL_POLYGON 又はそのいずれか。</param>
		/// <param name="count">count 図形に使用する頂点数のカウント</param>
		/// <param name="type">type インデックス配列のデータタイプ。標準では GL_UNSIGNED_BYTE(8 bit), GL_UNSIGNED_SHORT(16 bit), GL_UNSIGNED_INT(32 bit)のいずれか。GL_UNSIGNED_SHORT_4_4_4_4_REV(16 bit)も指定可能。</param>
		/// <param name="indices">indices 描出する頂点インデックス配列へのポインター</param>
		unsafe public static void DrawElements<T>(uint mode, int count, uint type, T[] indices) {
			Module1.glDrawElements(mode, count, type, PF.Ptr(indices));
		}
		/// <summary>
		/// With an index buffer bound, the last argument is a byte offset into that buffer, not an
		/// address; IntPtr.Zero + offset builds that offset.
		/// </summary>
		unsafe public static void DrawElements(uint mode, int count, uint type, int offset) {
			DrawElements(mode, count, type, IntPtr.Zero + offset);
		}
		unsafe public static void DrawElements(uint mode, int count, uint type, IntPtr indices) {
			Module1.glDrawElements(mode, count, type, (void*)indices);
		}

		/// <summary>
		/// OpenGLの機能を有効にする
		/// </summary>
		/// <param name="cap">cap A-GL_LIGHT0〜7, GL_ALPHA_TEST,GL_BLEND,GL_LINE_SMOOTH等</param>
		public static void Enable(uint cap) {
			Module1.glEnable(cap);
		}

		/// <summary>
		/// 配列の許可
		/// </summary>
		/// <param name="ary">ary 配列タイプを示す定数 GL_VERTEX_ARRAY, GL_COLOR_ARRAY, GL_NORMAL_ARRAY, GL_TEXTURE_COORD_ARRAY のいずれか。</param>
		public static void EnableClientState(uint ary) {
			Module1.glEnableClientState(ary);
		}

		/// <summary>
		/// OpenGLの転送の保証
		/// </summary>
		public static void Finish() {
			Module1.glFinish();
		}

		/// <summary>
		/// OpenGLの転送の停止
		/// </summary>
		public static void Flush() {
			Module1.glFlush();
		}

		public static int GetAttribLocation(uint program, string name) {
			// The name bytes are passed without a terminating zero byte added here.
			return GetAttribLocation(program, System.Text.Encoding.ASCII.GetBytes(name));
		}

		/// <summary>
		/// Maps a managed array's element type to the matching GL data type. Any other element type
		/// gives 0, which is not a valid type value.
		/// </summary>
		public static uint GetType(System.Array ary) {
			var	t = ary.GetType();
			if (t == typeof(byte[])) 	return UNSIGNED_BYTE;
			if (t == typeof(ushort[])) 	return UNSIGNED_SHORT;
			if (t == typeof(uint[]))	return UNSIGNED_INT;
			if (t == typeof(sbyte[]))	return BYTE;
			if (t == typeof(short[]))	return SHORT;
			if (t == typeof(int[]))		return INT;
			if (t == typeof(float[]))	return FLOAT;
			if (t == typeof(double[]))	return DOUBLE;
			return 0;
		}
		public static int GetUniformLocation(uint program, string name) {
			var	aryname = System.Text.Encoding.ASCII.GetBytes(name);
			// Resize adds one zero byte at the end, so the native side gets a zero-terminated
			// ASCII name.
			System.Array.Resize(ref aryname, aryname.Length + 1);
			return GetUniformLocation(program, aryname);
		}

		/// <summary>
		/// 待機状態インターリーブ配列の置き換え
		/// </summary>
		/// <param name="format">format 配列のフォーマット。GL_V2F, GL_V2FGL_TF, GL_C4UB_V2F, GL_C4UB_V3F, GL_C3F_V3F, GL_N3F_V3F, GL_C4F_N3F_V3F, GL_T2F_V3F, GL_T4F_V4F, GL_T2F_C4UB_V3F, GL_T2F_C3F_V3F, GL_T2F_N3F_V3F, GL_T2F_C4F_N3F_V3F 又はそのいずれか。</param>
		/// <param name="stride">stride format に与えたフォーマットの連続した 1 頂点情報の先頭アドレスの差。 stride が正の時、連続する配列のインデックスは小さい順でなければならない。</param>
		/// <param name="pointer">pointer 配列の先頭アドレス</param>
		public unsafe static void InterleavedArrays<T>(uint format, int stride, T[] pointer) {
			Module1.glInterleavedArrays(format, stride, PF.Ptr(pointer));
		}
		unsafe public static void InterleavedArrays(uint format, int stride, void* pointer) {
			Module1.glInterleavedArrays(format, stride, pointer);
		}

		/// <summary>
		/// 対応するOpenGLの機能が有効かどうかを調べる
		/// </summary>
		/// <param name="cap">glEnable や glDisable で設定可能な定数</param>
		/// <returns>有効の場合、GL_TRUEが返される。それ以外場合、GL_FALSEが返される。一致する機能が無い場合は、GL_INVALID_ENUMエラーが引き起こされ 0 が返される。</returns>
		public static byte IsEnabled(uint cap) {
			return Module1.glIsEnabled(cap);
		}

		public static void Lightf(uint light, uint pname, float param) {
			Module1.glLightf(light, pname, param);
		}
		public static void LineWidth(float width) {
			Module1.glLineWidth(width);
		}

		/// <summary>
		/// 単位行列の行列にカレント行列を設定する。
		/// </summary>
		public static void LoadIdentity() {
			Module1.glLoadIdentity();
		}

		/// <summary>
		/// 視線行列作成（射影行列、カメラ行列は指定してください）
		/// </summary>
		/// <param name="eyex">視点x</param>
		/// <param name="eyey">視点y</param>
		/// <param name="eyez">視点z</param>
		/// <param name="centerx">参照点x</param>
		/// <param name="centery">参照点y</param>
		/// <param name="centerz">参照点z</param>
		/// <param name="upx">視線上方向ベクトルｘ</param>
		/// <param name="upy">視線上方向ベクトルｙ</param>
		/// <param name="upz">視線上方向ベクトルｚ</param>
		public static void LookAt(float eyex, float eyey, float eyez,
			float centerx, float centery, float centerz, float upx, float upy, float upz) {
			Module1.gluLookAt(eyex, eyey, eyez, centerx, centery, centerz, upx, upy, upz);
		}

		/// <summary>
		/// OpenGLの描画サーフェイスを設定する
		/// </summary>
		/// <param name="ipHWnd">ウィンドウハンドルへの参照</param>
		unsafe public static IntPtr MakeCurrent(IntPtr ipHWnd) {

			// The device context is kept in sHDC; SwapBuffers and the no-argument MakeCurrent
			// later use it.
			sHDC = Module1.GetDC(ipHWnd.ToInt32());
			// wglMakeCurrent returns zero on failure, and this method then returns IntPtr.Zero
			// instead of the device context.
			if (Module1.wglMakeCurrent(sHDC, sHGLRC) == 0) {
				return IntPtr.Zero;
			} else {
				return (IntPtr)(void*)sHDC;
			}
		}

		/// <summary>
		/// OpenGLの描画サーフェイスを設定する
		/// </summary>
		/// <param name="e">描画イベントの引数</param>
		unsafe public static IntPtr MakeCurrent(System.Windows.Forms.PaintEventArgs e) {
			// The device context comes from the paint event's Graphics and is stored in sHDC for
			// later SwapBuffers calls.
			IntPtr	i = e.Graphics.GetHdc();
			sHDC = (HDC__*)i.ToInt32();
			if (Module1.wglMakeCurrent(sHDC, sHGLRC) == 0) {
				return IntPtr.Zero;
			} else {
				return (IntPtr)(void*)sHDC;
			}
		}

		/// <summary>
		/// Passing a null rendering context releases the current context from this thread; the
		/// return value reports whether that worked.
		/// </summary>
		unsafe public static bool MakeCurrent() {
			return Module1.wglMakeCurrent(sHDC, null) != 0;
		}

		/// <summary>
		/// カレント行列スタック上でカレント行列にすることのできる行列を指定する
		/// </summary>
		/// <param name="mode">mode 変換モードを指定する A-GL_MODELVIEW GL_PROJECTION GL_TEXTURE GL_COLOR GL_MODELVIEW_MATRIX GL_PROJECTION_MATRIX GL_TEXTURE_MATRIX いずれか</param>
		public static void MatrixMode(uint mode) {
			Module1.glMatrixMode(mode);
		}

		/// <summary>
		/// 法線の登録
		/// </summary>
		/// <param name="type">type 法線情報のデータ型。GL_BYTE, GL_SHORT, GL_INT, GL_FLOAT, GL_DOUBLE のいずれか。</param>
		/// <param name="stride">stride 連続した 2 法線情報の先頭アドレスの差</param>
		/// <param name="pointer">pointer 法線情報の先頭アドレス</param>
		unsafe public static void NormalPointer<T>(uint type, int stride, T[] pointer) {
			Module1.glNormalPointer(type, stride, PF.Ptr(pointer));
		}
		unsafe public static void NormalPointer(uint type, int stride, IntPtr pointer) {
			Module1.glNormalPointer(type, stride, (void*)pointer);
		}

		/// <summary>
		/// 並行投影行列の設定
		/// </summary>
		/// <param name="left">left 左側クリップ平面を規定する座標にある垂直クリップ平面の座標</param>
		/// <param name="right">right 右側クリップ平面を規定する座標にある垂直クリップ平面の座標</param>
		/// <param name="bottom">bottom 左右両下側クリップ平面を規定する座標にある水平クリップ平面の座標</param>
		/// <param name="top">top 左右両上側クリップ平面を規定する座標にある水平クリップ平面の座標</param>
		/// <param name="zNear">zNear 前側クリップ平面を規定する座標にあるデプス方向の座標</param>
		/// <param name="zFar">zFar 後側クリップ平面を規定する座標にあるデプス方向の座標</param>
		public static void Ortho(double left, double right, double bottom, double top, double zNear, double zFar) {
			Module1.glOrtho(left, right, bottom, top, zNear, zFar);
		}

		/// <summary>
		/// カレントマトリクススタックから1段弾き出す。
		/// </summary>
		public static void PopMatrix() {
			Module1.glPopMatrix();
		}

		/// <summary>
		/// カレントマトリクススタックに1段積む。
		/// </summary>
		public static void PushMatrix() {
			Module1.glPushMatrix();
		}

		/// <summary>
		/// 長方形の描画
		/// </summary>
		/// <param name="x1">x1 長方形の x 座標</param>
		/// <param name="y1">y1 長方形の y 座標</param>
		/// <param name="x2">x2 長方形の x 座標の末尾</param>
		/// <param name="y2">y2 長方形の y 座標の末尾</param>
		public static void Recti(int x1, int y1, int x2, int y2) {
			Module1.glRecti(x1, y1, x2, y2);
		}

		/// <summary>
		/// カレント行列に (x, y, z) 軸周りの回転を適用する。
		/// </summary>
		/// <param name="angle">angle カレント行列に回転を適用する角度を度数で与える</param>
		public static void Rotatef(float angle, float x, float y, float z) {
			Module1.glRotatef(angle, x, y, z);
		}

		/// <summary>
		/// XYZ 軸方向に拡大・縮小を適用する
		/// </summary>
		public static void Scalef(float x, float y, float z) {
			Module1.glScalef(x, y, z);
		}

		public static void ShaderSource(uint shader, string source) {
			// The source bytes are passed without a terminating zero byte added here.
			ShaderSource(shader, System.Text.Encoding.ASCII.GetBytes(source));
		}

		/// <summary>
		/// ダブルバッファリング時にバッファを切り替える。
		/// </summary>
		unsafe public static bool SwapBuffers() {
			return Module1.SwapBuffers(sHDC) != 0;
		}

		/// <summary>
		/// テクスチャ配列の登録
		/// </summary>
		/// <param name="size">size 1 要素当たりの符号無し整数和</param>
		/// <param name="type">type データ型</param>
		/// <param name="stride">stride 連続した 2 テクスチャ情報の先頭アドレスの差</param>
		/// <param name="pointer">テクスチャの先頭アドレスへのポインター</param>
		unsafe public static void TexCoordPointer<T>(int size, uint type, int stride, T[] pointer) {
			Module1.glTexCoordPointer(size, type, stride, PF.Ptr(pointer));
		}
		unsafe public static void TexCoordPointer(int size, uint type, int stride, IntPtr pointer) {
			Module1.glTexCoordPointer(size, type, stride, (void*)pointer);
		}

		/// <summary>
		/// 平行移動を適用する
		/// </summary>
		/// <param name="x">X軸の値</param>
		/// <param name="y">Y軸の値</param>
		/// <param name="z">Z軸の値</param>
		public static void Translatef(float x, float y, float z) {
			Module1.glTranslatef(x, y, z);
		}

		/// <summary>
		/// 頂点情報の登録
		/// </summary>
		/// <param name="size">size vertex コマンドで表すのに使用されるコンポーネント数</param>
		/// <param name="type">type 頂点情報のデータ型。GL_SHORT, GL_INT, GL_FLOAT, GL_DOUBLE のいずれか。</param>
		/// <param name="stride">stride 連続した 2 頂点情報の先頭アドレスの差</param>
		unsafe public static void VertexPointer<T>(int size, uint type, int stride, T[] pointer, int off) {
			Module1.glVertexPointer(size, type, stride, PF.Ptr(pointer, off));
		}
		unsafe public static void VertexPointer<T>(int size, uint type, int stride, T[] pointer) {
			Module1.glVertexPointer(size, type, stride, PF.Ptr(pointer));
		}
		unsafe public static void VertexPointer<T>(int size, int stride, T[] pointer) {
			Module1.glVertexPointer(size, GetType(pointer), stride, PF.Ptr(pointer));
		}
		/// <summary>
		/// With a vertex buffer bound, the int is a byte offset into that buffer and is cast to a
		/// pointer.
		/// </summary>
		unsafe public static void VertexPointer(int size, uint type, int stride, int offset) {
			Module1.glVertexPointer(size, type, stride, (void*)offset);
		}
		unsafe public static void VertexPointer(int size, uint type, int stride, IntPtr pointer) {
			Module1.glVertexPointer(size, type, stride, (void*)pointer);
		}

		/// <summary>
		/// 座標の登録
		/// </summary>
		/// <param name="x">x ウィンドウの中で最も低い X 座標</param>
		/// <param name="y">y ウィンドウの中で最も低い Y 座標</param>
		/// <param name="width">width ウィンドウの幅</param>
		/// <param name="height">height ウィンドウの高さ</param>
		public static void Viewport(int x, int y, int width, int height) {
			Module1.glViewport(x, y, width, height);
		}

		/// <summary>
		/// テクスチャの読み込み
		/// </summary>
		/// <param name="target">テクスチャのターゲット</param>
		/// <param name="level">マルチビットマップレベル</param>
		/// <param name="internalformat">テクスチャの格納フォーマット</param>
		/// <param name="width">テクスチャの画像の幅</param>
		/// <param name="height">テクスチャの画像の高さ</param>
		/// <param name="border">サイズ 0 または、縁の大きさを表す1〜8</param>
		/// <param name="format">テクスチャデータのピクセル値のフォーマット</param>
		/// <param name="type">テクスチャデータのタイプ</param>
		/// <param name="pixels">テクスチャの配列へのポインター</param>
		unsafe public static void TexImage2D<T>(uint target, int level, int internalformat, int width, int height, int border, uint format, uint type, T[] pixels) {
			Module1.glTexImage2D(target, level, internalformat, width, height, border, format, type, PF.Ptr(pixels));
		}

		unsafe public static void TexImage2D(int internalformat, int width, int height, uint format, uint type) {
			// Passing null for the pixels reserves texture storage for width by height on level 0,
			// with undefined content.
			Module1.glTexImage2D(TEXTURE_2D, 0, internalformat, width, height, 0, format, type, null);
		}

		unsafe public static void TexImage2D(System.Drawing.Bitmap bm) {
			System.Drawing.Imaging.BitmapData bmd = null;
			// The bitmap is locked so that Scan0 stays valid during the upload. The upload reads
			// BGRA bytes, so the locked data has to be laid out in that order with 4 bytes per
			// pixel.
			bmd = PF.LockBits(bm);
			var p = bmd.Scan0;
			Module1.glTexImage2D(TEXTURE_2D, 0, RGBA, bm.Width, bm.Height, 0, BGRA_EXT, UNSIGNED_BYTE, (void*)p);
			// The unlock is not in a finally block, so an exception in the upload leaves the
			// bitmap locked.
			bm.UnlockBits(bmd);
		}

		/// <summary>
		/// テクスチャの一部を描画
		/// </summary>
		/// <param name="x">テクスチャの x 修正値</param>
		/// <param name="y">テクスチャの y 修正値</param>
		/// <param name="width">テクスチャ画像の新しい幅</param>
		/// <param name="height">テクスチャ画像の新しい高さ</param>
		/// <param name="format">GL_ALPHA GL_RGB GL_LUMINANCE GL_DEPTH GL_RGBA のいずれか。</param>
		/// <param name="type">GL_UNSIGNED_BYTE GL_SHORT GL_INT GL_FLOAT 等</param>
		/// <param name="pixels">テクスチャ画像データの配列</param>
		unsafe public static void TexSubImage2D<T>(int x, int y, int width, int height, uint format, uint type, T[] pixels) {
			Module1.glTexSubImage2D(TEXTURE_2D, 0, x, y, width, height, format, type, PF.Ptr(pixels));
		}

		unsafe public static void TexSubImage2D(int x, int y, System.Drawing.Bitmap bm) {
			System.Drawing.Imaging.BitmapData bmd = null;
			bmd = PF.LockBits(bm);
			var p = bmd.Scan0;
			// The whole bitmap is written at (x, y), so x + width and y + height must fit inside
			// the texture that is currently bound.
			Module1.glTexSubImage2D(TEXTURE_2D, 0, x, y, bm.Width, bm.Height, BGRA_EXT, UNSIGNED_BYTE, (void*)p);
			bm.UnlockBits(bmd);
		}

		unsafe public static void TexSubImage2D(System.Drawing.Bitmap bm) {
			System.Drawing.Imaging.BitmapData bmd = null;
			bmd = PF.LockBits(bm);
			var p = bmd.Scan0;
			Module1.glTexSubImage2D(TEXTURE_2D, 0, 0, 0, bm.Width, bm.Height, BGRA_EXT, UNSIGNED_BYTE, (void*)p);
			bm.UnlockBits(bmd);
		}
	}

}
