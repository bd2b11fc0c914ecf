/*
 * Loads a textured mesh into a PrimitiveEx, either from a packed binary layout or from an INI file
 * that names tab-separated text files for positions, normals, colours, texture coordinates and
 * indices. ToBinFromIni writes those text files into the same binary layout that createFromBin
 * reads, section by section in the same order. Only the INI path sets mDir and mIni and starts a
 * FileSystemWatcher. Its onChanged handler raises mRenew flags, and the next draw call rebuilds
 * the flagged buffers or re-uploads the texture before drawing. Models built from binary data
 * never set these flags, so they never reload.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace ObdaTor {
	public class Model {
		private FileSystemWatcher mWatcher;
		/// <summary>
		/// Set by onChanged and consumed by draw, which clears each flag before acting on it;
		/// indices 0 to 4 are the type numbers passed to createBuffer.
		/// </summary>
		public bool[] mRenew = new bool[6];//[0]-[4]:Buffer,[5]:Texture
		private String mDir;
		public IniFile mIni;
		public Texture mTex;
		public PrimitiveEx mPrim;
		public Model(){
		}
		/// <summary>
		/// Compares the changed path with mDir plus each file name from the INI, so a path matching
		/// several entries raises several flags. Only files in the directory of the POSITION file
		/// can arrive here, because that is the only directory watched.
		/// </summary>
		private void onChanged(System.Object sender,FileSystemEventArgs e){
			if( e.FullPath == mDir + mIni.getString("TEXCOORD","FILE_0") )
				mRenew[0] = true;
			if( e.FullPath == mDir + mIni.getString("COLOR","FILE_0") )
				mRenew[1] = true;
			if( e.FullPath == mDir + mIni.getString("NORMAL","FILE_0") )
				mRenew[2] = true;
			if( e.FullPath == mDir + mIni.getString("POSITION","FILE_0") )
				mRenew[3] = true;
			if( e.FullPath == mDir + mIni.getString("INDICES","FILE_0") )
				mRenew[4] = true;
			if( e.FullPath == mDir + mIni.getString("BASIC","TEXTURE") )
				mRenew[5] = true;
		}
		public void rotateZ(float a){
			mPrim.rotateZ(a);
		}
		public void scale(float x,float y,float z){
			mPrim.scale(x,y,z);
		}
		public void translate(float x,float y,float z){
			mPrim.translate(x,y,z);
		}
		/// <summary>
		/// The primitive is cloned, while mIni and mTex are assigned from this model. The clone
		/// gets no mDir or watcher, so its mRenew flags stay false and draw never reloads anything
		/// for it.
		/// </summary>
		public Model clone(){
			Model mod = new Model();
			mod.mPrim = mPrim.clone();
			mod.mIni = mIni;
			mod.mTex = mTex;
			return mod;
		}
		public static Model CreateFromBin(String filename,TexAtlas atl){
			byte[] bin = File.ReadAllBytes(filename);
			return CreateFromBin(bin,atl);
		}
		public static Model CreateFromBin(String filename){
			return CreateFromBin(filename,null as TexAtlas);
		}
		public static Model CreateFromBin(byte[] bin,TexAtlas atl){
			Model mod = null;
			mod = new Model();
			mod.createFromBin(bin,atl);
			return mod;
		}
		public void createFromBin(byte[] bin){
			createFromBin(bin,null as TexAtlas);
		}
		/// <summary>
		/// Skips the five header bytes, then reads a one-byte length and that many UTF-8 bytes as
		/// the texture file name, which is used as given with no directory prefix.
		/// </summary>
		public void createFromBin(byte[] bin,TexAtlas atl){
			//'[5]'
			int idx = 5;
			byte len_tex = bin[idx++];
			String str_tex = Encoding.UTF8.GetString(bin,idx,len_tex);
			idx += len_tex;
			//'[tex_len][TEXTURE_NAME][scale][num_0][0][29]'
			createFromBin(bin,idx,str_tex,atl);
		}
		public static Model CreateFromTUM(String filename,TexAtlas atl){
			Model mod = null;
			mod = new Model();
			mod.createFromTUM(filename,atl);
			return mod;
		}
		/// <summary>
		/// Unlike the byte-array overload, the texture name read here, unless it is a full path,
		/// is prefixed with the directory of the binary file.
		/// </summary>
		public void createFromTUM(String filename,TexAtlas atl){
			//bin
			mDir = Path.GetDirectoryName(filename) + "\\";
			// A bare file name gives an empty directory, which would leave a lone backslash as the
			// prefix, so the current directory is used instead.
			if( mDir == "\\" )
				mDir = ".\\";
			byte[] bin = File.ReadAllBytes(filename);
			//'[5]'
			int idx = 5;
			byte len_tex = bin[idx++];
			String str_tex = Path.Combine(mDir,Encoding.UTF8.GetString(bin,idx,len_tex));
			idx += len_tex;
			//'[tex_len][TEXTURE_NAME][scale][num_0][0][29]'
			createFromBin(bin,idx,str_tex,atl);
		}
		/// <summary>
		/// Parses the sections after the texture name in the order ToBinFromIni writes them: scale,
		/// part count, positions, normal flags, colours, texture coordinates, indices. Each section
		/// starts with two bytes that are read and not checked. Every per-part section loops over
		/// the same part count num_0, so all sections must list the same parts. With an atlas, the
		/// bitmap is added to it and mTex becomes the atlas; otherwise a texture is made from the
		/// bitmap alone.
		/// </summary>
		public void createFromBin(byte[] bin,int idx,String filename,TexAtlas atl){
			List<float> positions;
			List<int> posCounts;
			mPrim = new PrimitiveEx();
			float[] roi = null;
			if( atl == null )
				mTex = Texture.CreateFromImage(UT.ReadBitmap(filename));
			else{
				mTex = atl;
				roi = atl.add(UT.ReadBitmap(filename));
			}
			//'[scale][num_0][?][29]'
			float scale = (float)Math.Pow(2.0,(sbyte)bin[idx++]);
			// The scale byte is a signed power of two: 0xFE reads as -2 and gives 0.25, so a
			// stored 8.0 becomes 2.0. The part count follows as two little-endian bytes.
			int num_0 = bin[idx++];
			num_0 |= bin[idx++] << 8;
			//'[?][29][0p][data...][1][x]...'
			positions = new List<float>();
			posCounts = new List<int>();
			byte posLead = bin[idx++];
			byte posType = bin[idx++];
			for( int i=0; i<num_0; i++ ){
				// This count byte is in vertices, so it is multiplied by 3 for x, y and z and then
				// by 4 for the byte length; a count of 2 copies 24 bytes into 6 floats.
				int num_1 = bin[idx++];
				num_1 *= 3;//x,y,z
				// posCounts keeps the float count of each part so the normal step at the end can
				// size and place each part's zero normals.
				posCounts.Add(num_1);
				float[] partPos = new float[num_1];
				num_1 <<= 2;//4byte
				Buffer.BlockCopy(
					bin,idx,
					partPos,0,
					num_1
				);
				for( int j=0;j<partPos.Length;j++ ){
					partPos[j] = (float)((double)partPos[j] * (double)scale);
				}
				positions.AddRange(
					partPos
				);
				idx += num_1;
			}
			mPrim.setPosition(positions.ToArray());
			//'[p]'
			List<byte> normalFlags = new List<byte>();
			byte norLead = bin[idx++];
			byte norType = bin[idx++];
			// Two bytes per part: a count byte that is skipped and the flag byte kept in normalFlags.
			for( int i=0; i<num_0; i++ ){
				int flagCount = bin[idx++];
				byte flag = bin[idx];
				normalFlags.Add(flag);
				++idx;
			}
			//'[2][5]...'
			List<uint> colors = new List<uint>();
			byte colLead = bin[idx++];
			byte colType = bin[idx++];
			for( int i=0; i<num_0; i++ ){
				// Here the count byte is in whole colours of one uint each, so 3 colours take 12
				// bytes.
				int num_2 = bin[idx++];
				uint[] partColors = new uint[num_2];
				num_2 <<= 2;//4byte
				Buffer.BlockCopy(
					bin,idx,
					partColors,0,
					num_2
				);
				colors.AddRange(
					partColors
				);
				idx += num_2;
			}
			mPrim.createColor();
			mPrim.setColor(colors.ToArray());
			//'[3][29]...'
			List<float> texcoords = new List<float>();
			byte texLead = bin[idx++];
			byte texType = bin[idx++];
			for( int i=0; i<num_0; i++ ){
				// This count byte is in floats, not pairs, so it must be even for the pair loop
				// below.
				int num_3 = bin[idx++];
				float[] partTex = new float[num_3];
				num_3 <<= 2;//4byte
				Buffer.BlockCopy(
					bin,idx,
					partTex,0,
					num_3
				);
				// Stored coordinates are in pixels and are divided by the texture size. With an
				// atlas, mTex is the atlas, so u=64 in a 256-wide atlas becomes 0.25, and the
				// region offset from atl.add then moves it; roi[0]=0.5 gives 0.75.
				for( int j=0; j<partTex.Length; j+=2 ){
					partTex[j] /= (float)mTex.mWidth;
					partTex[j+1] /= (float)mTex.mHeight;
				}
				if( roi != null ){
					for( int j=0; j<partTex.Length; j+=2 ){
						partTex[j] += roi[0];
						partTex[j+1] += roi[1];
					}
				}
				texcoords.AddRange(
					partTex
				);
				idx += num_3;
			}
			mPrim.createTexCoord();
			mPrim.setTexCoord(texcoords.ToArray());
			//'[4][num_4][num_3]...'
			byte indLead = bin[idx++];
			byte indType = bin[idx++];
			// The index count is two little-endian bytes, so at most 65535 indices, each copied as
			// two bytes.
			ushort num_4 = bin[idx++];
			num_4 |= (ushort)(bin[idx++] << 8);
			ushort[] indices = new ushort[num_4];
			Buffer.BlockCopy(
				bin,idx,
				indices,0,
				num_4 << 1
			);
			idx += num_4 << 1;
			mPrim.setIndices(indices);
			// Normals are created for the whole primitive first. Each part whose flag is 0 then
			// gets zero normals over its posCounts floats at a running float offset; parts of 6
			// and 9 floats start at 0 and 6. The vertex shaders in Program treat a zero normal as
			// unlit and use full diffuse.
			mPrim.createNormal();
			int num_4b = 0,offset = 0;
			for( int i=0; i<normalFlags.Count; i++ ){
				num_4b = posCounts[i];
				if( normalFlags[i] == 0 )
					mPrim.setNormal(new float[num_4b],offset);
				offset += num_4b;
			}
		}
		/// <summary>
		/// mDir must already be set, as CreateFromIni does. The texture is loaded first because
		/// setTexCoord divides by its width and height. The watcher is created last and covers the
		/// directory of the POSITION file only.
		/// </summary>
		public void createFromIni(IniFile ini){
			mIni = ini;
			mTex = Texture.CreateFromImage(UT.ReadBitmap(mDir+mIni.getString("BASIC","TEXTURE")));
			mPrim = new PrimitiveEx();
			setPosition();
			setIndices();
			setColor();
			setTexCoord();
			setNormal();
			mWatcher = new FileSystemWatcher(Path.GetDirectoryName(mDir+mIni.getString("POSITION","FILE_0")));
			mWatcher.Changed += onChanged;
			mWatcher.EnableRaisingEvents = true;
		}
		public static Model CreateFromIni(String filename){
			Model mod = null;
			mod = new Model();
			mod.mDir = Path.GetDirectoryName(filename)+"\\";
			if( mod.mDir == "\\" )
				mod.mDir = ".\\";
			mod.createFromIni(new IniFile(File.ReadAllText(filename)));
			return mod;
		}
		/// <summary>
		/// Type numbers match the mRenew indices; any other value does nothing.
		/// </summary>
		public void createBuffer(int type){
			switch( type ){
				case 0: createBufferTexCoord(); break;
				case 1: createBufferColor(); break;
				case 2: createBufferNormal(); break;
				case 3: createBufferPosition(); break;
				case 4: createBufferIndices(); break;
			}
		}
		/// <summary>
		/// Rebuilds each flagged buffer from its file and clears the flag, then re-uploads the
		/// INI's texture image into the existing texture at offset 0,0, then draws with the given
		/// attributes.
		/// </summary>
		public void draw(Attrib atr){
			for( int i=0; i<5; ++i ){
				if( mRenew[i] ){
					mRenew[i] = false;
					createBuffer(i);
				}
			}
			//texture
			if( mRenew[5] ){
				mRenew[5] = false;
				mTex.texSubImage2D(0,0,UT.ReadBitmap(mDir+mIni.getString("BASIC","TEXTURE")));
			}
			
			mPrim.draw(atr);
		}
		/// <summary>
		/// Only the primitives are merged; mTex stays this model's own.
		/// </summary>
		public void add(Model a){
			mPrim.add(a.mPrim);
		}
		/// <summary>
		/// Sets the matrix uniform at loc before each model is drawn. When mvp is null or shorter
		/// than model, the remaining models get identity; three models and two matrices leave the
		/// third at identity.
		/// </summary>
		public static void DrawLocation(Model[] model,Attrib atr,int loc,float[][] mvp){
			float[] mat;
			for( int i=0; i<model.Length; ++i ){
				mat = null;
				if( mvp == null || mvp.Length <= i )
					mat = TUGL.Identity();
				else
					mat = mvp[i];
				
				GL.UniformMatrix4fv(
					loc,
					1,
					GL.FALSE,
					mat
				);
				model[i].draw(atr);
			}
		}
		/// <summary>
		/// Builds the byte layout that createFromBin reads. Each line of a data file is one part,
		/// and the part count is the number of lines in the POSITION file, so every other file
		/// needs at least that many lines. The texture name is stored with the INI's directory in
		/// front.
		/// </summary>
		public static byte[] ToBinFromIni(String filename){
			String path = Path.GetDirectoryName(filename)+"\\";
			if( path == "\\" )
				path = ".\\";
			IniFile ini = new IniFile(File.ReadAllText(filename));
			List<byte> bin = new List<byte>();
			bin.Add(0x54);
			bin.Add(0x55);
			bin.Add(0x4D);
			bin.Add(0x20);
			bin.Add(
				0 + '0'
			);
			
			String texname = path + ini.getString("BASIC","TEXTURE");
			// The length is stored in one byte, so the UTF-8 name must stay within 255 bytes.
			bin.Add((byte)Encoding.UTF8.GetByteCount(texname));
			bin.AddRange(Encoding.UTF8.GetBytes(texname));
			
			// Stored as a byte and read back as signed, so SCALE values from -128 to 127 survive
			// the round trip.
			bin.Add((byte)ini.getInt8("BASIC","SCALE"));
			
			//float : 29
			double[][] position = UT.ToDoubleJag( UT.Split( File.ReadAllLines(path+ini.getString("POSITION","FILE_0")),'\t' ) );
			int count = position.Length;
			bin.Add((byte)count);
			bin.Add((byte)(count >> 8));
			// Each section starts with a 1 and a type byte; the comments above each section give
			// the element type written for 29, 5 and 4.
			bin.Add(1);
			bin.Add((29));
			for( int i=0; i<count; ++i ){
				// This is the vertex count of the part, so each line needs a multiple of three
				// values and at most 255 vertices.
				bin.Add(
					(byte)(position[i].Length / 3)
				);
				bin.AddRange(
					UT.GetBytes(position[i],29)
				);
			}
			double[][] normal = UT.ToDoubleJag( UT.Split( File.ReadAllLines(path+ini.getString("NORMAL","FILE_0")),'\t' ) );
			bin.Add(1);
			bin.Add((3));
			for( int i=0; i<count; ++i ){
				bin.Add(1);
				// Only the first value of each NORMAL line is kept, as its low byte, after a count
				// byte of 1; createFromBin reads it as that part's normal flag.
				bin.Add( (byte)((uint)normal[i][0] & 0xFF) );
			}
			//uint  : 5
			double[][] color = UT.ToDoubleJag( UT.Split( File.ReadAllLines(path+ini.getString("COLOR","FILE_0")),'\t' ) );
			bin.Add(1);
			bin.Add((5));
			for( int i=0; i<count; ++i ){
				bin.Add(
					(byte)(color[i].Length)
				);
				bin.AddRange(
					UT.GetBytes(color[i],5)
				);
			}
			//float : 29
			double[][] texcoord = UT.ToDoubleJag( UT.Split( File.ReadAllLines(path+ini.getString("TEXCOORD","FILE_0")),'\t' ) );
			bin.Add(1);
			bin.Add((29));
			for( int i=0; i<count; ++i ){
				// Float count, not pair count, which matches how createFromBin reads it.
				bin.Add(
					(byte)(texcoord[i].Length)
				);
				bin.AddRange(
					UT.GetBytes(texcoord[i],29)
				);
			}
			//ushort: 4
			double[] indices = UT.ToDoubleArray( File.ReadAllText(path+ini.getString("INDICES","FILE_0")).Split('\t',(char)0x0A) );
			bin.Add(1);
			bin.Add((4));
			bin.Add(
				(byte)(indices.Length)
			);
			bin.Add(
				(byte)(indices.Length >> 8)
			);
			bin.AddRange(
				UT.GetBytes(indices,4)
			);
			return bin.ToArray();
		}
		private void createBufferPosition(){
			float[] p = UT.ToFloatArray( File.ReadAllText(mDir+mIni.getString("POSITION","FILE_0")).Split('\t',(char)0x0A) );
			// Uses the same power-of-two scaling as the binary reader.
			float scale = (float)Math.Pow(2,mIni.getInt8("BASIC","SCALE"));
			for( int i=0; i<p.Length; ++i )
				p[i] *= scale;
			mPrim.createBufferPosition(p);
		}
		private void setPosition(){
			float[] p = UT.ToFloatArray( File.ReadAllText(mDir+mIni.getString("POSITION","FILE_0")).Split('\t',(char)0x0A) );
			float scale = (float)Math.Pow(2,mIni.getInt8("BASIC","SCALE"));
			for( int i=0; i<p.Length; ++i )
				p[i] *= scale;
			mPrim.setPosition(p);
		}
		private void createBufferNormal(){
			ushort[] nmlbuf = UT.ToUShortArray( File.ReadAllText(mDir+mIni.getString("NORMAL","FILE_0")).Split('\t',(char)0x0A) );
			string[] posStr = File.ReadAllLines(mDir+mIni.getString("POSITION","FILE_0"));
			mPrim.createNormal();
			int offset = 0;
			// Expects one value per part in the NORMAL file; the float count of part i is the
			// number of values on line i of the POSITION file. offset advances in bytes (floats
			// times 4), whereas setNormal below advances in floats.
			for( int i=0; i<nmlbuf.Length; ++i ){
				int num = posStr[i].Split('\t').Length;
				if( nmlbuf[i] == 0 )
					mPrim.bufferSubNormal(
						(ulong)offset,
						new float[num]
					);
				offset += num << 2;
			}
		}
		/// <summary>
		/// Walks the parts the same way as createBufferNormal, but writes into the primitive's
		/// arrays using float offsets.
		/// </summary>
		private void setNormal(){
			ushort[] nmlbuf = UT.ToUShortArray( File.ReadAllText(mDir+mIni.getString("NORMAL","FILE_0")).Split('\t',(char)0x0A) );
			string[] posStr = File.ReadAllLines(mDir+mIni.getString("POSITION","FILE_0"));
			mPrim.createNormal();
			int p = 0;
			for( int i=0; i<nmlbuf.Length; ++i ){
				int num = posStr[i].Split('\t').Length;
				if( nmlbuf[i] == 0 )
					mPrim.setNormal(
						new float[num],
						p
					);
				p += num;
			}
		}
		
		private void createBufferColor(){
			uint[] c = UT.ToUIntArray( File.ReadAllText(mDir+mIni.getString("COLOR","FILE_0")).Split('\t',(char)0x0A) );
			mPrim.createBufferColor(c);
		}
		private void setColor(){
			uint[] c = UT.ToUIntArray( File.ReadAllText(mDir+mIni.getString("COLOR","FILE_0")).Split('\t',(char)0x0A) );
			mPrim.setColor(c);
		}
		
		private void createBufferTexCoord(){
			float[] t = UT.ToFloatArray( File.ReadAllText(mDir+mIni.getString("TEXCOORD","FILE_0")).Split('\t',(char)0x0A) );
			// Pixel coordinates become 0 to 1 by dividing by the current texture size; no atlas
			// offset is applied on this path.
			for( int i=0; i<t.Length; i+=2 ){
				t[i+0] /= (float)mTex.mWidth;
				t[i+1] /= (float)mTex.mHeight;
			}
			mPrim.createBufferTexCoord(t);
		}
		private void setTexCoord(){
			float[] t = UT.ToFloatArray( File.ReadAllText(mDir+mIni.getString("TEXCOORD","FILE_0")).Split('\t',(char)0x0A) );
			for( int i=0; i<t.Length; i+=2 ){
				t[i+0] /= (float)mTex.mWidth;
				t[i+1] /= (float)mTex.mHeight;
			}
			mPrim.setTexCoord(t);
		}
		
		private void createBufferIndices(){
			ushort[] i = UT.ToUShortArray( File.ReadAllText(mDir+mIni.getString("INDICES","FILE_0")).Split('\t',(char)0x0A) );
			mPrim.createBufferIndices(i);
		}
		private void setIndices(){
			ushort[] i = UT.ToUShortArray( File.ReadAllText(mDir+mIni.getString("INDICES","FILE_0")).Split('\t',(char)0x0A) );
			mPrim.setIndices(i);
		}
	}
}
