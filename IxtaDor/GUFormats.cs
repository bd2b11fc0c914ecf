namespace IxtaDor
{
	public partial class GU
	{
		// Untextured rect with per-vertex colour.
		public const Format RECT_TF = Format.C4UB_V3F;
		// Texture coordinates of a square (setRect2).
		public const BufType SQUARE_T = BufType.TEXCOORD;
		// A textured rect: its Format, or the positions it is written with (setRect3).
		public static readonly RectT RECT_T;

		public struct RectT
		{
			public static implicit operator Format(RectT r) => Format.T2F_V3F;
			public static implicit operator BufType(RectT r) => BufType.POSITION;
		}
	}
}
