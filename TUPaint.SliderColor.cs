/**
 * TU-Paint: the R-G-B-A sliders and the current colour
 */
partial class TUPaint {

    /// <summary>
    /// スライダーの値から現在の色を作る (ABGR: R が下位バイト)
    /// </summary>
    void renewABGR() {
        mABGR = 0;
        for (int i = 0; i < mSlider.Count; i++) {
            mABGR |= (uint)mSlider[i].mValue << (i * 8);
        }
    }

    /// <summary>
    /// 現在の色をスライダーに反映する
    /// </summary>
    void renewSlider() {
        for (int i = 0; i < mSlider.Count; i++) {
            mSlider[i].setValue((int)(mABGR >> (i * 8) & 0xff));
        }
    }
}
