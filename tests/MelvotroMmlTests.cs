using System.Collections.Generic;
using MELVOTRO;
using Xunit;

namespace Tests
{
	/// <summary>
	/// MELVOTRO's TUMML (byte data: a code, then a parameter for notes, rests and most commands)
	/// and the Retro1 PSG helper, called in-process.
	/// </summary>
	public unsafe class MelvotroMmlTests
	{
		// Bytes of 16-bit samples per length unit at tempo 120 (44100*30/24/120 samples).
		const int Unit120 = 459 * 2;

		// Part count, then per part a 16-bit length and its ToData bytes.
		static byte[] Score(params string[] mml)
		{
			var b = new List<byte> { (byte)mml.Length };
			foreach (string m in mml)
			{
				byte[] d = TUMML.ToData(m);
				b.Add((byte)d.Length);
				b.Add((byte)(d.Length >> 8));
				b.AddRange(d);
			}
			return b.ToArray();
		}

		[Fact]
		public void ARepeatCountOfOnePlaysTheBlockOnce()
		{
			Assert.Equal(48 * Unit120, TUMML.GetData(new[] { "T120[O4C4]1" }).Length);
		}

		[Fact]
		public void OctaveUpStopsAtTheTopOctave()
		{
			Assert.Equal(TUMML.ToData("O8C4"), TUMML.ToData("O8>C4"));
		}

		[Fact]
		public void ASlurAtTheEndOrBeforeARestPlaysWithoutAGlide()
		{
			Assert.Equal(48 * Unit120, TUMML.GetData(new[] { "T120O4C4&" }).Length);
			Assert.Equal(96 * Unit120, TUMML.GetData(new[] { "T120O4C4&R4" }).Length);
		}

		[Fact]
		public void ADottedWholeNoteOrRestKeepsItsLengthOf288Units()
		{
			// 288 = 255, then 33; the rest of the same length is one byte
			Assert.Equal(new byte[] { 0x24, 0xFF, 33, 0xE0 }, TUMML.ToData("O4C1.R1."));
			Assert.Equal(2 * 288 * Unit120, TUMML.GetData(new[] { "T120O4C1.R1." }).Length);
		}

		[Fact]
		public void ChangeTempoScalesEachPartByItsOwnTempoAndLeavesAScoreWithoutOne()
		{
			Assert.Equal(Score("O4C4"), TUMML.ChangeTempo(240, Score("O4C4")));
			Assert.Equal(new byte[] { 2, 6, 0, 0x7E, 120, 0x73, 0, 0x24, 96, 6, 0, 0x7E, 120, 0x73, 0, 0x24, 48 },
				TUMML.ChangeTempo(120, Score("T60O4C4", "T120O4C4")));
		}

		[Fact]
		public void ChangeTempoFindsATempoAfterOneByteNotes()
		{
			// D4 has the length of C4 and is the one byte 0xA6
			Assert.Equal(new byte[] { 1, 9, 0, 0x24, 96, 0xA6, 0x7E, 120, 0x73, 0, 0x28, 48 },
				TUMML.ChangeTempo(120, Score("O4C4D4T60E8")));
		}

		[Fact]
		public void ChangeTempoLeavesRepeatsAndAtQAlone()
		{
			Assert.Equal(new byte[] { 1, 13, 0, 0x7E, 240, 0x73, 0, 0x6F, 0x24, 96, 0x6E, 3, 0x6D, 2, 0x60, 48 },
				TUMML.ChangeTempo(240, Score("T120[O4C4]3@Q2R8")));
		}

		[Fact]
		public void AddVolDivLenAndMulLenStepOverARepeatStart()
		{
			Assert.Equal(new byte[] { 1, 7, 0, 0x6F, 0x7C, 56, 0x24, 48, 0x6E, 2 }, TUMML.AddVol(-8, Score("[V8O4C4]")));
			Assert.Equal(new byte[] { 1, 5, 0, 0x6F, 0x24, 24, 0x6E, 2 }, TUMML.DivLen(2, Score("[O4C4]")));
			Assert.Equal(new byte[] { 1, 5, 0, 0x6F, 0x24, 96, 0x6E, 2 }, TUMML.MulLen(2, Score("[O4C4]")));
		}

		[Fact]
		public void AddVolStepsOverALengthOf255AndMore()
		{
			Assert.Equal(new byte[] { 1, 5, 0, 0x24, 0xFF, 33, 0x7C, 56 }, TUMML.AddVol(-8, Score("O4C1.V8")));
		}

		[Fact]
		public void MasterVolumeReplaysOnlyTheScoreThatIsPlaying()
		{
			fixed (byte* a = Score("T120O4C4"), b = Score("T120O4C4C4"))
			{
				Retro1.PSG_setBGM(a, 0);
				Retro1.PSG_addBGM(b);
				Retro1.PSG_setMasterVol(-3);
				Assert.Equal(48 * Unit120, Retro1.PSG_mBGM.Length);
				Retro1.PSG_stop();
				Retro1.PSG_setMasterVol(-3);
				Assert.Null(Retro1.PSG_mBGM);
			}
		}
	}
}
