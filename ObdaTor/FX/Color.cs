/*
 * Packs a colour into one uint with red in the low byte, then green, blue and alpha in the high
 * byte. It converts that colour to a GL clear colour, a 16-byte array or a System.Drawing colour.
 * The named colours go through FromArgb, which unpacks an ARGB int into this order.
 */
using System.Drawing;

namespace ObdaTor.FX {
	public struct Color {//===========================================================================================================
		/// <summary>
		/// From high byte to low the layout is A, B, G, R, and the channel properties shift and
		/// mask each byte back out.
		/// </summary>
		public uint	mABGR;
		
		public byte A { get {return (byte)(mABGR >> 24);} }
		public byte R { get {return (byte)(mABGR & 0xFF);} }
		public byte G { get {return (byte)((mABGR >> 8) & 0xFF);} }
		public byte B { get {return (byte)((mABGR >> 16) & 0xFF);} }

		public Color( byte r, byte g, byte b, byte a ){
			mABGR = (uint)a << 24 | (uint)b << 16 | (uint)g << 8 | r;
		}
		
		public static Color FromArgb( int a, int r, int g, int b ){
			return new Color( (byte)r, (byte)g, (byte)b, (byte)a );
		}
		public static Color FromArgb( int argb ){
			// Reorders ARGB into ABGR: 0xFF0000FF gives r 0, g 0, b 0xFF and a 0xFF, so mABGR
			// becomes 0xFFFF0000.
			return new Color( (byte)(argb >> 16 & 0xFF), (byte)(argb >> 8 & 0xFF), (byte)(argb & 0xFF), (byte)(argb >> 24) );
		}
		public static Color Black{ get { return FromArgb( unchecked((int)0xFF000000) ); } }
		public static Color Blue { get { return FromArgb( unchecked((int)0xFF0000FF) ); } }
		public static Color Cyan { get { return FromArgb( unchecked((int)0xFF00FFFF) ); } }
		public static Color Lime { get { return FromArgb( unchecked((int)0xFF00FF00) ); } }
		public static Color Magenta{ get { return FromArgb( unchecked((int)0xFFFF00FF) ); } }
		public static Color Red { get { return FromArgb( unchecked((int)0xFFFF0000) ); } }
		public static Color White { get { return FromArgb( unchecked((int)0xFFFFFFFF) ); } }
		public static Color Yellow { get { return FromArgb( unchecked((int)0xFFFFFF00) ); } }
		/// <summary>
		/// Passes the 0–255 channel values scaled to the 0..1 range GL takes for clear colours.
		/// </summary>
		public void glClearColor(){
			GL.ClearColor( (float)(mABGR & 0xFF) / 0xFF, (float)((mABGR >> 8) & 0xFF) / 0xFF, (float)((mABGR >> 16) & 0xFF) / 0xFF, (float)(mABGR >> 24) / 0xFF );
		}
		public byte[] toByteArray(){
			// Four copies of the bytes A, B, G, R, making 16 bytes in all.
			return new byte[]{A,B,G,R, A,B,G,R, A,B,G,R, A,B,G,R};
		}
		public System.Drawing.Color toSDColor(){
			return System.Drawing.Color.FromArgb( A, R, G, B );
		}
	}// Color
}// ObdaTor.FX
