using System.IO;
using Xunit;

namespace Tests
{
	public class ToolTests
	{
		[Fact]
		public void B2tThenT2bGivesBackTheSameBytes()
		{
			using (var t = new Tut())
			{
				byte[] data = new byte[40];
				for (int i = 0; i < data.Length; i++) data[i] = (byte)(i * 7 + 3);
				File.WriteAllBytes(t.PathOf("in.dat"), data);
				string text = t.Run("b2t", "in.dat");
				Assert.StartsWith("0x03,0x0a,", text);
				Assert.Equal(3, text.Trim().Split('\n').Length);
				File.WriteAllText(t.PathOf("in.txt"), text);
				t.Run("t2b", "in.txt", "out.dat");
				Assert.Equal(data, File.ReadAllBytes(t.PathOf("out.dat")));
			}
		}
	}
}
