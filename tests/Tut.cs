using System;
using System.Diagnostics;
using System.IO;

// The forms share the libraries' static drawing state, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Runs tut.exe as a user does (mono, MONO_IOMAP=all) in a temp folder of its own.
	/// </summary>
	public class Tut : IDisposable
	{
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "tut-" + Guid.NewGuid().ToString("N"));
		public static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tut.exe");

		public Tut() { Directory.CreateDirectory(Dir); }

		public string PathOf(string name) => Path.Combine(Dir, name);

		public string Run(params string[] args) => RunExe(Exe, args);

		/// <summary>Runs an exe under mono in the temp folder and returns its stdout.</summary>
		public string RunExe(string exe, params string[] args)
		{
			var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
			{
				WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
				StandardOutputEncoding = System.Text.Encoding.UTF8,
			};
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (var p = Process.Start(psi))
			{
				var err = p.StandardError.ReadToEndAsync();
				var o = p.StandardOutput.ReadToEndAsync();
				if (!p.WaitForExit(120000)) { p.Kill(); throw new TimeoutException(string.Join(" ", args)); }
				ExitCode = p.ExitCode;
				Stderr = err.Result;
				return o.Result;
			}
		}

		public int ExitCode;
		public string Stderr;

		public void Dispose() { try { Directory.Delete(Dir, true); } catch (IOException) { } }
	}
}
