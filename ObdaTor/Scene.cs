/*
 * Draws a set of models into a form on each Paint, with or without a shadow map, or draws
 * primitives when no model is set. The GL programs, attributes, shadow framebuffer and shadow
 * texture are created on the first paint, and the uniforms are uploaded then. The setters only
 * store values and set mRenewUni, so the next paint uploads every uniform again before drawing.
 * After the scene is drawn, the dOnPaint callback runs and then the buffers are swapped.
 */
using System.Windows.Forms;

namespace ObdaTor {
public class Scene {// draw polygon with Shadow.
    private float[]	mProjection;
    private float[]	mView;
    private float[]	mLightProj;
    private float[]	mLightView;
    public  float[][]			mMVP;
    public  Primitive[]			mPrim;
    public  Model[]				mModel;
    private float[]				mColor;
	private float[]				mAmbient;
	private float[]				mDiffuse;
	private float[]				mLightDir;
    /// <summary>
    /// Size of the shadow framebuffer and texture; the main pass uses the form's client size, read
    /// on each paint.
    /// </summary>
    private int		mWidth;
    private int		mHeight;
    public  float	mCR;
    public  float	mCG;
    public  float	mCB;
    public  float	mCA;
    private bool	mInit;
    private bool	mRenewUni;
    private Program	mProgM;
    private Program	mProgD;
    private Program	mProgN;
    private Attrib	mAtrb;
    private Attrib	mDAtr;
    private Attrib	mAtrN;
    private uint	mFrameBuffer;
    private uint	mTexID;

    public bool	mShadow;
    public delegate void OnPaint();
    public Scene.OnPaint dOnPaint;
    
    public Scene( Form f, int width, int height ){
        mProjection	= TUGL.Ortho( -1f, 1f, -1f, 1f, -1f, 1f );
        mView		= TUGL.LookAt( 0f, -1f, 0f, 0f, 0f, 0f, 0f, 0f, 1f );
        mLightProj	= TUGL.Ortho( -1f, 1f, -1f, 1f, -1f, 1f );
        mLightView	= TUGL.LookAt( 0f, -1f, 0f, 0f, 0f, 0f, 0f, 0f, 1f );
        mInit		= false;
        mRenewUni	= false;
        mMVP		= new float[0][];
        mPrim		= new Primitive[0];
        mModel		= new Model[0];
        mShadow		= true;
        
        // Drawing runs in the form's Paint handler, so changes made through the setters take
        // effect at the next paint.
        f.Paint		+= new PaintEventHandler( MyPaint );	
        mWidth		= width;
        mHeight		= height;
        
        mColor		= new float[4]{ 1.0f, 1.0f, 1.0f, 1.0f };
        mLightDir	= new float[3]{-1.0f, -1.0f, -1.0f };
        mAmbient	= new float[4]{ 0.2f, 0.2f, 0.2f, 1.0f };
        mDiffuse	= new float[4]{ 0.8f, 0.8f, 0.8f, 0.8f };
    }
    public void MyPaint( object sender, PaintEventArgs e ){
        if( !mInit ){
            mInit = true;
            init();
        }
        if( mRenewUni ){
        	renewUniform();
        }
        
       	Form form = (Form)sender;
        // Models take priority: mPrim is drawn only when mModel is empty. mShadow affects models
        // alone, and primitives always take the shadow path.
        if( mModel.Length > 0){
            if( mShadow ){
                Shadow.DrawModel( mProgD, mProgM, mWidth, mHeight, form.ClientSize.Width, form.ClientSize.Height, mFrameBuffer, mCR, mCG, mCB, mCA,
                                  mModel, mDAtr, mAtrb, "uIMatrix", mMVP );
            }else{
                mProgN.use();
                GL.Viewport( 0, 0, form.ClientSize.Width, form.ClientSize.Height );
                GL.ClearColor( mCR, mCG, mCB, mCA );
                GL.ClearDepth( 1.0 );
                GL.Clear( GL.COLOR_BUFFER_BIT | GL.DEPTH_BUFFER_BIT );
                // Program N's shaders use no shadow texture, so this path is one pass straight to
                // the window.
                Model.DrawLocation( mModel, mAtrN, mProgN.mUniLoc["uIMatrix"], mMVP );
            }
        }else{
            Shadow.DrawPrim( mProgD, mProgM, mWidth, mHeight, form.ClientSize.Width, form.ClientSize.Height, mFrameBuffer, mCR, mCG, mCB, mCA,
                             mPrim, mDAtr, mAtrb, "uIMatrix", mMVP );
        }
        
        // Runs after the scene is drawn and before SwapBuffers, so whatever it draws appears in
        // the same frame.
        if( dOnPaint != null ){
        	dOnPaint();
        }
        GL.SwapBuffers();
    }

