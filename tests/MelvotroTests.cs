using MELVOTRO;
using Xunit;

namespace Tests
{
	/// <summary>
	/// MELVOTRO's game pieces called in-process: BG scrolling and TUWaveIn.
	/// </summary>
	public class MelvotroTests
	{
		[Fact]
		public void ScrollingTheBackgroundLeftAndUpWrapsToTheFarEdge()
		{
			// A 4x3 map of 8x8 tiles is 32 wide and 24 high.
			var bg = new BG(4, 3, 8, 8, 1, 1, 0);
			bg.addXY(-3, -5);
			Assert.Equal(29f, bg.mX);
			Assert.Equal(19f, bg.mY);
		}

		[Fact]
		public void CloseAfterOpenClosesTheRecordingDevice()
		{
			var wi = new TUWaveIn();
			Assert.Equal(0u, wi.open());
			Assert.Equal(0u, wi.close());
		}
	}
}
