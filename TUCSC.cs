/*
 * Implements the csc subcommand: args[0] is the subcommand, and the rest are C# sources compiled
 * through CodeDom into one executable that references the running assembly. Each compiler error or
 * warning is printed in file(line,column) form.
 */
using System;
using System.IO;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

/// <summary>
/// tut csc: C#コンパイラ
/// </summary>
class TUCSC
{
	public static void Exec(string[] args)
	{
		// At least one source file must follow the subcommand.
		if (args.Length < 2)
		{
			Console.WriteLine("tut csc [ソースファイル] ...");
			return;
		}
		// 引数　ソースファイル...（出力ファイルは最初のソースファイル名.exe）
		string[] src = new string[args.Length - 1];
		Array.Copy(args, 1, src, 0, src.Length);

		CompilerParameters cp = new CompilerParameters();
		cp.GenerateExecutable = true;
		// Written to the current directory: a/foo.cs gives foo.exe.
		cp.OutputAssembly = Path.GetFileNameWithoutExtension(src[0]) + ".exe";
		cp.ReferencedAssemblies.Add("System.dll");
		cp.ReferencedAssemblies.Add("System.Drawing.dll");
		cp.ReferencedAssemblies.Add("System.Windows.Forms.dll");
		// tut.exe 自身（IxtaDor, MELVOTRO, ObdaTor）
		cp.ReferencedAssemblies.Add(System.Reflection.Assembly.GetExecutingAssembly().Location);

		CompilerResults cr = new CSharpCodeProvider().CompileAssemblyFromFile(cp, src);
		// Nothing is printed when compilation succeeds.
		foreach (CompilerError e in cr.Errors)
		{
			Console.WriteLine("{0}({1},{2}): {3} {4}: {5}", e.FileName, e.Line, e.Column, e.IsWarning ? "warning" : "error", e.ErrorNumber, e.ErrorText);
		}
	}
}
