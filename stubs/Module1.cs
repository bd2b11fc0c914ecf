// Stand-in for the C++/CLI module class (<Module>) through which the native layer was called. Its
// members live in OpenGL.cs and Win32.cs; the winmm and C runtime calls are inherited from WMM1 (WinMM.cs).
// Other parts may add their own static fields as further partial parts.

public unsafe partial class Module1 : WMM1
{
}

namespace MELVOTRO
{
	/// <summary>MELVOTRO calls the same native layer as MELVOTRO.Module1.</summary>
	public class Module1 : global::Module1
	{
	}
}
