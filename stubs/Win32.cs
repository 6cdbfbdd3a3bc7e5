/*
 * Stand-in for the Win32 calls of the native half: key and mouse state read from a table that the
 * host side sets (Stubs.Win32), client sizes of the windows that the host side registers, the
 * high-resolution counter, the multimedia timer period, Sleep, and file handles over real files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Stubs
{
    /// <summary>The host side of the Win32 stand-in: what the user presses and which windows exist.</summary>
    public static class Win32
    {
        internal static readonly bool[] Keys = new bool[256];
        internal static readonly Dictionary<int, (int Width, int Height)> Windows = new();
        internal static int TimerPeriods;

        /// <summary>Virtual key codes: 1 left, 2 right, 4 middle button; 16/160/161 Shift, 17/162/163 Ctrl, 18/164/165 Alt.</summary>
        public static void SetKey(int VirtualKey, bool Down) => Keys[VirtualKey & 255] = Down;

        public static void ReleaseAllKeys() => Array.Clear(Keys);

        public static void RegisterWindow(int hWnd, int Width, int Height) => Windows[hWnd] = (Width, Height);
    }
}

internal struct HWND__ { }
internal struct tagRECT { public int left, top, right, bottom; }
internal struct _LARGE_INTEGER { public long QuadPart; }
internal struct _OVERLAPPED { }
internal struct _SECURITY_ATTRIBUTES { }

internal unsafe partial class Module1
{
    static readonly Dictionary<int, FileStream> s_Files = new();
    static int s_NextFile = 0x100;

    public static short GetKeyState(int VirtualKey)
    {
        return (short)(Stubs.Win32.Keys[VirtualKey & 255] ? -128 : 0);
    }

    public static int GetClientRect(HWND__* hWnd, tagRECT* pRect)
    {
        if (!Stubs.Win32.Windows.TryGetValue((int)hWnd, out var size))
        {
            return 0;
        }
        *pRect = new tagRECT { right = size.Width, bottom = size.Height };
        return 1;
    }

    public static int QueryPerformanceFrequency(_LARGE_INTEGER* pFrequency)
    {
        pFrequency->QuadPart = Stopwatch.Frequency;
        return 1;
    }

    public static int QueryPerformanceCounter(_LARGE_INTEGER* pCount)
    {
        pCount->QuadPart = Stopwatch.GetTimestamp();
        return 1;
    }

    public static uint timeBeginPeriod(uint Period)
    {
        Stubs.Win32.TimerPeriods++;
        return 0;
    }

    /// <summary>97 (TIMERR_NOCANDO) when no timeBeginPeriod is left to match.</summary>
    public static uint timeEndPeriod(uint Period)
    {
        if (Stubs.Win32.TimerPeriods == 0)
        {
            return 97;
        }
        Stubs.Win32.TimerPeriods--;
        return 0;
    }

    public static void Sleep(uint Milliseconds)
    {
        Thread.Sleep((int)Milliseconds);
    }

    /// <summary>Access: GENERIC_READ 0x80000000 or GENERIC_WRITE 0x40000000; Creation: CREATE_ALWAYS 2 or OPEN_EXISTING 3. INVALID_HANDLE_VALUE (-1) on failure.</summary>
    public static void* CreateFileA(sbyte* pFileName, uint Access, uint ShareMode, _SECURITY_ATTRIBUTES* pSecurity, uint Creation, uint Flags, void* hTemplate)
    {
        try
        {
            var stream = new FileStream(new string(pFileName).Replace('\\', '/'), Creation == 2 ? FileMode.Create : FileMode.Open, (Access & 0x40000000) != 0 ? FileAccess.Write : FileAccess.Read, FileShare.ReadWrite);
            lock (s_Files)
            {
                s_Files[++s_NextFile] = stream;
                return (void*)s_NextFile;
            }
        }
        catch (Exception)
        {
            return (void*)-1;
        }
    }

    static FileStream File_Get(void* hFile)
    {
        lock (s_Files)
        {
            return s_Files.TryGetValue((int)hFile, out var f) ? f : null;
        }
    }

    public static int ReadFile(void* hFile, void* pBuffer, uint Size, uint* pDone, _OVERLAPPED* pOverlapped)
    {
        var f = File_Get(hFile);
        if (f == null || !f.CanRead)
        {
            return 0;
        }
        int n = f.Read(new Span<byte>(pBuffer, (int)Size));
        if (pDone != null)
        {
            *pDone = (uint)n;
        }
        return 1;
    }

    public static int WriteFile(void* hFile, void* pBuffer, uint Size, uint* pDone, _OVERLAPPED* pOverlapped)
    {
        var f = File_Get(hFile);
        if (f == null || !f.CanWrite)
        {
            return 0;
        }
        f.Write(new ReadOnlySpan<byte>(pBuffer, (int)Size));
        if (pDone != null)
        {
            *pDone = Size;
        }
        return 1;
    }

    public static int CloseHandle(void* hObject)
    {
        lock (s_Files)
        {
            if (!s_Files.Remove((int)hObject, out var f))
            {
                return 0;
            }
            f.Dispose();
            return 1;
        }
    }

    public static uint GetFileSize(void* hFile, uint* pSizeHigh)
    {
        var f = File_Get(hFile);
        if (f == null)
        {
            return uint.MaxValue;
        }
        return (uint)f.Length;
    }

    /// <summary>Method: FILE_BEGIN 0, FILE_CURRENT 1, FILE_END 2. The new position, or INVALID_SET_FILE_POINTER.</summary>
    public static uint SetFilePointer(void* hFile, int Distance, int* pDistanceHigh, uint Method)
    {
        var f = File_Get(hFile);
        if (f == null)
        {
            return uint.MaxValue;
        }
        return (uint)f.Seek(Distance, (SeekOrigin)Method);
    }
}
