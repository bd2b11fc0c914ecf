/*
 * Draws a clickable button whose three looks (normal, pointer over, chosen) are rendered to
 * bitmaps, packed into a shared texture atlas, and swapped by pointing the rectangle's texture
 * coordinates at the current one. The constructor hooks the form's mouse events. Moving inside the
 * bounds gives state 1 and moving outside gives 0. Pressing on state 1 chooses the button (2) and
 * fires the down callback. Releasing resets the state unless mHoldDown is set, then fires the
 * click callback if the press counted and the release is inside. setText must run before Status
 * changes or mouse moves, since setTexCoord reads mTexCoord.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ObdaTor {
	public class Button : PrimitiveEx {
		public delegate void OnClick(Button btn);
		public delegate void OnDown(Button btn);

		/// <summary>
		/// NoPrefix draws an ampersand as plain text rather than as a mnemonic underline.
		/// </summary>
		public static TextFormatFlags	sTextFormat = TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding;
		/// <summary>
		/// Indexed by state (0 normal, 1 cursor, 2 chosen), each row holding the border, face and
		/// shadow brushes; SBF holds the text colour for the same states.
		/// </summary>
		public static SolidBrush[][]	SBB;
		public static Color[]			SBF;

		public float		mX;
		public float		mY;
        public float        mWidth;
        public float        mHeight;
        /// <summary>
        /// Indexes SBB, SBF and mTexCoord, so it must stay in 0..2.
        /// </summary>
        public int			mStatus = 0;
        public TexAtlas		mTexAtlas;
        /// <summary>
        /// When true, release leaves a chosen button chosen and mouse movement no longer resets it.
        /// </summary>
        public bool			mHoldDown = false;
        /// <summary>
        /// Set on each mouse down; the click callback fires on release only if this is true.
        /// </summary>
        public bool			mPressed = false;

        /// <summary>
        /// One atlas origin (u, v) per state, as returned by TexAtlas.add in setText.
        /// </summary>
        public float[][]	mTexCoord;
        public Font			mFont = new Font("MS Gothic", 30f, FontStyle.Regular, GraphicsUnit.Pixel);
		
        public OnClick		mDOnClick;
        public OnDown		mDOnDown;
		
		static Button() {
			// init resource
			SBB = new SolidBrush[][]{
				new SolidBrush[]{ // 0:normal
					new SolidBrush(Color.FromArgb(68,68,68)),
					new SolidBrush(Color.FromArgb(34,34,34)),
					new SolidBrush(Color.FromArgb( 0, 0, 0))
				},
				new SolidBrush[]{ // 1:cursor
					new SolidBrush(Color.FromArgb(68,68,170)),
					new SolidBrush(Color.FromArgb(34,34,136)),
					new SolidBrush(Color.FromArgb( 0, 0,102))
				},
				new SolidBrush[]{ // 2:choose
					new SolidBrush(Color.FromArgb( 0, 0,187)),
					new SolidBrush(Color.FromArgb(34,34,221)),
					new SolidBrush(Color.FromArgb(68,68,255))
				},
			};
			
			SBF = new Color[] {
				Color.FromArgb(238,238,238),
				Color.FromArgb(255,255,238),
				Color.FromArgb(255,255,255)
			};
        }
		
        public Button(float x, float y, float z, float width, float height, TexAtlas texAtlas, Form form) {
			// If any step throws, the finally block disposes the partly built button and the
			// exception still propagates.
			bool created = false;
			try {
				mX = x;
				mY = y;
				mWidth = width;
				mHeight = height;
				
				form.MouseDown += new MouseEventHandler(MyMouseDown);
				form.MouseMove += new MouseEventHandler(MyMouseMove);
				form.MouseUp   += new MouseEventHandler(MyMouseUp);

				mTexAtlas = texAtlas;
				createRectZ(x, y, z, width, height, 8, true);
				createTexCoord();
				created = true;
			} finally {
				if (!created) {
					this.Dispose(true);
				}
			}
        }
		
		/// <summary>
		/// Setting refreshes the texture coordinates, so setText must have filled mTexCoord first.
		/// </summary>
		public int Status {
			get {
				return mStatus; 
			}
			set {
				mStatus = value;
				setTexCoord();
			}
		}
		
		public void setTexCoord(){
			float[] t = null;
			float v;

			// u is the right edge and v the bottom edge of this state's image in the atlas, found
			// by adding the button size over the atlas size; a 64-wide button in a 1024-wide atlas
			// spans 0.0625.
			float u = (float)(mTexCoord[mStatus][0] + (double)mWidth / mTexAtlas.mWidth);
			v = (float)(mTexCoord[mStatus][1] + (double)mHeight / mTexAtlas.mHeight);

			t = new float[] {
				mTexCoord[mStatus][0], v, // 左上
				u, v, // 右上
				mTexCoord[mStatus][0], mTexCoord[mStatus][1], // 左下
				u, mTexCoord[mStatus][1] // 右下
			};
			setTexCoord(t, 0);

        }

		
		public void setText(string text) {
			// Each call adds three new images to the atlas and replaces the stored origins.
			mTexCoord = new float[3][];

			mTexCoord[0] = mTexAtlas.add(getImage(0, text));
			mTexCoord[1] = mTexAtlas.add(getImage(1, text));
			mTexCoord[2] = mTexAtlas.add(getImage(2, text));

            setTexCoord();
		}

		protected Bitmap getImage(int idx, string text) {
			Bitmap bmp = null;
			Graphics tmpG = null;
			// Size is truncated to int, so a 64x64 button gives a 64x64 bitmap.
			bmp = new Bitmap((int)mWidth, (int)mHeight);

			tmpG = Graphics.FromImage(bmp);
			// border
			tmpG.FillRectangle(SBB[idx][0], 0, 0             , bmp.Width  , 2);
			tmpG.FillRectangle(SBB[idx][0], 0, 0             , 2          , bmp.Height);

			// face
			tmpG.FillRectangle(SBB[idx][1], 2, 2             , bmp.Width-4, bmp.Height-4);

			// shadow
			tmpG.FillRectangle(SBB[idx][2], bmp.Width-1, 1               , 1          , bmp.Height-1);
			tmpG.FillRectangle(SBB[idx][2], bmp.Width-2, 2               , 1          , bmp.Height-2);
			tmpG.FillRectangle(SBB[idx][2], 2          , bmp.Height-2    , bmp.Width-2, 1);
			tmpG.FillRectangle(SBB[idx][2], 1          , bmp.Height-1    , bmp.Width-1, 1);

			tmpG.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			// Text starts 2 px from the left and 16 px down in the 30-pixel font.
			Point tp = new Point(2, 16);
			TextRenderer.DrawText(tmpG, text, mFont, tp, SBF[idx], sTextFormat);

			return bmp;
		}

		protected void MyClick(MouseEventArgs e) {
			if (mDOnClick != null && mPressed && isRange(e)) {
				mDOnClick(this);
			}
		}

        public void MyMouseDown(object sender, MouseEventArgs e){
			// && binds tighter, so this reads Status == 1 || (Status == 2 && inside). A press on a
			// hovered button chooses it, a press inside a chosen one deselects it, and a press
			// elsewhere leaves it.
			mPressed = Status == 1 || Status == 2 && isRange(e);
			if (Status == 1) {
				Status = 2;
				if (mDOnDown != null) {
					mDOnDown(this);
				}
			} else if (Status == 2 && isRange(e)) {
				Status = 0;
			}
        }
		
		public void MyMouseUp(object sender, MouseEventArgs e){
			// Every button listens to the whole form, so any release resets a non-holding button
			// before the click test.
			if (!mHoldDown) {
				Status = 0;
			}
			MyClick(e);
        }

		public bool isRange(int x, int y) {
			// Inclusive on both edges: a 64-wide button at x = 12 accepts 12 through 76.
			return x >= mX && x <= mX + mWidth && y >= mY && y <= mY + mHeight;
		}

		public bool isRange(MouseEventArgs e) {
			return isRange(e.X, e.Y);
		}

        public void MyMouseMove(object sender, MouseEventArgs e){
			// A held chosen button ignores movement and keeps its chosen look.
			if (mHoldDown && mStatus > 1)
				return;

			int ts = 0;
			if (isRange(e))
				ts = 1;

			if (mStatus == ts)
				return;

			// Writes the field directly instead of the property, then refreshes the coordinates
			// itself.
			mStatus = ts;
			setTexCoord();
        }
    }
	
}
