/*
 * Turns MML text into mono PCM samples and can wrap them in a WAV file. ToData compiles one part's
 * text into a bytecode of notes, rests and commands. GetData compiles every part against shared
 * form, shape and henvelope tables, and GetDataB then advances all parts together, mixing one
 * output sample per pass. GetDataBM takes the same bytecode and table overrides from a packed byte
 * image, and AddVol, DivLen, MulLen and ChangeTempo rewrite such an image in place. SAMPLE_SEC,
 * BIT_SAMPLE and TUMML_VER are static settings read by both rendering and the WAV header, so they
 * need to be set before either runs.
 */
using System;
using System.IO;
using System.Drawing;
using System.Runtime;
using System.Windows.Forms;
using System.Collections.Generic;

namespace MELVOTRO
{
    public class TUMML
    {
        static int TEMPO,CHANNEL;
        /// <summary>
        /// Bytecode opcodes, set in the static constructor. Note numbers use 0 to 0x5F and MC_R
        /// marks a rest. Every command code lies above MC_R and below 0x80, so code&gt;MC_R
        /// separates commands from notes, and bit 0x80 is free to flag a note or rest that reuses
        /// the previous length. Each command carries one parameter byte except MC_RS.
        /// </summary>
        static byte MC_R,MC_T,MC_ATM,MC_V,MC_S,MC_ML,MC_MH,MC_AND,MC_H,MC_NL,MC_NH,MC_HAT,MC_T2,MC_DT,MC_Q,MC_K,MC_RS,MC_RE,MC_QD;
        /// <summary>
        /// Semitone offset for the letters A to G, indexed by letter minus 'A' and added to
        /// octave*12; A in octave 3 gives 3*12+9 = 45.
        /// </summary>
        static int[] PITCH=new int[7];
        /// <summary>
        /// Per-sample phase step for each of the 96 note numbers, filled by CheckPower; a step of 1
        /// would be one full waveform period per sample.
        /// </summary>
        static double[] POWER;
        static Random RND=new Random();
        /// <summary>
        /// Whole WAV image: 44 header bytes followed by the sample data.
        /// </summary>
        System.Collections.Generic.List<byte> mBuf;
        /// <summary>
        /// Current noise sign, +1 or -1. It is a single static value, so every noise channel in a
        /// render shares and reseeds it.
        /// </summary>
        static sbyte mNoise;
        /// <summary>
        /// Render settings: the sample rate, the bits per sample (8 gives bytes centred on 128,
        /// anything else 16-bit little-endian) and the volume model, where 2 selects the ALEN
        /// default of 64 and the fourth-power amplitude curve.
        /// </summary>
        public static int SAMPLE_SEC,BIT_SAMPLE,TUMML_VER;
        /// <summary>
        /// dt is taken as mono PCM already rendered with the current SAMPLE_SEC and BIT_SAMPLE,
        /// because the header fields come from those same statics. The two size fields are written
        /// as zero and patched after dt is appended.
        /// </summary>
        public TUMML(byte[] dt)
        {
            mBuf=new System.Collections.Generic.List<byte>();

            mBuf.Add(0x52);mBuf.Add(0x49);mBuf.Add(0x46);mBuf.Add(0x46);// RIFF
            mBuf.Add(0x00);mBuf.Add(0x00);mBuf.Add(0x00);mBuf.Add(0x00);// fills later
            mBuf.Add(0x57);mBuf.Add(0x41);mBuf.Add(0x56);mBuf.Add(0x45);// WAVE
            mBuf.Add(0x66);mBuf.Add(0x6D);mBuf.Add(0x74);mBuf.Add(0x20);// fmt
            mBuf.Add(0x10);mBuf.Add(0x00);mBuf.Add(0x00);mBuf.Add(0x00);// Sub Chunk Size
            mBuf.Add(0x01);mBuf.Add(0x00);                               // Audio Format, PCM=1
            mBuf.Add(0x01);mBuf.Add(0x00);                               // Num Channels  Mono=1
            // The sample rate is stored little-endian in four bytes with the top byte fixed at
            // zero, which holds any rate below 2^24.
            mBuf.Add((byte)(SAMPLE_SEC     ));
            mBuf.Add((byte)(SAMPLE_SEC>>8 ));
            mBuf.Add((byte)(SAMPLE_SEC>>16));
            mBuf.Add(0x00);                                              // Sample Rate
            // The narrowing byte casts and shifts below run unchecked, so large sizes truncate to
            // their low bytes instead of throwing in a checked build.
            unchecked
            {
                uint i;
                
                // Byte rate = rate*bits/8, e.g. 44100*16/8 = 88200. The block align below is
                // BIT_SAMPLE/8, which matches the single channel written above.
                i=(uint)(((SAMPLE_SEC*BIT_SAMPLE)/8));
                
                mBuf.Add((byte)(i     ));
                mBuf.Add((byte)(i>>8 ));
                mBuf.Add((byte)(i>>16));
                mBuf.Add(0x00       );   // Byte Rate
                mBuf.Add((byte)(BIT_SAMPLE/8));
                mBuf.Add(0x00);           // Block Align
                mBuf.Add((byte)BIT_SAMPLE);
                mBuf.Add(0x00);           // Bits Per Sample
                mBuf.Add(0x64);mBuf.Add(0x61);mBuf.Add(0x74);mBuf.Add(0x61);// data
                mBuf.Add(0x00);mBuf.Add(0x00);mBuf.Add(0x00);mBuf.Add(0x00);// fills later
                // The header is exactly 44 bytes at this point, so the samples start at offset 44.
                mBuf.AddRange(dt);

                // The RIFF size counts everything after its own 8-byte preamble, and the data size
                // counts everything after the header. With 1000 sample bytes the total is 1044,
                // giving 1036 at offsets 4..7 and 1000 at offsets 40..43, little-endian.
                i=(uint)(mBuf.Count-8);                          // Chunk Size
                mBuf[ 4]=(byte)(i    );
                i>>=8;
                mBuf[ 5]=(byte)(i    );
                i>>=8;
                mBuf[ 6]=(byte)(i    );
                i>>=8;
                mBuf[ 7]=(byte)(i    );     
                i=(uint)(mBuf.Count-44);                         // Sub Chunk Size2
                mBuf[40]=(byte)(i    );
                i>>=8;
                mBuf[41]=(byte)(i    );
                i>>=8;
                mBuf[42]=(byte)(i    );
                i>>=8;
                mBuf[43]=(byte)(i    );
            }
            
            System.GC.KeepAlive(this);
        }
        /// <summary>
        /// Renders the part strings at volume 256 with GetData, then builds the WAV image from the
        /// result.
        /// </summary>
        public TUMML(string[] sa):this(GetData(sa))
        {
            System.GC.KeepAlive(this);
        }
        /// <summary>
        /// Builds the table on the first call only, so a later change to SAMPLE_SEC does not
        /// rebuild it. POWER[i]*SAMPLE_SEC is the note's frequency in Hz. For i=45:
        /// 440*2^(108/12)/512 = 440, so the step is 440/44100, about one period every 100 samples.
        /// </summary>
        public static void CheckPower()
        {
            if(POWER!=null)return;
            POWER=new double[96];
            for(int i=0;i<96;i++)POWER[i]=440.0*Math.Pow(2.0,(i+63)/12.0)/512/SAMPLE_SEC;
        }
        public static Dictionary<int,byte[]> GetFormA()
        {
            Dictionary<int,byte[]>form=null;
            byte[] form0,form1,form2,form3,form4,form5,form8;

            form=new Dictionary<int, byte[]>();
 
            form0=new byte[2]
            {
                0xFF,0x01
            };
            form[0]=form0;

            form1=new byte[4]
            {
                0xFF,0x01,0x01,0x01
            };
            form[1]=form1;
            
            form2=new byte[8]
            {
                0xFF,0x01,0x01,0x01,0x01,0x01,0x01,0x01
            };
            form[2]=form2;

            form3=new byte[16]
            {
                0xFF,0x01,0x01,0x01,0x01,0x01,0x01,0x01,0x01,0x01,0x01,0x01,0x01,0x01,0x01,0x01
            };
            form[3]=form3;

            form4=new byte[32]
            {
                0x80,0x90,0xA0,0xB0,0xC0,0xD0,0xE0,0xF0,0xFF,0xF0,0xE0,0xD0,0xC0,0xB0,0xA0,0x90,
                0x80,0x70,0x60,0x50,0x40,0x30,0x20,0x10,0x01,0x10,0x20,0x30,0x40,0x50,0x60,0x70
            };
            form[4]=form4;

            form5=new byte[33]
            {
                0x01,0x08,0x10,0x18,0x20,0x28,0x30,0x38,0x40,0x48,0x50,0x58,0x60,0x68,0x70,0x78,
                0x80,0x88,0x90,0x98,0xA0,0xA8,0xB0,0xB8,0xC0,0xC8,0xD0,0xD8,0xE0,0xE8,0xF0,0xF8,
                0xFF
            };
            form[5]=form5;

            form8=new byte[50]
            {
                0xFF,
                0x01,0x01,0x01,0xFF,0x01,0xFF,0xFF,0xFF,0x01,0xFF,0x01,0xFF,0x01,0x01,0xFF,0x01,
                0x01,0x01,0xFF,0xFF,0x01,0x01,0xFF,0x01,0xFF,0xFF,0x01,0xFF,0xFF,0x01,0xFF,0x01,
                0x01,0xFF,0xFF,0x01,0x01,0xFF,0x01,0x01,0x01,0xFF,0x01,0x01,0xFF,0x01,0xFF,0x01,
                0xFF
            };
            form[8]=form8;
            
            return form;
        }
        /// <summary>
        /// Amplitude shapes keyed by the S number. GetDataB reads them as pairs (start, end) of one
        /// segment and blends linearly over PW*(SAMPLE_SEC/11025) samples, with 0x80 meaning gain
        /// 1.0. Past the end it drops back two pairs, so the last two pairs, or a lone pair, repeat
        /// until the note ends.
        /// </summary>
        public static Dictionary<int, byte[]> GetShape()
        {
            Dictionary<int, byte[]> shape=null;
            byte[] shape0,shape1,shape2;
            
            shape=new Dictionary<int, byte[]>();


            shape0=new byte[2]
            {
                0x80,0x80
            };
            shape[0]=shape0;

            shape1=new byte[6]
            {
                0x80,0x00,0x00,0x00,0x00,0x00
            };
            shape[1]=shape1;
            
            shape2=new byte[4]
            {
                0x80,0x40,0x40,0x80
            };
            shape[2]=shape2;
            
            return shape;
        }
        /// <summary>
        /// Pitch-envelope tables keyed by the H number, read in pairs like shapes. Each blended
        /// value v scales the phase step by 1+(128-v)/128, so 0x80 leaves the pitch alone, lower
        /// values raise it and higher values lower it.
        /// </summary>
        public static Dictionary<int, byte[]> GetHenvelope()
        {
            byte[] henvelope;
            Dictionary<int, byte[]> henvelope1=new Dictionary<int,byte[]>();
            byte[] henvelope0,henvelope2,henvelope3;
            henvelope0=new byte[2]{0x80,0x80};
            henvelope1[0]=henvelope0;
            
            henvelope3=new byte[2]{0x7F,0x7F};
            henvelope1[1]=henvelope3;
            
            henvelope2=new byte[2]{0x81,0x81};
            henvelope1[2]=henvelope2;
            
            henvelope0=new byte[4]{0x82,0x7C,0x7C,0x82};
            henvelope1[3]=henvelope0;
            
            henvelope=new byte[12]{
                0x80,0x80,0x80,0x80,0x80,0x80,0x80,0x80,0x7C,0x82,0x82,0x7C};
            henvelope1[4]=henvelope;
            return henvelope1;
        }
        /// <summary>
        /// Commas separate the parts, and each part becomes its own bytecode stream.
        /// </summary>
        public static byte[] GetDataT(string sa,int volume){return GetData(sa.Split(','),volume);}
        public static byte[] GetDataT(string sa){return GetDataT(sa,256);}
        public static byte[] GetData(string[] sa,int volume)
        {
            int i;
            Dictionary<int, byte[]> form,shape,henvelope;
            byte[][] pa;
            
            
            form=GetFormA();
            shape=GetShape();
            henvelope=GetHenvelope();
            
            int len=sa.Length;
            pa=new byte[len][];
    
            for(i=0;i<len;i++)pa[i]=ToData(sa[i],form,shape,henvelope);

            return GetDataB(pa,volume,form,shape,henvelope);
        }
        public static byte[] GetData(string[] sa){return GetData(sa,256);}
        /// <summary>
        /// Core renderer over already compiled parts. Each pass of the outer loop first lets every
        /// channel whose note has run out read bytecode up to its next note or rest, then mixes all
        /// sounding channels into one sample. Rendering stops only when every channel is idle at
        /// the end of its bytecode, so the last notes play out in full. The result is raw samples
        /// without a header; an empty pa gives an empty array.
        /// </summary>
        public static byte[] GetDataB(byte[][] pa,int volume,Dictionary<int, byte[]> form,Dictionary<int, byte[]> shape,Dictionary<int, byte[]> henvelope)
        {
            if(pa==null)return null;

            CheckPower();
            System.Collections.Generic.List<byte>buf=new System.Collections.Generic.List<byte>();
            
            // Macros
            int i,plen;
            byte[] data;
            
            plen=pa.Length;
            // One tempo serves all channels: a T read in any part changes the length of every note
            // read after it, in every part.
            int tempo=120;
            
            // Voice
            int[] ALEN=new int[plen];
            // Amplitude per channel. Version 2 starts at 64 and takes V/@V values as they are;
            // otherwise it starts at 8192 and multiplies V values by 128.
            for(i=0;i<plen;i++)
            {
                if(TUMML_VER==2)
                {
                    ALEN[i]=64;
                }
                else
                {
                    ALEN[i]=8192;
                }
            }
            // FRM is the form number (255 for noise). HTY is the shape number, with WFRM its
            // current pair index and MH the samples spent in that pair. HEN and HCNT are the
            // henvelope pair index and the periods spent in that pair.
            int[] FRM=new int[plen];
            int[] HEN=new int[plen];
            int[] HTY=new int[plen];
            int[] WFRM=new int[plen];
            // VDEP, VOLM and VOLT hold K, @Q and Q for the end-of-note gate.
            byte[] VDEP=new byte[plen];
            byte[] VOLM=new byte[plen];
            byte[] VOLT=new byte[plen];
            int[] MH=new int[plen];
            int[] HCNT=new int[plen];
            // PH and PW hold the N and M speeds, which set how many samples a henvelope or shape
            // segment lasts.
            int[] PH=new int[plen];
            int[] PW=new int[plen];
            int[] HSEL=new int[plen];
            // LEN is the read position in the channel's bytecode and POS the samples left in the
            // current note. POS2 is the note's total samples, and PLEN its length in 1/192
            // whole-note units, kept for notes that reuse it.
            int[] LEN=new int[plen];
            int[] POS=new int[plen];
            int[] POS2=new int[plen];
            int[] PLEN=new int[plen];
            // POW and POW2 are the start and end phase steps of a slur or tie glide, and CPOW is
            // the step in use now. NPOW is the phase within one period, or the hold counter for
            // noise.
            double[] POW=new double[plen];
            double[] POW2=new double[plen];
            double[] CPOW=new double[plen];
            double[] NPOW=new double[plen];
            // ATM is the detune; OCCT is the note number, or MC_R, that is sounding now.
            sbyte[] ATM=new sbyte[plen];
            byte[] OCCT=new byte[plen];
            // Two repeat slots per channel, so repeats nest two deep. OREN holds the resume
            // position (0 means free), ORPT the length to restore and ORC the passes still owed.
            int[,] ORPT=new int[2,plen];
            byte[,] ORC=new byte[2,plen];
            int[,] OREN=new int[2,plen];
            // Defaults: N and M speed 255, @Q 3 and Q 8. These make the gate threshold
            // (8-8)*POS2>>3 = 0, so no tail scaling happens until Q or @Q changes.
            for(i=0;i<plen;i++)
            {
                PH[i]=255;
                PW[i]=255;
                VOLM[i]=3;
                VOLT[i]=(byte)(1<<VOLM[i]);
            }
            int hv=0;
            // One pass per output sample.
            while(true)
            {
                hv=0;
                for(i=0;i<plen;i++)
                {
                    // The channel is still sounding; bytecode is read only after the current note
                    // has used up its samples.
                    if(POS[i]>0)
                    {
                        continue;
                    }
                    // The channel is idle at the end of its data; this count tells when all
                    // channels have finished.
                    if(LEN[i]>=pa[i].Length)
                    {
                        hv=hv+1;
                        continue;
                    }
                    // get code
                    data=pa[i];
                    // LEN moves past the code before any parameter is read, so each handler finds
                    // its parameter at data[LEN[i]].
                    byte code=data[LEN[i]];
                    LEN[i]++;
                    
                    // Macros
                    if(code>MC_R)
                    {
                        // Codes with bit 0x80 set also pass code>MC_R, but they match none of
                        // these and fall through to length handling. Each command consumes its
                        // parameter, then i-- with continue reads the same channel again in this
                        // pass. That way all commands before a note take effect without costing a
                        // sample.
                        if(code==MC_T)
                        {
                            // T Tempo,Set
                            tempo=data[LEN[i]];
                            LEN[i]++;
                            i--;
                            continue;
                        }
                        // The MC_T byte replaces the tempo and this high byte is ORed in, so MC_T
                        // must come before MC_T2. T300 arrives as 44 then 1, giving 44|256 = 300.
                        if(code==MC_T2)
                        {
                            // T(TUMML2) Tempo,Set
                            tempo|=(int)data[LEN[i]]<<8;
                            LEN[i]++;
                            i--;
                            continue;
                        }
                        if(code==MC_ATM)
                        {
                            // @ Voice,Set
                            FRM[i]=data[LEN[i]];
                            LEN[i]++;
                            i--;
                            continue;
                        }
                        if(code==MC_V)
                        {
                            // V Volume
                            if (TUMML_VER == 1)
                            {
                                ALEN[i] = data[LEN[i]]*128;
                            }
                            else
                            {
                                ALEN[i] = data[LEN[i]];
                            }

                            LEN[i]++;
                            i--;
                            continue;
                        }
                        // The parameter is read as signed, in 1/128 steps toward the next semitone
                        // up when positive or down when negative.
                        if(code==MC_DT)
                        {
                            // @D Detune
                            ATM[i]=(sbyte)data[LEN[i]];
                            LEN[i]++;
                            i--;
                            continue;
                        }
                        if(code==MC_K)
                        {
                            // K Volume depth
                            VDEP[i]=data[LEN[i]];
                            LEN[i]++;
                            i--;
                            continue;
                        }
                        // With @Q at 3, Q counts eighths: Q6 leaves the last (8-6)/8 of each note
                        // to the gate.
                        if(code==MC_Q)
                        {
                            // Q only
                            VOLT[i]=data[LEN[i]];
                            LEN[i]++;
                            i--;
                            continue;
                        }
                        // @Q sets the shift, so Q is measured out of 2^@Q; @Q4 makes Q count
                        // sixteenths.
                        if(code==MC_QD)
                        {
                            // @Q only
                            VOLM[i]=data[LEN[i]];
                            LEN[i]++;
                            i--;
                            continue;
                        }
                        if(code==MC_S)
                        {
                            // S only
                            HTY[i]=data[LEN[i]];
                            LEN[i]++;
                            i--;
                            continue;
                        }
                        // The low byte replaces PW and MC_MH ORs in the high byte, the same split
                        // as for tempo.
                        if(code==MC_ML)
                        {
                            // M low
                            PW[i]=data[LEN[i]];
                            LEN[i]++;
                            i--;
                            continue;
                        }
                        if(code==MC_MH)
                        {
                            // M high
                            PW[i]|=(int)data[LEN[i]]<<8;
                            LEN[i]++;
                            i--;
                            continue;
                        }
                        // After a note, the lookahead below already consumes & or ^ together with
                        // its parameter. These handlers only see an & or ^ that does not directly
                        // follow a note, and they skip it.
                        if(code==MC_AND)
                        {
                            // & Ignore
                            LEN[i]++;
                            i--;
                            continue;
                        }
                        if(code==MC_H)
                        {
                            // H only
                            HSEL[i]=data[LEN[i]];
                            LEN[i]++;
                            i--;
                            continue;
                        }
                        // Same low/high split as M; PH sets the henvelope segment length.
                        if(code==MC_NL)
                        {
                            // N low
                            PH[i]=data[LEN[i]];
                            LEN[i]++;
                            i--;
                            continue;
                        }
                        if(code==MC_NH)
                        {
                            // N high
                            PH[i]|=(int)data[LEN[i]]<<8;
                            LEN[i]++;
                            i--;
                            continue;
                        }
                        if(code==MC_HAT)
                        {
                            // ^ Ignore
                            LEN[i]++;
                            i--;
                            continue;
                        }
                        // Uses slot 0 unless it is already open, then slot 1 for a nested repeat.
                        // The stored resume point is the position after this code and is at least
                        // 1, so 0 can mark a free slot. PLEN is saved so a reuse-length note right
                        // after the jump gets the length in effect at the start. MC_RS has no
                        // parameter byte.
                        if(code==MC_RS)
                        {
                            // Repeat Start
                            int nindex=0;
                            if(OREN[0,i]!=0)nindex=1;
                            
                            OREN[nindex,i]=LEN[i];
                            ORPT[nindex,i]=PLEN[i];

                            i--;
                            continue;
                        }
                        // With no open repeat, the count byte is just skipped.
                        if(code==MC_RE)
                        {
                            // Repeat End
                            if(OREN[0,i]==0)
                            {
                                LEN[i]++;
                                i--;
                                continue;
                            }
                            
                            // When both slots are open, the inner one is handled first.
                            int nindex=0;
                            if(OREN[1,i]!=0)nindex=1;
                            
                            // Trace for a count of 3: the first end sets ORC to 2 and jumps back,
                            // the second drops it to 1 and jumps, and the third drops it to 0,
                            // frees the slot and steps past the count. The body therefore plays
                            // three times; a count of 1 frees the slot at once.
                            if(ORC[nindex,i]==0 && data[LEN[i]]!=1)
                            {
                                ORC[nindex,i]=(byte)(data[LEN[i]]-1);
                                LEN[i]=OREN[nindex,i];
                                PLEN[i]=ORPT[nindex,i];
                            }
                            else
                            {
                                if(ORC[nindex,i]!=0 && (--ORC[nindex,i])!=0)
                                {
                                    LEN[i]=OREN[nindex,i];
                                    PLEN[i]=ORPT[nindex,i];
                                }
                                else
                                {
                                    OREN[nindex,i]=0;
                                    LEN[i]++;
                                }
                            }
                            i--;
                            continue;
                        }
                    }
                    
                    // Length
                    if((code&0x80)!=0)
                    {
                        // Same as previous length
                        POS[i]=PLEN[i];
                    }
                    else
                    {
                        // Length bytes add up until one is below 255, so 300 arrives as 255, 45
                        // and 255 arrives as 255, 0.
                        while(true)
                        {
                            byte l=data[LEN[i]];
                            LEN[i]++;

                            POS[i]+=l;
                            
                            if(l!=255)break;
                        }
                    }
                    
                    // The note number, or MC_R for a rest, with the reuse flag removed.
                    OCCT[i]=(byte)(code&0x7F);
                    PLEN[i]=POS[i];
                    // Converts 1/192 whole-note units to samples at the current shared tempo. At
                    // 44100 Hz and tempo 120 the factor is 55125/120 = 459 after integer division.
                    // A quarter note (48) therefore lasts 22032 samples, just under half a second.
                    POS[i]=POS[i]*((SAMPLE_SEC*30/24)/tempo);

                    // POS2 keeps the full count for the glide and gate formulas, which compare it
                    // with the falling POS.
                    POS2[i]=POS[i];
                    // When the previous note was slurred, its glide end point (the midpoint)
                    // becomes this note's glide start.
                    if(POW[i]!=0)
                    {
                        POW[i]=POW2[i];
                        POW2[i]=0;
                    }
                    // Looks ahead for & or ^ right after this note's length.
                    if((LEN[i]<pa[i].Length && pa[i][LEN[i]]==MC_AND)
                    || (LEN[i]<pa[i].Length && pa[i][LEN[i]]==MC_HAT))
                    {
                        // Next note is
                        // & (slur)
                        // ^ (tie)
                        LEN[i]+=2;
                        // The following byte is masked so a reuse-length note still counts as a
                        // note; the end of the data counts as a rest.
                        int l=LEN[i]<pa[i].Length?(data[LEN[i]])&0x7F:MC_R;
                        // Only a note on both sides glides; a rest, a command or the end does not
                        if(l<MC_R && OCCT[i]<MC_R)
                        {
                            // POW keeps an existing start, so chained slurs continue smoothly. The
                            // glide runs toward the midpoint of the two steps, e.g. of POWER[36]
                            // and POWER[40], and the next note goes on from that midpoint to its
                            // own pitch.
                            if(POW[i]==0)POW[i]=POWER[OCCT[i]];
                            POW2[i]=(POWER[OCCT[i]]+POWER[l])/2;
                        }
                    }
                }
                
                // Check if all channels have ended.
                if(hv==plen)break;
                // x sums the 16-bit channel values. b starts at the 8-bit midpoint 128 and each
                // channel adds onto it.
                double x=0;
                byte b=128;
                
                for(i=0;i<plen;i++)
                {
                    if(POS[i]==0)continue;
                    // Shape segment length in samples: M 255 at 44100 Hz gives 255*4 = 1020.
                    int sr=PW[i]*(SAMPLE_SEC/11025);
                    // Gain from the shape pair, blended by MH/sr; halfway between 0x80 and 0x40
                    // gives (128+64)/2/128 = 0.75.
                    float fr=(float)
                    (
                        (
                            shape[HTY[i]][WFRM[i]  ]*(float)(sr-MH[i])+
                            shape[HTY[i]][WFRM[i]|1]*(float)MH[i]
                        )/(float)sr
                        /128.0
                    );

                    // End-of-note gate: once POS falls below POS2*((2^@Q)-Q)/2^@Q, the gain is
                    // scaled by K/16. With @Q3 and Q6 this is the last quarter of the note, and
                    // with K at its default 0 that tail is silent.
                    if(POS[i]<(POS2[i]*(((1<<VOLM[i])-VOLT[i])))>>VOLM[i])fr=(float)(fr*((float)VDEP[i]/(float)16));
                    // A zero gain restarts the phase, so the next sample recomputes the pitch.
                    if(fr==0)NPOW[i]=0;
                    // Moves to the next shape pair after sr samples. For a six-byte table the pair
                    // index runs 0, 2, 4, then 2, 4, 2, 4 and so on.
                    if((++MH[i])==sr)
                    {
                        MH[i]=0;
                        WFRM[i]=WFRM[i]+2;
                        if(shape[HTY[i]].Length<=WFRM[i]){WFRM[i]=WFRM[i]-4;if(WFRM[i]<0)WFRM[i]=0;}
                    }
                    int o=OCCT[i];
                    // Rests output nothing and restart the phase.
                    if(o==MC_R)
                    {
                        // r
                        NPOW[i]=0;
                    }
                    else if(FRM[i]==255)
                    {
                        // A new random sign is drawn each time the hold counter restarts.
                        if(NPOW[i]==0)mNoise=(sbyte)(RND.Next(2)*2-1);
                        double d=(float)(mNoise*ALEN[i]*volume)*fr/256;
                        // Version 2 also scales by ALEN^3/16384, so the level grows with the
                        // fourth power of ALEN: ALEN 64 gives 64*16 = 1024 at full gain and volume
                        // 256.
                        if(TUMML_VER==2)d=d*ALEN[i]*ALEN[i]*ALEN[i]/128/128;
                        if(BIT_SAMPLE==8){b=(byte)((uint)(b+d/256)&0x00FF);}
                        else {x+=d;}
                        
                        // Each sign holds for 80 minus the note number samples, so higher notes
                        // give faster noise; note 45 holds 35 samples.
                        if((++NPOW[i])>=80-o)
                        {
                            NPOW[i]=0;
                        }
                    }
                    else
                    {
                        // Runs when the phase is 0 (first sample, or after a rest or zero gain) or
                        // has passed a full period. Pitch, detune, glide and henvelope are
                        // therefore updated once per waveform period. A new note that starts
                        // mid-period keeps the old step until the next wrap.
                        if(NPOW[i]==0||NPOW[i]>=1)
                        {
                            if(NPOW[i]>=1)NPOW[i]=NPOW[i]-1;
                            
                            double ypow=POWER[o];
                            // Detune blends linearly toward the neighbouring semitone: @D64 on
                            // note 45 gives (440+466.16)/2 ≈ 453.08 Hz.
                            if(ATM[i]>0)ypow=(ypow+(POWER[o+1]-ypow)*ATM[i]/128);
                            if(ATM[i]<0)ypow=(ypow-(POWER[o-1]-ypow)*ATM[i]/128);
                            // POS falls from POS2 to 0, so the step moves linearly from POW to
                            // POW2. When only POW is set, it moves from POW to this note's own
                            // step, detune included.
                            if(POW2[i]!=0)ypow=(POW[i]*POS[i]+POW2[i]*(POS2[i]-POS[i]))/POS2[i];
                            else
                            if(POW[i]!=0)ypow=(POW[i]*POS[i]+ypow*(POS2[i]-POS[i]))/POS2[i];
                            CPOW[i]=ypow;
                            
                            // h is a segment length in periods. Because this block runs once per
                            // period, a segment lasts h/ypow = PH*4 samples whatever the pitch:
                            // 1020 samples at N 255, about 10.2 periods at 440 Hz.
                            double h=PH[i]*4*ypow;
                            double v;
                            // Blends the henvelope pair by HCNT/h and rounds to an integer.
                            v=(henvelope[HSEL[i]][HEN[i]]*(h-HCNT[i])+henvelope[HSEL[i]][HEN[i]|1]*(double)HCNT[i])/h+0.5;
                            v=(int)v;
                            
                            // v 124 gives 1+4/128 = 1.03125, so 440 Hz becomes 453.75 Hz; v 132
                            // gives 0.96875.
                            CPOW[i]=(CPOW[i]*(1+(double)(128-v)/128));
                            
                            // Steps and loops through the henvelope pairs the same way as through
                            // the shape pairs. The overshoot past h carries into the next segment,
                            // truncated to an integer.
                            if((++HCNT[i])>=h)
                            {
                                HCNT[i]=(int)(HCNT[i]-h);
                                HEN[i]=HEN[i]+2;
                                if(henvelope[HSEL[i]].Length<=HEN[i]){HEN[i]=HEN[i]-4;if(HEN[i]<0)HEN[i]=0;}
                            }
                        }
                        // Picks the form byte by phase: with a 32-byte table, phase 0.5 picks
                        // index 16.
                        byte[] m=form[FRM[i]];
                        double dd=((double)NPOW[i])*m.Length;
                        int ii=((int)dd)%m.Length;

                        // The table byte, centred on 128, is scaled by the amplitude, by
                        // volume/256 and by the gain.
                        double d=(m[ii   ]-128)/128.0*ALEN[i]*(volume)*fr/256;
                        if(TUMML_VER==2)d=d*ALEN[i]*ALEN[i]*ALEN[i]/128/128;

                        // For 8-bit output each channel adds d/256 to the running byte, which is
                        // masked to 8 bits rather than clamped.
                        if(BIT_SAMPLE==8){b=(byte)((uint)(b+d/256)&0x00FF);}
                        else {x+=d;}
                        // Advances the phase by the current step; the wrap past 1 is taken at the
                        // next pitch update.
                        NPOW[i]=NPOW[i]+CPOW[i];
                    }
                    // At the end of a note the glide and the shape and henvelope positions
                    // restart. During a slur or tie both glide steps are set, so they are kept and
                    // the next note carries them on. The phase is not reset here.
                    if((--POS[i])==0)
                    {
                        if(POW2[i]==0||POW[i]==0)
                        {
                            POW[i]=0;
                            WFRM[i]=0;
                            MH[i]=0;
                            HCNT[i]=0;
                            HEN[i]=0;
                        }
                    }
                }
                
                // One sample per pass: a byte for 8-bit output, otherwise the clamped sum as
                // little-endian 16-bit.
                if(BIT_SAMPLE==8)
                {
                    buf.Add(b);
                }
                else
                {
                    // Limit
                    if(x> 32767)x= 32767;
                    if(x<-32767)x=-32767;
                    
                    // Send 16-Bit Waveform
                    int il=(int)x;
                    buf.Add((byte)il);
                    buf.Add((byte)(il>>8));
                }
            }
            
            return buf.ToArray();
        }
        /// <summary>
        /// Renders with the built-in tables only.
        /// </summary>
        public static byte[] GetDataB(byte[][] pa,int volume)
        {
            return GetDataB(pa,volume,GetFormA(),GetShape(),GetHenvelope());
        }
        public static byte[] GetDataB(byte[][] pa)
        {
            return GetDataB(pa,256);
        }
        /// <summary>
        /// Image layout: a part-count byte, then for each part a little-endian 16-bit length and
        /// that many bytecode bytes, then table records until the end of the image. Each record is
        /// a kind, a key, a 16-bit size and the data. Kinds 'F', 'S' and 'H' add or replace form,
        /// shape and henvelope tables; other kinds are stepped over by their size.
        /// </summary>
        public static byte[] GetDataBM(byte[] bm)
        {
            int bmindex,size;
            byte key;
            sbyte kind;
            byte[] table;
            byte[][] pa;
            Dictionary<int, byte[]> form, shape, henvelope;

            bmindex=0;
            byte plen   =bm[bmindex];bmindex++;
            pa=new byte[plen][];
            for(int j=0;j<plen;j++)
            {
                int len=bm[bmindex];bmindex++;
                len=len|((int)bm[bmindex]<<8);bmindex++;
                pa[j]=new byte[len];
                for(int k=0;k<len;k++)
                {
                    pa[j][k]=bm[bmindex];bmindex++;
                }
            }

            form=GetFormA();
            shape=GetShape();
            henvelope=GetHenvelope();

            while(bmindex<bm.Length)
            {
                kind=(sbyte)bm[bmindex];bmindex++;
                key=(byte)(bm[bmindex]);bmindex++;

                size=(byte)(bm[bmindex]);bmindex++;
                size|=(int)(bm[bmindex]<<8);bmindex++;
                
                table=new byte[size];
                Buffer.BlockCopy(bm,bmindex,table,0,size);
                
                if(kind==(sbyte)'F')
                {
                    form[key]=table;
                }
                if(kind==(sbyte)'S')
                {
                    shape[key]=table;
                }
                if(kind==(sbyte)'H')
                {
                    henvelope[key]=table;
                }

                bmindex+=size;
            }
            // Renders at volume 256.
            return GetDataB(pa,256,form,shape,henvelope);
        }
        /// <summary>
        /// Returns a length in 1/192 whole-note units: "4" gives 48, "4." gives 72, "4.." gives 84,
        /// and no digits gives len. Each dot adds half of the previous addition. It works on a
        /// copy, so the caller's text still holds the digits and dots.
        /// </summary>
        public static int GetLen(string s,int len)
        {
            int l=len;
            int nd=NumberOfDigits(s);
            
            if(nd>0)
            {
                int length=int.Parse(s.Substring(0,nd));
                l=(int)(192/length);
                s=s.Substring(nd);
            }
            
            int lx=l;
            
            while(s.Length>0 && s[0]=='.')
            {
                lx   =(int)(lx>>1);
                l=(int)(l    +lx);
                s=s.Substring(1);
            }
            
            // Stripping spaces here only changes the local copy.
            while(s.Length>0 && (s[0]==' ' || s[0]=='\t'))
            {
                s=s.Substring(1);
            }
            return l;
        }
        /// <summary>
        /// s starts at the letter after @, which is dropped. "3={10,20}" stores prm[3] = {10,20}
        /// and returns the text from the closing brace, which ToData then skips as an unknown
        /// character. Any non-digit inside the braces only separates values. Without a number, the
        /// text after the letter is returned as it is.
        /// </summary>
        public static string GetParam(string s,Dictionary<int,byte[]> prm)
        {
            int i,j;
            List<byte> ch=null;
            s=s.Substring(1);
            i=NumberOfDigits(s);
            
            if(i==0)return s;

            int n=byte.Parse (s.Substring(0,i));
            
            s=s.Substring(i);
            if(s[0]=='=')
            {
                s=s.Substring(1);
                
                if(s[0]=='{')
                {
                    s=s.Substring(1);
                    ch=new List<byte>();
                    
                    while(s[0]!='}')
                    {
                        j=NumberOfDigits(s);
                        
                        if(j>0)
                        {
                            ch.Add(byte.Parse(s.Substring(0,j)));
                            s=s.Substring(j);
                        }
                        else
                        {
                            s=s.Substring(1);
                        }
                    }
                    prm[n]=ch.ToArray();
                }
            }
            return s;
        }
        /// <summary>
        /// Length of the leading run of digits and '-': "12C" gives 2, "-5" gives 2 and "C" gives
        /// 0.
        /// </summary>
        public static int NumberOfDigits(string s)
        {
            int i,n=0;
            for(i=0;i<s.Length;i++)
            {
                if(s[i]=='-'||(s[i]>='0'&&s[i]<='9')){n++;continue;}
                break;
            }
            return n;
        }
        /// <summary>
        /// Reads one character per pass. Characters that match no branch, including the digits and
        /// dots GetLen leaves behind, are dropped one at a time. The octave starts at 3 and the
        /// default length at a quarter. With cmplv 0, every note and rest carries explicit length
        /// bytes.
        /// </summary>
        public static byte[] ToData(string mml,Dictionary<int,byte[]> form,Dictionary<int,byte[]> shape,Dictionary<int,byte[]> henvelope,int cmplv)
        {
            string mdat=null;
            List<byte> r = null;
            sbyte n;
            int o=3;
            
            // Upper-casing lets lowercase MML work the same way.
            mdat=mml.ToUpper();
            
            r=new List<byte>();
            
            int m,prevLen,k,j,i,q,len,l,lt,tkey;
            
            int defaultlen=192/4;
            
            prevLen=0;
            
            byte fmagn,hmagn,smagn;
            
            while(mdat.Length!=0)
            {
                n=(sbyte)mdat[0];
                mdat=mdat.Substring(1);
                if(n=='@')
                {
                    // @ Voice
                    if(mdat[0]=='D')
                    {
                        // @D Set Detune
                        mdat=mdat.Substring(1);
                        int nd=NumberOfDigits(mdat);
                        
                        if(nd>0)
                        {
                            int st=int.Parse(mdat.Substring(0,nd));
                            
                            // Stored as a byte, so -64 becomes 192 and reads back as -64 through
                            // GetDataB's signed detune.
                            st=(byte)st;
                            
                            mdat=mdat.Substring(nd);
                            
                            r.Add((byte)MC_DT);
                            r.Add((byte)st   );
                        }
                        continue;
                    }
                    if(mdat[0]=='F')
                    {
                        // @F Set Form
                        mdat=GetParam(mdat,form);
                        continue;
                    }
                    if(mdat[0]=='S')
                    {
                        // @S Set Shape
                        mdat=GetParam(mdat,shape);
                        continue;
                    }
                    if(mdat[0]=='H')
                    {
                        // @H Set Henvelope
                        mdat=GetParam(mdat,henvelope);
                        continue;
                    }
                    if(mdat[0]=='N')
                    {
                        // @N Noise
                        r.Add((byte)MC_ATM);
                        r.Add((byte)0xFF);
                        
                        continue;
                    }
                    if(mdat[0]=='Q')
                    {
                        // @Q Set volume table shift
                        mdat=mdat.Substring(1);
                        l=NumberOfDigits(mdat);
                        
                        if(l>0)
                        {
                            i=int.Parse(mdat.Substring(0,l));
                            
                            mdat=mdat.Substring(l);
                            
                            r.Add((byte)MC_QD);
                            r.Add((byte)i   );
                        }
                        continue;
                    }
                    if(mdat[0]=='V')
                    {
                        // @V Set Volume
                        mdat=mdat.Substring(1);
                        int nd=NumberOfDigits(mdat);
                        
                        if(nd>0)
                        {
                            fmagn=(byte)int.Parse(mdat.Substring(0,nd));
                            
                            mdat=mdat.Substring(nd);
                            r.Add((byte)MC_V);
                            r.Add(fmagn);
                        }
                        continue;
                    }
                    // @xx Voice Change
                    q=NumberOfDigits(mdat);
                    
                    if(q>0)
                    {
                        k=int.Parse(mdat.Substring(0,q));
                        
                        mdat=mdat.Substring(q);
                        
                        r.Add((byte)MC_ATM);
                        r.Add((byte)k);
                    }
                }
                
                // The > and < commands keep the octave within 0 to 7.
                if(n=='>' && o<7)
                {
                    // Octave >
                    o=o+1;
                }
                
                if(n=='<' && o>0)
                {
                    // Octave <
                    o=o-1;
                }

                if(n=='[')
                {
                    // Repeat Start [
                    r.Add((byte)MC_RS);
                }
                
                if(n==']')
                {
                    // Repeat End ]
                    r.Add((byte)MC_RE);
                    
                    j=NumberOfDigits(mdat);
                    // The repeat count defaults to 2 when no number follows ].
                    m=2;
                    
                    if(j>0)
                    {
                        m=int.Parse(mdat.Substring(0,j));
                        
                        mdat=mdat.Substring(j);
                    }
                    
                    r.Add((byte)m);
                }
                
                                
                // Note number = octave*12 + offset, with - lowering it by one and + or # raising
                // it by one: A in octave 3 is 45 and C+ is 37.
                if(n>='A' && n<='G')
                {
                    tkey=PITCH[n-'A'];

                    if(mdat.Length>0)
                    {
                        if(mdat[0]=='-')
                        {
                            // Flat
                            tkey=tkey-1;
                            
                            mdat=mdat.Substring(1);
                        }
                        else if(mdat[0]=='+' || mdat[0]=='#')
                        {
                            // Sharp
                            tkey=tkey+1;

                            mdat=mdat.Substring(1);
                        }
                    }
                    lt=GetLen(mdat,defaultlen);
                    // prevLen is shared by notes and rests, matching the single PLEN per channel
                    // in GetDataB.
                    if(prevLen!=lt || cmplv==0)
                    {
                        prevLen=lt;
                        r.Add((byte)(o*12+tkey));
                        // Splits long lengths into 255 bytes plus the remainder: 300 gives 255,
                        // 45.
                        for(;lt>=255;lt-=255)r.Add(255);
                        r.Add((byte)lt          );
                    }
                    else
                    {
                        // If the length is unchanged, send only the sound.
                        r.Add((byte)(o*12+tkey|0x80));
                    }
                }

                if(n=='H')
                {
                    // H Select henvelope
                    int nd=NumberOfDigits(mdat);
                    
                    if(nd>0)
                    {
                        hmagn=(byte)int.Parse(mdat.Substring(0,nd));
                        
                        mdat=mdat.Substring(nd);
                        
                        r.Add((byte)MC_H);
                        r.Add((byte)hmagn);
                    }
                }
                
                if(n=='K')
                {
                    // K Set volume depth
                    int nd=NumberOfDigits(mdat);
                    
                    if(nd>0)
                    {
                        smagn=(byte)int.Parse(mdat.Substring(0,nd));
                        
                        mdat=mdat.Substring(nd);
                        r.Add((byte)MC_K);
                        r.Add((byte)smagn);
                    }
                }
                
                if(n=='L')
                {
                    // L Default note length
                    k=NumberOfDigits(mdat);
                    
                    if(k>0)
                    {
                        i=int.Parse(mdat.Substring(0,k));
                        
                        mdat=mdat.Substring(k);
                        
                        // L8 makes the default 24.
                        defaultlen=(int)(192/i);
                    }
                }
                
                // M300 emits 44 and 1, which GetDataB rebuilds into PW 300, so shape segments last
                // 1200 samples at 44100 Hz.
                if (n == 'M')
                {
                    // M Set morph
                    q=NumberOfDigits(mdat);
                    
                    if(q>0)
                    {
                        int val=int.Parse(mdat.Substring(0,q));
                        
                        mdat=mdat.Substring(q);
                        
                        r.Add((byte)MC_ML);
                        r.Add((byte)(val&0xFF   ));
                        r.Add((byte)MC_MH);
                        r.Add((byte)(val>> 8));
                    }
                }
                
                // N100 gives henvelope segments of 400 samples.
                if (n == 'N')
                {
                    // N Set henvelope speed
                    q=NumberOfDigits(mdat);
                    
                    if(q>0)
                    {
                        int val=int.Parse(mdat.Substring(0,q));
                        
                        mdat=mdat.Substring(q);
                        
                        r.Add((byte)MC_NL);
                        r.Add((byte)(val&0xFF   ));
                        r.Add((byte)MC_NH);
                        r.Add((byte)(val>> 8));
                    }
                }
                
                // Reads a single character: O4 gives octave 3, the same as the default.
                if (n == 'O')
                {
                    // O Set Octave
                    o=mdat[0]-'1';
                    
                    mdat=mdat.Substring(1);
                }
                
                // The Q value goes to VOLT for the end-of-note gate.
                if (n == 'Q')
                {
                    // Q Set volume table
                    m=NumberOfDigits(mdat);
                    
                    if(m>0)
                    {
                        int val=int.Parse(mdat.Substring(0,m));
                        
                        mdat=mdat.Substring(m);
                        
                        r.Add((byte)MC_Q);
                        r.Add((byte)val   );
                    }
                }
                
                // A rest follows the same length and reuse rules as a note, under the MC_R code.
                if(n=='R')
                {
                    // Rest
                    len=GetLen(mdat,defaultlen);
                    if(prevLen!=len || cmplv==0)
                    {
                        prevLen=len;
                        r.Add((byte)MC_R);
                        for(;len>=255;len-=255)r.Add(255);
                        r.Add((byte)len );
                    }
                    else
                    {
                        r.Add((byte)(MC_R|0x80));
                    }
                }
                
                if(n=='S')
                {
                    // S Set waveform shape
                    int nd=NumberOfDigits(mdat);
                    
                    if(nd>0)
                    {
                        int val;
                        
                        val=int.Parse(mdat.Substring(0,nd));
                        
                        mdat=mdat.Substring(nd);
                        
                        r.Add((byte)MC_S);
                        r.Add((byte)val);
                    }
                }
                
                // Sent low byte first, then high, so GetDataB can rebuild tempos above 255.
                if(n=='T')
                {
                    // T Set tempo
                    int nd=NumberOfDigits(mdat);
                    if(nd>0)
                    {
                        int e=int.Parse(mdat.Substring(0,nd));
                        
                        mdat=mdat.Substring(nd);
                        
                        r.Add((byte)MC_T);
                        r.Add((byte)(e&0xFF   ));
                        r.Add((byte)MC_T2);
                        r.Add((byte)(e>>      8));
                    }
                }
                
                if(n=='V')
                {
                    // V Set volume
                    int nd=NumberOfDigits(mdat);
                    
                    if(nd>0)
                    {
                        int val;
                        val=int.Parse(mdat.Substring(0,nd));
                        
                        mdat=mdat.Substring(nd);
                        
                        r.Add((byte)MC_V);
                        // V15 becomes 120. In version 2 that is 120^4/16384 ≈ 12656 times the
                        // table value (byte-128)/128 at volume 256 and full gain.
                        r.Add((byte)(val*8));
                    }
                }
                // & slur
                // Slide to the next note
                if(n=='&')
                {
                    // The zero parameter keeps & in the one-parameter-per-command layout that the
                    // scanners and the lookahead rely on.
                    r.Add((byte)MC_AND);
                    r.Add((byte)0);
                }
                // ^ tie
                // Slide to the next note
                if(n=='^')
                {
                    r.Add((byte)MC_HAT);
                    r.Add((byte)0);
                }
            }
            
            return r.ToArray();
        }
        public static byte[] ToData(string mml,Dictionary<int,byte[]> form,Dictionary<int,byte[]> shape,Dictionary<int,byte[]> henvelope)
        {
            return ToData(mml,form,shape,henvelope,1);
        }
        public static byte[] ToData(string mml)
        {
            return ToData(mml,GetFormA(),GetShape(),GetHenvelope());
        }
        /// <summary>
        /// Adds add to every V parameter of a packed image (count byte, then parts with 16-bit
        /// lengths) in place and returns the same array. Results wrap as bytes, so 120 with -8
        /// gives 112.
        /// </summary>
        public static byte[] AddVol(sbyte add,byte[] src)
        {
            int j,k;
            ushort cb;
            int d;
            byte[] r;
            
            byte plen=src[0];
            j=1;
            for(d=0;d<plen;d++)
            {
                // Get part length
                cb  =src[j];j++;
                cb|=(ushort)(src[j]<<8);j++;
                
                // repeat
                for(k=0;k<cb;k++)
                {
                    if(src[j+k]==MC_V)
                    {
                        int result=src[j+k+1]+add;
                        src[j+k+1]=(byte)result;
                    }
                    // Skips one byte after any code below 0x80 other than MC_RS; that byte is a
                    // parameter or the first length byte.
                    if(src[j+k]<0x80&&src[j+k]!=MC_RS)k++;
                    // A note or rest length of 255 goes on in the next byte
                    if(src[j+k-1]<=MC_R)while(src[j+k]==255)k++;
                }
                // Moves to the next part's length field.
                j+=cb;
            }
            r=src;
            return r;
        }
        /// <summary>
        /// Divides every explicit note and rest length by div in place: 48 by 2 gives 24. A length
        /// that does not divide evenly, such as 36 by 8, is still replaced by the quotient. It is
        /// reported on the console with its offset, 1-based part number, note position and length,
        /// and the method then returns null. src is changed either way.
        /// </summary>
        public static byte[] DivLen(sbyte div,byte[] src)
        {
            int j,k;
            ushort cb;
            int d;
            int counter;
            byte[] r;
            byte length;
            byte dx;
            bool hasError=false;
            
            byte plen=src[0];
            j=1;
            for(d=0;d<plen;d++)
            {
                // Get part length
                cb  =src[j];j++;
                cb|=(ushort)(src[j]<<8);j++;
                
                // repeat
                counter=0;
                for(k=0;k<cb;k++)
                {
                    // Commands skip their parameter. Masking with 0x7F keeps reuse-length rests
                    // (0xE0) on the note path, so they are counted.
                    if((src[j+k]&0x7F)>MC_R)
                    {
                        if(src[j+k]!=MC_RS)k++;
                        continue;
                    }
                    // counter numbers the notes and rests within the part for the report.
                    counter++;
                    if(src[j+k]>=0x80)continue;
                    k++;

                    length=src[j+k];
                    dx=(byte)(length/div);
                    if(length!=dx*div)
                    {
                        int x=j+k;
                        Console.WriteLine("割り切れませんでした。[0x"+x.ToString("X4")+"] パート="+(d+1)+" 位置="+counter+" 音長="+length);
                        hasError=true;
                    }
                    src[j+k]=dx;
                }
                j+=cb;
            }
            if(hasError)
                r=null;
            else
                r=src;
            return r;
        }
        /// <summary>
        /// Multiplies explicit lengths in place with the same reporting and null return as DivLen;
        /// 48*4 gives 192.
        /// </summary>
        public static byte[] MulLen(sbyte mul,byte[] src)
        {
            int j,k;
            ushort cb;
            int d;
            int counter;
            byte[] r;
            byte length;
            byte dx;
            bool hasError=false;
            
            byte plen=src[0];
            j=1;
            for(d=0;d<plen;d++)
            {
                // Get part length
                cb  =src[j];j++;
                cb|=(ushort)(src[j]<<8);j++;
                
                // repeat
                counter=0;
                for(k=0;k<cb;k++)
                {
                    if((src[j+k]&0x7F)>MC_R)
                    {
                        if(src[j+k]!=MC_RS)k++;
                        continue;
                    }
                    counter++;
                    if(src[j+k]>=0x80)continue;
                    k++;

                    length=src[j+k];
                    // The product is kept in a byte, and dividing back exposes overflow: 48*6 =
                    // 288 wraps to 32, and 32/6 = 5 differs from 48, so it is reported.
                    dx=(byte)(length*mul);
                    if(length!=dx/mul)
                    {
                        int x=j+k;
                        Console.WriteLine("オーバフローしました。[0x"+x.ToString("X4")+"] パート="+(d+1)+" 位置="+counter+" 音長="+length);
                        hasError=true;
                    }
                    src[j+k]=dx;
                }
                j+=cb;
            }
            if(hasError)
                r=null;
            else
                r=src;
            return r;
        }
        /// <summary>
        /// Replaces every tempo with tempo and scales explicit note and rest lengths by new/old, so
        /// playback time stays about the same. From 120 to 60, a quarter (48) becomes 24, and
        /// 24*918 = 22032 samples as before.
        /// </summary>
        public static byte[] ChangeTempo(ushort tempo,byte[] src)
        {
            int j,k,c;
            ushort cb;
            ushort org;
            int d;
            
            // Get the original tempo
            byte plen=src[0];
            // porg keeps each part's own tempo; org keeps the last tempo found in any part.
            ushort[] porg=new ushort[plen];
            j=1;
            org=0;
            
            for(d=0;d<plen;d++)
            {
                // Get part length
                cb  =src[j];j++;
                cb|=(ushort)(src[j]<<8);j++;
                
                // repeat
                for(k=0;k<cb;k++)
                {
                    if(src[j+k]==MC_T) porg[d]=org  =src[j+k+1];
                    if(src[j+k]==MC_T2)porg[d]=org |=(ushort)(src[j+k+1]<<8);
                    if(src[j+k]<0x80&&src[j+k]!=MC_RS)k++;
                }
                // Rewrites this part's T and T2 parameters once any tempo has been seen.
                if(org!=0)
                {
                    for(c=0;c<cb;c++)
                    {
                        if(src[j+c]==MC_T) src[j+c+1]=(byte)tempo;
                        if(src[j+c]==MC_T2)src[j+c+1]=(byte)(tempo>>8);
                        if(src[j+c]<0x80&&src[j+c]!=MC_RS)c++;
                    }
                }
                j+=cb;
            }
            // Without a tempo command the score keeps the default tempo, so its lengths stay
            if(org==0)return src;
            j=1;
            for(d=0;d<plen;d++)
            {
                // Get part length
                ushort len=src[j];j++;
                len=(ushort)(len+((int)src[j]<<8));j++;
                
                // repeat
                for(int i=0;i<len;i++)
                {
                    // Only plain note and rest codes have a length byte here; reuse-length codes
                    // (0x80 and up) are left alone.
                    if(src[j+i]<=MC_R)
                    {
                        // Change length by the part's own tempo; a part without one plays at the last tempo set
                        i++;
                        src[j+i]=(byte)(src[j+i]*tempo/(porg[d]!=0?porg[d]:org));
                    }
                    else
                    if(src[j+i]<0x80 && src[j+i]!=MC_RS)
                    {
                        // Skip parameter
                        i++;
                    }
                }
                j+=len;
            }
            byte[] r;
            r=src;
            return r;
        }
        public void Play(Uri source)
        {
        }
        /// <summary>
        /// Writes the header and samples, replacing any existing file.
        /// </summary>
        public void Write(string filename)
        {
          File.WriteAllBytes(filename,mBuf.ToArray());
          System.GC.KeepAlive(this);
        }
        /// <summary>
        /// Defaults: 44100 Hz, 16-bit, version 2; PITCH holds the semitone offsets for A to G.
        /// </summary>
        static TUMML()
        {
            MC_R=0x60;
            MC_T=0x7E;
            MC_ATM=0x7D;
            MC_V=0x7C;
            MC_S=0x7B;
            MC_ML=0x7A;
            MC_MH=0x79;
            MC_AND=0x78;
            MC_H=0x77;
            MC_NL=0x76;
            MC_NH=0x75;
            MC_HAT=0x74;
            MC_T2=0x73;
            MC_DT=0x72;
            MC_Q=0x71;
            MC_K=0x70;
            MC_RS=0x6F;
            MC_RE=0x6E;
            MC_QD=0x6D;
            CHANNEL=1;
            TEMPO=120;
            PITCH[0]=9;
            PITCH[1]=11;
            PITCH[2]=0;
            PITCH[3]=2;
            PITCH[4]=4;
            PITCH[5]=5;
            PITCH[6]=7;
            SAMPLE_SEC=44100;
            BIT_SAMPLE=16;
            TUMML_VER = 2;
        }
    }
}
