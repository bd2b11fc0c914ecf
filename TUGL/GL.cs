using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace TUGL {
    // GL constants and thin wrappers over the native layer (global Module1) that ObdaTor calls in a form IxtaDor.GL lacks; the rest come from IxtaDor.GL.
    public class GL : IxtaDor.GL{
        public const uint CULL_FACE = 2884;
        public const uint RGBA = 6408;
        public const uint CLAMP_TO_EDGE = 33071;
        public const uint DEPTH_COMPONENT16 = 33189;
        public const uint TEXTURE0 = 33984;
        public const uint TEXTURE1 = 33985;
        public const uint COLOR_ATTACHMENT0 = 36064;
        public const uint DEPTH_ATTACHMENT = 36096;
        public const uint FRAMEBUFFER = 36160;
        public const uint RENDERBUFFER = 36161;
        public const byte FALSE = 0;

        public static void EnableVertexAttribArray(int index){
            Module1.glEnableVertexAttribArray((uint)index);
        }

        /// <summary>
        /// offset is a byte offset into the bound ARRAY_BUFFER.
        /// </summary>
        public static unsafe void VertexAttribPointer(int index, int size, uint type, byte normalized, int stride, int offset){
            Module1.glVertexAttribPointer((uint)index, size, type, normalized, stride, (void*)offset);
        }

        /// <summary>
        /// A null data only allocates size bytes for the bound buffer.
        /// </summary>
        public static unsafe void BufferData(uint target, long size, void* data, uint usage){
            Module1.glBufferData(target, (IntPtr)size, data, usage);
        }

        public static unsafe void BufferData<T>(uint target, T[] data, uint usage){
            GCHandle h = GCHandle.Alloc(data, GCHandleType.Pinned);
            try{
                BufferData(target, (long)data.Length * Marshal.SizeOf(typeof(T)), (void*)h.AddrOfPinnedObject(), usage);
            }finally{
                h.Free();
            }
        }

        /// <summary>
        /// offset is in bytes; the whole of data is written there in the bound buffer.
        /// </summary>
        public static unsafe void BufferSubData<T>(uint target, long offset, T[] data){
            GCHandle h = GCHandle.Alloc(data, GCHandleType.Pinned);
            try{
                Module1.glBufferSubData(target, (IntPtr)offset, (IntPtr)((long)data.Length * Marshal.SizeOf(typeof(T))), (void*)h.AddrOfPinnedObject());
            }finally{
                h.Free();
            }
        }

        /// <summary>
        /// value holds count column-major 4x4 matrices.
        /// </summary>
        public static unsafe void UniformMatrix4fv(int location, int count, byte transpose, float[] value){
            fixed(float* p = value){
                Module1.glUniformMatrix4fv(location, count, transpose, p);
            }
        }

        public static unsafe void Uniform3fv(int location, int count, float[] v){
            fixed(float* p = v){
                Module1.glUniform3fv(location, count, p);
            }
        }

        public static void Uniform1i(int location, int v){
            Module1.glUniform1i(location, v);
        }

        public static void ClearDepth(double depth){
            Module1.glClearDepth(depth);
        }

        public static void ActiveTexture(uint texture){
            Module1.glActiveTexture(texture);
        }

        /// <summary>
        /// Allocates the level with undefined content; pixels come later through TexSubImage2D.
        /// </summary>
        public static unsafe void TexImage2D(uint target, int level, uint internalformat, int width, int height, int border, uint format, uint type){
            Module1.glTexImage2D(target, level, (int)internalformat, width, height, border, format, type, null);
        }

        /// <summary>
        /// Writes into level 0 of the bound TEXTURE_2D.
        /// Pinned only for the call (IxtaDor.GL's form keeps the array pinned afterwards).
        /// </summary>
        public static unsafe void TexSubImage2D<T>(int x, int y, int width, int height, uint format, uint type, T[] pixels){
            GCHandle h = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try{
                Module1.glTexSubImage2D(TEXTURE_2D, 0, x, y, width, height, format, type, (void*)h.AddrOfPinnedObject());
            }finally{
                h.Free();
            }
        }

        public static void TexParameteri(uint target, uint pname, int param){
            Module1.glTexParameteri(target, pname, param);
        }

        public static unsafe uint CreateFramebuffer(){
            uint id = 0;
            Module1.glGenFramebuffersEXT(1, &id);
            return id;
        }

        /// <summary>
        /// framebuffer 0 draws to the window again.
        /// </summary>
        public static void BindFramebufferEXT(uint target, uint framebuffer){
            Module1.glBindFramebufferEXT(target, framebuffer);
        }

        public static unsafe uint CreateRenderbuffer(){
            uint id = 0;
            Module1.glGenRenderbuffersEXT(1, &id);
            return id;
        }

        public static void BindRenderbuffer(uint target, uint renderbuffer){
            Module1.glBindRenderbufferEXT(target, renderbuffer);
        }

        public static void RenderbufferStorage(uint target, uint internalformat, int width, int height){
            Module1.glRenderbufferStorageEXT(target, internalformat, width, height);
        }

        public static void FramebufferRenderbuffer(uint target, uint attachment, uint renderbuffertarget, uint renderbuffer){
            Module1.glFramebufferRenderbufferEXT(target, attachment, renderbuffertarget, renderbuffer);
        }

        public static void FramebufferTexture2DEXT(uint target, uint attachment, uint textarget, uint texture, int level){
            Module1.glFramebufferTexture2DEXT(target, attachment, textarget, texture, level);
        }
    }
}

