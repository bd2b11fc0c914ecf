// ObdaTor example: a Form with a Scene drawing a Model loaded from model/model.ini, and a
// RibbonMenu on top whose choice is printed.
//   tut csc obdator.cs && mono obdator.exe      (run in examples/, tut.exe beside obdator.exe)
using System;
using System.Windows.Forms;
using ObdaTor;
using GL = ObdaTor.GL;

class Example : Form
{
	Scene mScene;
	RibbonMenu mMenu;
	ObdaTor.Program mMenuProg;
	Attrib mMenuAtr;

	Example()
	{
		Text = "ObdaTor Scene";
		PF.Init(this, 640, 480);
		// The scene draws its models with shadows on each Paint of this form.
		mScene = new Scene(this, 512, 512);
		mScene.mModel = new Model[] { Model.CreateFromIni("model/model.ini") };
		mScene.mCR = 0.2f; mScene.mCG = 0.2f; mScene.mCB = 0.3f; mScene.mCA = 1f;
		mMenu = new RibbonMenu(this, OnChoice);
		mMenu.setMain(new string[] { "File", "View" });
		mMenu.setSub(0, new string[] { "Open", "Save" });
		mMenu.setSub(1, new string[] { "Zoom" });
		mScene.dOnPaint = DrawMenu;
	}

	// Runs after the scene, before the swap: the menu in window pixels with a texture program.
	void DrawMenu()
	{
		if (mMenuProg == null)
		{
			mMenuProg = ObdaTor.Program.Create(ObdaTor.Program.Format.T2F_V3F);
			mMenuAtr = mMenuProg.createAttrib();
		}
		mMenuProg.use();
		GL.UniformMatrix4fv(mMenuProg.mUniLoc["uMatrix"], 1, 0, ObdaTor.TUGL.Ortho(0f, ClientSize.Width, ClientSize.Height, 0f, -1f, 1f));
		GL.Uniform4fv(mMenuProg.mUniLoc["uColor"], 1, new float[] { 1f, 1f, 1f, 1f });
		mMenu.bindTexture();
		mMenu.draw(mMenuAtr);
	}

	// idx: main button in the low 8 bits, sub button above them.
	void OnChoice(int idx)
	{
		Console.WriteLine("chosen: menu {0}, item {1}", idx & 0xFF, idx >> 8);
	}

	[STAThread]
	static void Main()
	{
		Application.Run(new Example());
	}
}
