using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using IxtaDor;
using Xunit;

namespace Tests
{
	/// <summary>tut z80: the CZ runner with its CP/M console and its graphics window.</summary>
	public class Z80Tests
	{
		static byte[] Asm(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

		[Fact]
		public void CpmProgramPrintsReadsATypedKeyAndEnds()
		{
			using (var t = new Tut())
			{
				// ORG 100h: BDOS 9 "Hi$", BDOS 1 reads a key into A, BDOS 2 echoes it, RET ends.
				File.WriteAllBytes(t.PathOf("hi.com"), Asm(new byte[] {
					0x0E, 9, 0x11, 0x14, 0x01, 0xCD, 5, 0, 0x0E, 1, 0xCD, 5, 0, 0x5F, 0x0E, 2, 0xCD, 5, 0, 0xC9 },
					new byte[] { (byte)'H', (byte)'i', (byte)'$' }));
				// The key is typed on a terminal (a pty made by script), as a user does.
				var psi = new ProcessStartInfo("script", "-qec \"mono '" + Tut.Exe + "' z80 hi.com 100\" /dev/null")
				{
					WorkingDirectory = t.Dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
				};
				psi.EnvironmentVariables["MONO_IOMAP"] = "all";
				psi.EnvironmentVariables["TERM"] = "xterm";
				using (var p = Process.Start(psi))
				{
					p.StandardInput.Write(",");
					p.StandardInput.Flush();
					string o = p.StandardOutput.ReadToEnd();
					Assert.True(p.WaitForExit(60000));
					Assert.EndsWith("Hi,", Regex.Replace(o, @"\x1b(\[[?0-9;]*[A-Za-z]|[=>])", ""));
				}
			}
		}

		[Fact]
		public void GraphicsProgramShowsItsPrimitivesAndClosingEndsTut()
		{
			using (var t = new Tut())
			{
				File.WriteAllBytes(t.PathOf("gx.bin"), Asm(
					CZ.GX_Init_b(160, 120, 4, 0),
					CZ.New_PriText(80, 16, 16, 4), CZ.PriText_setString(1, 0, "HELLO"), CZ.GX_Primitives_Add(),
					CZ.New_PriRect(3), CZ.PriRect_X_set(10), CZ.PriRect_Y_set(20), CZ.PriRect_Width_set(30), CZ.PriRect_Height_set(40),
					CZ.PriRect_Color_set_b(0xC3), CZ.GX_Primitives_Add(),
					CZ.New_PriLabel(16), CZ.PriLabel_Text_set("OK"), CZ.PriLabel_Color_set_b(0xC0), CZ.GX_Primitives_Add(),
					CZ.Repaint()));
				GX.Primitives.Clear();
				bool shown = false;
				EventHandler close = (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) { shown |= f.Visible; f.Close(); } };
				Application.Idle += close;
				try { typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { "z80", t.PathOf("gx.bin"), "100" } }); }
				finally { Application.Idle -= close; }
				Assert.True(shown);
				Assert.Equal(3, GX.Primitives.Count);
				Assert.Equal("HELLO", ((PriText)GX.Primitives[0]).getName(1, 0).Text);
				var rect = (PriRect)GX.Primitives[1];
				Assert.Equal(new float[] { 10, 20, 30, 40 }, new[] { rect.X, rect.Y, rect.Width, rect.Height });
				Assert.Equal(0xFF0000FFu, rect.Color);
				Assert.Equal(("OK", 0xFF000000u), (((PriLabel)GX.Primitives[2]).Text, ((PriLabel)GX.Primitives[2]).Color));
			}
		}

		[Fact]
		public void PushAfPopAfRestoresAAndTheCarry()
		{
			using (var t = new Tut())
			{
				// LD A,'Q'; SCF; PUSH AF; XOR A; POP AF; LD E,A; LD C,2; CALL 5; JR NC,+5; LD E,'C'; CALL 5; RET
				File.WriteAllBytes(t.PathOf("af.com"), new byte[] {
					0x3E, (byte)'Q', 0x37, 0xF5, 0xAF, 0xF1, 0x5F, 0x0E, 2, 0xCD, 5, 0, 0x30, 5, 0x1E, (byte)'C', 0xCD, 5, 0, 0xC9 });
				Assert.Equal("QC", t.Run("z80", "af.com", "100"));
			}
		}

		[Fact]
		public void JpZeroAndBdosZeroEndTheRun()
		{
			using (var t = new Tut())
			{
				// LD E,'A'; LD C,2; CALL 5, then JP 0 / LD C,0; CALL 5; LD E,'B'; LD C,2; CALL 5; RET
				var a = new byte[] { 0x1E, (byte)'A', 0x0E, 2, 0xCD, 5, 0 };
				File.WriteAllBytes(t.PathOf("jp.com"), Asm(a, new byte[] { 0xC3, 0, 0 }));
				File.WriteAllBytes(t.PathOf("b0.com"), Asm(a, new byte[] { 0x0E, 0, 0xCD, 5, 0, 0x1E, (byte)'B', 0x0E, 2, 0xCD, 5, 0, 0xC9 }));
				Assert.Equal("A", t.Run("z80", "jp.com", "100"));
				Assert.Equal("A", t.Run("z80", "b0.com", "100"));
			}
		}

		[Fact]
		public void Z80WithoutAFilePrintsItsUsage()
		{
			using (var t = new Tut())
				Assert.StartsWith("tut z80 ", t.Run("z80"));
		}

		[Fact]
		public void MendedInstructions()
		{
			// LD IX,1234h; ADD IX,IX; LD HL,data; LD A,10; SCF; SBC A,(HL); RET; data: 3
			using (var cz = new CZ(new byte[] { 0xDD, 0x21, 0x34, 0x12, 0xDD, 0x29, 0x21, 0x0E, 0x01, 0x3E, 10, 0x37, 0x9E, 0xC9, 3 }, 0x100))
			{
				Assert.Equal(0x2468, cz.IX);
				Assert.Equal(6, cz.mR[CZ.R_A]);
			}
		}

		[Fact]
		public void ResizeAndGrowingAfterDrawKeepTheGpuCopyRight()
		{
			// A screen whose logical area follows the window (resize -1) holding one rectangle.
			using (var cz = new CZ(Asm(CZ.GX_Init_b(160, 120, 4, -1), CZ.New_PriRect(3)), 0x100))
			{
				cz.ClientSize = new System.Drawing.Size(200, 100);
				cz.ClientSize = new System.Drawing.Size(300, 150);
				var mat = (Matrix4x4)((ValueType[])typeof(GU).GetField("sMatList", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[0];
				Assert.Equal(2 / GX.Width, mat.M11, 5);
				var rect = (PriRect)cz.mObj[0];
				rect.draw();
				rect.addRect(0, 0, 0, 5, 5, 0xFFFFFFFF);
				Assert.False(rect.isBufferData());
			}
		}
	}
}
