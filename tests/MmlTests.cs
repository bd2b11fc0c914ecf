using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
	public class MmlTests
	{
		// Samples per length unit at tempo 120 (44100*30/24/120), as GetDataB counts them.
		const int Unit120 = 459;

		[Fact]
		public void PlayReturnsWhenTheDeviceReportsDone()
		{
			using (var t = new Tut())
			{
				Assert.Equal("", t.Run("mml", "T120O4CDEFGAB", "/volume:100"));
				Assert.Equal(0, t.ExitCode);
				Assert.Equal("", t.Stderr);
			}
		}

		[Fact]
		public void OutWritesAWaveWhoseLengthFollowsTempoAndNotes()
		{
			using (var t = new Tut())
			{
				t.Run("mml", "T120O4C4,T120O4C4C4", "/out:a.wav");
				t.Run("mml", "T240O4C4", "/out:b.wav");
				byte[] a = File.ReadAllBytes(t.PathOf("a.wav")), b = File.ReadAllBytes(t.PathOf("b.wav"));
				// mono, 44100 Hz, 16 bit
				Assert.Equal(new byte[] { 1, 0, 1, 0, 0x44, 0xAC, 0, 0 }, a.Skip(20).Take(8));
				Assert.Equal(16, a[34]);
				// the longer part decides: two quarter notes at tempo 120; one at tempo 240
				Assert.Equal(44 + 2 * 48 * Unit120 * 2, a.Length);
				// At tempo 240 one unit is 44100 * 30 / 24 / 240 = 229 samples after truncation.
				Assert.Equal(44 + 48 * (44100 * 30 / 24 / 240) * 2, b.Length);
			}
		}

		[Fact]
		public void DataWritesTheWordsOfEachPart()
		{
			using (var t = new Tut())
			{
				File.WriteAllText(t.PathOf("song.txt"), "T120O4C4,V8R8");
				t.Run("mml", "/file:song.txt", "/data");
				t.Run("mml", "/file:song.txt", "/data:f.tum");
				// part count, then per part its byte length and the words (code, parameter)
				byte[] want = { 2, 6, 0, 0xFE, 120, 0xF3, 0, 96, 48, 4, 0, 0xFC, 64, 0xFF, 24 };
				// Without a name the data goes beside the source as song.tum, with the same bytes
				// as a named output.
				Assert.Equal(want, File.ReadAllBytes(t.PathOf("song.tum")));
				Assert.Equal(want, File.ReadAllBytes(t.PathOf("f.tum")));
			}
		}

		[Fact]
		public void AddVolRewritesOnlyTheVolumeWords()
		{
			using (var t = new Tut())
			{
				File.WriteAllBytes(t.PathOf("f.tum"), new byte[] { 1, 6, 0, 0xFC, 64, 0xFC, 0xFC, 0x60, 0xFC });
				t.Run("mml", "/bfile:f.tum", "/addvol:-8");
				// Only the parameter of a 0xFC word changes. 64 becomes 56 and 0xFC becomes 0xF4.
				// The 0xFC parameter of the 0x60 word is left alone.
				Assert.Equal(new byte[] { 1, 6, 0, 0xFC, 56, 0xFC, 0xF4, 0x60, 0xFC }, File.ReadAllBytes(t.PathOf("f.tum")));
			}
		}

		[Fact]
		public void TempoRescalesHighNotesAndRestsToo()
		{
			using (var t = new Tut())
			{
				t.Run("mml", "T120O7C4O4C4R8V8", "/data:f.tum");
				t.Run("mml", "/bfile:f.tum", "/tempo:240");
				// O7C is code 132 (0x84), above 0x80; the V parameter is not a length
				Assert.Equal(new byte[] { 1, 12, 0, 0xFE, 240, 0xF3, 0, 0x84, 96, 0x60, 96, 0xFF, 48, 0xFC, 64 },
					File.ReadAllBytes(t.PathOf("f.tum")));
			}
		}

		[Fact]
		public void TempoScalesEachPartByItsOwnTempoAndLeavesDataWithoutOne()
		{
			using (var t = new Tut())
			{
				t.Run("mml", "T60O4C4,T120O4C4", "/data:f.tum");
				t.Run("mml", "/bfile:f.tum", "/tempo:120");
				// the quarter note written at tempo 60 doubles; the one at 120 stays
				Assert.Equal(new byte[] { 2, 6, 0, 0xFE, 120, 0xF3, 0, 96, 96, 6, 0, 0xFE, 120, 0xF3, 0, 96, 48 },
					File.ReadAllBytes(t.PathOf("f.tum")));
				t.Run("mml", "O4C4", "/data:n.tum");
				byte[] n = File.ReadAllBytes(t.PathOf("n.tum"));
				t.Run("mml", "/bfile:n.tum", "/tempo:240");
				Assert.Equal(0, t.ExitCode);
				// Data with no tempo word is written back unchanged, and the run still succeeds.
				Assert.Equal(n, File.ReadAllBytes(t.PathOf("n.tum")));
			}
		}

		[Fact]
		public void ASlurOrTieBeforeARestPlaysBothInFull()
		{
			using (var t = new Tut())
			{
				t.Run("mml", "T120O4C4&R4", "/out:a.wav");
				t.Run("mml", "T120O4C4^R4", "/out:b.wav");
				// A quarter note and a quarter rest make 96 units, so neither is shortened by the
				// slur or tie.
				Assert.Equal(44 + 96 * Unit120 * 2, File.ReadAllBytes(t.PathOf("a.wav")).Length);
				Assert.Equal(44 + 96 * Unit120 * 2, File.ReadAllBytes(t.PathOf("b.wav")).Length);
			}
		}

		[Fact]
		public void BfilePlaysAndALengthByte0xFFGoesOnToTheNextWord()
		{
			using (var t = new Tut())
			{
				File.WriteAllBytes(t.PathOf("f.tum"), new byte[] { 1, 4, 0, 0x60, 0xFF, 0x60, 10 });
				t.Run("mml", "/bfile:f.tum");
				Assert.Equal(0, t.ExitCode);
				// In the words 0xFF60 and 0x0A60 the lengths 255 and 10 add up for the same code
				// 0x60.
				Assert.Equal((255 + 10) * Unit120 * 2, IxtaDor.TUMML.GetDataB(new[] { new ushort[] { 0xFF60, 0x0A60 } }).Length);
			}
		}

		[Fact]
		public void LongNotesGoOnIn0xFFWordsAndPlayTheSameFromData()
		{
			using (var t = new Tut())
			{
				t.Run("mml", "T120O4C1.", "/out:long.wav");
				t.Run("mml", "T120O4C1.", "/data:f.tum");
				byte[] w = File.ReadAllBytes(t.PathOf("long.wav")), f = File.ReadAllBytes(t.PathOf("f.tum"));
				// 192 + 96 = 288 units: 255, then 33
				Assert.Equal(44 + 288 * Unit120 * 2, w.Length);
				Assert.Equal(new byte[] { 1, 8, 0, 0xFE, 120, 0xF3, 0, 0x60, 0xFF, 0x60, 33 }, f);
				t.Run("mml", "/bfile:f.tum");
				Assert.Equal(0, t.ExitCode);
				Assert.Equal(w.Skip(44), IxtaDor.TUMML.GetDataBM(f));
			}
		}

		[Fact]
		public void TupletsShareTheLengthOfOneNote()
		{
			using (var t = new Tut())
			{
				t.Run("mml", "T120O4{CDE}4R4", "/out:a.wav");
				t.Run("mml", "T120O4C12D12E12R4", "/out:b.wav");
				// A tuplet of three over a quarter gives each note 48 / 3 = 16 units, the same as
				// a twelfth note (192 / 12).
				Assert.Equal(File.ReadAllBytes(t.PathOf("b.wav")), File.ReadAllBytes(t.PathOf("a.wav")));
			}
		}

		[Fact]
		public void MmlAlonePrintsTheHelpAndHelpAddsTheTable()
		{
			using (var t = new Tut())
			{
				string plain = t.Run("mml"), full = t.Run("mml", "/help");
				Assert.Contains("/addvol:", plain);
				Assert.DoesNotContain("【MML 文字列】", plain);
				// The plain help must be a prefix of the full help.
				Assert.StartsWith(plain, full);
				Assert.Contains("【MML 文字列】", full);
			}
		}
	}
}