namespace ObdaTor {
    public class GL : global::TUGL.GL{
    }

    // Helpers over GL that ObdaTor calls as TUGL.X.
    public class TUGL{
        /// <summary>
        /// A new buffer of size bytes with undefined content, left bound to target.
        /// </summary>
        public static unsafe uint CreateBuffer(uint target, int size, uint usage){
            uint buffer = GL.CreateBuffer();
            GL.BindBuffer(target, buffer);
            GL.BufferData(target, size, null, usage);
            return buffer;
        }

        /// <summary>
        /// A new buffer holding data, left bound to target.
        /// </summary>
        public static uint CreateBufferData<T>(uint target, T[] data, uint usage){
            return GX.CreateBufferData(target, TypedArray.From(data), usage);
        }

        public static unsafe void DeleteBuffer(uint buffer){
            Module1.glDeleteBuffers(1, &buffer);
        }

        /// <summary>
        /// Per-vertex normals (x,y,z, as many floats as pos) for the triangle list ind: each
        /// triangle adds (p1-p0)x(p2-p0) to its three vertices, then each sum is normalised.
        /// A vertex no triangle uses keeps (0,0,0).
        /// </summary>
        public static float[] CreateNormal(float[] pos, ushort[] ind){
            float[] nor = new float[pos.Length];
            for(int i = 0; i + 2 < ind.Length; i += 3){
                int a = ind[i] * 3, b = ind[i + 1] * 3, c = ind[i + 2] * 3;
                float ux = pos[b] - pos[a], uy = pos[b + 1] - pos[a + 1], uz = pos[b + 2] - pos[a + 2];
                float vx = pos[c] - pos[a], vy = pos[c + 1] - pos[a + 1], vz = pos[c + 2] - pos[a + 2];
                float nx = uy * vz - uz * vy, ny = uz * vx - ux * vz, nz = ux * vy - uy * vx;
                foreach(int k in new int[]{ a, b, c }){
                    nor[k] += nx;
                    nor[k + 1] += ny;
                    nor[k + 2] += nz;
                }
            }
            for(int k = 0; k + 2 < nor.Length; k += 3){
                float d = (float)Math.Sqrt(nor[k] * nor[k] + nor[k + 1] * nor[k + 1] + nor[k + 2] * nor[k + 2]);
                if(d != 0){
                    nor[k] /= d;
                    nor[k + 1] /= d;
                    nor[k + 2] /= d;
                }
            }
            return nor;
        }

        /// <summary>
        /// Compiles, attaches and links; the program is not made current.
        /// </summary>
        public static uint CreateLinkProgram(string vert, string frag){
            return IxtaDor.GU.LinkProgram(vert, frag);
        }

        /// <summary>
        /// a·b in column-major storage: b is applied first.
        /// </summary>
        public static float[] Multiply(float[] a, float[] b){
            return MELVOTRO.GL.multiply(a, b);
        }

        public static float[] Ortho(float left, float right, float bottom, float top, float near, float far){
            return MELVOTRO.GL.ortho(left, right, bottom, top, near, far);
        }

        public static float[] LookAt(float eyeX, float eyeY, float eyeZ, float centerX, float centerY, float centerZ, float upX, float upY, float upZ){
            return MELVOTRO.GL.lookAt(eyeX, eyeY, eyeZ, centerX, centerY, centerZ, upX, upY, upZ);
        }

        public static float[] Identity(){
            return IxtaDor.M4.CreateIdentity();
        }

        /// <summary>
        /// Sets both the minifying and magnifying filter of the bound TEXTURE_2D.
        /// </summary>
        public static void TexParameterFilter(int param){
            GL.TexParameteri(GL.TEXTURE_2D, GL.TEXTURE_MIN_FILTER, param);
            GL.TexParameteri(GL.TEXTURE_2D, GL.TEXTURE_MAG_FILTER, param);
        }

        /// <summary>
        /// Uploads the whole bitmap as level 0 of the bound TEXTURE_2D (stored RGBA).
        /// </summary>
        public static unsafe void TexImage2D(Bitmap bm){
            BitmapData bmd = LockBits(bm);
            Module1.glTexImage2D(GL.TEXTURE_2D, 0, (int)GL.RGBA, bm.Width, bm.Height, 0, GL.BGRA_EXT, GL.UNSIGNED_BYTE, (void*)bmd.Scan0);
            bm.UnlockBits(bmd);
        }

        /// <summary>
        /// Writes the whole bitmap at (x, y) into level 0 of the bound TEXTURE_2D.
        /// </summary>
        public static unsafe void TexSubImage2D(int x, int y, Bitmap bm){
            BitmapData bmd = LockBits(bm);
            Module1.glTexSubImage2D(GL.TEXTURE_2D, 0, x, y, bm.Width, bm.Height, GL.BGRA_EXT, GL.UNSIGNED_BYTE, (void*)bmd.Scan0);
            bm.UnlockBits(bmd);
        }

        /// <summary>
        /// Locked as 32bpp ARGB, i.e. BGRA bytes, whatever the bitmap's own format.
        /// </summary>
        private static BitmapData LockBits(Bitmap bm){
            return bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        }
    }
}
