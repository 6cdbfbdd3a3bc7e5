/*
 * Stand-in for Direct3D 9 and the D3DX texture loaders: no rasteriser and no window. The device
 * keeps what it is told (clears, scenes, transforms, textures set, draw calls with their type,
 * count and colour, text) in Stubs.Direct3D.Calls for the host side to read. A texture is pixel
 * memory in the arena: +0 width, +4 height, +8 BGRA pixels (faces one after another), +12 face
 * count (1, or 6 for a cube), +16 reference count. Image files are read with StbImageSharp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using StbImageSharp;

namespace Stubs
{
    /// <summary>One thing the device was asked to do. Data holds a transform's 16 floats.</summary>
    public record D3DCall(string Name, int Type = 0, int Count = 0, uint Color = 0, int X = 0, int Y = 0, string Text = null, ulong Texture = 0, float[] Data = null);

    /// <summary>The host side of the Direct3D stand-in.</summary>
    public static class Direct3D
    {
        public static readonly List<D3DCall> Calls = new();
    }
}

internal struct IDirect3D9 { }
/// <summary>+0 width, +4 height, +8 window, +12 FVF, +16 texture factor.</summary>
internal struct IDirect3DDevice9 { }
internal struct IDirect3DBaseTexture9 { }
internal struct IDirect3DTexture9 { }
internal struct IDirect3DCubeTexture9 { }
internal struct IDirect3DVertexBuffer9 { }
internal struct tagPALETTEENTRY { }
internal struct _D3DXIMAGE_INFO { }
internal struct D3DXVECTOR2 { public float x, y; }
internal struct D3DXVECTOR3 { public float x, y, z; }
internal struct D3DXVECTOR4 { public float x, y, z, w; }
internal struct D3DXQUATERNION { public float x, y, z, w; }
internal struct D3DXPLANE { public float a, b, c, d; }
internal unsafe struct D3DXMATRIX { public fixed float m[16]; }
internal enum _D3DXIMAGE_FILEFORMAT { D3DXIFF_BMP = 0, D3DXIFF_JPG = 1, D3DXIFF_TGA = 2, D3DXIFF_PNG = 3, D3DXIFF_DDS = 4 }
internal enum _D3DFORMAT { D3DFMT_UNKNOWN = 0, D3DFMT_A8R8G8B8 = 21 }
internal enum _D3DPOOL { D3DPOOL_DEFAULT = 0, D3DPOOL_MANAGED = 1 }

internal unsafe partial class Module1
{
    public const int D3D_OK = 0, D3DERR_INVALIDCALL = unchecked((int)0x8876086C), D3DXERR_INVALIDDATA = unchecked((int)0x88760B59);
    public const uint D3DPT_LINELIST = 2, D3DPT_TRIANGLELIST = 4;
    public const uint D3DFVF_XYZ = 0x002, D3DFVF_XYZRHW = 0x004, D3DFVF_NORMAL = 0x010, D3DFVF_DIFFUSE = 0x040, D3DFVF_TEX1 = 0x100;
    public const uint D3DTS_VIEW = 2, D3DTS_PROJECTION = 3, D3DTS_WORLD = 256;
    public const uint D3DRS_FILLMODE = 8, D3DRS_TEXTUREFACTOR = 60, D3DFILL_WIREFRAME = 2, D3DFILL_SOLID = 3;
    public const uint D3DFMT_INDEX16 = 101, D3DFMT_INDEX32 = 102;

    static void D3D_Record(Stubs.D3DCall Call)
    {
        lock (Stubs.Direct3D.Calls)
        {
            Stubs.Direct3D.Calls.Add(Call);
        }
    }

    public static IDirect3D9* Direct3DCreate9(uint SdkVersion)
    {
        return (IDirect3D9*)@new(4u);
    }

    public static void IDirect3D9_Release(IDirect3D9* _this)
    {
        delete(_this);
    }

    /// <summary>A device whose back buffer is the window's client area; D3DERR_INVALIDCALL for an unknown window.</summary>
    public static int IDirect3D9_CreateDevice(IDirect3D9* _this, HWND__* hWnd, IDirect3DDevice9** ppDevice)
    {
        tagRECT rc;
        if (GetClientRect(hWnd, &rc) == 0)
        {
            return D3DERR_INVALIDCALL;
        }
        byte* dev = (byte*)@new(20u);
        *(int*)dev = rc.right - rc.left;
        *(int*)(dev + 4) = rc.bottom - rc.top;
        *(int*)(dev + 8) = (int)hWnd;
        *(uint*)(dev + 16) = 0xFFFFFFFFu;
        *ppDevice = (IDirect3DDevice9*)dev;
        return D3D_OK;
    }

    public static void IDirect3DDevice9_Release(IDirect3DDevice9* _this)
    {
        delete(_this);
    }

    public static int IDirect3DDevice9_Clear(IDirect3DDevice9* _this, uint Color)
    {
        D3D_Record(new("Clear", Color: Color));
        return D3D_OK;
    }

    public static int IDirect3DDevice9_BeginScene(IDirect3DDevice9* _this)
    {
        D3D_Record(new("BeginScene"));
        return D3D_OK;
    }

    public static int IDirect3DDevice9_EndScene(IDirect3DDevice9* _this)
    {
        D3D_Record(new("EndScene"));
        return D3D_OK;
    }

    public static int IDirect3DDevice9_Present(IDirect3DDevice9* _this)
    {
        D3D_Record(new("Present"));
        return D3D_OK;
    }

    public static int IDirect3DDevice9_SetTransform(IDirect3DDevice9* _this, uint State, D3DXMATRIX* pMatrix)
    {
        D3D_Record(new("SetTransform", (int)State, Data: new ReadOnlySpan<float>(pMatrix, 16).ToArray()));
        return D3D_OK;
    }

    public static int IDirect3DDevice9_SetRenderState(IDirect3DDevice9* _this, uint State, uint Value)
    {
        if (State == D3DRS_TEXTUREFACTOR)
        {
            *(uint*)((byte*)_this + 16) = Value;
        }
        D3D_Record(new("SetRenderState", (int)State, (int)Value));
        return D3D_OK;
    }

    public static int IDirect3DDevice9_SetFVF(IDirect3DDevice9* _this, uint FVF)
    {
        *(uint*)((byte*)_this + 12) = FVF;
        return D3D_OK;
    }

    public static int IDirect3DDevice9_SetTexture(IDirect3DDevice9* _this, uint Stage, IDirect3DBaseTexture9* pTexture)
    {
        D3D_Record(new("SetTexture", (int)Stage, Texture: (ulong)pTexture));
        return D3D_OK;
    }

    /// <summary>The colour of a draw call: the first vertex's diffuse where the FVF has one, else the texture factor.</summary>
    static uint D3D_DrawColor(IDirect3DDevice9* _this, void* pVertex)
    {
        uint fvf = *(uint*)((byte*)_this + 12);
        if ((fvf & D3DFVF_DIFFUSE) == 0 || pVertex == null)
        {
            return *(uint*)((byte*)_this + 16);
        }
        int offset = ((fvf & D3DFVF_XYZRHW) != 0 ? 16 : 12) + ((fvf & D3DFVF_NORMAL) != 0 ? 12 : 0);
        return *(uint*)((byte*)pVertex + offset);
    }

    public static int IDirect3DDevice9_DrawPrimitiveUP(IDirect3DDevice9* _this, uint Type, uint Count, void* pVertices, uint Stride)
    {
        D3D_Record(new("DrawPrimitiveUP", (int)Type, (int)Count, D3D_DrawColor(_this, pVertices)));
        return D3D_OK;
    }

    public static int IDirect3DDevice9_DrawIndexedPrimitiveUP(IDirect3DDevice9* _this, uint Type, uint MinIndex, uint NumVertices, uint Count, void* pIndices, uint IndexFormat, void* pVertices, uint Stride)
    {
        D3D_Record(new("DrawIndexedPrimitiveUP", (int)Type, (int)Count, D3D_DrawColor(_this, pVertices)));
        return D3D_OK;
    }

    static IDirect3DTexture9* D3D_NewTexture(uint Width, uint Height, uint Faces)
    {
        byte* tex = (byte*)@new(20u);
        *(uint*)tex = Width;
        *(uint*)(tex + 4) = Height;
        *(int*)(tex + 8) = (int)@new(Width * Height * 4u * Faces);
        *(uint*)(tex + 12) = Faces;
        *(int*)(tex + 16) = 1;
        return (IDirect3DTexture9*)tex;
    }

    /// <summary>Drops one reference; the last frees the pixels and the texture.</summary>
    public static void IDirect3DBaseTexture9_Release(IDirect3DBaseTexture9* _this)
    {
        if (_this != null && --*(int*)((byte*)_this + 16) == 0)
        {
            delete((void*)*(int*)((byte*)_this + 8));
            delete(_this);
        }
    }

    public static int D3DXCreateTexture(IDirect3DDevice9* pDevice, uint Width, uint Height, uint MipLevels, uint Usage, _D3DFORMAT Format, _D3DPOOL Pool, IDirect3DTexture9** ppTexture)
    {
        if (Width == 0 || Height == 0)
        {
            return D3DERR_INVALIDCALL;
        }
        *ppTexture = D3D_NewTexture(Width, Height, 1);
        return D3D_OK;
    }

    /// <summary>The image as RGBA rows, or null when the file is missing or unreadable.</summary>
    static ImageResult D3D_ReadImage(sbyte* pFileName)
    {
        try
        {
            return ImageResult.FromMemory(File.ReadAllBytes(new string(pFileName).Replace('\\', '/')), ColorComponents.RedGreenBlueAlpha);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Copies RGBA pixels of a width x height block (starting at column X0 of a row Stride pixels long) into BGRA.</summary>
    static void D3D_CopyPixels(byte[] Rgba, int Stride, int X0, int Width, int Height, byte* pBgra)
    {
        for (int y = 0; y < Height; y++)
        {
            for (int x = 0; x < Width; x++, pBgra += 4)
            {
                int s = (y * Stride + X0 + x) * 4;
                pBgra[0] = Rgba[s + 2];
                pBgra[1] = Rgba[s + 1];
                pBgra[2] = Rgba[s];
                pBgra[3] = Rgba[s + 3];
            }
        }
    }

    public static int D3DXCreateTextureFromFileExA(IDirect3DDevice9* pDevice, sbyte* pFileName, uint Width, uint Height, uint MipLevels, uint Usage, _D3DFORMAT Format, _D3DPOOL Pool, uint Filter, uint MipFilter, uint ColorKey, _D3DXIMAGE_INFO* pInfo, tagPALETTEENTRY* pPalette, IDirect3DTexture9** ppTexture)
    {
        var img = D3D_ReadImage(pFileName);
        if (img == null)
        {
            return D3DXERR_INVALIDDATA;
        }
        var tex = D3D_NewTexture((uint)img.Width, (uint)img.Height, 1);
        D3D_CopyPixels(img.Data, img.Width, 0, img.Width, img.Height, (byte*)*(int*)((byte*)tex + 8));
        *ppTexture = tex;
        return D3D_OK;
    }

    /// <summary>
    /// A cube from one image: six square faces side by side (+X -X +Y -Y +Z -Z) when the image is
    /// six times as wide as high, else the whole image on every face.
    /// </summary>
    public static int D3DXCreateCubeTextureFromFileExA(IDirect3DDevice9* pDevice, sbyte* pFileName, uint Size, uint MipLevels, uint Usage, _D3DFORMAT Format, _D3DPOOL Pool, uint Filter, uint MipFilter, uint ColorKey, _D3DXIMAGE_INFO* pInfo, tagPALETTEENTRY* pPalette, IDirect3DCubeTexture9** ppCubeTexture)
    {
        var img = D3D_ReadImage(pFileName);
        if (img == null)
        {
            return D3DXERR_INVALIDDATA;
        }
        bool strip = img.Width == img.Height * 6;
        int w = strip ? img.Height : img.Width;
        var tex = D3D_NewTexture((uint)w, (uint)img.Height, 6);
        byte* pixels = (byte*)*(int*)((byte*)tex + 8);
        for (int face = 0; face < 6; face++)
        {
            D3D_CopyPixels(img.Data, img.Width, strip ? face * w : 0, w, img.Height, pixels + face * w * img.Height * 4);
        }
        *ppCubeTexture = (IDirect3DCubeTexture9*)tex;
        return D3D_OK;
    }
}
