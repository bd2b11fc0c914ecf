/*
 * Static helpers that turn text into numbers and numbers into packed bytes. String arrays holding
 * decimal or "0x"-prefixed hex values become double, float, uint or ushort arrays. Most of these
 * array converters first drop trailing blank entries. Double arrays are packed into 8-, 16- or
 * 32-bit unsigned bytes or 32-bit float bytes, and GetBytes picks the packer from a type code. The
 * methods keep no shared state, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace ObdaTor
{

#region UT: ユーティリティークラス
public partial class UT
{
/// <summary>
/// 配列にaddの内容を付加する
/// </summary>
public static void AddArray<T>(ref T[] src, T[] add)
{
	// The old length is taken before resizing so that add lands right after the existing items;
	// src {1,2} plus add {3} becomes {1,2,3} with the copy starting at index 2.
	int start = src.Length;
	Array.Resize(ref src, src.Length + add.Length);
	add.CopyTo(src, start);
}
/// <summary>
/// 表現ビット数を返す
/// </summary>
public static int Digit2(int size)
{
	// Gives the number of bits needed to number size values from 0 to size-1: size 8 gives
	// Log2(7)=2.8, truncated to 2, plus 1 = 3; size 9 gives 4; sizes 0 and 1 give 0.
	return size < 2 ? 0 : (int)Math.Log(size - 1, 2) + 1;
}
/// <summary>
/// 実行ファイルのパスを返す
/// </summary>
public static string ExecutableDirectory()
{
	return Path.GetDirectoryName(Application.ExecutablePath);
}
/// <summary>
/// double配列をType型のバイト配列に変換する
/// </summary>
/// <param name="src">変換したい配列</param>
/// <param name="type">変換したいデータ型。上位4ビットが0なら整数、1なら浮動小数点とみなす</param>
public static byte[] GetBytes(double[] src, byte type)
{
	int cnt = src.Length;
	// The low three bits hold log2 of the width: type&7 = 3 gives 8 bits, 4 gives 16, 5 gives 32.
	// Any nonzero upper nibble takes the float branch, which only handles 32 bits.
	int bits = 1 << (type & 7);
	if(type >> 4 == 0)
	{
		switch(bits)
		{
		  case 8:  return ToUInt8Bytes(src);
		  case 16: return ToUInt16Bytes(src);
		  case 32: return ToUInt32Bytes(src);
		}
	}
	else if(bits == 32)
	{
		return ToFloatBytes(src);
	}
	// ここには来ない
	Console.WriteLine("ObdaTor.UT#GetBytes ★★★内部エラー★★★");
	// The fallback result is a zero-filled array of cnt*bits/8 bytes; for example, 3 values at 64
	// bits give 24 bytes.
	byte[] dst = new byte[cnt * bits >> 3];
	return dst;
}
/// <summary>
/// 立っているビットの数を返す
/// </summary>
public static int PopCnt(byte value)
{
	int sum = 0;
	// Always eight rounds: each adds the low bit and shifts right, so 0xB4 (10110100) gives 4.
	for(int i = 8; i > 0; i--)
	{
		sum += value & 1;
		value >>= 1;
	}
	return sum;
}
/// <summary>
/// ビットマップ読み込みルーチン
/// </summary>
public static Bitmap ReadBitmap(string filename)
{
	FileStream fs = null;
	Bitmap     bm = null;

	fs = new FileStream(filename, FileMode.Open);
	bm = new Bitmap(fs);
	fs.Close();
	return bm;
}
/// <summary>
/// string配列を2次元string配列に変換する
/// </summary>
/// <param name="src">変換したい配列</param>
/// <param name="separator">区切り文字</param>
/// <returns>分割された文字列の配列</returns>
public static string[][] Split(string[] src, params char[] separator)
{
	string[][] dst = new string[src.Length][];
	for(int i = 0; i < dst.Length; i++) dst[i] = src[i].Split(separator);
	return dst;
}
/// <summary>
/// string配列をdouble配列に変換する
/// </summary>
public static double[] ToDoubleArray(string[] src)
{
	double[] dst = null;
	string   t;
	int      i, cnt = src.Length;

	t = null;
	// 末尾の空白行の長さは求めない
	while(src[cnt - 1].Trim().Length == 0) cnt--;
	// double属の配列を作る
	dst = new double[cnt];
	for(i = 0; i < cnt; i++)
	{
		t = src[i].Trim();
		// Only a lower-case "0x" counts as hex, and it is parsed through Int64, so "0xff" becomes
		// 255.0; "0XFF" goes to double.Parse instead.
		if(t.Length >= 2 && t[0] == '0' && t[1] == 'x') dst[i] = Convert.ToInt64(t.Substring(2), 16);
		else dst[i] = double.Parse(t);
	}
	return dst;
}
/// <summary>
/// 2次元string配列を2次元double配列に変換する
/// </summary>
/// <param name="src">変換したい配列</param>
public static double[][] ToDoubleJag(string[][] src)
{
	double[][] dst  = null;
	string[]   line = null;
	double[]   sv   = null;
	string     t;
	int        i, j;

	line = null;
	sv   = null;
	t    = null;
	dst  = new double[src.Length][]; // 配列の配列を作る
	// 行数分の処理をする
	for(i = 0; i < src.Length; i++)
	{
		line = src[i];                //lineに対象とする行を
		sv   = new double[line.Length]; // 行数分の配列を作る
		// 行を検査し、該当する文字列の配列を整数の配列に変換する
		for(j = 0; j < line.Length; j++)
		{
			t = line[j].Trim();
			if(t.Length >= 2 && t[0] == '0' && t[1] == 'x') sv[j] = Convert.ToInt64(t.Substring(2), 16);
			else sv[j] = double.Parse(t);
		}
		dst[i] = sv;
	}
	return dst;
}
/// <summary>
/// string配列をfloat配列に変換する
/// </summary>
/// <param name="src">原本</param>
public static float[] ToFloatArray(string[] src)
{
	float[] dst;
	int     cnt = src.Length;

	// 末尾の空白行の長さは求めない
	while(src[cnt - 1].Trim().Length == 0) cnt--;
	// 返り値用に用意する
	dst = new float[cnt];
	for(int i = 0; i < cnt; i++)
	{
		// Decimal only: this converter has no "0x" branch and does not trim the entry itself.
		dst[i] = float.Parse(src[i]);
	}
	return dst;
}
/// <summary>
/// double配列をfloatのバイト配列に変換する
/// </summary>
/// <param name="src">変換したい配列</param>
public static byte[] ToFloatBytes(double[] src)
{
	byte[]  dst = null;
	float[] tmp = null;
	int     i;

	dst = new byte[src.Length << 2];
	tmp = new float[src.Length];
	// Each value is narrowed to float first, so BlockCopy writes 4 bytes per value in machine byte
	// order.
	for(i = 0; i < tmp.Length; i++) tmp[i] = (float)src[i];
	Buffer.BlockCopy(tmp, 0, dst, 0, dst.Length);
	return dst;
}
/// <summary>
/// double配列をunsigned int8のバイト配列に変換する
/// </summary>
/// <param name="src">変換したい配列</param>
public static byte[] ToUInt8Bytes(double[] src)
{
	byte[] dst = null;
	int    i;

	dst = new byte[src.Length];
	// Fractions are truncated by the uint cast and only the low 8 bits are kept: 300.0 becomes
	// 300, then 0x2C (44); 2.9 becomes 2.
	for(i = 0; i < dst.Length; i++) dst[i] = (byte)((uint)src[i] & 0xff);
	return dst;
}
/// <summary>
/// double配列をunsigned int16のバイト配列に変換する
/// </summary>
/// <param name="src">変換したい配列</param>
public static byte[] ToUInt16Bytes(double[] src)
{
	byte[]   dst = null;
	ushort[] tmp = null;
	int      i;

	dst = new byte[src.Length << 1];
	tmp = new ushort[src.Length];
	// Keeps the low 16 bits: 70000 (0x11170) becomes 0x1170 (4464).
	for(i = 0; i < tmp.Length; i++) tmp[i] = (ushort)((uint)src[i] & 0xffff);
	Buffer.BlockCopy(tmp, 0, dst, 0, dst.Length);
	return dst;
}
/// <summary>
/// double配列をunsigned int32のバイト配列に変換する
/// </summary>
/// <param name="src">変換したい配列</param>
public static byte[] ToUInt32Bytes(double[] src)
{
	byte[] dst = null;
	uint[] tmp = null;
	int    i;

	dst = new byte[src.Length << 2];
	tmp = new uint[src.Length];
	// No mask is needed because uint already holds the full 32 bits; each value takes 4 bytes in
	// machine byte order.
	for(i = 0; i < tmp.Length; i++) tmp[i] = (uint)src[i];
	Buffer.BlockCopy(tmp, 0, dst, 0, dst.Length);
	return dst;
}
/// <summary>
/// string配列をushort配列に変換する
/// </summary>
/// <param name="src">原本</param>
public static ushort[] ToUShortArray(string[] src)
{
	ushort[] dst;
	int      cnt = src.Length;

	// 末尾の空白行の長さは求めない
	while(src[cnt - 1].Trim().Length == 0) cnt--;
	// 返り値用に用意する
	dst = new ushort[cnt];
	for(int i = 0; i < cnt; i++)
	{
		// Decimal only; a "0x" entry is not handled here.
		dst[i] = ushort.Parse(src[i]);
	}
	return dst;
}
/// <summary>
/// 文字列からsbyte値に変換する。値が"0x"で始まっていれば、16進数とみなす
/// </summary>
public static int ToInt8(string s)
{
	// Base-16 conversion to sbyte reads two's complement, so "0xff" gives -1, and the result is
	// widened to int.
	if(s.Length >= 2 && s[0] == '0' && s[1] == 'x') return Convert.ToSByte(s.Substring(2), 16);
	return sbyte.Parse(s);
}
/// <summary>
/// 文字列からint値に変換する。値が"0x"で始まっていれば、16進数とみなす
/// </summary>
public static int ToInt32(string s)
{
	// Hex input is read as two's complement, so "0xffffffff" gives -1.
	if(s.Length >= 2 && s[0] == '0' && s[1] == 'x') return Convert.ToInt32(s.Substring(2), 16);
	return int.Parse(s);
}
/// <summary>
/// 文字列からuint値に変換する。値が"0x"で始まっていれば、16進数とみなす
/// </summary>
public static uint ToUInt32(string s)
{
	if(s.Length >= 2 && s[0] == '0' && s[1] == 'x') return Convert.ToUInt32(s.Substring(2), 16);
	return uint.Parse(s);
}
/// <summary>
/// 文字列をuint配列に変換する
/// </summary>
/// <param name="src">原本</param>
public static uint[] ToUIntArray(string[] src)
{
	uint[]  dst = null;
	string  t;
	int     i, cnt = src.Length;

	t = null;
	// 末尾の空白行の長さは求めない
	while(src[cnt - 1].Trim().Length == 0) cnt--;
	// 返り値用に用意する
	dst = new uint[cnt];
	for(i = 0; i < cnt; i++)
	{
		t = src[i].Trim();
		// The entry is trimmed before the prefix check, so " 0x10 " gives 16.
		if(t.Length >= 2 && t[0] == '0' && t[1] == 'x') dst[i] = Convert.ToUInt32(t.Substring(2), 16);
		else dst[i] = uint.Parse(t);
	}
	return dst;
}
}
#endregion
}
