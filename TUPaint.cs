/*
 * A one-window pixel editor. The image is kept in mPixels as row-major ABGR words, with red in the
 * low byte. Every edit writes that array and then uploads it whole to mTexture, which OnPaint
 * draws, scaled by Mag, over a checkerboard canvas. A left press goes first to the overlay
 * buttons, the palette and the sliders, and reaches the active tool (pen stroke or flood fill)
 * only when it hits none of them; right-drag pans and the wheel scrolls or zooms. Each finished
 * edit is copied by push() into a ring of 100 undo buffers, which pop() and redo() step through.
 * When the image is replaced (new, open, paste), the texture, the undo ring and the canvas are
 * rebuilt, because all three are sized from mWidth and mHeight.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using IxtaDor;
using static IxtaDor.GU;
using static IxtaDor.GX;
using FontStyle = System.Drawing.FontStyle; using Label = System.Windows.Forms.Label; using TextBox = System.Windows.Forms.TextBox; using Button = System.Windows.Forms.Button;

#pragma warning disable 0414

/**
 * TU-Paint
 */
partial class TUPaint : Form {

    /// <summary>
    /// -1 means no slider is held. onMouseDown sets it when a press lands on a slider's part 3, and
    /// onMouseUp clears it, so a drag keeps adjusting only that one slider.
    /// </summary>
    public static int sTIndex = -1; // 掴んだスライダーの添え字
    
    /// <summary>
    /// Pixel-sized fonts: A and B draw the two labels on each function button, and C is used in the
    /// new-image window.
    /// </summary>
    static Font sFontA = new Font("Meiryo", 26, FontStyle.Bold, GraphicsUnit.Pixel);
    static Font sFontB = new Font("Meiryo", 14, FontStyle.Bold, GraphicsUnit.Pixel);
    static Font sFontC = new Font("Meiryo", 22, FontStyle.Regular, GraphicsUnit.Pixel);

    /// <summary>
    /// Side length in pixels of every button and swatch texture; the palette row and the label
    /// placement are computed from it.
    /// </summary>
    const int BTNSIZE = 64;
    const int MG = 1;

    /// <summary>
    /// Ring of 100 snapshots, each reallocated by createUndo to mWidth*mHeight words. Snapshot n
    /// lives in slot n % 100, so the 101st push overwrites the first.
    /// </summary>
    uint[][] mUndo = new uint[100][]; // アンドゥ
    uint[] mPixels;         // ピクセルデータ
    int mX;                 // カーソルの位置 (ピクセル単位)
    int mY;                 // カーソルの位置 (ピクセル単位)
    /// <summary>
    /// Number of the snapshot that matches mPixels now, while mUMax is the newest snapshot redo can
    /// reach. Both are -1 right after createUndo, so the next push becomes snapshot 0.
    /// </summary>
    int mUIdx = -1;         // UI++ アンドゥ使用済みカウンタ
    int mUMax = -1;         // UMAX アンドゥ有効数カウンタ
    Texture mTexture;       // テクスチャ

    bool mAction = false;   // 操作アクション
    /// <summary>
    /// Exponent fed to Mag: 1 is actual size, each step up doubles, and 0 is half; see Mag for
    /// values at or below 0.
    /// </summary>
    int mZoom = 1;          // ２のzoom倍

    Primitive mBtnFB;    // [F]ボタンのバー

    List<Primitive> mBtnF = new List<Primitive>();   // 機能ボタンF
    List<BtnP> mBtnP = new List<BtnP>();             // カラーボタンP
    List<Slider> mSlider = new List<Slider>();       // スライダーR-G-B-A
    List<List<Primitive>> mBtnS = new List<List<Primitive>>(); // サブボタン
    Primitive mStatus;      // ステータス行
    static string sStaCmd = ""; // mStatusをクリアするまで表示される

        // 機能 ０１２３４ 筆 筆 筆 筆 塗
        static string[] sFunc = new string[] { "筆１", "筆２", "筆４", "筆８", "塗潰" };
    /// <summary>
    /// Also serves as the index into mBtnF and mBtnS. Clicking the open menu's own button sets it
    /// back to -1.
    /// </summary>
    int mMenu = -1;         // メニュー -1:off 0:道具 1:編集 2:表示 3:機能

    int mFunc;              // 機能 0:筆 1:塗潰
    int mWeight;            // 筆の太さ

    int mLeft = 100;        // キャンバスの座標
    int mTop = 50;
    int mWidth = 256;       // サイズ
    int mHeight = 256;

    Primitive mCanvas;      // キャンバス

    /// <summary>
    /// Byte layout is red in bits 0-7, green 8-15, blue 16-23 and alpha 24-31, as both the status
    /// row and the color dialog code read it.
    /// </summary>
    uint mABGR = 0xffFFffFF;    // 現在の色

    /// <summary>
    /// Set by any move made with a button held after a press, so onMouseUp can tell a right click
    /// (eyedropper) from a right drag (pan).
    /// </summary>
    bool mDrag;             // ドラック中
    bool mMouseDown;
    /// <summary>
    /// Previous mouse event, used as the origin of each right-drag pan delta.
    /// </summary>
    MouseEventArgs mMove;   // 前のマウス位置
    /// <summary>
    /// Set by push whenever the new snapshot is not the first in the ring, and cleared after a
    /// save; renewText shows it as (更新) in the title.
    /// </summary>
    bool mRenew = false;    // 更新フラグ
    string mFileName = null; // ファイル名

    /// <summary>
    /// Null when the ini file could not be read, which turns off both restoring the window
    /// placement at start and saving it on close.
    /// </summary>
    IniFile mIni;           // dalleza.ini

    /// <summary>
    /// Tracked from KeyDown and KeyUp of the Ctrl and Shift keys themselves. The shortcuts and
    /// Ctrl+wheel zoom test these flags rather than the modifier state carried by each event.
    /// </summary>
    static bool sControlKey;
    static bool sShiftKey;

    static Form sNew;       // 新規作成

    /**
     *
     */
    public TUPaint(string[] args) {

        // Setup order matters. The pixel buffer must exist before createUndo and push copy it, the
        // texture and canvas must exist before OnPaint draws them, and the mouse and close
        // handlers are attached only once everything they touch has been built. A failed ini read
        // is only logged.
        Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);

        // dalleza.ini
        try {
            mIni = new IniFile(System.IO.File.ReadAllText(UT.ExecutableDirectory() + "\\dalleza.ini"));
        }
        catch (Exception e) {
            Console.WriteLine(e);
            Console.WriteLine("dalleza.ini ファイルを読み込めませんでした。");
        }

