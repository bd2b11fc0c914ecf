// Stand-in for user32/gdi32 (window DC, pixel format, buffer swap), imm32 and the kernel32 console calls,
// plus MELVOTRO's native init helper: every call succeeds; handles are small opaque non-null blocks.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public unsafe partial class Module1
{
	static readonly Dictionary<int, IntPtr> sDCs = new Dictionary<int, IntPtr>();

	/// <summary>A zeroed native block that only serves as a distinct non-null handle.</summary>
	static void* NewHandle(int size) { IntPtr p = Marshal.AllocHGlobal(size); *(int*)p = 0; return (void*)p; }

	// user32 / gdi32
	/// <summary>One DC per window, as GetDC gives the window's own (class/private) DC.</summary>
	public static HDC__* GetDC(int hwnd) { if (!sDCs.TryGetValue(hwnd, out IntPtr dc)) sDCs[hwnd] = dc = (IntPtr)NewHandle(sizeof(HDC__)); return (HDC__*)dc; }
	public static int ChoosePixelFormat(HDC__* hdc, PIXELFORMATDESCRIPTOR* ppfd) { return 1; }
	public static int SetPixelFormat(HDC__* hdc, int format, PIXELFORMATDESCRIPTOR* ppfd) { return 1; }
	public static int SwapBuffers(HDC__* hdc) { return 1; }

	// MELVOTRO's C++ helper: the window's DC in ds, a pixel format and a current context on it.
	public static HDC__* ds;
	public static void MELVOTRO_init(int hwnd) { PIXELFORMATDESCRIPTOR pfd = new PIXELFORMATDESCRIPTOR(); ds = GetDC(hwnd); SetPixelFormat(ds, ChoosePixelFormat(ds, &pfd), &pfd); wglMakeCurrent(ds, wglCreateContext(ds)); }

	// imm32
	public static int ImmReleaseContext(int hwnd, HIMC__* himc) { return 1; }

	// kernel32 console
	public static void* GetStdHandle(int nStdHandle) { return (void*)(nint)nStdHandle; }
	public static int GetConsoleMode(void* hConsole, uint* lpMode) { *lpMode = 0; return 1; }
	public static int SetConsoleMode(void* hConsole, uint dwMode) { return 1; }
}
