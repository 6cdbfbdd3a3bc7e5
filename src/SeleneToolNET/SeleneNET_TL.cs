/*
 * Wraps rendering, timing and input checks as static methods over Module1 entry points and keeps
 * no managed state. Renderer methods take an int Handle and UInt64 texture handles that come from
 * LoadTexture or CreateNormal. Each string is copied to unmanaged ANSI memory for one call and
 * freed in a finally block. Timer and Utility read native timing values and key state.
 */
using System;
using System.Runtime.InteropServices;
using SeleneTool;

namespace SeleneToolNET
{
    unsafe public class Renderer
    {
        public static bool Initialize(int Handle)
        {
            return Module1.Renderer_Initialize(Handle);
        }

        public static void Uninitialize()
        {
            Module1.Renderer_Uninitialize();
        }

        public static void Begin(int Handle)
        {
            Module1.Renderer_Begin(Handle);
        }

        public static bool Refresh()
        {
            return Module1.Renderer_Refresh();
        }

        /// <summary>
        /// Px, Py and Color go to native code unchanged, and only the text is marshalled.
        /// </summary>
        public static void Print(int Px, int Py, uint Color, string Str)
        {
            var ptr = Marshal.StringToHGlobalAnsi(Str);

            try
            {
                Module1.Renderer_Print(Px, Py, Color, (sbyte*)ptr.ToPointer());
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static void DrawGrid()
        {
            Module1.Renderer_DrawGrid();
        }

        public static void DrawTexture(UInt64 hTex)
        {
            Module1.Renderer_DrawTexture(hTex);
        }

        public static void XsiCamera(int MoveX, int MoveY)
        {
            Module1.CameraDragPanFirst(MoveX, MoveY);
        }

        public static void MayaCamera(int MoveX, int MoveY)
        {
            Module1.CameraDragRotateFirst(MoveX, MoveY);
        }

        public static void SaveTexture(string FileName, UInt64 hTex)
        {
            var ptr = Marshal.StringToHGlobalAnsi(FileName);

            try
            {
                Module1.SaveTexture((sbyte*)ptr.ToPointer(), hTex);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// The native result is widened to UInt64 and becomes the texture handle that DrawTexture,
        /// SaveTexture and CreateNormal take.
        /// </summary>
        public static UInt64 LoadTexture(string FileName)
        {
            var ptr = Marshal.StringToHGlobalAnsi(FileName);

            try
            {
                return (UInt64)Module1.LoadTexture((sbyte*)ptr.ToPointer());
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Takes an existing texture handle and returns a new handle, so the source texture keeps
        /// its own handle.
        /// </summary>
        public static UInt64 CreateNormal(UInt64 hTex, float fHeight)
        {
            return (UInt64)Module1.CreateNormal(hTex, fHeight);
        }
    }

    public class Timer
    {
        public static bool Initialize()
        {
            return Module1.Timer_Initialize();
        }

        public static void Uninitialize()
        {
            // timeEndPeriod(1) ends a 1 ms Windows timer-resolution request, and Windows expects
            // each such call to match an earlier timeBeginPeriod(1).
            Module1.timeEndPeriod(1);
        }

        /// <summary>
        /// Falls back to 1000 when Module1.ju is zero, so the result is never zero and callers can
        /// safely divide by it.
        /// </summary>
        public static UInt64 GetOneSec()
        {
            if(Module1.ju == 0)
            {
                return 1000;
            }
            else
            {
                return Module1.ju;
            }
        }

        public static UInt32 FrameControl(UInt32 FrameRate)
        {
            return Module1.Timer_FrameControl(FrameRate);
        }
    }

    /// <summary>
    /// The left and right button checks read key state through GetKeyState, while the middle button
    /// and modifier keys go through Module1 methods.
    /// </summary>
    public class Utility
    {
        public static bool IsPressMouseL()
        {
            // Virtual keys 1 and 2 are the left and right mouse buttons. The result is true only
            // when bit 7 of the left button's state is set and bit 7 of the right button's state
            // is clear. Example: left down with right up gives true, and both down gives false.
            // The non-short-circuit & makes both GetKeyState calls run every time.
            return ((((Module1.GetKeyState(1) & 0x80) != 0) & ((~(Module1.GetKeyState(2) >> 7) & 1) != 0)) ? true : false);
        }

        public static bool IsPressMouseR()
        {
            // Mirrors IsPressMouseL with the buttons swapped, so it is true for the right button
            // alone and false while both buttons are held.
            return ((((Module1.GetKeyState(2) & 0x80) != 0) & ((~(Module1.GetKeyState(1) >> 7) & 1) != 0)) ? true : false);
        }

        public static bool IsPressMouseM()
        {
            return Module1.IsMiddleOrBothButtonsDown();
        }

        public static bool IsPressShift()
        {
            return Module1.IsShiftDown();
        }

        public static bool IsPressAlt()
        {
            return Module1.IsAltDown();
        }

        public static bool IsPressCtrl()
        {
            return Module1.IsControlDown();
        }
    }
}
