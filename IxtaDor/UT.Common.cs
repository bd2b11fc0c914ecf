/*
 * Static helpers for image data, string display width, number parsing, shuffling and async file
 * writes, alongside an INI text editor, a packed bit-field array, a typed-array wrapper and a user
 * control that holds an input-method context. The alpha-depth scan builds on IsDepthBit, and the
 * width-aware string routines (LenB, PadRightB, SubstrB, ToSpaceBT) all rely on IsZenkaku counting
 * some characters as two columns. IniFile keeps raw lines plus parallel lists of section header
 * positions and names, and its numeric getters parse through UT.ToInt32 and UT.ToUInt32.
 * BitArray's indexer reads and writes through its static bit-level Get and Set routines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace IxtaDor
{
  public partial class UT
  {
    /// <summary>
    /// Shared by Rnd and therefore by Shuffle and CreateShuffled.
    /// </summary>
    private static Random sRandom = new Random();

    /// <summary>
    /// Full-width digit strings indexed by digit value, used by ToZenkaku.
    /// </summary>
    private static string[] sZenkakuInt = new string[10] { "０", "１", "２", "３", "４", "５", "６", "７", "８", "９" };

    /// <summary>
    /// Returns the smallest alpha bit depth from 0 to 7 whose levels every pixel's alpha lies on,
    /// or 8 otherwise. The buffer is read as 4-byte RGBA pixels with alpha in the fourth byte. An
    /// empty buffer returns 8 because the inner loop never runs.
    /// </summary>
    public static int AnalysDepthAlpha(byte[] buf)
    {
      for (int i = 0; i < 8; i++)
      {
        // Scans pixels from last to first. Reaching pixel 0 with every alpha matching proves depth
        // i; any mismatch breaks out and the next depth is tried.
        for (int px = (buf.Length >> 2) - 1; px >= 0; px--)
        {
          if (IsDepthBit(buf[(px << 2) + 3], i))
          {
            if (px == 0)
            {
              return i;
            }
          }
          else
          {
            break;
          }
        }
      }
      return 8;
    }

    public static uint ChangeDepthRGBA(uint clr, int src, int dst)
    {
      uint result = 0u;
      // Masks one channel from the packed input. Channels are stored from the low bits upward,
      // each src bits wide.
      uint srcMax = (uint)((1 << src) - 1);
      uint dstMax = (uint)((1 << dst) - 1);
      for (int i = 0; i < 4; i++)
      {
        // Each channel is scaled up to 0..255 first, then down to 0..dstMax, both with rounding.
        // Example: src 4, dst 5 gives srcMax 15, dstMax 31, and channel value 15 becomes 255, then
        // (255*31+127)/255 = 31.
        uint c8 = ((clr & srcMax) * 255u + (srcMax >> 1)) / srcMax;
        clr >>= src;
        // Adding half of 255 before dividing rounds to the nearest level instead of truncating.
        result |= ((c8 * dstMax + 127) / 255) << i * dst;
      }
      return result;
    }

    /// <summary>
    /// Number of bits needed to index size items. Size 2 gives log2(1)+1 = 1, size 5 gives
    /// floor(log2 4)+1 = 3, size 8 gives floor(log2 7)+1 = 3. Sizes below 2 return 0.
    /// </summary>
    public static int Digit2(int size)
    {
      if (size < 2)
      {
        return 0;
      }
      return (int)Math.Log(size - 1, 2.0) + 1;
    }

    public static string ExecutableDirectory()
    {
      return Path.GetDirectoryName(Application.ExecutablePath);
    }

    public static int FindSequenceIndex<T>(List<T> src, T match) where T : IComparable
    {
      if (src != null && match != null)
      {
        for (int i = 0; i < src.Count; i++)
        {
          if (src[i].CompareTo(match) == 0)
          {
            return i;
          }
        }
      }
      return -1;
    }

    /// <summary>
    /// Red sits in the low byte, then green, then blue, with alpha in the top byte.
    /// </summary>
    public static Color GetColorFromABGR(uint abgr)
    {
      return Color.FromArgb((int)(abgr >> 24), (int)(abgr & 0xFF), (int)((abgr >> 8) & 0xFF), (int)((abgr >> 16) & 0xFF));
    }

    /// <summary>
    /// Bits 0-1 red and 6-7 blue are scaled by 85 so that 3 maps to 255. Bits 2-5 green are scaled
    /// by 17 so that 15 maps to 255. The value from bit 8 up is alpha, scaled by 255.
    /// </summary>
    public static Color GetColorFromABGR1242(ushort abgr)
    {
      return Color.FromArgb((abgr >> 8) * 255, (abgr & 3) * 85, ((abgr >> 2) & 0xF) * 17, ((abgr >> 6) & 3) * 85);
    }

    public static Color GetColorFromABGR1444(ushort abgr)
    {
      // A 1-bit alpha at bit 12 and 4-bit red, green and blue from the low nibble up, each nibble
      // scaled by 17.
      return Color.FromArgb((abgr >> 12) * 255, (abgr & 0xF) * 17, ((abgr >> 4) & 0xF) * 17, ((abgr >> 8) & 0xF) * 17);
    }

    public static Color GetColorFromABGR4444(ushort abgr)
    {
      return Color.FromArgb(((abgr >> 12) & 0xF) * 17, (abgr & 0xF) * 17, ((abgr >> 4) & 0xF) * 17, ((abgr >> 8) & 0xF) * 17);
    }

    public static Color GetColorFromBGR(uint bgr)
    {
      return Color.FromArgb((int)(bgr & 0xFF), (int)((bgr >> 8) & 0xFF), (int)((bgr >> 16) & 0xFF));
    }

    /// <summary>
    /// Returns 0 unless the string starts with "RGB". The digit at index 4 goes in the low nibble
    /// and, when index 3 is 'A' or 'a', the digit at index 7 goes in the next nibble. For
    /// "RGBA5551" that gives 5 | (1 &lt;&lt; 4) = 21.
    /// </summary>
    public static int GetDepth(string depth)
    {
      if (depth.Substring(0, 3) != "RGB")
      {
        return 0;
      }
      int alpha = 0;
      if (depth[3] == 'A' || depth[3] == 'a')
      {
        alpha = depth[7] - 48;
      }
      return depth[4] - 48 | (alpha << 4);
    }

    /// <summary>
    /// Applies the Rec. 709 luma weights to three 4-bit channels, red in the lowest nibble, and
    /// divides by 15 so the result runs from 0 to 1.
    /// </summary>
    public static float GetLuminanceBGR444(uint bgr)
    {
      return (float)(((float)SubBit(bgr, 0, 4) * 0.2126f + (float)SubBit(bgr, 4, 4) * 0.7152f + (float)SubBit(bgr, 8, 4) * 0.0722f) / 15.0);
    }

    public static int Ii(bool value)
    {
      if (!value)
      {
        return 0;
      }
      return 1;
    }

    /// <summary>
    /// Axis-aligned rectangle overlap test that compares center distances with half the summed
    /// sizes on each axis. Because the test uses &lt;=, rectangles that only touch edges count as
    /// colliding.
    /// </summary>
    public static bool IsCollision(float x1, float y1, float w1, float h1, float x2, float y2, float w2, float h2)
    {
      float cx1 = (float)((double)x1 + (double)w1 / 2.0);
      float cy1 = (float)((double)y1 + (double)h1 / 2.0);
      float cx2 = (float)((double)x2 + (double)w2 / 2.0);
      float cy2 = (float)((double)y2 + (double)h2 / 2.0);
      return Math.Abs(cx1 - cx2) <= ((double)w1 + (double)w2) / 2.0 && Math.Abs(cy1 - cy2) <= ((double)h1 + (double)h2) / 2.0;
    }

    public static bool IsDepthBit(byte dt, int bit)
    {
      if (bit == 0)
      {
        // Depth 0 allows only fully opaque alpha.
        return dt == 255;
      }
      int max = (1 << bit) - 1;
      // True when dt falls exactly on one of max+1 evenly spaced levels. Example: bit 2 gives max
      // 3 and step 85, so 170 passes and 171 does not.
      return dt / (255 / max) * 255 / max == dt;
    }

    /// <summary>
    /// Two null lists compare unequal, like one null list. Elements are compared with Equals from
    /// the last index down.
    /// </summary>
    public static bool IsSequenceEqual<T>(List<T> first, List<T> second)
    {
      if (first == null || second == null)
      {
        return false;
      }
      if (first.Count != second.Count)
      {
        return false;
      }
      for (int i = first.Count - 1; i >= 0; i--)
      {
        if (!first[i].Equals(second[i]))
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Code units from 128 up count as two columns, except 165, 8254 and the range 65377 to 65503.
    /// </summary>
    public static bool IsZenkaku(int c)
    {
      if (c >= 128 && c != 165 && c != 8254)
      {
        if (c <= 65376 || c >= 65504)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Display width with double-width characters counted as 2, so "aあ" gives 3.
    /// </summary>
    public static int LenB(string s)
    {
      int len = 0;
      for (int i = 0; i < s.Length; i++)
      {
        len += ToInt(IsZenkaku(s[i])) + 1;
      }
      return len;
    }

    /// <summary>
    /// Pads to a display width. For "あa" and width 6: LenB is 3 and Length is 2, so PadRight(5)
    /// adds three spaces.
    /// </summary>
    public static string PadRightB(string s, int totalWidth)
    {
      return s.PadRight(totalWidth - LenB(s) + s.Length);
    }

    public static int Rnd(int maxValue)
    {
      return sRandom.Next(maxValue);
    }

    /// <summary>
    /// Fills 0..length-1 and shuffles. Each int is boxed and then unboxed to T, so T must be int at
    /// run time or the cast throws.
    /// </summary>
    public static T[] CreateShuffled<T>(int length)
    {
      T[] array = null;
      array = new T[length];
      for (int i = 0; i < array.Length; i++)
      {
        array[i] = (T)(object)i;
      }
      Shuffle(array);
      return array;
    }

    /// <summary>
    /// Swaps each position in turn with a position drawn from the whole array.
    /// </summary>
    public static void Shuffle<T>(T[] src)
    {
      for (int i = 0; i < src.Length; i++)
      {
        T val = src[i];
        int j = Rnd(src.Length);
        T val2 = src[j];
        src[i] = val2;
        src[j] = val;
      }
    }

    /// <summary>
    /// Extracts length bits starting at bit start. Target 0xABC with start 4 and length 4 gives
    /// 0xB.
    /// </summary>
    public static int SubBit(uint target, int start, int length)
    {
      return (int)(target >> start) & ((1 << length) - 1);
    }

    /// <summary>
    /// Takes up to length display columns after skipping startIndex columns. Remainders shorter
    /// than length are returned whole.
    /// </summary>
    public static string SubstrB(string s, int startIndex, int length)
    {
      string text = null;
      text = SubstrB(s, startIndex);
      int pos = 0;
      while (length > 0)
      {
        if (text.Length <= pos)
        {
          return text;
        }
        if (IsZenkaku(text[pos]))
        {
          length--;
        }
        pos++;
        length--;
      }
      // A double-width character that would overrun the width is dropped and replaced by one
      // space. For "あい" and length 3, length ends at -1, so the result is "あ " with width 3.
      if (length < 0)
      {
        pos--;
      }
      text = text.Substring(0, pos);
      if (length < 0)
      {
        text += " ";
      }
      return text;
    }

    /// <summary>
    /// Skips startIndex display columns. When the start falls inside a double-width character, that
    /// character is skipped and one leading space stands in for its second column, so "あい" from 1
    /// gives " い".
    /// </summary>
    public static string SubstrB(string s, int startIndex)
    {
      int pos = 0;
      for (int i = 0; startIndex > 0; i++)
      {
        if (IsZenkaku(s[i]))
        {
          startIndex--;
        }
        startIndex--;
        pos = i + 1;
      }
      string text = s.Substring(pos);
      if (startIndex < 0)
      {
        text = text.PadLeft(text.Length - startIndex);
      }
      return text;
    }

    public static int Sum(byte[] src)
    {
      int sum = 0;
      for (int i = src.Length - 1; i >= 0; i--)
      {
        sum += src[i];
      }
      return sum;
    }

    /// <summary>
    /// Each entry is one UTF-16 unit. For a surrogate, the next unit is packed into the upper 16
    /// bits, so entries are not code points. ToString_C32 undoes the packing.
    /// </summary>
    public static int[] ToChar32(string s)
    {
      List<int> list = null;
      list = new List<int>();
      for (int i = 0; i < s.Length; i++)
      {
        list.Add(s[i]);
        if (char.IsSurrogate(s[i]))
        {
          int index = list.Count - 1;
          list[index] |= (s[++i] << 16);
        }
      }
      return list.ToArray();
    }

    public static int ToInt(bool b)
    {
      if (!b)
      {
        return 0;
      }
      return 1;
    }

    /// <summary>
    /// Expands each tab to the next multiple-of-4 column and counts double-width characters as two
    /// columns. After "a" (col 1), a tab emits 3 spaces, col |= 3 makes col 3, and col++ makes col
    /// 4.
    /// </summary>
    public static string ToSpaceBT(string s, int tab)
    {
      string result = null;
      result = "";
      int col = 0;
      for (int i = 0; i < s.Length; i++)
      {
        if (s[i] == '\t')
        {
          for (int n = 3 - (col & 3); n >= 0; n--)
          {
            result += ' ';
          }
          // Together with the col++ below, this moves col to the next multiple of 4.
          col |= 3;
        }
        else
        {
          result += s[i];
          if (IsZenkaku(s[i]))
          {
            col++;
          }
        }
        col++;
      }
      return result;
    }

    /// <summary>
    /// A "0x" prefix selects hexadecimal parsing of the rest. Otherwise the string is parsed as
    /// decimal.
    /// </summary>
    public static int ToInt32(string s)
    {
      if (s.Length >= 2 && s[0] == '0' && s[1] == 'x')
      {
        return Convert.ToInt32(s.Substring(2), 16);
      }
      return int.Parse(s);
    }

    /// <summary>
    /// Emits the low 16 bits as one char, then the upper 16 bits as a second char when they are
    /// nonzero.
    /// </summary>
    public static string ToString_C32(int c32)
    {
      string text = null;
      text = "" + (char)c32;
      int second = c32 >> 16;
      if (second != 0)
      {
        text += (char)second;
      }
      return text;
    }

    public static uint ToUInt32(string s)
    {
      if (s.Length >= 2 && s[0] == '0' && s[1] == 'x')
      {
        return Convert.ToUInt32(s.Substring(2), 16);
      }
      return uint.Parse(s);
    }

    /// <summary>
    /// The do-while turns 0 into "０". Negative values get a full-width minus in front.
    /// </summary>
    public static string ToZenkaku(int val)
    {
      string text = null;
      text = "";
      bool negative = false;
      if (val < 0)
      {
        val = -val;
        negative = true;
      }
      do
      {
        text = sZenkakuInt[val % 10] + text;
        val /= 10;
      }
      while (val != 0);
      if (negative)
      {
        text = "－" + text;
      }
      return text;
    }

    public static async System.Threading.Tasks.Task WriteAsync(string fname, FileMode mode, byte[] buffer, int offset, int count)
    {
      FileStream fileStream = null;
      // The stream is disposed once the write completes, so the file handle is released.
      fileStream = new FileStream(fname, mode, FileAccess.Write, FileShare.None, 4096, useAsync: true);
      using (fileStream)
      {
        await fileStream.WriteAsync(buffer, offset, count);
      }
    }

    /// <summary>
    /// Writes the whole buffer from offset 0.
    /// </summary>
    public static System.Threading.Tasks.Task WriteAsync(string fname, FileMode mode, byte[] buffer)
    {
      return WriteAsync(fname, mode, buffer, 0, buffer.Length);
    }
  }

  public unsafe class IMEUserControl : UserControl
  {
    /// <summary>
    /// Input-method context pointer. It is passed to ImmReleaseContext on disposal when it is
    /// non-null.
    /// </summary>
    private HIMC__* mHImc;

    public int mX;

    public int mY;

    public IMEUserControl()
      : base()
    {
      mHImc = null;
      mX = 0;
      mY = 0;
      SuspendLayout();
    }

    /// <summary>
    /// Hands the control's window handle, narrowed to int, together with the stored context to
    /// Module1.ImmReleaseContext.
    /// </summary>
    private void ReleaseContext()
    {
      if (mHImc != null)
      {
        IntPtr intPtr = Handle;
        Module1.ImmReleaseContext(intPtr.ToInt32(), mHImc);
      }
    }

    protected override void Dispose(bool disposing)
    {
      // The context is released only on the explicit Dispose path. The finally block still lets
      // the base control dispose if the release throws.
      if (disposing)
      {
        try
        {
          ReleaseContext();
        }
        finally
        {
          base.Dispose(true);
        }
      }
      else
      {
        base.Dispose(false);
      }
    }
  }

  public class IniFile
  {
    private static char[] TRIM = new char[4] { ' ', '\t', '[', ']' };

    /// <summary>
    /// Line index of each section header, parallel to mSectionName and kept in ascending order.
    /// Lines before the first header belong to no section and cannot be looked up.
    /// </summary>
    private List<int> mSectionIdx = new List<int>();

    private List<string> mSectionName = new List<string>();

    private List<string> mLines = new List<string>();

    public string[] Sections => mSectionName.ToArray();

    public string Text
    {
      get
      {
        return string.Join("\r\n", mLines);
      }
      set
      {
        // A trailing newline leaves a final empty line, which createSection relies on. The getter
        // joins with CRLF, so bare LF text comes back as CRLF.
        mLines = new List<string>(value.Replace("\r\n", "\n").Split('\n'));
        mSectionIdx.Clear();
        mSectionName.Clear();
        for (int i = 0; i < mLines.Count; i++)
        {
          string text = mLines[i].Trim();
          int length = text.Length;
          // A header is any trimmed line of 2 or more characters wrapped in brackets. Its name is
          // the trimmed inside, so "[ a ]" is named "a".
          if (length > 1 && text[0] == '[' && text[length - 1] == ']')
          {
            mSectionIdx.Add(i);
            mSectionName.Add(text.Substring(1, length - 2).Trim());
          }
        }
      }
    }

    public IniFile(string text)
    {
      Text = text;
    }

    public IniFile()
    {
    }

    /// <summary>
    /// Number of lines in a section, header included. With headers at 0 and 4 in 7 lines, section 0
    /// has 4 and section 1 has 3.
    /// </summary>
    private int getSectionCount(int si)
    {
      if (si == mSectionIdx.Count - 1)
      {
        return mLines.Count - mSectionIdx[si];
      }
      return mSectionIdx[si + 1] - mSectionIdx[si];
    }

    public int createKey(int si, string key)
    {
      int line = mSectionIdx[si] + getSectionCount(si);
      // Steps back over trailing blank lines so the key goes directly after the section's last
      // content. The non-empty header stops the loop at the latest.
      while (mLines[line - 1] == "")
      {
        line--;
      }
      mLines.Insert(line, key + "=");
      // The later headers moved down one line, so their stored indexes are shifted. Names are
      // unaffected.
      for (int i = si + 1; i < mSectionIdx.Count; i++)
      {
        mSectionIdx[i]++;
      }
      return line;
    }

    public int createSection(string section)
    {
      // The new section goes last, so earlier header indexes stay valid and the returned index is
      // its position in the lists.
      mSectionName.Add(section);
      int line = mLines.Count - 1;
      // The last line is the blank left by a trailing newline and the header goes before it; when the
      // text ends on a key line, or has no lines, the header goes at the end.
      if (line < 0 || mLines[line] != "")
      {
        line++;
      }
      // Steps back over a trailing pair of blank lines so the new header goes before them.
      for (; line > 1 && mLines[line - 1] == "" && mLines[line - 2] == ""; line--)
      {
      }
      mLines.Insert(line, "[" + section + "]");
      mSectionIdx.Add(line);
      return mSectionIdx.Count - 1;
    }

    private int getKeyIndexOf(int si, string key)
    {
      return indexOf(mSectionIdx[si], getSectionCount(si), key);
    }

    /// <summary>
    /// Exact, case-sensitive match. If a name appears twice, the first one wins.
    /// </summary>
    private int getSectionIndexOf(string section)
    {
      return mSectionName.IndexOf(section);
    }

    public int indexOf(string section, string key)
    {
      int sectionIndexOf = getSectionIndexOf(section);
      if (sectionIndexOf < 0)
      {
        return sectionIndexOf;
      }
      return indexOf(mSectionIdx[sectionIndexOf], getSectionCount(sectionIndexOf), key);
    }

    /// <summary>
    /// Scans count lines from idx and matches the text before the first '=' after trimming spaces,
    /// tabs and brackets. Header lines have no '=' and are skipped. The result is an absolute line
    /// index or -1.
    /// </summary>
    public int indexOf(int idx, int count, string key)
    {
      for (key = key.Trim(); --count >= 0; idx++)
      {
        int eq = mLines[idx].IndexOf('=');
        if (eq >= 0 && !(key != mLines[idx].Substring(0, eq).Trim(TRIM)))
        {
          return idx;
        }
      }
      return -1;
    }

    public string getString(string section, string key)
    {
      string result;
      int line = indexOf(section, key);
      if (line < 0)
      {
        result = null;
      }
      else
      {
        string text = mLines[line];
        // The value is everything after the first '=', trimmed, so it may itself contain '='.
        result = text.Substring(text.IndexOf('=') + 1).Trim();
      }
      return result;
    }

    /// <summary>
    /// Parses values like {"a", "b",}. Braces are trimmed, the value is split on commas, one
    /// trailing empty element is dropped and quotes are trimmed. For {1, 2,} this gives ["1","2"],
    /// and {} gives an empty array.
    /// </summary>
    public string[] getStringArray(string section, string key)
    {
      string[] result;
      string text = getString(section, key);
      if (text == null)
      {
        result = null;
      }
      else
      {
        char[] array = new char[2] { '{', '}' };
        text = text.Trim(array);
        array = new char[1] { ',' };
        string[] array2 = text.Split(array);
        int count = array2.Length;
        if (array2[count - 1].Trim() == "")
        {
          count--;
        }
        string[] array3 = new string[count];
        for (int i = 0; i < count; i++)
        {
          array = new char[1] { '"' };
          array3[i] = array2[i].Trim().Trim(array);
        }
        result = array3;
      }
      return result;
    }

    public int getInt32(string section, string key)
    {
      return UT.ToInt32(getString(section, key));
    }

    /// <summary>
    /// True only for "True", "true" or "1". Any other text, or a missing key, gives false.
    /// </summary>
    public bool getBoolean(string section, string key)
    {
      string text = null;
      text = getString(section, key);
      if (!(text == "True") && !(text == "true"))
      {
        return text == "1";
      }
      return true;
    }

    public int[] getInt32Array(string section, string key)
    {
      int[] array = null;
      string[] stringArray = getStringArray(section, key);
      array = new int[stringArray.Length];
      for (int i = 0; i < array.Length; i++)
      {
        array[i] = UT.ToInt32(stringArray[i]);
      }
      return array;
    }

    public uint getUInt32(string section, string key)
    {
      return UT.ToUInt32(getString(section, key));
    }

    public uint[] getUInt32Array(string section, string key)
    {
      uint[] array = null;
      string[] stringArray = getStringArray(section, key);
      array = new uint[stringArray.Length];
      for (int i = 0; i < array.Length; i++)
      {
        array[i] = UT.ToUInt32(stringArray[i]);
      }
      return array;
    }

    public bool isKey(string section, string key)
    {
      if (indexOf(section, key) < 0)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Creates the section and then the key when absent. It then rewrites the line, keeping the
    /// text before the first '=' so the key's original spacing survives.
    /// </summary>
    public void setString(string section, string key, string value)
    {
      int si = getSectionIndexOf(section);
      if (si < 0)
      {
        si = createSection(section);
      }
      int line = getKeyIndexOf(si, key);
      if (line < 0)
      {
        line = createKey(si, key);
      }
      char[] array = new char[1] { '=' };
      string[] array2 = mLines[line].Split(array);
      mLines[line] = array2[0] + "=" + value;
    }
  }

  /// <summary>
  /// Packs Count values of Depth bits each into bytes. Value idx starts at bit idx*Depth, and bits
  /// fill each byte from its lowest bit.
  /// </summary>
  public class BitArray : IComparable
  {
    private int mCount;

    private int mDepth;

    public byte[] mBuf;

    public byte[] Buffer
    {
      get
      {
        return mBuf;
      }
      set
      {
        mBuf = value;
      }
    }

    public int Count => mCount;

    public int Depth => mDepth;

    public int pByteLength => mBuf.Length;

    public uint this[int idx]
    {
      get
      {
        return Get(mDepth, mBuf, 0, idx);
      }
      set
      {
        Set(mDepth, mBuf, 0, idx, value);
      }
    }

    public BitArray(int count, int depth, byte[] buf, int off)
      : this(count, depth)
    {
      System.Buffer.BlockCopy(buf, off, mBuf, 0, mBuf.Length);
    }

    /// <summary>
    /// Uses the given array directly as storage.
    /// </summary>
    public BitArray(int count, int depth, byte[] buf)
    {
      mCount = count;
      mDepth = depth;
      mBuf = buf;
    }

    /// <summary>
    /// Rounds the bit count up to whole bytes. For count 5 and depth 3, 15 bits need
    /// (15+7)&gt;&gt;3 = 2 bytes.
    /// </summary>
    public BitArray(int count, int depth)
      : this(count, depth, new byte[(count * depth + 7) >> 3])
    {
    }

    public BitArray(int count)
      : this(count, 1)
    {
    }

    /// <summary>
    /// Lexicographic comparison by value. When one array is a prefix of the other, the shorter
    /// sorts first, so [1,2] against [1,2,0] gives -1.
    /// </summary>
    public static int Compare(BitArray src, BitArray dst)
    {
      for (int i = 0; i < src.Count; i++)
      {
        if (i >= dst.Count)
        {
          return 1;
        }
        if (src[i] < dst[i])
        {
          return -1;
        }
        if (dst[i] < src[i])
        {
          return 1;
        }
      }
      if (src.Count < dst.Count)
      {
        return -1;
      }
      return 0;
    }

    /// <summary>
    /// off is a byte offset and is turned into bits before adding idx*size.
    /// </summary>
    public static uint Get(int size, byte[] buf, int off, int idx)
    {
      return Get(size, buf, (off << 3) + idx * size);
    }

    /// <summary>
    /// Reads a value that may span bytes in chunks that end at byte boundaries. For size 5 at bit
    /// 6, bits 6-7 of byte 0 become value bits 0-1, then bits 0-2 of byte 1 become value bits 2-4.
    /// </summary>
    public static uint Get(int size, byte[] buf, int bit)
    {
      uint val = 0u;
      int pos = bit & 7;
      int idx = bit >> 3;
      for (int i = 0; i < size; pos = 0)
      {
        int len = size - i;
        if (len > 8 - pos)
        {
          len = 8 - pos;
        }
        val |= (uint)Get(buf[idx++], pos, len) << i;
        i += len;
      }
      return val;
    }

    public static byte Get(byte src, int pos, int bit)
    {
      return (byte)((uint)(src >> pos) & ((1u << bit) - 1));
    }

    public static int MaxCount(List<BitArray> src)
    {
      int max = 0;
      for (int i = src.Count - 1; i >= 0; i--)
      {
        max = Math.Max(max, src[i].Count);
      }
      return max;
    }

    public static void Set(int size, byte[] buf, int off, int idx, uint val)
    {
      Set(size, buf, (off << 3) + idx * size, val);
    }

    public static void Set(int size, byte[] buf, int bit, uint val)
    {
      int pos = bit & 7;
      int idx = bit >> 3;
      int len;
      // Mirrors Get. After each chunk, val shifts right by the bits just written and writing
      // continues at bit 0 of the next byte.
      for (int i = 0; i < size; i += len, val >>= len, pos = 0, idx++)
      {
        len = size - i;
        if (len > 8 - pos)
        {
          len = 8 - pos;
        }
        buf[idx] = Set(buf[idx], pos, len, (byte)val);
      }
    }

    public static byte Set(byte src, int pos, int bit, byte val)
    {
      // For bit 8, 1 << 8 truncates to 0 as a byte and the decrement wraps it to 255, so the mask
      // is correct for a full byte.
      byte b = (byte)(1 << bit);
      b--;
      val = (byte)(val & b);
      val = (byte)(val << pos);
      // Clears the target bits before OR-ing in the masked value, so neighbouring bits keep their
      // contents. With pos 2 and bit 3, only bits 2-4 change.
      src = (byte)(src & ~(b << pos));
      return (byte)(src | val);
    }

    public void clear(uint val)
    {
      for (int i = 0; i < mCount; i++)
      {
        this[i] = val;
      }
    }

    public virtual int CompareTo(object obj)
    {
      // Any instance sorts after null.
      if (obj == null)
      {
        return 1;
      }
      return Compare(this, obj as BitArray);
    }

    public void replace(uint src, uint dst)
    {
      for (int i = 0; i < mCount; i++)
      {
        if (this[i] == src)
        {
          this[i] = dst;
        }
      }
    }

    public void set(uint[] val)
    {
      for (int i = 0; i < val.Length; i++)
      {
        this[i] = val[i];
      }
    }
  }

  public partial class TypedArrayBuffer<T> : ArrayBuffer
  {
    private T[] mData;

    /// <summary>
    /// Element count times BYTES_PER_ELEMENT.
    /// </summary>
    public virtual int byteLength => BYTES_PER_ELEMENT * length;

    public virtual int length => mData.Length;

    public T this[int idx]
    {
      get
      {
        return mData[idx];
      }
      set
      {
        mData[idx] = value;
      }
    }

    public TypedArrayBuffer(T[] data)
    {
      mData = data;
    }

    public virtual void add(ArrayBuffer ab)
    {
      mData = UT.JoinArray<T>(mData, ab.ary());
    }

    public virtual Array ary()
    {
      return mData;
    }

    public virtual ArrayBuffer clone()
    {
      return new TypedArrayBuffer<T>(UT.DeepCopy<T>(mData));
    }

    public virtual void resize(int newSize)
    {
      // Array.Resize keeps the existing elements up to the new size and fills new slots with
      // default values.
      Array.Resize(ref mData, newSize);
    }

    public virtual bool set(int off, ArrayBuffer ab)
    {
      T[] array = null;
      array = UT.SetArray<T>(ab.ary(), mData, off);
      // True when SetArray returned the existing array instead of a new one.
      bool result = mData == array;
      mData = array;
      return result;
    }
  }

  public class TypedArray
  {
    public static ArrayBuffer From<T>(T[] data)
    {
      // Wraps the array without copying it.
      return new TypedArrayBuffer<T>(data);
    }
  }

  public class Uint16Array : TypedArrayBuffer<ushort>
  {
    public Uint16Array(ushort[] data)
      : base(data)
    {
    }

    /// <summary>
    /// Wraps a new zero-filled array of the given length.
    /// </summary>
    public Uint16Array(int length)
      : this(new ushort[length])
    {
    }
  }
}
