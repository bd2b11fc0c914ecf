/*
 * Compiles examples with tut csc, loads each built exe into the test process and drives its
 * Example form through protected handlers reached by reflection. Find walks up from the object's
 * own type to the first type that declares the member, so handlers and fields inherited from Form
 * or Client are reached the same way as the example's own. Each test then checks state the example
 * leaves behind: VM registers, form fields, controls or console output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using IxtaDor;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each example under examples/ is compiled with `tut csc`; its Example form is then created
	/// in-process and driven as its window would be (Paint, keys, mouse).
	/// </summary>
	public class ExamplesTests
	{
		/// <summary>
		/// CallerFilePath gives this source file's path at compile time, so examples/ is found next
		/// to tests/ whatever the working folder is.
		/// </summary>
		static string Examples([CallerFilePath] string me = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(me), "..", "examples"));

		static Form Create(Tut t, string name)
		{
			string o = t.Run("csc", Path.Combine(Examples(), name + ".cs"));
			Assert.True(File.Exists(t.PathOf(name + ".exe")), o);
			// Example's constructor has no access modifier and is therefore private, so the
			// nonPublic argument true is needed.
			return (Form)Activator.CreateInstance(Assembly.LoadFrom(t.PathOf(name + ".exe")).GetType("Example"), true);
		}

		/// <summary>
		/// The loop has no end test: a name that no type declares ends with a
		/// NullReferenceException once BaseType gives null.
		/// </summary>
		static MemberInfo Find(Type t, string name) { for (; ; t = t.BaseType) foreach (var m in t.GetMember(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) return m; }
		static void Call(object o, string name, object arg) => ((MethodInfo)Find(o.GetType(), name)).Invoke(o, new[] { arg });
		static object Field(object o, string name) => ((FieldInfo)Find(o.GetType(), name)).GetValue(o);
		/// <summary>
		/// Calling OnPaint with a Graphics made from the form raises its Paint event, so handlers
		/// attached there run as on a real repaint.
		/// </summary>
		static void Paint(Form f) { using (var g = f.CreateGraphics()) Call(f, "OnPaint", new PaintEventArgs(g, f.ClientRectangle)); }

		[Fact]
		public void IxtadorClientRunsItsFrameFromPaintAndMxPrints()
		{
			using (var t = new Tut())
			using (var f = Create(t, "ixtador"))
			{
				var c = (Client)f;
				// A clear carry means GX_Init succeeded, and 256x192 at scale 2 gives the 512x384
				// client area.
				Assert.False(c.mCF);
				Assert.Equal(new Size(512, 384), c.ClientSize);
				f.Show();
				Paint(f);
				// AL from the DrawString colour, AH from the swap: the frame ran to its end.
				Assert.Equal(0x04FF, c.mAX);
			}
			// Creating the form does not run Main, so the MX part of it is repeated here, and the
			// printed line is expected as the last control in GX.
			MX.PRINT("Hello from MX");
			Assert.Equal("Hello from MX", ((IxtaDor.Label)GX.Controls[GX.Controls.Count - 1]).Text);
			using (var mx = new MX())
			{
				mx.Show();
				Paint(mx);
			}
		}

		[Fact]
		public void ClientJcJncFollowTheCarryAndPcClbWidensAbgr2222()
		{
			// With the carry set, JC skips the 4 bytes of MOV AX,1 and lands on JNC, which falls
			// through to MOV BX,1; with the carry clear, JC falls through to MOV AX,1 and JNC
			// skips the last MOV.
			byte[] code = { Client.JC, 4, 0, Client.MOV, Client.AX, 1, 0, Client.JNC, 4, 0, Client.MOV, Client.BX, 1, 0 };
			using (var c = new Client())
			{
				c.mCF = true;
				c.cmd(code);
				Assert.Equal(0, c.mAX);
				Assert.Equal(1, c.mBX);
				// BX is reset so that the second run shows that MOV BX is skipped.
				c.mBX = 0;
				c.mCF = false;
				c.cmd(code);
				Assert.Equal(1, c.mAX);
				Assert.Equal(0, c.mBX);

				var pc = new List<byte>(Client.TF_New());
				pc.Add(Client.MOV_BX_DX);
				pc.AddRange(Client.PC_NewBX());
				pc.Add(Client.MOV_BX_DX);
				pc.AddRange(Client.PC_setStringBX("AB"));
				pc.AddRange(Client.PC_clearBackColorBX(0xC3));
				c.cmd(pc.ToArray());
				// ABGR2222 11 00 00 11 is opaque red, not the byte 0xC3 as a 32-bit colour.
				Assert.Equal(new uint[] { 0xFF0000FF, 0xFF0000FF }, ((PriChars)c.mObj[c.mBX]).mBABGR);
			}
		}

		[Fact]
		public void MelvotroCanvasCountsWhileTheRightKeyIsHeldAndPlaysItsTune()
		{
			using (var t = new Tut())
			using (var f = Create(t, "melvotro"))
			{
				Assert.NotEmpty(MELVOTRO.Retro1.PSG_mBGM);
				f.Show();
				Call(f, "OnKeyDown", new KeyEventArgs(Keys.Right));
				// Up to 100 paints 20 ms apart (about 2 s) give mValue time to leave 0 while Right
				// is held.
				for (int i = 0; i < 100 && (ushort)Field(f, "mValue") == 0; i++)
				{
					Thread.Sleep(20);
					Paint(f);
				}
				Call(f, "OnKeyUp", new KeyEventArgs(Keys.Right));
				Assert.NotEqual(0, (ushort)Field(f, "mValue"));
			}
		}

		[Fact]
		public void ObdatorSceneDrawsTheModelAndTheMenuPrintsTheChoice()
		{
			// The current folder and Console.Out are process-wide, so both are saved here and put
			// back in finally, even if the example or an assertion throws.
			string cwd = Directory.GetCurrentDirectory();
			TextWriter stdout = Console.Out;
			var w = new StringWriter();
			using (var t = new Tut())
				try
				{
					// The example loads model/model.ini from the current folder.
					Directory.SetCurrentDirectory(Examples());
					using (var f = Create(t, "obdator"))
					{
						f.Show();
						Paint(f);
						// Capture starts after the first paint, so w holds only what the clicks
						// write.
						Console.SetOut(w);
						// Main button 0 at 12,12, then its sub button 1 at 80,80 (64x64 each).
						foreach (var p in new[] { new Point(20, 20), new Point(100, 100) })
						{
							var e = new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
							Call(f, "OnMouseMove", e);
							Call(f, "OnMouseDown", e);
							Call(f, "OnMouseUp", e);
						}
					}
				}
				finally
				{
					Console.SetOut(stdout);
					Directory.SetCurrentDirectory(cwd);
				}
			Assert.Contains("chosen: menu 0, item 1", w.ToString());
		}
	}
}
