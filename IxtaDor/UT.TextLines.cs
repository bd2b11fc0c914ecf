using System;
using System.Collections.Generic;
using System.IO;
using MELVOTRO;

/// <summary>
/// Helpers for splitting byte text into lines, decoding UTF-8 by hand, and keeping a side index
/// file of line end offsets.
/// </summary>
namespace IxtaDor { public partial class UT
{
	public static List<byte[]> SplitLine(byte[] data)
	{
		List<byte[]> list = new List<byte[]>();
		// split lines.
		int p = 0;
		// A line ends at CR, LF or CR LF, and the last line needs no terminator. Terminators are
		// never copied into a packet, and empty lines are dropped because q stays 0.
		for (int i=0; i<data.Length; i++)
		{
			int q = 0;
			if (data[i] == 0x0d)
			{
				q = i-p;
				// already CR LF
				if (i+1<data.Length)
				if (data[i+1] == 0x0a)
					i++;
			}
			// After CR LF, i points at the LF, and the else keeps it out of the packet as well.
			else if (data[i] == 0x0a)
				q = i-p;
			else if (i+1 == data.Length)
				q = i-p+1;
			if (q == 0)
			{
				// an empty line: the next one starts past its terminator.
				if (data[i] == 0x0d || data[i] == 0x0a)
					p = i+1;
				continue;
			}
			// split.
			byte[] packet = new byte[q];
			Buffer.BlockCopy(data, p, packet, 0, q);
			list.Add(packet);
			p = i+1;
		}
		return list;
	}
	public static string ToStr(byte[] data)
	{
		string s = "";
		// convert text as utf8
		for (int i=0; i<data.Length; i++)
		{
			// Each branch advances i by the length of its sequence. Continuation bytes are read
			// without a bounds check, so a sequence cut off at the end of the data throws
			// IndexOutOfRangeException.
			if ((data[i] & 0x80) == 0)
			{
				s += ((char)data[i]).ToString();
			}else
			if ((data[i] & 0xe0) == 0xc0)
			{
				// two bytes.
				int d = (data[i] & 0x1f) << 6;
				i++;
				d |= (data[i] & 0x3f);
				s += ((char)d).ToString();
			}else
			if ((data[i] & 0xf0) == 0xe0)
			{
				// three bytes.
				int d = (data[i] & 0xf) << 12;
				i++;
				d |= (data[i] & 0x3f) << 6;
				i++;
				d |= (data[i] & 0x3f);
				s += ((char)d).ToString();
			}else
			if ((data[i] & 0xf8) == 0xf0)
			{
				// four bytes.
				int d = (data[i] & 0x7) << 18;
				i++;
				d |= (data[i] & 0x3f) << 12;
				i++;
				d |= (data[i] & 0x3f) << 6;
				i++;
				d |= (data[i] & 0x3f);
				// A four-byte sequence is above U+FFFF and needs a surrogate pair, so it cannot be
				// cast to a single char.
				s += Char.ConvertFromUtf32(d);
			}else
			{
				// not utf8.
			}
		}
		return s;
	}
	public static byte[] ReadBytes(string path, int off, int len)
	{
		byte[] data = new byte[len];
		using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
		{
			// Read may return fewer than len bytes near the end of the file. The rest of the
			// buffer stays zero.
			fs.Seek(off, SeekOrigin.Begin);
			fs.Read(data, 0, len);
		}
		return data;
	}
	public static void TextIndex_Append(string path, string contents)
	{
		File.AppendAllText(path, contents+"\r\n");
		FileInfo fi = new FileInfo(path);
		// The index entry is the text file's length after the append, which is the end offset of
		// the new line including its CR LF. The index file sits in the current directory, not next
		// to the text file.
		TextIndex_Append_Main(Path.GetFileNameWithoutExtension(path)+".bin", (UInt32)fi.Length);
	}
	public static void TextIndex_Append_Main(string path, UInt32 size)
	{
		using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Write))
		{
			// append index at the end.
			fs.Seek(0, SeekOrigin.End);
			UInt32[] buf = {size};
			byte[] dat = new byte[4];
			// Four bytes in machine byte order, which is little-endian on the usual Windows
			// targets.
			Buffer.BlockCopy(buf, 0, dat, 0, 4);
			fs.Write(dat, 0, 4);
		}
	}
	public static void TextIndex_Create(string path)
	{
		byte[] data = File.ReadAllBytes(path);
		List<uint> list = new List<uint>();
		// Each entry is the offset just past a line's terminator. For "ab\r\ncd" the entries are 4
		// and 7; the last one is the file length when there is no trailing newline.
		for (uint q=0; q < data.Length; q++)
		{
			while(q < data.Length && data[q] != 0x0d && data[q] != 0x0a)
				q++;
			// For CR LF this steps onto the LF, so the line's end is recorded after both bytes.
			if (q+1 < data.Length && data[q] == 0x0d && data[q+1] == 0x0a)
				q++;
			list.Add(Math.Min(q+1, (uint)data.Length));
		}
		string path_dst = Path.GetFileNameWithoutExtension(path)+".bin";
		byte[] dst = new byte[list.Count<<2];
		Buffer.BlockCopy(list.ToArray(), 0, dst, 0, dst.Length);
		File.WriteAllBytes(path_dst, dst);
	}
	public static string TextIndex_Read(string path, int line)
	{
		int[] range = TextIndex_Read_Main(Path.GetFileNameWithoutExtension(path)+".bin", line);
		if (range == null) return null;
		byte[] data = ReadBytes(path, range[0], range[1]-range[0]);
		return ToStr(data).Trim(new char[]{'\r', '\n'});
	}
	public static int[] TextIndex_Read_Main(string path, int line)
	{
		FileInfo fi = new FileInfo(path);
		// line 0 needs entry 0, which sits at bytes 0 to 3 of the index. An index shorter than
		// 4*(line+1) bytes means the line is out of range.
		int p = (line<<2);
		// check index.
		if (fi.Length <= p) return null;
		int[] buf = new int[2];
		using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
		{
			// read previous and current indexes.
			int l = 8;
			int q = 0;
			p-=4;
			// Line 0 has no previous entry, so the start stays 0 in buf[0] and only the current
			// entry is read into the second slot.
			if (p < 0)
			{
				q = 4;
				p = 0;
				l = 4;
			}
			fs.Seek(p, SeekOrigin.Begin);
			byte[] dat = new byte[8];
			fs.Read(dat, q, l);
			Buffer.BlockCopy(dat, 0, buf, 0, 8);
		}
		return buf;
	}
	public static void TextIndex_Write(string path, string text, int line)
	{
		// The whole file is rewritten and the index rebuilt from scratch, so this costs the full
		// file size whatever line changes.
		string[] str = File.ReadAllLines(path);
		str[line] = text;
		File.WriteAllLines(path, str);
		TextIndex_Create(path);
	}
}
}
