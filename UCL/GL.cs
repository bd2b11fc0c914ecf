namespace UCL
{
	/// <summary>
	/// OpenGL enum values under their C header names (GL/gl.h, glext.h), as the MELVOTRO wrappers
	/// call them. They are int so that GL_NEAREST, GL_LINEAR and GL_RGBA can be passed as int
	/// parameters; the other uses convert to uint implicitly.
	/// </summary>
	public class GL
	{
		public const int GL_ARRAY_BUFFER = 0x8892;
		public const int GL_ELEMENT_ARRAY_BUFFER = 0x8893;
		public const int GL_STATIC_DRAW = 0x88E4;
		public const int GL_FLOAT = 0x1406;
		public const int GL_UNSIGNED_BYTE = 0x1401;
		public const int GL_UNSIGNED_SHORT = 0x1403;
		public const int GL_TRIANGLES = 0x0004;
		public const int GL_TEXTURE_2D = 0x0DE1;
		public const int GL_RGBA = 0x1908;
		public const int GL_BGRA = 0x80E1;
		public const int GL_NEAREST = 0x2600;
		public const int GL_LINEAR = 0x2601;
		public const int GL_TEXTURE_MIN_FILTER = 0x2801;
		public const int GL_TEXTURE_MAG_FILTER = 0x2800;
		public const int GL_COLOR_BUFFER_BIT = 0x4000;
		public const int GL_DEPTH_BUFFER_BIT = 0x0100;
		public const int GL_GEQUAL = 0x0206;
		public const int GL_DEPTH_TEST = 0x0B71;
		public const int GL_BLEND = 0x0BE2;
		public const int GL_SRC_ALPHA = 0x0302;
		public const int GL_ONE_MINUS_SRC_ALPHA = 0x0303;
		public const int GL_VERTEX_SHADER = 0x8B31;
		public const int GL_FRAGMENT_SHADER = 0x8B30;
		public const int GL_COMPILE_STATUS = 0x8B81;
		public const int GL_INFO_LOG_LENGTH = 0x8B84;
	}
}
