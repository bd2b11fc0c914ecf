/*
 * Resolves the shader locations of up to four vertex attributes, selected by a bit mask, and keeps
 * each slot's component count, component type and normalized flag so enableVertex can hook that
 * slot to vertex data. Without explicit tables the slots are texcoord, color, normal and position,
 * with color as four normalized unsigned bytes and the rest as floats. GetAttribLocation needs a
 * linked program, so an Attrib should be built after linking.
 */
using GL=TUGL.GL;


namespace ObdaTor {
    public class Attrib{
        private static string[] D_NAME = new string[]{
            "texcoord"
            , "color"
            , "normal"
            , "position"
        };
        
        private static int[] D_SIZE = new int[]{
            2
            , 4
            , 3
            , 3
        };
        
        private static uint[] D_TYPE = new uint[]{
            GL.FLOAT
            , GL.UNSIGNED_BYTE
            , GL.FLOAT
            , GL.FLOAT
        };
        
        private static byte[] D_NORM = new byte[]{
            0
            , 1
            , 0
            , 0
        };
        
        public byte mPNCT;

        public uint[] mAL;

        public int[] mSize;

        public uint[] mType;

        public byte[] mNormalized;

        public Attrib(uint prog
            , byte pnct
            , string[] name
            , int[] size
            , uint[] type
            , byte[] normalized
        ){
            // Four slots are fixed here, so a name array longer than four would run past the end
            // of mAL.
            this.mAL = new uint[4]
            ;
            this.mPNCT = pnct
            ;
            this.mSize = size
            ;
            this.mType = type
            ;
            this.mNormalized = normalized
            ;
            
	        for(int i = 0;i < name.Length;i++){
		        // Bit i of pnct selects name[i]; e.g. pnct 9 (binary 1001) resolves texcoord and
		        // position, while unselected slots stay 0.
		        if((pnct & (1<<i)) != 0){
			        this.mAL[i] = (uint)GL.GetAttribLocation(
                        prog
                        ,name[i]
                    )
                    ;
                }
            }
        }

        public Attrib(uint prog, byte pnct) : 
            this(
                prog
                ,pnct
                ,D_NAME
                ,D_SIZE
                ,D_TYPE
                ,D_NORM
            )
        {
        }
        
        public void enableVertex(int idx){
            GL.EnableVertexAttribArray((int)this.mAL[idx]);
            // Stride 0 and offset 0 read the attribute tightly packed from the start of whatever
            // buffer is bound to GL.ARRAY_BUFFER at call time, so bind the right buffer first.
            GL.VertexAttribPointer(
                (int)this.mAL[idx]
                ,this.mSize[idx]
                ,this.mType[idx]
                ,this.mNormalized[idx]
                ,0
                ,0
            );	
        }
    }
}
