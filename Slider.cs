/*
 * Builds and draws a horizontal value slider from a list of primitives: a dark background, minus
 * and plus glyphs, a grey track, a coloured fill, and name and value labels each drawn twice with
 * a black copy offset by one pixel. The constructor lays everything out from the button size, then
 * calls renewValue so the fill and label match mValue. setValue routes through renewValue to keep
 * both in step.
 */
using System.Collections.Generic;
using System.Drawing;
using IxtaDor;

class Slider{
	public int mValue;
	List<Primitive> mPri = new List<Primitive>();
	public int mMaxValue = 255;
	public float mBX = 0;
	public float mBW = 0;
	bool mHex = true;
	static FontData sFD = new FontData(new Font("MS Gothic", 20, FontStyle.Regular, GraphicsUnit.Pixel));

	public Slider(string name, float x, float y, float width, uint abgr, int btnsize){
		mValue = 255;
		// [ name - [bar####] + FF ] : the bar runs from mBX to mBX+mBW; - and + are btnsize/2 squares.
		float h = btnsize / 2;
		float ty = y + (btnsize - sFD.FontHeight) / 2;
		mBX = x + btnsize + btnsize / 8;
		mBW = width - (mBX - x) - btnsize * 3 / 2;
		mPri.Add(Primitive.CreateRect(GU.RECT_TF, x, y, 0, width, btnsize, 0x88000000)); // [0] area
		mPri.Add(Primitive.CreateString("－", sFD)); // [1] -
		mPri.Add(Primitive.CreateString("＋", sFD)); // [2] +
		mPri[1].setRect3(GU.BufType.POSITION, 0, x + h, y + h / 2, 0, h, h);
		mPri[2].setRect3(GU.BufType.POSITION, 0, mBX + mBW + h / 4, y + h / 2, 0, h, h);
		mPri.Add(Primitive.CreateRect(GU.RECT_TF, mBX, y + h / 2, 0, mBW, h, 0xff444444)); // [3] bar
		mPri.Add(Primitive.CreateRect(GU.RECT_TF, mBX, y + h / 2 + 4, 0, mBW, h - 8, abgr)); // [4] value
		mPri.Add(Primitive.CreateString(name, sFD, x + 5, ty + 1)); // [5][6] name
		mPri.Add(Primitive.CreateString(name, sFD, x + 4, ty));
		mPri.Add(Primitive.CreateString("FF", sFD, mBX + mBW + h * 3 / 2 + 1, ty + 1)); // [7][8] value
		mPri.Add(Primitive.CreateString("FF", sFD, mBX + mBW + h * 3 / 2, ty));
		mPri[5].renewColor(0xff000000);
		mPri[7].renewColor(0xff000000);
		renewValue();
	}

	public bool contains(float x, float y){
		return mPri[0].contains(x, y);
	}

	public void draw(){
		for(int i=0;i<mPri.Count;i++){
			mPri[i].draw();
		}
	}

	public int searchPri(float x, float y){
		// Starts at 1 to skip the background and returns the first hit in list order, or -1.
		for(int i=1;i<mPri.Count;i++){
			if(mPri[i].contains(x, y)){
				return i;
			}
		}
		return -1;
	}

	public void renewValue(){
		string re = "";
		if(mHex){
			re += mValue.ToString("X2");
		}else{
			re += mValue.ToString();
		}
		mPri[7].renewString(re, sFD);
		mPri[8].renewString(re, sFD);

		float[] mpt = (float[])((Buffers)mPri[4]).mBufData[3].Data;
		// Fill end = mBX + mBW*mValue/mMaxValue; mBX 40, mBW 200, value 128 gives about 140.4.
		mpt[6] = mpt[9] = mBX + mBW*mValue / mMaxValue;
	}

	public void setValue(int val){
		mValue = val;
		renewValue();
	}
}
