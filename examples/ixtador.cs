// IxtaDor example: MX (a BASIC-like window) and Client (a bytecode VM Form).
//   tut csc ixtador.cs && mono ixtador.exe      (tut.exe beside ixtador.exe)
// First the Client window: its Paint feeds bytecode made by Client's own emitters.
// Close it, then the MX window shows the PRINTed line.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IxtaDor;

class Example : Client
{
	byte[] mFrame;

	Example()
	{
		Text = "IxtaDor Client";
		// GX init: a 256x192 surface at scale 2; the carry flag is set when GL fails.
		cmd(GX_Init(256, 192, 2f, 1));
		if (mCF) throw new Exception("GX init failed");
		// One frame: a FillRect and a DrawString (colours are ABGR2222), then a swap.
		var frame = new List<byte>();
		frame.AddRange(GX_FillRect(16, 16, 224, 48, 0xF0));
		frame.AddRange(GX_DrawString("Hello from Client", 24, 32, 0xFF));
		frame.AddRange(GX_SwapBuffers());
		mFrame = frame.ToArray();
		Paint += (s, e) => cmd(mFrame);
	}

	[STAThread]
	static void Main()
	{
		Application.Run(new Example());
		MX.PRINT("Hello from MX");
		MX.RUN();
	}
}
