// Stand-in for winmm (waveOut/waveIn, MCI, joystick, timer) and the C runtime new/delete/free the C++/CLI
// code called: there is no audio or joystick device. Memory is real (HGlobal); a written wave header is
// done at once, since nothing is played; no input buffer is ever filled; no joystick is plugged in.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public unsafe class WMM1
{
	const uint WHDR_DONE = 1, WHDR_PREPARED = 2, WHDR_INQUEUE = 0x10;
	const uint JOYERR_UNPLUGGED = 167;

	static int sLastHandle = 0x100;
	/// <summary>Headers written to each waveOut handle and not yet unprepared.</summary>
	static readonly Dictionary<int, List<IntPtr>> sWritten = new Dictionary<int, List<IntPtr>>();

	// C runtime: operator new / delete, free
	public static void* mc(uint size) { return (void*)Marshal.AllocHGlobal((IntPtr)size); }
	public static void* hh(uint size) { return mc(size); }
	public static void delete(void* p) { if (p != null) Marshal.FreeHGlobal((IntPtr)p); }
	public static void delete(void* p, int size) { delete(p); }
	public static void md(void* p) { delete(p); }

	// timer
	public static uint timeBeginPeriod(uint uPeriod) { return 0; }

	// waveOut
	public static uint waveOutOpen(HWAVEOUT__** phwo, uint uDeviceID, tWAVEFORMATEX* pwfx, uint dwCallback, uint dwInstance, uint fdwOpen) { if (phwo != null) *phwo = (HWAVEOUT__*)++sLastHandle; return 0; }
	public static uint waveOutPrepareHeader(int hwo, wavehdr_tag* pwh, uint cbwh) { pwh->dwFlags |= WHDR_PREPARED; return 0; }
	public static uint waveOutWrite(int hwo, wavehdr_tag* pwh, uint cbwh) { pwh->dwFlags = (pwh->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE; Written(hwo).Add((IntPtr)pwh); return 0; }
	public static uint waveOutUnprepareHeader(int hwo, wavehdr_tag* pwh, uint cbwh) { pwh->dwFlags &= ~WHDR_PREPARED; Written(hwo).Remove((IntPtr)pwh); return 0; }
	public static uint waveOutReset(int hwo) { foreach (IntPtr p in Written(hwo)) ((wavehdr_tag*)p)->dwFlags = (((wavehdr_tag*)p)->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE; return 0; }
	public static uint waveOutSetVolume(int hwo, uint dwVolume) { return 0; }
	static List<IntPtr> Written(int hwo) { if (!sWritten.TryGetValue(hwo, out List<IntPtr> l)) sWritten[hwo] = l = new List<IntPtr>(); return l; }

	// waveIn
	public static uint waveInOpen(HWAVEIN__** phwi, uint uDeviceID, tWAVEFORMATEX* pwfx, uint dwCallback, uint dwInstance, uint fdwOpen) { if (phwi != null) *phwi = (HWAVEIN__*)++sLastHandle; return 0; }
	public static uint waveInPrepareHeader(int hwi, wavehdr_tag* pwh, uint cbwh) { pwh->dwFlags |= WHDR_PREPARED; return 0; }
	public static uint waveInAddBuffer(int hwi, wavehdr_tag* pwh, uint cbwh) { return 0; }
	public static uint waveInStart(int hwi) { return 0; }
	public static uint waveInStop(int hwi) { return 0; }
	public static uint waveInClose(int hwi) { return 0; }

	// MCI, joystick
	public static uint mciSendCommandA(uint mciId, uint uMsg, uint dwParam1, uint dwParam2) { return 0; }
	public static uint joyGetPosEx(uint uJoyID, JOYINFOEX* pji) { return JOYERR_UNPLUGGED; }
}
