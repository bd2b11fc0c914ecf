/*
 * Holds an ABGR colour and the primitive built from it, which draw renders.
 */
using IxtaDor;

/// <summary>
/// TU-Paint のカラーボタン
/// </summary>
class BtnP{
	public Primitive Pri;
	public uint ABGR;

	public BtnP(uint abgr){
		ABGR = abgr;
		Pri = TUPaint.CreateBtnP(abgr);
	}

	public void draw(){
		Pri.draw();
	}
}
