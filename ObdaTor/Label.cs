/*
 * Shows a line of text as a textured quad. On draw, a pending change (set at construction and by
 * the Text setter) renders the text to a bitmap with PF.GetBitmap, sizes the texture and quad, and
 * copies the bitmap in; otherwise the existing texture is only bound. Setting X, Y or Z only
 * rewrites the quad's corners, and the inherited draw then uploads changed vertex data.
 */
using System;
using System.Drawing;

namespace ObdaTor {
	public class Label : PrimitiveEx {
		protected Font mFont;
		protected string mText;
		protected Texture mTexture;
		protected float mX;
		protected float mY;
		protected float mZ;
		protected int mWidth;
		protected int mHeight;
		public bool mRenew;
		public ValueType mFore;
		public ValueType mBack;

		public Label(float x, float y, float z, string text){
			mFont = new Font("MS Gothic", 32.0f, FontStyle.Regular, GraphicsUnit.Pixel);
			mRenew = true;
			mFore = Color.White;
			// Alpha 0 makes the background transparent, so only glyph pixels show.
			mBack = Color.FromArgb(0, 0, 0, 0);
			try {
				mX = x;
				mY = y;
				mZ = z;
				mText = text;
			} catch {
				Dispose(true);
				throw;
			}
		}

		public float X {
			get{ return mX; }
			set{
				mX = value;
				renewRectZ();
			}
		}

		public float Y {
			get{ return mY; }
			set{
				mY = value;
				renewRectZ();
			}
		}

		public float Z {
			get{ return mZ; }
			set{
				mZ = value;
				renewRectZ();
			}
		}

		public override void draw(Attrib atr) {
			Bitmap bm = null;
			if (mRenew){
				mRenew = false;
				bm = PF.GetBitmap(mText, mFont, mFore, mBack);
				// Sizes are rounded to a power of two; the quad matches the texture and not the
				// text's own size.
				mWidth = 1 << UT.Digit2(bm.Width);
				mHeight = 1 << UT.Digit2(bm.Height);
				if (mTexture == null) {
					mTexture = new Texture((ushort)mWidth, (ushort)mHeight);
					// The first draw builds the quad with pnct 9 and flipped v; later draws only
					// move its corners.
					createRectZ(mX, mY, mZ, mWidth, mHeight, 9, true);
				} else {
					mTexture.bind();
					mTexture.maxSize(mWidth, mHeight);
					renewRectZ(mX, mY, mZ, mWidth, mHeight, true);
				}
				mTexture.texSubImage2D(0, 0, bm);
			} else {
				mTexture.bind();
			}
			base.draw(atr);
		}

		/// <summary>
		/// Reuses the last drawn size, which is still 0 by 0 before the first draw.
		/// </summary>
		protected void renewRectZ() {
			renewRectZ(mX, mY, mZ, mWidth, mHeight, true);
		}

		public Font Font{
			get{ return mFont; }
			set{ mFont = value; }
		}

		public string Text{
			get{ return mText; }
			// The bitmap is rebuilt on the next draw; setting Font does not trigger this.
			set{
				mText = value;
				mRenew = true;
			}
		}
	}
}
