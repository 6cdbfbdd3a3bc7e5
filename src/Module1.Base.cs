/*
 * Module1's shared pieces: the timer, oriented boxes (akf), object lists, collisions and files.
 */
using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    /// <summary>Counter ticks per second, set by Timer.Initialize.</summary>
    public static ulong ju;
    /// <summary>The counter at the end of the last frame that FrameControl counted.</summary>
    static long Timer_LastCount;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool Timer_Initialize()
    {
        _LARGE_INTEGER freq;
        QueryPerformanceFrequency(&freq);
        ju = (ulong)freq.QuadPart;
        timeBeginPeriod(1u);
        Timer_LastCount = 0;
        return true;
    }

    /// <summary>Waits out what is left of the 1/FrameRate frame since the last call and returns how many frames passed (at least 1).</summary>
    internal static uint Timer_FrameControl(uint FrameRate)
    {
        long frame = (long)(GetTimeFrequency() / FrameRate);
        _LARGE_INTEGER now;
        QueryPerformanceCounter(&now);
        if (Timer_LastCount == 0)
        {
            Timer_LastCount = now.QuadPart;
        }
        long elapsed = now.QuadPart - Timer_LastCount;
        while (elapsed < frame)
        {
            uint ms = (uint)((frame - elapsed) * 1000 / (long)GetTimeFrequency());
            Sleep(ms > 1u ? ms - 1u : 0u);
            QueryPerformanceCounter(&now);
            elapsed = now.QuadPart - Timer_LastCount;
        }
        long count = elapsed / frame;
        Timer_LastCount += count * frame;
        return (uint)count;
    }

    /// <summary>
    /// Recomputes a box's derived part from its position, axes and half extents: +60 its matrix
    /// (the axes scaled, then the position), +124/+136 the world min and max, +148 its radius.
    /// </summary>
    internal static void akf(SeleneTool.SObbData* _this)
    {
        float* p = (float*)_this;
        float* m = p + 15;
        for (int axis = 0; axis < 3; axis++)
        {
            for (int c = 0; c < 3; c++)
            {
                m[axis * 4 + c] = p[3 + axis * 3 + c] * p[12 + axis];
            }
            m[axis * 4 + 3] = 0f;
        }
        m[12] = p[0];
        m[13] = p[1];
        m[14] = p[2];
        m[15] = 1f;
        for (int c = 0; c < 3; c++)
        {
            float reach = MathF.Abs(m[c]) + MathF.Abs(m[4 + c]) + MathF.Abs(m[8 + c]);
            p[31 + c] = p[c] - reach;
            p[34 + c] = p[c] + reach;
        }
        p[37] = MathF.Sqrt(p[12] * p[12] + p[13] * p[13] + p[14] * p[14]);
    }

    /// <summary>A box with unit axes around min..max; its min and max stay as given.</summary>
    internal static void Obb_FromMinMax(SeleneTool.SObbData* _this, D3DXVECTOR3* pMin, D3DXVECTOR3* pMax)
    {
        float* p = (float*)_this;
        new Span<float>(p, 15).Clear();
        p[0] = (pMin->x + pMax->x) * 0.5f;
        p[1] = (pMin->y + pMax->y) * 0.5f;
        p[2] = (pMin->z + pMax->z) * 0.5f;
        p[3] = p[7] = p[11] = 1f;
        p[12] = (pMax->x - pMin->x) * 0.5f;
        p[13] = (pMax->y - pMin->y) * 0.5f;
        p[14] = (pMax->z - pMin->z) * 0.5f;
        akf(_this);
        *(D3DXVECTOR3*)(p + 31) = *pMin;
        *(D3DXVECTOR3*)(p + 34) = *pMax;
    }

    /// <summary>Appends a base object to a list (+4 head, +8 tail, +12 count).</summary>
    internal static void List_Add(void* _this, void* pObject)
    {
        byte* list = (byte*)_this;
        *(int*)((byte*)pObject + 8) = 0;
        if (*(int*)(list + 4) == 0)
        {
            *(int*)(list + 4) = (int)pObject;
        }
        else
        {
            *(int*)((byte*)*(int*)(list + 8) + 8) = (int)pObject;
        }
        *(int*)(list + 8) = (int)pObject;
        (*(int*)(list + 12))++;
    }

    /// <summary>The CCollision constructor: empty lists.</summary>
    internal static SeleneTool.CCollision* xt(SeleneTool.CCollision* _this)
    {
        return _this;
    }

    /// <summary>Makes _this hold a copy of pSrc's attributes, faces and vertices.</summary>
    internal static void CCollision_Copy(SeleneTool.CCollision* _this, SeleneTool.CCollision* pSrc)
    {
        CCollision_CreateAttributeList(_this, CCollision_GetAttributeCount(pSrc));
        CCollision_CreateFaceList(_this, CCollision_GetFaceCount(pSrc));
        CCollision_CreateVertexList(_this, CCollision_GetVertexCount(pSrc));
        Buffer.MemoryCopy((void*)*(int*)((nint)pSrc + 292), (void*)*(int*)((nint)_this + 292), CCollision_GetAttributeCount(pSrc) * 12u, CCollision_GetAttributeCount(pSrc) * 12u);
        Buffer.MemoryCopy((void*)*(int*)((nint)pSrc + 296), (void*)*(int*)((nint)_this + 296), CCollision_GetFaceCount(pSrc) * 32u, CCollision_GetFaceCount(pSrc) * 32u);
        Buffer.MemoryCopy((void*)*(int*)((nint)pSrc + 300), (void*)*(int*)((nint)_this + 300), CCollision_GetVertexCount(pSrc) * 28u, CCollision_GetVertexCount(pSrc) * 28u);
    }

    /// <summary>Opens a file for reading, or creates it for writing; false when that fails.</summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CFile_Open(CFile* _this, sbyte* pFileName, [MarshalAs(UnmanagedType.U1)] bool IsWrite)
    {
        *(int*)((nint)_this + 4) = (int)CreateFileA(pFileName, IsWrite ? 0x40000000u : 0x80000000u, 1u, null, IsWrite ? 2u : 3u, 0x80u, null);
        return CFile_IsOpen(_this);
    }

    internal static uint CFile_Read(CFile* _this, void* pData, uint Size)
    {
        uint done = 0;
        return ReadFile((void*)*(int*)((nint)_this + 4), pData, Size, &done, null) != 0 ? done : 0u;
    }

    internal static uint CFile_Write(CFile* _this, void* pData, uint Size)
    {
        uint done = 0;
        return WriteFile((void*)*(int*)((nint)_this + 4), pData, Size, &done, null) != 0 ? done : 0u;
    }

    internal static void CFile_Close(CFile* _this)
    {
        if (CFile_IsOpen(_this))
        {
            CloseHandle((void*)*(int*)((nint)_this + 4));
            *(int*)((nint)_this + 4) = -1;
        }
    }

    /// <summary>
    /// Puts a texture file into a material slot: the name into pName (char[260]), the slot's old
    /// texture released, the new one (a cube map when IsCube) loaded into *pSlot; false, with an
    /// empty slot, when the file cannot be read.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool Texture_LoadSlot(int* pSlot, sbyte* pName, sbyte* pFileName, [MarshalAs(UnmanagedType.U1)] bool IsCube)
    {
        strcpy_s(pName, 260u, pFileName);
        IDirect3DBaseTexture9_Release((IDirect3DBaseTexture9*)*pSlot);
        *pSlot = 0;
        void* tex = null;
        int hr = IsCube
            ? D3DXCreateCubeTextureFromFileExA(Renderer_Device, pFileName, 0u, 1u, 0u, _D3DFORMAT.D3DFMT_UNKNOWN, _D3DPOOL.D3DPOOL_MANAGED, 1u, 1u, 0u, null, null, (IDirect3DCubeTexture9**)&tex)
            : D3DXCreateTextureFromFileExA(Renderer_Device, pFileName, 0u, 0u, 1u, 0u, _D3DFORMAT.D3DFMT_UNKNOWN, _D3DPOOL.D3DPOOL_MANAGED, 1u, 1u, 0u, null, null, (IDirect3DTexture9**)&tex);
        *pSlot = (int)tex;
        return hr == D3D_OK;
    }
}
