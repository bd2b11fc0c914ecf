using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ObdaTor;
using Xunit;

namespace Tests
{
	/// <summary>
	/// ObdaTor called in-process: Model loading (the tut tum model in tests/data/model), TexAtlas, Button,
	/// PrimitiveEx and UT.
	/// </summary>
	public class ObdaTorTests
	{
		// The tum test model with a 2x2 tex.png, in a folder of its own.
		static Tut Model()
		{
			var t = new Tut();
			// The model's ini names tex.png. A blank 2x2 bitmap is written for it beside the
			// copied files.
			foreach (string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "model")))
				File.Copy(f, t.PathOf(Path.GetFileName(f)));
			using (var b = new Bitmap(2, 2)) b.Save(t.PathOf("tex.png"));
			return t;
		}

		// Runs f with the model folder as the current directory.
		static T InDir<T>(Tut t, Func<T> f)
		{
			// The current directory is process-wide, so it is put back in finally even if the call
			// throws.
			string cwd = Environment.CurrentDirectory;
			try
			{
				Environment.CurrentDirectory = t.Dir;
				return f();
			}
			finally { Environment.CurrentDirectory = cwd; }
		}

		[Fact]
		public void ModelLoadsAnIniGivenAsABareFileNameFromTheCurrentFolder()
		{
			using (var t = Model())
				Assert.Equal(3, InDir(t, () => ObdaTor.Model.CreateFromIni("m.ini")).mPrim.mCInd);
		}

		[Fact]
		public void ModelLoadsATumGivenAsABareFileNameFromTheCurrentFolder()
		{
			using (var t = Model())
			{
				// The conversion also runs from inside the folder, so both bare names resolve
				// there.
				InDir(t, () => { File.WriteAllBytes("m.tum", ObdaTor.Model.ToBinFromIni("m.ini")); return 0; });
				Assert.Equal(3, InDir(t, () => ObdaTor.Model.CreateFromTUM("m.tum", null)).mPrim.mCInd);
			}
		}

		[Fact]
		public void ModelLoadsATumConvertedFromAnIniGivenWithItsFullPath()
		{
			using (var t = Model())
			{
				File.WriteAllBytes(t.PathOf("m.tum"), ObdaTor.Model.ToBinFromIni(t.PathOf("m.ini")));
				Assert.Equal(3, ObdaTor.Model.CreateFromTUM(t.PathOf("m.tum"), null).mPrim.mCInd);
			}
		}

		[Fact]
		public void TexAtlasPutsAnImageInTheFirstRowOfItsHeightThatHasRoom()
		{
			var atlas = new TexAtlas(1024, 1024);
			atlas.add(new Bitmap(1000, 10));                       // row 0 at y 0, 24 pixels left
			Assert.Equal(10f / 1024, atlas.add(new Bitmap(100, 10))[1]);   // row 1 at y 10
			float[] p = atlas.add(new Bitmap(20, 10));              // both rows have room
			Assert.Equal(new[] { 1000f / 1024, 0f }, p);
			// Row 0 has only 4 pixels left, so the second 20-wide image goes to row 1 at x 100.
			Assert.Equal(new[] { 100f / 1024, 10f / 1024 }, atlas.add(new Bitmap(20, 10)));
		}

		[Fact]
		public void ButtonDoesNotClickWhenPressedElsewhereAndReleasedOverIt()
		{
			using (var f = new Form())
			{
				var b = new ObdaTor.Button(12, 12, 0, 64, 64, new TexAtlas(1024, 1024), f);
				b.setText("A");
				int clicks = 0;
				b.mDOnClick += x => clicks++;
				// The press lands at (300, 300), away from the button, so releasing over it must
				// not click.
				b.MyMouseDown(f, new MouseEventArgs(MouseButtons.Left, 1, 300, 300, 0));
				b.MyMouseMove(f, new MouseEventArgs(MouseButtons.Left, 0, 20, 20, 0));
				b.MyMouseUp(f, new MouseEventArgs(MouseButtons.Left, 1, 20, 20, 0));
				Assert.Equal(0, clicks);
				// The pointer reaches the button with no button held before the real press.
				b.MyMouseMove(f, new MouseEventArgs(MouseButtons.None, 0, 20, 20, 0));
				b.MyMouseDown(f, new MouseEventArgs(MouseButtons.Left, 1, 20, 20, 0));
				b.MyMouseUp(f, new MouseEventArgs(MouseButtons.Left, 1, 20, 20, 0));
				Assert.Equal(1, clicks);
			}
		}

		class Prim : PrimitiveEx
		{
			public uint[] Colors => (uint[])mData[1].ary();
		}

		[Fact]
		public void SetColorAllKeepsTheColoursInTheColourSlot()
		{
			var p = new Prim();
			// Nine position floats make three vertices, so setColorAll writes three colours.
			p.setPosition(new float[9]);
			p.setColorAll(0xFF0000FF);
			Assert.Equal(new uint[] { 0xFF0000FF, 0xFF0000FF, 0xFF0000FF }, p.Colors);
		}

		[Fact]
		public void AddArrayExtendsTheCallersArray()
		{
			int[] a = { 1, 2 };
			// The array is passed by ref because it is replaced by a longer one.
			ObdaTor.UT.AddArray(ref a, new[] { 3 });
			Assert.Equal(new[] { 1, 2, 3 }, a);
		}
	}
}
