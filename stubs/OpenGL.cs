// Stand-in for opengl32/glu32/wgl (GL 1.1 plus the GL 1.5/2.0 and EXT_framebuffer_object entry points):
// keeps only the state the program reads back; draws nothing.
using System.Collections.Generic;

public unsafe partial class Module1
{
	const uint GL_CURRENT_COLOR = 0x0B00;

	static uint sLastName;
	static readonly float[] sColor = { 1f, 1f, 1f, 1f };
	static readonly HashSet<uint> sEnabled = new HashSet<uint>();
	static readonly Dictionary<string, int> sLocations = new Dictionary<string, int>();

	static void GenNames(int n, uint* ids) { for (int i = 0; i < n; i++) ids[i] = ++sLastName; }
	static int Location(sbyte* name) { string s = new string(name); if (!sLocations.TryGetValue(s, out int loc)) sLocations[s] = loc = sLocations.Count; return loc; }

	// GL 1.1 state
	public static void glEnable(uint cap) { sEnabled.Add(cap); }
	public static void glDisable(uint cap) { sEnabled.Remove(cap); }
	public static void glEnableClientState(uint array) { sEnabled.Add(array); }
	public static void glDisableClientState(uint array) { sEnabled.Remove(array); }
	public static byte glIsEnabled(uint cap) { return (byte)(sEnabled.Contains(cap) ? 1 : 0); }
	public static void glColor3ub(byte red, byte green, byte blue) { glColor4ub(red, green, blue, 255); }
	public static void glColor4ub(byte red, byte green, byte blue, byte alpha) { sColor[0] = red / 255f; sColor[1] = green / 255f; sColor[2] = blue / 255f; sColor[3] = alpha / 255f; }
	/// <summary>
	/// Only GL_CURRENT_COLOR is answered here; for any other pname data is left unwritten, whereas
	/// GL writes the queried state.
	/// </summary>
	public static void glGetFloatv(uint pname, float* data) { if (pname == GL_CURRENT_COLOR) for (int i = 0; i < 4; i++) data[i] = sColor[i]; }
	/// <summary>
	/// Always returns 0 (no error), whereas GL reports and clears any recorded error.
	/// </summary>
	public static uint glGetError() { return 0; }
	/// <summary>
	/// These setters and the draw calls below keep no state and draw nothing, unlike GL.
	/// </summary>
	public static void glAlphaFunc(uint func, float re) { }
	public static void glBlendFunc(uint sfactor, uint dfactor) { }
	public static void glDepthFunc(uint func) { }
	public static void glClear(uint mask) { }
	public static void glClearColor(float red, float green, float blue, float alpha) { }
	public static void glClearDepth(double depth) { }
	public static void glLightf(uint light, uint pname, float param) { }
	public static void glLineWidth(float width) { }
	public static void glViewport(int x, int y, int width, int height) { }
	public static void glFinish() { }
	public static void glFlush() { }

	// GL 1.1 fixed-function matrices and client arrays
	public static void glMatrixMode(uint mode) { }
	public static void glLoadIdentity() { }
	public static void glPushMatrix() { }
	public static void glPopMatrix() { }
	public static void glOrtho(double left, double right, double bottom, double top, double zNear, double zFar) { }
	public static void glRotatef(float angle, float x, float y, float z) { }
	public static void glScalef(float x, float y, float z) { }
	public static void glTranslatef(float x, float y, float z) { }
	public static void gluLookAt(double eyex, double eyey, double eyez, double centerx, double centery, double centerz, double upx, double upy, double upz) { }
	public static void glRecti(int x1, int y1, int x2, int y2) { }
	public static void glColorPointer(int size, uint type, int stride, void* pointer) { }
	public static void glNormalPointer(uint type, int stride, void* pointer) { }
	public static void glTexCoordPointer(int size, uint type, int stride, void* pointer) { }
	public static void glVertexPointer(int size, uint type, int stride, void* pointer) { }
	public static void glInterleavedArrays(uint format, int stride, void* pointer) { }
	public static void glDrawArrays(uint mode, int first, int count) { }
	public static void glDrawElements(uint mode, int count, uint type, void* indices) { }

	// textures
	public static void glGenTextures(int n, uint* textures) { GenNames(n, textures); }
	public static void glBindTexture(uint target, uint texture) { }
	public static void glActiveTexture(uint texture) { }
	public static void glTexParameteri(uint target, uint pname, int param) { }
	public static void glTexImage2D(uint target, int level, int internalformat, int width, int height, int border, uint format, uint type, void* pixels) { }
	public static void glTexSubImage2D(uint target, int level, int xoffset, int yoffset, int width, int height, uint format, uint type, void* pixels) { }