        // 
        this.SetStyle(ControlStyles.Opaque, true);
        GX.Init(this, 640, 480, 1.0f, 0);
        GU.ClearColor(0xffDDCCBB);
        GX.FontSize = 24.0f;

        //
        if (mIni != null) {
            // Setting ClientSize here raises OnSizeChanged while mStatus is still null and mBtnP
            // is still empty; renewStatus and renewBtnP both tolerate that state.
            if (mIni.isKey("Paint.Window", "Size")) {
                int[] v = mIni.getInt32Array("Paint.Window", "Size");
                ClientSize = new Size(v[0], v[1]);
            }

            if (mIni.isKey("Paint.Window", "Location")) {
                int[] v = mIni.getInt32Array("Paint.Window", "Location");
                StartPosition = FormStartPosition.Manual;
                Location = new Point(v[0], v[1]);
            }

            if (mIni.isKey("Paint.Window", "Maximized")) {
                if (mIni.getBoolean("Paint.Window", "Maximized")) {
                    WindowState = FormWindowState.Maximized;
                }
            }
        }

        // args
        if (args.Length > 1) {
            // args[1] is taken as the image to open, so at least two arguments are needed. load()
            // sets mWidth, mHeight and mPixels from that file and fits the zoom.
            mFileName = args[1];
            load();
        }
        else {
            // With no file the image is 256x256 of all-zero words, so every pixel has alpha 0.
            mPixels = new uint[mWidth * mHeight];
        }

        // createUndo resets the indices to -1, so this push stores the starting image as snapshot
        // 0 and leaves mRenew false.
        createUndo();
        push();
        createTexture();

        // 機能ボタン
        mBtnFB = Primitive.CreateRect(RECT_TF, 0, 0, 0, 296, 80, 0xAA000000);
        // The four main buttons sit 64 pixels apart along the top. Their order is the mMenu number
        // 0-3, and it also selects the matching mBtnS list.
        mBtnF.Add(createBtnF(  1, 1, "道具", "Tool"));
        mBtnF.Add(createBtnF( 65, 1, "編集", "Edit"));
        mBtnF.Add(createBtnF(129, 1, "表示", "View"));
        mBtnF.Add(createBtnF(193, 1, "機能", "Func"));

        // ボタンf
        mBtnS.Add(new List<Primitive>());
        mBtnS.Add(new List<Primitive>());
        mBtnS.Add(new List<Primitive>());
        mBtnS.Add(new List<Primitive>());
        // Each sub-menu stacks its buttons downward, 64 pixels apart, under its own main button.
        // The tool buttons' order 0-4 must match the indices setFunc handles.
        mBtnS[0].Add(createBtnF(  1,  65, sFunc[0], "Pen1"));
        mBtnS[0].Add(createBtnF(  1, 129, sFunc[1], "Pen2"));
        mBtnS[0].Add(createBtnF(  1, 193, sFunc[2], "Pen4"));
        mBtnS[0].Add(createBtnF(  1, 257, sFunc[3], "Pen8"));
        mBtnS[0].Add(createBtnF(  1, 321, sFunc[4], "Fill"));
        mBtnS[1].Add(createBtnF( 65,  65, "貼付", "Paste"));
        mBtnS[1].Add(createBtnF( 65, 129, "色", "Color"));
        mBtnS[2].Add(createBtnF(129,  65, "縮小", "Zoom -"));
        mBtnS[2].Add(createBtnF(129, 129, "拡大", "Zoom +"));
        mBtnS[3].Add(createBtnF(193,  65, "新規", "New"));
        mBtnS[3].Add(createBtnF(193, 129, "読込", "Load"));
        mBtnS[3].Add(createBtnF(193, 193, "保存", "Save"));

        // カラーボタンP
        mBtnP.Add(new BtnP(0xFF000000));
        mBtnP.Add(new BtnP(0xFF0000FF));
        mBtnP.Add(new BtnP(0xFF00FF00));
        mBtnP.Add(new BtnP(0xFFFF0000));
        mBtnP.Add(new BtnP(0xffFFffFF));

        // スライダー
        mSlider.Add(new Slider("Ｒ",   0, 128, 360, 0xff0000FF, BTNSIZE));
        mSlider.Add(new Slider("Ｇ",   0, 192, 360, 0xff00FF00, BTNSIZE));
        mSlider.Add(new Slider("Ｂ",   0, 256, 360, 0xffFF0000, BTNSIZE));
        mSlider.Add(new Slider("Ａ",   0, 320, 360, 0xff888888, BTNSIZE));

        // ステータス行
        mStatus = Primitive.CreateRect(RECT_TF, 0, ClientSize.Height - 24, 0, 640, 24, 0xAA000000);

        // Besides mWeight becoming 2, sStaCmd is set, so the status row shows this tool's name.
        setFunc(1); // set 筆2
        renewBtnP();
        renewStatus();
        renewText();
        // Runs last so that it sees the final client size and image size; it also builds the
        // checker canvas for the resulting zoom.
        renewZoom();

