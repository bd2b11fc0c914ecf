// Stand-in for the Windows native handle and struct types (windows.h, mmsystem.h, imm.h) that the
// C++/CLI layer passed around. Handles are opaque; the wave structs keep the fields winmm uses.
using System;

public struct HDC__ { public int unused; }
public struct HGLRC__ { public int unused; }
public struct HIMC__ { public int unused; }
public struct HWAVEOUT__ { public int unused; }
public struct HWAVEIN__ { public int unused; }

public unsafe struct wavehdr_tag
{
    public sbyte* lpData;
    public uint dwBufferLength;
    public uint dwBytesRecorded;
    public IntPtr dwUser;
    public uint dwFlags;
    public uint dwLoops;
    public wavehdr_tag* lpNext;
    public IntPtr reserved;
}

public struct tWAVEFORMATEX
{
    public ushort wFormatTag;
    public ushort nChannels;
    public uint nSamplesPerSec;
    public uint nAvgBytesPerSec;
    public ushort nBlockAlign;
    public ushort wBitsPerSample;
    public ushort cbSize;
}
