/*
 * Runs tut's csc mode in a Tut workspace and checks three cases: a compiled program can call the
 * IxtaDor library, a compile error is printed with its file and line and leaves no exe, and TUNote
 * loads a file and saves the edit on Ctrl+S.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
	public class CscNoteTests
	{
		[Fact]
		public void CscBuildsAnExeThatUsesTheLibraries()
		{
			using (var t = new Tut())
			{
				Assert.Contains("tut csc", t.Run("csc"));
				File.WriteAllText(t.PathOf("hello.cs"), "class H { static void Main() { System.Console.WriteLine(\"hello \" + IxtaDor.UT.Digit2(256)); } }");
				t.Run("csc", "hello.cs");
				// hello.exe is run only after tut.exe has been copied next to it.
				File.Copy(Tut.Exe, t.PathOf("tut.exe"));
				Assert.Equal("hello 8", t.RunExe(t.PathOf("hello.exe")).Trim());
			}
		}

		[Fact]
		public void CscPrintsErrorsAndWritesNoExe()
		{
			using (var t = new Tut())
			{
				File.WriteAllText(t.PathOf("bad.cs"), "class B {\n static void Main() { int x = \"s\"; } }");
				Assert.Contains("bad.cs(2,", t.Run("csc", "bad.cs"));
				Assert.False(File.Exists(t.PathOf("bad.exe")));
			}
		}

		[Fact]
		public void NoteOpensAFileAndCtrlSSavesTheEdit()
		{
			using (var t = new Tut())
			{
				string f = t.PathOf("memo.txt");
				File.WriteAllText(f, "first");
				using (var note = new TUNote(new[] { "note", f }))
				{
					note.Show();
					Assert.Equal(f + " - TU-Note", note.Text);
					var box = (TextBox)note.Controls[0];
					Assert.Equal("first", box.Text);
					box.Text = "edited";
					var msg = new Message();
					// ProcessCmdKey is protected, so it is invoked by reflection; the using block
					// disposes the form before the file is read back.
					typeof(TUNote).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic)
						.Invoke(note, new object[] { msg, Keys.Control | Keys.S });
				}
				Assert.Equal("edited", File.ReadAllText(f));
			}
		}
	}
}
