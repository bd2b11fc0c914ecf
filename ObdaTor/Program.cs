/*
 * Compiles and links a shader program from one of seven built-in vertex and fragment source pairs
 * chosen by Format. It then scans both sources for attribute and uniform declarations and stores
 * their GL locations by name. The Format also selects a bit mask from PNCT, which createAttrib
 * passes to a new Attrib together with the program id.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace ObdaTor {
	public class Program {
		/// <summary>
		/// Indexed by Format. Every vertex shader multiplies position by uMatrix, and colour
		/// formats multiply uColor by the vertex colour. Normal formats use clamp(dot(uLightDir,
		/// normal), 0.2, 1.0), but a zero normal keeps diffuse at 1.0, so unlit parts stay at full
		/// brightness. Only N3F_V3F adds uAmbient and uDiffuse.
		/// </summary>
		private static String[] SHADER_V = {
			"attribute vec3 position;\n"+
			"uniform mat4 uMatrix;\n"+
			"uniform vec4 uColor;\n"+
			"varying vec4 vColor;\n"+
			"void main( void ){\n"+
			"\tvColor = uColor;\n"+
			"\tgl_Position = uMatrix * vec4( position, 1.0 );\n"+
			"}\n","attribute vec3 normal;\n"+
			"attribute vec3 position;\n"+
			"uniform mat4 uMatrix;\n"+
			"uniform vec4 uColor;\n"+
			"uniform vec3 uLightDir;\n"+
			"uniform vec4 uAmbient;\n"+
			"uniform vec4 uDiffuse;\n"+
			"varying vec4 vColor;\n"+
			"void main( void ){\n"+
			"float diffuse = 1.0;\n"+
			"if( normal.x != 0.0 || normal.y != 0.0 || normal.z != 0.0 ){\n"+
			"diffuse = clamp( dot( uLightDir, normal ), 0.2, 1.0 );\n"+
			"}\n"+
			"vColor = uColor * ( uAmbient + uDiffuse * vec4( vec3( diffuse ),1.0 ) );\n"+
			"gl_Position = uMatrix * vec4( position, 1.0 );\n"+
			"}\n","attribute vec4 color;\n"+
			"attribute vec3 position;\n"+
			"uniform mat4 uMatrix;\n"+
			"uniform vec4 uColor;\n"+
			"varying vec4 vColor;\n"+
			"void main( void ){\n"+
			"vColor = uColor * color;\n"+
			"gl_Position = uMatrix * vec4( position, 1.0 );\n"+
			"}\n","attribute vec4 color;\n"+
			"attribute vec3 normal;\n"+
			"attribute vec3 position;\n"+
			"uniform mat4 uMatrix;\n"+
			"uniform vec4 uColor;\n"+
			"uniform vec3 uLightDir;\n"+
			"varying vec4 vColor;\n"+
			"void main( void ){\n"+
			"float diffuse = 1.0;\n"+
			"if( normal.x != 0.0 || normal.y != 0.0 || normal.z != 0.0 ){\n"+
			"diffuse = clamp( dot( uLightDir, normal ), 0.2, 1.0 );\n"+
			"}\n"+
			"vColor = uColor * color * vec4( vec3( diffuse ),1.0 );\n"+
			"gl_Position = uMatrix * vec4( position, 1.0 );\n"+
			"}\n","attribute vec2 texcoord;\n"+
			"attribute vec3 position;\n"+
			"uniform mat4 uMatrix;\n"+
			"uniform vec4 uColor;\n"+
			"varying vec2 vTexCoord;\n"+
			"varying vec4 vColor;\n"+
			"void main( void ){\n"+
			"vColor = uColor;\n"+
			"vTexCoord = texcoord;\n"+
			"gl_Position = uMatrix * vec4( position, 1.0 );\n"+
			"}\n","attribute vec2 texcoord;\n"+
			"attribute vec4 color;\n"+
			"attribute vec3 position;\n"+
			"uniform mat4 uMatrix;\n"+
			"uniform vec4 uColor;\n"+
			"varying vec2 vTexCoord;\n"+
			"varying vec4 vColor;\n"+
			"void main( void ){\n"+
			"vColor = uColor * color;\n"+
			"vTexCoord = texcoord;\n"+
			"gl_Position = uMatrix * vec4( position, 1.0 );\n"+
			"}","attribute vec2 texcoord;\n"+
			"attribute vec4 color;\n"+
			"attribute vec3 normal;\n"+
			"attribute vec3 position;\n"+
			"uniform mat4 uMatrix;\n"+
			"uniform vec4 uColor;\n"+
			"uniform vec3 uLightDir;\n"+
			"varying vec2 vTexCoord;\n"+
			"varying vec4 vColor;\n"+
			"void main( void ){\n"+
			"float diffuse = 1.0;\n"+
			"if( normal.x != 0.0 || normal.y != 0.0 || normal.z != 0.0 ){\n"+
			"diffuse = clamp( dot( uLightDir, normal ), 0.2, 1.0 );\n"+
			"}\n"+
			"vColor = uColor * color * vec4( vec3( diffuse ),1.0 );\n"+
			"vTexCoord = texcoord;\n"+
			"gl_Position = uMatrix * vec4( position, 1.0 );\n"+
			"}"
		};
		/// <summary>
		/// The first four entries output the vertex colour, and the texture entries drop fragments
		/// whose alpha is 0. T2F_V3F tests the texel after it is multiplied by vColor, while the
		/// last two test the raw texel and multiply afterwards.
		/// </summary>
		private static String[] SHADER_F = {
			"precision mediump float;\n"+
			"varying vec4 vColor;\n"+
			"void main( void ){\n"+
			"gl_FragColor = vColor;\n"+
			"}\n","precision mediump float;\n"+
			"varying vec4 vColor;\n"+
			"void main( void ){\n"+
			"gl_FragColor = vColor;\n"+
			"}\n","precision mediump float;\n"+
			"varying vec4 vColor;\n"+
			"void main( void ){\n"+
			"gl_FragColor = vColor;\n"+
			"}\n","precision mediump float;\n"+
			"varying vec4 vColor;\n"+
			"void main( void ){\n"+
			"gl_FragColor = vColor;\n"+
			"}\n","precision mediump float;\n"+
			"uniform sampler2D texture;\n"+
			"varying vec2 vTexCoord;\n"+
			"varying vec4 vColor;\n"+
			"void main( void ){\n"+
			"vec4 smpColor = texture2D( texture, vTexCoord ) * vColor;\n"+
			"if( smpColor.a == 0.0 )\n"+
			"discard;\n"+
			"gl_FragColor = smpColor;\n"+
			"}\n","precision mediump float;\n"+
			"uniform sampler2D texture;\n"+
			"varying vec2 vTexCoord;\n"+
			"varying vec4 vColor;\n"+
			"void main( void ){\n"+
			"vec4 smpColor = texture2D( texture, vTexCoord );\n"+
			"if( smpColor.a == 0.0 )\n"+
			"discard;\n"+
			"gl_FragColor = vColor * smpColor;\n"+
			"}\n","precision mediump float;\n"+
			"uniform sampler2D texture;\n"+
			"varying vec2 vTexCoord;\n"+
			"varying vec4 vColor;\n"+
			"void main( void ){\n"+
			"vec4 smpColor = texture2D( texture, vTexCoord );\n"+
			"if( smpColor.a == 0.0 )\n"+
			"discard;\n"+
			"gl_FragColor = vColor * smpColor;\n"+
			"}\n"
		};
		public uint mID;
		/// <summary>
		/// The order matches the shader arrays and PNCT. NONE has no entry in them, so Create and
		/// getPNCT accept only the first seven values.
		/// </summary>
		public enum Format{
			V3F,
			N3F_V3F,
			C4UB_V3F,
			C4UB_N3F_V3F,
			T2F_V3F,
			T2F_C4UB_V3F,
			T2F_C4UB_N3F_V3F,
			NONE
		}
		public Dictionary<string,int> mAtrLoc = new Dictionary<string, int>();
		public Dictionary<string,int> mUniLoc = new Dictionary<string, int>();
		public Format mFormat;
		/// <summary>
		/// The program is linked and made current before the sources are scanned for locations.
		/// </summary>
		public Program( String vert, String frag ){
			mID = TUGL.CreateLinkProgram( vert, frag );
			use();
			addLocation(vert);
			addLocation(frag);
		}
		/// <summary>
		/// A line counts only if it has at least three space-separated tokens and the first is
		/// attribute or uniform. The name is the third token cut at ';', so "uniform mat4 uMatrix;"
		/// gives uMatrix. A declaration split over lines or written without spaces is missed. Names
		/// found in both sources are stored once, and GL returns -1 for names the linker did not
		/// keep.
		/// </summary>
		public void addLocation(String s){
			String[] split;
			String _name;
			split = null;
			_name = null;
			foreach( String str in s.Split('\n') ){
				split = str.Split(new char[]{' '},StringSplitOptions.RemoveEmptyEntries);
				if( split.Length < 3 )
					continue;
				_name = split[2].Split(';')[0];
				if( split[0] == "attribute" )
					mAtrLoc[_name] = GL.GetAttribLocation(mID,_name);
				if( split[0] == "uniform" )
					mUniLoc[_name] = GL.GetUniformLocation(mID,_name);
			}
		}
		public void use(){
			GL.UseProgram(mID);
		}
		public byte getPNCT(){
			return PNCT[(int)mFormat];
		}
		/// <summary>
		/// Attrib receives the program id and this format's mask. Build it after Create so that
		/// mFormat is set, because the constructor alone leaves mFormat at its default, V3F.
		/// </summary>
		public Attrib createAttrib(){
			return new Attrib(mID,getPNCT());
		}
		public static Program Create(Format f){
			Program p = new Program(
				Program.SHADER_V[(int)f],
				Program.SHADER_F[(int)f]
			);
			p.mFormat = f;
			return p;
		}
		/// <summary>
		/// Bit masks per Format, in the same order: 8 is in every entry, 4 appears where the format
		/// has N3F, 2 with C4UB and 1 with T2F, so T2F_C4UB_N3F_V3F gives 15.
		/// </summary>
		private static byte[] PNCT = {
			8,
			8+4,
			8+2,
			8+4+2,
			8+1,
			8+1+2,
			8+1+4+2
		};
	}
}
