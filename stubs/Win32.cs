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

    public static short GetKeyState(int p0)
    {
        return (short)(Stubs.Win32.Keys[p0 & 255] ? -128 : 0);
    }

    public static int GetClientRect(HWND__* p0, tagRECT* p1)
    {
        if (!Stubs.Win32.Windows.TryGetValue((int)p0, out var size))
        {
            return 0;
        }
        *p1 = new tagRECT { right = size.Width, bottom = size.Height };
        return 1;
    }

    public static int QueryPerformanceFrequency(_LARGE_INTEGER* p0)
    {
        p0->QuadPart = Stopwatch.Frequency;
        return 1;
    }

    public static int QueryPerformanceCounter(_LARGE_INTEGER* p0)
    {
        p0->QuadPart = Stopwatch.GetTimestamp();
        return 1;
    }

    public static uint timeBeginPeriod(uint p0)
    {
        Stubs.Win32.TimerPeriods++;
        return 0;
    }

    /// <summary>97 (TIMERR_NOCANDO) when no timeBeginPeriod is left to match.</summary>
    public static uint timeEndPeriod(uint p0)
    {
        if (Stubs.Win32.TimerPeriods == 0)
        {
            return 97;
        }
        Stubs.Win32.TimerPeriods--;
        return 0;
    }

    public static void Sleep(uint p0)
    {
        Thread.Sleep((int)p0);
    }

    /// <summary>p1: GENERIC_READ 0x80000000 or GENERIC_WRITE 0x40000000; p4: CREATE_ALWAYS 2 or OPEN_EXISTING 3. INVALID_HANDLE_VALUE (-1) on failure.</summary>
    public static void* CreateFileA(sbyte* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6)
    {
        try
        {
            var stream = new FileStream(new string(p0).Replace('\\', '/'), p4 == 2 ? FileMode.Create : FileMode.Open, (p1 & 0x40000000) != 0 ? FileAccess.Write : FileAccess.Read, FileShare.ReadWrite);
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

    static FileStream File_Get(void* h)
    {
        lock (s_Files)
        {
            return s_Files.TryGetValue((int)h, out var f) ? f : null;
        }
    }

    public static int ReadFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4)
    {
        var f = File_Get(p0);
        if (f == null || !f.CanRead)
        {
            return 0;
        }
        int n = f.Read(new Span<byte>(p1, (int)p2));
        if (p3 != null)
        {
            *p3 = (uint)n;
        }
        return 1;
    }

    public static int WriteFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4)
    {
        var f = File_Get(p0);
        if (f == null || !f.CanWrite)
        {
            return 0;
        }
        f.Write(new ReadOnlySpan<byte>(p1, (int)p2));
        if (p3 != null)
        {
            *p3 = p2;
        }
        return 1;
    }

    public static int CloseHandle(void* p0)
    {
        lock (s_Files)
        {
            if (!s_Files.Remove((int)p0, out var f))
            {
                return 0;
            }
            f.Dispose();
            return 1;
        }
    }

    public static uint GetFileSize(void* p0, uint* p1)
    {
        var f = File_Get(p0);
        if (f == null)
        {
            return uint.MaxValue;
        }
        return (uint)f.Length;
    }

    /// <summary>p3: FILE_BEGIN 0, FILE_CURRENT 1, FILE_END 2. The new position, or INVALID_SET_FILE_POINTER.</summary>
    public static uint SetFilePointer(void* p0, int p1, int* p2, uint p3)
    {
        var f = File_Get(p0);
        if (f == null)
        {
            return uint.MaxValue;
        }
        return (uint)f.Seek(p1, (SeekOrigin)p3);
    }
}
