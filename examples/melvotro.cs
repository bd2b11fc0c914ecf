// MELVOTRO example: a Canvas subclass with a Label, a PriUshortZ that counts up while the
// right stick key (cursor right, D or L) is held, and a PSG tune through Retro1.
//   tut csc melvotro.cs && mono melvotro.exe      (tut.exe beside melvotro.exe)
using System;
using System.Windows.Forms;
using MELVOTRO;

class Example : Canvas
{
	/// <summary>
	/// Vertex shader: passes gColor and texcoord to the fragment stage and transforms position by
	/// mvpMatrix. These names must match the strings used in the constructor.
	/// </summary>
	static string sVert = "attribute vec2 texcoord;attribute vec3 position;uniform mat4 mvpMatrix;uniform vec4 gColor;varying vec2 vTexCoord;varying vec4 vColor;void main( void ){\tvColor = gColor;\tvTexCoord = texcoord;\tgl_Position = mvpMatrix * vec4( position, 1.0 );}";
	/// <summary>
	/// Fragment shader: multiplies the sampled texel by the colour from gColor, so the all-ones
	/// colour set below leaves textures unchanged.
	/// </summary>
	static string sFrag = "precision mediump float;uniform sampler2D texture;varying vec2 vTexCoord;varying vec4 vColor;void main( void ){\tgl_FragColor = texture2D( texture, vTexCoord ) * vColor;}";

	PriUshortZ mCounter;
	/// <summary>
	/// Held as ushort, so after 65535 the pre-increment wraps to 0.
	/// </summary>
	ushort mValue;

	Example() : base(768, 576)
	{
		Text = "MELVOTRO Canvas";
		// A 256x192 screen at scale 3, drawn with one texture program.
		GL.init(Handle);
		GL.viewport(0, 0, 256, 192, 3f);
		GLL.enableProgram(sVert, sFrag);
		GLL.uniformLocation4fv("gColor", 1, new float[] { 1f, 1f, 1f, 1f });
		Primitive.EnableAtrPos("position");
		Primitive.EnableAtrTex("texcoord");
		// Spans the 256x192 screen set in the viewport call above.
		GLL.uniformMatrixOrtho("mvpMatrix", 0f, 256f, 192f, 0f, -128f, 127f);

		PrimitiveEx.AddList(new MELVOTRO.Label(8, 8, "Hold RIGHT to count", 8f));
		mCounter = new PriUshortZ(8, 24, 5, 8f);
		PrimitiveEx.AddList(mCounter);

		// A PSG tune through Retro1: one MML data part per channel, rendered and played.
		Retro1.PSG_mPA = new byte[][] { TUMML.ToData("T120O4L8CDEFGAB>C"), TUMML.ToData("T120O3L2CG") };
		Retro1.PSG_playPA();
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		if (checkFPS())
		{
			STD_scanStick();
			// Adds one per frame that checkFPS lets through while the key is held, not once per
			// press.
			if (STD_mStick[STICK_RIGHT] > 0)
				mCounter.setVal(++mValue);
			PrimitiveEx.DrawList();
			// Plays the tune again once it has ended.
			Retro1.PSG_checkRepeat();
		}
		// Queues the next paint unconditionally, so OnPaint runs in a loop and checkFPS decides
		// which calls do work.
		Invalidate();
	}

	[STAThread]
	static void Main()
	{
		Application.Run(new Example());
	}
}
