using System;
using System.IO;
using System.Runtime.InteropServices;

internal partial class Program
{
	// Tile names of the character sheet game.tud (4x2 cells of 6x8): 0 blank, 1 goal, 2 hazard,
	// 4-7 the player facing up, right, down, left (setPlayer draws mPHP*4 + mPDI).
	const byte NAME_GOAL = 1;
	const byte NAME_HAZARD = 2;

	/// <summary>
	/// The names last set on the 11x4 screen, read back to see what the player steps into.
	/// </summary>
	protected byte[] SCR_mName = new byte[11 * 4];

	/// <summary>
	/// Stage layouts, one digit per cell (tile name), row by row. Stage n uses layout (n-1) mod
	/// count. The player starts at cell 0,0.
	/// </summary>
	protected static string[] mMap = {
		"00000200000" +
		"00000200000" +
		"00000200001" +
		"00000000000",

		"00020000000" +
		"00020002000" +
		"00020002000" +
		"00000002001",

		"00200020000" +
		"00202020220" +
		"00202020020" +
		"00002000201",
	};

	/// <summary>
	/// TXT records: flags, x cell, y cell, arg. Records 0-12 are empty (hidden numeric fields of
	/// no digits); the life counter is record 14, the record miss() updates.
	/// </summary>
	protected static byte[] mAXYI = {
		2, 0, 0, 0,  2, 0, 0, 0,  2, 0, 0, 0,  2, 0, 0, 0,  2, 0, 0, 0,
		2, 0, 0, 0,  2, 0, 0, 0,  2, 0, 0, 0,  2, 0, 0, 0,  2, 0, 0, 0,
		2, 0, 0, 0,  2, 0, 0, 0,  2, 0, 0, 0,
		1, 1, 1, 0,		// "LIFE"
		3, 6, 1, 1,		// mLife, 1 digit
	};

	// Music in IxtaDor MML: 2 stage start, 5 stage (repeats), 6 miss.
	protected static string[] mMML = {
		null, null,
		"T150L16O5CEG>C8<G>C4",
		null, null,
		"T120L8O4CEGEFAGR CEGEF4E4 DFAFEGFR DFAG4R4",
		"T120L8O5C<BAG-FE-D4C2",
	};

	unsafe void onTick()
	{
		// The first tick loads the character sheet (it builds mBG), the text records and the music.
		if (mBG == null)
		{
			byte[] buf = new byte[1024];
			fixed (byte* p = buf)
			{
				DOS_readAllBytes(p, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "game"), "tud", (ushort)buf.Length);
				TUD_decode_6x8(null, p);
			}
			// TXT_addAXYI keeps the table and writes into it, so it lives outside the managed heap.
			byte* axyi = (byte*)Marshal.AllocHGlobal(mAXYI.Length);
			Marshal.Copy(mAXYI, 0, (IntPtr)axyi, mAXYI.Length);
			byte* life = stackalloc byte[5];
			life[0] = (byte)'L'; life[1] = (byte)'I'; life[2] = (byte)'F'; life[3] = (byte)'E'; life[4] = 0;
			void* rs = life;
			TXT_addAXYI(axyi, (byte)(mAXYI.Length / 4), &rs);
			for (int i = 0; i < mMML.Length; i++)
			{
				if (mMML[i] == null)
				{
					continue;
				}
				PSG_mPA = new ushort[][] { IxtaDor.TUMML.ToData(mMML[i]) };
				mBGMWave[i] = PSG_createBGM();
			}
			Module1.mScene = 1;
		}
		switch (Module1.mScene)
		{
		case 1:
			// Game start: three lives, stage 1.
			Module1.mLife = 3;
			TXT_setUshort(14, Module1.mLife);
			Module1.mStage = 0;
			PSG_setRepeat(0);
			nextStage();
			break;
		case 4:
			// Stage start: once the jingle ends, the stage music loops and play begins.
			if (!PSG_isBGM())
			{
				setBGM(Module1.mBGMIdx);
				PSG_setRepeat(1);
				PSG_start();
				Module1.mScene = 5;
			}
			break;
		case 5:
			if (Module1.mPHP == 0)
			{
				// After a miss: wait mTime frames, then start again (no lives left) or come back
				// blinking and untouchable for mMuteki frames.
				Module1.mTime = (byte)(Module1.mTime - 1);
				if (Module1.mTime != 0)
				{
					break;
				}
				if (Module1.mLife == 0)
				{
					Module1.mScene = 1;
					break;
				}
				Module1.mPHP = 1;
				Module1.mMuteki = 30;
				setPlayer();
				setBGM(Module1.mBGMIdx);
				PSG_setRepeat(1);
				PSG_start();
				break;
			}
			if (Module1.mMuteki != 0)
			{
				Module1.mMuteki = (byte)(Module1.mMuteki - 1);
				setPlayer();
			}
			// A new press on the stick moves the player one cell (STICK_UP..STICK_LEFT = 0..3).
			for (int d = STICK_UP; d <= STICK_LEFT; d++)
			{
				if (STD_mStick[d] != 1)
				{
					continue;
				}
				Module1.mPDI = (byte)d;
				int x = Module1.mPX + (d == STICK_RIGHT ? 1 : d == STICK_LEFT ? -1 : 0);
				int y = Module1.mPY + (d == STICK_DOWN ? 1 : d == STICK_UP ? -1 : 0);
				if (x < 0 || x >= 11 || y < 0 || y >= 4)
				{
					setPlayer();
				}
				else if (SCR_mName[y * 11 + x] == NAME_GOAL)
				{
					PSG_setRepeat(0);
					nextStage();
				}
				else if (SCR_mName[y * 11 + x] == NAME_HAZARD)
				{
					// A hazard blocks the way; touching it costs a life unless the player blinks.
					if (Module1.mMuteki == 0)
					{
						miss();
					}
					else
					{
						setPlayer();
					}
				}
				else
				{
					clearPlayer();
					Module1.mPX = (byte)x;
					Module1.mPY = (byte)y;
					setPlayer();
				}
				break;
			}
			break;
		}
	}

	void SCR_draw()
	{
		MELVOTRO.PrimitiveEx.Clear();
	}

	void SCR_setName(sbyte x, sbyte y, byte name)
	{
		if (x < 0 || x >= 11 || y < 0 || y >= 4)
		{
			return;
		}
		SCR_mName[y * 11 + x] = name;
		mBG.setName(x, y, name);
	}

	void createMap()
	{
		string map = mMap[(byte)(Module1.mStage - 1) % mMap.Length];
		for (int i = 0; i < map.Length; i++)
		{
			SCR_setName((sbyte)(i % 11), (sbyte)(i / 11), (byte)(map[i] - '0'));
		}
	}

	void clearState()
	{
		Module1.mPX = 0;
		Module1.mPY = 0;
		Module1.mPHP = 1;
		Module1.mPDI = (byte)STICK_RIGHT;
		Module1.mWaitDY = 0;
		Module1.mMuteki = 0;
		Module1.mTime = 0;
	}
}
