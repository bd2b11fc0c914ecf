/// <summary>
/// ゲームの状態
/// </summary>
public unsafe partial class Module1
{
	/// <summary>
	/// Game state shared as static fields, each a single byte holding 0 to 255.
	/// </summary>
	public static byte mPX;
	public static byte mPY;
	public static byte mPHP;
	public static byte mPDI;
	public static byte mWaitDY;
	public static byte mMuteki;
	public static byte mLife;
	public static byte mTime;
	public static byte mStage;
	public static byte mMidium;
	public static byte mBGMIdx;
	public static byte mScene;
	/// <summary>
	/// A raw pointer, which the class can hold because it is declared unsafe.
	/// </summary>
	public static byte* TXT_mAXYI;
}