    public void init(){
        mProgD	= Shadow.GetProgram( 0 );
        mProgM	= Shadow.GetProgram( 1 );
        mProgN	= Shadow.GetProgram( 2 );
           	
        // The second argument is the PNCT bits: 8 (position only) for the depth program, 15 (texcoord,
        // color, normal and position) for the others.
        mDAtr	= new Attrib( mProgD.mID, 8 );
        mAtrb	= new Attrib( mProgM.mID, 15 );
        mAtrN	= new Attrib( mProgN.mID, 15 );
        
        GL.Enable( GL.DEPTH_TEST );
        GL.Enable( GL.CULL_FACE );
        
        // Must come before CreateTexture, which attaches its texture to whichever framebuffer is
        // bound; CreateFrameBuffer leaves this one bound.
        mFrameBuffer = Shadow.CreateFrameBuffer( mWidth, mHeight );
        
        mProgM.use();
        // CreateTexture runs first as the argument and binds and unbinds on unit 1; the outer call
        // then binds the texture there again. This matches texShadow being set to 1 in
        // renewUniform. Switching back to unit 0 leaves that unit free for other textures.
        GL.ActiveTexture( GL.TEXTURE1 );
        GL.BindTexture( GL.TEXTURE_2D, Shadow.CreateTexture( mWidth, mHeight ) );
        GL.ActiveTexture( GL.TEXTURE0 );
        
        renewUniform();
    }
    public void renewUniform(){
        float[]	wvpMat;
        float[]	dvpMat;
        mRenewUni = false;
        
        float[] val = Shadow.SetTMatrix();
        // The bias matrix from SetTMatrix combined with the light projection and view. Through
        // tMatrix, the main shader projects positions into shadow-texture coordinates.
        wvpMat = TUGL.Multiply( TUGL.Multiply( val, mLightProj ), mLightView );
        dvpMat = TUGL.Multiply( mLightProj, mLightView );
        
        float[] tMat = TUGL.Multiply( mProjection, mView );
        
        // glUniform calls act on the program in use, so each block starts with use().
        mProgD.use();
        GL.UniformMatrix4fv( mProgD.mUniLoc["dvpMatrix"],	1, 0, dvpMat );
        
        mProgM.use();
        GL.Uniform1i(		 mProgM.mUniLoc["texShadow"],	1 /*GL_TEXTURE1*/ );
        GL.Uniform4fv(		 mProgM.mUniLoc["uColor"],	1, mColor );
        GL.Uniform3fv(		 mProgM.mUniLoc["uLightDir"],	1, mLightDir );
        GL.UniformMatrix4fv( mProgM.mUniLoc["tMatrix"],	1, 0, wvpMat );
        GL.UniformMatrix4fv( mProgM.mUniLoc["uMatrix"],	1, 0, tMat );
        GL.UniformMatrix4fv( mProgM.mUniLoc["dvpMatrix"],	1, 0, dvpMat );
        GL.Uniform4fv(mProgM.mUniLoc["uAmbient"],		1, mAmbient);
        GL.Uniform4fv(mProgM.mUniLoc["uDiffuse"],		1, mDiffuse);
        
        // Program N gets no tMatrix or dvpMatrix, because its shaders declare neither.
        mProgN.use();
        GL.Uniform4fv(		 mProgN.mUniLoc["uColor"],	1, mColor );
        GL.Uniform3fv(		 mProgN.mUniLoc["uLightDir"],	1, mLightDir );
        GL.UniformMatrix4fv( mProgN.mUniLoc["uMatrix"],	1, 0, tMat );
        GL.Uniform4fv(mProgN.mUniLoc["uAmbient"],		1, mAmbient);
        GL.Uniform4fv(mProgN.mUniLoc["uDiffuse"],		1, mDiffuse);
    }
    public void setAmbient( float val ){
        // Writes into the current array, which is the caller's own array if setAmbient(float[])
        // ran before. Alpha is set too, so 0.5 gives {0.5, 0.5, 0.5, 0.5}.
        mAmbient[0] = val;
        mAmbient[1] = val;
        mAmbient[2] = val;
        mAmbient[3] = val;
        this.mRenewUni = true;
    }
    public void setAmbient( float[] amb ){
        // Keeps the caller's array by reference, so later edits to that array reach the shader at
        // the next uniform renewal.
        mAmbient = amb;
        this.mRenewUni = true;
    }
    public void setColor( float[] clr ){
        mColor = clr;
        this.mRenewUni = true;
    }
    public void setDiffuse( float val ){
        mDiffuse[0] = val;
        mDiffuse[1] = val;
        mDiffuse[2] = val;
        mDiffuse[3] = val;
        this.mRenewUni = true;
    }
    public void setDiffuse( float[] dif ){
        mDiffuse = dif;
        this.mRenewUni = true;
    }
    public void setLightDir( float[] dir ){
        mLightDir = dir;
        this.mRenewUni = true;
    }
    public void setLightProj( float[] proj ){
        this.mLightProj = proj;
        this.mRenewUni = true;
    }
	public void setLightView( float[] view ){
	    this.mLightView = view;
	    this.mRenewUni = true;
	}
	public void setProjection( float[] proj ){
	    this.mProjection = proj;
	    this.mRenewUni = true;
	}
	public void setView( float[] view ){
	    this.mView = view;
	    this.mRenewUni = true;
	}

	public void drawN( Model m, float[] mvp ){
		// The uniform goes to the program in use, so call useProgN first; after a paint on a
		// shadow path, the program in use is the main shadow program.
		GL.UniformMatrix4fv( mProgN.mUniLoc["uIMatrix"], 1, 0, mvp );
        m.draw(mAtrN);
	}
	public void useProgN(){
		mProgN.use();
	}
}

}// namespace ObdaTor
