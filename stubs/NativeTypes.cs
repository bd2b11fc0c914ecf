// Stand-in for the Windows native handle and struct types (windows.h, mmsystem.h, imm.h, wingdi.h) that the
// C++/CLI layer passed around. Handles are opaque; the structs keep the fields the native calls use.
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

public struct PIXELFORMATDESCRIPTOR
{
    public ushort nSize;
    public ushort nVersion;
    public uint dwFlags;
    public byte iPixelType, cColorBits, cRedBits, cRedShift, cGreenBits, cGreenShift, cBlueBits, cBlueShift;
    public byte cAlphaBits, cAlphaShift, cAccumBits, cAccumRedBits, cAccumGreenBits, cAccumBlueBits, cAccumAlphaBits;
    public byte cDepthBits, cStencilBits, cAuxBuffers, iLayerType, bReserved;
    public uint dwLayerMask, dwVisibleMask, dwDamageMask;
}

public struct JOYINFOEX
{
    public uint dwSize, dwFlags, dwXpos, dwYpos, dwZpos, dwRpos, dwUpos, dwVpos;
    public uint dwButtons, dwButtonNumber, dwPOV, dwReserved1, dwReserved2;
}
