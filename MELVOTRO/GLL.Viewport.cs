namespace MELVOTRO
{
	public partial class GLL
	{
		/// <summary>
		/// Sets the viewport directly without touching GL.sVp*, so GL.viewport() can restore the
		/// stored one afterwards.
		/// </summary>
		public static void glViewport(int x, int y, int width, int height)
		{
			Module1.glViewport(x, y, width, height);
		}
	}
}
