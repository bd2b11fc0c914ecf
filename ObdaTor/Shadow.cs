/*
 * Holds the GLSL sources and GL helpers for two-pass shadow mapping. A depth program draws the
 * scene from the light into an offscreen framebuffer whose colour texture keeps each fragment's
 * depth in red. The main program then draws to the window, projecting each fragment into that
 * texture through tMatrix and darkening it when it lies deeper than the stored value.
 * CreateFrameBuffer must run before CreateTexture, and DrawPrim and DrawModel run both passes with
 * the shadow texture already bound on unit 1 by the caller.
 */
using System;

namespace ObdaTor {
public class Shadow {

/// <summary>
/// Vertex sources. In the inner array that GetProgram reads, entry 0 only transforms positions by
/// dvpMatrix and uIMatrix. Entry 1 also passes the light-space position (vDepth), the
/// shadow-texture position (vTexCoordS) and the inverse of uIMatrix. Entry 2 lights each vertex
/// from uLightDir with no shadow and leaves zero-normal vertices unlit.
/// </summary>
private static string[][] SHADER_V = new string[2][] {
new string[2]{// for DepthBuffer
 "attribute vec3 position;" + "\n"
+"uniform   mat4 dvpMatrix;" + "\n"
+"uniform   mat4 uIMatrix;" + "\n"
+"\n"
+"void main( void )" + "\n"
+"{" + "\n"
+"	gl_Position = dvpMatrix * uIMatrix * vec4( position, 1.0 );" + "\n"
+"}" + "\n"
,
 "attribute vec4 color;" + "\n"
+"attribute vec3 normal;" + "\n"
+"attribute vec3 position;" + "\n"
+"uniform   mat4 dvpMatrix;" + "\n"
+"uniform   mat4 uMatrix;" + "\n"
+"uniform   vec4 uColor;" + "\n"
+"uniform   mat4 uIMatrix;" + "\n"
+"uniform   mat4 tMatrix;" + "\n"
+"varying   vec4 vColor;" + "\n"
+"varying   vec3 vNormal;" + "\n"
+"varying   vec4 vDepth;" + "\n"
+"varying   vec4 vTexCoordS;" + "\n"
+"varying   mat4 invMatrix;" + "\n"
+"\n"
+"void main( void )" + "\n"
+"{" + "\n"
+"	vColor      = uColor * color;" + "\n"
+"	vNormal     = normal;" + "\n"
+"	vDepth      = dvpMatrix * uIMatrix * vec4( position, 1.0 );" + "\n"
+"	vTexCoordS  = tMatrix * vec4( ( uIMatrix * vec4( position, 1.0 ) ).xyz, 1.0 );" + "\n"
+"	gl_Position = uMatrix * uIMatrix * vec4( position, 1.0 );" + "\n"
+"	invMatrix   = inverse( uIMatrix );" + "\n"
+"}" + "\n"
},// for DepthBuffer
new string[3]{// for primitive
 "attribute vec3 position;" + "\n"
+"uniform   mat4 dvpMatrix;" + "\n"
+"uniform   mat4 uIMatrix;" + "\n"
+"\n"
+"void main( void )" + "\n"
+"{" + "\n"
+"	gl_Position = dvpMatrix * uIMatrix * vec4( position, 1.0 );" + "\n"
+"}" + "\n"
,
 "attribute vec2 texcoord;" + "\n"
+"attribute vec4 color;" + "\n"
+"attribute vec3 normal;" + "\n"
+"attribute vec3 position;" + "\n"
+"uniform   mat4 dvpMatrix;" + "\n"
+"uniform   mat4 uMatrix;" + "\n"
+"uniform   vec4 uColor;" + "\n"
+"uniform   mat4 uIMatrix;" + "\n"
+"uniform   mat4 tMatrix;" + "\n"
+"varying   vec4 vColor;" + "\n"
+"varying   vec3 vNormal;" + "\n"
+"varying   vec4 vDepth;" + "\n"
+"varying   vec4 vTexCoordS;" + "\n"
+"varying   vec2 vTexCoordP;" + "\n"
+"varying   mat4 invMatrix;" + "\n"
+"\n"
+"void main( void )" + "\n"
+"{" + "\n"
+"	vColor      = uColor * color;" + "\n"
+"	vNormal     = normal;" + "\n"
+"	vDepth      = dvpMatrix * uIMatrix * vec4( position, 1.0 );" + "\n"
+"	vTexCoordS  = tMatrix * vec4( ( uIMatrix * vec4( position, 1.0 ) ).xyz, 1.0 );" + "\n"
+"	vTexCoordP  = texcoord;" + "\n"
+"	gl_Position = uMatrix * uIMatrix * vec4( position, 1.0 );" + "\n"
+"	invMatrix   = inverse( uIMatrix );" + "\n"
+"}" + "\n"
,
 "attribute vec2 texcoord;" + "\n"
+"attribute vec4 color;" + "\n"
+"attribute vec3 normal;" + "\n"
+"attribute vec3 position;" + "\n"
+"uniform mat4 uMatrix;" + "\n"
+"uniform mat4 uIMatrix;" + "\n"
+"uniform vec4 uColor;" + "\n"
+"uniform vec3 uLightDir;" + "\n"
+"uniform vec4 uAmbient;" + "\n"
+"uniform vec4 uDiffuse;" + "\n"
+"varying vec2 vTexCoord;" + "\n"
+"varying vec4 vColor;" + "\n"
+"void main( void ){" + "\n"
+"if( normal.x != 0.0 || normal.y != 0.0 || normal.z != 0.0 ){" + "\n"
+"float dark = clamp( dot( uLightDir, normal ), 0.0, 1.0 );" + "\n"
+"vColor = uColor * color * ( uAmbient + uDiffuse * vec4( vec3( dark ),1.0 ) );" + "\n"
+"}else{" + "\n"
+"vColor = uColor * color;" + "\n"
+"}" + "\n"
+"vTexCoord = texcoord;" + "\n"
+"gl_Position = uMatrix * uIMatrix * vec4( position, 1.0 );" + "\n"
+"}" + "\n"
}};

/// <summary>
/// Fragment sources, in the same order. Entry 0 writes gl_FragCoord.z to red. Entry 1 maps
/// light-space z from -1..1 to 0..1 and sets ss = stored - z + 0.006. For a fragment deeper by d,
/// ss is 0.006 - d, times 300 and clamped: d = 0.001 gives 1 (lit), d = 0.004 gives 0.6, and d of
/// 0.006 or more gives 0, leaving only ambient light. Texels with zero alpha are discarded, and
/// zero normals skip lighting.
/// </summary>
private static string[][] SHADER_F = new string[2][] {
new string[2]{// for DepthBuffer
 "precision mediump float;" + "\n"
+"\n"
+"void main( void )" + "\n"
+"{" + "\n"
+"	gl_FragColor = vec4( gl_FragCoord.z, 0, 0, 0 );" + "\n"
+"}" + "\n"
,
 "precision mediump float;" + "\n"
+"uniform vec3      uLightDir;" + "\n"
+"uniform sampler2D texShadow;" + "\n"
+"varying vec4      vColor;" + "\n"
+"varying vec3      vNormal;" + "\n"
+"varying vec4      vDepth;" + "\n"
+"varying vec4      vTexCoordS;" + "\n"
+"varying mat4      invMatrix;" + "\n"
+"\n"
+"void main( void )" + "\n"
+"{" + "\n"
+"	vec3  light     = uLightDir;" + "\n"
+"	vec3  invLight  = normalize( invMatrix * vec4( light, 0.0 ) ).xyz;" + "\n"
+"	float diffuse   = clamp( dot( vNormal, invLight ), 0.3, 1.0 );" + "\n"
+"	float shadow    = texture2DProj( texShadow, vTexCoordS ).x;" + "\n"
+"	vec4 depthColor = vec4( 1.0 );" + "\n"
+"	if( vDepth.w > 0.0 ){" + "\n"
+"		vec4 lightCoord = vDepth / vDepth.w;" + "\n"
+"		lightCoord.z += 1.0;" + "\n"
+"		lightCoord.z /= 2.0;" + "\n"
+"		if( lightCoord.z - 0.002 > shadow ){" + "\n"
+"			depthColor = vec4( 0.5, 0.5, 0.5, 1.0 );" + "\n"
+"		}" + "\n"
+"	}" + "\n"
+"	gl_FragColor = vColor * vec4( vec3( diffuse ),1.0 ) * depthColor;" + "\n"
+"}" + "\n"
},// for DepthBuffer
new string[3]{// for primitive
 "precision mediump float;" + "\n"
+"\n"
+"void main( void )" + "\n"
+"{" + "\n"
+"	gl_FragColor = vec4( gl_FragCoord.z, 0, 0, 0 );" + "\n"
+"}" + "\n"
,
 "precision mediump float;" + "\n"
+"uniform sampler2D texture;" + "\n"
+"uniform sampler2D texShadow;" + "\n"
+"uniform vec3      uLightDir;" + "\n"
+"uniform vec4      uAmbient;" + "\n"
+"uniform vec4      uDiffuse;" + "\n"
+"varying vec4      vColor;" + "\n"
+"varying vec3      vNormal;" + "\n"
+"varying vec4      vDepth;" + "\n"
+"varying vec2      vTexCoordP;" + "\n"
+"varying vec4      vTexCoordS;" + "\n"
+"varying mat4      invMatrix;" + "\n"
+"\n"
+"void main( void )" + "\n"
+"{" + "\n"
+"	vec4 smpColor = texture2D( texture, vTexCoordP ) * vColor;" + "\n"
+"	if( smpColor.a == 0.0 )" + "\n"
+"		discard;" + "\n"
+"	if( vNormal.x == 0.0 && vNormal.y == 0.0 && vNormal.z == 0.0 ){" + "\n"
+"		gl_FragColor = smpColor;" + "\n"
+"		return;" + "\n"
+"	}" + "\n"
+"	vec3  invLight  = normalize( invMatrix * vec4( uLightDir, 0.0 ) ).xyz;" + "\n"
+"	float dark      = clamp( dot( vNormal, invLight ), 0.0, 1.0 );" + "\n"
+"	float shadow    = texture2DProj( texShadow, vTexCoordS ).x;" + "\n"
+"	vec4 depthColor = vec4( 1.0 );" + "\n"
+"	if( vDepth.w > 0.0 ){" + "\n"
+"		vec4 lightCoord = vDepth / vDepth.w;" + "\n"
+"		lightCoord.z += 1.0;" + "\n"
+"		lightCoord.z /= 2.0;" + "\n"
+"		float	ss = shadow - lightCoord.z + 0.006;" + "\n"
+"		if( ss < 0.006 ){" + "\n"
+"			ss = ss * 300;" + "\n"
+"			ss = clamp( ss, 0.0, 1.0 );" + "\n"
+"			depthColor = vec4( ss, ss, ss, 1.0 );" + "\n"
+"		}" + "\n"
+"	}" + "\n"
+"	gl_FragColor = smpColor * ( uAmbient + uDiffuse * vec4( vec3( dark ),1.0 ) * depthColor );" + "\n"
+"}" + "\n"
,
 "precision mediump float;" + "\n"
+"uniform sampler2D texture;" + "\n"
+"varying vec2 vTexCoord;" + "\n"
+"varying vec4 vColor;" + "\n"
+"void main( void ){" + "\n"
+"vec4 smpColor = texture2D( texture, vTexCoord );" + "\n"
+"if( smpColor.a == 0.0 )" + "\n"
+"discard;" + "\n"
+"gl_FragColor = vColor * smpColor;" + "\n"
+"}" + "\n"
}};

public static uint CreateFrameBuffer( int width, int height ){
    uint depthRenderBuffer;
    uint frameBuffer = GL.CreateFramebuffer();
    GL.BindFramebufferEXT( GL.FRAMEBUFFER, frameBuffer );
    depthRenderBuffer = GL.CreateRenderbuffer();
    GL.BindRenderbuffer( GL.RENDERBUFFER, depthRenderBuffer );
    // A 16-bit depth renderbuffer lets the depth pass depth-test. It is attached but not returned,
    // and the framebuffer stays bound when this method returns.
    GL.RenderbufferStorage( GL.RENDERBUFFER, GL.DEPTH_COMPONENT16, width, height );
    GL.FramebufferRenderbuffer( GL.FRAMEBUFFER, GL.DEPTH_ATTACHMENT, GL.RENDERBUFFER, depthRenderBuffer );
    
    return frameBuffer;
}



public static uint CreateTexture( int width, int height ){
    uint texture = GL.CreateTexture();
    GL.BindTexture( GL.TEXTURE_2D, texture );
    // Receives the depth pass's colour output; with CLAMP_TO_EDGE, shadow lookups that fall
    // outside 0..1 read the edge texels.
    GL.TexImage2D(			GL.TEXTURE_2D, 0, GL.RGBA, width, height, 0, GL.RGBA, GL.UNSIGNED_BYTE );
    GL.TexParameteri(		GL.TEXTURE_2D, GL.TEXTURE_MAG_FILTER, (int)GL.LINEAR );
    GL.TexParameteri(		GL.TEXTURE_2D, GL.TEXTURE_MIN_FILTER, (int)GL.LINEAR );
    GL.TexParameteri(		GL.TEXTURE_2D, GL.TEXTURE_WRAP_S, (int)GL.CLAMP_TO_EDGE );
    GL.TexParameteri(		GL.TEXTURE_2D, GL.TEXTURE_WRAP_T, (int)GL.CLAMP_TO_EDGE );
    // Attaches to the framebuffer currently bound, which is why CreateFrameBuffer must run first.
    // Afterwards the texture, renderbuffer and framebuffer bindings are all reset to 0.
    GL.FramebufferTexture2DEXT( GL.FRAMEBUFFER, GL.COLOR_ATTACHMENT0, GL.TEXTURE_2D, texture, 0 );
    GL.BindTexture(			GL.TEXTURE_2D, 0 );
    GL.BindRenderbuffer(	GL.RENDERBUFFER, 0 );
    GL.BindFramebufferEXT(	GL.FRAMEBUFFER, 0 );
	
    return texture;
}



public static void DrawPrim( Program prgd, Program prgm, int dwidth, int dheight, int cwidth, int cheight, uint framebuffer, float cr, float cg, float cb, float ca, Primitive[] pri, Attrib atrd, Attrib atrm, string uni, float[][] mvp ){
    //////////////////////// create depth buffer.
    prgd.use();
    
    GL.Viewport( 0, 0, dwidth, dheight );
    GL.BindFramebufferEXT( GL.FRAMEBUFFER, framebuffer );
    // Clearing to white with depth 1 makes texels that no geometry reaches read as farthest, so
    // empty space casts no shadow.
    GL.ClearColor( 1.0f,1.0f,1.0f,1.0f );
    GL.ClearDepth( 1.0 );
    GL.Clear( GL.COLOR_BUFFER_BIT | GL.DEPTH_BUFFER_BIT );
    
    // The location of uni is looked up in prgd, the program in use. The same mvp set is used again
    // in the second pass, so both passes place the geometry alike.
    Primitive.DrawLocation( pri, atrd, prgd.mUniLoc[uni], mvp );
    
    //////////////////////// draw with shadow.
    prgm.use();	    
    GL.Viewport( 0, 0, cwidth, cheight );
    // Framebuffer 0 is the window; the shadow texture is no longer the render target, so the main
    // program can sample it.
    GL.BindFramebufferEXT( GL.FRAMEBUFFER, 0 );
    GL.ClearColor( cr, cg, cb, ca );
    GL.ClearDepth( 1.0 );
    GL.Clear( GL.COLOR_BUFFER_BIT | GL.DEPTH_BUFFER_BIT );
    
    Primitive.DrawLocation( pri, atrm, prgm.mUniLoc[uni], mvp );
}


/// <summary>
/// The same two passes as DrawPrim, for models.
/// </summary>
public static void DrawModel( Program prgd, Program prgm, int dwidth, int dheight, int cwidth, int cheight, uint framebuffer, float cr, float cg, float cb, float ca, Model[] model, Attrib atrd, Attrib atrm, string uni, float[][] mvp ){
    //////////////////////// create depth buffer.
    prgd.use();
    
    GL.Viewport( 0, 0, dwidth, dheight );
    GL.BindFramebufferEXT( GL.FRAMEBUFFER, framebuffer );
    GL.ClearColor( 1.0f,1.0f,1.0f,1.0f );
    GL.ClearDepth( 1.0 );
    GL.Clear( GL.COLOR_BUFFER_BIT | GL.DEPTH_BUFFER_BIT );
    
    Model.DrawLocation( model, atrd, prgd.mUniLoc[uni], mvp );
    
    //////////////////////// draw with shadow.
    prgm.use();	    
    GL.Viewport( 0, 0, cwidth, cheight );
    GL.BindFramebufferEXT( GL.FRAMEBUFFER, 0 );
    GL.ClearColor( cr, cg, cb, ca );
    GL.ClearDepth( 1.0 );
    GL.Clear( GL.COLOR_BUFFER_BIT | GL.DEPTH_BUFFER_BIT );
    
    Model.DrawLocation( model, atrm, prgm.mUniLoc[uni], mvp );
}



/// <summary>
/// Builds a new Program from the vertex and fragment sources at index idx: 0 for depth, 1 for
/// textured drawing with shadows, 2 for lit drawing without shadows. Each call creates a new
/// Program.
/// </summary>
public static Program GetProgram( int idx ){
    return new Program( SHADER_V[1][idx], SHADER_F[1][idx] );
}



/// <summary>
/// Bias matrix that halves and shifts each axis, mapping -1..1 to 0..1, with the translation in
/// elements 12 to 14 as in GL's column-major layout. For example, x = -1 gives 0.5 * -1 + 0.5 = 0.
/// </summary>
static float[] sTMatrix = new float[16]{
0.5f, 0.0f, 0.0f, 0.0f,
0.0f, 0.5f, 0.0f, 0.0f,
0.0f, 0.0f, 0.5f, 0.0f,
0.5f, 0.5f, 0.5f, 1.0f,
};

public static float[] SetTMatrix( float[] dst ){
	if( dst == null ){
		dst = new float[16];	
	}
    // Copies 64 bytes, 16 floats of 4 bytes each, so callers get their own matrix and the static
    // one stays unchanged. A dst shorter than 16 floats makes BlockCopy throw.
    Buffer.BlockCopy( sTMatrix, 0, dst, 0, 4 * 16 );
    return dst;
}
public static float[] SetTMatrix(){
    return SetTMatrix( null );
}

}// class Shadow

}// ObdaTor
