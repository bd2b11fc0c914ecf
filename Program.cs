/*
 * Command-line entry point for the "tut" tool. Main dispatches on the first argument to one branch
 * per subcommand. The branches cover binary/hex-text/Base64 conversion, image and tile conversion,
 * a text line index, MML playback and export, a Z80 runner, and window applications started with
 * Application.Run. Each branch parses its own remaining arguments, mostly "/name:value" switches
 * split on colons, and returns when done. A missing argument list or an unmatched command prints
 * the command list.
 */
using System;
using System.IO;
using System.Drawing;
using MELVOTRO;
using IxtaDor;
using TUMML = IxtaDor.TUMML; using TUWaveOut = IxtaDor.TUWaveOut;

partial class Program
{
	static void PutHelp()
	{
		Console.WriteLine("tut [コマンド]");
		Console.WriteLine("");
		Console.WriteLine("  b2t   バイナリ->テキスト変換");
		Console.WriteLine("  b64   バイナリ->Base64変換");
		Console.WriteLine("  csc   C#コンパイラ");
		Console.WriteLine("  game  ゲーム");
		Console.WriteLine("  mtp   画像透明化");
		Console.WriteLine("  mml   MML演奏");
		Console.WriteLine("  note  テキストエディタ");
		Console.WriteLine("  paint 画像エディタ");
		Console.WriteLine("  t2b   テキスト->バイナリ変換");
		Console.WriteLine("  tud   TUDファイルコンバーター");
		Console.WriteLine("  map   マップチップからマップデータを取得");
	}
	/// <summary>
	/// Several branches host Windows Forms windows on this thread through Application.Run, and
	/// Windows Forms needs a single-threaded apartment.
	/// </summary>
	[STAThread]
	static void Main(string[] args)
	{
		if (args.Length == 0)
		{
			PutHelp();
			return;
		}
		if (args[0] == "map")
		{
			// 引数　マップファイル　タイルファイル 横のタイル数 縦のタイル数 出力ファイル
			if (args.Length < 6)
			{
				Console.WriteLine("tut tud [マップファイル] [タイルファイル] [タイル幅] [タイル高さ] [出力ファイル]");
				return;
			}
			// The two tile counts are parsed as Byte, so each must be 0-255. args[1] is the map
			// image, args[2] the tile image, and the bytes returned are written to args[5].
			File.WriteAllBytes(args[5], MELVOTRO.TUD.getMap(new Bitmap(args[1]), new Bitmap(args[2]), Byte.Parse(args[3]), Byte.Parse(args[4])));

			return;
		}
		if (args[0] == "tud")
		{
			string path_src_tud = null;
			string path_src_img = null;
			string path_dst     = null;
			string output_text  = null;
			// -1 means the value was not given; it is passed unchanged to getTUDot.
			int format = -1;
			int cmplv = -1;
			bool help = false;
			// Any argument not starting with '/' becomes the image source, and the last one wins.
			for (int i=1; i<args.Length; i++)
			{
				if (args[i][0] != '/')
					path_src_img = args[i];
					
				// コロン区切りで引数読み込み
				string[] ss = args[i].Split(new char[]{':'});
				// Rejoins one colon inside the value: "/out:C:\x.png" splits into
				// {"/out","C","\x.png"}, and ss[1] becomes "C:\x.png". Pieces after the third are
				// not joined back.
				if (ss.Length > 2)
					ss[1] += ":"+ss[2];
				// /cmplv:xx	: 圧縮レベルを指定する
				if (ss[0] == "/cmplv")
					cmplv = Int32.Parse(ss[1]);
				// /decode		: tud ファイルを一般形式に変換する
				if (ss[0] == "/decode")
				{
					// An empty string, unlike null, records that the switch was given without a
					// file; later branches test for null, so "/decode" alone still counts.
					if (ss.Length > 1)
						path_src_tud = ss[1];
					else
						path_src_tud = "";
				}
				// /encode		: 一般画像ファイルを tud 形式へ変換する(既定値)
				if (ss[0] == "/encode")
				{
					if (ss.Length > 1)
						path_src_img = ss[1];
					else
						path_src_img = "";
				}
				// /format:x	: 画像フォーマットを指定する
				if (ss[0] == "/format")
				{
					// Maps the named colour layouts to codes 128-131. Other spellings leave format
					// as it was. /type writes the same variable, so whichever of /format and /type
					// comes later wins.
					if (ss[1] == "ARGB1111" || ss[1] == "argb1111")
						format = 128;
					if (ss[1] == "ARGB2222" || ss[1] == "argb2222")
						format = 129;
					if (ss[1] == "ARGB4444" || ss[1] == "argb4444")
						format = 130;
					if (ss[1] == "ARGB8888" || ss[1] == "argb8888")
						format = 131;
				}
				// /out:path	: 出力パスを指定する
				if (ss[0] == "/out")
					path_dst = ss[1];
				// /text: tud テキストを出力する
				if (ss[0] == "/text")
				{
					if (ss.Length > 1)
						output_text = ss[1];
					else
						output_text = "";
				}
				// /type:x	: 出力ファイルの種別 (0-5)
				if (ss[0] == "/type")
					format = Int32.Parse(ss[1]);
				if (ss[0] == "/?" || ss[0] == "/h" || ss[0] == "/help")
					help = true;
			}

			// テキストで出力する
			// /text:abc[,abc][...] 
			// /out:path で出力先指定
			if (output_text != null)
			{
				// A non-empty /text value is TUDot text to decode; an empty one asks for text to
				// be produced from a file and printed.
				if (output_text != "")
				{
					byte[] data = TUD.fromText(output_text);
					// With /decode present (even empty), the text becomes an image, a.png by
					// default; otherwise the raw TUDot bytes are saved, a.tud by default.
					if (path_src_tud != null)
					{
						if (path_dst == null)
							path_dst = "a.png";
						TUD.getBitmap(data).Save(path_dst);
						return;
					}else
					{
						if (path_dst == null)
							path_dst = "a.tud";
						File.WriteAllBytes(path_dst, data);
						return;
					}
				}else
				{
					byte[] buf = null;
					// An image source takes priority over a TUDot file when both are given.
					if (path_src_img != null)
					{
						buf = TUD.getTUDot(new Bitmap(path_src_img), format, cmplv, true);
					}else if (path_src_tud != null)
					{
						buf = File.ReadAllBytes(path_src_tud);
					}
					if (buf == null)
					{
						Console.WriteLine("変換元ファイルを指定してください。");
						return;
					}
					Console.WriteLine(TUD.toText(buf));
					return;
				}
			}
			// tud ファイルから画像を作成する
			if (path_src_tud != null)
			{
				byte[] buf = File.ReadAllBytes(path_src_tud);
				string path_only = Path.GetFileNameWithoutExtension(path_src_tud);
				// The default output name drops the input's folder, so the .png lands in the
				// working directory.
				if (path_dst == null)
				{
					TUD.getBitmap(buf).Save(path_only+".png");
					return;
				}else
				{
					string ext = Path.GetExtension(path_dst); 
					// The extension test is case-sensitive: only ".txt" writes text; ".TXT" goes
					// to the image branch.
					if (ext == ".txt")
						File.WriteAllText(path_dst, TUD.toText(buf));
					else
						TUD.getBitmap(buf).Save(path_dst);
					return;
				}
			}
			// 画像ファイルから tud ファイルを作成する
			if (path_src_img != null)
			{
				byte[] buf = TUD.getTUDot(new Bitmap(path_src_img), format, cmplv, false);
				if (path_dst == null)
					path_dst = Path.GetFileNameWithoutExtension(path_src_img)+".tud";
				File.WriteAllBytes(path_dst, buf);
				return;
			}
			// ヘルプ
			Console.WriteLine("　　TUDot ファイルを作成します。また、png 等の画像ファイルやテキストとの相互変換も行います。");
			Console.WriteLine("tut tud 入力ファイル [オプション]");
			Console.WriteLine(" /cmplv:<n>       圧縮レベルを指定します。n=0-2");
			Console.WriteLine(" /decode:<file>   TUDot ファイルを一般形式に変換します。");
			Console.WriteLine("                  <file>省略時、テキストを変換します。");
			Console.WriteLine(" /encode:<file>   一般画像ファイルを TUDot 形式へ変換します(既定)。");
			Console.WriteLine(" /format:<string> 色フォーマットを ARGBxxxx(1,2,4,8)形式で指定します。");
			Console.WriteLine(" /out:<file>      出力ファイルのファイル名を指定します。");
			Console.WriteLine(" /text:<string>   TUDot 文字列を指定します。");
			Console.WriteLine("                  <string>省略時、TUDot ファイルをテキスト処理します。");
			// The basic help prints whenever no source was found; /help only adds the /type list
			// and the example.
			if (help)
			{
			Console.WriteLine(" /type:<n>      出力ファイルの種別を指定します。");
			Console.WriteLine("                0 : MZ-700のデジタル8色、2x2ドット単位");
			Console.WriteLine("                1 : MSX1の16色任意");
			Console.WriteLine("                2 : MSX1の16色のうち横8ドット2色");
			Console.WriteLine("                3 : MZ-700のBGモード");
			Console.WriteLine("                4 : MZ-700のBGモード2x2単位");
			Console.WriteLine("                5 : MZ-700のBGモード4x4単位");
			Console.WriteLine("");
			Console.WriteLine("例:既存の画像ファイル(test.png)を、TUDot テキスト形式に変換");
			Console.WriteLine(">tut tud test.png /text");
			}
			return;
		}
		// バイナリデータ -> テキストデータ
		if (args[0] == "b2t")
		{
			// Prints every byte as "0xNN," with a line break after each 16th byte (i = 15, 31,
			// ...), which is the format t2b reads back.
			byte[] data = File.ReadAllBytes(args[1]);
			for (int i=0; i<data.Length; i++)
			{
				Console.Write("0x"+data[i].ToString("x2")+",");
				if ((i&0xf) == 0x0f)
					Console.WriteLine("");
			}
			Console.WriteLine("");
			return;
		}
		// テキストデータ -> バイナリデータ
		if (args[0] == "t2b")
		{
			if (args.Length < 2)
			{
				Console.WriteLine("tut t2b [入力テキストファイル] [出力ファイル]");
				return;
			}
			// The whole file is split on commas alone, so line breaks between values are removed
			// by Trim. A trailing comma leaves a blank last piece, which is dropped.
			string[] ss = File.ReadAllText(args[1]).Split(new char[]{','});
			int len = ss.Length;
			if (ss[len-1].Trim() == "") len--;
			byte[] data = new byte[len];
			for (int i=0; i<len; i++)
			{
				string s = ss[i].Trim();
				int b = 10;
				// Prefixes are recognised only when more text follows them: "0x1F" gives 31,
				// "0b101" gives 5, and "017" stays base 10 and gives 17. Convert.ToByte throws for
				// values above 255.
				if (s[0] == '0' && s.Length > 2)
				{
				if (s[1] == 'x' || s[1] == 'X')
				{
					b = 16;
					s = s.Substring(2);
				}else
				if (s[1] == 'b' || s[1] == 'B')
				{
					b = 2;
					s = s.Substring(2);
				}
				}
				data[i] = Convert.ToByte(s, b);
			}
			string path;
			// 出力ファイル名を取得
			if (args.Length > 2)
			{
				// 指定あり
				path = args[2];
			}else
			{
				// 指定なし
				path = Path.GetFileNameWithoutExtension(args[1]);
				// The extension case follows the input name's last character: "data.txt" gives
				// "data.bin", and "DATA.TXT" gives "DATA.BIN". The folder is dropped, so the
				// output goes to the working directory.
				if (args[1][args[1].Length-1] >= 'a')
					 path += ".bin";
				else
					 path += ".BIN";
			}
			File.WriteAllBytes(path, data);
			return;
		}
		if (args[0] == "b64")
		{
			// The whole file is printed as one Base64 line.
			Console.WriteLine(Convert.ToBase64String(File.ReadAllBytes(args[1])));
			return;
		}
		if (args[0] == "csc")
		{
			// The full argument array, "csc" included, is handed over.
			TUCSC.Exec(args);
			return;
		}
		// テキスト行位置情報
		if (args[0] == "index")
		{
			// An unknown subcommand returns from none of the blocks below, falls through every
			// later command check and ends at PutHelp.
			if (args.Length < 3)
			{
				Console.WriteLine("tut index append [テキストファイル] [文字列]");
				Console.WriteLine("tut index create [入力ファイル]");
				Console.WriteLine("tut index read [テキストファイル] [行番号0-]");
				Console.WriteLine("tut index write [テキストファイル] [文字列] [行番号0-]");
				return;
			}
			if (args[1] == "append")
			{
				if (args.Length < 4)
				{
					Console.WriteLine("tut index append [テキストファイル] [文字列]");
					return;
				}
				// Appends the text plus CR LF, then appends the file's new length as a 4-byte
				// entry to <name>.bin in the working directory.
				UT.TextIndex_Append(args[2], args[3]);
				return;
			}
			if (args[1] == "create")
			{
				UT.TextIndex_Create(args[2]);
				return;
			}
			if (args[1] == "read")
			{
				if (args.Length < 4)
				{
					Console.WriteLine("tut index read [テキストファイル] [行番号0-]");
					return;
				}
				// Line numbers start at 0. The result is null when the index file has no entry for
				// that line (line*4 at or past its length).
				string t = UT.TextIndex_Read(args[2], Int32.Parse(args[3]));
				if (t == null)
				{
					Console.WriteLine("行番号が範囲外です。");
					return;
				}
				Console.WriteLine(t);
				return;
			}
			if (args[1] == "write")
			{
				if (args.Length < 5)
				{
					Console.WriteLine("tut index write [テキストファイル] [文字列] [行番号0-]");
					return;
				}
				// Replaces one line by rewriting the whole file, then rebuilds the index from
				// scratch.
				UT.TextIndex_Write(args[2], args[3], Int32.Parse(args[4]));
				return;
			}
		}
		// 画像の透明化
		if (args[0] == "mtp")
		{
			// 引数　入力ファイル 出力ファイル   対象色
			if (args.Length < 3)
			{
				Console.WriteLine("　　画像の特定色を透明化します(System.Drawing.Bitmap.MakeTransparent)。");
				Console.WriteLine("tut mtp 入力ファイル 出力ファイル");
				Console.WriteLine(" /src:<n>       対象色を指定します。32bitの16進数で指定（00000000～FFFFFFFF）。");
				return;
			}
			string path_src = null;
			string path_dst = null;
			string src_col = null;
			for (int i=1; i<args.Length; i++)
			{
				// The first bare argument is the source; each further bare argument overwrites the
				// destination, so the last one wins.
				if (args[i][0] != '/')
				{
					if (path_src == null)
						path_src = args[i];
					else
						path_dst = args[i];
				}
					
				// コロン区切りで引数読み込み
				string[] ss = args[i].Split(new char[]{':'});

				// /src:XXXXXXXX
				if (ss[0] == "/src")
					src_col = ss[1];
			}
			Bitmap bmp = new Bitmap(path_src);
			if (src_col == null)
				bmp.MakeTransparent();
			else
				bmp.MakeTransparent(Color.FromArgb(Int32.Parse(src_col, System.Globalization.NumberStyles.HexNumber)));
			bmp.Save(path_dst);
			return;
		}
		// ゲーム
		if (args[0] == "game")
		{
			// The game and the editors below block until their window closes.
			System.Windows.Forms.Application.Run(new Program());
			return;
		}
		// 簡易テキストエディタ
		if (args[0] == "note")
		{
			System.Windows.Forms.Application.Run(new TUNote(args));
			return;
		}
		// 簡易画像エディタ
		if (args[0] == "paint")
		{
			System.Windows.Forms.Application.Run(new TUPaint(args));
			return;
		}
		// MML演奏
		if (args[0] == "mml")
		{
			string mml_src = null;
			string mml_file=null;
			string tmb_file=null;
			byte[] tmb_src = null;
			string wav_file=null;
			string out_file=null;
			// Default volume, used for both the left and right channel at playback.
			ushort volume = 0x2000;
			ushort tempo  = 0;
			sbyte  add_vol= 0;
			bool help     = false;
			for (int i=1; i<args.Length; i++)
			{
				// A bare argument and /file both set mml_src, and the later one wins.
				if (args[i][0] != '/')
					mml_src = args[i];
					
				// コロン区切りで引数読み込み
				string[] ss = args[i].Split(new char[]{':'});

				// /file:path
				// mml_srcに対して、指定ファイルから読み込む
				if (ss[0] == "/file")
				{
					mml_file = ss[1];
					mml_src = File.ReadAllText(ss[1]);
				}
				// /bfile:path
				// 元ファイルは tmb 形式
				if (ss[0] == "/bfile")
				{
					tmb_file = ss[1];
					tmb_src = File.ReadAllBytes(tmb_file);
				}
				// /out:path	: waveファイルの出力先を指定する
				if (ss[0] == "/out")
					wav_file = ss[1];
				// /data:path	: dataファイルの出力先を指定する
				if (ss[0] == "/data")
				{
					if (ss.Length > 1)
						out_file = ss[1];
					else
						out_file = "";
				}
				// /tempo:TEMPO
				// bfile に対しテンポ変更する
				if (ss[0] == "/tempo")
					tempo = UInt16.Parse(ss[1]);
				// /addvol:VOL
				// bfile に対し音量を変更する
				if (ss[0] == "/addvol")
					add_vol = SByte.Parse(ss[1]);
				// /volume:VOL
				// 音量指定
				if (ss[0] == "/volume")
					volume = UInt16.Parse(ss[1]);
				if (ss[0] == "/?" || ss[0] == "/h" || ss[0] == "/help")
					help = true;
			}
			
			if (mml_src == null && tmb_src == null)
			{
				Console.WriteLine("　　MML を演奏します。");
				Console.WriteLine("tut mml 演奏文字列");
				Console.WriteLine(" /file:<file>   MML文字列が記述されたテキストファイルを指定/演奏します。");
				Console.WriteLine(" /bfile:<file>  dataファイルを指定/演奏します。");
				Console.WriteLine(" /volume:<n>    音量を指定します（0-65535）。");
				Console.WriteLine(" /out:<file>    waveファイル出力します。");
				Console.WriteLine(" /data:<file>   dataファイル出力します。");
				Console.WriteLine(" /tempo:<file>  dataファイルのテンポを変更します。");
				Console.WriteLine(" /addvol:<file> dataファイルの音量を変更します。");
				if (help)
				{
				Console.WriteLine("");
				Console.WriteLine("【MML 文字列】");
				Console.WriteLine(" An  ラのn分音符。省略時はn=4(変更可)");
				Console.WriteLine(" Bn  シのn分音符。省略時はn=4(変更可)");
				Console.WriteLine(" Cn  ドのn分音符。省略時はn=4(変更可)");
				Console.WriteLine(" Dn  レのn分音符。省略時はn=4(変更可)");
				Console.WriteLine(" En  ミのn分音符。省略時はn=4(変更可)");
				Console.WriteLine(" Fn  ファのn分音符。省略時はn=4(変更可)");
				Console.WriteLine(" Gn  ソのn分音符。省略時はn=4(変更可)");
				Console.WriteLine(" Hn  周波数エンベロープ形状番号");
				Console.WriteLine(" Ln  A～Gで長さを省略した場合の既定値を設定。");
				Console.WriteLine(" Mn  音量エンベロープ周期（1<=n<=65535）");
				Console.WriteLine(" Nn  周波数エンベロープ周期（1<=n<=65535）");
				Console.WriteLine(" On  オクターブ（0<=n<=9）");
				Console.WriteLine(" Rn  休符のn分音符。省略時はn=4(変更可)");
				Console.WriteLine(" Sn  音量エンベロープ形状番号");
				Console.WriteLine(" Tn  テンポ（1<=n<=255）");
				Console.WriteLine(" Vn  音量(0<=n<=31)。初期値はn=8");
				Console.WriteLine(" &   タイ");
				Console.WriteLine(" {xxx}n n分音符の連符。xは音符(A-G)で個数は自由。");
				Console.WriteLine(" @   使用音色番号");
				Console.WriteLine(" @Dn 音程を少しずらす(デチューン)。書式は @Dn（-128<=n<=127)");
				Console.WriteLine(" @Fn 音色の波形定義。書式は @Fn={x/x/x/x/x}（0<=x<=255)");
				Console.WriteLine(" @Hn 周波数エンベロープの形状定義。書式は @Hn={x/x/x/x/x}（0<=x<=255)");
				Console.WriteLine(" @Sn 音量エンベロープの形状定義。書式は @Sn={x/x/x/x/x}（0<=x<=255)");
				Console.WriteLine(" @Vn 音量詳細(0<n<=255)。初期値はn=64");
				}
				return;
			}
			if (wav_file != null)
			{
				// Each comma-separated part of the MML text becomes one track, and the result is
				// written as a WAV file. The /out switch is checked before /data, the tempo
				// change, the volume change and playback.
				TUMML m = new TUMML(mml_src.Split(new char[]{','}));
				m.Write(wav_file);
				return;
			}
			if (out_file != null)
			{
				// Data file layout: byte 0 is the track count, then each track has a 2-byte
				// little-endian byte length followed by its ushort words. Tracks of 3 and 5 words
				// give 1 + (2+6) + (2+10) = 21 bytes.
				string[] ss = mml_src.Split(new char[]{','});
				int    len = ss.Length;
				ushort[][] ms = new ushort[len][];
				int sizes = 0;
				for (int i=0; i<len; i++)
				{
					ms[i] = TUMML.ToData(ss[i]);
					sizes += ms[i].Length;
				}
				// トラック数(1), データ長(2)
				byte[] mb = new byte[sizes*2+len*2+1];
				mb[0] = (byte)len;
				int p = 1;
				for (int i=0; i<len; i++)
				{
					// データ長(2)
					sizes = ms[i].Length*2;
					mb[p++] = (byte)(sizes);
					mb[p++] = (byte)(sizes>>8);
					// The words are copied in machine byte order, while the length prefix is
					// written explicitly low byte first.
					Buffer.BlockCopy(ms[i], 0, mb, p, sizes);
					p += sizes;
				}
				if (out_file == "")
				{
					// 既定の出力ファイルを作成
					out_file = Path.GetFileNameWithoutExtension(mml_file);
					// The default name comes from the /file path, in the working directory, with
					// the same case rule as t2b.
					if (mml_file[mml_file.Length-1] >= 'a')
					     out_file += ".tum";
					else
					     out_file += ".TUM";
				}
				File.WriteAllBytes(out_file, mb);
				return;
			}
			// The tempo and volume changes edit the loaded bytes in place and overwrite the /bfile
			// source. If both are given, only the tempo change runs, because it returns first.
			if (tempo != 0 && tmb_src != null)
			{
				TUMML.ChangeTempo(tempo, tmb_src);
				File.WriteAllBytes(tmb_file, tmb_src);
				return;
			}
			if (add_vol != 0 && tmb_src != null)
			{
				TUMML.AddVol(add_vol, tmb_src);
				File.WriteAllBytes(tmb_file, tmb_src);
				return;
			}
			byte[] mmlData;
			if (mml_src != null)
			{
				mmlData = TUMML.GetData(mml_src.Split(new char[]{','}));
			}else
			{
				mmlData = TUMML.GetDataBM(tmb_src);
			}
			TUWaveOut wo = new TUWaveOut();
			wo.setVolumeLR(volume, volume);
			wo.play(0, mmlData);
			// Polls channel 0 every 100 ms and returns only when it reports done, so playback
			// finishes before the process exits.
			while (!wo.getFlagDone(0))
				System.Threading.Tasks.Task.Delay(100).Wait();
			return;
		}
		// TUModel
		if (args[0] == "tum")
		{
			string path_src = null;
			string path_dst = null;
			for (int i=1; i<args.Length; i++)
			{
				// Only the first bare argument is taken as the source; later ones are ignored.
				if (args[i][0] != '/')
				if (path_src == null)
					path_src = args[i];
					
				// コロン区切りで引数読み込み
				string[] ss = args[i].Split(new char[]{':'});
				if (ss[0] == "/out")
					path_dst = ss[1];
			}
			if (path_src == null)
			{
				Console.WriteLine("　　TUModel ファイルを変換します。");
				Console.WriteLine("");
				Console.WriteLine("tut tum 入力ファイル [/encode] [/out:<file>]");
				Console.WriteLine("");
				Console.WriteLine(" /encode(既定値)");
				Console.WriteLine("　　ini ファイルを TUModel ファイルへ変換します。");
				Console.WriteLine("");
				Console.WriteLine(" /out:<file>");
				Console.WriteLine("　　出力ファイル名を指定します。");
				Console.WriteLine("");
				return;
			}
			if (path_dst == null)
				path_dst = Path.GetFileNameWithoutExtension(path_src)+".tum";
			File.WriteAllBytes(path_dst, ObdaTor.Model.ToBinFromIni(path_src));
			return;
		}
		// TUPicture
		if (args[0] == "tup")
		{
			string path_src = null;
			string path_dst = null;
			int bit_m = 2;	// 画像フォーマット
			int bit_b = 0;	// ブロックサイズ(0-3)
			// The three fields are packed into one byte at 1170, so /block and /bpp values must
			// stay within 2 bits to keep the fields apart.
			int bit_p = 1;	// BPPを意味する2bitを格納
			               //  0 = 1 bpp.
			               //  1 = 2 bpp.
			               //  2 = 3 bpp.
			               //  3 = 4 bpp.
			int mode = 0;  // 0: エンコード, 1: デコード
			bool mtp = false;
			// Passed unchanged to GetTUPicture; per the help, 0 turns index colours off.
			UInt16 uCount = 0xFFFF;
			for (int i=1; i<args.Length; i++)
			{
				// '/' で始まらない引数＝入力ファイル
				if (args[i][0] != '/')
				if (path_src == null) // 2個目以降の入力ファイルは無視
					path_src = args[i];
					
				// コロン区切りで引数読み込み
				string[] ss = args[i].Split(new char[]{':'});
				// ブロック単位を0-3で指定
				if (ss[0] == "/block")
					bit_b = Int32.Parse(ss[1]);
				// ビット深度を1-4で指定
				if (ss[0] == "/bpp")
					bit_p = Int32.Parse(ss[1])-1;
				// デコードへ指定
				if (ss[0] == "/decode")
					mode = 1;
				// インデックスカラーの上限の指定
				if (ss[0] == "/index")
					uCount = UInt16.Parse(ss[1]);
				// 画像フォーマット指定
				if (ss[0] == "/format")
					bit_m = Int32.Parse(ss[1]);
				// 既定の色を透過
				if (ss[0] == "/mtp")
					mtp = true;
				// 出力パス
				if (ss[0] == "/out")
					path_dst = ss[1];
			}
			if (path_src == null)
			{
				Console.WriteLine("　　TUPicture ファイルを変換します。");
				Console.WriteLine("");
				Console.WriteLine("tut tup 入力ファイル [/decode] [/encode] [/out:<file>]");
				Console.WriteLine("");
				Console.WriteLine(" /block:<n>");
				Console.WriteLine("　　ブロックサイズ(0-3)を指定します。0:4x4dot、1:8x8dot、2:16x16dot、3:32x32dot");
				Console.WriteLine("");
				Console.WriteLine(" /bpp:<n>");
				Console.WriteLine("　　ビット深度(1-4)を指定します。");
				Console.WriteLine("");
				Console.WriteLine(" /decode");
				Console.WriteLine("　　TUPicture ファイルを png ファイルへ変換します。");
				Console.WriteLine("");
				Console.WriteLine(" /encode(既定値)");
				Console.WriteLine("　　一般画像ファイルを TUPicture ファイルへ変換します。");
				Console.WriteLine("");
				Console.WriteLine(" /index:<n>");
				Console.WriteLine("　　インデックスカラーの上限(0-65535)を指定します。0 を指定した場合、インデックスカラーを使用しません。");
				Console.WriteLine("");
				Console.WriteLine(" /mtp");
				Console.WriteLine("　　既定の色を透過します(System.Drawing.Bitmap.MakeTransparent)。");
				Console.WriteLine("");
				Console.WriteLine(" /out:<file>");
				Console.WriteLine("　　出力ファイル名を指定します。");
				Console.WriteLine("");
				return;
			}
			// tup -> image
			if (mode == 1)
			{
				// Decoding ignores /block, /bpp, /format and /index.
				IxtaDor.TUPicture tp = IxtaDor.TUPicture.CreateFromBin(File.ReadAllBytes(path_src));
				System.Drawing.Bitmap bmp = IxtaDor.PF.GetBitmap(tp);
				// For decoding, /mtp is applied to the decoded image; for encoding, it is applied
				// to the source before conversion.
				if (mtp) bmp.MakeTransparent();
				if (path_dst == null)
					path_dst = Path.GetFileNameWithoutExtension(path_src)+".png";
				bmp.Save(path_dst);
				return;
			}
			// image -> tup
			Bitmap img = new Bitmap(path_src);
			if (mtp) img.MakeTransparent();
			// The format goes in the high nibble, bpp in bits 2-3 and block in bits 0-1. The
			// defaults give (2<<4)|(1<<2)|0 = 0x24.
			IxtaDor.TUPicture tb = IxtaDor.PF.GetTUPicture(img, (byte)((bit_m<<4)|(bit_p<<2)|bit_b), uCount);
			if (path_dst == null)
				path_dst = Path.GetFileNameWithoutExtension(path_src)+".tup";
			Console.WriteLine("画像サイズ  : "+tb.Width.ToString()+"x"+tb.Height.ToString()+" dot");
			Console.WriteLine("ブロック単位: "+tb.BSize.ToString()+"x"+tb.BSize.ToString()+" dot");
			Console.WriteLine("ビット深度  : "+tb.BPP.ToString()+" bpp");
			Console.WriteLine("フォーマット: "+IxtaDor.TUPicture.sFormatName[tb.pFormat]);
			Console.WriteLine("インデックス: "+tb.CountIndex.ToString());
			Console.WriteLine("出力ファイル: "+path_dst);
			File.WriteAllBytes(path_dst, tb.createAllBytes());
			return;
		}
		if (args[0] == "z80")
		{
			//引数　入力ファイル
			if (args.Length < 2)
			{
				Console.WriteLine("tut z80 入力ファイル [ORG(16進数)]");
				return;
			}
			ushort org=0;
			// ORG is read as hex: "C000" gives 0xC000 (49152). It defaults to 0.
			if (args.Length >= 3)
				org = Convert.ToUInt16(args[2], 16);
			IxtaDor.PF.EnableVirtualTerminalProcessing();
			var cz = new IxtaDor.CZ(File.ReadAllBytes(args[1]), org);
			// GX.Init created the handle of a program that set up the screen: show its window.
			if (cz.IsHandleCreated) System.Windows.Forms.Application.Run(cz);
			return;
		}
		// An unmatched command prints the command list.
		PutHelp();
	}
}
