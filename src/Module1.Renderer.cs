/*
 * Module1's renderer: the device on a window, text, grid, camera, textures, boxes and collisions.
 */
using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    internal static IDirect3DDevice9* ji;
    internal static bool id;
    internal static float il, im, io = 10f, ip = 10f, jn = 6.2831855f;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool agg(int hWnd)
    {
        throw new NotImplementedException("Renderer (jobs 1-6)");
    }
    internal static void agh()
    {
        throw new NotImplementedException("Renderer (jobs 1-6)");
    }
    internal static void agq(int hWnd)
    {
        throw new NotImplementedException("Renderer (jobs 1-6)");
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool agt()
    {
        throw new NotImplementedException("Renderer (jobs 1-6)");
    }
    internal static void agu(int Px, int Py, uint Color, sbyte* pStr)
    {
        throw new NotImplementedException("Renderer (jobs 1-6)");
    }
    internal static void agv()
    {
        throw new NotImplementedException("Renderer (jobs 1-6)");
    }
    internal static void agx(ulong hTex)
    {
        throw new NotImplementedException("Renderer (jobs 1-6)");
    }
    internal static void ahs(int MoveX, int MoveY)
    {
        throw new NotImplementedException("Renderer (jobs 1-6)");
    }
    internal static IDirect3DTexture9* aic(sbyte* pFileName)
    {
        throw new NotImplementedException("Renderer (jobs 1-6)");
    }
    internal static IDirect3DTexture9* aid(ulong hTex, float fHeight)
    {
        throw new NotImplementedException("Renderer (jobs 1-6)");
    }
    internal static void aio(SeleneTool.SObbData* pObb, uint Color, float fSize)
    {
        throw new NotImplementedException("Renderer (jobs 1-6)");
    }
    internal static void aim(SeleneTool.CCollision* pCollision, float fSize, int Select)
    {
        throw new NotImplementedException("Renderer (jobs 1-6)");
    }
    internal static int D3DXSaveTextureToFileA(sbyte* p0, _D3DXIMAGE_FILEFORMAT p1, IDirect3DBaseTexture9* p2, tagPALETTEENTRY* p3)
    {
        throw new NotImplementedException("Renderer (jobs 1-6)");
    }
}
