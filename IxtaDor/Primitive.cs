/*
 * Builds and draws indexed geometry made of quads, each four vertices and six indices forming
 * triangles 0,1,2 and 2,1,3, kept in BufData slots: 0 texture coordinates, 1 colors, 3 positions,
 * 4 indices. Factory methods, createRect and createTile fill those slots; addPrimitive appends
 * another primitive and setRect, setRect2 and setRect3 overwrite one quad by index. draw builds a
 * vertex array and uploads the buffers when needed, then re-sends slot data before drawElements.
 * Texture helpers create, resize or refill the attached texture, and the string and raw-image
 * setters then narrow the texture coordinates to the filled region.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows.Forms;

using IxtaDor;

namespace IxtaDor{
//# ====================
public class Primitive: Buffers{
	/// <summary>
	/// Decides, through GU.IsTexture and GU.IsColor, whether the texture-coordinate and color slots
	/// are filled, and which program draw enables.
	/// </summary>
	public GU.Format mFormat;
	/// <summary>
	/// Mode given to drawElements; createRect emits a four-index strip only for TRIANGLE_STRIP,
	/// while createTile and CreateMap force TRIANGLES.
	/// </summary>
	public uint mMode;
	public byte mVisible = 1;
	/// <summary>
	/// Zero means no vertex array yet; draw creates one on its first call.
	/// </summary>
	public uint mVAO;
	public Texture mTexture;
	public Primitive(GU.Format format,uint mode){
		mFormat = format;
		mMode = mode;
	}
	public Primitive(GU.Format format):this(format,GL.TRIANGLES){}
	public Primitive():this(GU.Format.T2F_C4UB_V3F){}
	/// <summary>
	/// Builds one textured quad, then renders the string through fontdata into its texture and
	/// resizes the quad to the text's pixel size times aw and ah; rev selects which way v runs.
	/// </summary>
	public static Primitive CreateString(string s, FontData fontdata, float x, float y, float z, float aw, float ah, int rev){
		Primitive pri=null;
		pri = CreateRect(GU.Format.T2FA_C4UB_V3F);
		pri.setBufData(s, fontdata, x, y, z, aw, ah, rev);
		return pri;
	}
	public static Primitive CreateString(string s, FontData fontdata, float x, float y, float z, float aw, float ah){
		return CreateString(s, fontdata, x, y, z, aw, ah, GU.Reverse);
	}
	public static Primitive CreateString(string s, FontData fontdata, float x, float y, float z){
		return CreateString(s, fontdata, x, y, z, 1, 1);
	}
	public static Primitive CreateString(string s, FontData fontdata, float x, float y){
		return CreateString(s, fontdata, x, y, 0);
	}
	public static Primitive CreateString(string s, FontData fontdata){
		return CreateString(s, fontdata, 0, 0);
	}
	/// <summary>
	/// One quad per map cell, clm by row, each width by height. A cell's byte picks a sheet tile
	/// counted in rows of tw2 = tex.Width/width; for a 256-wide texture with width 16, tw2 is 16,
	/// so value 35 gives tx 3, ty 2 and u from 0.1875 to 0.25.
	/// </summary>
	public static Primitive CreateMap(GU.Format format, int clm, int row, float width, float height, Texture tex, byte[,] map){
		Primitive pri=null;
		float[] dt_p=null;
		int pf_p;
		float[] dt_tx=null;
		ushort[] dt_i=null;
		pri = new Primitive(format);
		pri.mMode = GL.TRIANGLES;
		pri.mTexture = tex;
		int tw = (int)(clm*width);
		int th = (int)(row*height);
		if(GU.IsTexture(format)){
			pri.mBufData[0] = new BufData(GL.ARRAY_BUFFER, GL.STATIC_DRAW, GL.FLOAT, 2, 1);
			dt_tx = new float[tw*th*(2*4)];
			int pf = 0;
			float pw = width/tex.Width;
			float ph = height/tex.Height;
			int tw2 = (int)(tex.Width/width);
			int chr = 0;
			for(int y=0 ; y<row ; y++){
				for(int x=0 ; x<clm ; x++, chr++){
					// Each cell owns eight floats, four vertices of u and v, so cell chr starts at
					// chr*8.
					pf = chr << 3;
					int cv = map[y,x];
					int tx = cv%tw2;
					int ty = cv/tw2;
					float x1 = pw*tx;
					float y1 = ph*ty;
					// Vertex order matches the positions below: (left, low), (left, high), (right,
					// low), (right, high), so v grows with y.
					dt_tx[pf++] = x1;
					dt_tx[pf++] = ph*ty       ;
					dt_tx[pf++] = x1;
					dt_tx[pf++] = ph*ty+ph;
					dt_tx[pf++] = pw*tx+pw;
					dt_tx[pf++] = ph*ty;
					dt_tx[pf++] = pw*tx+pw;
					dt_tx[pf++] = ph*ty+ph;
				}
			}
			pri.mBufData[0].setData(dt_tx);
		}
		pri.mBufData[3] = new BufData(GL.ARRAY_BUFFER, GL.STATIC_DRAW, GL.FLOAT, 3, 0);
		dt_p = new float[tw*th*(3*4)];
		pf_p = 0;
		for(int y=0 ; y<row ; y++){
			float py = y*height;
			for(int x=0 ; x<clm ; x++, pf_p++){
				// Twelve floats per quad, three per vertex, with z always 0.
				int pf = pf_p*(3*4);
				float px = x*width;
				dt_p[pf++] = px;
				dt_p[pf++] = py;
				dt_p[pf++] = 0;
				dt_p[pf++] = px;
				dt_p[pf++] = py+height;
				dt_p[pf++] = 0;
				dt_p[pf++] = px+width;
				dt_p[pf++] = py;
				dt_p[pf++] = 0;
				dt_p[pf++] = px+width;
				dt_p[pf++] = py+height;
				dt_p[pf++] = 0;
			}
		}
		pri.mBufData[3].setData(dt_p);
		pri.mBufData[4] = new BufData(GL.ELEMENT_ARRAY_BUFFER,GL.STATIC_DRAW,GL.UNSIGNED_SHORT);
		dt_i = new ushort[tw*th*(3*2)];
		int pf_i=0;
		for(int y=0 ; y<row ; y++){
			for(int x=0 ; x<clm ; x++, pf_i++){
				// Six indices per quad over a base of four vertices per quad; as ushort values
				// they hold vertex numbers up to 65535, so at most 16384 cells.
				int pf = pf_i*3*2;
				int mc = pf_i*4;
				dt_i[pf++] = (ushort)(mc+0);
				dt_i[pf++] = (ushort)(mc+1);
				dt_i[pf++] = (ushort)(mc+2);
				dt_i[pf++] = (ushort)(mc+2);
				dt_i[pf++] = (ushort)(mc+1);
				dt_i[pf++] = (ushort)(mc+3);
			}
		}
		pri.mBufData[4].setData(dt_i);
		return pri;
	}
	public static Primitive CreateRect(GU.Format format,uint mode, float x, float y, float z, float width, float height, uint abgr){
		Primitive pri = null;
		pri = new Primitive(format,mode);
		pri.createRect(x,y,z,width,height,abgr);
		return pri;
	}
	public static Primitive CreateRect(GU.Format format, float x, float y, float z, float width, float height, uint abgr){
		return CreateRect(format, GL.TRIANGLES, x, y, z, width, height, abgr);
	}
	public static Primitive CreateRect(GU.Format format, float x, float y, float z, float width, float height){
		// uint.MaxValue sets every color byte to 0xFF.
		return CreateRect(format, x, y, z, width, height, uint.MaxValue);
	}
	public static Primitive CreateRect(GU.Format format){
		return CreateRect(format, 0, 0, 0, 1, 1);
	}
	public static Primitive CreateTile(GU.Format format, int count){
		Primitive pri = null;
		pri = new Primitive(format);
		pri.createTile(count);
		return pri;
	}
	/// <summary>
	/// Tests only the first quad, with edges inclusive, reading position floats 0, 1, 4 and 6,
	/// which createRect and setRect3 write as x, y+height, y and x+width; a rect at (10, 20) sized
	/// 5 by 5 contains (15, 25).
	/// </summary>
	public bool contains(float x, float y){
		bool ret;
		BufData dt = null;
		dt = this.mBufData[3];
		float left = dt.get_FloatAB(0);
		float bottom = dt.get_FloatAB(4);
		float right = dt.get_FloatAB(6);
		float top = dt.get_FloatAB(1);
		if((left <= x) && (x <= right) && (bottom <= y) && (y <= top)){
			ret = true;
		}else{
			ret = false;
		}
		return ret;
	}
	/// <summary>
	/// An empty slot receives a clone; otherwise the data is appended. The appended range, starting
	/// at the old length and bd.Length long, is then passed to addUShort with add; addPrimitive
	/// passes a nonzero add only for the index slot.
	/// </summary>
	public void addBufData(int idx, BufData bd, ushort add){
		if(bd == null){ return;}
		int length = 0;
		if(this.mBufData[idx] == null){
			this.mBufData[idx] = bd.clone();
		}else{
			length = this.mBufData[idx].Length;
			this.mBufData[idx].add(bd.AB);
		}
		this.mBufData[idx].addUShort(add, length, bd.Length);
	}
	public void addBufData(int idx, BufData bd){
		this.addBufData(idx, bd, 0);
	}
	public void addPrimitive(Primitive pri){
		// Read before any slot is appended, so it is the vertex count of this primitive alone;
		// with one rect held, add is 4.
		ushort add = this.countVertex();
		for(int i=0 ; i < 5 ; i++){
			if(i == 4){
				this.addBufData(i, pri.mBufData[i], add);
			}else{
				this.addBufData(i, pri.mBufData[i]);
			}
		}
	}
	public void addRect(float x, float y, float z, float width, float height, uint abgr){
		Primitive pri = CreateRect(this.mFormat, this.mMode, x, y, z, width, height, abgr);
		this.addPrimitive(pri);
	}
	public ushort countVertex(){
		ushort count;
		BufData dt = this.mBufData[3];
		if(dt == null){
			count = 0;
		}else{
			// Three floats per position, so a single rect's twelve floats give 4.
			count = (ushort)(dt.Length/3);
		}
		return count;
	}
	/// <summary>
	/// Vertices run (x, y+height), (x, y), (x+width, y+height), (x+width, y), with texture
	/// coordinates (0,1), (0,0), (1,1), (1,0). The strip 0,1,2,3 and the list 0,1,2,2,1,3 cover the
	/// same two triangles.
	/// </summary>
	public void createRect(float x, float y, float z, float width, float height, uint abgr){
		float[] dt_p = null;
		float[] dt_tx = null;
		ushort[] dt = null,dt2=null;
		uint[] dt_c = null;
		ushort[] dt_i = null;
		if(GU.IsTexture(this.mFormat)){
			this.mBufData[0] = new BufData(GL.ARRAY_BUFFER, GL.STATIC_DRAW, GL.FLOAT, 2, 1);
			dt_tx = new float[8];
			dt_tx[0] = 0.0F;
			dt_tx[1] = 1.0F;
			dt_tx[2] = 0.0F;
			dt_tx[3] = 0.0F;
			dt_tx[4] = 1.0F;
			dt_tx[5] = 1.0F;
			dt_tx[6] = 1.0F;
			dt_tx[7] = 0.0F;
			this.mBufData[0].setData(dt_tx);
		}
		if(GU.IsColor(this.mFormat)){
			this.mBufData[1] = new BufData(GL.ARRAY_BUFFER, GL.STATIC_DRAW, GL.UNSIGNED_BYTE, 4, 1);
			dt_c = new uint[4];
			dt_c[0] = abgr;
			dt_c[1] = abgr;
			dt_c[2] = abgr;
			dt_c[3] = abgr;
			this.mBufData[1].setData(dt_c);
		}
		this.mBufData[3] = new BufData(GL.ARRAY_BUFFER, GL.STATIC_DRAW, GL.FLOAT, 3, 0);
		dt_p = new float[4*3];
		dt_p[0] = x;
		dt_p[1] = y + height;
		dt_p[2] = z;
		dt_p[3] = x;
		dt_p[4] = y;
		dt_p[5] = z;
		dt_p[6] = x + width;
		dt_p[7] = y + height;
		dt_p[8] = z;
		dt_p[9] = x + width;
		dt_p[10] = y;
		dt_p[11] = z;
		this.mBufData[3].setData(dt_p);
		dt = null;
		if(mMode == GL.TRIANGLE_STRIP){
			dt2 = new ushort[4];
			dt2[0] = 0;
			dt2[1] = 1;
			dt2[2] = 2;
			dt2[3] = 3;
			dt = dt2;
		}else{
			dt_i = new ushort[3*2];
			dt_i[0] = 0;
			dt_i[1] = 1;
			dt_i[2] = 2;
			dt_i[3] = 2;
			dt_i[4] = 1;
			dt_i[5] = 3;
			dt = dt_i;
		}
		this.mBufData[4] = new BufData(GL.ELEMENT_ARRAY_BUFFER,GL.STATIC_DRAW,GL.UNSIGNED_SHORT);
		this.mBufData[4].setData(dt);
	}
	public void createRect(float x, float y, float z, float width, float height){
		// Passes 0, so every color byte is zero, unlike the two-argument overload.
		this.createRect(x,y,z,width,height,0);
	}
	public void createRect(float width, float height){
		this.createRect(0, 0, 0, width, height,uint.MaxValue);
	}
	public void createTexture(int internalformat, int width, int height, uint format, uint type){
		this.mTexture = Texture.Create(internalformat, width, height, format, type);
	}
	public void createTexture(int width, int height){
		this.createTexture(GL.RGBA, width, height, GL.RGBA, GL.UNSIGNED_BYTE);
	}
	/// <summary>
	/// Allocates count quads with zeroed positions and texture coordinates, opaque white colors,
	/// and a complete index list; positions and texture coordinates must then be written per quad
	/// with setRect3 and setRect2.
	/// </summary>
	public  void createTile(int count){
		ushort[] dt_i = null;
		this.mMode = GL.TRIANGLES;
		if(GU.IsTexture(mFormat)){
			this.mBufData[0] = new BufData(GL.ARRAY_BUFFER,GL.STATIC_DRAW,GL.FLOAT,2,1);
			this.mBufData[0].setData(new float[count*4*2]) ;
		}
		if(GU.IsColor(mFormat)){
			this.mBufData[1] = new BufData(GL.ARRAY_BUFFER,GL.STATIC_DRAW,GL.UNSIGNED_BYTE,4,1);
			uint[] dt_c = new uint[count*4];
			for(int i=0 ; i < dt_c.Length ; i++){
				dt_c[i] = uint.MaxValue;
			}
			this.mBufData[1].setData(dt_c) ;
		}
		this.mBufData[3] = new BufData(GL.ARRAY_BUFFER,GL.STATIC_DRAW,GL.FLOAT,3,0);
		this.mBufData[3].setData(new float[count*4*3]) ;
		this.mBufData[4] = new BufData(GL.ELEMENT_ARRAY_BUFFER,GL.STATIC_DRAW,GL.UNSIGNED_SHORT);
		this.mBufData[4].setData(new ushort[count*3*2]) ;
		dt_i = (ushort[])this.mBufData[4].Data;
		int pf = 0;
		for(int i=0 ; i < count ; i++){
			int mc = i << 2;
			dt_i[pf++] = (ushort)(mc + 0);
			dt_i[pf++] = (ushort)(mc + 1);
			dt_i[pf++] = (ushort)(mc + 2);
			dt_i[pf++] = (ushort)(mc + 2);
			dt_i[pf++] = (ushort)(mc + 1);
			dt_i[pf++] = (ushort)(mc + 3);
		}
	}
	/// <summary>
	/// Disposes only the attached texture, when there is one.
	/// </summary>
	public void dispose(){
		if(mTexture!=null){
			mTexture.dispose();
		}
	}
	/// <summary>
	/// The current color is saved, replaced by abgr for this draw, and restored afterwards by
	/// assigning GU.sColor.
	/// </summary>
	public void draw(float tx, float ty, float tz, float sx, float sy, float sz, uint abgr){
		float[] cur = null;
		cur = GU.GetCurrentColor();
		GU.U_ColorABGR(abgr);
		this.draw(tx,ty,tz,sx,sy,sz);
		GU.sColor = cur;
	}
	/// <summary>
	/// The push and pop keep the translate and scale from reaching later draws.
	/// </summary>
	public void draw(float tx, float ty, float tz, float sx, float sy, float sz){
		GU.U_PushMatrix();
		GU.U_Translate(tx,ty,tz);
		GU.U_Scale(sx,sy,sz);
		this.draw();
		GU.U_PopMatrix();
	}
	public void draw(float tx, float ty, float tz){
		GU.U_PushMatrix();
		GU.U_Translate(tx,ty,tz);
		this.draw();
		GU.U_PopMatrix();
	}
	public void draw(float tx, float ty){
		this.draw(tx, ty, 0);
	}
	/// <summary>
	/// Returns early when hidden or when there are no indices. The vertex array is built when
	/// absent or when isBufferData reports a slot not yet uploaded; slot 4 gets no attribute
	/// pointer because it is the element buffer.
	/// </summary>
	public virtual void draw(){
		if(mVisible == 0){ return;}
		if(this.mBufData[4] == null){ return;}
		GU.Program prog = null;
		prog = GU.EnableProg(mFormat);
		if(this.mTexture != null){
			this.mTexture.bind();
		}
		if(mVAO==0 || !this.isBufferData()){
			if(mVAO==0){ mVAO = GU.CreateVertexArray();}
			GL.BindVertexArray(mVAO);
			prog.enableVertexAttribArray();
			BufData bufd = null;
			for(int i=0 ; i < 5 ; i++){
				bufd = this.mBufData[i];
				if(bufd == null){ continue;}
				bufd.bindBuffer();
				if(i != 4){
					bufd.vertexAttribPointer(prog.Index[i]);
				}
				bufd.bufferData();
			}
			// The vertex array is unbound before the buffers, so unbinding the element buffer does
			// not remove it from the vertex array.
			GL.BindVertexArray(0);
			GL.BindBuffer(GL.ARRAY_BUFFER, 0);
			GL.BindBuffer(GL.ELEMENT_ARRAY_BUFFER, 0);
		}
		GL.BindVertexArray(mVAO);
		BufData subd=null;
		// Slots with IsSubData set are skipped; the rest are re-sent with bufferSubData on each
		// draw.
		for(int i = 0 ; i < 5 ; i++){
			subd = this.mBufData[i];
			if(subd == null || subd.IsSubData){ continue;}
			subd.bindBuffer();
			subd.bufferSubData();
		}
		this.mBufData[4].drawElements(mMode);
		GL.BindVertexArray(0);
	}
	/// <summary>
	/// Same save, set and restore of the current color as the colored draw overload.
	/// </summary>
	public void drawABGR(uint abgr, float tx, float ty, float tz){
		float[] cur=null;
		cur = GU.GetCurrentColor();
		GU.U_ColorABGR(abgr);
		this.draw(tx,ty,tz);
		GU.sColor = cur;
	}
	public void drawABGR(uint abgr, float tx, float ty){
		this.drawABGR(abgr, tx, ty, 0);
	}
	public void drawABGR(uint abgr){
		float[] cur = null;
		cur = GU.GetCurrentColor();
		GU.U_ColorABGR(abgr);
		this.draw();
		GU.sColor = cur;
	}
	public System.Array getDataPosition(){
		return this.mBufData[3].getData();
	}
	public System.Array getDataTexCoord(){
		return this.mBufData[0].getData();
	}
	/// <summary>
	/// True only when every present slot reports IsBufData; with no slots present it stays true.
	/// </summary>
	public bool isBufferData(){
		bool ret = true;
		for(int i=0 ; i < 5 ; i++){
			if(this.mBufData[i] != null){
				ret = ret & this.mBufData[i].IsBufData;
			}
		}
		return ret;
	}
	public void mul(GU.BufType bt, float a){
		this.mBufData[(int)bt].mul(a);
	}
	/// <summary>
	/// Overwrites the color of every vertex in slot 1, so the format must include color.
	/// </summary>
	public void renewColor(uint abgr){
		uint[] dt_c;
		dt_c = (uint[])this.mBufData[1].getData();
		for(int i = 0 ; i < dt_c.Length ; i++){
			dt_c[i] = abgr;
		}
	}
	/// <summary>
	/// Rewrites only the first quad, in the same vertex order as createRect.
	/// </summary>
	public void renewRect3(float x, float y, float z, float width, float height){
		float[] pos;
		pos = (float[])this.mBufData[3].getData();
		pos[0] = x;
		pos[1] = y + height;
		pos[2] = z;
		pos[3] = x;
		pos[4] = y;
		pos[5] = z;
		pos[6] = x + width;
		pos[7] = y + height;
		pos[8] = z;
		pos[9] = x + width;
		pos[10] = y;
		pos[11] = z;
	}
	/// <summary>
	/// Writes the new text image at the texture origin without touching texture coordinates, so it
	/// keeps the previously shown region and must fit the current texture.
	/// </summary>
	public void renewString(string s, FontData fontdata){
		Data2 dt2 = null;
		this.mTexture.bind();
		dt2 = fontdata.getGrayScale4(s);
		this.texSubImage2D(0, 0, dt2.Width, dt2.Height, (byte[])dt2.Buf);
	}
	public void renewTexture(int internalformat, int width, int height, uint format, uint type){
		if(this.mTexture != null){
			this.mTexture.renewTexture(width, height);
		}else{
			this.mTexture = Texture.Create(internalformat, width, height, format, type);
		}
	}
	public void renewTexture(int width, int height){
		if(this.mTexture != null){
			this.mTexture.renewTexture(width, height);
		}else{
			this.createTexture(width, height);
		}
	}
	/// <summary>
	/// Unlike addBufData, overwrites from off instead of appending.
	/// </summary>
	public void setBufData(int bidx, int off, BufData bd, ushort add){
		if(bd == null){ return;}
		if(this.mBufData[bidx] == null){
			this.mBufData[bidx] = bd.clone();
		}else{
			this.mBufData[bidx].setArrayBuffer(off, bd.AB);
		}
		this.mBufData[bidx].addUShort(add, off, bd.Length);
	}
	public void setBufData(int bidx, int off, BufData bd){
		this.setBufData(bidx, off, bd, 0);
	}
	/// <summary>
	/// The texture is sized Width2 by Height2 and the w by h image goes to its origin. With h 20
	/// and texture height 32, th is 0.625; rev 1 gives y 0.625 and height -0.625, so v runs from 0
	/// at the top vertex to 0.625, and rev 0 gives 0 to 0.625 the other way.
	/// </summary>
	public void setBufData(Data2 dt, float x, float y, float z, float aw, float ah, int rev){
		this.renewTexture(GL.ALPHA, dt.Width2, dt.Height2, GL.ALPHA, GL.UNSIGNED_BYTE);
		int w = dt.Width;
		int h = dt.Height;
		this.texSubImage2D(0, 0, w, h, (byte[])dt.Buf);
		float th = h/(float)this.mTexture.Height;
		this.setRect2(GU.BufType.TEXCOORD, 0, 0, th*rev, w/(float)this.mTexture.Width, th*(1-(rev << 1)));
		this.setRect3(GU.BufType.POSITION, 0, x, y, z, w*aw, h*ah);
	}
	public void setBufData(string s, FontData fontdata, float x, float y, float z, float aw, float ah, int rev){
		this.setBufData(fontdata.getGrayScale4(s), x, y, z, aw, ah, rev);
	}
	public void setDataColor<T>(T[] value){
		this.mBufData[1].setData(value);
	}
	public void setDataIndices<T>(T[] value){
		this.mBufData[4].setData(value);
	}
	public void setDataPosition<T>(T[] value){
		this.mBufData[3].setData(value);
	}
	/// <summary>
	/// Texture dimensions are powers of two from UT.Digit2, and 16-bit depth uses packed 4-4-4-4
	/// pixels. Requires the texture-coordinate slot.
	/// </summary>
	public void setRawImage(TURawImage turi){
		float[] dt=null;
		int w2 = (1 << UT.Digit2(turi.Width));
		int h2 = (1 << UT.Digit2(turi.Height));
		uint t;
		t = GL.UNSIGNED_BYTE;
		if(turi.Depth == 16){
			t = GL.UNSIGNED_SHORT_4_4_4_4;
		}
		if(this.mTexture == null){
			this.createTexture(GL.RGBA, w2, h2, GL.RGBA, t);
		}else{
			this.mTexture.renew(w2, h2);
		}
		// In createRect's layout, floats 1 and 5 are v of the vertices at y+height and floats 4
		// and 6 are u of the right vertices; if w2 were 128 for width 100, tw would be 0.78125,
		// sampling only the filled part.
		dt = (float[])this.getDataTexCoord();
		float th = turi.Height/(float)h2;
		dt[5] = th;
		dt[1] = th;
		float tw = turi.Width/(float)w2;
		dt[6] = tw;
		dt[4] = tw;
		this.texSubImage2D(0, 0, turi.Width, turi.Height, (byte[])turi.Buffer);
	}
	/// <summary>
	/// Builds a temporary rect and copies it into quad ridx: indices go at ridx*6 with base vertex
	/// ridx*4, other slots at ridx*4 times the per-vertex size; ridx 2 writes indices 12 to 17 over
	/// vertex 8.
	/// </summary>
	public void setRect(int ridx, float x, float y, float z, float width, float height, uint abgr){
		Primitive pri = CreateRect(this.mFormat, this.mMode, x, y, z, width, height, abgr);
		for(int i=0 ; i < 5 ; i++){
			if(i == 4){
				this.setBufData(i, ridx*6, pri.mBufData[i], (ushort)(ridx << 1 << 1));
			}else{
				this.setBufData(i, ridx*4*GU.GetSize(mFormat, (GU.BufType)i), pri.mBufData[i]);
			}
		}
	}
	/// <summary>
	/// Eight floats per quad from idx*8, ordered (x, y+height), (x, y), (x+width, y+height),
	/// (x+width, y).
	/// </summary>
	public void setRect2(GU.BufType type, int idx, float x, float y, float width, float height){
		float[] dt;
		int add;
		add = (idx<<2)<<1;
		float bt;
		float rt = x+width;
		bt=y+height;
		dt = (float[])mBufData[(int)type].Data;
		dt[add++] = x;
		dt[add++] = bt;
		dt[add++] = x;
		dt[add++] = y;
		dt[add++] = rt;
		dt[add++] = bt;
		dt[add++] = rt;
		dt[add++] = y;
	}
	public void setPosition(int idx, float x, float y, float z, float width, float height){
		this.setRect3(GU.BufType.POSITION, idx, x, y, z, width, height);
	}
	public void setTexCoord(int idx, float x, float y, float width, float height){
		this.setRect2(GU.BufType.TEXCOORD, idx, x, y, width, height);
	}
	/// <summary>
	/// Twelve floats per quad, since idx*8 plus idx*4 is idx*12; idx 3 starts at float 36. Same
	/// vertex order as setRect2 with z added.
	/// </summary>
	public void setRect3(GU.BufType type, int idx, float x, float y, float z, float width, float height){
		float[] dt;
		int add;
		add = ((idx<<2)<<1)+(idx<<2);
		float bt;
		float rt = x+width;
		bt=y+height;
		dt = (float[])mBufData[(int)type].Data;
		dt[add++] = x;
		dt[add++] = bt;
		dt[add++] = z;
		dt[add++] = x;
		dt[add++] = y;
		dt[add++] = z;
		dt[add++] = rt;
		dt[add++] = bt;
		dt[add++] = z;
		dt[add++] = rt;
		dt[add++] = y;
		dt[add++] = z;
	}
	/// <summary>
	/// When a texture exists, only width and height are passed on to renew.
	/// </summary>
	public void setTexture(int internalformat, int width, int height, uint format, uint type){
		if(this.mTexture == null){
			this.createTexture(internalformat, width, height, format, type);
		}else{
			this.mTexture.renew(width, height);
		}
	}
	public void texImage2D(Bitmap bm){
		this.mTexture.texImage2D(bm);
	}
	/// <summary>
	/// Requires an attached texture; the call goes straight to it.
	/// </summary>
	public void texSubImage2D<T>(int x, int y, int width, int height, T[] pixels){
		this.mTexture.texSubImage2D(x, y, width, height, pixels);
	}
	public void texSubImage2D(Bitmap bm){
		this.mTexture.texSubImage2D(bm);
	}
}
//# ====================
} // IxtaDor
