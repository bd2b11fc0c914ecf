using System.Collections.Generic;

namespace ObdaTor
{

#region IniFile: INIファイル読み込みクラス
/// <summary>
/// INIファイルをロードし、処理するクラス
/// </summary>
/// [デザイン方針]
/// 全行を読み取ってリストに格納。セクションの位置を記録することで探索を容易に
public class IniFile
{
/// <summary>
/// ファイルの内容を改行で連結した文字列を取得・設定する
/// </summary>
/// <value>
/// ファイルの内容を改行で連結した文字列
/// </value>
public string Text
{
	// Lines are always rejoined with CRLF, whatever line endings the text was loaded with.
	get{return string.Join("\r\n", mLines);}
	set
	{
		int i;
		string line = null;;
		int cnt;

		// CRLF is folded to LF before splitting, so both line styles give the same lines.
		mLines = new List<string>(value.Replace("\r\n", "\n").Split('\n'));
		mSectionIdx.Clear();
		mSectionName.Clear();
		// セクションの名前や開始位置を記録する
		for(i = 0; i < mLines.Count; i++)
		{
			line = mLines[i].Trim();
			cnt = line.Length;
			// At least two characters are required, so "[]" still counts as a section with an
			// empty name.
			if(cnt > 1 && line[0] == '[' && line[cnt - 1] == ']')
			{
				mSectionIdx.Add(i);
				// A repeated name is stored again, but lookups by name always find the first one.
				mSectionName.Add(line.Substring(1, cnt - 2).Trim());
			}
		}
	}
}
/// <summary>
/// 初期設定テキストを指定してインスタンスを初期化する
/// </summary>
/// <param name="text">初期テキスト</param>
public IniFile(string text)
{
	this.Text = text;
}
/// <summary>
/// インスタンスを初期化する
/// </summary>
public IniFile()
{
}

private List<int> mSectionIdx = new List<int>();

/// <summary>
/// セクション名一覧を取得する
/// </summary>
public string[] Sections
{
	get{return mSectionName.ToArray();}
}
/// <summary>
/// セクション名
/// </summary>
private List<string> mSectionName = new List<string>();
/// <summary>
/// 読み込んだファイルの内容
/// </summary>
private List<string> mLines = new List<string>();
/// <summary>
/// 指定されたセクション番号にあるセクション行数を返す
/// </summary>
private int getSectionCount(int si)
{
	// 最後のセクションなら、全行数から現在のセクション開始位置を引き
	// 現在のセクションの行数を求める
	if(si == mSectionIdx.Count - 1) return mLines.Count - mSectionIdx[si];
	// 次のセクションがあれば、次のセクションの開始位置から
	// 現在のセクション開始位置を引き、現在のセクションの行数を求める
	else return mSectionIdx[si + 1] - mSectionIdx[si];
}
/// <summary>
/// 指定したセクションにあるキーの行を見つける
/// </summary>
/// <param name="si"></param>
/// <param name="key"></param>
/// <returns>キーが見つかった時:キーがある行番号 見つからなかった時:-1</returns>
private int getKeyIndexOf(int si, string key)
{
	return indexOf(mSectionIdx[si], getSectionCount(si), key);
}
/// <summary>
/// セクションの行を見つける
/// </summary>
/// <param name="section"></param>
/// <returns>見つかった時:セクション番号 見つからなかった時:-1</returns>
private int getSectionIndexOf(string section)
{
	return mSectionName.IndexOf(section);
}
/// <summary>
/// 文字列からbool値を取得する。大文字小文字を区別するぞ
/// </summary>
public bool getBoolean(string section, string key)
{
	string s = null;
	s = getString(section, key);
	// A missing key returns null, so the result is false. "TRUE" and "yes" are also false.
	return s == "True" | s == "true" | s == "1";
}
/// <summary>
/// 文字列からfloat値を取得する
/// </summary>
public float getFloat32(string section, string key)
{
	return float.Parse(getString(section, key));
}
/// <summary>
/// 文字列からsbyte値を取得する
/// </summary>
public sbyte getInt8(string section, string key)
{
	return (sbyte)UT.ToInt8(getString(section, key));
}
/// <summary>
/// 文字列からint値を取得する
/// </summary>
public int getInt32(string section, string key)
{
	return UT.ToInt32(getString(section, key));
}
/// <summary>
/// 文字列取得する
/// </summary>
public string getString(string section, string key)
{
	int index;
	string line = null;

	index = indexOf(section, key);
	if(index < 0) return null;
	// キーを見つけたら、行を取得して、'='より後ろを取り出す
	line = mLines[index];
	// Only the first '=' splits the line, so "k=a=b" yields "a=b".
	return line.Substring(line.IndexOf('=') + 1).Trim();
}
/// <summary>
/// 配列を取得する。文字列配列のクオートは除去される
/// </summary>
/// <param name="section"></param>
/// <param name="key"></param>
/// <returns></returns>
public string[] getStringArray(string section, string key)
{
	string   line = null;
	string[] result = null;
	string[] line2 = null;
	char[]   trimChars = null;
	int      i, cnt;

	line     = getString(section, key);
	// 処理対象の文字列がなければ、ここで終了
	if(line == null) return null;
	// 括弧を除去した後、','で分割する
	trimChars = new char[]{'{', '}'};
	// "{1, 2, }" splits into "1", " 2", " ". The empty last item is then dropped.
	line2 = line.Trim(trimChars).Split(',');
	// 末尾にスペースがあった場合の処理
	cnt = line2.Length;
	// Only one trailing empty item is removed. Empty items in the middle are kept.
	if(line2[cnt - 1].Trim() == "") cnt--;
	result  = new string[cnt];
	// ダブルクオートを除去して代入する
	for(i = 0; i < cnt; i++)
	{
		trimChars = new char[]{'"'};
		result[i] = line2[i].Trim().Trim(trimChars);
	}
	return result;
}
/// <summary>
/// 文字列からuint値を取得する
/// </summary>
public uint getUInt32(string section, string key)
{
	return UT.ToUInt32(getString(section, key));
}
/// <summary>
/// int配列を取得する
/// </summary>
/// <param name="section"></param>
/// <param name="key"></param>
/// <returns></returns>
public int[] getInt32Array(string section, string key)
{
	string[] sd = null;
	int[]    result = null;
	int i;

	sd = getStringArray(section, key);
	// A missing key makes sd null, and sd.Length then throws.
	result = new int[sd.Length];
	for(i = 0; i < result.Length; i++) result[i] = UT.ToInt32(sd[i]);
	return result;
}
/// <summary>
/// uint配列を取得する
/// </summary>
/// <param name="section"></param>
/// <param name="key"></param>
/// <returns></returns>
public uint[] getUInt32Array(string section, string key)
{
	string[] sd = null;
	uint[]   result = null;
	int i;

	sd = getStringArray(section, key);
	// A missing key makes sd null, and sd.Length then throws.
	result = new uint[sd.Length];
	for(i = 0; i < result.Length; i++) result[i] = UT.ToUInt32(sd[i]);
	return result;
}
/// <summary>
/// 指定されたキーが登録されているか調べる
/// </summary>
/// <param name="key"></param>
/// <returns>登録されていたらtrue</returns>
public bool isKey(string section, string key)
{
	return indexOf(section, key) >= 0;
}
// 文字列の始め、あるいは終わりの文字入りのデフォルト区切り文字
private static char[] TRIM = {' ', '\t', '[', ']'};
/// <summary>
/// 指定した行から指定した行数の範囲で
/// 指定したキーがある行番号を見つける
/// </summary>
/// <param name="idx"></param>
/// <param name="count"></param>
/// <param name="key"></param>
/// <returns>キーが見つかった時:キーがある行番号 見つからなかった時:-1</returns>
public int indexOf(int idx, int count, string key)
{
	key = key.Trim(); // キー文字列は始めと終わりの文字から余白を取り除いておく
	// Lines with an index of idx + count or beyond are not examined.
	for(; --count >= 0; idx++)
	{
		int equalSign = mLines[idx].IndexOf('=');
		// 「=」がなければ比較を省略する
		if(equalSign < 0) continue;
		// キーが同じ文字列だったら、位置を返す
		if(key == mLines[idx].Substring(0, equalSign).Trim(TRIM))
		{
			return idx;
		}
	}
	return -1; // 見つからない
}
/// <summary>
/// キーを見つける
/// </summary>
/// <param name="section"></param>
/// <param name="key"></param>
/// <returns></returns>
public int indexOf(string section, string key)
{
	int si = getSectionIndexOf(section);

	if(si < 0) return si;
	// セクションを見つけたら
	// 指定したセクション(以下のセクションの行番号 - 現在のセクションの行番号)に対し検索する
	return indexOf(mSectionIdx[si], getSectionCount(si), key);
}
/// <summary>
/// キーを挿入する
/// </summary>
/// <param name="si">セクション配列中の指定したセクション位置</param>
/// <param name="key">指定したキー</param>
/// <returns>挿入されたキーの位置</returns>
public int createKey(int si, string key)
{
	int i, ni;

	// キーを入れる前に、指定したセクションのキーが含まれる行まで遡って終了検索
	ni = mSectionIdx[si] + getSectionCount(si);
	while(mLines[ni - 1] == "") ni--;
	// 指定したセクションが含まれる位置にキーを挿入する。若干非効率か?
	mLines.Insert(ni, key + "=");
	// Every later section shifts down by one line, so its recorded start index is bumped to stay
	// valid.
	for(i = si + 1; i < mSectionIdx.Count; i++) mSectionIdx[i]++;
	return ni;
}
/// <summary>
/// セクションを挿入する
/// </summary>
/// <param name="section">指定したセクション</param>
/// <returns></returns>
public int createSection(string section)
{
	int i;

	mSectionName.Add(section);
	// セクションを入れる前に、登録されているセクションのキーが含まれる行まで
	// 遡り、空行を探して終了
	i = mLines.Count - 1;
	// The last line is the blank left by a trailing newline and the header goes before it; when the
	// text ends on a key line, or has no lines, the header goes at the end.
	if(i < 0 || mLines[i] != "") i++;
	while(i > 1 && mLines[i - 1] == "" && mLines[i - 2] == "") i--;
	// 指定したセクションが含まれる位置にキーを挿入する。若干非効率か?
	mLines.Insert(i, "["+section+"]");
	mSectionIdx.Add(i);
	return mSectionIdx.Count - 1;
}
/// <summary>
/// 文字列を登録する
/// </summary>
public void setString(string section, string key, string value)
{
	int si, idx;
	string[] sd = null;

	// 指定したセクションがなければ、ファイルの末尾に挿入する
	si = getSectionIndexOf(section);
	if(si < 0) si = createSection(section);
	// 指定したキーがなければ、そのセクションの末尾に挿入する
	idx = getKeyIndexOf(si, key);
	if(idx < 0) idx = createKey(si, key);
	// 指定した行の指定したキーに、指定した値を挿入する
	sd = mLines[idx].Split('=');
	// Only the text before the first '=' is kept as the key part. Any old value is replaced whole.
	mLines[idx] = sd[0] + "=" + value;
}
}
#endregion
}
