// Client.cs

using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace IxtaDor
{
	////////////////////////////////////////////////////////////////
	// コマンド＆レジスタClient
	////////////////////////////////////////////////////////////////
	public class Client : Form
	{
		//
		// コマンド
		//
		public static byte
			END         = (byte)0 , FLD         = (byte)1  , INC         = (byte)16 , INT         = (byte)32 , JMP         = (byte)48 , JMP_CX     = (byte)49 ,
			JMP_DX      = (byte)50, JMPS        = (byte)51 , JMPL        = (byte)52 , JNC         = (byte)53 , JC          = (byte)54 , MOV        = (byte)64 ,
			MOV_AR      = (byte)65, MOV_RA      = (byte)66 , MOV_BX_DX   = (byte)67 , MOV_CX_DX   = (byte)68 , MOV_DI_DX   = (byte)69 , PUSH       = (byte)80 ,
			PUSHL       = (byte)81,
		AX          = (byte) 0, AL          = (byte) 1 , AH          = (byte) 2 , BX          = (byte) 3 , BL          = (byte) 4 , BH         = (byte) 5 ,
		CX          = (byte) 6, CL          = (byte) 7 , CH          = (byte) 8 , DX          = (byte) 9 , DL          = (byte)10 , DH         = (byte)11 ,
		DI          = (byte)12, DS          = (byte)13 , SI          = (byte)14 ,
		AB          = (byte)16, //              Array of Bytes
		BG          = (byte)32, //              BackGround
		GL          = (byte)33, //              Graphics Library
		GX          = (byte)34, //              Graphics
		PC          = (byte)35, //              PriChars
		PI          = (byte)36, //              Picture
		PR          = (byte)37, //              Primitive
		PS          = (byte)38, //              PriStr
		PT          = (byte)39, //              PriTile
		RI          = (byte)40, //              RawImage
		SP          = (byte)41, //              Sprite
		TF          = (byte)42, //              TexFont
		TT          = (byte)43, //              TexTile
		TX          = (byte)44, //              Texture
		WO          = (byte)45, //              WaveOut
		ML          = (byte)46, //              MML
		//
		//
		//
		AB_CREP     = 0,        //              create
		AB_SET      = 1,        //              set
		//
		BG_DRF      = 0,        //              drawFull
		BG_NEW      = 1,        //              new
		BG_SF_X     = 2,        //              set X
		BG_SF_Y     = 3,        //              set Y
		BG_SF_W     = 4,        //              set Width
		BG_SF_H     = 5,        //              set Height
		BG_SIA      = 6,        //              set Index All
		BG_SIB      = 7,        //              set Index
		//
		GL_FLS      = 0,
		//
		GX_CLR      = 0,        //              Clear
		GX_DSR      = 1,        //              Draw String
		GX_FRCP     = 2,        //              Fill Rect
		GX_INIP     = 3,        //              Init
		GX_SWB      = 4,        //              Swap Buffers
		//
		ML_GDT      = 0,        //              Get Data from Text
		//
		PC_CLB      = 0,        //              clear Back Color
		PC_CRF      = 1,        //              create FABGR
		PC_DRW      = 2,        //              draw
		PC_NEW      = 3,        //              new
		PC_SBC      = 4,        //              set Back Color ABGR2222
		PC_SFC      = 5,        //              set Fore Color ABGR2222
		PC_SST      = 6,        //              set String
		PC_SXY      = 7,        //              set X Y
		//
		PI_CFB      = 0,        //              create From Bin
		PI_NEW      = 1,        //              new
		//
		PR_CRC      = 0,        //              create Rect
		PR_DRW      = 1,        //              draw
		PR_RR3P     = 2,        //              renew Rect3
		//
		PS_CREP     = 0,        //              create
		PS_DRW      = 1,        //              draw
		PS_SST      = 2,        //              set String
		//
		PT_CRE      = 0,        //              new
		//
		RI_CFP      = 0,        //              create From Picture
		RI_CLNP     = 1,        //              clone
		RI_NEW      = 2,        //              new
		RI_S1D      = 3,        //              set 1-bit Data
		//
		SP_DRW      = 0,        //              draw
		SP_NEWP     = 1,        //              new
		SP_SCI      = 2,        //              set Cell Index
		SP_SCC      = 3,        //              set Cell Clm
		SP_SCR      = 4,        //              set Cell Row
		SP_SWH      = 5,        //              set Width Height
		SP_SXY      = 6,        //              set X Y
		//
		TF_CRE      = 0,        //              create
		TF_NEW      = 1,        //              new
		TF_NHK      = 2,        //              new from TexTile
		TF_IHC      = 3,        //              init hCode
		TF_SHW      = 4,        //              set hWidth
		TF_SLH      = 5,        //              set line height
		TF_WFI      = 6,        //              write font image
		//
		TT_NEWP     = 0,        //              new
		TT_STCP     = 1,        //              set texture coord
		//
		TX_CRE      = 0,        //              create
		TX_SI2      = 1,        //              texSubImage2D
		//
		WO_NEW      = 0,        //              new
		WO_CSQP     = 1,        //              create Square
		WO_GDB      = 2,        //              get Flag Done DB
		WO_PDB      = 3,        //              play DB
		WO_SVLR     = 4;        //              set Volume Left Right
		//
		public List<object> mObj;
		/// <summary>
		/// Register file. All registers are 16 bits. DS:DI together form a 32-bit offset for
		/// AB_SET. SI is the distance from the current position to inline data. After every create,
		/// DX holds the new object's table index.
		/// </summary>
		public ushort mAX, mBX, mCX, mDX, mDI, mDS, mSI;
		/// <summary>
		/// Carry flag. It is written only by GX init and WO_GDB and read by JC and JNC.
		/// </summary>
		public bool mCF;
		/// <summary>
		/// Operand stacks. FLD fills mF, PUSH fills mS16 and PUSHL fills mS32. Handlers pop in the
		/// reverse of the order the emitters push.
		/// </summary>
		public Stack<float> mF;
		public Stack<ushort> mS16;
		public Stack<uint> mS32;
		/// <summary>
		/// Scratch memory of 256 bytes for MOV_AR and MOV_RA. A byte index always fits.
		/// </summary>
		public byte[] mWrk;
		////////////////////////////////////////////////////////////////
		// コンストラクタ
		////////////////////////////////////////////////////////////////
		public Client()
		{	mObj = new List<object>();
			// mObj is the object table. Every instruction refers to objects by their position in
			// it. Nothing shown removes entries, so an index stays valid once it has been handed
			// out.
			mF = new Stack<float>();
			mS16 = new Stack<ushort>();
			mS32 = new Stack<uint>();
			mWrk = new byte[0x100];
			try
			{	SetStyle(ControlStyles.Opaque, true);
			}
			catch
			{	Dispose(true);throw;
			}
		}
		////////////////////////////////////////////////////////////////
		// 変換
		////////////////////////////////////////////////////////////////
		public static uint ToUInt(byte[] buf, int idx)
		{	uint val = buf[idx];
			// The bytes are little-endian: buf[idx] is the lowest. For example, 01 02 03 04 gives
			// 0x04030201. idx + 3 must be inside buf.
			++idx;val |= (uint)buf[idx] << 8;
			++idx;val |= (uint)buf[idx] << 16;
			++idx;val |= (uint)buf[idx] << 24;
			return val;
		}
		public static ushort ToUShort(byte[] buf, int idx)
		{	ushort val = buf[idx];
			// The shift is done in int, then cast back. For example, 0x34 0x12 gives 0x1234.
			++idx;val = (ushort)(val | buf[idx] << 8);
			return val;
		}
		////////////////////////////////////////////////////////////////
		// コマンドの生成
		////////////////////////////////////////////////////////////////
		//
		// AB_Create
		//
		public static byte[] AB_Create(byte[] buf)
		{	List<byte> lst;
			lst = new List<byte>();
			uint len;
			len = (uint)buf.Length;
			//
			lst.Add(MOV);
			lst.Add(AH);
			lst.Add(AB_CREP);
			lst.Add(MOV);
			lst.Add(SI);
			lst.Add(5);
			lst.Add(0);
			lst.Add(PUSHL);
			// The length goes out twice: on the 32-bit stack as the size to copy, and as the jump
			// distance.
			lst.Add((byte)len);
			lst.Add((byte)(len >> 8));
			lst.Add((byte)(len >> 16));
			lst.Add((byte)(len >> 24));
			lst.Add(INT);
			lst.Add(AB);
			lst.Add(JMPL);
			lst.Add((byte)len);
			lst.Add((byte)(len >> 8));
			lst.Add((byte)(len >> 16));
			lst.Add((byte)(len >> 24));
			lst.AddRange(buf);
			//
			return lst.ToArray();
		}
		//
		// AB_set
		//
		public static byte[] AB_set(int idx, uint off, byte[] val)
		{	List<byte> lst;
			lst = new List<byte>();
			//
			lst.Add(MOV);
			lst.Add(AH);
			lst.Add(AB_SET);
			lst.Add(MOV);
			lst.Add(BX);
			// BX is set once. Each byte then reloads AL, DI and DS because the offset changes. The
			// DS half changes too when off crosses a 64K boundary. Each byte costs 16 bytes of
			// code.
			lst.Add((byte)idx);
			lst.Add((byte)(idx >> 8));
			for (int i = 0;i < val.Length;++i)
			{	lst.Add(MOV);
				lst.Add(AL);
				lst.Add(val[i]);
				lst.Add(MOV);
				lst.Add(DI);
				lst.Add((byte)(off));
				lst.Add((byte)(off >> 8));
				lst.Add(MOV);
				lst.Add(DS);
				lst.Add((byte)(off >> 16));
				lst.Add((byte)(off >> 24));
				lst.Add(INT);
				lst.Add(AB);
				++off;
			}
			return lst.ToArray();
		}
		//
		public static byte[] AB_set(int idx, uint off, byte val)
		{	return new byte[]
			{	MOV, AX, val, AB_SET,
				MOV, BX, (byte)idx, (byte)(idx >> 8),
				MOV, DI, (byte)off, (byte)(off >> 8),
				MOV, DS, (byte)(off >> 16), (byte)(off >> 24),
				INT, AB
			};
		}
		//
		// AB_setBX
		//
		public static byte[] AB_setBX(uint off, byte val)
		{	return new byte[]
			{	MOV, AX, val, AB_SET,
				MOV, DI, (byte)off, (byte)(off >> 8),
				MOV, DS, (byte)(off >> 16), (byte)(off >> 24),
				INT, AB
			};
		}
		//
		// BG_drawFull
		//
		public static byte[] BG_drawFull(ushort idx)
		{	return new byte[]
			{	MOV, AH, BG_DRF,
				MOV, BX, (byte)idx, (byte)(idx >> 8),
				INT, BG
			};
		}
		/// <summary>
		/// The ...BX variants leave BX alone, so they act on whatever index an earlier instruction
		/// left there, often the DX result of a create.
		/// </summary>
		public static byte[] BG_drawFullBX()
		{	return new byte[]
			{	MOV, AH, BG_DRF,
				INT, BG
			};
		}
		//
		// BG_New
		//
		public static byte[] BG_New(ushort pt)
		{	return new byte[]
			{	MOV, AH, BG_NEW,
				MOV, BX, (byte)pt, (byte)(pt>>8),
				INT, BG
			};
		}
		public static byte[] BG_NewBX()
		{	return new byte[]
			{	MOV, AH, BG_NEW,
				INT, BG
			};
		}
		//
		// BG_setX
		//
		public static byte[] BG_setX(ushort idx, float val)
		{	return BG_setFloat(idx, 0, val);
		}
		//
		// BG_setY
		//
		public static byte[] BG_setY(ushort idx, float val)
		{	return BG_setFloat(idx, 1, val);
		}
		//
		// BG_setWidth
		//
		public static byte[] BG_setWidth(ushort idx, float val)
		{	return BG_setFloat(idx, 2, val);
		}
		//
		// BG_setHeight
		//
		public static byte[] BG_setHeight(ushort idx, float val)
		{	return BG_setFloat(idx, 3, val);
		}
		//
		// BG_setXBX
		//
		public static byte[] BG_setXBX(float val)
		{	return BG_setFloatBX(0, val);
		}
		//
		// BG_setYBX
		//
		public static byte[] BG_setYBX(float val)
		{	return BG_setFloatBX(1, val);
		}
		//
		// BG_setWidthBX
		//
		public static byte[] BG_setWidthBX(float val)
		{	return BG_setFloatBX(2, val);
		}
		//
		// BG_setHeightBX
		//
		public static byte[] BG_setHeightBX(float val)
		{	return BG_setFloatBX(3, val);
		}
		//
		public static byte[] BG_setFloat(ushort idx, int p, float val)
		{	List<byte> lst;
			lst = new List<byte>();
			//
			lst.Add(MOV);lst.Add(AH);lst.Add((byte)(p+BG_SF_X));
			lst.Add(MOV);lst.Add(BX);lst.Add((byte)idx);lst.Add((byte)(idx>>8));
			// The float goes out with BitConverter, and the machine reads it back with
			// BitConverter.ToSingle. Both use the byte order of the running machine.
			lst.Add(FLD);lst.AddRange(BitConverter.GetBytes(val));
			lst.Add(INT);lst.Add(BG);
			return lst.ToArray();
		}
		//
		public static byte[] BG_setFloatBX(int p, float val)
		{	List<byte> lst;
			lst = new List<byte>();
			//
			lst.Add(MOV);lst.Add(AH);lst.Add((byte)(p+BG_SF_X));
			lst.Add(FLD);lst.AddRange(BitConverter.GetBytes(val));
			lst.Add(INT);lst.Add(BG);
			return lst.ToArray();
		}
		//
		// BG_setIndex
		//
		public static byte[] BG_setIndex(ushort idx, ushort ary, ushort x, ushort y, byte layer)
		{	return new byte[]
			{	MOV, AX, layer, BG_SIB,
				MOV, BX, (byte)idx, (byte)(idx>>8),
				MOV, CX, (byte)ary, (byte)(ary>>8),
				PUSH, (byte)x, (byte)(x>>8),
				PUSH, (byte)y, (byte)(y>>8),
				INT, BG
			};
		}
		/// <summary>
		/// Expects BX to hold the BG index. CX names the byte[] map.
		/// </summary>
		public static byte[] BG_setIndexBX(ushort ary, ushort x, ushort y, byte layer)
		{	return new byte[]
			{	MOV, AX, layer, BG_SIB,
				MOV, CX, (byte)ary, (byte)(ary>>8),
				PUSH, (byte)x, (byte)(x>>8),
				PUSH, (byte)y, (byte)(y>>8),
				INT, BG
			};
		}
		/// <summary>
		/// Expects both BX (BG) and CX (map array) to be set already.
		/// </summary>
		public static byte[] BG_setIndexBXCX(ushort x, ushort y, byte layer)
		{	return new byte[]
			{	MOV, AX, layer, BG_SIB,
				PUSH, (byte)x, (byte)(x>>8),
				PUSH, (byte)y, (byte)(y>>8),
				INT, BG
			};
		}
		/// <summary>
		/// CX is the table index of the byte[] holding the whole map.
		/// </summary>
		public static byte[] BG_setIndexAll(ushort idx, ushort map3)
		{	return new byte[]
			{	MOV, AH, BG_SIA,
				MOV, BX, (byte)idx, (byte)(idx>>8),
				MOV, CX, (byte)map3, (byte)(map3>>8),
				INT, BG
			};
		}
		//
		// GX_Clear
		//
		public static byte[] GX_Clear()
		{	return new byte[]
			{	MOV, AH, GX_CLR,
				INT, GX
			};
		}
		//
		// GX_DrawString
		//
		// s:   UTF-8で送る
		//
		public static byte[] GX_DrawString(string s, ushort x, ushort y, byte abgr2222)
		{	byte[] ary = null;
			List<byte> lst = null;
			ary = Encoding.UTF8.GetBytes(s);
			lst = new List<byte>();
			// AL is the ABGR2222 color and AH the sub-command, both from one "MOV, AX".
			lst.Add(MOV);lst.Add(AX);lst.Add(abgr2222);lst.Add(GX_DSR);
			lst.Add(MOV);lst.Add(BX);lst.Add((byte)x);	lst.Add((byte)(x>>8));
			lst.Add(MOV);lst.Add(CX);lst.Add((byte)y);	lst.Add((byte)(y>>8));
			// The length is written as 16 bits, so the UTF-8 text must stay below 65536 bytes. It
			// is skipped through JMP_DX, which is signed, so the real limit is 32767 bytes.
			lst.Add(MOV);lst.Add(DX);lst.Add((byte)ary.Length);lst.Add((byte)(ary.Length>>8));
			// SI = 1 because the single JMP_DX byte sits between the INT and the text.
			lst.Add(MOV);lst.Add(SI);lst.Add(1);	lst.Add(0);
			lst.Add(INT);lst.Add(GX);
			lst.Add(JMP_DX);
			lst.AddRange(ary);
			ary = lst.ToArray();
			return ary;
		}
		//
		// GX_FillRect
		//
		public static byte[] GX_FillRect(short x, short y, short width, short height, byte abgr2222)
		{	return new byte[]
			{	MOV, AX, abgr2222, GX_FRCP,
				PUSH, (byte)x, (byte)(x>>8),
				PUSH, (byte)y, (byte)(y>>8),
				PUSH, (byte)width, (byte)(width>>8),
				PUSH, (byte)height, (byte)(height>>8),
				INT, GX
			};
		}
		//
		// GX_Init
		//
		public static byte[] GX_Init(short width, short height, float mag, byte resize)
		{	List<byte> lst = null;
			lst = new List<byte>();
			lst.Add(MOV);	lst.Add(AH);	lst.Add(GX_INIP);
			// The resize byte is read back as a signed byte.
			lst.Add(MOV);	lst.Add(AL);	lst.Add(resize);
			lst.Add(MOV);	lst.Add(BX);	lst.Add((byte)width); lst.Add((byte)(width>>8));
			lst.Add(MOV);	lst.Add(CX);	lst.Add((byte)height); lst.Add((byte)(height>>8));
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(mag));
			lst.Add(INT);	lst.Add(GX);
			return lst.ToArray();
		}
		//
		// GX_SwapBuffers
		//
		public static byte[] GX_SwapBuffers()
		{	return new byte[]
			{	MOV, AH, GX_SWB,
				INT, GX
			};
		}
		//
		// PC_New
		//
		public static byte[] PC_New(ushort tf)
		{	return new byte[]
			{	MOV, AH, PC_NEW,
				MOV, BX, (byte)tf, (byte)(tf>>8),
				INT, PC
			};
		}
		/// <summary>
		/// Expects BX to hold the TexFont index.
		/// </summary>
		public static byte[] PC_NewBX()
		{	return new byte[]
			{	MOV, AH, PC_NEW,
				INT, PC
			};
		}
		//
		// PC_clearBackColor
		//
		public static byte[] PC_clearBackColor(ushort idx, byte bc)
		{	return new byte[]
			{	MOV, AX, bc, PC_CLB,
				MOV, BX, (byte)idx, (byte)(idx >> 8),
				INT, PC
			};
		}
		public static byte[] PC_clearBackColorBX(byte bc)
		{	return new byte[]
			{	MOV, AX, bc, PC_CLB,
				INT, PC
			};
		}
		//
		// PC_createFABGR
		//
		public static byte[] PC_createFABGR(ushort idx, ushort length)
		{	return new byte[]
			{	MOV, AH, PC_CRF,
				MOV, BX, (byte)idx, (byte)(idx >> 8),
				MOV, CX, (byte)length, (byte)(length >> 8),
				INT, PC
			};
		}
		public static byte[] PC_createFABGRBX(ushort length)
		{	return new byte[]
			{	MOV, AH, PC_CRF,
				MOV, CX, (byte)length, (byte)(length >> 8),
				INT, PC
			};
		}
		//
		// PC_draw
		//
		public static byte[] PC_draw(ushort[] idx)
		{	List<byte> lst;
			lst = new List<byte>();
			lst.Add(MOV);
			lst.Add(AH);
			lst.Add(PC_DRW);
			for (int i = 0;i < idx.Length;++i)
			{	lst.Add(MOV);
				lst.Add(BX);
				lst.Add((byte)idx[i]);
				lst.Add((byte)(idx[i] >> 8));
				lst.Add(INT);
				lst.Add(PC);
			}
			return lst.ToArray();
		}
		//
		public static byte[] PC_draw(ushort idx)
		{	return new byte[]
			{	MOV, AH, PC_DRW,
				MOV, BX, (byte)idx, (byte)(idx >> 8),
				INT, PC
			};
		}
		public static byte[] PC_drawBX()
		{	return new byte[]
			{	MOV, AH, PC_DRW,
				INT, PC
			};
		}
		//
		// PC_setBackColorABGR2222
		//
		public static byte[] PC_setBackColorABGR2222(ushort idx, ushort off, byte abgr2222)
		{	return new byte[]
			{	MOV, AH, PC_SBC,
				MOV, AL, abgr2222,
				MOV, BX, (byte)idx, (byte)(idx>>8),
				MOV, CX, (byte)off, (byte)(off>>8),
				INT, PC
			};
		}
		public static byte[] PC_setBackColorABGR2222BX(ushort off, byte abgr2222)
		{	return new byte[]
			{	MOV, AH, PC_SBC,
				MOV, AL, abgr2222,
				MOV, CX, (byte)off, (byte)(off>>8),
				INT, PC
			};
		}
		//
		// PC_setForeColorABGR2222
		//
		public static byte[] PC_setForeColorABGR2222(ushort idx, ushort off, byte abgr2222)
		{	return new byte[]
			{	MOV, AH, PC_SFC,
				MOV, AL, abgr2222,
				MOV, BX, (byte)idx, (byte)(idx>>8),
				MOV, CX, (byte)off, (byte)(off>>8),
				INT, PC
			};
		}
		public static byte[] PC_setForeColorABGR2222BX(ushort off, byte abgr2222)
		{	return new byte[]
			{	MOV, AH, PC_SFC,
				MOV, AL, abgr2222,
				MOV, CX, (byte)off, (byte)(off>>8),
				INT, PC
			};
		}
		//
		// PC_setString
		//
		public static byte[] PC_setString(ushort idx, string s)
		{	List<byte> lst;
			lst = new List<byte>();
			lst.Add(MOV);
			lst.Add(BX);
			lst.Add((byte)idx);
			lst.Add((byte)(idx >> 8));
			// The BX load comes first. The shared tail then sets AH, CX and SI, raises the INT,
			// and skips the text with JMP_CX.
			lst.AddRange(PC_setStringBX(s));
			return lst.ToArray();
		}
		//
		public static byte[] PC_setStringBX(string s)
		{	byte[] ary = null;
			List<byte> lst = null;
			ary = Encoding.UTF8.GetBytes(s);
			lst = new List<byte>();
			lst.Add(MOV);
			lst.Add(AH);
			lst.Add(PC_SST);
			lst.Add(MOV);
			lst.Add(CX);
			// CX carries the UTF-8 length. The handler copies CX bytes from one byte past the INT,
			// and JMP_CX then skips them. Lengths above 32767 would make the skip go backwards.
			lst.Add((byte)ary.Length);
			lst.Add((byte)(ary.Length >> 8));
			lst.Add(MOV);
			lst.Add(SI);
			lst.Add(1);
			lst.Add(0);
			lst.Add(INT);
			lst.Add(PC);
			lst.Add(JMP_CX);
			lst.AddRange(ary);
			return lst.ToArray();
		}
		//
		// PC_setXY
		//
		public static byte[] PC_setXY(ushort idx, short x, short y)
		{	return new byte[]
			{	MOV, AH, PC_SXY,
				MOV, BX, (byte)idx, (byte)(idx >> 8),
				MOV, CX, (byte)x, (byte)(x >> 8),
				MOV, DX, (byte)y, (byte)(y >> 8),
				INT, PC
			};
		}
		public static byte[] PC_setXYBX(short x, short y)
		{	return new byte[]
			{	MOV, AH, PC_SXY,
				MOV, CX, (byte)x, (byte)(x >> 8),
				MOV, DX, (byte)y, (byte)(y >> 8),
				INT, PC
			};
		}
		//
		// PI_CreateFromBin
		//
		public static byte[] PI_CreateFromBin(byte[] buf)
		{	List<byte> lst = null;
			lst = new List<byte>();
			//
			lst.Add(MOV);
			lst.Add(AH);
			lst.Add(PI_CFB);
			lst.Add(MOV);
			lst.Add(CX);
			// The length is truncated to 16 bits, so the binary must stay below 65536 bytes.
			// Because JMP_CX treats CX as signed, the real limit is 32767.
			lst.Add((byte)buf.Length);
			lst.Add((byte)(buf.Length >> 8));
			lst.Add(MOV);
			lst.Add(SI);
			lst.Add(1);
			lst.Add(0);
			lst.Add(INT);
			lst.Add(PI);
			lst.Add(JMP_CX);
			lst.AddRange(buf);
			return lst.ToArray();
		}
		//
		// PI_New
		//
		public static byte[] PI_New(ushort width, ushort height, byte type)
		{	return new byte[]
			{	MOV, AX, type, PI_NEW,
				MOV, BX, (byte)width, (byte)(width>>8),
				MOV, CX, (byte)height, (byte)(height>>8),
				INT, PI
			};
		}
		//
		// PR_CreateRect
		//
		public static byte[] PR_CreateRect(byte format)
		{	return new byte[]
			{	MOV, AX, format, PR_CRC,
				INT, PR
			};
		}
		//
		// PR_draw
		//
		public static byte[] PR_draw(ushort idx)
		{	return new byte[]
			{	MOV, AH, PR_DRW,
				MOV, BX, (byte)idx, (byte)(idx>>8),
				INT, PR
			};
		}
		public static byte[] PR_drawBX()
		{	return new byte[]
			{	MOV, AH, PR_DRW,
				INT, PR
			};
		}
		//
		// PR_renewRect3
		//
		public static byte[] PR_renewRect3(ushort idx, float x, float y, float z, float width, float height)
		{	List<byte> lst;
			lst = new List<byte>();
			lst.Add(MOV);
			lst.Add(AH);
			lst.Add(PR_RR3P);
			lst.Add(MOV);
			lst.Add(BX);
			lst.Add((byte)idx);
			lst.Add((byte)(idx >> 8));
			// The floats are loaded in the order x, y, z, width, height and popped by the machine
			// in reverse.
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(x));
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(y));
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(z));
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(width));
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(height));
			lst.Add(INT);
			lst.Add(PR);
			return lst.ToArray();
		}
		public static byte[] PR_renewRect3BX(float x, float y, float z, float width, float height)
		{	List<byte> lst;
			lst = new List<byte>();
			lst.Add(MOV);
			lst.Add(AH);
			lst.Add(PR_RR3P);
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(x));
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(y));
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(z));
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(width));
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(height));
			lst.Add(INT);
			lst.Add(PR);
			return lst.ToArray();
		}
		//
		// PS_Create
		//
		public static byte[] PS_Create(string s, ushort texfont, short x, short y, ushort fabgr4444, ushort sabgr4444, ushort babgr4444)
		{	List<byte> lst = null;
			lst = new List<byte>();
			// BX gets the TexFont index, which the create handler reads.
			lst.Add(MOV);	lst.Add(BX);
			lst.Add((byte)texfont); lst.Add((byte)(texfont >> 8));
			lst.AddRange(PS_CreateBX(s, x, y, fabgr4444, sabgr4444, babgr4444));
			return lst.ToArray();
		}
		//
		public static byte[] PS_CreateBX(string s, short x, short y, ushort fabgr4444, ushort sabgr4444, ushort babgr4444)
		{	byte[] ary = null;
			List<byte> lst = null;
			ary = Encoding.UTF8.GetBytes(s);
			lst = new List<byte>();
			lst.Add(MOV);	lst.Add(AH);	lst.Add(PS_CREP);
			lst.Add(MOV);	lst.Add(CX);	lst.Add((byte)ary.Length); lst.Add((byte)(ary.Length >> 8));
			lst.Add(MOV);	lst.Add(SI);	lst.Add(1); lst.Add(0);
			// The push order x, y, fore, shade, back must match the pop order in the PS handler.
			lst.Add(PUSH);	lst.Add((byte)x); lst.Add((byte)(x >> 8));
			lst.Add(PUSH);	lst.Add((byte)y); lst.Add((byte)(y >> 8));
			lst.Add(PUSH);	lst.Add((byte)fabgr4444); lst.Add((byte)(fabgr4444 >> 8));
			lst.Add(PUSH);	lst.Add((byte)sabgr4444); lst.Add((byte)(sabgr4444 >> 8));
			// The colors use 4 bits per channel and are widened to 8 bits when run.
			lst.Add(PUSH);	lst.Add((byte)babgr4444); lst.Add((byte)(babgr4444 >> 8));
			lst.Add(INT);
			lst.Add(PS);
			lst.Add(JMP_CX);
			lst.AddRange(ary);
			return lst.ToArray();
		}
		//
		// PS_draw
		//
		public static byte[] PS_draw(ushort[] idx)
		{	List<byte> lst;
			lst = new List<byte>();
			lst.Add(MOV);
			lst.Add(AH);
			lst.Add(PS_DRW);
			for (int i = 0;i < idx.Length;++i)
			{	lst.Add(MOV);
				lst.Add(BX);
				lst.Add((byte)idx[i]);
				lst.Add((byte)(idx[i] >> 8));
				lst.Add(INT);
				lst.Add(PS);
			}
			return lst.ToArray();
		}
		//
		public static byte[] PS_draw(ushort idx)
		{	return new byte[]
			{	MOV, AH, PS_DRW,
				MOV, BX, (byte)idx, (byte)(idx >> 8),
				INT, PS
			};
		}
		public static byte[] PS_drawBX()
		{	return new byte[]
			{	MOV, AH, PS_DRW,
				INT, PS
			};
		}
		//
		// PS_setString
		//
		public static byte[] PS_setString(ushort idx, string s)
		{	List<byte> lst;
			lst = new List<byte>();
			lst.Add(MOV);
			lst.Add(BX);
			lst.Add((byte)idx);
			lst.Add((byte)(idx >> 8));
			lst.AddRange(PS_setStringBX(s));
			return lst.ToArray();
		}
		//
		public static byte[] PS_setStringBX(string s)
		{	byte[] ary = null;
			List<byte> lst = null;
			ary = Encoding.UTF8.GetBytes(s);
			lst = new List<byte>();
			lst.Add(MOV);
			lst.Add(AH);
			lst.Add(PS_SST);
			lst.Add(MOV);
			lst.Add(CX);
			lst.Add((byte)ary.Length);
			lst.Add((byte)(ary.Length >> 8));
			lst.Add(MOV);
			lst.Add(SI);
			lst.Add(1);
			lst.Add(0);
			lst.Add(INT);
			lst.Add(PS);
			lst.Add(JMP_CX);
			lst.AddRange(ary);
			return lst.ToArray();
		}
		//
		// PT_New
		//
		public static byte[] PT_New(ushort column, ushort row, byte size_x, byte size_y, byte layers, ushort textile)
		{	return new byte[]
			{	MOV, AH, PT_CRE,
				MOV, AL, layers,
				MOV, BX, (byte)column, (byte)(column>>8),
				MOV, CX, (byte)row, (byte)(row>>8),
				MOV, DX, size_x, size_y,
				MOV, DI, (byte)textile, (byte)(textile>>8),
				INT, PT
			};
		}
		/// <summary>
		/// Expects DI to hold the TexTile index already, for example from MOV_DI_DX after TT_New.
		/// </summary>
		public static byte[] PT_NewDI(ushort column, ushort row, byte size_x, byte size_y, byte layers)
		{	return new byte[]
			{	MOV, AH, PT_CRE,
				MOV, AL, layers,
				MOV, BX, (byte)column, (byte)(column>>8),
				MOV, CX, (byte)row, (byte)(row>>8),
				MOV, DX, size_x, size_y,
				INT, PT
			};
		}
		//
		// RI_CreateFromTUPicture
		//
		public static byte[] RI_CreateFromTUPicture(ushort tup)
		{	return new byte[]
			{	MOV, AH, RI_CFP,
				MOV, CX, (byte)tup, (byte)(tup >> 8),
				INT, RI
			};
		}
		//
		public static byte[] RI_CreateFromTUPictureCX()
		{	return new byte[]
			{	MOV, AH, RI_CFP,
				INT, RI
			};
		}
		//
		// RI_New
		//
		public static byte[] RI_New(ushort width, ushort height)
		{	return new byte[]
			{	MOV, AH, RI_NEW,
				MOV, BX, (byte)width, (byte)(width>>8),
				MOV, CX, (byte)height, (byte)(height>>8),
				INT, RI
			};
		}
		//
		// RI_clone
		//
		public static byte[] RI_clone(ushort idx, ushort x, ushort y, ushort width, ushort height)
		{	return new byte[]
			{	MOV, AH, RI_CLNP,
				MOV, BX, (byte)idx, (byte)(idx >> 8),
				PUSH, (byte)x, (byte)(x>>8),
				PUSH, (byte)y, (byte)(y>>8),
				PUSH, (byte)width, (byte)(width>>8),
				PUSH, (byte)height, (byte)(height>>8),
				INT, RI
			};
		}
		//
		// RI_cloneBX
		//
		public static byte[] RI_cloneBX(ushort x, ushort y, ushort width, ushort height)
		{	return new byte[]
			{	MOV, AH, RI_CLNP,
				PUSH, (byte)x, (byte)(x>>8),
				PUSH, (byte)y, (byte)(y>>8),
				PUSH, (byte)width, (byte)(width>>8),
				PUSH, (byte)height, (byte)(height>>8),
				INT, RI
			};
		}
		//
		// RI_set1bitData
		//
		public static byte[] RI_set1bitData(ushort idx, byte[] dt, ushort abgr4444)
		{	List<byte> lst;
			lst = new List<byte>();
			lst.Add(MOV);
			lst.Add(BX);
			lst.Add((byte)idx);
			lst.Add((byte)(idx >> 8));
			lst.AddRange(RI_set1bitDataBX(dt, abgr4444));
			return lst.ToArray();
		}
		//
		public static byte[] RI_set1bitDataBX(byte[] dt, ushort abgr4444)
		{	List<byte> lst;
			lst = new List<byte>();
			lst.Add(MOV);
			lst.Add(AH);
			lst.Add(RI_S1D);
			lst.Add(MOV);
			lst.Add(CX);
			// CX carries the ABGR4444 color and DX the data length. The data is skipped with
			// JMP_DX, so SI is 1.
			lst.Add((byte)abgr4444);
			lst.Add((byte)(abgr4444 >> 8));
			lst.Add(MOV);
			lst.Add(DX);
			lst.Add((byte)dt.Length);
			lst.Add((byte)(dt.Length >> 8));
			lst.Add(MOV);
			lst.Add(SI);
			lst.Add(1);
			lst.Add(0);
			lst.Add(INT);
			lst.Add(RI);
			lst.Add(JMP_DX);
			lst.AddRange(dt);
			return lst.ToArray();
		}
		//
		// SP_New
		//
		public static byte[] SP_New(short width, short height, ushort textile, ushort cidx, ushort cclm, ushort crow)
		{	return new byte[]
			{	MOV, AH, SP_NEWP,
				MOV, BX, (byte)textile, (byte)(textile>>8),
				PUSH, (byte)width, (byte)(width>>8),
				PUSH, (byte)height, (byte)(height>>8),
				PUSH, (byte)cidx, (byte)(cidx>>8),
				PUSH, (byte)cclm, (byte)(cclm>>8),
				PUSH, (byte)crow, (byte)(crow>>8),
				INT, SP
			};
		}
		//
		// SP_NewBX
		//
		public static byte[] SP_NewBX(short width, short height, ushort cidx, ushort cclm, ushort crow)
		{	return new byte[]
			{	MOV, AH, SP_NEWP,
				PUSH, (byte)width, (byte)(width>>8),
				PUSH, (byte)height, (byte)(height>>8),
				PUSH, (byte)cidx, (byte)(cidx>>8),
				PUSH, (byte)cclm, (byte)(cclm>>8),
				PUSH, (byte)crow, (byte)(crow>>8),
				INT, SP
			};
		}
		//
		// SP_draw
		//
		public static byte[] SP_draw(ushort idx)
		{	return new byte[]
			{	MOV, AH, SP_DRW,
				MOV, BX, (byte)idx, (byte)(idx>>8),
				INT, SP
			};
		}
		/// <summary>
		/// Expects BX to hold the Sprite index.
		/// </summary>
		public static byte[] SP_drawBX()
		{	return new byte[]
			{	MOV, AH, SP_DRW,
				INT, SP
			};
		}
		//
		// SP_setCClm
		//
		public static byte[] SP_setCClm(ushort idx, ushort val)
		{	return new byte[]
			{	MOV, AH, SP_SCC,
				MOV, BX, (byte)idx, (byte)(idx>>8),
				MOV, CX, (byte)val, (byte)(val>>8),
				INT, SP
			};
		}
		public static byte[] SP_setCClmBX(ushort val)
		{	return new byte[]
			{	MOV, AH, SP_SCC,
				MOV, CX, (byte)val, (byte)(val>>8),
				INT, SP
			};
		}
		//
		// SP_setCIdx
		//
		public static byte[] SP_setCIdx(ushort idx, ushort val)
		{	return new byte[]
			{	MOV, AH, SP_SCI,
				MOV, BX, (byte)idx, (byte)(idx>>8),
				MOV, CX, (byte)val, (byte)(val>>8),
				INT, SP
			};
		}
		public static byte[] SP_setCIdxBX(ushort val)
		{	return new byte[]
			{	MOV, AH, SP_SCI,
				MOV, CX, (byte)val, (byte)(val>>8),
				INT, SP
			};
		}
		//
		// SP_setCRow
		//
		public static byte[] SP_setCRow(ushort idx, ushort val)
		{	return new byte[]
			{	MOV, AH, SP_SCR,
				MOV, BX, (byte)idx, (byte)(idx>>8),
				MOV, CX, (byte)val, (byte)(val>>8),
				INT, SP
			};
		}
		//
		// SP_setWH
		//
		public static byte[] SP_setWH(ushort idx, ushort width, ushort height)
		{	return new byte[]
			{	MOV, AH, SP_SWH,
				MOV, BX, (byte)idx, (byte)(idx>>8),
				MOV, CX, (byte)width, (byte)(width>>8),
				MOV, DX, (byte)height, (byte)(height>>8),
				INT, SP
			};
		}
		public static byte[] SP_setWHBX(ushort width, ushort height)
		{	return new byte[]
			{	MOV, AH, SP_SWH,
				MOV, CX, (byte)width, (byte)(width>>8),
				MOV, DX, (byte)height, (byte)(height>>8),
				INT, SP
			};
		}
		//
		// SP_setXY
		//
		public static byte[] SP_setXY(ushort idx, short x, short y)
		{	return new byte[]
			{	MOV, AH, SP_SXY,
				MOV, BX, (byte)idx, (byte)(idx>>8),
				MOV, CX, (byte)x, (byte)(x>>8),
				MOV, DX, (byte)y, (byte)(y>>8),
				INT, SP
			};
		}
		public static byte[] SP_setXYBX(short x, short y)
		{	return new byte[]
			{	MOV, AH, SP_SXY,
				MOV, CX, (byte)x, (byte)(x>>8),
				MOV, DX, (byte)y, (byte)(y>>8),
				INT, SP
			};
		}
		//
		// TF_Create
		//
		public static byte[] TF_Create()
		{	return new byte[]
			{	MOV, AH, TF_CRE,
				INT, TF
			};
		}
		//
		// TF_New
		//
		public static byte[] TF_New(ushort hk)
		{	return new byte[]
			{	MOV, AH, TF_NHK,
				MOV, BX, (byte)hk, (byte)(hk >> 8),
				INT, TF
			};
		}
		//
		public static byte[] TF_New()
		{	return new byte[]
			{	MOV, AH, TF_NEW,
				INT, TF
			};
		}
		//
		public static byte[] TF_NewBX()
		{	return new byte[]
			{	MOV, AH, TF_NHK,
				INT, TF
			};
		}
		//
		// TF_initHCode
		//
		public static byte[] TF_initHCode(ushort idx, ushort length, byte start)
		{	return new byte[]
			{	MOV, AH, TF_IHC,
				MOV, AL, start,
				MOV, BX, (byte)idx, (byte)(idx>>8),
				MOV, CX, (byte)length, (byte)(length>>8),
				INT, TF
			};
		}
		//
		public static byte[] TF_initHCodeBX(ushort length, byte start)
		{	return new byte[]
			{	MOV, AH, TF_IHC,
				MOV, AL, start,
				MOV, CX, (byte)length, (byte)(length>>8),
				INT, TF
			};
		}
		//
		// TF_setHWidth
		//
		public static byte[] TF_setHWidth(ushort idx, byte val)
		{	List<byte> lst;
			lst = new List<byte>();
			lst.Add(MOV);
			lst.Add(BX);
			lst.Add((byte)idx);
			lst.Add((byte)(idx >> 8));
			lst.AddRange(TF_setHWidthBX(val));
			return lst.ToArray();
		}
		//
		public static byte[] TF_setHWidthBX(byte val)
		{	return new byte[]
			{	MOV, AX, val, TF_SHW,
				INT, TF
			};
		}
		//
		// TF_setLineHeight
		//
		public static byte[] TF_setLineHeight(ushort idx, byte val)
		{	List<byte> lst;
			lst = new List<byte>();
			lst.Add(MOV);
			lst.Add(BX);
			lst.Add((byte)idx);
			lst.Add((byte)(idx >> 8));
			lst.AddRange(TF_setLineHeightBX(val));
			return lst.ToArray();
		}
		//
		public static byte[] TF_setLineHeightBX(byte val)
		{	return new byte[]
			{	MOV, AX, val, TF_SLH,
				INT, TF
			};
		}
		//
		// TF_writeFontImage
		//
		public static byte[] TF_writeFontImage(ushort idx, Int32 c32, ushort turi)
		{	List<byte> lst;
			lst = new List<byte>();
			lst.Add(MOV);
			lst.Add(BX);
			lst.Add((byte)idx);
			lst.Add((byte)(idx >> 8));
			lst.AddRange(TF_writeFontImageBX(c32, turi));
			return lst.ToArray();
		}
		//
		public static byte[] TF_writeFontImageBX(Int32 c32, ushort turi)
		{	List<byte> lst;
			lst = new List<byte>();
			lst.Add(MOV);
			lst.Add(CX);
			lst.Add((byte)turi);
			lst.Add((byte)(turi >> 8));
			lst.AddRange(TF_writeFontImageBXCX(c32));
			return lst.ToArray();
		}
		//
		public static byte[] TF_writeFontImageBXCX(Int32 c32)
		{	return new byte[]
			{	MOV, AH, TF_WFI,
				PUSHL, (byte)c32, (byte)(c32 >> 8), (byte)(c32 >> 16), (byte)(c32 >> 24),
				INT, TF
			};
		}
		//
		// TT_New
		//
		public static byte[] TT_New(ushort texture, ushort column, float width, float height, float x, float y)
		{	List<byte> lst;
			lst = new List<byte>();
			lst.Add(MOV);
			lst.Add(AH);
			lst.Add(TT_NEWP);
			lst.Add(MOV);
			lst.Add(BX);
			lst.Add((byte)texture);
			lst.Add((byte)(texture >> 8));
			lst.Add(MOV);
			lst.Add(CX);
			lst.Add((byte)column);
			lst.Add((byte)(column >> 8));
			lst.Add(MOV);
			// SI is loaded here, but the TT handler reads no inline data.
			lst.Add(SI);
			lst.Add(1);
			lst.Add(0);
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(width));
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(height));
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(x));
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(y));
			lst.Add(INT);
			lst.Add(TT);
			return lst.ToArray();
		}
		//
		public static byte[] TT_NewBX(ushort column, float width, float height, float x, float y)
		{	List<byte> lst;
			lst = new List<byte>();
			lst.Add(MOV);
			lst.Add(AH);
			lst.Add(TT_NEWP);
			lst.Add(MOV);
			lst.Add(CX);
			lst.Add((byte)column);
			lst.Add((byte)(column >> 8));
			lst.Add(MOV);
			lst.Add(SI);
			lst.Add(1);
			lst.Add(0);
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(width));
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(height));
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(x));
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(y));
			lst.Add(INT);
			lst.Add(TT);
			return lst.ToArray();
		}
		//
		// TT_setTexCoord
		//
		public static byte[] TT_setTexCoord(ushort idx, ushort pri, ushort ti, ushort clm, ushort row)
		{	return new byte[]
			{	MOV,AH,TT_STCP,
				MOV,BX,(byte)idx,(byte)(idx >> 8),
				MOV,CX,(byte)pri,(byte)(pri >> 8),
				PUSH,(byte)ti,(byte)(ti >> 8),
				PUSH,(byte)clm,(byte)(clm >> 8),
				PUSH,(byte)row,(byte)(row >> 8),
				INT,TT
			};
		}
		//
		// TX_Create
		//
		public static byte[] TX_Create(ushort width, ushort height)
		{	return new byte[]
			{	MOV, AH, TX_CRE,
				MOV, BX, (byte)width, (byte)(width>>8),
				MOV, CX, (byte)height, (byte)(height>>8),
				INT, TX
			};
		}
		//
		// TX_texSubImage2D
		//
		public static byte[] TX_texSubImage2D(ushort idx, ushort x, ushort y, ushort turi)
		{	return new byte[]
			{	MOV, AH, TX_SI2,
				MOV, BX, (byte)idx, (byte)(idx >> 8),
				MOV, CX, (byte)x, (byte)(x >> 8),
				MOV, DX, (byte)y, (byte)(y >> 8),
				MOV, DI, (byte)turi, (byte)(turi >> 8),
				INT, TX
			};
		}
		//
		public static byte[] TX_texSubImage2DBX(ushort x, ushort y, ushort turi)
		{	return new byte[]
			{	MOV, AH, TX_SI2,
				MOV, CX, (byte)x, (byte)(x >> 8),
				MOV, DX, (byte)y, (byte)(y >> 8),
				MOV, DI, (byte)turi, (byte)(turi >> 8),
				INT, TX
			};
		}
		//
		// TX_texSubImage2DBXDI
		//
		public static byte[] TX_texSubImage2DBXDI(ushort x, ushort y)
		{	return new byte[]
			{	MOV, AH, TX_SI2,
				MOV, CX, (byte)x, (byte)(x >> 8),
				MOV, DX, (byte)y, (byte)(y >> 8),
				INT, TX
			};
		}
		//
		// ML_GetDataTBX
		//
		public static byte[] ML_GetDataTBX(string sa)
		{	List<byte> lst = null;
			byte[] ary = Encoding.UTF8.GetBytes(sa);
			lst = new List<byte>();
			lst.Add(MOV);	lst.Add(AH);	lst.Add(ML_GDT);
			// CX carries the UTF-8 length of the text, which is skipped with JMP_CX. Keep it at
			// 32767 bytes or less.
			lst.Add(MOV);	lst.Add(CX);	lst.Add((byte)ary.Length); lst.Add((byte)(ary.Length >> 8));
			lst.Add(MOV);	lst.Add(SI);	lst.Add(1); lst.Add(0);
			lst.Add(INT);	lst.Add(ML);
			lst.Add(JMP_CX);
			lst.AddRange(ary);
			return lst.ToArray();
		}
		//
		// WO_New
		//
		public static byte[] WO_New()
		{	return new byte[]
			{	MOV, AH, WO_NEW,
				INT, WO
			};
		}
		//
		// WO_CreateSquare
		//
		public static byte[] WO_CreateSquare(float f, ushort ms, ushort volume)
		{	List<byte> lst = null;
			lst = new List<byte>();
			lst.Add(MOV);
			lst.Add(AH);
			lst.Add(WO_CSQP);
			lst.Add(MOV);
			// BX carries ms and CX the volume. The frequency goes on the float stack.
			lst.Add(BX);
			lst.Add((byte)ms);
			lst.Add((byte)(ms >> 8));
			lst.Add(MOV);
			lst.Add(CX);
			lst.Add((byte)volume);
			lst.Add((byte)(volume >> 8));
			lst.Add(FLD);
			lst.AddRange(BitConverter.GetBytes(f));
			lst.Add(INT);
			lst.Add(WO);
			return lst.ToArray();
		}
		//
		// WO_getFlagDoneDB
		//
		public static byte[] WO_getFlagDoneDB(ushort idx)
		{	return new byte[]
			{	MOV, AH, WO_GDB,
				MOV, BX, (byte)idx, (byte)(idx >> 8),
				INT, WO
			};
		}
		//
		// WO_playDB
		//
		public static byte[] WO_playDB(ushort idx, ushort buf)
		{	return new byte[]
			{	MOV, AH, WO_PDB,
				MOV, BX, (byte)idx, (byte)(idx >> 8),
				MOV, CX, (byte)buf, (byte)(buf >> 8),
				INT, WO
			};
		}
		//
		public static byte[] WO_playDBBXCX()
		{	return new byte[]
			{	MOV, AH, WO_PDB,
				INT, WO
			};
		}
		//
		// WO_setVolumeBX
		//
		public static byte[] WO_setVolumeBX(ushort val)
		{	return new byte[]
			{	MOV, AH, WO_SVLR,
				MOV, CX, (byte)val, (byte)(val >> 8),
				MOV, DX, (byte)val, (byte)(val >> 8),
				INT, WO
			};
		}
		//
		// WO_setVolumeLR
		//
		public static byte[] WO_setVolumeLR(ushort idx, ushort left, ushort right)
		{	return new byte[]
			{	MOV, AH, WO_SVLR,
				MOV, BX, (byte)idx, (byte)(idx >> 8),
				MOV, CX, (byte)left, (byte)(left >> 8),
				MOV, DX, (byte)right, (byte)(right >> 8),
				INT, WO
			};
		}
		////////////////////////////////////////////////////////////////
		// オブジェクトの生成
		////////////////////////////////////////////////////////////////
		//
		// createArray
		//
		public ushort createArray(byte[] buf)
		{	mObj.Add(buf);
			return (ushort)(mObj.Count - 1);
		}
		//
		// createBG
		//
		public ushort createBG(int pritile)
		{	mObj.Add(new BG((PriTile)mObj[pritile]));
			return (ushort)(mObj.Count - 1);
		}
		////////////////////////////////////////////////////////////////
		// createPrimitiveRect
		////////////////////////////////////////////////////////////////
		public ushort createPrimitiveRect(GU.Format format)
		{	mObj.Add(Primitive.CreateRect(format));
			return (ushort)(mObj.Count - 1);
		}
		////////////////////////////////////////////////////////////////
		// createWaveData_MML
		////////////////////////////////////////////////////////////////
		public ushort createWaveData_MML(string[] sa, int volume)
		{	mObj.Add(TUMML.GetData(sa, volume));
			return (ushort)(mObj.Count - 1);
		}
		////////////////////////////////////////////////////////////////
		// createPriStr
		////////////////////////////////////////////////////////////////
		public ushort createPriStr(string s, int texfont, float x, float y, uint fabgr, uint sabgr, uint babgr)
		{	mObj.Add(PriStr.Create(s, (TexFont)mObj[texfont], x, y, fabgr, sabgr, babgr));
			return (ushort)(mObj.Count - 1);
		}
		////////////////////////////////////////////////////////////////
		// createRawImageFromBitmap
		////////////////////////////////////////////////////////////////
		public ushort createRawImageFromBitmap(Bitmap bm, int depth)
		{	mObj.Add(TURawImage.CreateFromBitmap(bm, depth));
			return (ushort)(mObj.Count - 1);
		}
		////////////////////////////////////////////////////////////////
		// createRawImageFromJSImageDataEx
		////////////////////////////////////////////////////////////////
		public ushort createRawImageFromJSImageDataEx(JSImageDataEx ide, int depth)
		{	mObj.Add(TURawImage.CreateFromJSImageDataEx(ide, depth));
			return (ushort)(mObj.Count - 1);
		}
		////////////////////////////////////////////////////////////////
		// createTexFont
		////////////////////////////////////////////////////////////////
		public void createTexFont()
		{	byte[] buf=null;
			TexFont tf;
			Texture t;
			TexTile tt;
			TURawImage tr;
			TUPicture tp;
			byte[] dt = null;
			tp = null;
			tr = null;
			t = null;
			tt = null;
			tf = null;
			buf=new byte[]
			{	0x54,0x55,0x50,0x20,0x31,0xA3,0x80,0x00,// "TUP "
				0xC0,0x00,0x01,0x00,0xFF,0x0F,0x00,0x00,
				0x83,0xED,0xF7,0xFB,0xBB,0xE5,0xF7,0xFB,
				0x83,0xE9,0xF3,0xFB,0xBB,0xEB,0x48,0x80,
				0x83,0xEB,0xE9,0xF3,0xBB,0xF3,0xC9,0xC1,
				0xBB,0xF3,0xD8,0xF9,0xBD,0xE1,0xF1,0xF8,
				0xFF,0xFF,0xF7,0xFB,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xF7,0xFF,0xFB,0xFF,0xF7,0xFF,0xFB,
				0xFF,0xF7,0xFF,0xFB,0xFF,0xF7,0xFF,0xFB,
				0x43,0x06,0x00,0xF8,0xD9,0xF0,0xFB,0xFB,
				0xDD,0xFF,0xF9,0xFB,0xDD,0xFF,0xFD,0xFB,
				0xDD,0xFF,0xF9,0xFB,0xFD,0xFF,0xFB,0xFB,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xEF,0xD7,0xDB,0xFF,0xEF,0xD7,0xDB,
				0xFF,0xEF,0xFF,0xC1,0xFF,0xEF,0xFF,0x9B,
				0xFF,0xEF,0xFF,0xDB,0xFF,0xEF,0xFF,0x19,
				0xE7,0xF7,0xF9,0xFD,0xC7,0xF7,0xC5,0xE1,
				0x9B,0xC1,0xDD,0xF5,0xFB,0xF7,0xDD,0xE5,
				0xC5,0xF7,0xD9,0xE3,0xE3,0xF7,0xC1,0xEB,
				0xC7,0xF7,0xDD,0xE1,0x21,0xC1,0xD9,0xE3,
				0x83,0xDF,0xC7,0xF7,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFD,0xF7,0xFB,0xFF,0xFD,0xF7,0xFB,0xFF,
				0xFD,0xF7,0xFB,0xFF,0xFD,0xF7,0xFB,0xFF,
				0x00,0x80,0x73,0xC0,0xFE,0xF7,0xF7,0xDF,
				0xFE,0xF7,0xF7,0xFF,0xFC,0xF3,0xE7,0xFF,
				0xFD,0xFB,0xEF,0xFF,0xF9,0xFB,0xE7,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xEF,0xBB,0xF1,0xFB,0x87,0xB9,0xE5,0xF3,
				0xE3,0x99,0xED,0xF7,0xEB,0xCF,0xE5,0xF7,
				0xC3,0xE7,0xF3,0xFF,0x8F,0xD3,0xC3,0xFF,
				0xFF,0xFF,0xDB,0xFB,0xF1,0xED,0xDB,0xEB,
				0xC5,0xC1,0x99,0xEB,0xC5,0xE1,0xB1,0xC1,
				0xC1,0xE5,0xC7,0x81,0xDD,0xC1,0xD7,0x0B,
				0xDD,0xC3,0xD3,0xDB,0xDD,0xCF,0xCF,0xEB,
				0xDD,0xCF,0xFF,0xE7,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFB,0xFB,0xFF,0xFF,0xFB,0xFB,
				0xFF,0xFF,0xFB,0xFB,0xFF,0xFF,0xFB,0xFB,
				0xEF,0xF9,0xFB,0xFB,0xE1,0xE3,0x03,0xF8,
				0xFD,0xEF,0xFF,0x3F,0xF9,0xE7,0xFF,0xBF,
				0xFB,0xF7,0xFF,0xBF,0xFB,0xF7,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xEF,0xEF,
				0xEF,0xF7,0x6E,0xEF,0xEF,0xE7,0xAD,0xEF,
				0xF7,0xEF,0xCB,0xEF,0xF7,0xEF,0xE7,0x01,
				0xF7,0xEF,0xE7,0xEF,0xE7,0xEF,0xCB,0xEF,
				0xFF,0xCF,0xC0,0xFF,0xC1,0xF0,0xF7,0xFF,
				0xF7,0xF7,0xE7,0xFF,0xF3,0xD7,0x8B,0xFF,
				0x89,0xC0,0xBB,0xFF,0xBB,0xFB,0xD9,0xFF,
				0x83,0xFB,0xDD,0xFF,0xC3,0xF3,0xCD,0xFF,
				0xEF,0xF7,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xF7,0xFB,0xFB,
				0xDE,0xF7,0xFB,0xF7,0xEC,0x77,0xFB,0xF7,
				0xF1,0x00,0xE0,0xD5,0xF8,0xF7,0xEA,0xD4,
				0xF3,0x67,0xE0,0x96,0xE7,0xC3,0xFB,0xB6,
				0xCF,0x99,0xFB,0xF7,0xDF,0xBC,0xFB,0xF7,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xBF,
				0xFF,0xFF,0xFF,0xDF,0xFF,0xFF,0xFF,0xDF,
				0xFF,0xFF,0xFF,0xEF,0xFF,0x81,0xFF,0xEF,
				0xFF,0xFF,0xFF,0xF7,0xFF,0xFF,0xFF,0xF7,
				0xFF,0xFF,0xFF,0xC1,0xFF,0xEF,0xFF,0xDB,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xC3,0xEF,0xC3,0xC3,
				0xBD,0xE7,0xBD,0xBD,0xBD,0xEB,0xBF,0xBF,
				0x9D,0xEF,0xBF,0xBF,0xAD,0xEF,0xDF,0xC7,
				0xB5,0xEF,0xEF,0xBF,0xB9,0xEF,0xF7,0xBF,
				0xBD,0xEF,0xFB,0xBF,0xBD,0xEF,0xFD,0xBD,
				0xC3,0x83,0x81,0xC3,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xE7,0xE1,0xE7,
				0xFF,0xDB,0xDD,0xDB,0xFF,0xDB,0xBD,0xBD,
				0xFF,0xBD,0xBD,0xFD,0xFF,0xBD,0xC1,0xFD,
				0xFF,0x81,0xBD,0xFD,0xFF,0xBD,0xBD,0xFD,
				0xFF,0xBD,0xBD,0xBD,0xFF,0xBD,0xBD,0xDB,
				0xFF,0xBD,0xC1,0xE7,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xC1,0xC3,0xC1,0xC3,
				0xBD,0xBD,0xBD,0xBD,0xBD,0xBD,0xBD,0xBD,
				0x87,0x99,0xC1,0xFF,0xE1,0x9D,0xD1,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xDF,0x81,0xC7,0x81,
				0xCF,0xFD,0xFB,0xBD,0xD7,0xFD,0xFD,0xBD,
				0xD7,0xFD,0xFD,0xBF,0xDB,0xC1,0xC1,0xDF,
				0xDB,0xBF,0xBD,0xDF,0xDD,0xBF,0xBD,0xEF,
				0x81,0xBF,0xBD,0xEF,0xDF,0xBD,0xBD,0xF7,
				0xDF,0xC3,0xC3,0xF7,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xE1,0x81,0x81,0xC7,
				0xDD,0xFD,0xFD,0xBB,0xBD,0xFD,0xFD,0xFD,
				0xBD,0xFD,0xFD,0xFD,0xBD,0xC1,0xC1,0x8D,
				0xBD,0xFD,0xFD,0xBD,0xBD,0xFD,0xFD,0xBD,
				0xBD,0xFD,0xFD,0xBD,0xDD,0xFD,0xFD,0xBB,
				0xE1,0x81,0xFD,0xC7,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0x81,0xBD,0xBD,0xBD,
				0xEF,0xBD,0xBD,0xBD,0xEF,0xBD,0xBD,0xBD,
				0xEF,0xE7,0xAD,0xEF,0xCF,0xF3,0x6E,0xEF,
				0xFF,0xFF,0xEF,0xEF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xC3,0xC3,0xFF,0xFF,
				0xBD,0xBD,0xFF,0xFF,0xBD,0xBD,0xEF,0xEF,
				0xBD,0xBD,0xFF,0xFF,0xC3,0xBD,0xFF,0xFF,
				0xBD,0x83,0xFF,0xFF,0xBD,0xBF,0xFF,0xFF,
				0xBD,0xBF,0xEF,0xEF,0xBD,0xDF,0xFF,0xEF,
				0xC3,0xE3,0xFF,0xF7,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xBD,0x83,0x87,0xBD,
				0xBD,0xEF,0xDF,0xDD,0xBD,0xEF,0xDF,0xED,
				0xBD,0xEF,0xDF,0xF5,0x81,0xEF,0xDF,0xF9,
				0xBD,0xEF,0xDF,0xF9,0xBD,0xEF,0xDF,0xF5,
				0xBD,0xEF,0xDD,0xED,0xBD,0xEF,0xDD,0xDD,
				0xBD,0x83,0xE3,0xBD,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xBD,0xBD,0x81,0xFF,
				0xBD,0xBD,0xBF,0xE7,0xDB,0xBB,0xDF,0xF7,
				0xE7,0xFF,0xE7,0xFB,0xE7,0xFF,0xE7,0xFB,
				0xEF,0xFF,0xFF,0xFD,0xF3,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xBF,0xFF,0xFD,0xC3,
				0xDF,0xFF,0xFB,0xBD,0xEF,0x81,0xF7,0xBD,
				0xF7,0xFF,0xEF,0xBF,0xFB,0xFF,0xDF,0xDF,
				0xFB,0xFF,0xDF,0xEF,0xF7,0xFF,0xEF,0xEF,
				0xEF,0x81,0xF7,0xEF,0xDF,0xFF,0xFB,0xFF,
				0xBF,0xFF,0xFD,0xEF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFD,0xBD,0xBD,0xC3,
				0xFD,0x99,0xB9,0xBD,0xFD,0x99,0xB9,0xBD,
				0xFD,0x85,0xB5,0xBD,0xFD,0xAD,0xB5,0xBD,
				0xFD,0xAD,0xAD,0xBD,0xFD,0xBD,0xAD,0xBD,
				0xFD,0xBD,0x9D,0xBD,0xFD,0xBD,0x9D,0xBD,
				0x81,0xBD,0xBD,0xC3,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xC7,0xE7,0xFF,
				0xBB,0xDF,0xE7,0xFF,0xDB,0xDF,0xC3,0xFF,
				0xBD,0xBD,0xBD,0xFD,0xBD,0xBD,0xBD,0xC3,
				0xC1,0xBD,0xC1,0xBF,0xFD,0xBD,0xED,0xBF,
				0xFD,0xB5,0xDD,0xBF,0xFD,0xCD,0xDD,0xBD,
				0xFD,0xE3,0xBD,0xC3,0xFF,0x9F,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFD,0xFF,0xFF,0xC3,0xFD,0xFF,
				0xFF,0xBF,0xFD,0xFF,0xFF,0xA7,0xF1,0xE3,
				0xFF,0x83,0xE5,0xF9,0xFF,0xBB,0xCD,0xFD,
				0xFF,0xB3,0xE5,0xFB,0xFF,0x87,0xF1,0xE3,
				0xFF,0x3F,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFD,0xCF,0xFF,0xFF,0xE1,0x87,0xFD,0xFF,
				0xED,0x9B,0xF1,0xE1,0xED,0x8B,0xF9,0xFC,
				0xE1,0xCB,0xF9,0xF0,0xFD,0xC3,0xFD,0x8F,
				0xF9,0xDF,0xFD,0x9F,0xF9,0xDF,0xFF,0xC1,
				0xFD,0xDF,0xFF,0xFF,0xF7,0xFF,0xF3,0xFF,
				0xC3,0x99,0xE3,0xE7,0x81,0x81,0xE1,0xE7,
				0xEF,0xBD,0xBB,0xAD,0xEF,0xBD,0xDB,0xAD,
				0xEF,0xBD,0xDB,0xAD,0xEF,0xBD,0xD7,0xA5,
				0xEF,0xBD,0xD7,0x95,0xEF,0xBD,0xE7,0xDB,
				0xEF,0xC3,0xEF,0xDB,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xDF,0xFF,0xC7,0xFF,0xDF,0xFF,0xF7,0xFF,
				0xDF,0xC3,0xF7,0xFF,0xC7,0xD9,0xE1,0xC3,
				0xD3,0xC1,0xC3,0x93,0xDB,0xFD,0xFB,0x87,
				0xD7,0xFD,0xFB,0x9F,0xC7,0xC1,0xF3,0xDB,
				0xFF,0xF3,0xFF,0xC3,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xEF,0xFF,0xFF,0xFF,
				0xCB,0x9F,0xFF,0xFF,0xE3,0x9B,0xDB,0xB1,
				0xEF,0x9B,0xDB,0xB1,0xEF,0x9B,0xEB,0xA1,
				0xEF,0x9B,0xE3,0x89,0xEF,0xC3,0xE7,0xD9,
				0xCF,0xFF,0xFF,0xFB,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xC7,0xEF,0xFF,0xFF,0x03,0xEF,0xFF,
				0xDB,0xDB,0xDF,0xF7,0xE7,0xD7,0xEF,0xF7,
				0xE7,0xE7,0xE7,0xF7,0xDB,0xEF,0xF7,0xF7,
				0xDB,0xEF,0xFB,0xF7,0xBD,0xEF,0xFD,0xE7,
				0xBD,0xEF,0x81,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFB,0xFF,0xFF,0xFD,0xF3,0xFF,0xFF,0xFD,
				0xF7,0xF7,0xEF,0xFD,0xF7,0xFF,0xFF,0xE5,
				0xF3,0xF7,0xEF,0xF1,0xC3,0xF7,0xEF,0xF9,
				0xD9,0xF7,0xEE,0xE5,0xDB,0xF7,0xEC,0xED,
				0xDB,0xFF,0xE1,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0x81,0xEF,0xFF,0xFF,0xBF,0xE7,
				0xBB,0xBF,0xDF,0xF3,0xBB,0xBD,0xEF,0xF3,
				0xD7,0x99,0xF7,0xF7,0xC7,0xC3,0xFB,0xF3,
				0xEF,0xEF,0xFD,0xF7,0x87,0xE3,0x81,0xF7,
				0x33,0xFB,0xFF,0xE7,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xC7,0xDF,0xFF,0xFF,0xE3,0xDF,0xFF,0xFF,
				0x87,0xDF,0xFF,0xFF,0xE9,0xDF,0xFF,0xFF,
				0x83,0xDF,0xFF,0xFF,0xEF,0xC7,0xFF,0xC1,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xF7,0xFF,0xFF,0xFF,0xF7,0xFF,0xFF,0xC7,
				0xF7,0x9C,0x83,0x99,0xF3,0x91,0xB3,0x3D,
				0xF3,0x91,0xB3,0x3D,0xF7,0x81,0xB3,0xB9,
				0xF7,0x21,0xB3,0x9B,0xE7,0x25,0xFB,0xE3,
				0xFF,0xE7,0xFF,0xFF,0xFF,0xFF,0xFF,0x00,
				0xEF,0xC7,0xFF,0x00,0xEF,0xDF,0xA3,0x00,
				0xEF,0xDF,0x8B,0x00,0xFF,0xCF,0xFF,0x00,
				0xFF,0x8F,0xFF,0x00,0xEF,0xEF,0xFF,0x00,
				0xEF,0xCF,0xFF,0x00,0xEF,0xC7,0xFF,0x00,
				0xFF,0xFF,0xFF,0x00,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0x01,0x81,0x81,0xC3,0x01,0x81,0x81,0x81,
				0x01,0x81,0x81,0x81,0x01,0x81,0xF7,0xC1,
				0xC3,0x83,0xF7,0xC3,0xC7,0xC7,0xF7,0xE3,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xF7,0xFF,0xE3,
				0xFF,0xC1,0xFD,0xFF,0xFF,0xF7,0xDD,0xC3,
				0xFF,0xD7,0xBD,0xBD,0xFF,0xC3,0xBD,0xBF,
				0xFF,0x95,0xBD,0xBF,0xFF,0xA5,0xBD,0xDF,
				0xFF,0xB5,0xB5,0xEF,0xFF,0xEB,0xFB,0xF7,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xE3,0xFF,0xFF,0xFF,0xFB,0xFF,
				0xFF,0xFF,0xFB,0xEF,0xFF,0xE3,0xFB,0xEF,
				0xFF,0xEB,0xFB,0xEF,0xFF,0xE3,0xFF,0xF1,
				0xFF,0xFF,0xFF,0xF3,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xC7,0xFF,0xFF,
				0xE3,0xD1,0xEF,0xF7,0xFF,0xD7,0xF7,0xF6,
				0xFF,0xC7,0xF3,0xE0,0xFF,0xF3,0xF0,0xCE,
				0x81,0x03,0xE3,0xF7,0xBD,0x03,0xCE,0xF7,
				0xBD,0x03,0xE6,0x83,0xBD,0x03,0xE6,0x93,
				0xB1,0x07,0xF3,0x93,0x87,0x87,0xE3,0x83,
				0xFF,0xFF,0x9F,0xE3,0xFF,0xFF,0xFF,0xFF,
				0xE3,0xEF,0xEF,0xEF,0xCF,0xEF,0xAF,0xEF,
				0x9F,0xC3,0x63,0xC7,0x81,0x07,0x4F,0xD3,
				0xCF,0x67,0xCF,0xC7,0xE3,0x27,0xC3,0xDB,
				0xE9,0xA7,0xEF,0xF3,0x8D,0xF7,0xFF,0xE7,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xC7,0xFF,
				0xFF,0xFF,0x9F,0xFF,0xFF,0xFF,0xB7,0xC7,
				0xFF,0xFF,0x87,0xD7,0xF3,0xFF,0xDF,0xC7,
				0xE7,0xEF,0xCF,0xF7,0xEF,0xFF,0xEF,0xF7,
				0xFF,0xFF,0xFF,0xF7,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xBF,0xBF,0xE7,
				0x81,0xBF,0xBF,0xEF,0xEF,0x03,0xA7,0xC3,
				0xEF,0xBF,0x0F,0xEF,0xEF,0x9F,0x5F,0x03,
				0xFF,0xFF,0xFF,0xFB,0xFF,0xE3,0xF3,0xFB,
				0x9D,0xFF,0xE7,0xF1,0xBD,0xE3,0xE3,0xE3,
				0x7D,0xEF,0xC1,0xE9,0x79,0xE7,0xE4,0xE9,
				0xFF,0xFF,0xFF,0xFF,0xEF,0xFF,0xFF,0xF7,
				0xEF,0xFF,0xFF,0xF7,0xF7,0xDD,0xE1,0xF1,
				0xFB,0xD3,0xEF,0xF3,0xF9,0x8B,0xFF,0xF7,
				0xF3,0xDB,0xFF,0xF5,0xCF,0xDB,0xFF,0xF9,
				0xDF,0xCB,0xF9,0xC7,0xFF,0xEB,0xF3,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xF7,0xEF,0xEF,0xFF,0xF7,
				0xE7,0xEB,0xC1,0xE1,0xF3,0x83,0xF7,0xE7,
				0xF1,0xBB,0xF7,0xF1,0xF6,0xDF,0xC1,0xF7,
				0xF7,0xEF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xE1,0xFB,0xE1,0xFB,
				0xCD,0xFB,0xCF,0xEB,0xDD,0xF9,0xDF,0xC1,
				0xCD,0x04,0xDF,0xEB,0xEC,0xDE,0xDF,0xEB,
				0xEF,0xED,0xF7,0xFF,0x83,0xC5,0xF7,0xC3,
				0xA1,0xC1,0xC7,0x9F,0x97,0xC1,0xF7,0xBF,
				0xE7,0xE7,0x83,0x8F,0xEF,0xFF,0xF3,0xE7,
				0xFF,0xEF,0xFF,0xFF,0xFF,0xEF,0xFF,0xFF,
				0xFB,0x03,0xD7,0xDB,0xFB,0xEF,0xD3,0xC7,
				0xFB,0xEF,0x83,0xC3,0xFB,0xE3,0xCF,0xE9,
				0xDB,0xE3,0xEF,0xE7,0xC3,0xE3,0x8F,0xC7,
				0xFF,0xE3,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFB,0xFF,0xE7,0xAB,0xCB,0xC3,0x8F,0xAB,
				0xC3,0xDF,0xBF,0xAF,0xD3,0xDF,0x07,0x9F,
				0xF7,0xD9,0xBF,0xCF,0xE7,0x07,0x87,0xE7,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xF9,0xE3,0xEF,0xB7,0xF3,0x0F,0xEF,0xB7,
				0xFF,0x9F,0x01,0xAF,0x79,0xC7,0x6F,0x8F,
				0xFF,0xFB,0xF7,0xE7,0xFF,0xFB,0xF3,0xF3,
				0xFF,0xFF,0xFB,0xF9,0xFF,0xFF,0xFB,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0x91,0xCF,0xEA,0xF0,0x81,0xF3,0xEA,0xFF,
				0xD9,0xEF,0xE2,0xEE,0xD1,0xEC,0xEF,0xE0,
				0xD7,0xC1,0xEF,0xFB,0xEF,0xEF,0xE7,0xFB,
				0xE7,0xEF,0xF3,0xFB,0xF3,0xE7,0xF9,0xFD,
				0xFF,0xF7,0xFD,0xFC,0xFF,0xFF,0xFF,0xFE,
				0xC1,0xFD,0xFF,0xFF,0xDF,0xFD,0x6F,0xF8,
				0xFB,0xFD,0xE6,0xFD,0xE3,0xFD,0x75,0xFD,
				0xFF,0xFE,0x73,0xF0,0xE1,0xCE,0xE1,0xFE,
				0x4F,0x80,0xFC,0xFE,0xFF,0xDF,0xFE,0xF0,
				0xFF,0xFF,0xFF,0xFF,0xFB,0xF7,0xFF,0xFF,
				0xE1,0xF7,0x7F,0xFF,0xF3,0xC1,0x4F,0x70,
				0xCB,0xFB,0xC0,0xF7,0xD3,0x83,0xDF,0xFB,
				0xF3,0xBF,0xDF,0xFB,0xEB,0xDF,0xEF,0xFD,
				0xEF,0x9F,0x4F,0xEF,0xE7,0xAF,0x6F,0xEF,
				0xF6,0x87,0x37,0xEF,0x81,0xDF,0xFF,0xEF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFD,0x9F,0xCF,0xFB,0xFD,0xBF,0x1F,0x03,
				0xFD,0x03,0xFF,0x7F,0xFD,0xBF,0xFF,0x27,
				0xF0,0xBF,0xFF,0x9F,0xC6,0x8F,0xFF,0x2F,
				0xFE,0xE7,0x07,0xE6,0xFC,0xFF,0xFF,0xF7,
				0xF9,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFD,0xFF,0xFF,0xE7,0xFD,0xF3,0x07,0x0E,
				0xE1,0xC7,0xFF,0xF6,0xE4,0xDF,0xE7,0x06,
				0xF9,0xDF,0x1F,0xFE,0xFB,0xDF,0xFF,0x7E,
				0xFB,0x03,0xEE,0x7E,0xF3,0xFF,0x0F,0x9F,
				0xFF,0xFF,0xFF,0xDF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xF7,0xFF,0xFF,0xF7,0x21,0xF7,0xFF,
				0xF2,0x7B,0x36,0xEC,0xF8,0xDB,0xF7,0xEF,
				0xFD,0xDF,0xF7,0x0F,0xFD,0x9F,0xF7,0x5F,
				0xEF,0xDF,0xDF,0xEF,0xE7,0xCF,0xCF,0xEF,
				0xF3,0xEF,0xEF,0xE3,0xFB,0xEF,0xE1,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xF7,0xFF,0xFF,0xFD,
				0xE7,0xBF,0xFF,0xFD,0xCF,0xBF,0xE5,0xFD,
				0x83,0xBF,0xED,0xC1,0x9F,0xDF,0xED,0xFD,
				0xC3,0xCF,0xCD,0xFD,0xCD,0xF7,0xDD,0xF9,
				0x2F,0xF3,0x9D,0xFB,0x6F,0xFF,0xBF,0xC3,
				0xEF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFB,0xFF,
				0xFF,0xFF,0xF3,0xFE,0x77,0xD7,0xF7,0xF9,
				0x77,0xD7,0xF7,0xE1,0x76,0xD7,0x95,0xED,
				0x76,0xD7,0xC6,0xED,0x3E,0xDB,0xE6,0xED,
				0x9F,0x5B,0xF7,0xED,0xDF,0x9F,0xFF,0xEC,
				0xFF,0xFF,0xFF,0xE1,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xDD,0xFF,0xEE,0x8F,0xDD,0xF3,
				0x66,0x36,0x84,0xF5,0x0E,0xB6,0xBC,0xE7,
				0xCC,0x96,0xBD,0xC3,0xE5,0xD6,0xBC,0xD3,
				0x23,0xE3,0x2F,0x9F,0x8F,0xDD,0xEF,0xCF,
				0x9F,0xDE,0xCF,0xF3,0xC1,0xBF,0x9F,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFD,0xFF,0xDF,0xFF,0xFB,0xFF,0xDF,0x87,
				0x87,0xEF,0x03,0xBF,0xBF,0xC5,0xD7,0x9F,
				0xDF,0xD1,0x37,0xD7,0xEF,0xDF,0x97,0xC6,
				0xEF,0x9F,0xDF,0x9E,0xF7,0xFF,0xDF,0xFF,
				0xFB,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xF3,0xFF,0xFF,0xFF,0x85,0xFB,0xF7,0xDF,
				0xBD,0xE7,0xD7,0xC7,0xBF,0xFF,0x97,0xD7,
				0xDF,0xFF,0xBF,0xD7,0xDF,0xBF,0xFF,0xC7,
				0xEF,0x9F,0xFF,0xFF,0xEF,0xCB,0xFF,0xFF,
				0xF7,0xE3,0xFF,0xFF,0xF7,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xEF,0xFF,0xFF,0x8B,0xC3,
				0xFB,0xF3,0xAB,0x8F,0xF7,0xE1,0x8B,0xEF,
				0xF3,0xCD,0xBB,0x8B,0xD7,0x9F,0x0B,0xE3,
				0x1F,0xC7,0xE3,0xF3,0x7F,0xFF,0xFF,0xF7,
				0xFF,0xFF,0xFF,0xFF,0xE7,0xEF,0xFF,0xF7,
				0xEF,0x6F,0xD7,0xF7,0x63,0xE3,0xD6,0xE1,
				0x4B,0xEF,0x00,0xF7,0x2B,0xE7,0x55,0xF4,
				0x25,0xE7,0x46,0xF1,0xB1,0xE7,0x62,0xA3,
				0xB3,0x2F,0x28,0x8F,0xF3,0x8F,0xFF,0xFF,
				0xF3,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xC1,0x07,0xB7,0x1F,0xFF,0xE3,0x27,0x9E,
				0xFF,0xF3,0xFF,0xFF,0xFF,0xFF,0xEF,0xFF,
				0xF2,0xFD,0xCF,0xBF,0xC5,0x85,0x1F,0x7E,
				0xC0,0xA1,0xDF,0xDF,0xDD,0x81,0xDF,0x1F,
				0xFD,0xE1,0xDF,0x9F,0xF9,0xED,0x03,0xFE,
				0xFB,0xEF,0xC3,0x7C,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0x68,0xD7,0x04,0xF3,0x28,0x46,0xD4,0xF3,
				0x3F,0xFF,0xC7,0xFF,0xBF,0xFF,0xFF,0xFF,
				0xFF,0x0F,0xF7,0xE3,0xFF,0x7E,0xE7,0xEF,
				0x5F,0xBE,0x2F,0xF7,0x50,0x0F,0x0F,0xE3,
				0x57,0x6F,0x8F,0xE9,0x31,0x7F,0xA7,0xEF,
				0xBC,0x1F,0xA6,0xEF,0xFF,0x9F,0x2F,0xEF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0x97,0xBF,0x0B,0xEE,0x36,0xFF,0xCB,0x87,
				0xF0,0xFF,0xFF,0xF7,0xFF,0xEF,0xFF,0xFF,
				0xF7,0xEF,0xFF,0xFF,0xF3,0xEF,0xFF,0xFF,
				0x07,0xE4,0xFF,0xFF,0xF3,0xD5,0xFE,0xFF,
				0xF5,0xC0,0xFE,0xFF,0x77,0xDB,0xFE,0xFF,
				0x37,0x1D,0xFE,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
				0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
			};
			// The image is loaded in four steps: picture from the embedded bytes, raw image, then
			// a 128×256 texture with the image copied to its top-left corner.
			dt = buf;
			tp = TUPicture.CreateFromBin(dt);
			tr = TURawImage.CreateFromTUPicture(tp);
			// Texture.Create, TexTile and TexFont here are the same calls the TX_CRE, TT_NEWP and
			// TF_NHK handlers make. This path builds the font without running any bytecode.
			t = Texture.Create(128, 256);
			t.texSubImage2D(0, 0, tr);
			// There are 16 cells per row. The cell size is 8 and 6 times 1/128 (0.0078125), which
			// gives 0.0625 by 0.046875 in texture coordinates. 16 cells × 8 = 128, the texture
			// width.
			tt = new TexTile(t, 16,
				0.0078125f * 8.0f, 0.0078125f * 6.0f,
				0.0f, 0.0f);
			// Only the font is added to the table. The picture, raw image, texture and tile get no
			// index of their own.
			tf = new TexFont(tt);
			// Sets up 0x100 codes starting at code 0.
			tf.initHCode(0x100, 0);
			// DX is taken before the Add, so it ends up as the font's index, the same as for the
			// other creators.
			mDX = (ushort)mObj.Count;
			mObj.Add(tf);
		}
		////////////////////////////////////////////////////////////////
		// VM
		////////////////////////////////////////////////////////////////
		//
		// cmd
		//
		public void cmd(byte[] list, int start, int length)
		{	int i;
			// cmd is the opcode just read and reg is a register code. mod and mod2 are AH and AL,
			// captured again at each INT. idx indexes the scratch memory, and operand is the class
			// byte that follows INT.
			byte cmd,mod,mod2,reg,idx,operand;
			uint u32u;
			int s32i;
			ushort u16i;
			short s16i;
			ushort u16a, u16b, u16c, u16d;
			short s16a, s16b, s16c, s16d;
			float f0, f1, f2, f3, f4;
			// buf and ca hold a new array or copied inline bytes. handles holds the result of the
			// GX init call.
			byte[] buf = null;
			byte[] ca = null;
			IntPtr[] handles = null;
			// There is one local per object type. Each is filled by casting mObj[BX] in the branch
			// for that class, and the cast throws InvalidCastException if the entry has another
			// type.
			BG bg = null;
			PriChars pric = null;
			Primitive prim = null;
			PriStr pstr = null;
			TURawImage tri = null;
			Sprite spr = null;
			TexFont tf = null;
			TexTile tt = null;
			Texture tx1 = null;
			TUWaveOut wo = null;
			// i is the read cursor into list, and each handler moves it past its own operands.
			// Handlers read operands by array index and do not check them against start + length,
			// so an operand can be read past that bound as long as it stays inside list.
			i = start;
			// The loop stops at END or when i reaches start + length. A byte that matches no
			// opcode is consumed alone and ignored, so a stray byte does not stop the run.
			while (i < start + length)
			{	cmd = list[i];++i;if (cmd == END) break;
				// FLD pushes the next 4 bytes as one float and changes no register.
				if (cmd == FLD)
				{	mF.Push(BitConverter.ToSingle(list, i));i += 4;
				}
				else if (cmd == INC)
				{	reg = list[i];++i;
					// INC names a 16-bit register with the same codes MOV uses. Codes for byte
					// halves, SI or any other value are consumed and ignored. Each increment
					// wraps, so 0xFFFF becomes 0.
					if (reg == AX) ++mAX;
					if (reg == BX) ++mBX;
					if (reg == CX) ++mCX;
					if (reg == DX) ++mDX;
					if (reg == DI) ++mDI;
					if (reg == DS) ++mDS;
				}
				else if (cmd == INT)
				{	operand = list[i];++i;
					// The sub-command is whatever the last MOV AH or MOV AX left in AH. For AX =
					// 0x0203, mod is 2 and mod2 is 3.
					mod  = (byte)(mAX >> 8);
					mod2 = (byte)(mAX & 0xFF);
					// The byte after INT picks the object class. A byte that matches no class is
					// consumed and has no other effect.
					if (operand == AB)// AB_
					{	if (mod == AB_CREP)
						{	u32u = mS32.Pop();//      CREP
							// The byte count popped from the 32-bit stack becomes the size of the
							// new array. A count of 0 adds an empty array and copies nothing.
							buf = new byte[(int)u32u];
							// Inline data starts mSI bytes past the current position, which is
							// just after the INT operand. An emitter that writes a jump of n bytes
							// between INT and the data must set SI to n. JMPL takes 5 bytes, so
							// AB_Create uses SI = 5. JMP_CX and JMP_DX take 1 byte, so the others
							// use SI = 1.
							Buffer.BlockCopy(list, i + mSI, buf, 0, (int)u32u);
							// DX is set to the index the new entry will get, before the Add, so it
							// equals Count - 1 afterwards. Later code reads the new object's index
							// from DX, for example through MOV_BX_DX.
							mDX = (ushort)mObj.Count;
							mObj.Add(buf);
							// The cursor still points at the JMPL that AB_Create placed after the
							// INT, so the next step skips the data just copied.
							continue;
						}
						// AB_SET writes the value in AL into the byte[] at table index BX. It
						// changes no register and no stack.
						if (mod == AB_SET)
						{	buf = (byte[])mObj[mBX];
							// The byte offset is DS:DI taken as one 32-bit value, with DS as the
							// high 16 bits. For example, DS = 0x0001 and DI = 0x0002 address byte
							// 0x10002.
							buf[(mDS << 16) | mDI] = mod2;//	SET
						}
						continue;
					}
					else if (operand == BG) // BG_
					{	if (mod == BG_NEW)
						{	mDX = (ushort)mObj.Count;
							// BX names the PriTile that the BG is built on. DX was set to the new
							// index just above.
							mObj.Add(new BG((PriTile)mObj[mBX]));
							continue;
						}
						// Every BG sub-command other than BG_NEW casts mObj[BX] to BG first. BX
						// must name a BG even when AH then matches none of the checks below.
						bg = (BG)mObj[mBX];
						if (mod == BG_DRF) bg.drawFull();
						// Sub-commands 2 to 5 map to slots 0 to 3 of bg.mF. This matches
						// BG_setFloat, which emits BG_SF_X + p for p from 0 to 3.
						if (mod == BG_SF_X) bg.mF[0] = mF.Pop();//   Set X
						if (mod == BG_SF_Y) bg.mF[1] = mF.Pop();//     Y
						if (mod == BG_SF_W) bg.mF[2] = mF.Pop();//     W
						if (mod == BG_SF_H) bg.mF[3] = mF.Pop();//     H
						if (mod == BG_SIA) bg.setIndexAll((byte[])mObj[mCX]);// SetIndexAll
						// BG_setIndex pushes x and then y, so y comes off first. For x = 3 and y =
						// 5, u16b is 5 and u16a is 3, and AL, the layer, is passed last.
						if (mod == BG_SIB)
						{	u16b = mS16.Pop();//    set Index y
							u16a = mS16.Pop();//              x
							bg.setIndex(
								(byte[])mObj[mCX],
								u16a, u16b, mod2);
						}
						continue;
					}
					else if (operand == GX) // GX_
					{	if (mod == GX_CLR)
						{	IxtaDor.GX.Clear();//  Clear
							continue;
						}
						if (mod == GX_SWB)
						{	IxtaDor.GL.SwapBuffers();//        Swap Buffers
							continue;
						}
						// DrawString takes the text length from DX, because GX_DrawString uses CX
						// for the y coordinate.
						if (mod == GX_DSR)
						{	ca = new byte[mDX];
							// The copy starts SI bytes past the cursor, which is just after the
							// INT operand. With SI = 1 it steps over the JMP_DX opcode to the
							// text.
							Buffer.BlockCopy(list, i + mSI, ca, 0, mDX);
							IxtaDor.GX.DrawString(//          DrawString
								Encoding.UTF8.GetString(ca),
								mBX, mCX, 0.0f,
								UT.ChangeDepthRGBA(mod2, 2, 8)
							);
							continue;
						}
						// GX_FillRect pushes x, y, width and height, so the pops give height,
						// width, y and x. Each is cast back to short, so a value pushed as -1
						// comes back as -1.
						if (mod == GX_FRCP)
						{	s16d = (short)mS16.Pop();//         FillRect
							s16c = (short)mS16.Pop();
							s16b = (short)mS16.Pop();
							s16a = (short)mS16.Pop();
							GU.FillRect(s16a, s16b, s16c, s16d,
								UT.ChangeDepthRGBA(mod2, 2, 8));
							continue;
						}
						// Init receives this form, BX and CX as the size, the popped magnification
						// and AL as a signed byte. An AL of 0xFF therefore arrives as -1.
						if (mod == GX_INIP)
						{	handles = IxtaDor.GX.Init(//         Init
									this,
									mBX, mCX,
									mF.Pop(),
									(sbyte)(mAX & 0xFF));
							// The carry flag is set when the first handle returned by Init is
							// zero. Bytecode can test it with JC or JNC.
							mCF = handles[0] == IntPtr.Zero;
							continue;
						}
						// Any other GX sub-command is consumed and has no effect.
						continue;
					}
					else if (operand == PC) // PC_
					{	if (mod == PC_NEW)
						{	mDX = (ushort)mObj.Count;
							// The new PriChars is built on the TexFont named by BX, and DX gets
							// its index.
							mObj.Add(new PriChars((TexFont)mObj[mBX]));
							continue;
						}
						// Every other PC sub-command casts mObj[BX] to PriChars. The checks below
						// fall through one after another, but the constants differ, so at most one
						// of them matches for a given AH.
						pric = (PriChars)mObj[mBX];
						if (mod == PC_CLB)
						{	pric.clearBackColorABGR2222(mod2);
						}
						// CX is the length passed to createFABGR.
						if (mod == PC_CRF)
						{	pric.createFABGR(mCX);
						}
						if (mod == PC_DRW)
						{	pric.draw();
						}
						// For both color setters, CX is the position and AL the ABGR2222 color.
						if (mod == PC_SBC)
						{	pric.setBackColorABGR2222(mCX, mod2);
						}
						if (mod == PC_SFC)
						{	pric.setForeColorABGR2222(mCX, mod2);
						}
						if (mod == PC_SST)
						{	ca = new byte[mCX];
							// The copy uses CX as its length, and the JMP_CX after the INT skips
							// the same number of bytes.
							Buffer.BlockCopy(list, i + mSI, ca, 0, mCX);
							pric.setString(Encoding.UTF8.GetString(ca));
						}
						// CX and DX are read back as short, so 0xFFFF gives a coordinate of -1.
						if (mod == PC_SXY)
						{	pric.X = (short)mCX;
							pric.Y = (short)mDX;
						}
						continue;
					}
					else if (operand == PI) // PI_
					{	if (mod == PI_CFB)
						{	ca = new byte[mCX];//         CFB
							// PI_CFB copies CX inline bytes and builds the picture before adding
							// it. DX ends up as the picture's index.
							Buffer.BlockCopy(list, i + mSI, ca, 0, mCX);
							mDX = (ushort)mObj.Count;
							mObj.Add(TUPicture.CreateFromBin(ca));
							continue;
						}
						if (mod == PI_NEW)
						{	mDX = (ushort)mObj.Count;//   NEW
							// AL (mod2) is passed through as the picture type.
							mObj.Add(new TUPicture(mBX, mCX, mod2));
							continue;
						}
						// Any other PI sub-command is consumed and has no effect.
						continue;
					}
					else if (operand == PR) // PR_
					{	if (mod == PR_CRC)
						{	mDX = (ushort)mObj.Count;
							// AL is cast to GU.Format. PR_CreateRect puts the format byte there.
							mObj.Add(Primitive.CreateRect((GU.Format)(mAX & 0xFF)));
							continue;
						}
						// Every PR sub-command other than PR_CRC casts mObj[BX] to Primitive.
						prim = (Primitive)mObj[mBX];
						if (mod == PR_DRW) prim.draw();
						// PR_RR3P pops five floats. The last one pushed, height, comes off first,
						// and renewRect3 receives them in push order.
						if (mod == PR_RR3P)
						{	f4 = mF.Pop();
							f3 = mF.Pop();
							f2 = mF.Pop();
							f1 = mF.Pop();
							f0 = mF.Pop();
							prim.renewRect3(f0, f1, f2, f3, f4);
						}
						continue;
					}
					else if (operand == PS) // PS_
					{	if (mod == PS_CREP)
						{	ca = new byte[mCX];
							// The text is copied before the pops. Both use only values set before
							// the INT, so the order of these two steps does not change the result.
							Buffer.BlockCopy(list, i + mSI, ca, 0, mCX);
							// PS_CreateBX pushes x, y, fabgr, sabgr, babgr, so the pops go in
							// reverse. Colors are 4 bits per channel and are widened to 8.
							u16c = mS16.Pop();//         babgr
							u16b = mS16.Pop();//         sabgr
							u16a = mS16.Pop();//         fabgr
							s16b = (short)mS16.Pop();//  y
							s16a = (short)mS16.Pop();//  x
							// BX names the TexFont. The new PriStr is added first, and DX is set
							// after the Add.
							mObj.Add(PriStr.Create(
								Encoding.UTF8.GetString(ca),
								(TexFont)mObj[mBX], s16a, s16b,
								UT.ChangeDepthRGBA(u16a, 4, 8),
								UT.ChangeDepthRGBA(u16b, 4, 8),
								UT.ChangeDepthRGBA(u16c, 4, 8)
								));
							// This is the same index the other creators store in DX before adding,
							// written here after the Add.
							mDX = (ushort)(mObj.Count - 1);
							continue;
						}
						// PS_DRW and PS_SST need BX to name a PriStr.
						pstr = (PriStr)mObj[mBX];
						if (mod == PS_DRW) pstr.draw();
						// PS_SST copies CX bytes from SI bytes past the cursor and replaces the
						// string. The JMP_CX that follows the INT then skips those bytes.
						if (mod == PS_SST)
						{	ca = new byte[mCX];
							Buffer.BlockCopy(list, i + mSI, ca, 0, mCX);
							pstr.setString(Encoding.UTF8.GetString(ca));
						}
						continue;
					}
					else if (operand == PT) // PT_
					{	if (mod == PT_CRE)
						{	mObj.Add(new PriTile(
								mBX, mCX,
								mDX & 0xFF, mDX >> 8,
								mAX & 0xFF,
								(TexTile)mObj[mDI]
							));
							// DX first supplied the two cell sizes: DL for the first and DH for
							// the second, so DX = 0x0608 gives 8 and 6. DX takes the new index
							// only after the PriTile is added. Setting it earlier would overwrite
							// the sizes before they were read. AL gives the layers and DI the
							// TexTile index.
							mDX = (ushort)(mObj.Count - 1);
							continue;
						}
						continue;
					}
					else if (operand == RI) // RI_
					{	if (mod == RI_CFP)
						{	mDX = (ushort)mObj.Count;
							// RI_CFP takes the TUPicture from CX, not BX, which matches
							// RI_CreateFromTUPicture.
							mObj.Add(TURawImage.CreateFromTUPicture((TUPicture)mObj[mCX]));
							continue;
						}
						if (mod == RI_NEW)
						{	mDX = (ushort)mObj.Count;
							// RI_NEW uses BX as the width and CX as the height.
							mObj.Add(new TURawImage(mBX, mCX));
							continue;
						}
						// The remaining RI sub-commands cast mObj[BX] to TURawImage.
						tri = (TURawImage)mObj[mBX];
						// RI_clone pushes x, y, width and height, so height comes off first. The
						// clone becomes a new entry and DX gets its index. The source image stays
						// at BX.
						if (mod == RI_CLNP)
						{	u16d = mS16.Pop();// height
							u16c = mS16.Pop();// width
							u16b = mS16.Pop();// y
							u16a = mS16.Pop();// x
							mDX = (ushort)mObj.Count;
							mObj.Add(tri.clone(u16a, u16b, u16c, u16d));
							continue;
						}
						// RI_S1D copies DX inline bytes and passes them with CX, the ABGR4444
						// color, to set1bitData. The JMP_DX after the INT then skips the data.
						if (mod == RI_S1D)
						{	ca = new byte[mDX];
							Buffer.BlockCopy(list, i + mSI, ca, 0, mDX);
							tri.set1bitData(ca, mCX);
							continue;
						}
						continue;
					}
					else if (operand == SP) // SP_
					{	if (mod == SP_NEWP)
						{	u16c = mS16.Pop();//             SP_NEWP crow
							// SP_New pushes width, height, cidx, cclm and crow, so crow came off
							// first. BX names the TexTile, and DX is set before the Add.
							u16b = mS16.Pop();//                     cclm
							u16a = mS16.Pop();//                     cidx
							s16b = (short)mS16.Pop();//              height
							s16a = (short)mS16.Pop();//              width
							mDX = (ushort)mObj.Count;
							mObj.Add(new Sprite(s16a, s16b,
								(TexTile)mObj[mBX],
								u16a, u16b, u16c));
							continue;
						}
						// Each remaining SP check ends in continue, so at most one runs per INT.
						// BX must name a Sprite.
						spr = (Sprite)mObj[mBX];
						if (mod == SP_DRW) { spr.draw(); continue; }
						if (mod == SP_SCC) { spr.setCClm(mCX); continue; }
						if (mod == SP_SCI) { spr.setCIdx(mCX); continue; }
						if (mod == SP_SCR) { spr.setCRow(mCX); continue; }
						// setWH receives CX and DX unsigned, while setXY casts them to short.
						if (mod == SP_SWH) { spr.setWH(mCX, mDX); continue; }
						if (mod == SP_SXY) { spr.setXY((short)mCX, (short)mDX); continue; }
						continue;
					}
					else if (operand == TF) // TF_
					{	if (mod == TF_CRE)
						{	createTexFont();
							// createTexFont sets DX itself, like the other creators.
							continue;
						}
						if (mod == TF_NEW)
						{	mDX = (ushort)mObj.Count;//　TF_NEW
							// TF_NEW adds an empty TexFont. TF_NHK builds one on the TexTile at
							// BX.
							mObj.Add(new TexFont());
							continue;
						}
						if (mod == TF_NHK)
						{	mDX = (ushort)mObj.Count;//NHK
							mObj.Add(new TexFont((TexTile)mObj[mBX]));
							continue;
						}
						// The remaining TF sub-commands cast mObj[BX] to TexFont.
						tf = (TexFont)mObj[mBX];
						// For IHC, CX is the code count and AL the start code.
						if (mod == TF_IHC)
						{	tf.initHCode(mCX, (byte)(mAX & 0xFF));//IHC
							continue;
						}
						// SHW and SLH store AL directly in the font's fields.
						if (mod == TF_SHW)
						{	tf.mHWidth = mod2;//     SHW
							continue;
						}
						if (mod == TF_SLH)
						{	tf.mLineHeight = mod2;//    SLH
							continue;
						}
						// WFI pops the 32-bit code pushed by TF_writeFontImageBXCX and takes the
						// raw image from CX.
						if (mod == TF_WFI)
						{	tf.writeFontImage((int)mS32.Pop(), (TURawImage)mObj[mCX]);//WFI
							continue;
						}
						continue;
					}
					else if (operand == TT) // TT_
					{	if (mod == TT_NEWP)
						{	f3 = mF.Pop();// y   TT_NEWP
							f2 = mF.Pop();// x
							f1 = mF.Pop();// height
							f0 = mF.Pop();// width
							// BX names the Texture and CX is the column count. DX is set after the
							// Add.
							mObj.Add(new TexTile(
								(Texture)mObj[mBX],
								mCX, f0, f1, f2, f3));
							mDX = (ushort)(mObj.Count - 1);
							continue;
						}
						// TT_STCP needs BX to name a TexTile and CX a Primitive.
						tt = (TexTile)mObj[mBX];
						// TT_setTexCoord pushes ti, clm and row, so row comes off first.
						if (mod == TT_STCP)
						{	u16c = mS16.Pop();// row
							u16b = mS16.Pop();// clm
							u16a = mS16.Pop();// ti
							tt.setTexCoord((Primitive)mObj[mCX], u16a, u16b, u16c);//CX=pri
						}
						continue;
					}
					else if (operand == TX) // TX_
					{	if (mod == TX_CRE)
						{	mDX = (ushort)mObj.Count;//　TX_CRE
							// TX_CRE uses BX and CX as the width and height, the same pair
							// TX_Create loads.
							mObj.Add(Texture.Create(mBX, mCX));
							continue;
						}
						// TX_SI2 copies the raw image named by DI into the texture at BX, at the
						// position given by CX and DX.
						tx1 = (Texture)mObj[mBX];
						if (mod == TX_SI2)
						{	tx1.texSubImage2D(mCX, mDX, (TURawImage)mObj[mDI]);//SI2
						}
						continue;
					}
					else if (operand == ML && mod == ML_GDT)
					{	ca = new byte[mCX];
						// The MML text is copied, decoded as UTF-8 and passed to TUMML.GetDataT.
						// DX gets the index of the new entry.
						Buffer.BlockCopy(list, i + mSI, ca, 0, mCX);
						mDX = (ushort)mObj.Count;
						mObj.Add(TUMML.GetDataT(Encoding.UTF8.GetString(ca)));
						continue;
					}
					else if (operand == WO) // WO_
					{	if (mod == WO_NEW)
						{	mDX = (ushort)mObj.Count;
							mObj.Add(new TUWaveOut());
							continue;
						}
						if (mod == WO_CSQP)
						{	mDX = (ushort)mObj.Count;
							// The frequency comes from the float stack, the length from BX, and
							// the volume from CX cast to short.
							mObj.Add(TUWaveOut.CreateSquare(//      WO_CSQP
								mF.Pop(), mBX, (short)mCX));
							continue;
						}
						// GDB, PDB and SVLR need BX to name a TUWaveOut.
						wo = (TUWaveOut)mObj[mBX];
						// Carry is set while getFlagDoneDB returns false. A JC that jumps back to
						// this INT keeps repeating it until the flag turns true.
						if (mod == WO_GDB)
						{	mCF = !wo.getFlagDoneDB();//        GDB
						}
						// PDB casts the entry at CX to byte[] and passes it to playDB.
						if (mod == WO_PDB)
						{	wo.playDB((byte[])mObj[mCX]);//     PDB
						}
						// SVLR takes left from CX and right from DX. WO_setVolumeBX loads both
						// with the same value.
						if (mod == WO_SVLR)
						{	wo.setVolumeLR(mCX, mDX);//         SVLR
						}
						continue;
					}
				}
				else if (cmd == JMP)
				{	s16i = list[i];++i;
					// JMP reads a signed 16-bit little-endian distance and adds it after both
					// operand bytes are consumed. A distance of 0 falls through, and -3 returns to
					// the JMP opcode itself.
					s16i = (short)(s16i | (list[i] << 8));++i;
					i += s16i;
				}
				else if (cmd == JNC)
				{	s16i = list[i];++i;
					s16i = (short)(s16i | (list[i] << 8));++i;
					// JNC and JC read their operand every time, so the cursor passes it whether or
					// not the jump is taken.
					if (!mCF) i += s16i;
				}
				else if (cmd == JC)
				{	s16i = list[i];++i;
					s16i = (short)(s16i | (list[i] << 8));++i;
					if (mCF) i += s16i;
				}
				else if (cmd == JMP_CX)
				{	i += (short)mCX;
				}
				else if (cmd == JMP_DX)
				{	i += (short)mDX;
				}
				else if (cmd == JMPS)
				{	s32i = (sbyte)list[i];++i;
					// JMPS reads one signed byte, from -128 to 127, measured from the byte after
					// it.
					i += s32i;
				}
				else if (cmd == JMPL)
				{	s32i = list[i];++i;
					// JMPL builds a 32-bit int, so a top byte of 0x80 or more gives a negative
					// distance.
					s32i = s32i | list[i] << 8;++i;
					s32i = s32i | list[i] << 16;++i;
					s32i = s32i | list[i] << 24;++i;
					i += s32i;
				}
				else if (cmd == MOV)
				{	reg = list[i];++i;
					// Byte moves keep the other half of the register. Full-register moves read two
					// bytes, low byte first.
					if (reg == AL) { mAX = (ushort)(mAX & 0xFF00); mAX = (ushort)(mAX | list[i]);++i; }
					// For AX = 0x1234, MOV AH 0x56 gives 0x5634. The mask keeps AL, and the new
					// byte is shifted into the high half.
					if (reg == AH) { mAX = (ushort)(mAX & 0x00FF); mAX = (ushort)(mAX | list[i] << 8);++i; }
					if (reg == AX) { mAX = list[i];++i; mAX = (ushort)(mAX | list[i] << 8);++i; }
					if (reg == BL) { mBX = (ushort)(mBX & 0xFF00); mBX = (ushort)(mBX | list[i]);++i; }
					if (reg == BH) { mBX = (ushort)(mBX & 0x00FF); mBX = (ushort)(mBX | list[i] << 8);++i; }
					if (reg == BX) { mBX = list[i];++i; mBX = (ushort)(mBX | list[i] << 8);++i; }
					if (reg == CL) { mCX = (ushort)(mCX & 0xFF00); mCX = (ushort)(mCX | list[i]);++i; }
					if (reg == CH) { mCX = (ushort)(mCX & 0x00FF); mCX = (ushort)(mCX | list[i] << 8);++i; }
					if (reg == CX) { mCX = list[i];++i; mCX = (ushort)(mCX | list[i] << 8);++i; }
					if (reg == DL) { mDX = (ushort)(mDX & 0xFF00); mDX = (ushort)(mDX | list[i]);++i; }
					if (reg == DH) { mDX = (ushort)(mDX & 0x00FF); mDX = (ushort)(mDX | list[i] << 8);++i; }
					if (reg == DX) { mDX = list[i];++i; mDX = (ushort)(mDX | list[i] << 8);++i; }
					if (reg == DI) { mDI = list[i];++i; mDI = (ushort)(mDI | list[i] << 8);++i; }
					if (reg == DS) { mDS = list[i];++i; mDS = (ushort)(mDS | list[i] << 8);++i; }
					// SI is the last code handled. A register code that matches none of these
					// reads no operand, so the bytes after it are taken as the next opcode.
					if (reg == SI) { mSI = list[i];++i; mSI = (ushort)(mSI | list[i] << 8);++i; }
				}
				else if (cmd == MOV_AR)
				{	idx = list[i];++i;
					// MOV_AR takes the index first and then the register code, while MOV_RA takes
					// them the other way round. Each moves two bytes, low byte first.
					reg = list[i];++i;
					// With idx = 0xFF the high byte goes to mWrk[0], because ++idx on a byte
					// wraps.
					if (reg == AX) { mWrk[idx] = (byte)mAX;++idx;mWrk[idx] = (byte)(mAX >> 8); }
					if (reg == BX) { mWrk[idx] = (byte)mBX;++idx;mWrk[idx] = (byte)(mBX >> 8); }
					if (reg == CX) { mWrk[idx] = (byte)mCX;++idx;mWrk[idx] = (byte)(mCX >> 8); }
					// Only AX to DX can be stored. Any other register code stores nothing.
					if (reg == DX) { mWrk[idx] = (byte)mDX;++idx;mWrk[idx] = (byte)(mDX >> 8); }
				}
				else if (cmd == MOV_RA)
				{	reg = list[i];++i;
					// MOV_RA can load AX, BX, CX, DX or DI. DS and SI cannot be loaded this way.
					idx = list[i];++i;
					if (reg == AX) { mAX = mWrk[idx];++idx;mAX = (ushort)(mAX | mWrk[idx] << 8); }
					if (reg == BX) { mBX = mWrk[idx];++idx;mBX = (ushort)(mBX | mWrk[idx] << 8); }
					if (reg == CX) { mCX = mWrk[idx];++idx;mCX = (ushort)(mCX | mWrk[idx] << 8); }
					if (reg == DX) { mDX = mWrk[idx];++idx;mDX = (ushort)(mDX | mWrk[idx] << 8); }
					if (reg == DI) { mDI = mWrk[idx];++idx;mDI = (ushort)(mDI | mWrk[idx] << 8); }
				}
				else if (cmd == MOV_BX_DX)
				{	mBX = mDX;
				}
				else if (cmd == MOV_CX_DX)
				{	mCX = mDX;
				}
				else if (cmd == MOV_DI_DX)
				{	mDI = mDX;
				}
				else if (cmd == PUSH)
				{	u16i = list[i];++i;
					// PUSH takes a little-endian 16-bit immediate. There is no form that pushes a
					// register.
					u16i = (ushort)(u16i | (list[i] << 8));++i;
					mS16.Push(u16i);
				}
				else if (cmd == PUSHL)
				{	u32u = list[i];++i;
					// PUSHL assembles its four bytes the same way ToUInt does.
					u32u = u32u | (uint)list[i] << 8;++i;
					u32u = u32u | (uint)list[i] << 16;++i;
					u32u = u32u | (uint)list[i] << 24;++i;
					mS32.Push(u32u);
				}
			}
		}
		/// <summary>
		/// Runs the whole array from offset 0 until END or the end of the array.
		/// </summary>
		public void cmd(byte[] list)
		{	cmd(list, 0, list.Length);
		}
		/// <summary>
		/// Runs bytecode kept in the object table, for example an array built by AB_Create. The
		/// entry at idx must be a byte[].
		/// </summary>
		public void cmd(ushort idx, int start, int length)
		{	cmd((byte[])mObj[idx], start, length);
		}
		/// <summary>
		/// Runs the whole byte[] at table index idx, so bytecode stored with AB_Create can be run
		/// later by its index.
		/// </summary>
		public void cmd(ushort idx)
		{	cmd((byte[])mObj[idx]);
		}
	}
}
