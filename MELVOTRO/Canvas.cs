/*
 * Hosts a fixed-aspect game window and a set of retro-style helper routines that game code calls
 * each frame. Keyboard events fill the static STD_mKey array. STD_scanMatrix folds that array into
 * an 8-bit button mask, and STD_scanStick or STD_scanStick2 turn the mask into per-button hold and
 * release counters. Music is parsed from length-prefixed channel data and rendered once per track
 * through TUMML, then played on one player while effects use a second. Windows laid out in
 * 4×4-pixel text cells own text items whose draw objects live in PrimitiveEx.sDrawList and move
 * whenever WND_resize runs, while V8_* calls batch colored triangles until V8_draw submits and
 * clears them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MELVOTRO {
    public partial class Canvas : Form {
        /// <summary>
        /// Width-to-height ratio that fullScreen fits to the primary screen; 4 and 3 give a 4:3
        /// area.
        /// </summary>
        public static int sAspectW = 4, sAspectH = 3;
        /// <summary>
        /// Command-line arguments that are not switches, in order; this includes the program path,
        /// which GetCommandLineArgs returns first.
        /// </summary>
        public List<string> mArgs = new List<string>();
        /// <summary>
        /// Program started from OnClosed with the current window geometry; set by the -r switch,
        /// and while it stays null nothing is started.
        /// </summary>
        public string mReturn;
        /// <summary>
        /// Target frame rate for checkFPS; mCount counts frames granted since mTickCount, the tick
        /// taken at the first checkFPS call, with 0 meaning not yet taken.
        /// </summary>
        protected int mFPS = 60;
        protected int mCount = 0;
        /// <summary>
        /// Border style and outer size saved by fullScreen so that F11 can restore them when
        /// leaving full screen.
        /// </summary>
        protected FormBorderStyle mFormBorderStyle;
        /// <summary>
        /// mFullScrLeft records whether full screen is pinned to the left edge instead of centered;
        /// OnClosed passes it back as -fl.
        /// </summary>
        protected bool mFullScreen = false, mFullScrLeft = false;
        protected int mTickCount = 0;
        protected int mWidth, mHeight;
        protected Timer mTimer;

        //-------- MATH.cs --------
        protected static sbyte[] MATH_COS = new sbyte[256] {
            127,127,127,127,127,127,126,126,125,124,124,123,122,121,120,119,
            118,117,115,114,112,111,109,108,106,104,102,100,98,96,94,92,
            90,88,85,83,81,78,76,73,71,68,65,63,60,57,54,51,
            48,46,43,40,37,34,31,28,24,21,18,15,12,9,6,3,
            0,-3,-6,-9,-12,-15,-18,-21,-24,-28,-31,-34,-37,-40,-43,-46,
            -48,-51,-54,-57,-60,-63,-65,-68,-71,-73,-76,-78,-81,-83,-85,-88,
            -90,-92,-94,-96,-98,-100,-102,-104,-106,-108,-109,-111,-112,-114,-115,-117,
            -118,-119,-120,-121,-122,-123,-124,-124,-125,-126,-126,-127,-127,-127,-127,-127,
            -128,-127,-127,-127,-127,-127,-126,-126,-125,-124,-124,-123,-122,-121,-120,-119,
            -118,-117,-115,-114,-112,-111,-109,-108,-106,-104,-102,-100,-98,-96,-94,-92,
            -90,-88,-85,-83,-81,-78,-76,-73,-71,-68,-65,-63,-60,-57,-54,-51,
            -48,-46,-43,-40,-37,-34,-31,-28,-24,-21,-18,-15,-12,-9,-6,-3,
            0,3,6,9,12,15,18,21,24,28,31,34,37,40,43,46,
            48,51,54,57,60,63,65,68,71,73,76,78,81,83,85,88,
            90,92,94,96,98,100,102,104,106,108,109,111,112,114,115,117,
            118,119,120,121,122,123,124,124,125,126,126,127,127,127,127,127
        };
        /// <summary>
        /// Each of these four tables has 256 signed entries, so any byte index reaches every entry
        /// without a bounds failure.
        /// </summary>
        protected static sbyte[] MATH_COS_64 = new sbyte[256] {
            64,63,63,63,63,63,63,63,62,62,62,61,61,60,60,59,
            59,58,57,57,56,55,54,54,53,52,51,50,49,48,47,46,
            45,44,42,41,40,39,38,36,35,34,32,31,30,28,27,25,
            24,23,21,20,18,17,15,14,12,10,9,7,6,4,3,1,
            0,-1,-3,-4,-6,-7,-9,-10,-12,-14,-15,-17,-18,-20,-21,-23,
            -24,-25,-27,-28,-30,-31,-32,-34,-35,-36,-38,-39,-40,-41,-42,-44,
            -45,-46,-47,-48,-49,-50,-51,-52,-53,-54,-54,-55,-56,-57,-57,-58,
            -59,-59,-60,-60,-61,-61,-62,-62,-62,-63,-63,-63,-63,-63,-63,-63,
            -64,-63,-63,-63,-63,-63,-63,-63,-62,-62,-62,-61,-61,-60,-60,-59,
            -59,-58,-57,-57,-56,-55,-54,-54,-53,-52,-51,-50,-49,-48,-47,-46,
            -45,-44,-42,-41,-40,-39,-38,-36,-35,-34,-32,-31,-30,-28,-27,-25,
            -24,-23,-21,-20,-18,-17,-15,-14,-12,-10,-9,-7,-6,-4,-3,-1,
            0,1,3,4,6,7,9,10,12,14,15,17,18,20,21,23,
            24,25,27,28,30,31,32,34,35,36,38,39,40,41,42,44,
            45,46,47,48,49,50,51,52,53,54,54,55,56,57,57,58,
            59,59,60,60,61,61,62,62,62,63,63,63,63,63,63,63
        };
        protected static sbyte[] MATH_SIN = new sbyte[256] {
            0,3,6,9,12,15,18,21,24,28,31,34,37,40,43,46,
            48,51,54,57,60,63,65,68,71,73,76,78,81,83,85,88,
            90,92,94,96,98,100,102,104,106,108,109,111,112,114,115,117,
            118,119,120,121,122,123,124,124,125,126,126,127,127,127,127,127,
            127,127,127,127,127,127,126,126,125,124,124,123,122,121,120,119,
            118,117,115,114,112,111,109,108,106,104,102,100,98,96,94,92,
            90,88,85,83,81,78,76,73,71,68,65,63,60,57,54,51,
            48,46,43,40,37,34,31,28,24,21,18,15,12,9,6,3,
            0,-3,-6,-9,-12,-15,-18,-21,-24,-28,-31,-34,-37,-40,-43,-46,
            -48,-51,-54,-57,-60,-63,-65,-68,-71,-73,-76,-78,-81,-83,-85,-88,
            -90,-92,-94,-96,-98,-100,-102,-104,-106,-108,-109,-111,-112,-114,-115,-117,
            -118,-119,-120,-121,-122,-123,-124,-124,-125,-126,-126,-127,-127,-127,-127,-127,
            -128,-127,-127,-127,-127,-127,-126,-126,-125,-124,-124,-123,-122,-121,-120,-119,
            -118,-117,-115,-114,-112,-111,-109,-108,-106,-104,-102,-100,-98,-96,-94,-92,
            -90,-88,-85,-83,-81,-78,-76,-73,-71,-68,-65,-63,-60,-57,-54,-51,
            -48,-46,-43,-40,-37,-34,-31,-28,-24,-21,-18,-15,-12,-9,-6,-3
        };
        protected static sbyte[] MATH_SIN_64 = new sbyte[256] {
            0,1,3,4,6,7,9,10,12,14,15,17,18,20,21,23,
            24,25,27,28,30,31,32,34,35,36,38,39,40,41,42,44,
            45,46,47,48,49,50,51,52,53,54,54,55,56,57,57,58,
            59,59,60,60,61,61,62,62,62,63,63,63,63,63,63,63,
            64,63,63,63,63,63,63,63,62,62,62,61,61,60,60,59,
            59,58,57,57,56,55,54,54,53,52,51,50,49,48,47,46,
            45,44,42,41,40,39,38,36,35,34,32,31,30,28,27,25,
            24,23,21,20,18,17,15,14,12,10,9,7,6,4,3,1,
            0,-1,-3,-4,-6,-7,-9,-10,-12,-14,-15,-17,-18,-20,-21,-23,
            -24,-25,-27,-28,-30,-31,-32,-34,-35,-36,-38,-39,-40,-41,-42,-44,
            -45,-46,-47,-48,-49,-50,-51,-52,-53,-54,-54,-55,-56,-57,-57,-58,
            -59,-59,-60,-60,-61,-61,-62,-62,-62,-63,-63,-63,-63,-63,-63,-63,
            -64,-63,-63,-63,-63,-63,-63,-63,-62,-62,-62,-61,-61,-60,-60,-59,
            -59,-58,-57,-57,-56,-55,-54,-54,-53,-52,-51,-50,-49,-48,-47,-46,
            -45,-44,-42,-41,-40,-39,-38,-36,-35,-34,-32,-31,-30,-28,-27,-25,
            -24,-23,-21,-20,-18,-17,-15,-14,-12,-10,-9,-7,-6,-4,-3,-1
        };

        //-------- PSG.cs --------

        protected byte[] PSG_mBGM;
        /// <summary>
        /// Index and rendered data of the track last started by PSG_startBGM; mBGMWave holds every
        /// track rendered by PSG_addBGM, addressed by the index that call returns.
        /// </summary>
        protected byte PSG_mBGMIdx;
        protected List<byte[]> mBGMWave = new List<byte[]>();
        /// <summary>
        /// Master volume offset; PSG_createBGM and PSG_setPSE scale by PSG_mMasterVol + 7, so -7 or
        /// lower silences new music and effects and the default -3 gives a factor of 4.
        /// </summary>
        protected sbyte PSG_mMasterVol = -3;
        /// <summary>
        /// Channel arrays parsed by PSG_createPA, overwritten by each PSG_addBGM call.
        /// </summary>
        protected byte[][] PSG_mPA;
        protected byte PSG_mRepeat = 1;
        protected sbyte PSG_mSEVol = 0;
        /// <summary>
        /// Music volume offset; PSG_createBGM multiplies PSG_mVol + 15 by 8, so it must be set
        /// before a track is added to take effect on it.
        /// </summary>
        protected sbyte PSG_mVol;
        /// <summary>
        /// Separate players let an effect start or reset without stopping the music.
        /// </summary>
        protected TUWaveOut mWoB = new TUWaveOut();
        protected TUWaveOut mWoSE = new TUWaveOut();

        //-------- STD.cs --------
        protected static int STICK_UP = 0, STICK_RIGHT = 1, STICK_DOWN = 2, STICK_LEFT = 3, STICK_A = 4, STICK_B = 5, STICK_X = 6, STICK_Y = 7, STICK_MAX = 8;
        /// <summary>
        /// Set once a joystick read fails; from then on STD_scanMatrix uses the keyboard only.
        /// </summary>
        protected static bool STD_mJoyError = false;
        /// <summary>
        /// Key state indexed by Keys code below 256, 1 while held and 0 after release; static, so
        /// every Canvas shares it.
        /// </summary>
        protected static byte[] STD_mKey = new byte[256];
        /// <summary>
        /// Button mask from the last STD_scanMatrix; bit n is the button whose STICK_ constant is
        /// n.
        /// </summary>
        protected static byte STD_mMatrix;
        /// <summary>
        /// Per-button counters updated by STD_scanStick or STD_scanStick2; the encoding is
        /// described at those methods.
        /// </summary>
        protected static sbyte[] STD_mStick = new sbyte[STICK_MAX];
        protected static uint STD_sJoyIdx = 0;
        /// <summary>
        /// STD_rnd returns these 128 entries in order and then repeats them.
        /// </summary>
        protected static byte[] STD_sRndT = new byte[128] {
            25,38,15,55,98,16,111,122,56,79,69,18,60,121,23,14,
            29,76,109,46,97,3,17,27,77,42,75,106,53,104,44,92,
            28,39,105,80,66,64,87,58,81,1,52,21,13,102,85,57,
            12,94,101,71,108,82,34,127,59,78,100,125,11,95,10,36,
            63,24,62,73,51,70,5,47,32,9,41,35,8,88,118,26,
            103,126,120,90,119,49,67,123,96,6,2,99,93,84,31,22,
            112,4,107,50,91,83,54,40,110,116,113,74,37,68,117,72,
            61,30,124,89,48,114,20,33,86,0,19,115,43,45,65,7
        };
        /// <summary>
        /// Position in STD_sRndT; it wraps at 256, a multiple of 128, so the sequence continues
        /// without a jump.
        /// </summary>
        protected byte STD_mRndI = 0;

        //-------- TXT.cs --------
        protected static char[] STR_ANK = new char[256] {
            '　','月','火','水','木','金','土','日','年','円','時','分','秒','百','千','万',
            'π','┻','┳','┫','┣','╋','┃','━','┏','┓','┗','┛','×','大','中','小',
            '　','！','”','＃','＄','％','＆','’','（','）','＊','＋','，','－','．','／',
            '０','１','２','３','４','５','６','７','８','９','：','；','＜','＝','＞','？',
            '＠','Ａ','Ｂ','Ｃ','Ｄ','Ｅ','Ｆ','Ｇ','Ｈ','Ｉ','Ｊ','Ｋ','Ｌ','Ｍ','Ｎ','Ｏ',
            'Ｐ','Ｑ','Ｒ','Ｓ','Ｔ','Ｕ','Ｖ','Ｗ','Ｘ','Ｙ','Ｚ','［','￥','］','＾','＿',
            '‘','ａ','ｂ','ｃ','ｄ','ｅ','ｆ','ｇ','ｈ','ｉ','ｊ','ｋ','ｌ','ｍ','ｎ','ｏ',
            'ｐ','ｑ','ｒ','ｓ','ｔ','ｕ','ｖ','ｗ','ｘ','ｙ','ｚ','｛','｜','｝','～','　',
            '▲','▼','★','◆','○','●','を','ぁ','ぃ','ぅ','ぇ','ぉ','ゃ','ゅ','ょ','っ',
            '　','あ','い','う','え','お','か','き','く','け','こ','さ','し','す','せ','そ',
            '　','。','「','」','、','・','ヲ','ァ','ィ','ゥ','ェ','ォ','ャ','ュ','ョ','ッ',
            'ー','ア','イ','ウ','エ','オ','カ','キ','ク','ケ','コ','サ','シ','ス','セ','ソ',
            'タ','チ','ツ','テ','ト','ナ','ニ','ヌ','ネ','ノ','ハ','ヒ','フ','ヘ','ホ','マ',
            'ミ','ム','メ','モ','ヤ','ユ','ヨ','ラ','リ','ル','レ','ロ','ワ','ン','゛','゜',
            'た','ち','つ','て','と','な','に','ぬ','ね','の','は','ひ','ふ','へ','ほ','ま',
            'み','む','め','も','や','ゆ','よ','ら','り','る','れ','ろ','わ','ん','　','　'
        };
        /// <summary>
        /// Text cells are TXT_MW by TXT_MH pixels; positions passed to text and window calls are in
        /// cells and multiplied by these.
        /// </summary>
        protected static int TXT_MAX = 256, TXT_MW = 4, TXT_MH = 4;
        protected byte TXT_mLen = 0;
        /// <summary>
        /// Four bytes per text item: attribute byte, cell x, cell y and the item's index in
        /// PrimitiveEx.sDrawList; 1024 bytes give room for 256 items.
        /// </summary>
        protected byte[] TXT_mList = new byte[1024];
        /// <summary>
        /// Window index for each text item; TXT_renew adds that window's offset, and an entry never
        /// set leaves the item in window 0.
        /// </summary>
        protected byte[] TXT_mWnd = new byte[256];

        //-------- V8.cs --------
        protected static float[] V8_sCircle = new float[34] {
            0,0, 1f,0, 0.92387953f,0.38268344f, 0.70710678f,0.70710678f, 0.38268344f,0.92387953f, 0,1f,
            -0.38268344f,0.92387953f, -0.70710678f,0.70710678f, -0.92387953f,0.38268344f, -1f,0, -0.92387953f,-0.38268344f,
            -0.70710678f,-0.70710678f, -0.38268344f,-0.92387953f, 0,-1f, 0.38268344f,-0.92387953f, 0.70710678f,-0.70710678f, 0.92387953f,-0.38268344f
        };
        /// <summary>
        /// Sixteen palette entries, each packing four 4-bit channels as red, green, blue and alpha
        /// from the high nibble down.
        /// </summary>
        protected static ushort[] V8_sMSXColor = new ushort[16] {
            0x0000, 0x000f, 0x0f0f, 0x8f8f, 0x00ff, 0x88ff, 0x800f, 0x0fff, 0xf00f, 0xf88f, 0xff0f, 0xff8f, 0x080f, 0xf0ff, 0x888f, 0xffff
        };

        /// <summary>
        /// Vertex batch built by the V8_fill methods: four color floats and two position floats per
        /// vertex, plus triangle indices; V8_draw consumes and clears it.
        /// </summary>
        protected List<float> V8_mClr = new List<float>();
        protected List<float> V8_mPos = new List<float>();
        protected List<ushort> V8_mInd = new List<ushort>();
        /// <summary>
        /// Buffer handles created by V8_init; V8_draw uses them, so V8_init must run first.
        /// </summary>
        protected uint V8_mBufClr;
        protected uint V8_mBufPos;
        protected uint V8_mBufInd;

        //-------- WND.cs --------
        protected static int WND_MAX = 16;
        /// <summary>
        /// Layout area in text cells, 60 by 45 by default; WND_resize(width, height) replaces it.
        /// </summary>
        protected static int WND_mHeight = 180 / TXT_MH, WND_mWidth = 240 / TXT_MW;
        protected byte WND_mCnt = 0;
        /// <summary>
        /// Eight bytes per window: type, x, y, width, height, color, then the x and y computed by
        /// WND_resize; 128 bytes fit WND_MAX windows.
        /// </summary>
        protected byte[] WND_mList = new byte[128];
        /// <summary>
        /// Rectangle drawn for each window; windows with zero width or height have none.
        /// </summary>
        protected Rect[] WND_mRect = new Rect[WND_MAX];

        /// <summary>
        /// Sizes the client area, then applies the borderless and full-screen options, then
        /// command-line switches, which may override them. A fullscreen value of 0 means windowed,
        /// 1 means full screen on the left edge, and any other value means centered full screen.
        /// </summary>
        public Canvas(int x, int y, int width, int height, bool borderless, int fullscreen) {
            this.SetStyle(ControlStyles.Opaque, true);
            this.StartPosition = FormStartPosition.Manual;
            Size size = new Size(width, height);
            this.ClientSize = size;
            this.Left = x;
            this.Top = y;

            if (borderless) {
                this.FormBorderStyle = FormBorderStyle.None;
            }

            if (fullscreen != 0) {
                fullScreen(fullscreen == 1 ? true : false);
            }

            // Arguments not starting with '/' or '-' are kept in mArgs. A switch is a letter after
            // the prefix with its value attached, so -w640 sets the outer width to 640. Unknown
            // letters are ignored.
            string[] argv = Environment.GetCommandLineArgs();
            foreach (string arg in argv) {
                if (arg[0] != '/' && arg[0] != '-') {
                    this.mArgs.Add(arg);
                } else {
                    if (arg[1] == 'f') {
                        // -f enters centered full screen, -fl left-aligned full screen.
                        fullScreen(arg.Length > 2 && arg[2] == 'l' ? true : false);
                    } else if (arg[1] == 'n') {
                        this.FormBorderStyle = FormBorderStyle.None;
                    } else if (arg[1] == 'h') {
                        this.Height = int.Parse(arg.Substring(2));
                    } else if (arg[1] == 'r') {
                        // The -r value starts at the fourth character of the argument.
                        this.mReturn = arg.Substring(3);
                    } else if (arg[1] == 'v') {
                        setVolume((ushort)int.Parse(arg.Substring(2)));
                    } else if (arg[1] == 'w') {
                        this.Width = int.Parse(arg.Substring(2));
                    } else if (arg[1] == 'x') {
                        this.Left = int.Parse(arg.Substring(2));
                    } else if (arg[1] == 'y') {
                        this.Top = int.Parse(arg.Substring(2));
                    }
                }
            }
            GC.KeepAlive(this);
        }
        public Canvas(int width, int height) : this(0, 0, width, height, false, 0) { }
        public Canvas() {
        }
        /// <summary>
        /// Applies the same volume to both the music player and the effect player.
        /// </summary>
        public void setVolume(UInt16 vol) {
            mWoB.setVolume(vol);
            mWoSE.setVolume(vol);
            GC.KeepAlive(this);
        }
        //---- event ----
        protected override void OnClosed(EventArgs e) {
            // Stops the music. Then, if -r named a program, starts it with switches in the format
            // the constructor parses, so the next run reopens with the same position, size, border
            // and full-screen mode.
            string arg = null;
            PSG_stop();
            if (this.mReturn != null) {
                arg = "-x" + this.Left + " -y" + this.Top + " -w" + this.Width + " -h" + this.Height;
                if (FormBorderStyle == FormBorderStyle.None) {
                    arg = "-n " + arg;
                }
                if (this.mFullScreen) {
                    arg += " -f" + (this.mFullScrLeft ? "l" : "");
                }
                Process.Start(this.mReturn, arg);
            }
            GC.KeepAlive(this);
        }
        protected override void OnKeyDown(KeyEventArgs e) {
            // Any key combination with Alt is left unrecorded, and F11 is not handled for it
            // either.
            if (e.Alt) {
                GC.KeepAlive(this);
                return;
            }
            int key = (int)e.KeyCode;
            // Codes of 256 or more would fall outside STD_mKey and are not recorded.
            if (key >= 0 && key < 256) {
                STD_mKey[key] = 1;
            }
            // F11 toggles full screen, and entering it with Shift held pins it to the left edge.
            // Leaving restores the saved border and size, but not the position.
            if (e.KeyCode == Keys.F11) {
                if (this.mFullScreen) {
                    this.mFullScreen = false;
                    FormBorderStyle = this.mFormBorderStyle;
                    this.Width = this.mWidth;
                    this.Height = this.mHeight;
                } else {
                    fullScreen(e.Shift);
                }
            }
            GC.KeepAlive(this);
        }
        protected override void OnKeyUp(KeyEventArgs e) {
            if (e.Alt) {
                GC.KeepAlive(this);
                return;
            }
            int key = (int)e.KeyCode;
            if (key >= 0 && key < 256) {
                STD_mKey[key] = 0;
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Returns true when the next frame is due and counts it: frame n is due once more than
        /// n*1000/mFPS ms have passed since the first call. At 60 fps with mCount 3 the threshold
        /// is 50 ms; at 51 ms it returns true and moves the threshold to 66 ms. One call grants at
        /// most one frame, so a late caller gets true on consecutive calls until it catches up.
        /// </summary>
        protected bool checkFPS() {
            if (mTickCount == 0) {
                mTickCount = Environment.TickCount;
            }
            if (((Environment.TickCount - mTickCount) - ((long)mCount * 1000 / mFPS)) > 0) {
                mCount++;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Saves border and size for F11 to restore, removes the border, and sizes the form to the
        /// largest sAspectW:sAspectH area on the primary screen. A wider screen gets full height:
        /// 1920×1080 at 4:3 becomes 1440×1080 at left 240, or at left 0 when left is true. A
        /// narrower screen gets full width and is centered vertically: 1024×1280 becomes 1024×768
        /// at top 256.
        /// </summary>
        protected void fullScreen(bool left) {
            this.mFullScreen = true;
            this.mFullScrLeft = left;
            this.mFormBorderStyle = this.FormBorderStyle;
            this.mWidth = Width;
            this.mHeight = Height;
            this.FormBorderStyle = FormBorderStyle.None;
            int width = (Screen.PrimaryScreen.Bounds).Width, height = (Screen.PrimaryScreen.Bounds).Height;
            if ((width * sAspectH) < (height * sAspectW)) {
                Width = width;
                Height = Width * sAspectH / sAspectW;
                Left = 0;
                Top = ((height - Height) / 2);
            } else {
                Height = height;
                Width = Height * sAspectW / sAspectH;
                if (left) {
                    Left = 0;
                } else {
                    Left = (width - Width) / 2;
                }
                Top = 0;
            }
        }
        /// <summary>
        /// Adds cap bytes of packed decimal at val into dst in place. Bytes run from least
        /// significant upward, each holding two digits with the lower digit in the low nibble, and
        /// the carry passes from nibble to nibble and byte to byte. A carry out of the last byte is
        /// dropped: 0x95 plus 0x07 with cap 1 gives digit 2 with a carry, then 9+0+1 = 10 gives 0,
        /// so dst becomes 0x02.
        /// </summary>
        protected unsafe void BCD_add(void* dst, void* val, byte cap) {
            int tmpd;
            byte* d = (byte*)dst;
            byte* v = (byte*)val;

            int flag = 0;

            int i;
            for (i = 0; i < cap; i++) {
                tmpd = (*d & 0xf) + (*v & 0xf) + flag;
                if (tmpd >= 10) {
                    tmpd -= 10;
                    flag = 1;
                } else {
                    flag = 0;
                }
                *d &= 0xf0;
                *d |= (byte)tmpd;

                tmpd = ((*d >> 4) & 0xf) + ((*v >> 4) & 0xf) + flag;
                if (tmpd >= 10) {
                    tmpd -= 10;
                    flag = 1;
                } else {
                    flag = 0;
                }
                *d &= 0x0f;
                *d |= (byte)(tmpd << 4);

                d++;
                v++;
            }
        }
        /// <summary>
        /// Subtracts val from dst in the same layout as BCD_add, borrowing across nibbles and
        /// bytes. A borrow out of the last byte is dropped, so the result wraps: 0x00 minus 0x01
        /// with cap 1 gives 0x99.
        /// </summary>
        protected unsafe void BCD_sub(void* dst, void* val, byte cap) {
            int tmpd;
            byte* d = (byte*)dst;
            byte* v = (byte*)val;

            int flag = 0;
            int i;
            for (i = 0; i < cap; i++) {
                tmpd = (*d & 0xf) - (*v & 0xf) - flag;
                if (tmpd < 0) {
                    tmpd += 10;
                    flag = 1;
                } else {
                    flag = 0;
                }
                *d &= 0xf0;
                *d |= (byte)tmpd;

                tmpd = ((*d >> 4) & 0xf) - ((*v >> 4) & 0xf) - flag;
                if (tmpd < 0) {
                    tmpd += 10;
                    flag = 1;
                } else {
                    flag = 0;
                }
                *d &= 0x0f;
                *d |= (byte)(tmpd << 4);

                d++;
                v++;
            }
        }
        /// <summary>
        /// Converts cap packed-decimal bytes, least significant first, to a number by reading from
        /// the last byte down and multiplying by 100 between bytes. Bytes 0x34, 0x12 give 12, then
        /// 1200 + 34 = 1234. Four bytes reach 99999999, and more bytes can exceed uint. A cap of 0
        /// returns 0 without reading.
        /// </summary>
        protected unsafe uint BCD_toUint(void* src, byte cap) {
            byte* s = (byte*)src;
            s += cap - 1;
            uint ret = 0;
            while (cap-- > 0) {
                ret += (uint)((*s & 0xf) + ((*s & 0xf0) >> 4) * 10);
                if (cap > 0) {
                    ret *= 100;
                }
                s--;
            }
            return ret;
        }
        /// <summary>
        /// Copies the whole file name.ext into dst and returns its length; dst must hold the entire
        /// file, or BlockCopy throws.
        /// </summary>
        protected static int DOS_readAllBytes(byte[] dst, String name, String ext, UInt16 size) {
            byte[] src = System.IO.File.ReadAllBytes(name + "." + ext);
            System.Buffer.BlockCopy(src, 0, dst, 0, src.Length);
            return src.Length;
        }
        /// <summary>
        /// Pointer form: the file is copied byte by byte into dst with no bounds check, so the
        /// caller must supply a buffer at least as long as the file.
        /// </summary>
        protected unsafe static int DOS_readAllBytes(void* dst, String name, String ext, UInt16 size) {
            byte[] src = System.IO.File.ReadAllBytes(name + "." + ext);
            STD_memcpy(dst, src, 0, src.Length);
            return src.Length;
        }
        /// <summary>
        /// Reads from the assets folder, resolved against the current working directory.
        /// </summary>
        protected unsafe static int DOS_readAllBytesAssets(void* dst, String name, String ext, UInt16 size) {
            return DOS_readAllBytes(dst, "assets/" + name, ext, size);
        }
        /// <summary>
        /// Approximates the angle for 0 &lt;= y &lt;= x, x &gt; 0, on a scale where 64 is a right
        /// angle. It uses two linear pieces that meet at y = x/2 and rounds to nearest by adding x
        /// before dividing by 2x. y=1, x=4 gives (76+4)/8 = 10; y = x gives 53x/2x + 6 = 32.
        /// </summary>
        protected static byte MATH_atan2_sub(int y, int x) {
            y <<= 1;
            if (x >= y) {
                return (byte)((y * 38 + x) / (x << 1));
            } else {
                return (byte)((y * 26 + x) / (x << 1) + 6);
            }
        }
        /// <summary>
        /// Extends MATH_atan2_sub to the whole first quadrant: above the diagonal it swaps the
        /// arguments and mirrors the result as 64 minus the angle. x=0, y=5 gives 64 - 0 = 64.
        /// </summary>
        protected static byte MATH_atan2_main(int y, int x) {
            if (x >= y) {
                return MATH_atan2_sub(y, x);
            } else {
                return (byte)(64 - MATH_atan2_sub(x, y));
            }
        }
        /// <summary>
        /// Returns the direction of (x, y) as a byte, 256 per full turn, counted from the positive
        /// x axis toward positive y. Each quadrant is reduced to the first by swapping and
        /// negating, then offset by 0, 64, 128 or 192. (0,0) returns 0, (x=-1, y=0) gives 64 + 64 =
        /// 128, and (x=0, y=-1) gives 0 + 192 = 192.
        /// </summary>
        protected static byte MATH_atan2(int y, int x) {
            if (x >= 0) {
                if (y == 0) {
                    return 0;
                } else if (y < 0) {
                    return (byte)(MATH_atan2_main(x, -y) + 192);
                } else {
                    return MATH_atan2_main(y, x);
                }
            } else {
                if (y >= 0) {
                    return (byte)(MATH_atan2_main(-x, y) + 64);
                } else {
                    return (byte)(MATH_atan2_main(-y, -x) + 128);
                }
            }
        }
        /// <summary>
        /// Parses a track, renders it at the current volumes and stores it; the returned index is
        /// what PSG_startBGM takes. Volume is fixed at render time, so later volume changes affect
        /// only tracks added afterwards.
        /// </summary>
        protected unsafe int PSG_addBGM(byte* val) {
            PSG_mPA = PSG_createPA(val);
            int ret = mBGMWave.Count;
            mBGMWave.Add(PSG_createBGM());
            GC.KeepAlive(this);
            return ret;
        }
        protected byte[] PSG_createBGM() {
            // Default values (PSG_mVol 0, master -3) give 15*8 = 120, then 120*4/8 = 60; a result
            // of 0 or below stores null instead of rendered data.
            int vol = (PSG_mVol + 15) * 8;
            vol = vol * (PSG_mMasterVol + 7) / 8;
            byte[] ret = vol <= 0 ? null : TUMML.GetDataB(this.PSG_mPA, vol);
            GC.KeepAlive(this);
            return ret;
        }
        /// <summary>
        /// Data layout: a channel-count byte, then for each channel a 16-bit little-endian length
        /// and that many bytes. The bytes 02 01 00 AA 02 00 BB CC give two channels, {AA} and {BB,
        /// CC}.
        /// </summary>
        protected unsafe byte[][] PSG_createPA(byte* val) {
            int i, j;
            int cnt, len;
            byte[][] ret = null;
            // カウント
            cnt = *val++;
            ret = new byte[cnt][];
            // チャネル
            for (i = 0; i < cnt; i++) {
                // 長さ
                len = *val++;
                len += (*val++) << 8;

                ret[i] = new byte[len];
                // データ
                for (j = 0; j < len; j++) {
                    ret[i][j] = *val++;
                }
            }
            return ret;
        }
        /// <summary>
        /// True while the music player has not finished; PSG_isSE does the same for the effect
        /// player.
        /// </summary>
        protected bool PSG_isBGM() {
            bool ret = mWoB.isDone() != true ? true : false;
            GC.KeepAlive(this);
            return ret;
        }
        protected bool PSG_isSE() {
            bool ret = mWoSE.isDone() != true ? true : false;
            GC.KeepAlive(this);
            return ret;
        }
        /// <summary>
        /// Plays one channel of a sound effect on the effect player, replacing any effect in
        /// progress. pl selects the channel, counted from 0, and if the effect has pl or fewer
        /// channels nothing plays. Volume is (master + 7) * 40, which is 160 at the default master
        /// of -3, and nothing plays when that is 0 or below.
        /// </summary>
        protected unsafe void PSG_setPSE(byte* val, byte pl) {
            int i, j;
            int vol = (PSG_mMasterVol + 7) * 40;
            if (vol <= 0) {
                return;
            }
            UInt16 cnt = 0;
            byte chn = *val++;
            if (chn > pl) {  // チャネル数
                byte[][] pa;
                // 優先度が低いチャネルは読み飛ばす
                for (i = 0; i < chn; i++) {
                    // Stops once pl channels have been skipped, each a 16-bit little-endian length
                    // followed by its data, leaving val at the length of channel pl.
                    if (i == pl) {
                        break;
                    }
                    cnt = *val++;
                    cnt += (UInt16)((*val++) << 8);
                    val += cnt;
                }
                // 指定のチャネルを作成
                cnt = *val++;
                cnt += (UInt16)((*val++) << 8);
                pa = new byte[1][];
                pa[0] = new byte[cnt];
                for (j = 0; j < cnt; j++) {
                    pa[0][j] = *(val + j);
                }
                // Resetting first lets the new effect replace one that is still playing.
                mWoSE.reset();
                mWoSE.playDB(TUMML.GetDataB(pa, vol));
                GC.KeepAlive(this);
            }
        }
        protected void PSG_setRepeat(byte val) {
            PSG_mRepeat = val;
        }
        protected void PSG_start() {
            ;
        }
        /// <summary>
        /// Stops the current music, then plays the track rendered by PSG_addBGM under idx; an idx
        /// not returned by PSG_addBGM is out of range for mBGMWave and throws.
        /// </summary>
        protected void PSG_startBGM(int idx) {
            PSG_stop();
            PSG_mBGMIdx = (byte)idx;
            PSG_mBGM = mBGMWave[idx];
            mWoB.playDB(PSG_mBGM);
            GC.KeepAlive(this);
        }
        protected void PSG_startMixing() {
            ;
        }
        /// <summary>
        /// Clears the current-track reference and resets the music player; PSG_startBGM and
        /// OnClosed both call it.
        /// </summary>
        protected void PSG_stop() {
            PSG_mBGM = null;
            mWoB.reset();
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Returns the next table entry as a signed byte; every entry is below 128, so results are
        /// 0..127, and the sequence repeats every 128 calls.
        /// </summary>
        protected sbyte STD_rnd() {
            sbyte ret;
            ret = (sbyte)STD_sRndT[STD_mRndI & 127];
            STD_mRndI++;
            return ret;
        }
        /// <summary>
        /// Copies size bytes from src, starting at sidx, to dst one at a time; a size of 0 copies
        /// nothing.
        /// </summary>
        protected unsafe static void STD_memcpy(void* dst, byte[] src, int sidx, int size) {
            byte* d = (byte*)dst;
            while (size-- != 0) {
                *d = src[sidx];
                sidx++;
                d++;
            }
        }
        /// <summary>
        /// Copies size bytes forward from src to dst, one at a time.
        /// </summary>
        protected unsafe static void STD_memcpy(void* dst, void* src, int size) {
            byte* d = (byte*)dst;
            byte* s = (byte*)src;
            while (size-- != 0) {
                *d = *s;
                d++;
                s++;
            }
        }
        /// <summary>
        /// Sets the first size elements of buf to val.
        /// </summary>
        protected static void STD_memset<T>(T[] buf, T val, ushort size) {
            int i;
            for (i = 0; i < size; i++) {
                buf[i] = val;
            }
        }
        protected unsafe static void STD_memset(void* buf, byte val, ushort size) {
            byte* d = (byte*)buf;
            while (size-- > 0) {
                *d = val;
                d++;
            }
        }
        /// <summary>
        /// Rebuilds the 8-bit button mask from the key array and, until a read fails, from the
        /// joystick, and returns true if the mask differs from the previous one. Several keys map
        /// to each bit; for example NumPad8, Up, W, U and K all set bit 0. Because STD_mKey holds
        /// only 0 or 1, each shift sets a single bit.
        /// </summary>
        protected static bool STD_scanMatrix() {
            int c;
            byte pm;

            pm = STD_mMatrix;
            STD_mMatrix = 0;
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.NumPad8]);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.Up]);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.W]);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.U]);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.K]);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.NumPad6] << 1);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.Right] << 1);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.D] << 1);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.L] << 1);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.NumPad2] << 2);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.Down] << 2);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.S] << 2);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.J] << 2);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.NumPad4] << 3);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.Left] << 3);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.A] << 3);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.H] << 3);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.Enter] << 4);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.Space] << 4);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.Z] << 4);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.NumPad0] << 5);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.Escape] << 5);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.OemCloseBrackets] << 5);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.X] << 5);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.Add] << 6);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.OemPipe] << 6);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.C] << 6);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.Subtract] << 7);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.OemOpenBrackets] << 7);
            STD_mMatrix |= (byte)(STD_mKey[(int)Keys.V] << 7);
            if (STD_mJoyError) {
                return (pm == STD_mMatrix) ? false : true;
            } else {
                // A negative joystick result disables further joystick reads, and a positive one
                // is ORed into the mask as button bits.
                c = STD_JoyGetPos();
                if (c < 0) {
                    STD_mJoyError = true;
                }
                if (c > 0) {
                    STD_mMatrix |= (byte)c;
                }
            }
            // エラー発生以降、キーボード操作のみになる
            return (pm == STD_mMatrix) ? false : true;
        }
        /// <summary>
        /// Advances the per-button counters in STD_mStick by one frame. Afterwards 1 means pressed
        /// this frame, n &gt; 1 means held for n frames (capped at 127), -1 means released this
        /// frame, -n means released n frames ago, and 0 means idle. With mat false the mask is not
        /// rescanned, so the previous mask is reused and false is returned.
        /// </summary>
        protected bool STD_scanStick(bool mat) {
            bool ret = false;
            STD_scanStickBefore();
            if (mat) {
                ret = STD_scanMatrix();
            }
            STD_scanStickAfter();
            GC.KeepAlive(this);
            return ret;
        }
        protected bool STD_scanStick() {
            return STD_scanStick(true);
        }
        /// <summary>
        /// Ages the counters: held counts grow until 127, and release counts go more negative until
        /// -128, then return to 0 on the next call.
        /// </summary>
        protected static void STD_scanStickBefore() {
            int i;
            for (i = 0; i < STICK_MAX; i++) {
                if (STD_mStick[i] > 0 && STD_mStick[i] < 127) {
                    STD_mStick[i]++;
                } else if (STD_mStick[i] < 0) {
                    if (STD_mStick[i] == -128) {
                        STD_mStick[i] = 0;
                    } else {
                        STD_mStick[i]--;
                    }
                }
            }
        }
        /// <summary>
        /// Applies the current mask: a pressed button whose counter is 0 or negative restarts at 1,
        /// and a released button with a positive count becomes -1. Counters already in the right
        /// state keep their aged value.
        /// </summary>
        protected static void STD_scanStickAfter() {
            int i;
            for (i = 0; i < STICK_MAX; i++) {
                if ((STD_mMatrix & (1 << i)) != 0) {
                    if (STD_mStick[i] <= 0) {
                        STD_mStick[i] = 1;
                    }
                } else {
                    if (STD_mStick[i] > 0) {
                        STD_mStick[i] = -1;
                    }
                }
            }
        }
        /// <summary>
        /// Variant of STD_scanStick in which bit 6 (value 64) marks a press that came soon after a
        /// release. Held counts rise to 63, or to 127 for marked presses. A release negates the
        /// count, and negative counts fall until -64 or -128 and then become 0. A press while the
        /// counter is between -1 and -5 starts at 65 instead of 1: -3 and pressed gives 65, while
        /// -8 and pressed gives 1.
        /// </summary>
        protected void STD_scanStick2() {
            int i;
            for (i = 0; i < STICK_MAX; i++) {
                if (STD_mStick[i] > 0 && (STD_mStick[i] & 63) < 63) {
                    STD_mStick[i]++;
                } else if (STD_mStick[i] < 0) {
                    if (STD_mStick[i] == -64 || STD_mStick[i] == -128) {
                        STD_mStick[i] = 0;
                    } else {
                        STD_mStick[i]--;
                    }
                }
            }
            STD_scanMatrix();
            // 先行入力受付
            for (i = 0; i < STICK_MAX; i++) {
                if ((STD_mMatrix & (1 << i)) != 0) {
                    if (STD_mStick[i] < 0 && STD_mStick[i] > -6) {
                        STD_mStick[i] = 65;
                    } else if (STD_mStick[i] <= 0) {
                        STD_mStick[i] = 1;
                    }
                } else {
                    if (STD_mStick[i] > 0) {
                        STD_mStick[i] = (sbyte)(-STD_mStick[i]);
                    }
                }
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Splits a zero-terminated text in place into cnt fields at commas, CR, LF and zero bytes,
        /// storing each field's start in dst. Every delimiter after a field is overwritten with 0,
        /// which terminates that field. A run of delimiters is consumed together, so "a,,b" yields
        /// "a" and "b" with no empty field.
        /// </summary>
        protected unsafe static void STR_Split(sbyte** dst, sbyte* src, byte cnt) {
            byte i;
            for (i = 0; i < cnt; i++) {
                dst[i] = src;
                while (*src != 0 && *src != ',' && *src != '\r' && *src != '\n') {
                    src++;
                }
                while (*src == 0 || *src == ',' || *src == '\r' || *src == '\n') {
                    *src = 0;
                    src++;
                }
            }
        }
        /// <summary>
        /// Counts the bytes before the first zero; an array with no zero byte throws
        /// IndexOutOfRangeException.
        /// </summary>
        protected static int STR_strlen(byte[] s) {
            int p;
            for (p = 0; s[p] != 0; p++) {
                ;
            }
            return p;
        }
        protected unsafe static int STR_strlen(sbyte* s) {
            int p;
            for (p = 0; (*s++) != 0; p++) {
                ;
            }
            return p;
        }
        protected unsafe static int STR_strlen(byte* s) {
            int p;
            for (p = 0; (*s++) != 0; p++) {
                ;
            }
            return p;
        }
        /// <summary>
        /// Creates len text items from 6-byte records at axyi and records them in TXT_mList from
        /// index 0, replacing earlier bookkeeping. Each record holds an attribute byte (bit 0
        /// visible, the remaining bits the kind), cell x, cell y, a kind-dependent value, and two
        /// colors converted by ToARGB8888D8. The kind-dependent value is an index into rs for text
        /// kinds and is passed straight to PriUshortZ for number kinds. Even kinds create a Label
        /// and odd kinds a PriUshortZ, which TXT_setMXY relies on when casting.
        /// </summary>
        protected unsafe void TXT_addAXYI(byte* axyi, byte len, sbyte** rs) {
            int c;
            string s;
            Label l;
            PriUshortZ p;
            int i;
            int zofs;
            string mes;

            TXT_mLen = len;
            for (i = 0; i < len; i++) {
                int ofs = i << 2;
                TXT_mList[ofs + 0] = axyi[0];
                TXT_mList[ofs + 1] = axyi[1];
                TXT_mList[ofs + 2] = axyi[2];
                // The draw-list index is stored as a byte, so items must sit below index 256 in
                // PrimitiveEx.sDrawList for the TXT_set calls to find them again.
                TXT_mList[ofs + 3] = (byte)PrimitiveEx.sDrawList.Count;
                c = axyi[0] >> 1;
                // 表示設定
                bool vis = ((axyi[0] & 1) != 0) && ((WND_mList[TXT_mWnd[i] * 8] & 1) != 0) ? true : false;
                switch (c) {
                    case 0:
                    case 2: // Label 標準文字
                    case 4:
                        s = "";
                        // Kind 2 turns each byte of the zero-terminated string directly into a
                        // char; kinds 0 and 4 map each byte through STR_ANK.
                        for (zofs = 0; ((byte*)rs[axyi[3]])[zofs] != 0; zofs++) {
                            if (c == 2) {
                                s += (char)(((byte*)rs[axyi[3]])[zofs]);
                            } else {
                                s += STR_ANK[((byte*)rs[axyi[3]])[zofs]];
                            }
                        }
                        l = new Label(axyi[1] * TXT_MW, axyi[2] * TXT_MH, s, 8f, ToARGB8888D8(axyi[4]), ToARGB8888D8(axyi[5]));

                        l.mVisible = vis;
                        PrimitiveEx.AddList(l);
                        break;
                    case 1: // Label ushort
                    case 3:
                    case 5:
                        p = new PriUshortZ(axyi[1] * TXT_MW, axyi[2] * TXT_MH, axyi[3], 8f, ToARGB8888D8(axyi[4]), ToARGB8888D8(axyi[5]), c != 3 ? true : false);
                        p.mVisible = vis;
                        PrimitiveEx.AddList(p);
                        break;
                    case 6: // Label 拡張文字
                        // Kinds 6, 8 and 10 decode the zero-terminated string as Shift_JIS and
                        // differ only in the two size arguments.
                        mes = Encoding.GetEncoding("Shift_JIS").GetString((byte*)rs[axyi[3]], STR_strlen(rs[axyi[3]]));
                        l = new Label(axyi[1] * TXT_MW, axyi[2] * TXT_MH, mes, 8f, 16f, ToARGB8888D8(axyi[4]), ToARGB8888D8(axyi[5]));
                        l.mVisible = vis;
                        PrimitiveEx.AddList(l);
                        break;
                    case 7: // Label ushort 8x16
                    case 9:
                        p = new PriUshortZ(axyi[1] * TXT_MW, axyi[2] * TXT_MH, axyi[3], 16f, ToARGB8888D8(axyi[4]), ToARGB8888D8(axyi[5]), false);
                        p.mVisible = vis;
                        PrimitiveEx.AddList(p);
                        break;
                    case 8: // Label 拡張文字 8x16
                        mes = Encoding.GetEncoding("Shift_JIS").GetString((byte*)rs[axyi[3]], STR_strlen(rs[axyi[3]]));
                        l = new Label(axyi[1] * TXT_MW, axyi[2] * TXT_MH, mes, 12f, 16f, ToARGB8888D8(axyi[4]), ToARGB8888D8(axyi[5]));
                        l.mVisible = vis;
                        PrimitiveEx.AddList(l);
                        break;
                    case 10: // Label 拡張文字 16x16
                        mes = Encoding.GetEncoding("Shift_JIS").GetString((byte*)rs[axyi[3]], STR_strlen(rs[axyi[3]]));
                        l = new Label(axyi[1] * TXT_MW, axyi[2] * TXT_MH, mes, 16f, 16f, ToARGB8888D8(axyi[4]), ToARGB8888D8(axyi[5]));
                        l.mVisible = vis;
                        PrimitiveEx.AddList(l);
                        break;
                    case 11: // Label ushort 縦4桁はみ出し非表示の場合0埋め 標準文字
                        p = new PriUshortZ(axyi[1] * TXT_MW, axyi[2] * TXT_MH, axyi[3], 12f, 16f, ToARGB8888D8(axyi[4]), ToARGB8888D8(axyi[5]), true);
                        p.mVisible = vis;
                        PrimitiveEx.AddList(p);
                        break;
                }
                // Positions the item relative to its window right away, then moves on to the next
                // 6-byte record.
                TXT_renew((byte)i);
                axyi += 6;
            }
        }
        protected void TXT_init() {
            ;
        }
        /// <summary>
        /// Places item idx at its stored cell position plus its window's computed offset, taken
        /// from bytes 6 and 7 of the window record. An item at (2, 1) in a window placed at (10, 5)
        /// goes to cell (12, 6), which TXT_setMXY turns into pixels (48, 24).
        /// </summary>
        protected void TXT_renew(byte idx) {
            int wndIdx;
            int ofs = idx * 4;

            wndIdx = TXT_mWnd[idx] << 3;

            TXT_setMXY(idx, (byte)(TXT_mList[ofs + 1] + WND_mList[wndIdx + 6]), (byte)(TXT_mList[ofs + 2] + WND_mList[wndIdx + 7]));
        }
        protected void TXT_renew() {
            int i;
            for (i = 0; i < TXT_mLen; i++) {
                TXT_renew((byte)i);
            }
        }
        /// <summary>
        /// Reads four bytes at val as a uint and hands them to the item's setBCD; idx must be a
        /// number item, or the cast throws.
        /// </summary>
        protected unsafe void TXT_setBCD(byte idx, void* val) {
            ((PriUshortZ)PrimitiveEx.sDrawList[TXT_mList[idx * 4 + 3]]).setBCD(*(uint*)val);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Bit 0 of the kind separates number items from text items, matching the choice made in
        /// TXT_addAXYI; the cell position is converted to pixels.
        /// </summary>
        protected void TXT_setMXY(byte idx, byte mx, byte my) {
            int c = TXT_mList[idx * 4] >> 1;
            if ((c & 1) != 0) { // ushortの場合
                ((PriUshortZ)PrimitiveEx.sDrawList[TXT_mList[idx * 4 + 3]]).setPXY(mx * TXT_MW, my * TXT_MH);
            } else {
                ((Label)PrimitiveEx.sDrawList[TXT_mList[idx * 4 + 3]]).setPXY(mx * TXT_MW, my * TXT_MH);
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// idx must be a number item, or the cast throws.
        /// </summary>
        protected void TXT_setUshort(byte idx, UInt16 val) {
            ((PriUshortZ)PrimitiveEx.sDrawList[TXT_mList[idx * 4 + 3]]).setVal(val);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Sets visibility directly, without checking the window's type bit as TXT_addAXYI does.
        /// </summary>
        protected void TXT_setVisible(byte idx, Byte val) {
            PrimitiveEx.sDrawList[TXT_mList[idx * 4 + 3]].mVisible = (val != 0 ? true : false);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Applies TXT_setVisible to cnt consecutive items starting at idx.
        /// </summary>
        protected void TXT_setVisibleR(byte idx, byte val, int cnt) {
            while (cnt-- > 0) {
                TXT_setVisible((byte)(idx++), val);
            }
        }
        /// <summary>
        /// Blends palette entries clr &amp; 15 and clr &gt;&gt; 4 by adding their 4-bit channels
        /// (0..30) and scaling to 0..255. Two channels of 15 give 30*255/30 = 255, and 15 with 0
        /// gives 127. The result is packed as alpha, red, green and blue from the high byte down.
        /// </summary>
        protected static uint V8_MSXtoARGB8888(byte clr) {
            ushort sclr_0, sclr_1;
            byte r, g, b, a;
            sclr_1 = V8_sMSXColor[clr & 15];
            sclr_0 = V8_sMSXColor[clr >> 4];
            r = (byte)(((sclr_1 >> 12) + (sclr_0 >> 12)) * 255 / 30);
            g = (byte)((((sclr_1 >> 8) & 15) + ((sclr_0 >> 8) & 15)) * 255 / 30);
            b = (byte)((((sclr_1 >> 4) & 15) + ((sclr_0 >> 4) & 15)) * 255 / 30);
            a = (byte)(((sclr_1 & 15) + (sclr_0 & 15)) * 255 / 30);
            return ((uint)a << 24) + ((uint)r << 16) + ((uint)g << 8) + (uint)b;
        }
        /// <summary>
        /// Mixes the same two palette entries as V8_MSXtoARGB8888, but as floats with the sum
        /// divided by 31.0, so a channel ranges from 0 to 30/31 (about 0.968); the color is then
        /// added once per vertex.
        /// </summary>
        protected void V8_addClr(byte clr, int length) {
            ushort sclr_0, sclr_1;
            float r, g, b, a;
            sclr_1 = V8_sMSXColor[clr & 15];
            sclr_0 = V8_sMSXColor[clr >> 4];
            r = (float)((((sclr_1 >> 12) + (sclr_0 >> 12)) / 31.0));
            g = (float)(((((sclr_1 >> 8) & 15) + ((sclr_0 >> 8) & 15)) / 31.0));
            b = (float)((((sclr_1 >> 4) & 15) + ((sclr_0 >> 4) & 15)) / 31.0);
            a = (float)(((sclr_1 & 15) + (sclr_0 & 15)) / 31.0);
            V8_addClrRGBA(r, g, b, a, length);
        }
        /// <summary>
        /// Appends length copies of the color, one per vertex the caller adds; length must equal
        /// that vertex count, or colors and positions fall out of step.
        /// </summary>
        protected void V8_addClrRGBA(float r, float g, float b, float a, int length) {
            while (length-- != 0) {
                this.V8_mClr.Add(r);
                this.V8_mClr.Add(g);
                this.V8_mClr.Add(b);
                this.V8_mClr.Add(a);
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Submits the whole batch, colors as 4 floats and positions as 2 floats per vertex, with
        /// the index list drawn as triangles, then clears the lists for the next frame. An empty
        /// batch returns at once. Indices are ushort, so one batch can address at most 65536
        /// vertices.
        /// </summary>
        protected unsafe void V8_draw() {
            if (V8_mClr.Count == 0) {
                GC.KeepAlive(this);
                return;
            }
            //color
            GL.bindBuffer(GL.ARRAY_BUFFER, V8_mBufClr);
            GL.bufferData(GL.ARRAY_BUFFER, V8_mClr.ToArray(), GL.STATIC_DRAW);
            GL.vertexAttribPointer(GL.getAttribLocation(GLL.sProg, "color"), 4, GL.FLOAT, 0, 0, 0);
            //position
            GL.bindBuffer(GL.ARRAY_BUFFER, V8_mBufPos);
            GL.bufferData(GL.ARRAY_BUFFER, V8_mPos.ToArray(), GL.STATIC_DRAW);
            GL.vertexAttribPointer(GL.getAttribLocation(GLL.sProg, "position"), 2, GL.FLOAT, 0, 0, 0);
            //index
            GL.bindBuffer(GL.ELEMENT_ARRAY_BUFFER, V8_mBufInd);
            GL.bufferData(GL.ELEMENT_ARRAY_BUFFER, V8_mInd.ToArray(), GL.STATIC_DRAW);
            GL.drawElements(GL.TRIANGLES, V8_mInd.Count, GL.UNSIGNED_SHORT, 0);
            V8_mClr.Clear();
            V8_mPos.Clear();
            V8_mInd.Clear();
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Fills a circle whose bounding square starts at (x, y) with side dia. It moves to the
        /// center, uses half of dia as the radius, adds the center plus 16 rim points from
        /// V8_sCircle, and fans 16 triangles out from the center. The last triangle joins rim point
        /// 16 back to rim point 1: with base j it is (j, j+16, j+1).
        /// </summary>
        protected void V8_fillCircle(float x, float y, float dia, byte clr) {
            int i, j;

            dia /= 2;
            x += dia;
            y += dia;

            V8_addClr(clr, 17);
            // 頂点リストの設定(Position)
            j = this.V8_mPos.Count >> 1;
            for (i = 0; i <= 16; i++) {
                this.V8_mPos.Add(x + V8_sCircle[i << 1] * dia);
                this.V8_mPos.Add(y + V8_sCircle[(i << 1) | 1] * dia);
            }
            // 頂点リストの設定(Index)
            for (i = 0; i < 16; i++) {
                ushort n = (ushort)(i + 2);
                if (i == 15) {
                    n = 1;
                }
                this.V8_mInd.Add((ushort)(j));
                this.V8_mInd.Add((ushort)(j + i + 1));
                this.V8_mInd.Add((ushort)(j + n));
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Adds corners (x, y), (x+width, y), (x, y+height) and (x+width, y+height) as j+0..3 and
        /// splits the rectangle into triangles (0, 2, 1) and (1, 2, 3).
        /// </summary>
        protected void V8_fillRect(float x, float y, float width, float height, byte clr) {
            V8_addClr(clr, 4);
            // 頂点リストの設定(Position)
            int j = this.V8_mPos.Count >> 1;
            this.V8_mPos.Add(x);
            this.V8_mPos.Add(y);
            this.V8_mPos.Add(x + width);
            this.V8_mPos.Add(y);
            this.V8_mPos.Add(x);
            this.V8_mPos.Add(y + height);
            this.V8_mPos.Add(x + width);
            this.V8_mPos.Add(y + height);
            // 頂点リストの設定(Index)
            V8_mInd.Add((ushort)(j));
            V8_mInd.Add((ushort)(j + 2));
            V8_mInd.Add((ushort)(j + 1));
            V8_mInd.Add((ushort)(j + 1));
            V8_mInd.Add((ushort)(j + 2));
            V8_mInd.Add((ushort)(j + 3));
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Adds pos as (x, y) pairs scaled by mag and offset by (x, y), each with its own
        /// consecutive index, so every three points form one triangle when V8_draw runs; all of
        /// them share one color.
        /// </summary>
        protected void V8_fillTrianglesRGBA(float x, float y, float mag, float[] pos, float r, float g, float b, float a) {
            int i, j;
            int cnt = pos.Length / 2;
            V8_addClrRGBA(r, g, b, a, cnt);
            // 頂点リストの設定(Position, Index)
            j = this.V8_mPos.Count >> 1;
            for (i = 0; i < cnt; i++) {
                this.V8_mPos.Add(x + pos[i << 1] * mag);
                this.V8_mPos.Add(y + pos[(i << 1) | 1] * mag);
                this.V8_mInd.Add((ushort)(j++));
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Creates the three buffers that V8_draw fills; this must run before the first draw.
        /// </summary>
        protected void V8_init() {
            V8_mBufClr = GL.createBuffer();
            V8_mBufPos = GL.createBuffer();
            V8_mBufInd = GL.createBuffer();
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Stores a window record in the next free slot and returns its index, which text items
        /// refer to through TXT_mWnd. A window with zero width or height keeps its record but gets
        /// no rectangle and is skipped by WND_resize. Otherwise the rectangle's visibility follows
        /// type bit 0, and WND_resize positions it before it joins the draw list.
        /// </summary>
        protected byte WND_add(byte typ, byte x, byte y, byte w, byte h, byte clr) {
            WND_mList[WND_mCnt * 8] = typ;
            WND_mList[WND_mCnt * 8 + 1] = x;
            WND_mList[WND_mCnt * 8 + 2] = y;
            WND_mList[WND_mCnt * 8 + 3] = w;
            WND_mList[WND_mCnt * 8 + 4] = h;
            WND_mList[WND_mCnt * 8 + 5] = clr;
            if (w > 0 && h > 0) {
                WND_mRect[WND_mCnt] = new Rect(x * TXT_MW, y * TXT_MH, w * TXT_MW, h * TXT_MH, ToARGB8888D8(clr));
                WND_mRect[WND_mCnt].mVisible = ((typ & 1) != 0 ? true : false);
                WND_resize(WND_mCnt);
                PrimitiveEx.AddList(WND_mRect[WND_mCnt]);
            }
            return WND_mCnt++;
        }
        /// <summary>
        /// Sets the layout area in cells, places every window again, then every text item; windows
        /// go first because TXT_renew reads the offsets they compute.
        /// </summary>
        protected void WND_resize(int width, int height) {
            WND_mWidth = width;
            WND_mHeight = height;
            int i;
            for (i = 0; i < WND_mCnt; i++) {
                WND_resize(i);
            }
            TXT_renew();
        }
        /// <summary>
        /// Computes the window's placed position into bytes 6 and 7 of its record and moves its
        /// rectangle there in pixels. The layout comes from type &gt;&gt; 1: if its low two bits
        /// are 1 the window is right-aligned (x = area width - window width), layout 10 centers on
        /// both axes, and otherwise the stored x and y are used. With the default 60×45 area, a
        /// 20×15 window is right-aligned at x 40 or centered at (20, 15).
        /// </summary>
        protected void WND_resize(int idx) {

            int ofs = idx << 3;

            // Zero-size windows have no rectangle to move, so bytes 6 and 7 keep their previous
            // values.
            if (WND_mList[ofs + 3] == 0 || WND_mList[ofs+4]==0)
                return;

            int typ = WND_mList[ofs] >> 1;
            WND_mList[ofs + 6] = WND_mList[ofs + 1];
            WND_mList[ofs + 7] = WND_mList[ofs + 2];

            switch (typ & 3) {
                case 1: WND_mList[ofs + 6] = (byte)(WND_mWidth - WND_mList[ofs + 3]); break;
            }
            switch (typ) {
                case 10:
                    WND_mList[ofs + 6] = (byte)((WND_mWidth - WND_mList[ofs + 3]) >> 1);
                    WND_mList[ofs + 7] = (byte)((WND_mHeight - WND_mList[ofs + 4]) >> 1);
                    break;
            }

            WND_mRect[idx].setPXY(WND_mList[ofs + 6] * TXT_MW, WND_mList[ofs + 7] * TXT_MH);
            GC.KeepAlive(this);
        }
    }
}
