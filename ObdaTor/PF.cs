/*
 * Draws strings into bitmaps with WinForms TextRenderer and turns bitmap pixels into byte or uint
 * arrays, grayscale or white-with-alpha, for texture data. It also sizes the form and starts the
 * GL context. Measure works through one cached off-screen Graphics, so text can be sized before
 * any bitmap exists. GetBitmap sizes its bitmap from that measurement, and GetGrayScale reads it
 * back through GetData and LockBits.
 */
using WF=System.Windows.Forms;
using GL=TUGL.GL;
using DP=System.Drawing;

namespace ObdaTor {
    public class PF {
        public static WF.TextFormatFlags TEXT_FORMAT = WF.TextFormatFlags.NoPrefix | WF.TextFormatFlags.NoPadding
            
        ;
        private static DP.Graphics sGraphics;

        public static int sWidth;

        public static int sHeight;

        private static DP.Graphics GetGraphics(){
            if(sGraphics == null){
                // The 16x16 bitmap only supplies a drawing surface for measurement; its pixels are
                // never read.
                sGraphics = DP.Graphics.FromImage(new DP.Bitmap(16,16))
                ;
                sGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            }  
	        return sGraphics
            ;
        }

        public static uint[] GetABGR8888FromGrayScale(byte[] src){
            int i;
            uint[] result = null; 
            result = new uint[src.Length];
	        for(i = 0;i < src.Length;i++){
		        // The gray value becomes the top byte and the other three bytes are 0xff; e.g.
		        // 0x80 gives 0x80ffffff.
		        result[i] = ((uint)src[i]<<24) | 0x00ffffff;
            }
            return result
            ;
        }

        public static DP.Bitmap GetBitmap(string s, DP.Font font, System.ValueType color, System.ValueType backcolor){
	        DP.Bitmap bm = null; 
	        DP.Graphics g = null; 
	        DP.Bitmap ret;
            int width,height;
            DP.Point pnt;

	        DP.Size size =  PF.Measure(s,font);

	        width = (int)System.Math.Ceiling((double)size.Width);
	        height = (int)System.Math.Ceiling((double)size.Height);
	        // Text that measures zero wide or high, such as an empty string, yields null instead
	        // of a bitmap, so callers must check.
	        if(width == 0 || height == 0){
                ret = null;
            }
            else
            {
	            bm = new DP.Bitmap(width,height);
	            // With no backcolor the bitmap keeps its initial pixels under the text.
	            if(backcolor != null){
		            DP.Graphics.FromImage(bm).Clear(
                        (DP.Color)backcolor
                    )
                    ;
                }
                g = DP.Graphics.FromImage(bm);
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
		        pnt = new DP.Point(0,0);
	            WF.TextRenderer.DrawText(g,s,font,pnt,(DP.Color)color, PF.TEXT_FORMAT);
                ret = bm;
            }
            return ret;
        }

        public static DP.Bitmap GetBitmap(string s, DP.Font font, System.ValueType color){
            return PF.GetBitmap(
                 s
                , font
                , color
                , null
	        )
            ;
        }

        public static byte[] GetData(DP.Bitmap bm){
	        DP.Imaging.BitmapData bmd = null; 
	        byte[] result = null; 
            bmd = PF.LockBits(bm);
	        // Stride can include row padding, so the copy covers every padded row.
	        int n = bmd.Stride * bm.Height;
            result = new byte[n];
            System.Runtime.InteropServices.Marshal.Copy(bmd.Scan0, result, 0, n);
            bm.UnlockBits(bmd);
            return result
            ;
        }

        /// <summary>
        /// width is the row length of the result and may exceed bm.Width, e.g. to pad rows; extra
        /// columns stay 0, and a width below bm.Width would misplace rows.
        /// </summary>
        public static byte[] GetGrayScale(DP.Bitmap bm, int width){
            int x,y,offs;
            byte[] b;
            byte[] result = null; 
            b = null;
            int size = width * bm.Height;
            result = new byte[size];
	        b = PF.GetData(bm);
            for(y = 0;y < bm.Height;y++){
                for(x = 0;x < bm.Width;x++){
                    // This assumes four bytes per pixel and rows of exactly bm.Width*4 bytes, in
                    // blue, green, red order.
                    offs = (y*bm.Width+x)<<2;
		            // The weights 37, 366 and 109 sum to 512, so shifting by 9 divides by 512;
		            // white 255 gives 255*512>>9 = 255.
		            result[y*width+x] = (byte)(
			            (b[offs]*37+b[offs+1]*366+b[offs+2]*109)
			            >> 9
                    );
                }
            }
            return result
            ;
        }

        public static byte[] GetGrayScale(DP.Bitmap bm){
            return PF.GetGrayScale(
                bm
                ,bm.Width
            )
            ;
        }

        public static DP.Imaging.BitmapData LockBits(DP.Bitmap bm){
	        DP.Rectangle r = new DP.Rectangle(0,0,bm.Width,bm.Height)
            ;
            // The lock keeps the bitmap's own pixel format, so the bytes follow that layout.
            return bm.LockBits(
	            r
	            ,DP.Imaging.ImageLockMode.ReadOnly
	            ,bm.PixelFormat
            );
        }

        public static void Init(WF.Form form, int width, int height){
            sWidth = width;
            sHeight = height;
            form.ClientSize = new DP.Size(width, height)
                ;
	        // Client size is set before GL.Init so the context starts on a window of the requested
	        // size.
	        GL.Init(form.Handle);
        }

        public static DP.Size Measure(string s, DP.Font font){
	        // An int.MaxValue limit leaves the text unconstrained, so the measured size is its
	        // natural extent.
	        DP.Size size = new DP.Size(
                int.MaxValue
                ,int.MaxValue
            )
            ;

            return WF.TextRenderer.MeasureText(
                PF.GetGraphics()
                ,s
                ,font
                ,size
                ,PF.TEXT_FORMAT
            );
        }

    }

}