        MouseDown += onMouseDown;
        MouseMove += onMouseMove;
        MouseUp += onMouseUp;
        MouseWheel += onMouseWheel;
        Closing += onClosing;
        FormClosed += onFormClosed;
    }

    /***
     * 表示倍率 mZoom 0:0.5 1:1.0 2:2.0 ...
     */
    public float Mag {
        // A positive mZoom gives 2^mZoom/2, so 1→1, 2→2 and 3→4. Zero and below give 1/(2-mZoom),
        // so 0→0.5, -1→1/3 and -2→0.25.
        get {
            if (mZoom > 0) {
                return (float)(Math.Pow(2, mZoom) / 2);
            }
            return 1.0f / (2 - mZoom);
        }
    }

    /// <summary>
    /// Shortcuts: Ctrl+Z undoes, Ctrl+Y redoes, and both Ctrl+V and Shift+Insert paste. The flags
    /// are set here from the modifier key's own press and cleared in OnKeyUp.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e) {
        if (e.KeyCode == Keys.ControlKey) sControlKey = true;
        if (e.KeyCode == Keys.ShiftKey) sShiftKey = true;
        if (sControlKey) {
            if (e.KeyCode == Keys.V) paste();  // Ctrl ＋ V
            if (e.KeyCode == Keys.Y) redo();   // Ctrl ＋ Y
            if (e.KeyCode == Keys.Z) pop();    // Ctrl ＋ Z
        }
        if (sShiftKey) {
            if (e.KeyCode == Keys.Insert) paste();
        }
    }

    protected override void OnKeyUp(KeyEventArgs e) {
        if (e.KeyCode == Keys.ControlKey) sControlKey = false;
        if (e.KeyCode == Keys.ShiftKey) sShiftKey = false;
    }

    /// <summary>
    /// Only the bottom-anchored palette row and status row follow the new client size; the zoom and
    /// the canvas position stay as they were.
    /// </summary>
    protected override void OnSizeChanged(EventArgs e) {
        base.OnSizeChanged(e);

        renewBtnP();
        renewStatus();
        Invalidate();
    }

    /**
     * 
     */
    protected override void OnPaint(PaintEventArgs e) {

        // Drawn back to front: the checker canvas, then the image texture at the same origin
        // scaled by Mag, then the main buttons, sliders, open sub-menu, palette and status row.
        // Each text item is drawn twice, a dark copy offset by one or two pixels first, to give a
        // shadow.
        GX.Clear();

        mCanvas.draw(mLeft, mTop);

        mTexture.bind();
        GX.DrawTexture(mTexture.ID, mLeft, mTop, 0, mWidth * Mag, mHeight * Mag);

        // [ 道具 編集 表示 機能 ]
        mBtnFB.draw();
        for (int i = 0; i < mBtnF.Count; i++) {
            // The open menu's button is drawn in its own texture colors; the others are drawn with
            // the ABGR tint 0xffDDDDDD.
            if (mMenu == i) {
                mBtnF[i].draw();
            } else {
                mBtnF[i].drawABGR(0xffDDDDDD);
            }
        }

        // スライダー
        for (int i = 0; i < mSlider.Count; i++) mSlider[i].draw();

        // サブボタン
        if (mMenu >= 0) {
            List<Primitive> v = mBtnS[mMenu];
            for (int i = 0; i < v.Count; i++) {
                v[i].drawABGR(0xffEECCCC);
            }
        }

        // カラーボタン
        for (int i = 0; i < mBtnP.Count; i++) {
            mBtnP[i].draw();
        }

        // ステータス行
        mStatus.draw();

        int h = ClientSize.Height - 23;
        GX.DrawString(sStaCmd , 1, h + 1, 0, 0xff000000);
        GX.DrawString(sStaCmd , 0, h + 0, 0, 0xffFFFF00);

        // (x,y)
        if (mX >= 0 && mX < mWidth && mY >= 0 && mY < mHeight) {
            // The coordinates appear only while the cursor's image position (mX,mY) lies inside
            // the image.
            GX.DrawASCII("(" + mX + "," + mY + ")", 49, h + 1, 0, 0xff000000);
            GX.DrawASCII("(" + mX + "," + mY + ")", 48, h + 0, 0, 0xffFFFFFF);
        }

        // colors R=? G=? B=? A=?
        GU.FillRectZ(ClientSize.Width - 144, h + 2, 0, 20, 20, mABGR);

        // Hex value of each channel, red from the low byte first. Each shadow uses its channel's
        // color (ABGR 0xff0000ff is red), and alpha's shadow is black.
        GX.DrawASCII((mABGR & 0xff).ToString("X2"), ClientSize.Width - 118, h + 2, 0, 0xff0000ff);
        GX.DrawASCII((mABGR & 0xff).ToString("X2"), ClientSize.Width - 120, h + 0, 0, 0xffFFFFFF);
        GX.DrawASCII(((mABGR >> 8) & 0xff).ToString("X2"), ClientSize.Width - 88, h + 2, 0, 0xff00ff00);
        GX.DrawASCII(((mABGR >> 8) & 0xff).ToString("X2"), ClientSize.Width - 90, h + 0, 0, 0xffFFFFFF);
        GX.DrawASCII(((mABGR >> 16) & 0xff).ToString("X2"), ClientSize.Width - 58, h + 2, 0, 0xffff0000);
        GX.DrawASCII(((mABGR >> 16) & 0xff).ToString("X2"), ClientSize.Width - 60, h + 0, 0, 0xffFFFFFF);
        GX.DrawASCII(((mABGR >> 24) & 0xff).ToString("X2"), ClientSize.Width - 28, h + 2, 0, 0xff000000);
        GX.DrawASCII(((mABGR >> 24) & 0xff).ToString("X2"), ClientSize.Width - 30, h + 0, 0, 0xffFFFFFF);

        GL.SwapBuffers();
    }

    /// <summary>
    /// 機能ボタンを作る
    /// </summary>
    /// <param name="x">X座標</param>
    /// <param name="y">Y座標</param>
    /// <param name="s1">文字列 日本語</param>
    /// <param name="s2">文字列 英語</param>
    Primitive createBtnF(float x, float y, string s1, string s2) {
        // Each button owns a 64x64 texture holding the first label in the large font 4 pixels from
        // the top and the second label in the small font 4 pixels above the bottom, both centered.
        // For example, a 40-pixel-wide label starts at x = (64-40)/2 = 12.
        Primitive p = Primitive.CreateRect(RECT_T, x, y, 0, BTNSIZE, BTNSIZE);
        p.mTexture = Texture.Create(GL.RGBA, BTNSIZE, BTNSIZE, GL.RGBA, GL.UNSIGNED_BYTE);
        p.mTexture.bind();
        Bitmap b1 = PF.GetBitmap(s1, sFontA);
        Bitmap b2 = PF.GetBitmap(s2, sFontB);
        p.mTexture.texSubImage2D((BTNSIZE - b1.Width) / 2, 4, b1);
        p.mTexture.texSubImage2D((BTNSIZE - b2.Width) / 2, BTNSIZE - b2.Height - 4, b2);
        return p;
    }

    /// <summary>
    /// カラーボタンを作る
    /// </summary>
    /// <param name="abgr">色</param>
    public static Primitive CreateBtnP(uint abgr) {
        // Builds a solid swatch: ConvertAll maps each of the 4096 zero entries to abgr, and the
        // result fills all 64*64 texels.
        Primitive p = Primitive.CreateRect(RECT_T, 0, 0, 0, BTNSIZE, BTNSIZE);
        p.mTexture = Texture.Create(GL.RGBA, BTNSIZE, BTNSIZE, GL.RGBA, GL.UNSIGNED_BYTE);
        p.mTexture.bind();
        p.mTexture.texSubImage2D(0, 0, BTNSIZE, BTNSIZE, Array.ConvertAll(new uint[BTNSIZE * BTNSIZE], c => abgr));
        return p;
    }

    /// <summary>
    /// Builds the checkerboard backdrop at the displayed image size, mWidth*Mag by mHeight*Mag. One
    /// eighth of each displayed dimension, rounded up, goes to UT.Digit2, the result is used as a
    /// power-of-two shift, and the texture side is capped at 16 texels.
    /// </summary>
    void createCanvas() {
        float w = mWidth * Mag;
        float h = mHeight * Mag;

        mCanvas = Primitive.CreateRect(RECT_T, 0, 0, 0, w, h);

        int a = (int)Math.Ceiling(w / 8);
        int b = (int)Math.Ceiling(h / 8);
        int s = 1 << UT.Digit2(a);
        int t = 1 << UT.Digit2(b);
        int u = Math.Min(16, s);
        int v = Math.Min(16, t);

        mCanvas.setRect2(SQUARE_T, 0, 0, 0, w / (u << 3), h / (v << 3));
        mCanvas.mTexture = Texture.Create(GL.RGBA, u, v, GL.BGRA_EXT, GL.UNSIGNED_BYTE);
        // Texel i is at column i%u, row i/u. Cells whose column+row is even are light grey and the
        // rest are darker. With u=4, texel 5 is (1,1) and light, while texel 6 is (2,1) and dark.
        uint[] c = new uint[u * v];
        for (int i = 0; i < c.Length; i++) {
            c[i] = ((i % u + i / u) & 1) == 0 ? 0xffCCCCCC : 0xff999999;
        }
        mCanvas.mTexture.bind();
        mCanvas.mTexture.texSubImage2D(0, 0, u, v, c);
    }

    /// <summary>
    /// Builds a fresh tool window on every call. Its two text boxes take at most four characters
    /// each, so each side can be at most 9999. Both of its buttons close it by hiding it.
    /// </summary>
    void createFormNew() {
        sNew = new Form();
        sNew.FormBorderStyle = FormBorderStyle.FixedToolWindow;
        sNew.Size = new Size(280, 170);
        sNew.Location = new Point(20, 50);
        sNew.Text = "新規作成";

        // width
        Label lab = new Label();
        lab.Font = sFontC;
        lab.Text = "幅";
        lab.Location = new Point(10, 20);
        lab.Size = new Size(28, 24);
        sNew.Controls.Add(lab);

        TextBox box1 = new TextBox();
        box1.Font = sFontC;
        box1.Location = new Point(40, 18);
        box1.MaxLength = 4;
        box1.Size = new Size(60, 16);
        sNew.Controls.Add(box1);

        // height
        lab = new Label();
        lab.Font = sFontC;
        lab.Size = new Size(80, 24);
        lab.Text = "x  高さ";
        lab.Location = new Point(110, 20);
        sNew.Controls.Add(lab);

        TextBox box2 = new TextBox();
        box2.Font = sFontC;
        box2.Location = new Point(190, 18);
        box2.MaxLength = 4;
        box2.Size = new Size(60, 16);
        sNew.Controls.Add(box2);

        // ok
        Button btn = new Button();
        btn.Font = sFontC;
        btn.Text = "決定";
        btn.Size = new Size(80, 40);
        btn.Location = new Point(30, 80);
        btn.Click += delegate(Object sender, EventArgs e) {
            sNew.Visible = false;
            int w, h;
            // Non-numeric, zero or negative input leaves the current image untouched; the window
            // has already been hidden either way.
            if (!int.TryParse(box1.Text, out w) || !int.TryParse(box2.Text, out h) || w <= 0 || h <= 0) {
                return;
            }
            // The new image is all zero words and has no name. createTexture and createUndo follow
            // the size change because both size their buffers from mWidth and mHeight. push
            // records the blank image as snapshot 0 and refreshes the title, and renewZoom fits
            // and centers the image.
            mWidth = w;
            mHeight = h;
            mPixels = new uint[w * h];
            mFileName = null;
            createTexture();
            createUndo();
            push();
            renewZoom();
            Invalidate();
        };
        btn.MouseMove += delegate(Object sender, MouseEventArgs e) {
            Console.WriteLine("MouseMove e.X=" + e.X + " e.Y=" + e.Y);
        };
        sNew.Controls.Add(btn);

        // ng
        btn = new Button();
        btn.Font = sFontC;
        btn.Text = "中止";
        btn.Size = new Size(80, 40);
        btn.Location = new Point(160, 80);
        btn.Click += delegate(Object sender, EventArgs e) {
            sNew.Visible = false;
        };
        sNew.Controls.Add(btn);
    }

    /// <summary>
    /// ピクセルデータからテクスチャを作る
    /// </summary>
    void createTexture() {
        // Allocates a texture of exactly mWidth by mHeight, uploads mPixels into it and rebuilds
        // the checker canvas, so it must run after any size change and before the next paint.
        mTexture = Texture.Create(GL.RGBA, mWidth, mHeight, GL.RGBA, GL.UNSIGNED_BYTE);
        mTexture.bind();
   
        mTexture.texSubImage2D(0, 0, mWidth, mHeight, mPixels);

        createCanvas();
    }

    /// <summary>
    /// アンドゥ用のバッファを作る
    /// </summary>
    void createUndo() {
        // Allocates 100 buffers of mWidth*mHeight words, dropping the old history, and resets both
        // indices so the next push is snapshot 0. It must follow any size change, because pop,
        // push and redo copy mPixels.Length*4 bytes into or out of these buffers.
        mUIdx = mUMax = -1;
        for (int i = 0; i < mUndo.Length; i++) {
            mUndo[i] = new uint[mWidth * mHeight];
        }
    }

    /// <summary>
    /// 機能ボタンFのインデックスを返す
    /// </summary>
    /// <param name="x">ウィンドクライアント座標</param>
    /// <param name="y">ウィンドクライアント座標</param>
    int getBtnFIndex(int x, int y) {
        // This and the other hit tests below return the first element, in list order, whose
        // rectangle contains the client point, or -1 when none does.
        for (int i = 0; i < mBtnF.Count; i++) {
            if (mBtnF[i].contains(x, y)) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// カラーボタンPのインデックスを返す
    /// </summary>
    /// <param name="x">ウィンドクライアント座標</param>
    /// <param name="y">ウィンドクライアント座標</param>
    int getBtnPIndex(int x, int y) {
        for (int i = 0; i < mBtnP.Count; i++) {
            if (mBtnP[i].Pri.contains(x, y)) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// サブボタンのインデックスを返す
    /// </summary>
    /// <param name="x">ウィンドクライアント座標</param>
    /// <param name="y">ウィンドクライアント座標</param>
    int getBtnSIndex(int x, int y) {
        // -2 means no sub-menu is open, as distinct from -1 for an open menu that was missed;
        // callers only test for >= 0.
        if (mMenu < 0) {
            return -2;
        }
        List<Primitive> v = mBtnS[mMenu];
        for (int i = 0; i < v.Count; i++) {
            if (v[i].contains(x, y)) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// スライダーのインデックスを返す
    /// </summary>
    /// <param name="x">ウィンドクライアント座標</param>
    /// <param name="y">ウィンドクライアント座標</param>
    int getBtnTIndex(int x, int y) {
        for (int i = 0; i < mSlider.Count; i++) {
            if (mSlider[i].contains(x, y)) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// 筆で線を描く
    /// </summary>
    void drawLine(MouseEventArgs e) {
        // Sets mAction so that onMouseUp pushes a single undo snapshot for the whole stroke. The
        // new point comes from the event in image coordinates, while mX,mY still hold the previous
        // point, so callers run this before setXY.
        mAction = true;

        float x2 = (e.X - mLeft) / Mag;
        float y2 = (e.Y - mTop) / Mag;

        int dx = mX - (int)x2;
        int dy = mY - (int)y2;

        // Stamps a mWeight-square tip at the new point, then i more stamps along the straight path
        // back to the previous point. i is the larger of |dx| and |dy|, so consecutive stamps are
        // at most one pixel apart. With mWeight 4, f is 1.5, so a point at x 10.0 stamps columns 8
        // to 11. If the cursor has not moved, i is 0 and only the first stamp is made.
        int i = Math.Max(Math.Abs(dx), Math.Abs(dy));
        float f = (mWeight - 1) / 2.0f;

        fillRect((int)(x2 - f), (int)(y2 - f), mWeight, mWeight, mABGR);

        for (int p = 1; p <= i; p++) {
            fillRect((int)(x2 + dx * p / (float)i - f), (int)(y2 + dy * p / (float)i - f), mWeight, mWeight, mABGR);
        }

        // The whole pixel array is uploaded after each segment so the texture matches mPixels
        // before the repaint.
        mTexture.bind();
        mTexture.texSubImage2D(0, 0, mWidth, mHeight, mPixels);
        Invalidate();
    }

    /// <summary>
    /// 塗潰
    /// </summary>
    void fill() {
        // Flood fill starting at (mX,mY), which onMouseDown sets just before calling this; a start
        // outside the image does nothing. Pixels match only on the exact original 32-bit value,
        // and only the four direct neighbours are followed.
        if (mX < 0 || mY < 0 || mX >= mWidth || mY >= mHeight) {
            return;
        }

        uint from = getPixel(mX, mY); // 元の色
        // done marks the painted pixels, and the neighbour tests use it instead of colors, so a
        // fill with the same color as the original still ends.
        byte[] done = new byte[mWidth * mHeight];

        done[mY * mWidth + mX] = 1;
        setPixel(mX, mY, mABGR);

        int minX = mX;
        int maxX = mX;
        int minY = mY;
        int maxY = mY;

        bool flag = true;

        // Each pass scans the box around the pixels painted in the previous pass, widened by one
        // and clamped to the image. It paints any unpainted pixel of the original color that
        // touches a painted one, then resets the box to what this pass painted. The loop ends on a
        // pass that paints nothing. For a 3x1 row started at x=0: pass 1 paints x=1, pass 2 paints
        // x=2, and pass 3 paints nothing.
        while (flag) {
            flag = false;

            int _minX = Math.Max(0, minX - 1);
            int _maxX = Math.Min(mWidth - 1, maxX + 1);
            int _minY = Math.Max(0, minY - 1);
            int _maxY = Math.Min(mHeight - 1, maxY + 1);

            for (int j = _minY; j <= _maxY; j++) {
                for (int i = _minX; i <= _maxX; i++) {
                    if (done[j * mWidth + i] != 0) {
                        continue;
                    }
                    if (getPixel(i, j) != from) {
                        continue;
                    }
                    if ((j == 0           || done[(j-1) * mWidth + i] == 0) &&
                        (j == mHeight - 1 || done[(j+1) * mWidth + i] == 0) &&
                        (i == 0           || done[j * mWidth + i - 1] == 0) &&
                        (i == mWidth - 1  || done[j * mWidth + i + 1] == 0)) {
                        continue; // 隣に塗った点が無い
                    }
                    setPixel(i, j, mABGR);
                    done[j * mWidth + i] = 1;

                    if (!flag) {
                        flag = true;
                        minX = maxX = i;
                        minY = maxY = j;
                    } else {
                        if (i < minX) minX = i;
                        if (i > maxX) maxX = i;
                        if (j < minY) minY = j;
                        if (j > maxY) maxY = j;
                    }
                }
            }
        }

        // fill itself does not push; onMouseDown pushes right after calling it.
        mTexture.bind();
        mTexture.texSubImage2D(0, 0, mWidth, mHeight, mPixels);
        Invalidate();
    }

    /// <summary>
    /// 矩形を塗る
    /// </summary>
    void fillRect(int x, int y, int width, int height, uint abgr) {
        // Parts of the rectangle outside the image are dropped pixel by pixel in setPixel, so pen
        // stamps at the edges are clipped.
        for (int j = 0; j < height; j++) {
            for (int i = 0; i < width; i++) {
                setPixel(x + i, y + j, abgr);
            }
        }
    }

    /// <summary>
    /// 指定座標の色を返す
    /// </summary>
    uint getPixel(int x, int y) {
        // There is no range check here; callers keep (x,y) inside the image.
        return mPixels[y * mWidth + x];
    }

    /// <summary>
    /// mFileNameのファイルから画像を読み込む
    /// </summary>
    void load() {
        // The Bitmap is constructed before any field is assigned, so a file that cannot be opened
        // throws with the current image intact. Callers must then rebuild the texture and the undo
        // ring for the new size. renewZoom here only fits, centers and rebuilds the canvas.
        using (Bitmap bmp = new Bitmap(mFileName)) {
            mWidth = bmp.Width;
            mHeight = bmp.Height;
            mPixels = PF.GetDataABGR(bmp);
        }
        renewZoom();
    }

    /// <summary>
    /// Form.Closing
    /// </summary>
    protected void onClosing(object sender, System.ComponentModel.CancelEventArgs e) {
    }

    /// <summary>
    /// Form.FormClosed
    /// </summary>
    protected void onFormClosed(object sender, FormClosedEventArgs e) {
        // Placement is saved only if the ini was read at start. Location and client size are
        // written only when the window is not maximized, so a maximized window keeps the restored
        // placement from before; the constructor reads the size back into ClientSize.
        if (mIni == null) {
            return;
        }

        int i = UT.Ii(WindowState == FormWindowState.Maximized);
        mIni.setString("Paint.Window", "Maximized ", " " + i);
        if (i == 0) {
            mIni.setString("Paint.Window", "Location ", " { " + Location.X + ", " + Location.Y + " }");
            mIni.setString("Paint.Window", "Size ", " { " + ClientSize.Width + ", " + ClientSize.Height + " }");
        }

        System.IO.File.WriteAllText(UT.ExecutableDirectory() + "\\dalleza.ini", mIni.Text);
    }

    /// <summary>
    /// Records the press for drag detection and for panning. The pen runs before setXY because
    /// drawLine reads mX,mY as the previous point. Fill runs after setXY because it starts at the
    /// clicked point, and it is pushed to undo at once; a pen stroke is pushed later, on mouse-up.
    /// </summary>
    void onMouseDown(object sender, MouseEventArgs e) {

        mDrag = false;
        mMouseDown = true;
        mMove = e;

        if (e.Button == MouseButtons.Left) {
            // A press on a button or a slider is not a stroke on the canvas under it.
            int func = getBtnSIndex(e.X, e.Y) >= 0 || getBtnFIndex(e.X, e.Y) >= 0 || getBtnPIndex(e.X, e.Y) >= 0 || getBtnTIndex(e.X, e.Y) >= 0 ? -1 : mFunc;
            switch (func) {
                case 0: drawLine(e); break; // 筆
            }
            setXY(e);
            switch (func) {
                case 1: fill(); push(); break; // 塗潰
            }
            // A press on a slider's part 3 jumps its value to the pointer and grabs the slider for
            // onMouseMove. The value is (e.X - mBX) * mMaxValue / mBW, clamped to 0-255. For
            // example, with mBW and mMaxValue both 255, a press 64 pixels right of mBX gives 64.
            int i = getBtnTIndex(e.X, e.Y);
            if (i >= 0) {
                Slider s = mSlider[i];
                int j = s.searchPri(e.X, e.Y);
                if (j == 3) {
                    s.mValue = (int)Math.Max(0, Math.Min(255, (e.X - s.mBX) * s.mMaxValue / s.mBW));
                    s.renewValue();
                    renewABGR();
                    TUPaint.sTIndex = i;
                    Invalidate();
                }
            }
        }
    }

    /// <summary>
    /// A move with a button held counts only if the press was seen here, and it marks the gesture
    /// as a drag. While a slider is grabbed, left drags update only that slider, only while the
    /// pointer stays inside it, and never paint. Otherwise a left drag with the pen paints from the
    /// last point, and a right drag pans by the delta from the previous event. The cursor's image
    /// position is refreshed last, so the next segment starts here.
    /// </summary>
    void onMouseMove(object sender, MouseEventArgs e) {
        if (e.Button != MouseButtons.None) {
            if (!mMouseDown) {
                return;
            }
            mDrag = true;
        }
        if (e.Button == MouseButtons.Left) {

            // スライダー
            if (TUPaint.sTIndex >= 0) {
                int i = getBtnTIndex(e.X, e.Y);
                if (i >= 0 && i == TUPaint.sTIndex) {
                    Slider s = mSlider[i];
                    s.mValue = (int)Math.Max(0, Math.Min(255, (e.X - s.mBX) * s.mMaxValue / s.mBW));
                    s.renewValue();
                    renewABGR();
                    Invalidate();
                }
                return;
            }

            // 機能
            switch (mFunc) {
                case 0: drawLine(e); break; // 筆
            }
        }
        if (e.Button == MouseButtons.Right) { // 移動
            if (mMove != null) {
                mLeft += e.X - mMove.X;
                mTop += e.Y - mMove.Y;
                Invalidate();
            }
        }
        if (setXY(e)) { // (mX,mY)を更新  OnPaintへ
            Invalidate();
        }
        mMove = e;
    }

    /// <summary>
    /// A release ends any slider grab, turns a right click without a drag into an eyedropper pick,
    /// and pushes one undo snapshot if a pen stroke changed pixels. A left release then acts on the
    /// first control under the pointer, checked in this order: open sub-menu button, main button,
    /// palette button, slider. It returns after the first match.
    /// </summary>
    void onMouseUp(object sender, MouseEventArgs e) {
        Console.WriteLine("onMouseUp "+e.X+" "+e.Y+" "+ e.Button);
        mMouseDown = false;
        TUPaint.sTIndex = -1; // Slider.MouseUp

        // スポイト ドットの色
        if (!mDrag && e.Button == MouseButtons.Right) {
            spuit(e.X - mLeft, e.Y - mTop);
        }

        // Undo用に保存
        if (mAction) {
            mAction = false;
            push();
        }

        if (e.Button == MouseButtons.Left) {

            // サブボタン
            int i = getBtnSIndex(e.X, e.Y);
            if (i >= 0) {

                // 道具
                if (mMenu == 0) {
                    // In the tool sub-menu, the button index is passed straight to setFunc as 0-4.
                    setFunc(i);
                }

                // 貼り付け / 色
                if (mMenu == 1) {
                    if (i == 0) {
                        paste();
                    }
                    if (i == 1) {
                        ColorDialog colorDialog = new ColorDialog();
                        // The dialog gets RGB from the low three bytes. The chosen color is packed
                        // back with the old alpha kept: R=10, G=20, B=30 with alpha ff gives
                        // 0xff1E140A.
                        colorDialog.Color = System.Drawing.Color.FromArgb((int)(mABGR & 0xff), (int)(mABGR >> 8 & 0xff), (int)(mABGR >> 16 & 0xff));
                        if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                            System.Drawing.Color c = colorDialog.Color;
                            mABGR = (mABGR & 0xff000000) | (uint)c.B << 16 | (uint)c.G << 8 | c.R;
                            renewSlider();
                        }
                    }
                }

                // 表示 縮小 / 拡大
                if (mMenu == 2) {
                    if (i == 0) {
                        zoom(-1, null);
                    }
                    if (i == 1) {
                        zoom(1, null);
                    }
                }

                // 機能
                if (mMenu == 3) {

                    // 新規作成
                    if (i == 0) {
                        createFormNew();
                        // The form is hosted inside this window as a child control rather than as
                        // a separate top-level window.
                        sNew.TopLevel = false;
                        this.Controls.Add(sNew);
                        sNew.Show();
                    }

                    if (i == 1) {
                        // 開く
                        OpenFileDialog openFileDialog = new OpenFileDialog();
                        openFileDialog.Title = "開く";
                        openFileDialog.InitialDirectory = UT.ExecutableDirectory();
                        if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                            // The previous name is kept so it can be put back if loading fails
                            // with ArgumentException.
                            string name = mFileName;
                            mFileName = openFileDialog.FileName;

                            // 読み込む
                            try {
                                load();
                            }
                            catch (ArgumentException) {
                                Console.WriteLine("画像を読み込めませんでした。");
                                mFileName = name;
                                return;
                            }
                            // load() has already changed mWidth and mHeight, so the texture and
                            // canvas are recreated at the new size.
                            createTexture();
                            // The undo buffers are reallocated for the new size and the ring
                            // restarts with the loaded image as its first step.
                            createUndo();
                            push();
                            renewText();
                        }
                    }

                    if (i == 2) {
                        // 保存
                        if (mFileName == null) {
                            // An untitled image asks for a file name; cancelling leaves mFileName
                            // null, so nothing is written.
                            SaveFileDialog saveFileDialog = new SaveFileDialog();
                            saveFileDialog.Title = "保存";
                            saveFileDialog.InitialDirectory = UT.ExecutableDirectory();
                            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                                mFileName = saveFileDialog.FileName;
                            }
                        }
                        if (mFileName != null) {
                            PF.CreateBitmapABGR(mPixels, mWidth, mHeight).Save(mFileName);
                            mRenew = false;
                            renewText();
                        }
                    }
                }

                Invalidate();
                return;
            }

            // 機能ボタン
            int f = getBtnFIndex(e.X, e.Y);
            if (f >= 0) {
                // Clicking the open menu's button closes that menu; any other main button switches
                // to its own menu.
                if (mMenu == f) {
                    mMenu = -1;
                } else {
                    mMenu = f;
                }
                Invalidate();
                return;
            }

            // カラーボタンP
            int p = getBtnPIndex(e.X, e.Y);
            if (p >= 0) {
                mABGR = mBtnP[p].ABGR;
                renewSlider();
                Invalidate();
                return;
            }

            // スライダー
            int s = getBtnTIndex(e.X, e.Y);
            if (s >= 0) {
                Slider t = mSlider[s];
                // Parts 1 and 2 are the − and ＋ buttons, which step the value by one within 0-255.
                // renewABGR then rebuilds the current color from the sliders.
                int a = t.searchPri(e.X, e.Y);
                if (a >= 0) {
                    if (a == 1) { // －
                        if (t.mValue > 0) {
                            t.mValue--;
                        }

                    }
                    if (a == 2) { // ＋
                        if (t.mValue < 255) {
                            t.mValue++;
                        }
                    }
                    t.renewValue();
                    renewABGR();
                    Invalidate();
                }
                return;
            }
        }
    }

    /// <summary>
    /// マウスホイール
    /// </summary>
    void onMouseWheel(object sender, MouseEventArgs e) {
        // Only the sign of the wheel delta is used, so each event makes one zoom step or one
        // 120-pixel scroll, whatever its size. With Ctrl held, zoom keeps the image pixel under
        // the cursor in place; otherwise a positive delta moves the image down.
        int n = Math.Sign(e.Delta);

        if (sControlKey) { // 拡大縮小
            zoom(n, e);
            Invalidate();
            return;
        }

        // 縦スクロール
        mTop += n * 120;
        Invalidate();
    }

    /// <summary>
    /// クリップボードから貼り付ける
    /// </summary>
    void paste() {
        // Replaces the whole image with the clipboard picture, taking its size, and starts a fresh
        // undo history with that picture as snapshot 0. mFileName is not changed.
        Console.WriteLine("paste");
        if (!Clipboard.ContainsImage()) {
            return;
        }
        Image image = Clipboard.GetImage();
        mWidth = image.Width;
        mHeight = image.Height;
        mPixels = PF.GetDataABGR(image);
        createTexture();
        createUndo();
        push();
        renewText();
        renewZoom();
        Invalidate();
    }

    /// <summary>
    /// mUndo : Undo
    /// </summary>
    void pop() {
        // Undo is refused at the first pushed snapshot, or at the oldest of the 100 kept snapshots
        // (99 steps back), since older slots in the ring have been overwritten by later pushes.
        if (mUIdx == 0 || mUMax - mUIdx == mUndo.Length - 1) {
            return; // 有効なアンドゥ情報が無い
        }
        // Steps back one snapshot and copies it over mPixels at 4 bytes per pixel. mUMax is left
        // as it was, so redo can step forward again, and mRenew is not touched.
        mUIdx--;
        System.Buffer.BlockCopy(mUndo[mUIdx % mUndo.Length], 0, mPixels, 0, mPixels.Length * 4);

        mTexture.bind();
        mTexture.texSubImage2D(0, 0, mWidth, mHeight, mPixels);
        Invalidate();
    }

    /// <summary>
    /// mUndo : スタックにプッシュ
    /// </summary>
    void push() {
        // Advancing mUIdx and setting mUMax to it drops any redo steps past the current one. The
        // snapshot goes to slot mUIdx % 100, so snapshot 100 overwrites slot 0.
        mUMax = ++mUIdx;
        System.Buffer.BlockCopy(mPixels, 0, mUndo[mUIdx % mUndo.Length], 0, mPixels.Length * 4);
        mRenew = mUIdx > 0; // the first step after createUndo() is the starting image, not an edit
        renewText();
    }

    /// <summary>
    /// mUndo : Redo
    /// </summary>
    void redo() {
        // Reads slot mUIdx % 100, the same slot push wrote for that snapshot, and uploads the
        // texture again after the copy.
        if (mUMax == mUIdx) return; // これ以降のアンドゥは無い
        mUIdx++;
        System.Buffer.BlockCopy(mUndo[mUIdx % mUndo.Length], 0, mPixels, 0, mPixels.Length * 4);

        mTexture.bind();
        mTexture.texSubImage2D(0, 0, mWidth, mHeight, mPixels);
        Invalidate();
    }

    /// <summary>
    /// カラーボタンPの位置の再計算
    /// </summary>
    void renewBtnP() {
        // Lays the palette buttons in one row along the bottom edge, 64 pixels apart starting at x
        // = 0. With a client height of 480 they sit at y = 416, and five buttons span x 0 to 319.
        int y = ClientSize.Height - BTNSIZE;
        for (int i = 0; i < mBtnP.Count; i++) {
            mBtnP[i].Pri.setRect3(RECT_T, 0, i * BTNSIZE, y, 0, BTNSIZE, BTNSIZE);
        }
    }

    /// <summary>
    /// ステータス行の再計算
    /// </summary>
    void renewStatus() {
        // mStatus is still null while the constructor restores the window size, and OnSizeChanged
        // already calls this at that point.
        if (mStatus != null) {
            mStatus.setRect3(RECT_T, 0, 0, ClientSize.Height - 24, 0, ClientSize.Width, 24);
        }
    }

    /// <summary>
    /// mZoomを再計算
    /// </summary>
    void renewZoom() {
        // Only raises mZoom, up to 7, while mWidth*Mag and mHeight*Mag times 2.1 stay below the
        // client width and height; it never lowers it. It then centers the image. With mZoom 1 and
        // a 640x480 client area, a 256x256 image stops at once, because 537.6 is not below 480,
        // and is placed at (192, 112).
        while (mZoom < 7 && mWidth * Mag * 2.1 < ClientSize.Width && mHeight * Mag * 2.1 < ClientSize.Height) {
            mZoom++;
        }

        mLeft = (int)((ClientSize.Width - mWidth * Mag) / 2);
        mTop = (int)((ClientSize.Height - mHeight * Mag) / 2);

        createCanvas();
    }

    /// <summary>
    /// 機能をセットする
    /// </summary>
    /// <param name="idx">サブボタンのインデックス 0-4</param>
    void setFunc(int idx) {
        // 機能 ０１２３４ 筆 筆 筆 筆 塗
        if (idx == 0) {
            // Indices 0-3 select the pen at widths 1, 2, 4 and 8, and 4 selects fill while leaving
            // mWeight unchanged. sFunc[idx] puts the tool name on the status row, which requires
            // idx to be within 0-4.
            mFunc = 0;
            mWeight = 1;
        }
        if (idx == 1) {
            mFunc = 0;
            mWeight = 2;
        }
        if (idx == 2) {
            mFunc = 0;
            mWeight = 4;
        }
        if (idx == 3) {
            mFunc = 0;
            mWeight = 8;
        }
        if (idx == 4) {
            mFunc = 1;
        }

        sStaCmd = sFunc[idx];
    }

    /// <summary>
    /// ファイル名を返す
    /// </summary>
    string getFileName() {
        if (mFileName == null) {
            return "(無題)";
        }
        return mFileName;
    }

    /// <summary>
    /// タイトルの再設定
    /// </summary>
    void renewText() {
        // Builds the title from the name, the unsaved mark and the size. An untitled, edited
        // 256x256 image gives (無題)(更新) [256x256] - TU-Paint.
        Text = getFileName();
        if (mRenew) {
            Text += "(更新)";
        }
        Text += " [" + mWidth + "x" + mHeight + "] - TU-Paint";
    }

    /// <summary>
    /// ピクセルを描く
    /// </summary>
    /// <param name="abgr">色</param>
    void setPixel(int x, int y, uint abgr) {
        // The only bounds check on writes; getPixel has none.
        if (x < 0 || x >= mWidth || y < 0 || y >= mHeight) {  // 範囲外
            return;
        }
        mPixels[y * mWidth + x] = abgr;
    }

    /// <summary>
    /// (mX,mY)=表示座標 (mZoom)
    /// </summary>
    /// <param name="e"></param>
    /// <returns>true変更あり</returns>
    bool setXY(MouseEventArgs e) {
        // Converts the client point to image coordinates using the current mLeft, mTop and Mag,
        // truncating toward zero. With Mag 2 and mLeft 100, e.X 131 gives x 15. The result tells
        // whether the cursor moved onto a different image pixel.
        int x = (int)((e.X - mLeft) / Mag);
        int y = (int)((e.Y - mTop) / Mag);
        bool b = x != mX || y != mY;
        mX = x;
        mY = y;
        return b;
    }

    /// <summary>
    /// スポイト
    /// </summary>
    /// <param name="px">キャンバス左上からの座標</param>
    /// <param name="py">キャンバス左上からの座標</param>
    void spuit(int px, int py) {
        // px,py are relative to the canvas corner. The picked color includes its alpha, and
        // renewSlider makes the sliders follow it.
        int x = toWX(px);
        int y = toWY(py);
        if (x >= 0 && x < mWidth && y >= 0 && y < mHeight) {
            mABGR = mPixels[y * mWidth + x];
            renewSlider();
        }
    }

    /// <summary>
    /// 作品の X座標
    /// </summary>
    /// <param name="px">キャンバス左上からの座標</param>
    int toWX(int px) {
        // Truncates the same way setXY does, so a zoomed-in image maps several screen pixels to
        // one image pixel.
        return (int)(px / Mag);
    }

    /// <summary>
    /// 作品の Y座標
    /// </summary>
    /// <param name="py">キャンバス左上からの座標</param>
    int toWY(int py) {
        return (int)(py / Mag);
    }

    /// <summary>
    /// 拡大縮小
    /// </summary>
    void zoom(int d, MouseEventArgs e) {
        if (e == null) {
            // With no event, the image point at the window center stays fixed. Its image
            // coordinate is taken before and after changing mZoom, and the origin is shifted by
            // the difference at the new scale. For center x 320, mLeft 192 and Mag 1→2: i = 128, k
            // = 64, and mLeft becomes 192 + (64-128)*2 = 64, so 64 + 128*2 = 320.
            int i = (int)(((ClientSize.Width / 2) - mLeft) / Mag);
            int j = (int)(((ClientSize.Height / 2) - mTop) / Mag);

            mZoom += d;

            int k = (int)(((ClientSize.Width / 2) - mLeft) / Mag);
            int l = (int)(((ClientSize.Height / 2) - mTop) / Mag);

            mLeft += (int)((k - i) * Mag);
            mTop += (int)((l - j) * Mag);
        } else {
            // With an event, the same is done for the pixel under the cursor via setXY. setXY is
            // called again afterward so that mX,mY match the shifted origin.
            mZoom += d;

            int x = mX;
            int y = mY;
            setXY(e);
            mLeft += (int)((mX - x) * Mag);
            mTop += (int)((mY - y) * Mag);

            setXY(e);
        }

        // The checker canvas is rebuilt for the new displayed size.
        createCanvas();
    }
}