	// GL 1.5 buffers, GL 3.0 vertex arrays
	public static void glGenBuffers(int n, uint* buffers) { GenNames(n, buffers); }
	public static void glDeleteBuffers(int n, uint* buffers) { }
	public static void glBindBuffer(uint target, uint buffer) { }
	public static void glBufferData(uint target, nint size, void* data, uint usage) { }
	public static void glBufferSubData(uint target, nint offset, nint size, void* data) { }
	public static void glGenVertexArrays(int n, uint* arrays) { GenNames(n, arrays); }
	public static void glBindVertexArray(uint array) { }

	// GL 2.0 shaders, attributes, uniforms
	public static uint glCreateShader(uint type) { return ++sLastName; }
	public static uint glCreateProgram() { return ++sLastName; }
	public static void glShaderSource(uint shader, int count, sbyte** strings, int* lengths) { }
	public static void glCompileShader(uint shader) { }
	public static void glAttachShader(uint program, uint shader) { }
	public static void glDeleteShader(uint shader) { }
	public static void glLinkProgram(uint program) { }
	public static void glUseProgram(uint program) { }
	/// <summary>COMPILE_STATUS, LINK_STATUS and VALIDATE_STATUS (0x8B81-0x8B83) report success; anything else (log length...) 0.</summary>
	public static void glGetShaderiv(uint shader, uint pname, int* param) { *param = pname >= 0x8B81 && pname <= 0x8B83 ? 1 : 0; }
	/// <summary>
	/// As in glGetShaderiv, link and validate status always report success and every other query,
	/// INFO_LOG_LENGTH included, gives 0, whereas GL gives the real result.
	/// </summary>
	public static void glGetProgramiv(uint program, uint pname, int* param) { *param = pname >= 0x8B81 && pname <= 0x8B83 ? 1 : 0; }
	/// <summary>
	/// Always gives an empty log, whereas GL returns the compiler's messages.
	/// </summary>
	public static void glGetShaderInfoLog(uint shader, int bufSize, int* length, sbyte* infoLog) { if (length != null) *length = 0; if (bufSize > 0 && infoLog != null) *infoLog = 0; }
	/// <summary>Each distinct name gets its own location 0, 1, 2...</summary>
	public static int glGetAttribLocation(uint program, sbyte* name) { return Location(name); }
	/// <summary>
	/// Locations come from one table shared by all programs and by both attributes and uniforms,
	/// and are never -1, whereas GL gives -1 for a name the program does not use.
	/// </summary>
	public static int glGetUniformLocation(uint program, sbyte* name) { return Location(name); }
	public static void glEnableVertexAttribArray(uint index) { }
	public static void glDisableVertexAttribArray(uint index) { }
	public static void glVertexAttribPointer(uint index, int size, uint type, byte normalized, int stride, void* pointer) { }
	public static void glUniform1i(int location, int v0) { }
	public static void glUniform3fv(int location, int count, float* value) { }
	public static void glUniform4fv(int location, int count, float* value) { }
	public static void glUniformMatrix4fv(int location, int count, byte transpose, float* value) { }

	// EXT_framebuffer_object
	public static void glGenFramebuffersEXT(int n, uint* framebuffers) { GenNames(n, framebuffers); }
	public static void glBindFramebufferEXT(uint target, uint framebuffer) { }
	public static void glGenRenderbuffersEXT(int n, uint* renderbuffers) { GenNames(n, renderbuffers); }
	public static void glBindRenderbufferEXT(uint target, uint renderbuffer) { }
	public static void glRenderbufferStorageEXT(uint target, uint internalformat, int width, int height) { }
	public static void glFramebufferRenderbufferEXT(uint target, uint attachment, uint renderbuffertarget, uint renderbuffer) { }
	public static void glFramebufferTexture2DEXT(uint target, uint attachment, uint textarget, uint texture, int level) { }

	// wgl: a context is an opaque non-null handle
	public static HGLRC__* wglCreateContext(HDC__* hdc) { return (HGLRC__*)NewHandle(sizeof(HGLRC__)); }
	/// <summary>
	/// Always succeeds and records no current context.
	/// </summary>
	public static int wglMakeCurrent(HDC__* hdc, HGLRC__* hglrc) { return 1; }
	public static int wglSwapIntervalEXT(int interval) { return 1; }
}
