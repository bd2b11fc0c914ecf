/*
 * Plays background music and sound effects through two TUWaveOut players, one for music and one
 * for effects. Scores arrive as raw byte buffers and are parsed into arrays of parts, which
 * TUMML.GetDataB renders into sound data. The current score (PSG_mPA) and rendered music
 * (PSG_mBGM) are shared static state. PSG_stop clears both, and PSG_checkRepeat restarts the music
 * only while PSG_mBGM is set and repeat is nonzero. Music can also be rendered ahead with
 * PSG_addBGM and started later by index.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MELVOTRO
{
   unsafe public class Retro1
   {
      /// <summary>
      /// Rendered music, indexed by the values PSG_addBGM returns and read by PSG_startBGM.
      /// </summary>
      public static List<byte[]>  mBGMWave = new List<byte[]>();

      public static TUWaveOut mWoB = new TUWaveOut();
      public static TUWaveOut mWoSE = new TUWaveOut();

      public static byte[] PSG_mBGM;
      public static byte PSG_mBGMIdx;
      public static byte[][] PSG_mPA;

      /// <summary>
      /// PSG_setSE turns this into a volume of (value + 7) * 40, so the default -3 gives 160.
      /// </summary>
      public static sbyte PSG_mMasterVol = -3;
      public static sbyte PSG_mVol;
      public static sbyte PSG_mSEVol = 8;

      /// <summary>
      /// Any nonzero value lets PSG_checkRepeat replay the music.
      /// </summary>
      public static byte PSG_mRepeat = 0x01;

      [return: MarshalAs(UnmanagedType.U1)]
      public static bool PSG_isBGM()
      {
         return (mWoB.isDone()) ? false : true;
      }

      [return: MarshalAs(UnmanagedType.U1)]
      public static bool PSG_isSE()
      {
         return (mWoSE.isDone()) ? false : true;
      }

      /// <summary>
      /// Returns the new entry's index, so the first call returns 0.
      /// </summary>
      public static int PSG_addBGM(byte* val)
      {
         // The score is rendered through PSG_mPA; the current score is put back afterwards.
         byte[][] pa = PSG_mPA;
         PSG_mPA = PSG_createPA(val);
         int ret = mBGMWave.Count;
         mBGMWave.Add(PSG_createBGM());
         PSG_mPA = pa;
         return ret;
      }

      public static void PSG_checkRepeat()
      {
         if (PSG_mRepeat != 0)
         {
            if (mWoB != null)
            {
               if (PSG_mBGM != null)
               {
                  // Replays the same rendered buffer, so the music restarts from its beginning.
                  if (mWoB.getFlagDoneDB())
                  {
                     mWoB.playDB(PSG_mBGM);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Always renders at a fixed volume of 256, whatever the volume fields hold.
      /// </summary>
      public static byte[] PSG_createBGM()
      {
         byte[] bgm = null;
         int vol = 256;
         bgm = TUMML.GetDataB(PSG_mPA, vol); 
         return bgm;
      }

      public static void PSG_playPA()
      {
         PSG_mBGM = PSG_createBGM();
         mWoB.playDB(PSG_mBGM);
      }

      // スコアの作成

      public static byte[][] PSG_createPA(byte* val)
      {
         if (val == null)
         {
            return null;
         }

         // Layout: a part count, then per part a low-byte-first 16-bit length and that many bytes.
         // For example, 02 03 00 a b c 01 00 d gives parts of 3 and 1 bytes. A count of 0 gives an
         // empty array.
         int PANum = (int)*val; val++;
         byte[][] pa = new byte[PANum][];

         for (int i = 0; i < PANum; i++)
         {
            int LLen = (int)*val; val++;
            LLen += ((int)*val) << 8; val++;

            pa[i] = new byte[LLen];
            for (int j = 0; j < LLen; j++)
            {
               pa[i][j] = *val; val++;
            }
         }

         return pa;
      }

      public static void PSG_setBGM(byte* val, sbyte vol)
      {
         PSG_mVol = vol;
         // Stopping first clears the old score before the new one is parsed and played.
         Retro1.PSG_stop();
         PSG_mPA = PSG_createPA(val);
         PSG_playPA();
      }

      public static void PSG_setMasterVol(sbyte val)
      {
         PSG_mMasterVol = val;

         // With a score loaded, the player is reset and the score re-rendered and restarted.
         if (PSG_mPA != null)
         {
            mWoB.reset();
            PSG_playPA();
         }
      }

      public static void PSG_setVol(int idx, byte val)
      {
      }

      public static void PSG_setSC(int idx, byte* val)
      {
      }

      //--------------------------------------
      // 指定プレイヤーの効果音を作成する
      //--------------------------------------
      public static void PSG_setPSE(byte* val, byte pl)
      {
         uint sn;
         byte seNum;
         byte[][] seData = null;
         UInt16 loopLen;

         int vol = 256;

         if (vol <= 0)
         {
            return;
         }


         // プレイヤーのＳＥ検索
         seNum = *val; val++;
         // Blocks are numbered from 0. If pl is not below the count, nothing plays.
         if (seNum > pl)
         {
            for (sn = 0; sn < seNum; sn++)
            {
               if (sn == pl)
               {
                  break;
               }
               // Skips an earlier block by reading its 16-bit length and stepping past its bytes.
               // For example, with pl 1, only block 0 is skipped.
               loopLen = *val; val++;
               loopLen += (UInt16)(*val << 8); val++;
               val += loopLen;
            }
         }
         else
         {
            return;
         }
         loopLen = *val; val++;
         loopLen += (UInt16)(*val << 8); val++;
         seData = new byte[1][];

         seData[0] = new byte[loopLen];
         for (sn = 0; sn < loopLen; sn++)
         {
            seData[0][sn] = *(val + sn);
         } // s

         mWoSE.reset();
         mWoSE.playDB(TUMML.GetDataB(seData, vol)); 

      } // PSG_setPSE

      public static void PSG_setSE(byte* val)
      {
         int loopLen;
         byte[][] SeData = null;

         // 単数モードで効果音を作成
         SeData = new byte[1][];
         loopLen = 0;
         // Counts up to the first zero byte; an empty string gives an empty sound.
         while (*(val + loopLen) != 0)
         {
            loopLen++;
         }
         SeData[0] = new byte[loopLen];

         for (int t = 0; t < loopLen; t++)
         {
            SeData[0][t] = *(val + t);
         } // t

         // The default master volume of -3 gives (−3 + 7) × 40 = 160.
         int vol = (PSG_mMasterVol + 7) * 40;

         // １回だけ再生
         mWoSE.playDB(TUMML.GetDataB(SeData, vol));

      } //PSG_setSE

      public static void PSG_setRepeat(byte val)
      {
         PSG_mRepeat = val;
      }

      // 初期化

      public static void PSG_start()
      {
      }

      //---------------------
      // ＢＧＭの再生
      //---------------------
      public static void PSG_startBGM(int idx)
      {
         PSG_stop();
         PSG_mBGMIdx = (byte)idx;
         // The index must be below mBGMWave.Count, or the list indexer throws. The byte cast keeps
         // only the low 8 bits in PSG_mBGMIdx.
         PSG_mBGM = mBGMWave[idx];
         mWoB.playDB(PSG_mBGM);
      }

      public static void PSG_startMixing()
      {
      }

		//-------------------
		// disable
		//-------------------
		public static void PSG_stop()
		{
         // A null PSG_mBGM stops PSG_checkRepeat from replaying.
         PSG_mBGM = null;
         PSG_mPA = null;

			mWoB.reset();
		}
	}
}
