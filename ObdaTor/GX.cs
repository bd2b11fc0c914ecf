/*
 * Uploads an ArrayBuffer's bytes into GL buffer objects; CreateBufferData makes a new buffer,
 * fills it through BufferData and returns its id.
 */
using GL=TUGL.GL;
using UT=ObdaTor.UT;


namespace ObdaTor {
    public class GX {
        public static unsafe void BufferData(uint target, uint buffer, ArrayBuffer data, uint usage){
            // GL.BufferData fills the buffer bound to target, so binding must come first.
            GL.BindBuffer(target, buffer);
            GL.BufferData(
                target
                ,data.byteLength
                ,data.ptr() 
                ,usage
            );
        }

        public static uint CreateBufferData(uint target, ArrayBuffer data, uint usage){
            uint buffer = GL.CreateBuffer();
            GX.BufferData(target, buffer, data, usage);
            return buffer;
        }
    }
}
