using System;
using System.Collections.Generic;
using System.Drawing;


namespace IxtaDor{
//# ########################################
public class PtnGen{
	byte mWidth;
	byte mHeight;
	byte mFontHeight;
	Font mFont;
	/// <summary>
	/// Glyph pixel blocks are kept by integer key. The getter throws KeyNotFoundException for a key
	/// that was never set, and setting an existing key replaces its entry.
	/// </summary>
	Dictionary<int, Uint16Array> mTable = new Dictionary<int, Uint16Array>();
	public Uint16Array this[int idx]{
		set{
			mTable[idx] = value;
		}
		get{
			return mTable[idx];
		}
	}
	public PtnGen(byte width, byte height, string fontName){
		mWidth = width;
		mHeight = height;
		// The font's pixel size comes from width alone, so height only sets the block size that
		// putc writes.
		mFont = new Font(fontName, width, FontStyle.Regular, GraphicsUnit.Pixel);
		Size s = PF.Measure("あ", mFont);
		// The measured width of a full-width character is truncated to a byte and stored as the
		// font height.
		mFontHeight = (byte)s.Width;
		Console.WriteLine("IxtaDor.PtnGen ED mWidth="+mWidth+" mHeight="+mHeight+" mFontHeight="+mFontHeight);
	}
	public PtnGen(byte width, byte height):this(width, height, PF.sFontName){}
	public PtnGen(byte width):this(width, width){}
	/// <summary>
	/// The first UTF-16 unit goes in the low 16 bits and any second unit in the high 16 bits, so
	/// "A" gives 0x41. An empty string throws.
	/// </summary>
	public static int ToInt32(string c32){
		int ret = c32[0];
		if(c32.Length > 1){
			ret = ret | c32[1] << 16;
		}
		return ret;
	}
	public Uint16Array getPixels(string c32){
		return new Uint16Array(PF.GetRGBA4444(c32, mFont, Color.White));
	}
	public void putc(Texture tex, float x, float y, string c32){
		tex.texSubImage2D((int)x,(int)y, mWidth,mHeight, getPixels(c32)) ;
	}
	public void print(Texture tex, float x, float y, string s){
		int i=0;
		int l=0;
		while(i < s.Length){
			// The substring length depends on whether s[i] is a surrogate half, so one cell may
			// take two UTF-16 units. x then advances a fixed mWidth whatever the glyph's drawn
			// width.
			l = UT.Ii(Char.IsSurrogate(s[i]))+1;
			putc(tex, x, y, s.Substring(i, l));
			x += mWidth;
			i += l;
		}
	}
	public ushort[] test(string s){
		Bitmap bm = null;
		Console.WriteLine("test["+s+"]");
		bm = PF.GetBitmap(s, mFont, Color.White);
		Console.WriteLine("bm->Width="+bm.Width+" bm->Height="+bm.Height);
		ushort[] ret;
		ret = PF.ToRGBA4444(bm);
		// The bitmap is freed here; the converted array is returned.
		bm.Dispose();
		return ret;
	}
}
//# ########################################
public class ChrPtn: Texture{
	int mChrWidth;
	int mChrHeight;
	int mMarginWidth;
	int mMarginHeight;
	public ChrPtn(int internalformat, uint format, uint type):base(internalformat, format, type){
	}
	public int Column{
		get{
			// The power-of-two padding is excluded before dividing. Until setChrWH gives a nonzero
			// width, this integer division throws.
			return (this.mWidth-mMarginWidth)/mChrWidth;
		}
	}
	public int Row{
		get{
			return (this.mHeight-mMarginHeight)/mChrHeight;
		}
	}
	public static ChrPtn Create(int internalformat, int width, int height, uint format, uint type){
		ChrPtn ins = null;
		ins = new ChrPtn(internalformat, format, type);
		ins.renew(width, height);
		GU.TexParameterFilter(GL.NEAREST);
		return ins;
	}
	public static ChrPtn Create2p(Bitmap bm, int chrwidth, int chrheight){
		ChrPtn inst = null;
		// w and h are powers of two. The gap beyond the bitmap becomes the margin, so 480 pixels
		// padded to 512 leaves 32.
		int w = (1 << UT.Digit2(bm.Width));
		int h = (1 << UT.Digit2(bm.Height));
		inst = Create(GL.RGBA, w, h, GL.BGRA_EXT, GL.UNSIGNED_BYTE);
		inst.mMarginWidth = (w - bm.Width);
		inst.mMarginHeight = (h - bm.Height);
		inst.setChrWH(chrwidth, chrheight);
		GL.TexSubImage2D(bm);
		return inst;
	}
	public void setChrWH(int chrwidth, int chrheight){
		this.mChrWidth = chrwidth;
		this.mChrHeight = chrheight;
	}
	public void setTexCoord(Primitive pri, int idx, int clm, int row){
		Console.WriteLine("IxtaDor.ChrPtn#setTexCoord idx="+idx+" clm="+clm+" row="+row);
		Console.WriteLine("Column="+Column+" Row="+Row);
		float hh;
		float hw = (mChrWidth/(float)this.mWidth);
		hh = (mChrHeight/(float)this.mHeight);
		// Cell idx is found by column idx % Column and row idx / Column, scaled to texture
		// fractions. With 16 columns, idx 18 is column 2, row 1. The result always goes to
		// rectangle 0.
		pri.setRect2(GU.BufType.TEXCOORD, 0, (idx % Column)*hw, (idx / Column)*hh, clm*hw, row*hh);
	}
}
//# ########################################
public class TexTile{
	protected Primitive mPri;
	public Texture mTexture;
	public int mColumn;
	public int mRow;
	public float mX;
	public float mY;
	public float mWidth;
	public float mHeight;
	public TexTile(Texture texture, int column, float width, float height, float x, float y, int row){
		mTexture = texture;
		mColumn = column;
		mWidth = width;
		mHeight = height;
		mX = x;
		mY = y;
		mRow = row;
	}
	public TexTile(Texture texture, int column, float width, float height, float x, float y):
		this(texture, column, width, height, x , y, (int)((1.0 - y) / height))
	{}
	public TexTile(Texture texture, int column, float width, float height):this(texture, column, width, height, 0, 0)
	{}
	/// <summary>
	/// Each tile is texture.Width/column pixels on both sides, normalised separately by width and
	/// height. A 256-wide texture with 16 columns gives 16-pixel tiles, 0.0625 wide.
	/// </summary>
	public TexTile(Texture texture, int column): this(texture, column, (texture.Width / column) / (float)texture.Width, (texture.Width / column) / (float)texture.Height)
	{}
	public int Count{
		get{
			return mColumn * mRow;
		}
	}
	public int Row{
		get{
			return mRow;
		}
	}
	public float pTileWidth{
		get{
			return mWidth * (float)mTexture.Width;
		}
	}
	public void addRect(Primitive pri, float x, float y, float z, float width, float height, uint abgr, int tidx){
		int bidx;
		// The new rectangle's index is read before addRect, taking four vertices per rectangle.
		bidx = pri.countVertex() >> 2;
		pri.addRect(x, y, z, width, height, abgr);
		setRect2TexCoord(pri, bidx, tidx);
	}
	public void drawRect(float x, float y, float z, float width, float height, int idx){
		// A single primitive is created on first use and then reused, its coordinates rewritten on
		// each call.
		if(mPri == null){
			mPri = Primitive.CreateRect(GU.Format.T2F_V3F);
			mPri.mTexture = mTexture;
		}
		setRect2TexCoord(mPri, 0, idx);
		mPri.setRect3(GU.BufType.POSITION, 0, x, y, z, width, height);
		mPri.draw();
	}
	public float getTX(int idx){
		return mX + (idx % mColumn) * mWidth;
	}
	public float getTY(int idx){
		return mY + (idx / mColumn) * mHeight;
	}
	public void setRect(Primitive pri, int bidx, float x, float y, float z, float width, float height, uint abgr, int tidx){
		pri.setRect(bidx, x, y, z, width, height, abgr);
		setRect2TexCoord(pri, bidx, tidx);
	}
	public void setTexCoord(Primitive pri, int idx, int clm, int row){
		pri.setRect2(GU.BufType.TEXCOORD, 0, this.getTX(idx), this.getTY(idx), clm * mWidth, row * mHeight);
	}
	public void setRect2TexCoord(Primitive pri, int bidx, int tidx){
		pri.setRect2(GU.BufType.TEXCOORD, bidx, getTX(tidx), getTY(tidx), mWidth, mHeight);
	}
	public float texSubImageC32(int idx, string c32){
		TURawImage ti = null;
		// The font's pixel size is the tile's height in texture pixels. The returned glyph width
		// lets callers advance by the actual glyph size.
		ti = TURawImage.GetChar32(c32, PF.GetFont((int)(this.mTexture.Height*this.mHeight)));
		this.mTexture.texSubImage2Df(getTX(idx), getTY(idx), ti);
		return ti.Width;
	}
}
//# ################################################################
} // IxtaDor
