/*
 * Runs a tile-based retro game inside an OpenGL-drawn WinForms window and provides the low-level
 * services its game logic calls. Keyboard and joystick input is folded into per-button hold and
 * release counters. Scores are kept as packed BCD, and the on-screen texts and numbers are built
 * from a packed 4-byte record table. Music and effects are rendered through TUMML into two wave
 * outputs. Painting drives the loop: OnPaint throttles to 15 ticks per second, then scans input,
 * runs onTick, draws, re-triggers repeating BGM and calls Invalidate again. GL must be initialised
 * in the constructor before OnLoad installs the shaders and projection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using MELVOTRO;
using IxtaDor;
using BG = MELVOTRO.BG; using Texture = MELVOTRO.Texture; using TUWaveOut = MELVOTRO.TUWaveOut; using TUJoy = MELVOTRO.TUJoy; using Primitive = MELVOTRO.Primitive; using GL = MELVOTRO.GL; using TUMML = IxtaDor.TUMML;

internal partial class Program : Form
{
    /// <summary>
    /// The STICK_* values are bit positions in STD_mMatrix and slots in STD_mStick; the static
    /// constructor sets UP=0 through Y=7, and MAX=8.
    /// </summary>
    protected static int STICK_UP;

    protected static int STICK_RIGHT;

    protected static int STICK_DOWN;

    protected static int STICK_LEFT;

    protected static int STICK_A;

    protected static int STICK_B;

    protected static int STICK_X;

    protected static int STICK_Y;

    protected static int STICK_MAX;

    /// <summary>
    /// Indexed by Keys code 0–255; OnKeyDown sets an entry to 1 and OnKeyUp sets it back to 0.
    /// </summary>
    protected static byte[] STD_mKey;

    /// <summary>
    /// One bit per button in STICK_* order, rebuilt from scratch by each STD_scanMatrix call.
    /// </summary>
    protected static byte STD_mMatrix;

    protected static Random STD_sRnd;

    /// <summary>
    /// Per-button counter: a positive value counts frames held and stops at 127; a negative value
    /// counts frames since release down to -128, after which the slot returns to 0.
    /// </summary>
    protected static sbyte[] STD_mStick;

    /// <summary>
    /// Becomes true the first time TUJoy.GetPosEx reports a negative value, and the joystick is not
    /// polled after that.
    /// </summary>
    protected static bool STD_mJoyError;

    /// <summary>
    /// Maps each byte code to a full-width display character, used when TXT_addAXYI turns byte
    /// strings into label text.
    /// </summary>
    protected static char[] STR_ANK;

    /// <summary>
    /// Holds the primitives created by TXT_addAXYI; each record's fourth byte is overwritten with
    /// that primitive's index in this list.
    /// </summary>
    protected List<PrimitiveEx> TXT_mList;

    protected BG mBG;

    protected Texture mTex;

    protected TUWaveOut mWoB;

    protected TUWaveOut mWoSE;

    /// <summary>
    /// Wave data of the current BGM; OnPaint replays it when it finishes while PSG_mRepeat is
    /// nonzero, and null stops that.
    /// </summary>
    protected byte[] PSG_mBGM;

    /// <summary>
    /// Master volume offset added to 7 in every volume formula, so -7 or lower gives zero volume.
    /// </summary>
    protected sbyte PSG_mMasterVol;

    protected sbyte PSG_mSEVol;

    /// <summary>
    /// Parsed parts of the current BGM. PSG_stop sets it to null, and PSG_setMasterVol re-renders
    /// only while it is non-null.
    /// </summary>
    protected ushort[][] PSG_mPA;

    protected byte PSG_mRepeat;

    protected sbyte PSG_mVol;

    /// <summary>
    /// Ready-made BGM wave buffers that setBGM selects by index; the constructor allocates 10 empty
    /// slots.
    /// </summary>
    protected byte[][] mBGMWave;

    /// <summary>
    /// mCount is the number of ticks granted so far, and mTickCount is the start time, where 0
    /// means not started yet; checkFPS uses both.
    /// </summary>
    protected int mCount;

    protected int mTickCount;

    /// <summary>
    /// GLSL sources assigned in the static constructor and compiled in OnLoad.
    /// </summary>
    protected static string sFrag;

    protected static string sVert;

    /// <summary>
    /// Copies size bytes from src, starting at sidx, to dst. Only the managed source is
    /// bounds-checked, and a size of 0 copies nothing.
    /// </summary>
    protected static unsafe void STD_memcpy(void* dst, byte[] src, int sidx, int size)
    {
		byte* p_dst = (byte*)dst;
		while (true)
		{
			if (size-- == 0)
			{
				break;
			}
			*p_dst = src[sidx];
			sidx++;
			p_dst++;
		}
	}

    /// <summary>
    /// Fills the first size elements; the array must be at least that long.
    /// </summary>
    protected static void STD_memset<T>(T[] buf, T val, ushort size)
    {
		for (int i = 0; i < size; i++)
		{
			buf[i] = val;
		}
	}

    protected static unsafe void STD_memset(void* buf, byte val, ushort size)
    {
		byte* p_buf = (byte*)buf;
		while (true)
		{
			if (size-- == 0)
			{
				break;
			}
			*p_buf = val;
			p_buf++;
		}
	}

    /// <summary>
    /// Returns a value from 0 to 127.
    /// </summary>
    protected static sbyte STD_rnd()
    {
		return (sbyte)STD_sRnd.Next(128);
	}

    /// <summary>
    /// Returns a value from 0 to max-1, cast to sbyte, so values above 127 wrap negative.
    /// </summary>
    protected static sbyte STD_rndNext(int max)
    {
		return (sbyte)STD_sRnd.Next(max);
	}

    /// <summary>
    /// Each key byte is 0 or 1, so the shift sets just one bit, and several keys share a bit. For
    /// example, Enter, Space and Z all set bit 4 (STICK_A), and Left, A, H and NumPad4 all set bit
    /// 3.
    /// </summary>
    protected static void STD_scanMatrix()
    {
		STD_mMatrix = 0;
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.NumPad8]);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.Up]);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.W]);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.U]);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.K]);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.NumPad6] << 1);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.Right] << 1);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.D] << 1);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.L] << 1);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.NumPad2] << 2);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.Down] << 2);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.S] << 2);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.J] << 2);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.NumPad4] << 3);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.Left] << 3);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.A] << 3);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.H] << 3);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.Enter] << 4);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.Space] << 4);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.Z] << 4);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.NumPad0] << 5);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.Escape] << 5);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.OemCloseBrackets] << 5);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.X] << 5);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.Add] << 6);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.OemPipe] << 6);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.C] << 6);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.Subtract] << 7);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.OemOpenBrackets] << 7);
		STD_mMatrix = (byte)(STD_mMatrix | STD_mKey[(int)Keys.V] << 7);
		if (STD_mJoyError)
		{
			return;
		}
		// A positive result is ORed in as a bitmask in the same STICK_* layout; zero adds nothing,
		// and a negative result turns joystick polling off for good.
		int pos = TUJoy.GetPosEx();
		if (pos < 0)
		{
			STD_mJoyError = true;
		}
		if (pos > 0)
		{
			STD_mMatrix = (byte)(STD_mMatrix | pos);
		}
	}

    /// <summary>
    /// Counters are aged first and current input is applied second. For example, a press on a 0
    /// slot sets 1, and the next held frame ages it to 2. On release the slot is aged and then
    /// overwritten with -1, and each following frame counts down from there. Pressing again while
    /// the slot is negative restarts it at 1.
    /// </summary>
    protected void STD_scanStick()
    {
		for (int i = 0; i < STICK_MAX; i++)
		{
			if (STD_mStick[i] > 0 && STD_mStick[i] < 127)
			{
				STD_mStick[i] = (sbyte)(STD_mStick[i] + 1);
			}
			else if (STD_mStick[i] < 0)
			{
				if (STD_mStick[i] == -128)
				{
					STD_mStick[i] = 0;
				}
				else
				{
					STD_mStick[i] = (sbyte)(STD_mStick[i] - 1);
				}
			}
		}
		STD_scanMatrix();
		for (int j = 0; j < STICK_MAX; j++)
		{
			if ((STD_mMatrix & (1 << j)) != 0)
			{
				if (STD_mStick[j] <= 0)
				{
					STD_mStick[j] = 1;
				}
			}
			else if (STD_mStick[j] > 0)
			{
				STD_mStick[j] = -1;
			}
		}
	}

    /// <summary>
    /// Reads the whole file name.ext and copies every byte regardless of size, so dst must hold the
    /// full file; the byte count is returned.
    /// </summary>
    protected unsafe int DOS_readAllBytes(void* dst, string name, string ext, ushort size)
    {
		byte[] bytes = File.ReadAllBytes(name + "." + ext);
		STD_memcpy(dst, bytes, 0, bytes.Length);
		return bytes.Length;
	}

    /// <summary>
    /// Adds packed BCD numbers of cap bytes, least significant byte first and low nibble first, and
    /// drops any carry out of the last byte. For example, 0x19 + 0x03 gives a low digit of 9+3=12,
    /// so 2 carry 1, then a high digit of 1+0+1=2, so the result is 0x22.
    /// </summary>
    protected unsafe void BCD_add(void* dst, void* val, byte cap)
    {
		int digit;
		byte* p_dst = (byte*)dst;
		byte carry = 0;
		byte* p_val = (byte*)val;
		for (int i = 0; i < cap; i++)
		{
			digit = (*p_dst & 15) + (*p_val & 15) + carry;
			if (digit >= 10)
			{
				digit -= 10;
				carry = 1;
			}
			else
			{
				carry = 0;
			}
			*p_dst = (byte)((*p_dst & 240) | digit);
			digit = (*p_dst >> 4 & 15) + (*p_val >> 4 & 15) + carry;
			if (digit >= 10)
			{
				digit -= 10;
				carry = 1;
			}
			else
			{
				carry = 0;
			}
			*p_dst = (byte)((*p_dst & 15) | digit << 4);
			p_dst++;
			p_val++;
		}
	}

    /// <summary>
    /// Subtracts in the same layout as BCD_add, and a borrow out of the last byte is dropped. For
    /// example, 0x20 - 0x01 gives a low digit of 0-1 → 9 borrow 1, then a high digit of 2-0-1=1, so
    /// the result is 0x19.
    /// </summary>
    protected unsafe void BCD_sub(void* dst, void* val, byte cap)
    {
		int digit;
		byte* p_dst = (byte*)dst;
		byte borrow = 0;
		byte* p_val = (byte*)val;
		for (int i = 0; i < cap; i++)
		{
			digit = (*p_dst & 15) - (*p_val & 15) - borrow;
			if (digit < 0)
			{
				digit += 10;
				borrow = 1;
			}
			else
			{
				borrow = 0;
			}
			*p_dst = (byte)((*p_dst & 240) | digit);
			digit = (*p_dst >> 4 & 15) - (*p_val >> 4 & 15) - borrow;
			if (digit < 0)
			{
				digit += 10;
				borrow = 1;
			}
			else
			{
				borrow = 0;
			}
			*p_dst = (byte)((*p_dst & 15) | digit << 4);
			p_dst++;
			p_val++;
		}
	}

    protected unsafe int STR_strlen(sbyte* s)
    {
		int len = 0;
		while (*s++ != 0)
		{
			len++;
		}
		return len;
	}

    /// <summary>
    /// Reads len records of 4 bytes each: flags, x cell, y cell and an argument. Flags &gt;&gt; 1
    /// == 0 makes a text label from the zero-terminated string rs[argument], converted through
    /// STR_ANK. Any other flags value makes a PriUshortZ that takes the argument as its value. Flag
    /// bit 0 sets visibility, and cells are 8 pixels. The table pointer is kept in
    /// Module1.TXT_mAXYI, so the table must stay at that address for the setters below.
    /// </summary>
    protected unsafe void TXT_addAXYI(byte* axyi, byte len, void** rs)
    {
		int num;
		MELVOTRO.Label label = null;
		PriUshortZ pri = null;
		string text = null;
		Module1.TXT_mAXYI = axyi;
		for (int i = 0; i < len; i++)
		{
			if (axyi[0] >> 1 == 0)
			{
				text = "";
				byte* ptr = (byte*)rs[axyi[3]];
				num = 0;
				while (ptr[num] != 0)
				{
					text += STR_ANK[ptr[num]];
					num++;
				}
				label = new MELVOTRO.Label(axyi[1] * 8, axyi[2] * 8, text, 8f);
				label.mVisible = (axyi[0] & 1) != 0;
				// Replacing the argument with the list index lets the TXT_set* methods find the
				// primitive again by record number.
				axyi[3] = (byte)TXT_mList.Count;
				TXT_mList.Add(label);
				PrimitiveEx.AddList(label);
			}
			else
			{
				pri = new PriUshortZ(axyi[1] * 8, axyi[2] * 8, axyi[3], 8f);
				pri.mVisible = (axyi[0] & 1) != 0;
				axyi[3] = (byte)TXT_mList.Count;
				TXT_mList.Add(pri);
				PrimitiveEx.AddList(pri);
			}
			axyi += 4;
		}
	}

    /// <summary>
    /// (idx &lt;&lt; 2) + 3 is the fourth byte of record idx; for example, idx 14 reads byte 59.
    /// Four bytes of val are read as one uint, and the cast throws if that record is a text label.
    /// </summary>
    protected unsafe void TXT_setBCD(byte idx, void* val)
    {
		((PriUshortZ)TXT_mList[Module1.TXT_mAXYI[(idx << 2) + 3]]).setBCD(*(uint*)val);
	}

    protected unsafe void TXT_setVisible(byte idx, byte val)
    {
		byte* ptr = Module1.TXT_mAXYI + (idx << 2);
		TXT_mList[ptr[3]].mVisible = val != 0;
	}

    protected unsafe void TXT_setUshort(byte idx, ushort val)
    {
		((PriUshortZ)TXT_mList[Module1.TXT_mAXYI[(idx << 2) + 3]]).setVal(val);
	}

    /// <summary>
    /// Builds the texture from the decoded bitmap and a BG whose cell counts are the bitmap size in
    /// 6×8-pixel tiles, shown in a 264×128-pixel viewport.
    /// </summary>
    protected unsafe void TUD_decode_6x8(byte* dst, byte* src)
    {
		int y = 32;
		int x = 24;
		Bitmap bitmap = TUD.getBitmap(src);
		mTex = new Texture(bitmap);
		mBG = new BG(11, 4, x, y, bitmap.Width / 6, bitmap.Height / 8, mTex.mID);
		mBG.setViewport(0, 0, 264, 128);
		PrimitiveEx.AddList(mBG);
	}

    [return: MarshalAs(UnmanagedType.U1)]
    protected bool PSG_isBGM()
    {
		return !mWoB.isDone();
	}

    [return: MarshalAs(UnmanagedType.U1)]
    protected bool PSG_isSE()
    {
		return !mWoSE.isDone();
	}

    /// <summary>
    /// Computes volume as (PSG_mVol+15)*8*(PSG_mMasterVol+7)/8. For example, both at 0 gives
    /// 120*7/8 = 105. A result of 0 or less returns null instead of rendering.
    /// </summary>
    protected byte[] PSG_createBGM()
    {
		int volume = (PSG_mVol + 15) * 8;
		volume = volume * (PSG_mMasterVol + 7) / 8;
		byte[] dataB;
		if (volume <= 0)
		{
			dataB = null;
		}
		else
		{
			dataB = TUMML.GetDataB(PSG_mPA, volume);
		}
		return dataB;
	}

    protected void PSG_playPA()
    {
		PSG_mBGM = PSG_createBGM();
		mWoB.playDB(PSG_mBGM);
	}

    /// <summary>
    /// Parses a part count byte, then for each part a little-endian 16-bit byte length followed by
    /// that many bytes read as little-endian words. For example, the bytes 04 00 aa bb cc dd give
    /// two words, 0xbbaa and 0xccdd.
    /// </summary>
    protected unsafe ushort[][] PSG_createPA(byte* val)
    {
		int part;
		int parts = *val;
		val++;
		ushort[][] array = new ushort[parts][];
		part = 0;
		while (part < parts)
		{
			int len = *val;
			val++;
			len += *val << 8;
			val++;
			len >>= 1;
			array[part] = new ushort[len];
			int word = 0;
			while (word < len)
			{
				array[part][word] = *val;
				val++;
				array[part][word] += (ushort)(*val << 8);
				val++;
				word++;
			}
			part++;
		}
		return array;
	}

    /// <summary>
    /// PSG_stop runs first so the old wave output is reset before the new parts are rendered and
    /// played.
    /// </summary>
    protected unsafe void PSG_setBGM(byte* val, sbyte vol)
    {
		PSG_mVol = vol;
		PSG_stop();
		PSG_mPA = PSG_createPA(val);
		PSG_playPA();
	}

    /// <summary>
    /// Re-renders the current BGM at the new volume, which restarts it from the beginning.
    /// </summary>
    protected void PSG_setMasterVol(sbyte val)
    {
		PSG_mMasterVol = val;
		if (PSG_mPA != null)
		{
			mWoB.reset();
			PSG_playPA();
		}
	}

    protected void PSG_setVol(int idx, byte val)
    {
	}

    protected unsafe void PSG_setSC(int idx, byte* val)
    {
	}

    /// <summary>
    /// Walks a table of a count byte followed by entries that each hold a 16-bit byte length and
    /// data, skipping pl entries by their lengths. It returns silently if pl is not below the count
    /// or the volume is 0 or less. For example, a master of 0 gives a volume of 7*40 = 280.
    /// Resetting mWoSE cuts off any effect already playing.
    /// </summary>
    protected unsafe void PSG_setPSE(byte* val, byte pl)
    {
		int volume = (PSG_mMasterVol + 7) * 40;
		if (volume <= 0)
		{
			return;
		}
		byte count = *val;
		val++;
		if (count <= pl)
		{
			return;
		}
		byte entry = 0;
		while (entry < count)
		{
			if (entry == pl)
			{
				break;
			}
			ushort skip = *val;
			val++;
			skip += (ushort)(*val << 8);
			val++;
			val += skip;
			entry += 1;
		}
		ushort len = *val;
		val++;
		len += (ushort)(*val << 8);
		val++;
		len >>= 1;
		ushort[][] array = new ushort[1][];
		array[0] = new ushort[len];
		for (int i = 0; i < len; i++)
		{
			array[0][i] = (ushort)(val[i << 1] | val[(i << 1) + 1] << 8);
		}
		mWoSE.reset();
		mWoSE.playDB(TUMML.GetDataB(array, volume));
	}

    /// <summary>
    /// Counts words up to the first one after index 0 whose low byte is zero, excluding that
    /// terminator; the first word is always taken. Unlike PSG_setPSE, this does not reset mWoSE
    /// first.
    /// </summary>
    protected unsafe void PSG_setSE(byte* val)
    {
		int i;
		ushort[][] array = new ushort[1][];
		int len = 0;
		do
		{
			len++;
		}
		while (val[len << 1] != 0);
		array[0] = new ushort[len];
		i = 0;
		while (i < len)
		{
			array[0][i] = (ushort)(val[i << 1] | val[(i << 1) + 1] << 8);
			i++;
		}
		mWoSE.playDB(TUMML.GetDataB(array, (PSG_mMasterVol + 7) * 40));
	}

    protected void PSG_setRepeat(byte val)
    {
		PSG_mRepeat = val;
	}

    protected void PSG_start()
    {
	}

    protected void PSG_startMixing()
    {
	}

    /// <summary>
    /// Clearing PSG_mBGM stops OnPaint from repeating it, and clearing PSG_mPA stops
    /// PSG_setMasterVol from re-rendering.
    /// </summary>
    protected void PSG_stop()
    {
		PSG_mBGM = null;
		PSG_mPA = null;
		mWoB.reset();
	}

    /// <summary>
    /// Casts each byte straight to a char with no STR_ANK mapping.
    /// </summary>
    protected unsafe string ToString(byte* src)
    {
		string text = "";
		while (*src != 0)
		{
			text += (char)src[0];
			src++;
		}
		return text;
	}

    protected void clearPlayer()
    {
		SCR_setName((sbyte)Module1.mPX, (sbyte)Module1.mPY, 0);
	}

    /// <summary>
    /// The tile name is mPHP*4 + mPDI; for example, mPHP 1 and mPDI 3 give 7. A nonzero mWaitDY
    /// clears bit 0, making it 6, and an odd mMuteki draws tile 0, so the player blinks on
    /// alternate values.
    /// </summary>
    protected void setPlayer()
    {
		byte name = (byte)((Module1.mPHP << 2) + Module1.mPDI);
		if (Module1.mWaitDY != 0)
		{
			name &= 254;
		}
		if ((Module1.mMuteki & 1) != 0)
		{
			name = 0;
		}
		SCR_setName((sbyte)Module1.mPX, (sbyte)Module1.mPY, name);
	}

    /// <summary>
    /// Plays a ready-made buffer instead of rendering through TUMML; storing it in PSG_mBGM lets
    /// OnPaint repeat it.
    /// </summary>
    protected void setBGM(int idx)
    {
		PSG_stop();
		PSG_mBGM = mBGMWave[idx];
		mWoB.playDB(PSG_mBGM);
	}

    /// <summary>
    /// Text record 14 shows the life count. Repeat is set to 0 so BGM 6 plays only once.
    /// </summary>
    protected void miss()
    {
		Module1.mPHP = 0;
		Module1.mTime = 32;
		Module1.mLife = (byte)(Module1.mLife - 1);
		TXT_setUshort(14, Module1.mLife);
		PSG_stop();
		setBGM(6);
		PSG_start();
		PSG_setRepeat(0);
		SCR_setName((sbyte)Module1.mPX, (sbyte)Module1.mPY, 0);
	}

    /// <summary>
    /// createMap and clearState run before setPlayer so the player is drawn onto the new map.
    /// </summary>
    protected void nextStage()
    {
		Module1.mStage = (byte)(Module1.mStage + 1);
		Module1.mMidium = 0;
		createMap();
		clearState();
		setPlayer();
		Module1.mBGMIdx = 5;
		PSG_stop();
		setBGM(2);
		PSG_start();
		Module1.mScene = 4;
	}

    /// <summary>
    /// Finds 10 strings enclosed in double quotes (byte 34), stores a pointer to each one's first
    /// character and writes 0 over its closing quote. The source is changed in place and must
    /// contain at least 20 quotes.
    /// </summary>
    protected unsafe void toAry(sbyte** dst, sbyte* src)
    {
		for (int i = 0; i < 10; i++)
		{
			while (*src != 34)
			{
				src++;
			}
			src++;
			dst[i] = src;
			while (*src != 34)
			{
				src++;
			}
			*src = 0;
		}
	}

    /// <summary>
    /// Alt combinations leave the key table unchanged, and the range check keeps writes inside the
    /// 256-entry STD_mKey.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
	{
		if (e.Alt)
		{
			return;
		}
		int value = (int)e.KeyCode;
		if (value >= 0 && value < 256)
		{
			STD_mKey[value] = 1;
		}
	}

    protected override void OnKeyUp(KeyEventArgs e)
	{
		if (e.Alt)
		{
			return;
		}
		int value = (int)e.KeyCode;
		if (value >= 0 && value < 256)
		{
			STD_mKey[value] = 0;
		}
	}

    /// <summary>
    /// A white gColor leaves texture colours unchanged, because the shader multiplies texels by it.
    /// The orthographic projection is 264×160 with top 0, so y grows downward.
    /// </summary>
    protected override void OnLoad(EventArgs e)
	{
		SetStyle(ControlStyles.Opaque, value: true);
		PrimitiveEx.SetClearColor(0f, 0f, 0.5f, 1f);
		GLL.enableProgram(sVert, sFrag);
		float[] array = new float[4];
		array[0] = 1f;
		array[1] = 1f;
		array[2] = 1f;
		array[3] = 1f;
		GLL.uniformLocation4fv("gColor", 1, array);
		Primitive.EnableAtrPos("position");
		Primitive.EnableAtrTex("texcoord");
		GLL.uniformMatrixOrtho("mvpMatrix", 0f, 264f, 160f, 0f, -128f, 127f);
	}

    /// <summary>
    /// When a tick is not due yet, it waits 1 ms and repaints without advancing. Input is scanned
    /// before onTick so the logic sees this frame's counters, and the BGM check replays finished
    /// music only when repeat is on.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
	{
		if (!checkFPS())
		{
			Task.Delay(1).Wait();
			Invalidate();
			return;
		}
		STD_scanStick();
		onTick();
		SCR_draw();
		if (PSG_mRepeat != 0 && mWoB != null && PSG_mBGM != null && mWoB.getFlagDoneDB())
		{
			mWoB.playDB(PSG_mBGM);
		}
		PrimitiveEx.DrawList();
		Invalidate();
	}

    /// <summary>
    /// Tick n is due once elapsed milliseconds exceed n*1000/15; for example, tick 3 is due after
    /// 200 ms. Only one tick is granted per call, so after a stall the following paints grant ticks
    /// back-to-back until they catch up.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    protected bool checkFPS()
    {
		if (mTickCount == 0)
		{
			mTickCount = Environment.TickCount;
		}
		bool result;
		if (Environment.TickCount - mTickCount - (long)mCount * 1000 / 15 > 0)
		{
			mCount++;
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

    /// <summary>
    /// Scales by the smaller of the two ratios to keep the 264×160 aspect; for example, a 792×500
    /// client area gives min(3, 3.125) = 3.
    /// </summary>
    protected override void OnSizeChanged(EventArgs e)
	{
		Size clientSize = ClientSize;
		GL.viewport(0, 0, 264, 160, Math.Min((float)(clientSize.Width / 264d), (float)(clientSize.Height / 160d)));
	}

    /// <summary>
    /// If GL setup throws, the finally block disposes the form, and the exception still propagates
    /// to the caller. The initial scale is 3.
    /// </summary>
    public Program()
	{
		TXT_mList = new List<PrimitiveEx>();
		mWoB = new TUWaveOut();
		mWoSE = new TUWaveOut();
		PSG_mMasterVol = 0;
		PSG_mSEVol = 0;
		PSG_mRepeat = 1;
		mBGMWave = new byte[10][];
		mCount = 0;
		mTickCount = 0;
		bool flag = false;
		try
		{
			SetStyle(ControlStyles.Opaque, value: true);
			GL.init(base.Handle);
			GL.viewport(0, 0, 264, 160, 3f);
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				Dispose(disposing: true);
			}
		}
	}

    /// <summary>
    /// Sets the button layout, the key and stick tables, the character map and the shader sources
    /// before any instance is created.
    /// </summary>
    static Program()
	{
		STICK_MAX = 8;
		STICK_Y = 7;
		STICK_X = 6;
		STICK_B = 5;
		STICK_A = 4;
		STICK_LEFT = 3;
		STICK_DOWN = 2;
		STICK_RIGHT = 1;
		STICK_UP = 0;
		STD_mKey = new byte[256];
		STD_sRnd = new Random();
		STD_mStick = new sbyte[STICK_MAX];
		STD_mJoyError = false;
		STR_ANK = new char[256];
		STR_ANK[0] = '\u3000';
		STR_ANK[1] = '月';
		STR_ANK[2] = '火';
		STR_ANK[3] = '水';
		STR_ANK[4] = '木';
		STR_ANK[5] = '金';
		STR_ANK[6] = '土';
		STR_ANK[7] = '日';
		STR_ANK[8] = '年';
		STR_ANK[9] = '円';
		STR_ANK[10] = '時';
		STR_ANK[11] = '分';
		STR_ANK[12] = '秒';
		STR_ANK[13] = '百';
		STR_ANK[14] = '千';
		STR_ANK[15] = '万';
		STR_ANK[16] = 'π';
		STR_ANK[17] = '┻';
		STR_ANK[18] = '┳';
		STR_ANK[19] = '┫';
		STR_ANK[20] = '┣';
		STR_ANK[21] = '╋';
		STR_ANK[22] = '┃';
		STR_ANK[23] = '━';
		STR_ANK[24] = '┏';
		STR_ANK[25] = '┓';
		STR_ANK[26] = '┗';
		STR_ANK[27] = '┛';
		STR_ANK[28] = '×';
		STR_ANK[29] = '大';
		STR_ANK[30] = '中';
		STR_ANK[31] = '小';
		STR_ANK[32] = '\u3000';
		STR_ANK[33] = '！';
		STR_ANK[34] = '”';
		STR_ANK[35] = '＃';
		STR_ANK[36] = '＄';
		STR_ANK[37] = '％';
		STR_ANK[38] = '＆';
		STR_ANK[39] = '’';
		STR_ANK[40] = '（';
		STR_ANK[41] = '）';
		STR_ANK[42] = '＊';
		STR_ANK[43] = '＋';
		STR_ANK[44] = '，';
		STR_ANK[45] = '－';
		STR_ANK[46] = '．';
		STR_ANK[47] = '／';
		STR_ANK[48] = '０';
		STR_ANK[49] = '１';
		STR_ANK[50] = '２';
		STR_ANK[51] = '３';
		STR_ANK[52] = '４';
		STR_ANK[53] = '５';
		STR_ANK[54] = '６';
		STR_ANK[55] = '７';
		STR_ANK[56] = '８';
		STR_ANK[57] = '９';
		STR_ANK[58] = '：';
		STR_ANK[59] = '；';
		STR_ANK[60] = '＜';
		STR_ANK[61] = '＝';
		STR_ANK[62] = '＞';
		STR_ANK[63] = '？';
		STR_ANK[64] = '＠';
		STR_ANK[65] = 'Ａ';
		STR_ANK[66] = 'Ｂ';
		STR_ANK[67] = 'Ｃ';
		STR_ANK[68] = 'Ｄ';
		STR_ANK[69] = 'Ｅ';
		STR_ANK[70] = 'Ｆ';
		STR_ANK[71] = 'Ｇ';
		STR_ANK[72] = 'Ｈ';
		STR_ANK[73] = 'Ｉ';
		STR_ANK[74] = 'Ｊ';
		STR_ANK[75] = 'Ｋ';
		STR_ANK[76] = 'Ｌ';
		STR_ANK[77] = 'Ｍ';
		STR_ANK[78] = 'Ｎ';
		STR_ANK[79] = 'Ｏ';
		STR_ANK[80] = 'Ｐ';
		STR_ANK[81] = 'Ｑ';
		STR_ANK[82] = 'Ｒ';
		STR_ANK[83] = 'Ｓ';
		STR_ANK[84] = 'Ｔ';
		STR_ANK[85] = 'Ｕ';
		STR_ANK[86] = 'Ｖ';
		STR_ANK[87] = 'Ｗ';
		STR_ANK[88] = 'Ｘ';
		STR_ANK[89] = 'Ｙ';
		STR_ANK[90] = 'Ｚ';
		STR_ANK[91] = '［';
		STR_ANK[92] = '￥';
		STR_ANK[93] = '］';
		STR_ANK[94] = '＾';
		STR_ANK[95] = '＿';
		STR_ANK[96] = '‘';
		STR_ANK[97] = 'ａ';
		STR_ANK[98] = 'ｂ';
		STR_ANK[99] = 'ｃ';
		STR_ANK[100] = 'ｄ';
		STR_ANK[101] = 'ｅ';
		STR_ANK[102] = 'ｆ';
		STR_ANK[103] = 'ｇ';
		STR_ANK[104] = 'ｈ';
		STR_ANK[105] = 'ｉ';
		STR_ANK[106] = 'ｊ';
		STR_ANK[107] = 'ｋ';
		STR_ANK[108] = 'ｌ';
		STR_ANK[109] = 'ｍ';
		STR_ANK[110] = 'ｎ';
		STR_ANK[111] = 'ｏ';
		STR_ANK[112] = 'ｐ';
		STR_ANK[113] = 'ｑ';
		STR_ANK[114] = 'ｒ';
		STR_ANK[115] = 'ｓ';
		STR_ANK[116] = 'ｔ';
		STR_ANK[117] = 'ｕ';
		STR_ANK[118] = 'ｖ';
		STR_ANK[119] = 'ｗ';
		STR_ANK[120] = 'ｘ';
		STR_ANK[121] = 'ｙ';
		STR_ANK[122] = 'ｚ';
		STR_ANK[123] = '｛';
		STR_ANK[124] = '｜';
		STR_ANK[125] = '｝';
		STR_ANK[126] = '～';
		STR_ANK[127] = '\u3000';
		STR_ANK[128] = '▲';
		STR_ANK[129] = '▼';
		STR_ANK[130] = '★';
		STR_ANK[131] = '◆';
		STR_ANK[132] = '○';
		STR_ANK[133] = '●';
		STR_ANK[134] = 'を';
		STR_ANK[135] = 'ぁ';
		STR_ANK[136] = 'ぃ';
		STR_ANK[137] = 'ぅ';
		STR_ANK[138] = 'ぇ';
		STR_ANK[139] = 'ぉ';
		STR_ANK[140] = 'ゃ';
		STR_ANK[141] = 'ゅ';
		STR_ANK[142] = 'ょ';
		STR_ANK[143] = 'っ';
		STR_ANK[144] = '\u3000';
		STR_ANK[145] = 'あ';
		STR_ANK[146] = 'い';
		STR_ANK[147] = 'う';
		STR_ANK[148] = 'え';
		STR_ANK[149] = 'お';
		STR_ANK[150] = 'か';
		STR_ANK[151] = 'き';
		STR_ANK[152] = 'く';
		STR_ANK[153] = 'け';
		STR_ANK[154] = 'こ';
		STR_ANK[155] = 'さ';
		STR_ANK[156] = 'し';
		STR_ANK[157] = 'す';
		STR_ANK[158] = 'せ';
		STR_ANK[159] = 'そ';
		STR_ANK[160] = '\u3000';
		STR_ANK[161] = '。';
		STR_ANK[162] = '「';
		STR_ANK[163] = '」';
		STR_ANK[164] = '、';
		STR_ANK[165] = '・';
		STR_ANK[166] = 'ヲ';
		STR_ANK[167] = 'ァ';
		STR_ANK[168] = 'ィ';
		STR_ANK[169] = 'ゥ';
		STR_ANK[170] = 'ェ';
		STR_ANK[171] = 'ォ';
		STR_ANK[172] = 'ャ';
		STR_ANK[173] = 'ュ';
		STR_ANK[174] = 'ョ';
		STR_ANK[175] = 'ッ';
		STR_ANK[176] = 'ー';
		STR_ANK[177] = 'ア';
		STR_ANK[178] = 'イ';
		STR_ANK[179] = 'ウ';
		STR_ANK[180] = 'エ';
		STR_ANK[181] = 'オ';
		STR_ANK[182] = 'カ';
		STR_ANK[183] = 'キ';
		STR_ANK[184] = 'ク';
		STR_ANK[185] = 'ケ';
		STR_ANK[186] = 'コ';
		STR_ANK[187] = 'サ';
		STR_ANK[188] = 'シ';
		STR_ANK[189] = 'ス';
		STR_ANK[190] = 'セ';
		STR_ANK[191] = 'ソ';
		STR_ANK[192] = 'タ';
		STR_ANK[193] = 'チ';
		STR_ANK[194] = 'ツ';
		STR_ANK[195] = 'テ';
		STR_ANK[196] = 'ト';
		STR_ANK[197] = 'ナ';
		STR_ANK[198] = 'ニ';
		STR_ANK[199] = 'ヌ';
		STR_ANK[200] = 'ネ';
		STR_ANK[201] = 'ノ';
		STR_ANK[202] = 'ハ';
		STR_ANK[203] = 'ヒ';
		STR_ANK[204] = 'フ';
		STR_ANK[205] = 'ヘ';
		STR_ANK[206] = 'ホ';
		STR_ANK[207] = 'マ';
		STR_ANK[208] = 'ミ';
		STR_ANK[209] = 'ム';
		STR_ANK[210] = 'メ';
		STR_ANK[211] = 'モ';
		STR_ANK[212] = 'ヤ';
		STR_ANK[213] = 'ユ';
		STR_ANK[214] = 'ヨ';
		STR_ANK[215] = 'ラ';
		STR_ANK[216] = 'リ';
		STR_ANK[217] = 'ル';
		STR_ANK[218] = 'レ';
		STR_ANK[219] = 'ロ';
		STR_ANK[220] = 'ワ';
		STR_ANK[221] = 'ン';
		STR_ANK[222] = '゛';
		STR_ANK[223] = '゜';
		STR_ANK[224] = 'た';
		STR_ANK[225] = 'ち';
		STR_ANK[226] = 'つ';
		STR_ANK[227] = 'て';
		STR_ANK[228] = 'と';
		STR_ANK[229] = 'な';
		STR_ANK[230] = 'に';
		STR_ANK[231] = 'ぬ';
		STR_ANK[232] = 'ね';
		STR_ANK[233] = 'の';
		STR_ANK[234] = 'は';
		STR_ANK[235] = 'ひ';
		STR_ANK[236] = 'ふ';
		STR_ANK[237] = 'へ';
		STR_ANK[238] = 'ほ';
		STR_ANK[239] = 'ま';
		STR_ANK[240] = 'み';
		STR_ANK[241] = 'む';
		STR_ANK[242] = 'め';
		STR_ANK[243] = 'も';
		STR_ANK[244] = 'や';
		STR_ANK[245] = 'ゆ';
		STR_ANK[246] = 'よ';
		STR_ANK[247] = 'ら';
		STR_ANK[248] = 'り';
		STR_ANK[249] = 'る';
		STR_ANK[250] = 'れ';
		STR_ANK[251] = 'ろ';
		STR_ANK[252] = 'わ';
		STR_ANK[253] = 'ん';
		STR_ANK[254] = '\u3000';
		STR_ANK[255] = '\u3000';
		// The fragment shader discards texels whose alpha is 0, so transparent tile pixels show
		// what is behind them.
		sFrag = "precision mediump float;uniform sampler2D texture;varying vec2 vTexCoord;varying vec4 vColor;void main( void ){\tvec4\tsmpColor = texture2D( texture, vTexCoord ) * vColor;\tif( smpColor.a == 0.0 )\t\tdiscard;\tgl_FragColor = smpColor;}";
		sVert = "attribute vec2 texcoord;attribute vec3 position;uniform mat4 mvpMatrix;uniform vec4 gColor;varying vec2 vTexCoord;varying vec4 vColor;void main( void ){\tvColor = gColor;\tvTexCoord = texcoord;\tgl_Position = mvpMatrix * vec4( position, 1.0 );}";
	}
}
