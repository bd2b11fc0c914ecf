/*
 * Turns MML text into mono PCM samples and can wrap them as a WAV file. ToData parses each part
 * into 16-bit words. The low byte of a word is a note number or command code, and the high byte is
 * a length or parameter. GetDataB then steps all parts together, one output sample per pass: it
 * applies commands, mixes waveform, volume envelope and pitch envelope, and clamps the sum. The
 * constructor writes a 44-byte RIFF header, appends these samples and patches the two size fields.
 * Within one conversion the waveform and envelope tables and the tempo are shared by every part.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace IxtaDor {
public partial class TUMML {

    /* 音楽プログラム */

    // グローバル変数

    // BGMの基準テンポ
    static int TEMPO = 120;
    static int CHANNEL = 1;

    // マクロ
    static byte MC_R = 0xff;
    /// <summary>
    /// The codes from MC_DT (0xf2) up are commands in a word's low byte; anything below MC_DT is a
    /// note number, which GetDataB and ChangeTempo test with "&lt; MC_DT".
    /// </summary>
    static byte MC_T = 0xfe;
    static byte MC_ATM = 0xfd;
    static byte MC_V = 0xfc;
    static byte MC_S = 0xfb;
    static byte MC_ML = 0xfa;
    static byte MC_MH = 0xf9;
    static byte MC_AND = 0xf8;
    static byte MC_H = 0xf7;
    static byte MC_NL = 0xf6;
    static byte MC_NH = 0xf5;
    static byte MC_HAT = 0xf4;
    static byte MC_T2 = 0xf3;
    static byte MC_DT = 0xf2;

    // ドレミファソラシの音程（半音の数）
    static int[] PITCH = { 9, 11, 0, 2, 4, 5, 7 };

    // 元周波数
    static double[] POWER = null;
    // サンプリングレート
    public static int SAMPLE_SEC = 44100;
    // ビット/サンプル
    public static int BIT_SAMPLE = 16;

    // 音楽データのバッファ
    List<byte> mBuf;

    // WAVEデータ生成
    public TUMML(string[] sa) {
        // RIFFヘッダー
        mBuf = new List<byte>();
        // Bytes 0 to 43 form a fixed 44-byte PCM header; the RIFF size at offset 4 and the data
        // size at offset 40 start as zero and are patched once the samples are appended.
        mBuf.Add(0x52); // R
        mBuf.Add(0x49); // I
        mBuf.Add(0x46); // F
        mBuf.Add(0x46); // F
        mBuf.Add(0x00); // ファイルサイズ - 8
        mBuf.Add(0x00);
        mBuf.Add(0x00);
        mBuf.Add(0x00);

        // WAVEヘッダー
        mBuf.Add(0x57); // W
        mBuf.Add(0x41); // A
        mBuf.Add(0x56); // V
        mBuf.Add(0x45); // E
        mBuf.Add(0x66); // f
        mBuf.Add(0x6d); // m
        mBuf.Add(0x74); // t
        mBuf.Add(0x20);
        mBuf.Add(0x10); // fmt のサイズ
        mBuf.Add(0x00);
        mBuf.Add(0x00);
        mBuf.Add(0x00);
        mBuf.Add(0x01);
        mBuf.Add(0x00);
        mBuf.Add(0x01); // モノラル
        mBuf.Add(0x00);
        // The sample rate is stored little-endian from its low three bytes, with a zero fourth
        // byte.
        mBuf.Add((byte)SAMPLE_SEC);
        mBuf.Add((byte)(SAMPLE_SEC >> 8));
        mBuf.Add((byte)(SAMPLE_SEC >> 16));
        mBuf.Add(0x00);

        // バイト/秒
        uint t;
        // For mono the byte rate is 44100 * 16 / 8 = 88200, and the block size is one sample of
        // BIT_SAMPLE / 8 bytes.
        int bps = SAMPLE_SEC * BIT_SAMPLE / 8;
        mBuf.Add((byte)bps);
        mBuf.Add((byte)(bps >> 8));
        mBuf.Add((byte)(bps >> 16));
        mBuf.Add(0x00);
        mBuf.Add((byte)(BIT_SAMPLE / 8)); // ブロックサイズ
        mBuf.Add(0x00);
        mBuf.Add((byte)BIT_SAMPLE); // サンプルサイズ
        mBuf.Add(0x00);

        // サンプル情報
        mBuf.Add(0x64); // d
        mBuf.Add(0x61); // a
        mBuf.Add(0x74); // t
        mBuf.Add(0x61); // a
        mBuf.Add(0x00); // サンプルサイズ
        mBuf.Add(0x00);
        mBuf.Add(0x00);
        mBuf.Add(0x00);

        // 各パート
        mBuf.AddRange(GetData(sa));

        // ファイルサイズの反映
        t = (uint)(mBuf.Count - 8);
        // The RIFF size leaves out the 8-byte tag and size field and is stored little-endian one
        // byte at a time.
        mBuf[4] = (byte)t; t >>= 8;
        mBuf[5] = (byte)t; t >>= 8;
        mBuf[6] = (byte)t; t >>= 8;
        mBuf[7] = (byte)t;

        // サンプルサイズの反映
        t = (uint)(mBuf.Count - 44);
        // The data size covers everything after the 44-byte header.
        mBuf[40] = (byte)t; t >>= 8;
        mBuf[41] = (byte)t; t >>= 8;
        mBuf[42] = (byte)t; t >>= 8;
        mBuf[43] = (byte)t;

    }

    /// <summary>
    /// Fills POWER once: entry i is the phase step, in waveform cycles per output sample, for note
    /// number i. The +3 and /512 place 440 Hz at note 105, which ToData produces for A in octave 4:
    /// 440 * 2^(108/12) / 512 = 440, so POWER[105] = 440 / 44100. Later calls reuse the table, so
    /// it keeps the SAMPLE_SEC in force at the first call.
    /// </summary>
    public static void CheckPower() {
        if( POWER != null ) return;
        POWER = new double[ 255 ];
        for( int i = 0; i < 255; i++ ) {
            POWER[i] = 440 * Math.Pow( 2, (i+3)/12.0 ) / 512 / SAMPLE_SEC;
        }
    }

    // MMLに使用する波形
    public static Dictionary<int, byte[]> GetFormA() {
        // Waveform tables are keyed by the @ number and centred on 0x80, since GetDataB subtracts
        // 0x80 and divides by 128; any length works because playback scales the phase by the table
        // length.
        Dictionary<int, byte[]> hf = new Dictionary<int, byte[]>();
        byte[] f0 = { 0xFF, 0x01 };
        hf[ 0 ] = f0;
        byte[] f1 = { 0xff, 0x01, 0x01, 0x01 }; // 1:8
        hf[ 1 ] = f1;
        byte[] f2 = { 0xFF, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01 }; // 1:16
        hf[ 2 ] = f2;
        byte[] f3 = { 0xFF, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01 }; // 1:32
        hf[ 3 ] = f3;
        byte[] f4 = { 0xff, 0xf0, 0xe0, 0xd0, 0xc0, 0xb0, 0xa0, 0x90, 0x80, 0x70, 0x60, 0x50, 0x40, 0x30, 0x20, 0x10, 0x01, 0x10, 0x20, 0x30, 0x40, 0x50, 0x60, 0x70, 0x80, 0x90, 0xa0, 0xb0, 0xc0, 0xd0, 0xe0, 0xf0 };
        hf[ 4 ] = f4;
        byte[] f5 = { 0x01, 0x08, 0x10, 0x18, 0x20, 0x28, 0x30, 0x38, 0x40, 0x48,  0x50, 0x58, 0x60, 0x68, 0x70, 0x78, 0x80, 0x88, 0x90, 0x98, 0xa0, 0xa8, 0xb0, 0xb8, 0xc0, 0xc8, 0xd0, 0xd8, 0xe0, 0xe8, 0xf0, 0xf8, 0xff } ;
        hf[ 5 ] = f5;
        byte[] f8={0xff,0x01,0x01,0x01,0xff,0x01,0xff,0xff,0xff,0x01,0xff,0x01,0xff,0x01,0x01,0xff,0x01,0x01,0x01,0xff,0xff,
			0x01,0x01,0xff,0x01,0xff,0xff,0x01,0xff,0xff,0x01,0xff,0x01,0x01,0xff,0xff,0x01,0x01,0xff,0x01,0x01,0x01,0xff,0x01,0x01,0xff,0x01,
			0xff,0x01,0xff}; // ノイズ
        hf[ 8 ] = f8;
        return hf;
    }
    // MMLに使用する音量変化の波形
    public static Dictionary<int, byte[]> GetShape() {
        // Volume envelopes are read as pairs: GetDataB fades linearly from each even entry to the
        // odd one after it, and 0x80 means full volume (value / 128).
        Dictionary<int, byte[]> hs = new Dictionary<int, byte[]>();
        byte[] s0 = { 0x80, 0x80 };
        hs[ 0 ] = s0;
        byte[] s1 = { 0x80, 0x00, 0x00, 0x00, 0x00, 0x00 };
        hs[ 1 ] = s1;
        byte[] s2 = { 0x80, 0x40, 0x40, 0x80 };
        hs[ 2 ] = s2;
        return hs;
    }
    // MMLに使用する音程変化のエンベロープ波形
    public static Dictionary<int, byte[]> GetHenvelope() {
        // Pitch envelopes are read in pairs like the volume ones; 0x80 leaves the pitch as is, and
        // each step from it scales the frequency by 1/128, so 0x7f raises it slightly and 0x81
        // lowers it.
        Dictionary<int, byte[]> he = new Dictionary<int, byte[]>();
        byte[] e0 = { 0x80, 0x80 };
        he[ 0 ] = e0;
        byte[] e1 = { 0x7f, 0x7f };
        he[ 1 ] = e1;
        byte[] e2 = { 0x81, 0x81 };
        he[ 2 ] = e2;
        byte[] e3 = { 0x82, 0x7c, 0x7c, 0x82 };
        he[ 3 ] = e3;
        byte[] e4 = { 0x80, 0x80 ,0x80 ,0x80 ,0x80 ,0x80 ,0x80 ,0x80 ,0x7c ,0x82 ,0x82 ,0x7c };
        he[ 4 ] = e4;
        return he;
    }
    /// <summary>
    /// Parts are separated by commas; volume is a multiplier over 256, so 256 leaves part volumes
    /// unchanged.
    /// </summary>
    public static byte[] GetDataT( string sa, int volume ) {
        string[] smml = sa.Split(',');
        return GetData( smml, volume );
    }
    public static byte[] GetDataT( string sa ) {
        return GetDataT( sa, 256 );
    }
    // MMLからバイナリに変換
    public static byte[] GetData( string[] sa, int volume ) {
        // ToData may add or replace entries in these tables through @F, @S and @H. Every part is
        // parsed before synthesis starts, so a definition in any part holds for all parts, and the
        // last one for a key wins.
        Dictionary<int, byte[]> form = GetFormA();
        Dictionary<int, byte[]> shape = GetShape();
        Dictionary<int, byte[]> henvelope = GetHenvelope();
        int l = sa.Length;
        ushort[][] pa = new ushort[l][];
        for( int i = 0; i < l; i++ ) {
            pa[i] = ToData( sa[i], form, shape, henvelope );
        }
        return GetDataB( pa, volume, form, shape, henvelope );
    }
    public static byte[] GetData( string[] sa ) {
        return GetData( sa, 256 );
    }
    /// <summary>
    /// Renders all parts until every part's pointer has passed its last word. Each pass first lets
    /// every part consume its pending commands and set up the length of its next note. It then sums
    /// each part's contribution and writes the sum as one 8-bit or 16-bit sample.
    /// </summary>
    public static byte[] GetDataB( ushort[][] pa, int volume, Dictionary<int, byte[]> form, Dictionary<int, byte[]> shape, Dictionary<int, byte[]> henvelope ) {	
        List<byte> ls = new List<byte>();
        int l = pa.Length;
        int bgmTempo = TEMPO;
        // formNo is the part amplitude; 0x2000 equals what V8 sets (8 * 8 * 0x80).
        int[] formNo = new int[ l ]; for( int i = 0; i < l; i++ ) formNo[ i ] = 0x2000;
        int[] waveNo = new int[ l ];
        int[] henvNo = new int[ l ];
        int[] henvCnt = new int[ l ];
        int[] shapeNo = new int[ l ];
        int[] hlfNo = new int[ l ];
        int[] hlfCnt = new int[ l ];
        int[] shapeCnt = new int[ l ];
        int[] ptr = new int[ l ];
        int[] len = new int[ l ];
        int[] conLen = new int[ l ];
        // xor and xorR are the volume and pitch envelope rates set by M and N; 0xff gives segments
        // of 0xff * 4 = 1020 samples.
        int[] xor = new int[ l ];
        int[] xorR = new int[ l ];
        int[] tra = new int[ l ];
        int tr=0;
        double[] n = new double[ l ];
        double[] speed = new double[ l ];
        sbyte[] over = new sbyte[ l ];
        CheckPower();
        for( int i = 0; i < l; i++ ) { xor[ i ] = 0xff; xorR[ i ] = 0xff; };

        while( true ) {
            tr = 0;
            for( int i = 0; i < l; i++ ) {
                // 全ての波形演算を終了する条件
                if( ptr[i] >= pa[i].Length ) {
                    // tr counts finished parts, and the render stops when it reaches the part
                    // count.
                    tr++; continue;
                }
                // ヘッダー文字の分岐
                int f = pa[i][ptr[i]] & 0xFF;
                int s = pa[i][ptr[i]] >> 8;
                if( f == MC_T ) {
                    bgmTempo = s;
                    // A command takes no time: the pointer advances and i-- makes the same part be
                    // examined again, so a run of commands is all applied before this sample.
                    ptr[i]++; i--; continue;
                }
                if( f == MC_T2 ) {
                    // T sets the low byte and T2 ORs in the high byte, in the order ToData emits
                    // them: T300 arrives as 0x2C then 0x01, giving 0x12C = 300.
                    bgmTempo = bgmTempo | (s << 8);
                    ptr[i]++; i--; continue;
                }
                if( f == MC_ATM ) {
                    waveNo[i] = s;
                    ptr[i]++; i--; continue;
                }
                if( f == MC_V ) {
                    // @V k reaches here as k and V k as k * 8, so formNo is k * 128 or k * 1024.
                    formNo[i] = s * 0x80;
                    ptr[i]++; i--; continue;
                }
                if( f == MC_DT ) {
                    // The parameter byte is read back as signed, so @D-64, stored as 192, becomes
                    // -64.
                    over[i] = (sbyte)s;
                    ptr[i]++; i--; continue;
                }
                if( f == MC_S ) {
                    shapeNo[i] = s;
                    ptr[i]++; i--; continue;
                }
                if( f == MC_MH ) {
                    xor[i] = xor[i] | (s << 8);
                    ptr[i]++; i--; continue;
                }
                if( f == MC_ML ) {
                    // ML replaces the rate with the low byte and MH then ORs in the high byte, the
                    // same split as T and T2.
                    xor[i] = s;
                    ptr[i]++; i--; continue;
                }
                if( f == MC_H ) {
                    henvNo[i] = s;
                    ptr[i]++; i--; continue;
                }
                if( f == MC_NH ) {
                    xorR[i] = xorR[i] | (s << 8);
                    ptr[i]++; i--; continue;
                }
                if( f == MC_NL ) {
                    xorR[i] = s;
                    ptr[i]++; i--; continue;
                }
                if( f == MC_AND ) {
					// & and ^ words carry no length; their effect is taken from the note before
					// them when that note starts.
					ptr[i]++; i--; continue;
                }
                if( f == MC_HAT ) {
					ptr[i]++; i--; continue;
                }
                

                // A new note or rest starts; its length is summed over any 0xff continuation words
                // from AddLen, so 300 is read as 255 + 45.
                if( len[i] == 0 ) {
                    int lenChar = pa[i][ptr[i]]>>8;
                    while( lenChar==0xff) { len[i] += lenChar; ptr[i]++; lenChar = pa[i][ptr[i]]>>8; }
                    len[i] = len[i] + lenChar;

                    // Units are 1/192 of a whole note. The factor evaluates left to right in
                    // integers: at 44100 and tempo 120, 1323000 / 24 / 120 = 459 samples per unit,
                    // so a quarter note (48) lasts 22032 samples, about 0.5 s.
                    len[i] = len[i] * (SAMPLE_SEC * 30/24 / bgmTempo);
                    conLen[i] = len[i];
                    
                    // tra becomes 1 when the note is followed by & and then a note, or 2 for ^ and
                    // a note; a rest after the join does not count, since MC_R is not below MC_DT.
                    int ot = tra[i]; 
                    tra[i] = 0;
                    // &に対応した減衰・減衰ゼロ箇所への繋ぎ
                    if(ptr[i]+2<pa[i].Length&&(pa[i][ptr[i]+1]&0xff)==MC_AND&&(pa[i][ptr[i]+2]&0xff)<MC_DT) tra[i] = 1;
                    // ^に対応した連結
                    if(ptr[i]+2<pa[i].Length&&(pa[i][ptr[i]+1]&0xff)==MC_HAT&&(pa[i][ptr[i]+2]&0xff)<MC_DT) tra[i] = 2;
                    // A note reached through ^ and not joined onward is skipped, because the glide
                    // into it has already played; its pointer moves on and the part is examined
                    // again.
                    if(tra[i] == 0 && ot == 2) {
                        len[i] = 0;
                        conLen[i] = 0;
                        ptr[i]++; i--; continue;
                    }
                }
            }
              
            if (tr == l ) {
                break;
            }
            // 波形演算
            double ps = 0;
            for ( int i = 0; i < l; i++){
			       // The volume envelope advances every sample for every part, even during rests
			       // and after the part ends. A segment lasts xor * 4 samples, over which qq moves
			       // linearly from the even entry to the odd one, divided by 128.
			       int shapeCnstep = xor[i] <<2;
				   float qq = (float)(((double)shape[shapeNo[i]][shapeCnt[i]|0]*(shapeCnstep - hlfCnt[i])+(double)shape[shapeNo[i]][shapeCnt[i]|1]*hlfCnt[i])/ (float)shapeCnstep / 128);

				 hlfCnt[i]++; if(hlfCnt[i] == shapeCnstep) {
						hlfCnt[i] = 0;
						shapeCnt[i]+=2;
						// Past the end the index steps back two pairs, so the last two pairs
						// repeat; a one-pair table stays put: 0, then 2 - 4 = -2, clamped to 0.
						if(shape[shapeNo[i]].Length <= shapeCnt[i] ){
							shapeCnt[i]-=4;
							if(shapeCnt[i]<0) {shapeCnt[i]=0;}
						}
			       }
			       if(pa[i].Length <= ptr[i]) continue;
			       int c = pa[i][ptr[i]]&0xff; // 現在の音階
			       if( c == MC_AND ) {
				       ptr[i]++;
			           continue;
			       }
			       if( c == MC_HAT ) {
				       ptr[i]++;
			   	       continue;
			       }
			       if( c != MC_R ) {
			       int mh = waveNo[i]; // 波形の種類
				   // Pitch is recomputed only at note start (n is 0) or when the phase passes a
				   // full cycle; n-- keeps the phase in [0,1), and speed stays fixed within a
				   // cycle.
				   if( n[i] == 0 || n[i] >= 1 ) {
					  if( n[i] >= 1 ) n[i]--;
					  double p = POWER[c]; // 周波数
					  // Detune moves the step toward the next or previous semitone by over/128 of
					  // the gap, so over = -64 lands halfway to POWER[c-1].
					  if( over[i] > 0 ) p = p + (POWER[c+1]-p)*over[i]/128;
					  if( over[i] < 0 ) p = p - (POWER[c-1]-p)*over[i]/128;
					  // A joined note glides toward the note after the join as len counts down;
					  // with conLen 100 and len 25 the step is 0.25 * POWER[c] + 0.75 *
					  // POWER[next]. This replaces any detune.
					  if( tra[i] != 0 ) p = (POWER[c]*len[i] + POWER[pa[i][ptr[i]+2]&0xff]*(conLen[i]-len[i]))/conLen[i];
					  speed[i] = p;
                      // henvLen is counted in waveform cycles. At p cycles per sample, a segment
                      // therefore lasts xorR * 4 samples whatever the pitch, matching the volume
                      // envelope's timing.
                      double henvLen = xorR[i]*4*p;
                      // m interpolates within the pair and rounds to nearest; speed is then scaled
                      // by 1 + (128 - m) / 128.
                      int m = (int)((henvelope[henvNo[i]][hlfNo[i]]*(henvLen - henvCnt[i]) + (double)henvelope[henvNo[i]][hlfNo[i]|1]*henvCnt[i])/henvLen+0.5);
                      speed[i] = speed[i]*(1+(128-m)/128.0);
					  // The overshoot past henvLen carries into the next segment, and wrapping
					  // past the end repeats the last two pairs as the volume envelope does.
					  henvCnt[i]++; if(henvCnt[i] >= henvLen){
						   henvCnt[i]=(int)(henvCnt[i] - henvLen);
						   hlfNo[i] += 2;
						   if(henvelope[henvNo[i]].Length <= hlfNo[i] ){
							   hlfNo[i] -= 4;
							   if( hlfNo[i] < 0 ) { hlfNo[i] = 0; }
						   }
					   }
				    }
			       // The phase picks the table entry, so n = 0.5 on a 32-entry table reads entry
			       // 16.
			       int ms = (int)(n[i] * form[mh].Length) % form[mh].Length; // 波形の位置
				   n[i] += speed[i];
                   // Each part adds (sample - 0x80) / 128 * amplitude * volume / 256 * envelope;
                   // at the defaults the peak is 127/128 * 8192 = 8128.
                   ps = ps + ( form[mh][ms] - 0x80)/128.0 * formNo[i] * volume/256.0 * qq;
			       }
			       int len1 = len[i] - 1;
			       len[i] = len1;
			       // At the end of a note or rest the pointer moves on; unless the note is joined,
			       // the phase and both envelopes restart for the next note.
			       if( len1 == 0 ) {
				       ptr[i]++;
				       if( tra[i] == 0 ){
					       shapeCnt[i] = 0;
					       hlfCnt[i] = 0;
					       n[i] = 0;
					       henvCnt[i] = 0;
					       hlfNo[i] = 0;
						}
			       }
            }
            if( ps > 32767 ) ps = 32767;
            if( ps < -32767 ) ps = -32767;
            // 8-bit output is unsigned and centred on 128; 16-bit output is signed little-endian.
            if(BIT_SAMPLE==8){ 
            	ls.Add((byte)((uint)(ps/256+128)&0xff));
            }else{
            	int p = (int)ps;
            	ls.Add((byte)p); 
            	ls.Add((byte)(p>>8)); 
            }

        }
        return ls.ToArray();
    }

    /// <summary>
    /// Builds fresh default tables, so definitions made while parsing with other tables are not
    /// present here.
    /// </summary>
    public static byte[] GetDataB( ushort[][] pa, int volume ) {
        Dictionary<int, byte[]> form = GetFormA();
        Dictionary<int, byte[]> shape = GetShape();
        Dictionary<int, byte[]> henvelope = GetHenvelope();
        return GetDataB( pa, volume, form, shape, henvelope );
    }
    public static byte[] GetDataB( ushort[][] pa ) {
        return GetDataB( pa, 256 );
    }

    // バイナリからバイナリに変換
    public static byte[] GetDataBM( byte[] bm ) {
        // Reads packed data: one byte with the part count, then for each part a 16-bit
        // little-endian byte length and that many bytes as little-endian words. The result is
        // rendered with default tables and volume.
        int i, j, v;
        int p = 0;
        ushort[][] pa;
        byte l = bm[p];
        p++;
        pa = new ushort[ l ][];
        for( i = 0; i < l; i++ ) {
            v = bm[ p ];  p++;
            v |= bm[ p ] << 8; p++;
            // The stored length is in bytes, so 0x0010 gives 8 words.
            v>>=1;
            pa[ i ] = new ushort[ v ];
            for( j = 0; j < v; j++ ) {
                pa[ i ][ j ] = bm[ p ]; p++;
                pa[ i ][ j ] |= (ushort)(bm[ p ] << 8); p++;
            }
        }
        return GetDataB( pa );
            
    }

    // 文字数を数える
    public static int GetLen(string s,int len) {
        // Returns a length in 1/192 whole-note units: a number n gives 192/n, otherwise the
        // default. Each dot adds half the previous addition, so 8. is 24 + 12 = 36 and 4.. is 48 +
        // 24 + 12 = 84. The caller's string is not advanced; the digits and dots then pass through
        // ToData's loop, where no command matches them.
        int length=len;
        int num = NumberOfDigits( s );
        if( num > 0) {
           int len1 = int.Parse(s.Substring(0,num));
           length=192/len1;
           s=s.Substring(num);
        }
        int ds=length;
        while( s.Length>0 && s[0]=='.') {
            ds = ds >> 1;
            length = length + ds;
            s = s.Substring(1);
        }
        while( s.Length>0 && (s[0]==' '||s[0]=='\t')) s = s.Substring(1);

        return length;
    }
    // 波形編集の数値を取り込む
    public static string GetParam( string s, Dictionary<int, byte[]> prm) {
        // Parses a definition such as F3={10,20,30} after the @. The letter is skipped, the number
        // becomes the key, and numbers inside the braces are collected while other characters are
        // skipped. Without = or {, nothing is stored. The returned text still starts with the
        // closing brace, which ToData then reads as a tuplet end, resetting tup.
        s = s.Substring(1);
        int num = NumberOfDigits( s );
        if( num == 0 ) return s;
        byte w = byte.Parse( s.Substring(0,num) );
        int i = int.Parse(s.Substring(0,num));
        s = s.Substring(num);
        if( s[0] == '=' ) {
            s = s.Substring(1);
        }
        else {
            return s;
        }
        if( s[0] == '{' ) {
            s = s.Substring(1);
        }
        else {
            return s;
        }
        var l = new List<byte>();
        while( s[0] != '}' ) {
            var k = NumberOfDigits( s );
            if( k > 0 ) {
                l.Add(byte.Parse(s.Substring(0,k)));
                s = s.Substring(k);
            } else {
                s = s.Substring(1);
            }
        }
        prm[ w ] = l.ToArray();
        return s;
    }
    public static int NumberOfDigits( string s ) 
    {
        // Counts the leading run of digits and minus signs, so "-12a" gives 3 and "a1" gives 0.
        int c = 0;
        for(int i = 0; i<s.Length; i++) {
            if( s[i]=='-' || ( s[i] >= '0' && s[i] <= '9' ) ) {
                c++;
                continue;
            }
            break;
        }
        return c;
    }
    // 音長を上位バイトに入れる。255以上は長さ0xFFのワードを255ごとに並べ、残りを最後のワードに
    static void AddLen( List<ushort> data, int code, int l ) {
        // For example 300 becomes one word with length 0xff and one with 45, and 255 becomes 0xff
        // followed by a zero-length word, which GetDataB sums back to 255.
        for( ; l >= 0xff; l -= 0xff ) data.Add((ushort)(code|0xff<<8));
        data.Add((ushort)(code|l<<8));
    }
    // MMLからバイナリデータに変換
    public static ushort[] ToData( string mml, Dictionary<int, byte[]> form, Dictionary<int, byte[]> shape, Dictionary<int, byte[]> henvelope ) {
        // Parses one part one command character at a time, uppercased first. Octave e, default
        // length len (48, a quarter note) and tuplet length tup persist across commands.
        string s = null;
        var data = new List<ushort>();
        s = mml.ToUpper();
        sbyte c; int e = 4; int len = 48; int tup = 0;

        while(s.Length>0) {
            c = (sbyte)s[0];
            s = s.Substring(1);
            if( c == '@' ) {
                if( s[0] == 'D' ) {
                    s = s.Substring(1);
                    int len3 = NumberOfDigits( s );
                    if( len3 > 0 ) {
                        int v = int.Parse(s.Substring(0,len3));
                        // The value is kept as a byte, so a negative detune is stored as its
                        // two's-complement byte: -64 becomes 192.
                        v = (byte)v;
                        s = s.Substring(len3);
                        data.Add((ushort)(v<<8|MC_DT));
                    }
                    continue;
                }
                if( s[0]=='F' ) { // @F0={}
                    s = GetParam( s, form );
                    continue;
                }
                if( s[0]=='S' ) { // @S0={}
                    s = GetParam( s , shape);
                    continue;
                }
                if( s[0]=='H' ) { // @H0={}
                    s = GetParam( s, henvelope );
                    continue;
                }
                if( s[0]=='V' ) {
                    s = s.Substring(1);
                    int len3 = NumberOfDigits( s );
                    if( len3 > 0 ) {
                        int v = int.Parse(s.Substring(0,len3));
                        s = s.Substring(len3);
                        // @V k stores k itself; plain V multiplies by 8 first.
                        data.Add((ushort)(v<<8|MC_V));
                    }
                    continue;
                }

                // @ followed by a plain number selects the waveform table with that key.
                int len2 = NumberOfDigits( s );
                if( len2 > 0 ) {
                    int v = int.Parse(s.Substring(0,len2));
                    s = s.Substring(len2);
                    data.Add( (ushort)(v<<8|MC_ATM));
                }
            }
            // > and < step the octave within -4 to 9; O sets it from a single digit.
            if( c == '>' && e<9 ) e++;
            if( c == '<' && e>-4 ) e--;
            if( c >= 'A' && c <= 'G' ) {
                int f = PITCH[c-'A']; // 半音
                if( s.Length>0 ) {
                    if( s[0]=='-' ) { f--; s = s.Substring(1);
                    } else if( s[0]=='+' || s[0]=='#' ) { 
                    f++; s = s.Substring(1); }
                }
                // The note number is (octave + 4) * 12 + semitone, so A in octave 4 is 8 * 12 + 9
                // = 105. Inside braces the tuplet length replaces the note's own length.
                AddLen(data, (e+4)*12+f, tup > 0 ? tup : GetLen(s,len));
            }
            if( c == 'H' ) { // Hk 音程エンベロープの選択
                int len2 = NumberOfDigits( s );
                if( len2 > 0 ) {
                    int v = int.Parse(s.Substring(0,len2));
                    s = s.Substring(len2);
                    data.Add((ushort)(v<<8|MC_H));
                }
            }
            if( c == 'L' ) { // Lk L16等で長さ設定
                int len2 = NumberOfDigits( s );
                if( len2 > 0 ) {
                    int v = int.Parse(s.Substring(0,len2));
                    s = s.Substring(len2);
                    len = 192 / v;
                }
            }
            if( c == 'M' ) { // Mk 音量変化の速さ
                int len2 = NumberOfDigits( s );
                if( len2 > 0 ) {
                    int v = int.Parse(s.Substring(0,len2));
                    s = s.Substring(len2);
                    // The value is split into a low-byte ML word and a high-byte MH word, which
                    // GetDataB rebuilds; M300 is sent as 0x2C and 0x01.
                    data.Add((ushort)((v&0xff)<<8|MC_ML));
                    data.Add((ushort)(v>>8<<8|MC_MH));
                }
            }
            if( c == 'N' ) { // Nk 音程エンベロープの速さ
                int len2 = NumberOfDigits( s );
                if( len2 > 0 ) {
                    int v = int.Parse(s.Substring(0,len2));
                    s = s.Substring(len2);
                    // Split the same way as M.
                    data.Add((ushort)((v&0xff)<<8|MC_NL));
                    data.Add((ushort)(v>>8<<8|MC_NH));
                }
            }
            if( c == 'O' ) {
                // Subtracting 48 ('0') turns the digit character into the octave.
                e = s[0]-48;
                s = s.Substring(1);
            }
            if( c == 'R' ) {
                AddLen(data, MC_R, GetLen(s,len));
            }
            if( c == 'S' ) { // Sk 音量変化の波形
                int len2 = NumberOfDigits( s );
                if( len2 > 0 ) {
                    int v = int.Parse(s.Substring(0,len2));
                    s = s.Substring(len2);
                    data.Add((ushort)(v<<8|MC_S));
                }
            }
            if( c == 'T' ) { // Tk テンポ
                int len2 = NumberOfDigits( s );
                if( len2 > 0 ) {
                    int v = int.Parse(s.Substring(0,len2));
                    s = s.Substring(len2);
                    // Split like M; GetDataB joins the two into the tempo shared by all parts.
                    data.Add((ushort)((v&0xff)<<8|MC_T));
                    data.Add((ushort)(v>>8<<8|MC_T2));
                }
            }
            if( c == 'V' ) { // Vk 音量
                int len2 = NumberOfDigits( s );
                if( len2 > 0 ) {
                    int v = int.Parse(s.Substring(0,len2));
                    s = s.Substring(len2);
                    // V k stores k * 8, which GetDataB turns into k * 1024, so V8 equals the
                    // 0x2000 default.
                    data.Add( (ushort)(v*8<<8|MC_V));
                }
            }
            if( c == '{' ) { // {xxx}n 連符。n分音符の長さを中の音符で等分する
                // The number after the closing brace sets the total length, divided among the A to
                // G letters inside; {CDE}4 gives 48 / 3 = 16 units per note, as an integer
                // quotient.
                int k = s.IndexOf('}'), cnt = 0;
                foreach( char x in s.Substring(0,k) ) if( x >= 'A' && x <= 'G' ) cnt++;
                tup = GetLen(s.Substring(k+1),len)/cnt;
            }
            if( c == '}' ) tup = 0;
            if( c == '&' ) { // &により次の音へ繋ぐ
                // Join markers carry a zero parameter byte; GetDataB looks two words ahead of a
                // note for them.
                data.Add( (ushort)( MC_AND ));
            }
            if( c == '^' ) { // ^により次の音へ繋ぐ
                data.Add( (ushort)( MC_HAT ));
            }
        }
        return data.ToArray();
    }

    /// <summary>
    /// The tables are created for this call, so definitions made while parsing are not returned.
    /// </summary>
    public static ushort[] ToData( string mml ) {
        return ToData( mml, GetFormA(), GetShape(), GetHenvelope() );
    }
 
    // tempoコマンドによりMMLのデータを改変する。BGMのテンポに対してのパートのテンポの比率で音源データが変化してしまうことに対する対策。
    public static byte[] ChangeTempo( ushort tempo, byte[] src ) {
        // Rewrites packed data in the GetDataBM layout to a new tempo, in place. The first pass
        // records each part's tempo from its T and T2 bytes and overwrites them with the new
        // value. The second pass scales note and rest length bytes by new tempo over old, so
        // durations stay the same. The array passed in is changed and also returned.
        int i, j;
        ushort start=0;
        ushort tempoLen;
        
        byte len = src[0];
        ushort[] partStart = new ushort[len];
        int p=1;
        for(i=0;i<len;i++){
            tempoLen = src[p];p++; tempoLen += (ushort)(src[p]<<8);p++;
            for(j=0;j<tempoLen;j+=2){
                // Words are byte pairs, with the code first and the parameter after it; start is
                // not reset per part, so a part without tempo words inherits the last tempo found.
                if(src[p+j]==MC_T){ partStart[i] = start = src[p+j+1];}
                if(src[p+j]==MC_T2){ partStart[i] = start = (ushort)(start | (ushort)(src[p+j+1]<<8));}
            }
            if(start!=0){
                for(j=0;j<tempoLen;j+=2){
                    if(src[p+j]==MC_T){ src[p+j+1] = (byte)tempo;}
                    if(src[p+j]==MC_T2){ src[p+j+1] = (byte)(tempo >> 8);}
                }
            }
            p+=tempoLen;
        }
        // Without a tempo entry the data keeps the default tempo, so its lengths stay.
        if(start==0) return src;
        // テンポの反転
        p=1;
        for(i=0;i<len;i++){
            tempoLen = src[p];p++; tempoLen += (ushort)(src[p]<<8);p++;
            for(j=0;j<tempoLen;j+=2){
                if(src[p+j]<MC_DT || src[p+j]==MC_R){
					// Note lengths (codes below the macros) and rest lengths are rescaled by
					// tempo over the part's own tempo, or over the last tempo found for a part
					// without one. This keeps their duration at the new tempo. The result is
					// truncated to a byte.
					src[p+j+1] = (byte)(src[p+j+1] * tempo/(partStart[i]!=0 ? partStart[i] : start));
					// Each rescaled entry is traced to the console.
					Console.WriteLine("i="+i+" j="+j+" off="+p+" src[ off + j + 1 ]="+src[p+j+1]);
                }
            }
            p+=tempoLen;
        }
        return src;

    }

    public void Play(Uri source) {
    }

    public void Write(string filename) {
        // Writes the header and samples built by the constructor as one file.
        File.WriteAllBytes(filename, mBuf.ToArray());
    }
}

}
