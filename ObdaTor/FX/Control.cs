/*
 * A rectangle drawn with GL primitives and textures. Setting Left, Top, Width or Height only marks
 * the geometry stale and asks the owning collection to invalidate its form. The next draw rewrites
 * the rectangle's vertex positions and then draws it. A control gets its collection only through
 * ControlCollection.Add, which sets the back reference used for BringToFront and for repaint
 * requests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObdaTor.FX {

	public class Control {

		public class ControlCollection{//======================================================================================
			public  System.Windows.Forms.Form		mForm;
			/// <summary>
			/// Index 0 is the front; BringToFront moves a control there by removing it and
			/// inserting it again.
			/// </summary>
			public  List<Control>	mList = new List<Control>();
		
			public ControlCollection( System.Windows.Forms.Form form ){
				this.mForm = form;
			}
			public void BringToFront( Control c ){
				this.mList.Remove( c );
				this.mList.Insert( 0, c );
			}
			public void Add( Control c ){
				this.mList.Add( c );
				// Without this back reference, geometry changes on the control request no repaint,
				// and the control's own BringToFront throws.
				c.mCC = this;
			}
			public void repaint(){
				if( this.mForm != null ){
					this.mForm.Invalidate();
				}
			}
		}// ControlCollection
		
		
		protected Control.ControlCollection	mCC;
		protected System.Drawing.Font mFont;
		protected Color	mBackColor;
		protected Color	mForeColor;
		protected int	mLeft;
		protected int	mTop;
		protected int	mWidth;
		protected int	mHeight;
		protected bool	mRePos;
		protected bool	mVisible;
		public	  PrimitiveEx	mPri;
		public	  PrimitiveEx	mPBack;
		public	  Texture		mTex;
		public	  Texture		mTBack;
		
		public Control(){
			this.mVisible = true;
			this.mPri = new PrimitiveEx();
			// Starts as a zero-size rectangle; its positions are written only in draw, after a
			// geometry setter has set mRePos.
			this.mPri.createRectZ( 0, 0, 0, 0, 0, 0x09 );
		}
		public Color BackColor{
			get{return mBackColor;}
			set{
				mBackColor = value;
				renewTexture();
			}
		}
		public System.Drawing.Image BackgroundImage{
			get{return null;}
			set{
				this.mPBack = new PrimitiveEx();
				this.mPBack.createRectZ( this.Left, this.Top, 0, this.Width, this.Height, 0x09 );
				// Width and height are narrowed to ushort, and the texture is filled from a Bitmap
				// copy of the image. The rectangle takes the current Left, Top, Width and Height,
				// and rectZ keeps it in step after that.
				this.mTBack = new Texture( (ushort)value.Width, (ushort)value.Height, GL.BGRA_EXT, GL.UNSIGNED_BYTE );
				this.mTBack.texSubImage2D( 0, 0, new Bitmap( value ) );
			}
		}
		public System.Enum BackgroundImageLayout{
			get{ return null; }
			set{}
		}
		public void BringToFront(){
			mCC.BringToFront( this );
		}
		public virtual void draw( Attrib atr ){
			if( !mVisible ){
				return;
			}
			
			// Because the flag is cleared here, several setter calls between draws cost only one
			// vertex update.
			if( mRePos ){
				mRePos = false;
				rectZ();
			}
			if( mTex != null ){
				this.mTex.bind();
			}
			this.mPri.draw( atr );
			if( mPBack != null ){
				this.mTBack.bind();
                this.mPBack.draw( atr );
			}
		}
		public Color ForeColor{
			get{return mForeColor;}
			set{mForeColor = value;}
		}
		public System.Drawing.Font Font{
			get{return mFont;}
			set{mFont = value;}
		}
		public int Height{
			get{return mHeight;}
			set{
				mHeight = value;
				rePos();
			}
		}
		public int Left{
			get{return mLeft;}
			set{
				mLeft = value;
				rePos();
			}
		}
		protected void rePos(){
			this.mRePos = true;
			
			if( this.mCC != null ){
				this.mCC.repaint();
			}
		}
		protected void rectZ(){
			this.mPri.bufferSubData( Primitive.POSITION, 0, PrimitiveEx.RectZ( this.Left, this.Top, 0, this.Width, this.Height ) );
			if( this.mPBack != null ){
                this.mPBack.bufferSubData( Primitive.POSITION, 0, PrimitiveEx.RectZ( this.Left, this.Top, 0, this.Width, this.Height ) );
			}
		}
		protected virtual void renewTexture(){
		}
		public int Top{
			get{return mTop;}
			set{
				mTop = value;
				rePos();
			}
		}
		public bool Visible{
			get{return mVisible;}
			set{
				// Does not call rePos, so hiding or showing a control requests no repaint by
				// itself.
				mVisible = value;
			}
		}
		public int Width{
			get{return mWidth;}
			set{
				mWidth = value;
				rePos();
			}
		}
	}// Control
	
}// namespace ObdaTor.FX
