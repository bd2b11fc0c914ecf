/*
 * Builds a two-row menu: one row of main buttons and, for each, an optional row of sub buttons,
 * all sharing one 1024x1024 atlas and one form. All buttons hold down, so a chosen one stays
 * chosen. Down callbacks reset other chosen buttons in the same row. The click callback records
 * which main button is open or reports a sub choice. Call setMain before setSub and draw.
 */
using System.Windows.Forms;

namespace ObdaTor {
	public class RibbonMenu {
		public delegate void OnChoice(int idx);
		
		protected Button   [ ]		mBtnMain;
		protected Button[ ][ ]		mBtnSub;
		protected TexAtlas			mTexAtlas;
		
		protected Form				mForm;
		/// <summary>
		/// -1 means no main button is open.
		/// </summary>
		protected int				mMainIdx = -1;
		protected OnChoice			mDOnChoice;

		public RibbonMenu(Form form, OnChoice oc) {
			mForm = form;
			mDOnChoice = oc;
			mTexAtlas = new TexAtlas(1024, 1024);
		}


		public void bindTexture() {
			mTexAtlas.bind();
		}
		

		/// <summary>
		/// First deselects a chosen sub button in the open row and stops there; only when none is
		/// chosen does it close the main button.
		/// </summary>
		public void cancel() {
			if (mMainIdx >= 0) {
				Button[] sa = mBtnSub[mMainIdx];
				for (int i = 0; sa != null && i < sa.Length; ++i) {
					if (sa[i].Status == 2) {
						sa[i].Status = 0;
						return;
					}
				}
				mBtnMain[mMainIdx].Status = 0;
				mMainIdx = -1;
			}
		}

		public void draw(Attrib atr) {
			for (int i = 0; i < mBtnMain.Length; ++i) {
				mBtnMain[i].draw(atr);
			}
			if (mMainIdx < 0)
				return;
			if (mBtnSub[mMainIdx] != null) {
				for (int i = 0; i < mBtnSub[mMainIdx].Length; ++i) {
					mBtnSub[mMainIdx][i].draw(atr);
				}
			}
		}
		
		
		/// <summary>
		/// MyMouseDown has already set the status before release triggers this, so status 2 means
		/// the main button was just chosen and 0 means it was just deselected.
		/// </summary>
		protected void OnClick(Button btn) {
			// if click main
			for (int i = 0; i < mBtnMain.Length; ++i) {
				if (btn == mBtnMain[i]) {
					if (btn.mStatus == 2) {
						mMainIdx = i;
					} else {
						mMainIdx = -1;
					}
				} else if (mBtnSub[i] != null && mMainIdx == i) {
					for (int j = 0; j < mBtnSub[i].Length; ++j) {
						if (btn == mBtnSub[i][j]) {
							// Main index sits in the low 8 bits and sub index above it: main 2,
							// sub 3 gives 2 | 768 = 770.
							mDOnChoice(i | (j << 8));
							return;
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Keeps at most one chosen main button by resetting every other one.
		/// </summary>
		protected void OnDownMain(Button btn) {
			Button t = null;
			Button[] bs = mBtnMain;
			for (int i = 0; i < bs.Length; ++i) {
				t = bs[i];
				if (btn != t && t.Status == 2) {
					t.Status = 0;
				}
			}
		}

		
		protected void OnDownSub(Button btn) {
			if (mMainIdx < 0)
				return;

			Button t = null;
			Button[] bs = mBtnSub[mMainIdx];
			for (int i = 0; i < bs.Length; ++i) {
				t = bs[i];
				if (btn != t && t.Status == 2) {
					t.Status = 0;
				}
			}
		}
		

		public void setMain(string[]sa) {
			int count = sa.Length;
			mBtnMain = new Button[count];
			mBtnSub  = new Button[count][];
			for (int i = 0; i < count; ++i) {
				// 64-pixel buttons at 68-pixel steps from x = 12, so button 2 sits at x = 148; the
				// sub row at y = 80 sits just below 12 + 64.
				mBtnMain[i] = new Button(i * 68 + 12, 12, 0, 64, 64, mTexAtlas, mForm);
				mBtnMain[i].setText(sa[i]);
				mBtnMain[i].mDOnClick += new Button.OnClick(OnClick);
				mBtnMain[i].mDOnDown += new Button.OnDown(OnDownMain);
				mBtnMain[i].mHoldDown = true;
			}
		}
		
		/// <summary>
		/// mi must be below the count given to setMain, which allocates mBtnSub.
		/// </summary>
		public void setSub(int mi, string[] sa) {
			int count = sa.Length;
			mBtnSub [mi] = new Button[count];

			for (int i = 0; i < count; ++i){
				mBtnSub [mi][i] = new Button(i * 68 + 12, 80, 0, 64, 64, mTexAtlas, mForm);
				mBtnSub [mi][i].setText(sa[i]);
				mBtnSub [mi][i].mDOnClick += new Button.OnClick(OnClick);
				mBtnSub [mi][i].mDOnDown += new Button.OnDown(OnDownSub);
				mBtnSub [mi][i].mHoldDown = true;
			}
			
		}
	}
}
