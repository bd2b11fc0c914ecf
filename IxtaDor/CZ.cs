/*
 * Runs a small Z80-style byte program inside a Windows Forms form, and turns calls to low
 * addresses into graphics and console commands. The static builder methods each return a short
 * byte sequence: it loads the arguments into registers, then does a CALL to a command code. cmd
 * copies such a program into the 64 KB memory at org and steps through it until PC leaves the
 * loaded bytes or a top-level RET runs. A CALL whose target is below org goes to funccall, which
 * reads the registers and either runs a CP/M console function (target 5) or acts on objects kept
 * in mObj. Objects are addressed by their index in HL, so the order of calls matters: a creation
 * command puts the new handle in HL, and later setters and the add command act on that handle
 * unless HL is reloaded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace IxtaDor {
	/// <summary>
	/// Each instance holds its own registers, memory and object list, so each CZ runs one program;
	/// the command codes and opcode values are static and shared by all instances.
	/// </summary>
	public class CZ : Form {

		/// <summary>
		/// (VM命令コード) ゲーム画面初期化 (width,height,mag_6_2,resize) [11byte]
		/// </summary>
		public static byte CMD_Init_b = 6;

		/// <summary>
		/// (VM命令コード) ゲーム画面初期化 (width,height,mag_8_8) [12byte]
		/// </summary>
		public static byte CMD_Init_w = 7;

		/// <summary>
		/// (VM命令コード) 背景色の設定 (abgr2222) [5byte]
		/// </summary>
		public static byte CMD_ClearColor_b = 8;

		/// <summary>
		/// (VM命令コード) 背景色の設定 (abgr4444) [6byte]
		/// </summary>
		public static byte CMD_ClearColor_w = 9;

		/// <summary>
		/// (VM命令コード) 新規オブジェクト作成 (PriLabel) [5byte]
		/// </summary>
		public static byte CMD_new_PriLabel = 10;

		/// <summary>
		/// (VM命令コード) 新規オブジェクト作成 (PriText) [11byte]
		/// </summary>
		public static byte CMD_new_PriText = 11;
		/// <summary>
		/// Wide form of the PriText creation: funccall reads the width from BC, the height from DE,
		/// the font size from A and an 8.8 fixed-point magnification from HL.
		/// </summary>
		public static byte CMD_new_PriText_w = 12;

		/// <summary>
		/// (VM命令コード) (PriLabel) 文字列指定 (),HL=(オブジェクトハンドル),A=(文字列へのオフセット) [5byte]
		/// </summary>
		public static byte CMD_PriLabel_s_Text = 13;

		/// <summary>
		/// (VM命令コード) GX_Primitives.Addを呼び出す(引数なし) [3byte]
		/// </summary>
		public static byte CMD_Primitives_Add = 14;

		/// <summary>
		/// (VM命令コード) GX_UseDepthを呼び出す(引数なし) [3byte]
		/// </summary>
		public static byte CMD_UseDepth = 15;

		/// <summary>
		/// (VM命令コード)PriRect.Widthの設定 () [5byte]
		/// </summary>
		public static byte CMD_PriRect_Width_set = 16;
		/// <summary>
		/// Wide form: funccall takes the 16-bit width from BC instead of the 8-bit value from A.
		/// </summary>
		public static byte CMD_PriRect_Width_set_w = 17;

		/// <summary>
		/// (VM命令コード)PriRect.Heightの設定 () [5byte]
		/// </summary>
		public static byte CMD_PriRect_Height_set = 18;
		/// <summary>
		/// Wide form: funccall takes the 16-bit height from BC instead of the 8-bit value from A.
		/// </summary>
		public static byte CMD_PriRect_Height_set_w = 19;

		/// <summary>
		/// (VM命令コード)PriRect.Xの設定 () [5byte]
		/// </summary>
		public static byte CMD_PriRect_X_set = 20;

		/// <summary>
		/// (VM命令コード)PriRect.Yの設定 () [5byte]
		/// </summary>
		public static byte CMD_PriRect_Y_set = 21;

		/// <summary>
		/// (VM命令コード)PriRect.Zの設定 () [5byte]
		/// </summary>
		public static byte CMD_PriRect_Z_set = 22;

		/// <summary>
		/// (VM命令コード)PriRect.Colorの設定 (val) [5byte]
		/// </summary>
		public static byte CMD_PriRect_Color_set_b = 23;

		/// <summary>
		/// (VM命令コード) PriText.setColor(clm,row,abgr4444)を呼び出す) [10byte]
		/// </summary>
		public static byte CMD_PriText_setColor = 24;

		/// <summary>
		/// (VM命令コード) PriText.setString(x,y,str)を呼び出す) [11byte]
		/// </summary>
		public static byte CMD_PriText_setString = 25;

		/// <summary>
		/// (VM命令コード) PriText.setString(x,y,str,abgr2222)を呼び出す) [13byte]
		/// </summary>
		public static byte CMD_PriText_setStringCb = 26;

		/// <summary>
		/// (VM命令コード) 新規オブジェクト作成 (PriPicture,(width,height)) [7byte]
		/// </summary>
		public static byte CMD_new_PriPicture = 27;

		/// <summary>
		/// (VM命令コード) PriPicture.locate(x,y)を呼び出す [7byte]
		/// </summary>
		public static byte CMD_PriPicture_locate_b = 28;

		/// <summary>
		/// (VM命令コード) PriPicture.setPixel() [9byte]
		/// </summary>
		public static byte CMD_PriPicture_setPixel_b = 29;
		/// <summary>
		/// Wide form: funccall passes only the abgr4444 colour from BC, with no coordinates,
		/// whereas the byte form also passes x in E and y in D.
		/// </summary>
		public static byte CMD_PriPicture_setPixel_w = 30;

		/// <summary>
		/// (VM命令コード) 再描画(Form.Invalidate()を呼び出す) [3byte]
		/// </summary>
		public static byte CMD_Repaint = 31;

		/// <summary>
		/// (VM命令コード) オブジェクトのMagの値を設定する [5byte]
		/// </summary>
		public static byte CMD_PriLabel_Mag_set = 32;

		/// <summary>
		/// (VM命令コード) オブジェクトのColor.aを設定する [5byte]
		/// </summary>
		public static byte CMD_PriLabel_Color_set_b = 33;

		/// <summary>
		/// (VM命令コード) 描画オブジェクトのResize設定 () [5byte]
		/// </summary>
		public static byte CMD_Resize_set = 35;

		/// <summary>
		/// (VM命令コード) テクスチャのフィルタをLinearに設定する
		/// </summary>
		public static ushort CMD_Texture_Filter_Linear = 36;

		/// <summary>
		/// (VM命令コード) 描画オブジェクトのVisibleを設定する () [5byte]
		/// </summary>
		public static byte CMD_Primitive_Visible_set = 37;

		/// <summary>
		/// (VM命令コード) 四角を描画するオブジェクトを作成する () [5byte]
		/// </summary>
		public static byte CMD_new_PriRect = 38;

		/// <summary>
		///No Operation 何もしない
		/// </summary>
		public static byte NOP = 0x00;

		/// <summary>
		/// B=(n)
		/// </summary>
		public static byte LD_B_n = 0x06;

		/// <summary>
		/// C=(n)
		/// </summary>
		public static byte LD_C_n = 0x0e;

		/// <summary>
		/// D=(n)
		/// </summary>
		public static byte LD_D_n = 0x16;

		/// <summary>
		/// E=(n)
		/// </summary>
		public static byte LD_E_n = 0x1e;

		/// <summary>
		/// H=(n)
		/// </summary>
		public static byte LD_H_n = 0x26;

		/// <summary>
		/// L=(n)
		/// </summary>
		public static byte LD_L_n = 0x2e;

		/// <summary>
		/// A=(n)
		/// </summary>
		public static byte LD_A_n = 0x3e;

		/// <summary>
		/// BC=(n)
		/// </summary>
		public static byte LD_BC_nn = 0x01;

		/// <summary>
		/// DE=(n)
		/// </summary>
		public static byte LD_DE_nn = 0x11;

		/// <summary>
		/// HL=(n)
		/// </summary>
		public static byte LD_HL_nn = 0x21;

		/// <summary>
		/// (nn)=HL
		/// </summary>
		public static byte LD_Knn_HL = 0x22;

		/// <summary>
		/// HL=(nn)
		/// </summary>
		public static byte LD_HL_Knn = 0x2a;

		/// <summary>
		/// SP=(n)
		/// </summary>
		public static byte LD_SP_nn = 0x31;

		/// <summary>
		/// RET(戻る)
		/// </summary>
		public static byte RET = 0xC9;

		/// <summary>
		/// CALL(命令)
		/// </summary>
		public static byte CALL = 0xCD;

		/// <summary>
		/// JR(e)
		/// </summary>
		public static byte JR_e = 0x18;

		/// <summary>
		/// These indexes into mR follow the Z80 three-bit register field order B,C,D,E,H,L,(HL),A,
		/// so opcode bits can index mR directly. Slot 6, which the encoding uses for (HL), holds F
		/// here, so every decoder must test for 6 before it indexes mR.
		/// </summary>
		public static int R_B = 0;
		public static int R_C = 1;
		public static int R_D = 2;
		public static int R_E = 3;
		public static int R_H = 4;
		public static int R_L = 5;
		public static int R_F = 6;
		public static int R_A = 7;

		/// <summary>
		/// These are bit positions inside F; the conditional jump, call and return decoders shift F
		/// right by one of them and compare the bit they get.
		/// </summary>
		public static int F_C = 0;
		public static int F_N = 1;
		public static int F_P = 2;
		public static int F_H = 4;
		public static int F_Z = 6;
		public static int F_S = 7;

		// *** プロパティ
		/// <summary>
		/// 仮想CPUレジスタ配列
		/// </summary>
		public byte[] mR = new byte[8];
		/// <summary>
		/// Alternate register bank exchanged by EXX; only the first six entries (B to L) are ever
		/// swapped.
		/// </summary>
		public byte[] mRA = new byte[8];
		/// <summary>
		/// Index register for the DD-prefixed opcodes; the signed displacement is added to it when
		/// forming a memory address.
		/// </summary>
		public ushort IX;
		public ushort IY;
		/// <summary>
		/// While funccall runs, PC already points just past the three CALL bytes; getStringA
		/// depends on this to find inline strings.
		/// </summary>
		public ushort PC;

		/// <summary>
		/// Number of bytes reserved directly after the loaded program; cmd starts the stack pointer
		/// at the top of this area.
		/// </summary>
		public static int STACK_SIZE = 512;
		/// <summary>
		/// Sized to 65536 so that any 16-bit register or address value indexes it without a bounds
		/// check.
		/// </summary>
		public byte[] mMem = new byte[65536];
		/// <summary>
		/// Holds a Shift_JIS lead byte between two C_WRITE calls; a nonzero first entry means the
		/// next character is the trail byte.
		/// </summary>
		public byte[] mSJIS = new byte[2];

		/// <summary>
		/// The position in this list is the handle that the VM code keeps in HL.
		/// </summary>
		public List<Object> mObj = new List<Object>(); // PriText配列 スクリプト用

		/// <summary>
		/// Written by CP/M function 14 and returned by function 25.
		/// </summary>
		public byte mDefDrv; // デフォルトドライブ 0=A,...2=C,3=D

		/// <summary>
		/// b is the value before the operation and a is the result. A carry is detected as the
		/// result wrapping below the old value: 0xFFFF + 2 gives 0x0001, which is less than 0xFFFF,
		/// so CF=1, ZF=0 and SF=0. HF is set whenever anything above the low four bits differs
		/// between the old value and the result. PF is left untouched.
		/// </summary>
		private void changeFlagADD(ushort b, ushort a) {
			SF = (byte)(a >> 15);
			CF = (byte)(b > a ? 1 : 0);
			ZF = (byte)(a == 0 ? 1 : 0);
			HF = (byte)((a >> 4) != (b >> 4) ? 1 : 0);
			NF = 0;
		}

		/// <summary>
		/// Byte form of the same rule: 0xF0 + 0x20 wraps to 0x10, which is below 0xF0, so CF=1. SF
		/// is taken from bit 7.
		/// </summary>
		private void changeFlagADD(byte b, byte a) {
			SF = (byte)(a >> 7);
			CF = (byte)(b > a ? 1 : 0);
			ZF = (byte)(a == 0 ? 1 : 0);
			HF = (byte)((a >> 4) != (b >> 4) ? 1 : 0);
			NF = 0;
		}

		/// <summary>
		/// cmd also uses this for XOR and OR results. It always sets H, clears C and N, and leaves
		/// PF as it was.
		/// </summary>
		private void changeFlagAND(byte a) {
			SF = (byte)(a >> 7);
			ZF = (byte)(a == 0 ? 1 : 0);
			HF = 1;
			NF = 0;
			CF = 0;
		}

		/// <summary>
		/// A borrow is detected as the result wrapping above the old value: 0x0010 - 0x0020 gives
		/// 0xFFF0, which is greater than 0x0010, so CF=1 and SF=1.
		/// </summary>
		private void changeFlagSUB(ushort b, ushort a) {
			SF = (byte)(a >> 15);
			CF = (byte)(b < a ? 1 : 0);
			ZF = (byte)(a == 0 ? 1 : 0);
			HF = (byte)((a >> 4) != (b >> 4) ? 1 : 0);
			NF = 1;
		}

		/// <summary>
		/// CP passes A and the discarded difference, so the flags change while A stays as it was.
		/// </summary>
		private void changeFlagSUB(byte b, byte a) {
			SF = (byte)(a >> 7);
			CF = (byte)(b < a ? 1 : 0);
			ZF = (byte)(a == 0 ? 1 : 0);
			HF = (byte)((a >> 4) != (b >> 4) ? 1 : 0);
			NF = 1;
		}

		/// <summary>
		/// CF is not changed. HF marks a borrow out of bit 4, seen as a low nibble of 0xF after the
		/// decrement; for example 0x10 becomes 0x0F.
		/// </summary>
		private void changeFlagDEC(ushort a) {
			SF = (byte)(a >> 15);
			ZF = (byte)(a == 0 ? 1 : 0);
			HF = (byte)((a & 0x0f) == 0x0f ? 1 : 0);
			NF = 1;
		}

		private void changeFlagDEC(byte a) {
			SF = (byte)(a >> 7);
			ZF = (byte)(a == 0 ? 1 : 0);
			HF = (byte)((a & 0x0f) == 0x0f ? 1 : 0);
			NF = 1;
		}

		/// <summary>
		/// CF is not changed. HF marks a carry into bit 4, seen as a low nibble of 0 after the
		/// increment; for example 0x0F becomes 0x10.
		/// </summary>
		private void changeFlagINC(ushort a) {
			SF = (byte)(a >> 15);
			ZF = (byte)(a == 0 ? 1 : 0);
			HF = (byte)((a & 0x0f) == 0 ? 1 : 0);
			NF = 0;
		}

		private void changeFlagINC(byte a) {
			SF = (byte)(a >> 7);
			ZF = (byte)(a == 0 ? 1 : 0);
			HF = (byte)((a & 0x0f) == 0 ? 1 : 0);
			NF = 0;
		}

		/// <summary>
		/// The caller sets CF itself, before or after the rotate, because the carry bit depends on
		/// the direction of the rotate.
		/// </summary>
		private void changeFlagRR(byte a) {
			SF = (byte)(a >> 7);
			ZF = (byte)(a == 0 ? 1 : 0);
			HF = 0;
			NF = 0;
		}

		/// <summary>
		/// The caller sets CF to the bit that was shifted out.
		/// </summary>
		private void changeFlagSR(byte a) {
			SF = (byte)(a >> 7);
			ZF = (byte)(a == 0 ? 1 : 0);
			HF = 0;
			NF = 0;
		}

		/// <summary>
		/// The program runs to completion inside the constructor, after the parameterless
		/// constructor has set the form style. Every graphics command therefore targets this form
		/// before the caller receives it.
		/// </summary>
		public CZ(byte[] bin, int org) : this() {
			cmd(bin, org);
		}

		// コンストラクタ
		public CZ() {
			// 不要になった描画領域を積極的に削除するよう指示.
			// また、Paintイベントで e.ClipRectangle が毎回 酷いことになる対策
			this.SetStyle(ControlStyles.Opaque, true);
		}

		/// <summary>16bitデータ BC 取得</summary>
		public UInt16 BC {
			// C is the low byte and B the high byte: B=0x12, C=0x34 gives 0x1234. The setter
			// splits the value back the same way.
			get { UInt16 val16 = (ushort)((mR[R_C]) | (mR[R_B] << 8)); return val16; }
			set { mR[R_C] = (byte)(value); mR[R_B] = (byte)(value >> 8); }
		}

		/// <summary>16bitデータ DE 取得</summary>
		public UInt16 DE {
			get { UInt16 val16 = (ushort)((mR[R_E]) | (mR[R_D] << 8)); return val16; }
			set { mR[R_E] = (byte)(value); mR[R_D] = (byte)(value >> 8); }
		}

		/// <summary>16bitデータ HL 取得</summary>
		public UInt16 HL {
			get { UInt16 val16 = (ushort)((mR[R_L]) | (mR[R_H] << 8)); return val16; }
			set { mR[R_L] = (byte)(value); mR[R_H] = (byte)(value >> 8); }
		}

		/// <summary>Carry flag</summary>
		public byte CF {
			get { byte cf = (byte)(mR[R_F] & 0b00000001); return cf; }
			// The value is ORed in without shifting or masking, so it must be 0 or 1; a larger
			// value would set other flag bits. Every shown caller passes a single bit.
			set {
				mR[R_F] &= 0b11111110; // CFの箇所をclear
				mR[R_F] |= value;      // CFの値をset
			}
		}

		/// <summary>Subtract flag</summary>
		public byte NF {
			get { byte nf = (byte)((mR[R_F] >> 1) & 1); return nf; }
			// As with every flag setter here, the value is shifted into place without masking, so
			// only 0 or 1 keeps the other flags intact.
			set {
				mR[R_F] &= 0b11111101;
				mR[R_F] |= (byte)(value << 1);
			}
		}

		/// <summary>Parity/Overflow flag</summary>
		public byte PF {
			get { byte pf = (byte)((mR[R_F] >> 2) & 1); return pf; }
			set {
				mR[R_F] &= 0b11111011;
				mR[R_F] |= (byte)(value << 2);
			}
		}
		/// <summary> half-Carry flag </summary>
		public byte HF {
			get { byte hf = (byte)((mR[R_F] >> 4) & 1); return hf; }
			set {
				mR[R_F] &= 0b11101111;
				mR[R_F] |= (byte)(value << 4);
			}
		}

		/// <summary>Zero flag</summary>
		public byte ZF {
			get { byte zf = (byte)((mR[R_F] >> 6) & 1); return zf; }
			set {
				mR[R_F] &= 0b10111111;
				mR[R_F] |= (byte)(value << 6);
			}
		}
		/// <summary>Sign flag</summary>
		public byte SF {
			get { byte sf = (byte)((mR[R_F] >> 7) & 1); return sf; }
			set {
				mR[R_F] &= 0b01111111;
				mR[R_F] |= (byte)(value << 7);
			}
		}

		/// <summary>
		/// The body is empty, so the many trace calls have no effect apart from building their
		/// interpolated strings.
		/// </summary>
		public void LOG(string s) {
		}

		/// <summary>
		/// [static]VM命令生成(引数なし)
		///  例：Call(CMD_Primitives_Add);
		///  OP CAL。 
		///  レジスタを一切変更しないのでCallは相性が良い。
		/// </summary>
		/// <param name="cmd">VM命令コード</param>
		public static byte[] Call(UInt16 cmd) {
			// Emits CALL followed by the address in little-endian order, three bytes in all.
			// Because cmd sends CALL targets below org to funccall, a small command code given
			// here reaches the host instead of a subroutine.
			byte[] bc = new byte[] {
				CALL,                    // CALL
				(byte)(cmd&0xff),(byte)(cmd>>8)};    // アドレス
			return bc;
		}
		/// <summary>
		/// The high address byte is written as 0 because the command code fits in one byte.
		/// </summary>
		public static byte[] Repaint() {
			byte[] bc = new byte[]
			{
				CALL, CMD_Repaint, 0x00,    // CALL cmd
			};
			return bc;
		}
		/// <summary>
		/// The font size goes in L. After the call, HL holds the new object's handle for the
		/// commands that follow.
		/// </summary>
		public static byte[] New_PriLabel(byte fontsize) {
			byte[] bc = new byte[]{
				LD_L_n, fontsize,                  // LD L,fontsize
				CALL, (byte)(CMD_new_PriLabel & 0xff), (byte)(CMD_new_PriLabel >> 8),   // コマンド実行
			};
			return bc;
		}
		/// <summary>
		/// C carries the width and B the height, matching what funccall passes to the PriPicture
		/// constructor.
		/// </summary>
		public static byte[] New_PriPicture(byte width, byte height) {
			byte[] bc = new byte[]{
				LD_C_n, width,             // LD C,width
				LD_B_n, height,            // LD B,height
				CALL, (byte)(CMD_new_PriPicture&0xff), (byte)(CMD_new_PriPicture>>8),   // コマンド実行
			};
			return bc;
		}
		/// <summary>
		/// mag_6_2 is signed and funccall multiplies it by 0.25, so a value of 6 gives a
		/// magnification of 1.5.
		/// </summary>
		public static byte[] New_PriText(byte width, byte height, byte fontsize, byte mag_6_2) {
			byte[] bc = new byte[]{
				LD_L_n, width,           // LD L,width
				LD_H_n, height,            // LD H,height
				LD_C_n, fontsize,           // LD C,fontsize
				LD_B_n, mag_6_2,       // LD B,mag_6_2
				CALL, (byte)(CMD_new_PriText & 0xff), (byte)(CMD_new_PriText >> 8),   // コマンド実行
			};
			return bc;
		}
		/// <summary>
		/// mag_8_8 is divided by 256 in funccall, so 0x0180 gives 1.5. HL is loaded last because it
		/// is free: funccall overwrites it with the new handle.
		/// </summary>
		public static byte[] New_PriText_w(ushort width, ushort height, byte fontsize, ushort mag_8_8) {
			byte[] bc = new byte[]{
				LD_BC_nn,(byte)width,(byte)(width>>8),           // LD BC,width
				LD_DE_nn,(byte)height,(byte)(height>>8),            // LD DE,height
				LD_A_n,  fontsize,           // LD A,fontsize
				LD_HL_nn,(byte)mag_8_8,(byte)(mag_8_8>>8),       // LD HL,mag_8_8
				CALL, (byte)(CMD_new_PriText_w & 0xff), (byte)(CMD_new_PriText_w >> 8),   // コマンド実行
			};
			return bc;
		}
		/// <summary>
		/// The 2-bit-per-channel colour is passed in C.
		/// </summary>
		public static byte[] GX_ClearColor_b(byte abgr2222) {
			byte[] bc = new byte[]{
				LD_C_n,abgr2222,
				CALL,(byte)(CMD_ClearColor_b&0xff),(byte)(CMD_ClearColor_b>>8),   // コマンド実行
			};
			return bc;
		}
		/// <summary>
		/// The 4-bit-per-channel colour is passed in BC, low byte first.
		/// </summary>
		public static byte[] GX_ClearColor_w(ushort abgr4444) {
			byte[] bc = new byte[]{
				LD_BC_nn,(byte)(abgr4444),(byte)(abgr4444>>8),
				CALL,(byte)(CMD_ClearColor_w&0xff),(byte)(CMD_ClearColor_w>>8),   // コマンド実行
			};
			return bc;
		}
		/// <summary>
		/// mag_6_2 is signed quarter steps, so 8 gives 2.0. resize is stored as a raw byte in B,
		/// and funccall reads it back as signed.
		/// </summary>
		public static byte[] GX_Init_b(byte width, byte height, byte mag_6_2, sbyte resize) {
			byte[] bc = new byte[]{
				LD_L_n,width,		  // LD L,width
				LD_H_n,height,		  // LD H,height
				LD_C_n,mag_6_2,       // LD C,mag_6_2
				LD_B_n,(byte)resize,  // LD B,resize
				CALL,(byte)(CMD_Init_b&0xff),(byte)(CMD_Init_b>>8),   // コマンド実行
			};
			return bc;
		}
		/// <summary>
		/// BC carries the width, DE the height and HL the signed 8.8 magnification; 0x0200 gives
		/// 2.0.
		/// </summary>
		public static byte[] GX_Init_w(ushort width, ushort height, short mag_8_8) {
			byte[] bc = new byte[]{
				LD_BC_nn,(byte)(width),(byte)(width>>8), // LD BC,width
				LD_DE_nn,(byte)(height),(byte)(height>>8), // LD DE,height
				LD_HL_nn,(byte)(mag_8_8),(byte)(mag_8_8>>8),       // LD HL,mag_8_8
				CALL,(byte)(CMD_Init_w&0xff),(byte)(CMD_Init_w>>8),   // コマンド実行
			};
			return bc;
		}
		/// <summary>
		/// A carries the signed value, which funccall stores into GX.sResize after casting it back
		/// to sbyte.
		/// </summary>
		public static byte[] GX_Resize_set(sbyte val) {
			byte[] bc = new byte[]{
				LD_A_n,(byte)(val),
				CALL,(byte)(CMD_Resize_set&0xff),(byte)(CMD_Resize_set>>8),   // コマンド実行
			};
			return bc;
		}
		/// <summary>
		/// Needs no register setup; the command code alone selects the action.
		/// </summary>
		public static byte[] GX_UseDepth() {
			byte[] bc = new byte[]{
				CALL,(byte)(CMD_UseDepth&0xff),(byte)(CMD_UseDepth>>8),   // コマンド実行
			};
			return bc;
		}
		/// <summary>
		/// Adds the object whose handle is in HL, so it must come after the creation command (and
		/// any setters) for that object.
		/// </summary>
		public static byte[] GX_Primitives_Add() {
			byte[] bc = new byte[]{
				CALL,(byte)(CMD_Primitives_Add&0xff),(byte)(CMD_Primitives_Add>>8),   // コマンド実行
			};
			return bc;
		}
		/// <summary>
		/// funccall divides A by 4 as an unsigned value, so 10 gives a magnification of 2.5.
		/// </summary>
		public static byte[] PriLabel_Mag_set(byte val_6_2) {
			byte[] bc = new byte[]{
				LD_A_n,val_6_2,
				CALL, (byte)(CMD_PriLabel_Mag_set&0xff), (byte)(CMD_PriLabel_Mag_set>>8),   // コマンド実行
			};
			return bc;
		}
		public static byte[] PriLabel_Color_set_b(byte abgr2222) {
			byte[] bc = new byte[]{
				LD_A_n,abgr2222,
				CALL, (byte)(CMD_PriLabel_Color_set_b&0xff), (byte)(CMD_PriLabel_Color_set_b>>8),   // コマンド実行
			};
			return bc;
		}
		/// <summary>
		/// Builds LD A,2, then the CALL, then JR over an inline NUL-terminated UTF-8 string. For
		/// "AB" the bytes are 3E 02 CD 0D 00 18 03 41 42 00. When funccall runs, PC sits on the JR
		/// opcode, so PC+A points at 'A'. The JR then skips the three string bytes. An empty string
		/// gives JR 1 over the lone terminator.
		/// </summary>
		public static byte[] PriLabel_Text_set(string val) {
			// メモリ内に文字列を格納して、そのアドレスをCPUに読み込ませる必要がある
			byte[] data = null;
			data = System.Text.Encoding.UTF8.GetBytes(val);
			List<byte> embed = null;
			embed = new List<byte>();

			byte[] bc = null;
			bc = new byte[]{
								LD_A_n, 2,                       // A=2 ... 文字列領域相対オフセット
								CALL,    (byte)(CMD_PriLabel_s_Text& 0xff), (byte)(CMD_PriLabel_s_Text>> 8),  // コマンド実行
								JR_e,    (byte)(data.Length + 1),  // 文字列領域を飛び越す
							};
			embed.AddRange(bc);
			embed.AddRange(data);            // これは文字列
			embed.Add(0);                    // 文字列領域終端

			byte[] res = embed.ToArray();

			return res;
		}
		/// <summary>
		/// x goes in C and y in B; the handle in HL picks the picture.
		/// </summary>
		public static byte[] PriPicture_locate_b(byte x, byte y) {
			byte[] bc = new byte[]{
				LD_C_n,x,
				LD_B_n,y,
				CALL, (byte)(CMD_PriPicture_locate_b & 0xff), (byte)(CMD_PriPicture_locate_b >> 8)       // コマンド実行
			};
			return bc;

		}
		/// <summary>
		/// The colour goes in C, x in E and y in D, leaving HL free to keep the handle.
		/// </summary>
		public static byte[] PriPicture_setPixel_b(byte abgr2222, byte x, byte y) {
			byte[] bc = new byte[]{
				LD_C_n,abgr2222,
				LD_E_n,x,
				LD_D_n,y,
				CALL, (byte)(CMD_PriPicture_setPixel_b & 0xff), (byte)(CMD_PriPicture_setPixel_b >>8),   // コマンド実行
			};
			return bc;
		}
		/// <summary>
		/// Only the colour is passed, in BC; no coordinates are loaded.
		/// </summary>
		public static byte[] PriPicture_setPixel_w(ushort abgr4444) {
			byte[] bc = new byte[]{
				LD_BC_nn,(byte)(abgr4444),(byte)(abgr4444>>8),
				CALL, (byte)(CMD_PriPicture_setPixel_w&0xff), (byte)(CMD_PriPicture_setPixel_w>>8),   // コマンド実行
			};
			return bc;
		}
		public static byte[] PriRect_Color_set_b(byte val) {
			byte[] bc = new byte[]{
				LD_A_n,(byte)val,
				CALL, (byte)(CMD_PriRect_Color_set_b&0xff), (byte)(CMD_PriRect_Color_set_b>>8),   // コマンド実行
			};
			return bc;
		}
		/// <summary>
		/// The colour goes in DE rather than HL, so HL still holds the PriText handle.
		/// </summary>
		public static byte[] PriText_setColor(byte clm, byte row, ushort abgr4444) {
			byte[] bc = new byte[]{
				LD_C_n,clm,
				LD_B_n,row,
				LD_DE_nn,(byte)(abgr4444),(byte)(abgr4444>>8),
				CALL, (byte)(CMD_PriText_setColor&0xff), (byte)(CMD_PriText_setColor>>8),   // コマンド実行
			};
			return bc;
		}
		/// <summary>
		/// The value is limited to one byte; the _w variant carries 16 bits in BC.
		/// </summary>
		public static byte[] PriRect_Width_set(byte val) {
			byte[] bc = new byte[]{
				LD_A_n,(byte)(val),
				CALL, (byte)(CMD_PriRect_Width_set&0xff), (byte)(CMD_PriRect_Width_set>>8),   // コマンド実行
			};
			return bc;
		}
		public static byte[] PriRect_Width_set_w(ushort val) {
			byte[] bc = new byte[]{
				LD_BC_nn,(byte)(val),(byte)(val>>8),
				CALL, (byte)(CMD_PriRect_Width_set_w&0xff), (byte)(CMD_PriRect_Width_set_w>>8),   // コマンド実行
			};
			return bc;
		}
		public static byte[] PriRect_Height_set(byte val) {
			byte[] bc = new byte[]{
				LD_A_n,(byte)(val),
				CALL, (byte)(CMD_PriRect_Height_set&0xff), (byte)(CMD_PriRect_Height_set>>8),   // コマンド実行
			};
			return bc;
		}
		public static byte[] PriRect_Height_set_w(ushort val) {
			byte[] bc = new byte[]{
				LD_BC_nn,(byte)(val),(byte)(val>>8),
				CALL, (byte)(CMD_PriRect_Height_set_w&0xff), (byte)(CMD_PriRect_Height_set_w>>8),   // コマンド実行
			};
			return bc;
		}
		/// <summary>
		/// Like the other single-byte PriRect setters, only A changes, so several setters can
		/// follow one creation without reloading HL.
		/// </summary>
		public static byte[] PriRect_X_set(byte val) {
			byte[] bc = new byte[]{
				LD_A_n,(byte)(val),
				CALL, (byte)(CMD_PriRect_X_set&0xff), (byte)(CMD_PriRect_X_set>>8),   // コマンド実行
			};
			return bc;
		}
		public static byte[] PriRect_Y_set(byte val) {
			byte[] bc = new byte[]{
				LD_A_n,(byte)(val),
				CALL, (byte)(CMD_PriRect_Y_set&0xff), (byte)(CMD_PriRect_Y_set>>8),   // コマンド実行
			};
			return bc;
		}
		public static byte[] PriRect_Z_set(byte val) {
			byte[] bc = new byte[]{
				LD_A_n,(byte)(val),
				CALL, (byte)(CMD_PriRect_Z_set&0xff), (byte)(CMD_PriRect_Z_set>>8),   // コマンド実行
			};
			return bc;
		}
		/// <summary>
		/// Same inline-string layout as PriLabel_Text_set, with the column in C and the row in B
		/// loaded first. A is still 2 because getStringA measures from the PC after the CALL, not
		/// from the start of this sequence.
		/// </summary>
		public static byte[] PriText_setString(byte x, byte y, string val) {
			// メモリ内に文字列を格納して、そのアドレスをCPUに読み込ませる必要がある
			byte[] data = null;
			data = System.Text.Encoding.UTF8.GetBytes(val);
			List<byte> embed = null;
			embed = new List<byte>();

			byte[] bc = null;
			bc = new byte[] {
								LD_C_n,x,
								LD_B_n,y,
								LD_A_n, 2,                       // A=2 ... 文字列領域相対オフセット
								CALL,    (byte)(CMD_PriText_setString&0xff), (byte)(CMD_PriText_setString>>8),  // コマンド実行
								JR_e,    (byte)(data.Length + 1),  // 文字列領域を飛び越す
							};
			embed.AddRange(bc);
			embed.AddRange(data);            // これは文字列
			embed.Add(0);                    // 文字列領域終端

			byte[] res = embed.ToArray();

			return res;
		}
		/// <summary>
		/// The extra 2-bit colour goes in E, which funccall expands before passing it to setString.
		/// </summary>
		public static byte[] PriText_setStringCb(byte x, byte y, string val, byte abgr2222) {
			// メモリ内に文字列を格納して、そのアドレスをCPUに読み込ませる必要がある
			byte[] data = null;
			data = System.Text.Encoding.UTF8.GetBytes(val);
			List<byte> embed = null;
			embed = new List<byte>();

			byte[] bc = null;
			bc = new byte[] {
								LD_E_n,abgr2222,
								LD_C_n,x,
								LD_B_n,y,
								LD_A_n, 2,                       // A=2 ... 文字列領域相対オフセット
								CALL,    (byte)(CMD_PriText_setStringCb&0xff), (byte)(CMD_PriText_setStringCb>>8),  // コマンド実行
								JR_e,    (byte)(data.Length + 1),  // 文字列領域を飛び越す
							};
			embed.AddRange(bc);
			embed.AddRange(data);            // これは文字列
			embed.Add(0);                    // 文字列領域終端

			byte[] res = embed.ToArray();

			return res;
		}
		/// <summary>
		/// A is loaded with 1 or 0, and funccall stores the raw byte into the object's mVisible
		/// field.
		/// </summary>
		public static byte[] Primitive_Visible_set([MarshalAs(UnmanagedType.U1)]bool val) {
			byte[] bc = new byte[]{
				LD_A_n,(byte)(val?1:0),
				CALL, (byte)(CMD_Primitive_Visible_set&0xff), (byte)(CMD_Primitive_Visible_set>>8),   // コマンド実行
			};
			return bc;
		}

		/// <summary>
		/// オブジェクトを作成し、CreateされたオブジェクトのインデックスをHLに格納する
		/// </summary>
		public static byte[] New_PriRect(byte format) {
			byte[] bc = new byte[]{
				LD_L_n,format,
				CALL, (byte)(CMD_new_PriRect&0xff), (byte)(CMD_new_PriRect>>8),   // コマンド実行
			};
			return bc;
		}

		/// <summary>
		/// オブジェクトobjを、オブジェクト配列に追加する。
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public UInt16 addObj(Object obj) {
			mObj.Add(obj);
			return (UInt16)(mObj.Count - 1);
		}

		/// <summary>
		/// Reached from funccall when the CALL target is 5. The function number is in C, arguments
		/// come in E or DE, and results go back in A.
		/// </summary>
		public void cpmfc() {
			string e = "";
			string p = "";
			string s;
			int len;
			LOG($"CP/M ファンクションコール C=" + mR[R_C]);
			if (mR[R_C] == 0) { // P_TERMCPM 関数0
				// With any org above 0, this PC falls below org, so cmd's loop ends after the
				// current instruction.
				PC = 0; // ウォームブート
			} else if (mR[R_C] == 1) { // C_READ 関数1
				ConsoleKeyInfo info;
				ConsoleKey key;
				info = Console.ReadKey(true); // 入力されたキーを表示しない
				key = info.Key;
				// KeyChar is truncated to its low byte.
				mR[R_A] = (byte)info.KeyChar;
			} else if (mR[R_C] == 2) { // C_WRITE 関数2
				char c;
				LOG("mR[ R_E ]=" + (mR[R_E]));
				if (mSJIS[0] != 0) {
					// Second half of a two-byte character: the trail byte is combined with the
					// held lead byte and decoded together, then the pending state is cleared.
					mSJIS[1] = mR[R_E];
					p = System.Text.Encoding.GetEncoding("Shift_JIS").GetString(mSJIS);
					Console.Write(p);
					mSJIS[0] = 0;
				} else if ((mR[R_E] >= 0x81 && mR[R_E] <= 0x9F) || (mR[R_E] >= 0xE0 && mR[R_E] <= 0xEF)) {
					mSJIS[0] = mR[R_E];
				} else if (mR[R_E] >= 0xA1 && mR[R_E] <= 0xDF) {
					e = System.Text.Encoding.GetEncoding("Shift_JIS").GetString(mR, R_E, 1);
					Console.Write(e);
				} else {
					// Any other byte is written as the char with the same code.
					c = (char)mR[R_E];
					Console.Write($"{c}");
				}
			} else if (mR[R_C] == 9) { // C_WRITESTR 関数9
				int z;
				z = mR[R_E] | (mR[R_D] << 8);
				LOG($"コンソール文字列出力 DE=0x{z:X04}");
				len = 0;
				// The scan stops at '$' or at the end of memory, and the '$' itself is not
				// printed: DE=0x0200 holding "HI$" gives len=2.
				while (z + len < mMem.Length && mMem[z + len] != '$') {
					len++;
				}
				LOG($"len={len}");
				s = System.Text.Encoding.GetEncoding("Shift_JIS").GetString(mMem, z, len);
				Console.Write(s);
			} else if (mR[R_C] == 14) { // C_SELDSK 関数14
				mDefDrv = mR[R_E];
			} else if (mR[R_C] == 25) { // ドライブ番号 関数25
				mR[R_A] = mDefDrv;
			} else {
				byte b;
				b = mR[R_C];
				Console.WriteLine("★★★★TODO★★★★ CP/M ファンクションコール C=0x" + b.ToString("X02"));
			}
		}

		/// <summary>
		/// nn is the CALL target below org. Each test is a separate if, but the codes are distinct,
		/// so at most one branch runs, except that 5 also fails every command-code test. The handle
		/// commands index mObj with HL and cast the entry, so HL must hold a valid handle of the
		/// right type. Otherwise the list throws ArgumentOutOfRangeException or the cast throws
		/// InvalidCastException.
		/// </summary>
		public void funccall(int nn) {
			if (nn == 5) {
				// CP/Mファンクションコール
				cpmfc();
			}
			if (nn == CMD_Init_b) {
				GX.Init(
					this,
					mR[R_L], mR[R_H],
					(float)((sbyte)mR[R_C] / 4.0), (sbyte)mR[R_B]
				);
			}
			if (nn == CMD_Init_w) {
				GX.Init(
					this,
					mR[R_C] | (mR[R_B] << 8), mR[R_E] | (mR[R_D] << 8),
					(float)((short)(mR[R_L] | (mR[R_H] << 8)) / 256.0)
				);
			}
			if (nn == CMD_ClearColor_b) {
				GU.ClearColor(UT.ChangeDepthRGBA(mR[R_C], 2, 8));
			}
			if (nn == CMD_ClearColor_w) {
				GU.ClearColor(UT.ChangeDepthRGBA((uint)(mR[R_C] | (mR[R_B] << 8)), 4, 8));
			}
			if (nn == CMD_new_PriLabel) {
				// Each creation command replaces HL with the new handle, so the commands that
				// follow act on the new object without reloading HL.
				HL = addObj(new PriLabel(mR[R_L]));
			}
			if (nn == CMD_new_PriText) {
				// B is read as signed quarter steps: 6 gives 1.5.
				HL = addObj(new PriText(mR[R_L], mR[R_H], mR[R_C], (float)((sbyte)mR[R_B] * 0.25)));
			}
			if (nn == CMD_new_PriText_w) {
				HL = addObj(new PriText(
					mR[R_C] | (mR[R_B] << 8), mR[R_E] | (mR[R_D] << 8),
					mR[R_A],
					(float)((short)(mR[R_L] | (mR[R_H] << 8)) / 256.0)
				));
			}
			if (nn == CMD_PriLabel_Color_set_b) {
				((PriLabel)mObj[HL]).Color = UT.ChangeDepthRGBA(mR[R_A], 2, 8);
			}
			if (nn == CMD_PriLabel_Mag_set) {
				((PriLabel)mObj[HL]).Mag = (float)mR[R_A] / (1 << 2);
			}
			if (nn == CMD_PriLabel_s_Text) {
				((PriLabel)mObj[HL]).Text = getStringA();
			}
			if (nn == CMD_PriPicture_locate_b) {
				((PriPicture)mObj[HL]).locate(mR[R_C], mR[R_B]);
			}
			if (nn == CMD_PriPicture_setPixel_b) {
				((PriPicture)mObj[HL]).setPixel(UT.ChangeDepthRGBA(mR[R_C], 2, 8), mR[R_E], mR[R_D]);
			}
			if (nn == CMD_PriPicture_setPixel_w) {
				((PriPicture)mObj[HL]).setPixel(UT.ChangeDepthRGBA((uint)(mR[R_C] | (mR[R_B] << 8)), 4, 8));
			}
			if (nn == CMD_PriRect_Color_set_b) {
				((PriRect)mObj[HL]).Color = UT.ChangeDepthRGBA(mR[R_A], 2, 8);
			}
			if (nn == CMD_PriRect_Width_set) {
				((PriRect)mObj[HL]).Width = mR[R_A];
			}
			if (nn == CMD_PriRect_Width_set_w) {
				((PriRect)mObj[HL]).Width = mR[R_C] | (mR[R_B] << 8);
			}
			if (nn == CMD_PriRect_Height_set) {
				((PriRect)mObj[HL]).Height = mR[R_A];
			}
			if (nn == CMD_PriRect_Height_set_w) {
				((PriRect)mObj[HL]).Height = mR[R_C] | (mR[R_B] << 8);
			}
			if (nn == CMD_PriRect_X_set) {
				((PriRect)mObj[HL]).X = mR[R_A];
			}
			if (nn == CMD_PriRect_Y_set) {
				((PriRect)mObj[HL]).Y = mR[R_A];
			}
			if (nn == CMD_PriRect_Z_set) {
				((PriRect)mObj[HL]).Z = mR[R_A];
			}
			if (nn == CMD_Primitives_Add) {
				// HL must hold the handle of an object derived from Primitive for the cast to
				// succeed.
				GX.Primitives.Add((Primitive)mObj[HL]);
			}
			if (nn == CMD_UseDepth) {
				GX.UseDepth();
			}
			if (nn == CMD_PriText_setColor) {
				((PriText)mObj[HL]).setColor(mR[R_C], mR[R_B], UT.ChangeDepthRGBA((uint)(mR[R_E] | (mR[R_D] << 8)), 4, 8));
			}
			if (nn == CMD_PriText_setString) {
				((PriText)mObj[HL]).setString(mR[R_C], mR[R_B], getStringA());
			}
			if (nn == CMD_PriText_setStringCb) {
				((PriText)mObj[HL]).setString(mR[R_C], mR[R_B], getStringA(), UT.ChangeDepthRGBA(mR[R_E], 2, 8));
			}
			if (nn == CMD_new_PriPicture) {
				HL = addObj(new PriPicture(mR[R_C], mR[R_B]));
			}
			if (nn == CMD_new_PriRect) {
				HL = addObj(new PriRect((GU.Format)mR[R_L]));
			}
			if (nn == CMD_Repaint) {
				this.Invalidate(); // 再描画
			}
			if (nn == CMD_Resize_set) {
				// A is reinterpreted as signed before storing, so 0xFF becomes -1.
				GX.sResize = (sbyte)mR[R_A];
			}
			if (nn == CMD_Texture_Filter_Linear) {
				// The value goes into a static member of Texture, so it is shared by every CZ
				// instance in the process.
				Texture.sTexParameterFilter = 0x2601; // Linear
			}
			if (nn == CMD_Primitive_Visible_set) {
				((Primitive)mObj[HL]).mVisible = mR[R_A];
			}
		}

		/// <summary>
		/// Reads a NUL-terminated UTF-8 string that starts A bytes after the current PC. The scan
		/// has no length limit other than finding a 0 byte, and the terminator is not copied.
		/// </summary>
		public string getStringA() {
			int len;
			byte[] wk = null;
			len = 0;
			while (mMem[PC + mR[R_A] + len] != 0) {
				len += 1;
			}
			wk = new byte[len];
			Buffer.BlockCopy(mMem, PC + mR[R_A], wk, 0, len);
			return System.Text.Encoding.UTF8.GetString(wk);
		}
		/// <summary>
		/// Loads the program at org and interprets it; the return value reports whether any NOP
		/// ran. The program must fit in memory from org, or Buffer.BlockCopy throws
		/// ArgumentException. Code only runs while PC stays inside the loaded bytes, so data and
		/// stack placed after them are never executed.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool cmd(byte[] list, int org) {
			// 引数 org はバイナリコードを置く場所
			byte c;
			// スタックはバイナリコードの直後に STACK_SIZE 分の領域を取る
			ushort sp;
			// The stack grows down from the top of the reserved area: org 0x100 with a 0x40-byte
			// program starts sp at 0x340, and the first push uses 0x33E and 0x33F.
			sp = (ushort)(org + list.Length + STACK_SIZE);
			Buffer.BlockCopy(list, 0, mMem, org, list.Length); // list配列の内容を、mMem配列のorgから
			PC = (ushort)org;
			bool fNop = false;
			ushort pushVal = 0;
			// Any jump outside the loaded range ends the run. This covers JP 0, a CP/M function 0,
			// and running off the end.
			while (PC >= org && PC < org + list.Length) { // org より下(JP 0 のウォームブート)へ出たら終わる
				c = mMem[PC]; // １ワード読む
				PC++;
				// NOP does nothing except mark that one ran, which becomes the method's return
				// value.
				if (c == NOP) { // NOP
					LOG("NOP");
					fNop = true;
				} else if (c == 0x07) { // RLCA
					LOG($"RLCA A=0x{mR[R_A]:X2} F=0x{mR[R_F]:X2}");
					byte b7 = (byte)(mR[R_A] >> 7);
					CF = b7;
					HF = 0;
					NF = 0;
					mR[R_A] = (byte)(mR[R_A] << 1);
					mR[R_A] |= b7;
					LOG($"A=0x{mR[R_A]:X2} F=0x{mR[R_F]:X2}");
				} else if (c == 0x0F) { // RRCA
					LOG($"RRCA A=0x{mR[R_A]:X2} F=0x{mR[R_F]:X2}");
					byte b0 = (byte)(mR[R_A] & 1);
					CF = b0;
					HF = 0;
					NF = 0;
					mR[R_A] = (byte)(mR[R_A] >> 1);
					mR[R_A] |= (byte)(b0 << 7);
					LOG($"A=0x{mR[R_A]:X2} F=0x{mR[R_F]:X2}");
				} else if (c == 0x10) { // DJNZ e
					sbyte e = (sbyte)mMem[PC]; PC++;
					LOG($"DJNZ e={e} B=0x{mR[R_B]:X02}");
					mR[R_B]--;
					if (mR[R_B] != 0) {
						PC = (ushort)(PC + e);
					}
				} else if (c == 0x12) { // LD (DE),A
					LOG($"LD (DE)=0x{DE:X04}, A=0x{mR[R_A]:X02}");
					mMem[DE] = mR[R_A];
				} else if (c == 0x17) { // RLA
					LOG("RLA");
					byte oldcf = CF;
					CF = (byte)(mR[R_A] >> 7);
					mR[R_A] = (byte)(mR[R_A] << 1);
					mR[R_A] |= oldcf;
					HF = 0;
					NF = 0;
				} else if (c == JR_e) { // JR e
					sbyte e = (sbyte)mMem[PC]; PC++;
					LOG($"JR   e      e={e}");
					PC = (ushort)(PC + e);
				} else if (c == 0x1F) { // RRA
					LOG("RRA");
					byte oldcf = CF;
					CF = (byte)(mR[R_A] & 1);
					mR[R_A] = (byte)(mR[R_A] >> 1);
					mR[R_A] |= (byte)(oldcf << 7);
					HF = 0;
					NF = 0;
				} else if (c == 0x20) { // JR NZ,e
					sbyte e = (sbyte)mMem[PC]; PC++;
					LOG($"JR NZ, e={e}");
					if (ZF == 0) {
						PC = (ushort)(PC + e);
					}
				} else if (c == LD_HL_Knn) { // LD HL,(nn)
					LOG("LD   HL,(nn)");
					ushort nn = mMem[PC]; PC++;
					nn = (ushort)(nn | (mMem[PC] << 8)); PC++;
					mR[R_L] = mMem[nn];
					nn++;
					mR[R_H] = mMem[nn];
				} else if (c == 0x30) { // JR NC,e
					sbyte e = (sbyte)mMem[PC]; PC++;
					LOG($"JR  NC, e={e}");
					if (CF == 0) {
						PC = (ushort)(PC + e);
					}
				} else if (c == 0x34) { // INC (HL)
					LOG($"INC (HL) HL=0x{HL:X04}");
					mMem[HL]++;
					changeFlagINC(mMem[HL]);
					LOG($"mMem[ HL ]={mMem[HL]}");
				} else if (c == LD_Knn_HL) { // LD (nn),HL
					LOG("LD (nn), HL");
					ushort nn = mMem[PC]; PC++;
					nn = (ushort)(nn | (mMem[PC] << 8)); PC++;
					mMem[nn] = mR[R_L];
					nn++;
					mMem[nn] = mR[R_H];
				} else if (c == 0x2F) { // CPL
					LOG("CPL");
					mR[R_A] = (byte)~mR[R_A];
					HF = 1;
					NF = 1;
				} else if (c == 0x32) { // LD (nn),A
					ushort nn = mMem[PC]; PC++;
					nn = (ushort)(nn | (mMem[PC] << 8)); PC++;
					mMem[nn] = mR[R_A];
				} else if (c == 0x36) { // LD (HL),n
					LOG($"LD (HL)=0x{HL:X04} n=0x{mMem[PC]:X02}");
					mMem[HL] = mMem[PC];
					PC++;
				} else if (c == 0x28) { // JR Z,e
					sbyte e = (sbyte)mMem[PC]; PC++;
					LOG($"JR   Z,e    ZF={ZF}, e={e}");
					if (ZF != 0) {
						PC = (ushort)(PC + e);
					}
				} else if (c == 0x38) { // JR C,e
					sbyte e = (sbyte)mMem[PC]; PC++;
					LOG($"JR   C,e    CF={CF} e={e}");
					if (CF != 0) {
						PC = (ushort)(PC + e);
					}
				} else if (c == 0x3A) { // LD A,(nn)
					ushort nn = mMem[PC]; PC++;
					nn = (ushort)(nn | (mMem[PC] << 8)); PC++;
					mR[R_A] = mMem[nn];
				} else if (c == 0x3F) { // CCF
					LOG("CCF");
					CF = (byte)(1 - CF);
					HF = 0;
					NF = 0;
				} else if (c == 0x37) { // SCF
					LOG("SCF");
					CF = 1;
					HF = 0;
					NF = 0;
				} else if (c == 0xC3) { // JP nn
					ushort nn = mMem[PC]; PC++;
					nn = (ushort)(nn | (mMem[PC] << 8)); PC++;
					LOG($"JP   nn     nn=0x{nn:X04}");
					PC = nn;
				} else if (c == 0xC6) { // ADD A,n
					LOG($"ADD  A,n     A=0x{mR[R_A]:X02}, n=0x{mMem[PC]:X02}");
					byte old = mR[R_A];
					mR[R_A] = (byte)(mR[R_A] + mMem[PC]);
					PC++;
					changeFlagADD(old, mR[R_A]);
				} else if (c == RET) { // RET
					LOG($"RET         SP=0x{sp:X04}\n");
					if (sp < org + list.Length + STACK_SIZE) {
						PC = (ushort)((mMem[sp]) | (mMem[sp + 1] << 8));
						sp += 2;
					} else {
						break;
					}
				} else if (c == 0xCB) { // CB系命令
					byte d = mMem[PC]; PC++;
					byte sss = (byte)(d & 7);
					LOG($"PC=0x{PC:X04} d=0x{d:X02} sss={sss}");
					// Rotate right: bit 0 goes to both CF and bit 7.
					if ((d & 0xF8) == 0x08) { // RRC
						if (sss == 6) {
							LOG("RRC (HL)");
							byte b0 = (byte)(mMem[HL] & 1);
							CF = b0;
							mMem[HL] = (byte)(mMem[HL] >> 1);
							mMem[HL] |= (byte)(b0 << 7);
							changeFlagRR(mMem[HL]);
						} else {
							LOG("RRC r");
							byte b0 = (byte)(mR[sss] & 1);
							CF = b0;
							mR[sss] = (byte)(mR[sss] >> 1);
							mR[sss] |= (byte)(b0 << 7);
							changeFlagRR(mR[sss]);
						}
					} else if ((d & 0xF8) == 0x10) { // RL
						if (sss == 6) {
							LOG("RL (HL)");
							byte b7 = (byte)(mMem[HL] >> 7);
							mMem[HL] = (byte)(mMem[HL] << 1);
							mMem[HL] |= CF;
							CF = b7;
							changeFlagRR(mMem[HL]);
						} else {
							LOG("RL r");
							byte b7 = (byte)(mR[sss] >> 7);
							mR[sss] = (byte)(mR[sss] << 1);
							mR[sss] |= CF;
							CF = b7;
							changeFlagRR(mR[sss]);
						}
					} else if ((d & 0xF8) == 0x18) { // RR
						if (sss == 6) {
							LOG("RR (HL)");
							byte b0 = (byte)(mMem[HL] & 1);
							mMem[HL] = (byte)(mMem[HL] >> 1);
							mMem[HL] |= (byte)(CF << 7);
							CF = b0;
							changeFlagRR(mMem[HL]);
						} else {
							LOG("RR r");
							byte b0 = (byte)(mR[sss] & 1);
							mR[sss] = (byte)(mR[sss] >> 1);
							mR[sss] |= (byte)(CF << 7);
							CF = b0;
							changeFlagRR(mR[sss]);
						}
					} else if ((d & 0xF8) == 0x28) { // SRA
						if (sss == 6) {
							LOG("SRA (HL)");
							CF = (byte)(mMem[HL] & 1);
							mMem[HL] = (byte)((sbyte)mMem[HL] >> 1);
							changeFlagSR(mMem[HL]);
						} else {
							LOG("SRA r");
							CF = (byte)(mR[sss] & 1);
							mR[sss] = (byte)((sbyte)mR[sss] >> 1);
							changeFlagSR(mR[sss]);
						}
					} else if ((d & 0xF8) == 0x38) { // SRL
						if (sss == 6) {
							LOG("SRL (HL)");
							CF = (byte)(mMem[HL] & 1);
							mMem[HL] = (byte)(mMem[HL] >> 1);
							changeFlagSR(mMem[HL]);
						} else {
							LOG("SRL r");
							CF = (byte)(mR[sss] & 1);
							mR[sss] = (byte)(mR[sss] >> 1);
							changeFlagSR(mR[sss]);
						}
					} else if ((d & 0xC0) == 0x40) { // BIT b,r
						int bit = (d >> 3) & 7;
						LOG("BIT b, r/(HL)");
						byte v = mR[sss];
						if (sss == 6) {
							v = mMem[HL];
						}
						ZF = (byte)(((v >> bit) & 1) == 0 ? 1 : 0);
						HF = 1;
						NF = 0;
					} else if ((d & 0xC0) == 0xC0) { // SET b,r
						int bit = (d >> 3) & 7;
						if (sss == 6) {
							LOG("SET bbb,(HL)");
							mMem[HL] |= (byte)(1 << bit);
						} else {
							LOG("SET bbb,r");
							mR[sss] |= (byte)(1 << bit);
						}
					} else {
						Console.WriteLine($"RRSR ★★★★★★★TODO★★★★★★★ d=0x{d:X02} PC=0x{PC:X04}");
					}
				} else if (c == CALL) { // CALL nn
					int nn = mMem[PC]; PC++;
					nn = nn | (mMem[PC] << 8); PC++;
					LOG($"CALL nn     nn=0x{nn:X04} PC=0x{PC:X04}\n");
					if (nn < org) {
						// Z80 CP/M宇宙への脱出ハッチ
						funccall(nn);
					} else {
						// The return address is stored low byte at sp and high byte at sp+1. This
						// is the layout RET and POP read.
						sp -= 2;
						mMem[sp] = (byte)PC;
						mMem[sp + 1] = (byte)(PC >> 8);
						PC = (ushort)nn;
					}
				} else if (c == 0xD6) { // SUB n
					byte old = mR[R_A];
					mR[R_A] = (byte)(mR[R_A] - mMem[PC]);
					PC++;
					changeFlagSUB(old, mR[R_A]);
				} else if (c == 0xD9) { // EXX
					for (int m = 0; m < 6; m++) {
						byte t = mR[m];
						mR[m] = mRA[m];
						mRA[m] = t;
					}
				} else if (c == 0xDD) { // DD系命令(IX)
					byte f = mMem[PC]; PC++;
					if (f == 0x21) { // LD IX,nn
						IX = mMem[PC]; PC++;
						IX = (ushort)(IX | (mMem[PC] << 8)); PC++;
					} else if (f == 0x36) { // LD (IX+d),n
						sbyte d = (sbyte)mMem[PC]; PC++;
						mMem[IX + d] = mMem[PC];
						PC++;
					} else if (f == 0xE1) { // POP IX
						IX = mMem[sp]; sp++;
						IX = (ushort)(IX | (mMem[sp] << 8)); sp++;
					} else if (f == 0xE5) { // PUSH IX
						sp--;
						mMem[sp] = (byte)(IX >> 8);
						sp--;
						mMem[sp] = (byte)IX;
					} else if ((f & 0xCF) == 0x09) { // ADD IX,rp
						ushort old = IX;
						int rp = (f >> 4) & 3;
						if (rp == 0) { IX = (ushort)(IX + BC); }
						if (rp == 1) { IX = (ushort)(IX + DE); }
						if (rp == 2) { IX = (ushort)(IX + IX); }
						if (rp == 3) { IX = (ushort)(IX + sp); }
						NF = 0;
						HF = (byte)((old >> 11) != (IX >> 11) ? 1 : 0);
						CF = (byte)(IX < old ? 1 : 0);
					} else if ((f & 0xC7) == 0x46) { // LD r,(IX+d)
						int r = (f >> 3) & 7;
						if (r == 6) {
							Console.WriteLine($"0b11011101 LD r,(IX+d) ★★★★★★★TODO★★★★★★★ PC=0x{PC:X04}, d=0x{f:X02}");
						} else {
							sbyte d = (sbyte)mMem[PC]; PC++;
							mR[r] = mMem[IX + d];
						}
					} else if ((f & 0xF8) == 0x70) { // LD (IX+d),r
						int r = f & 7;
						if (r == 6) {
							Console.WriteLine($"0b11011101 LD (IX+d),r ★★★★★★★TODO★★★★★★★ PC=0x{PC:X04}, d=0x{f:X02}");
						} else {
							sbyte d = (sbyte)mMem[PC]; PC++;
							mMem[IX + d] = mR[r];
						}
					} else {
						Console.WriteLine($"0b11011101 ★★★★★★★TODO★★★★★★★ PC=0x{PC:X04}, d=0x{f:X02}");
					}
				} else if (c == 0xDE) { // SBC A,n
					byte old = mR[R_A];
					mR[R_A] = (byte)(mR[R_A] - (mMem[PC] + CF));
					PC++;
					changeFlagSUB(old, mR[R_A]);
				} else if (c == 0xE3) { // EX (SP),HL
					LOG("EX   (SP),HL");
					ushort t = HL;
					HL = (ushort)(mMem[sp] | (mMem[sp + 1] << 8));
					mMem[sp] = (byte)t;
					mMem[sp + 1] = (byte)(t >> 8);
				} else if (c == 0xE9) { // JP (HL)
					PC = HL;
					LOG($"JP   (HL)       HL=0x{HL:X04} PC=0x{PC:X04}");
				} else if (c == 0xEB) { // EX DE,HL
					LOG("EX  DE, HL");
					ushort t = DE;
					DE = HL;
					HL = t;
				} else if (c == 0xF9) { // LD SP,HL
					LOG("LD SP,HL");
					sp = HL;
				} else if (c == 0xE6) { // AND n
					LOG("AND  n");
					mR[R_A] &= mMem[PC];
					PC++;
					changeFlagAND(mR[R_A]);
				} else if (c == 0xED) { // ED系命令
					byte r = mMem[PC]; PC++;
					// The whole block copies in one step, with no flags checked during the copy.
					// HL=0x100, DE=0x200, BC=3 copies three bytes and leaves HL=0x103, DE=0x203,
					// BC=0. BC=0 at the start copies nothing.
					if (r == 0xB0) { // LDIR
						while (BC != 0) {
							mMem[DE] = mMem[HL];
							DE++;
							HL++;
							BC--;
						}
						HF = 0;
						PF = 0;
						NF = 0;
					} else if ((r & 0xCF) == 0x4A) { // ADC HL,rp
						LOG("ADC  HL,rp");
						ushort old = HL;
						int rp = (r >> 4) & 3;
						if (rp == 0) { HL = (ushort)(HL + BC); }
						if (rp == 1) { HL = (ushort)(HL + DE); }
						if (rp == 2) { HL = (ushort)(HL + HL); }
						if (rp == 3) { HL = (ushort)(HL + sp); }
						HL = (ushort)(HL + CF);
						changeFlagADD(old, HL);
					} else if ((r & 0xCF) == 0x42) { // SBC HL,rp
						LOG("SBC  HL, rp");
						ushort old = HL;
						int rp = (r >> 4) & 3;
						if (rp == 0) { HL = (ushort)(HL - BC); }
						if (rp == 1) { HL = (ushort)(HL - DE); }
						if (rp == 2) { HL = (ushort)(HL - HL); }
						if (rp == 3) { HL = (ushort)(HL - sp); }
						HL = (ushort)(HL - CF);
						changeFlagSUB(old, HL);
					} else {
						Console.WriteLine($"0b11101101 ★★★★★★★TODO★★★★★★★ PC=0x{PC:X04}, d=0x{r:X02}");
					}
				} else if (c == 0xEE) { // XOR n
					LOG("XOR  n");
					mR[R_A] ^= mMem[PC];
					PC++;
					changeFlagAND(mR[R_A]);
				} else if (c == 0xF6) { // OR n
					LOG("OR  n");
					mR[R_A] |= mMem[PC];
					PC++;
					changeFlagAND(mR[R_A]);
				} else if (c == 0xFE) { // CP n
					LOG("CP  n");
					byte res = (byte)(mR[R_A] - mMem[PC]);
					PC++;
					changeFlagSUB(mR[R_A], res);
				} else if ((c & 0xF8) == 0x80) { // ADD A,r
					byte old = mR[R_A];
					int sss = c & 7;
					if (sss == 6) {
						mR[R_A] = (byte)(mR[R_A] + mMem[HL]);
					} else {
						mR[R_A] = (byte)(mR[R_A] + mR[sss]);
					}
					changeFlagADD(old, mR[R_A]);
				} else if ((c & 0xF8) == 0x90) { // SUB r
					byte old = mR[R_A];
					int sss = c & 7;
					if (sss == 6) {
						mR[R_A] = (byte)(mR[R_A] - mMem[HL]);
					} else {
						mR[R_A] = (byte)(mR[R_A] - mR[sss]);
					}
					changeFlagSUB(old, mR[R_A]);
				} else if ((c & 0xC7) == 0xC2) { // JP cc,nn
					int ccc = (c >> 3) & 7;
					ushort nn = mMem[PC]; PC++;
					nn = (ushort)(nn | (mMem[PC] << 8)); PC++;
					int cc = ccc >> 1;
					int cv = ccc & 1;
					LOG($"JP   cc,nn  ccc={ccc}, cc={cc}, nn=0x{nn:X04}, c={cv}, mR[ R_F ]=0x{mR[R_F]:X02}");
					int fs;
					if (cc == 0) { fs = F_Z; } else if (cc == 1) { fs = F_C; } else if (cc == 2) { fs = F_P; } else { fs = F_S; }
					LOG($"fs={fs}");
					if (((mR[R_F] >> fs) & 1) == cv) {
						PC = nn;
					}
				} else if ((c & 0xF8) == 0xA0) { // AND r
					int sss = c & 7;
					if (sss == 6) {
						LOG("AND  (HL)");
						mR[R_A] &= mMem[HL];
					} else {
						LOG("AND  r");
						mR[R_A] &= mR[sss];
					}
					changeFlagAND(mR[R_A]);
				} else if ((c & 0xF8) == 0xA8) { // XOR r
					int sss = c & 7;
					if (sss == 6) {
						LOG("XOR  (HL)");
						mR[R_A] ^= mMem[HL];
					} else {
						LOG("XOR  r");
						mR[R_A] ^= mR[sss];
					}
					changeFlagAND(mR[R_A]);
				} else if ((c & 0xF8) == 0xB0) { // OR r
					int sss = c & 7;
					if (sss == 6) {
						LOG("OR  (HL)");
						mR[R_A] |= mMem[HL];
					} else {
						LOG($"OR   r      A=0x{mR[R_A]:X02}, sss={sss}, r={mR[sss]:X02}");
						mR[R_A] |= mR[sss];
					}
					changeFlagAND(mR[R_A]);
					LOG($"ZF={ZF}");
				} else if ((c & 0xF8) == 0xB8) { // CP r
					int sss = c & 7;
					if (sss == 6) {
						LOG($"CP   (HL)   (HL)=0x{mMem[HL]:X02}");
						changeFlagSUB(mR[R_A], (byte)(mR[R_A] - mMem[HL]));
					} else {
						LOG($"CP   r      sss={sss} mR[sss]=0x{mR[sss]:X02} mR[R_A]=0x{mR[R_A]:X02}");
						changeFlagSUB(mR[R_A], (byte)(mR[R_A] - mR[sss]));
					}
				} else if ((c & 0xC7) == 0x04) { // INC r
					int ddd = (c >> 3) & 7;
					if (ddd == 6) {
						LOG("INC  (HL)");
						mMem[HL]++;
						changeFlagINC(mMem[HL]);
					} else {
						mR[ddd]++;
						changeFlagINC(mR[ddd]);
						LOG($"INC  r      ddd={ddd} mR[ddd]={mR[ddd]:X02} mR[R_F]=0x{mR[R_F]:X02}");
					}
				} else if ((c & 0xCF) == 0x03) { // INC rp
					int rp = (c >> 4) & 3;
					LOG($"INC  rp     rp={rp}");
					if (rp == 0) { BC++; }
					if (rp == 1) { DE++; }
					if (rp == 2) { HL++; }
					if (rp == 3) { sp++; }
				} else if ((c & 0xCF) == 0x09) { // ADD HL,rp
					int rp = (c >> 4) & 3;
					LOG($"ADD  HL,rp  HL=0x{HL:X04}, rp={rp} SP=0x{sp:X04}");
					ushort old = HL;
					if (rp == 0) { HL = (ushort)(HL + BC); }
					if (rp == 1) { HL = (ushort)(HL + DE); }
					if (rp == 2) { HL = (ushort)(HL + HL); }
					if (rp == 3) { HL = (ushort)(HL + sp); }
					changeFlagADD(old, HL);
				} else if ((c & 0xC7) == 0x05) { // DEC r
					int ddd = (c >> 3) & 7;
					if (ddd == 6) {
						LOG("DEC  (HL)");
						mMem[HL]--;
						changeFlagDEC(mMem[HL]);
					} else {
						LOG("DEC  r");
						mR[ddd]--;
						changeFlagDEC(mR[ddd]);
					}
				} else if ((c & 0xCF) == 0x0B) { // DEC rp
					int rp = (c >> 4) & 3;
					LOG($"DEC  rp     rp={rp} HL=0x{HL:X04}");
					if (rp == 0) { BC--; }
					if (rp == 1) { DE--; }
					if (rp == 2) { HL--; }
					if (rp == 3) { sp--; }
				} else if ((c & 0xCF) == 0xC1) { // POP rp
					int rp = (c >> 4) & 3;
					LOG($"POP         rp={rp}");
					ushort v = (ushort)(mMem[sp] | (mMem[sp + 1] << 8));
					sp += 2;
					if (rp == 0) { BC = v; }
					if (rp == 1) { DE = v; }
					if (rp == 2) { HL = v; }
					if (rp == 3) { mR[R_A] = (byte)(v >> 8); mR[R_F] = (byte)v; }
				} else if ((c & 0xCF) == 0xC5) { // PUSH rp
					int rp = (c >> 4) & 3;
					LOG($"PUSH rp     rp={rp} SP=0x{sp:X02}");
					if (rp == 0) { pushVal = BC; }
					if (rp == 1) { pushVal = DE; }
					if (rp == 2) { pushVal = HL; }
					if (rp == 3) { pushVal = (ushort)((mR[R_A] << 8) | mR[R_F]); }
					sp -= 2;
					mMem[sp] = (byte)pushVal;
					mMem[sp + 1] = (byte)(pushVal >> 8);
				} else if ((c & 0xC0) == 0x40) { // LD r1,r2
					int ddd = (c >> 3) & 7;
					int sss = c & 7;
					if (sss == 6) {
						LOG($"LD   r,(HL) ddd={ddd}, HL=0x{HL:X04}");
						mR[ddd] = mMem[HL];
					} else {
						LOG($"LD   r1,r2  ddd={ddd}, sss={sss} mR[ddd]=0x{mR[ddd]:X02} mR[sss]=0x{mR[sss]:X02}");
						if (ddd == 6) {
							mMem[HL] = mR[sss];
						} else {
							mR[ddd] = mR[sss];
						}
					}
				} else if ((c & 0xC7) == 0x06) { // LD r,n
					int r = (c >> 3) & 7;
					mR[r] = mMem[PC];
					PC++;
					LOG($"LD   r,n    r={r}, n={mR[r]}");
				} else if ((c & 0xCF) == 0x01) { // LD rp,nn
					int rp = (c >> 4) & 3;
					ushort nn = mMem[PC]; PC++;
					nn = (ushort)(nn | (mMem[PC] << 8)); PC++;
					LOG($"LD   rp,nn  rp={rp} ,nn=0x{nn:X4}");
					if (rp == 0) { BC = nn; }
					if (rp == 1) { DE = nn; }
					if (rp == 2) { HL = nn; }
					if (rp == 3) { sp = nn; }
				} else if ((c & 0xC7) == 0xC4) { // CALL cc,nn
					int ccc = (c >> 3) & 7;
					ushort nn = mMem[PC]; PC++;
					nn = (ushort)(nn | (mMem[PC] << 8)); PC++;
					LOG($"CALL ccc={ccc} nn=0x{nn:X04}");
					int cc = ccc >> 1;
					int cv = ccc & 1;
					int fs;
					if (cc == 0) { fs = F_Z; } else if (cc == 1) { fs = F_C; } else if (cc == 2) { fs = F_P; } else { fs = F_S; }
					if (((mR[R_F] >> fs) & 1) == cv) {
						sp--;
						mMem[sp] = (byte)(PC >> 8);
						sp--;
						mMem[sp] = (byte)PC;
						PC = nn;
						LOG("");
					}
				} else if ((c & 0xC7) == 0xC0) { // RET cc
					int ccc = (c >> 3) & 7;
					LOG($"RET  cc     ccc={ccc}");
					int cc = ccc >> 1;
					int cv = ccc & 1;
					int fs;
					if (cc == 0) { fs = F_Z; } else if (cc == 1) { fs = F_C; } else if (cc == 2) { fs = F_P; } else { fs = F_S; }
					if (((mR[R_F] >> fs) & 1) == cv) {
						PC = (ushort)(mMem[sp] | (mMem[sp + 1] << 8));
						sp += 2;
						LOG("");
					}
				} else if ((c & 0xF8) == 0x98) { // SBC A,r
					int sss = c & 7;
					LOG($"SBC A=0x{mR[R_A]:X02} r={sss}");
					byte old = mR[R_A];
					mR[R_A] = (byte)(mR[R_A] - (sss == 6 ? mMem[HL] : mR[sss]));
					mR[R_A] = (byte)(mR[R_A] - CF);
					changeFlagSUB(old, mR[R_A]);
				} else {
					byte c3;
					int ielen;
					c3 = c;
					ielen = PC - 1;
					Console.WriteLine($"未実装！！！ [0x{ielen:X4}] c=0x{c3:X2}");
				}
			}

			// True when at least one NOP was executed during the run.
			return fNop;
		}
	}
}
