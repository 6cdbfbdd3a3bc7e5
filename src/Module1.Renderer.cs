/*
 * Module1's renderer: the device on a window, text, grid, camera, textures, boxes and collisions.
 */
using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    internal static IDirect3DDevice9* Renderer_Device;
    /// <summary>True while Renderer_Device exists.</summary>
    internal static bool Renderer_HasDevice;
    /// <summary>Camera: il yaw, im pitch, io distance, ip zoom step; jn 2*pi.</summary>
    internal static float il, im, io = 10f, ip = 10f, jn = MathF.Tau;
    /// <summary>The point the camera orbits, moved by CameraPan.</summary>
    internal static D3DXVECTOR3 Renderer_Target;
    static IDirect3D9* Renderer_D3D;
    static ID3DXFont* Renderer_Font;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool Renderer_Initialize(int hWnd)
    {
        IDirect3D9* d3d = Direct3DCreate9(32u);
        IDirect3DDevice9* dev;
        if (IDirect3D9_CreateDevice(d3d, (HWND__*)hWnd, &dev) != D3D_OK)
        {
            IDirect3D9_Release(d3d);
            return false;
        }
        ID3DXFont* font;
        fixed (byte* face = "Courier New\0"u8)
        {
            D3DXCreateFontA(dev, 14, 0, 400u, 1u, 0, 1u, 0u, 0u, 0u, (sbyte*)face, &font);
        }
        Renderer_D3D = d3d;
        Renderer_Font = font;
        Renderer_Device = dev;
        Renderer_HasDevice = true;
        return true;
    }

    internal static void Renderer_Uninitialize()
    {
        if (!Renderer_HasDevice)
        {
            return;
        }
        ID3DXFont_Release(Renderer_Font);
        IDirect3DDevice9_Release(Renderer_Device);
        IDirect3D9_Release(Renderer_D3D);
        Renderer_Font = null;
        Renderer_Device = null;
        Renderer_D3D = null;
        Renderer_HasDevice = false;
    }

    /// <summary>
    /// Clears, begins the scene and sets the transforms: world identity; the view from an eye at
    /// distance io from the target, turned il about Y and raised im; a 45 degree projection with
    /// the window's aspect.
    /// </summary>
    internal static void Renderer_Begin(int hWnd)
    {
        if (!Renderer_HasDevice)
        {
            return;
        }
        IDirect3DDevice9_Clear(Renderer_Device, 0xFF404040u);
        IDirect3DDevice9_BeginScene(Renderer_Device);
        D3DXMATRIX m = Smf_Identity();
        IDirect3DDevice9_SetTransform(Renderer_Device, D3DTS_WORLD, &m);
        float cy = MathF.Cos(il), sy = MathF.Sin(il), cp = MathF.Cos(im), sp = MathF.Sin(im);
        D3DXVECTOR3 at = Renderer_Target;
        D3DXVECTOR3 eye = new() { x = at.x - io * sy * cp, y = at.y + io * sp, z = at.z - io * cy * cp };
        // The up vector turns with the pitch, so the view stays defined past 90 degrees.
        D3DXVECTOR3 up = new() { x = sy * sp, y = cp, z = cy * sp };
        D3DXMatrixLookAtLH(&m, &eye, &at, &up);
        IDirect3DDevice9_SetTransform(Renderer_Device, D3DTS_VIEW, &m);
        tagRECT rc;
        GetClientRect((HWND__*)hWnd, &rc);
        D3DXMatrixPerspectiveFovLH(&m, MathF.PI / 4f, (float)rc.right / rc.bottom, io / 100f, io * 100f);
        IDirect3DDevice9_SetTransform(Renderer_Device, D3DTS_PROJECTION, &m);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool Renderer_Refresh()
    {
        if (!Renderer_HasDevice)
        {
            return false;
        }
        IDirect3DDevice9_EndScene(Renderer_Device);
        IDirect3DDevice9_Present(Renderer_Device);
        return true;
    }

    internal static void Renderer_Print(int Px, int Py, uint Color, sbyte* pStr)
    {
        tagRECT rc = new() { left = Px, top = Py, right = Px, bottom = Py };
        ID3DXFont_DrawTextA(Renderer_Font, null, pStr, -1, &rc, 0x100u, Color);
    }

    /// <summary>An XYZ|DIFFUSE vertex (16 bytes) into v[i].</summary>
    static void Renderer_Vertex(float* v, int i, float x, float y, float z, uint Color)
    {
        v += i * 4;
        v[0] = x;
        v[1] = y;
        v[2] = z;
        *(uint*)(v + 3) = Color;
    }

    /// <summary>Sets untextured XYZ|DIFFUSE vertices and draws Lines lines of v (nothing for none, or without a device).</summary>
    static void Renderer_DrawLines(float* v, int Lines)
    {
        if (Lines == 0 || Renderer_Device == null)
        {
            return;
        }
        IDirect3DDevice9_SetTexture(Renderer_Device, 0u, null);
        IDirect3DDevice9_SetFVF(Renderer_Device, D3DFVF_XYZ | D3DFVF_DIFFUSE);
        IDirect3DDevice9_DrawPrimitiveUP(Renderer_Device, D3DPT_LINELIST, (uint)Lines, v, 16u);
    }

    /// <summary>Grid lines one unit apart from -10 to 10 on the ground plane (42 grey lines), then the X, Y, Z axes (red, green, blue).</summary>
    internal static void Renderer_DrawGrid()
    {
        float* v = stackalloc float[42 * 2 * 4];
        int n = 0;
        for (int i = -10; i <= 10; i++)
        {
            Renderer_Vertex(v, n++, i, 0f, -10f, 0xFF808080u);
            Renderer_Vertex(v, n++, i, 0f, 10f, 0xFF808080u);
            Renderer_Vertex(v, n++, -10f, 0f, i, 0xFF808080u);
            Renderer_Vertex(v, n++, 10f, 0f, i, 0xFF808080u);
        }
        Renderer_DrawLines(v, 42);
        uint* colors = stackalloc uint[3] { 0xFFFF0000u, 0xFF00FF00u, 0xFF0000FFu };
        for (int a = 0; a < 3; a++)
        {
            Renderer_Vertex(v, a * 2, 0f, 0f, 0f, colors[a]);
            Renderer_Vertex(v, a * 2 + 1, a == 0 ? 10f : 0f, a == 1 ? 10f : 0f, a == 2 ? 10f : 0f, colors[a]);
        }
        Renderer_DrawLines(v, 3);
    }

    /// <summary>The texture at its own size in the top left corner of the view, as two screen triangles.</summary>
    internal static void Renderer_DrawTexture(ulong hTex)
    {
        if (hTex == 0)
        {
            return;
        }
        float w = *(uint*)(nint)hTex, h = *(uint*)((nint)hTex + 4);
        // XYZRHW|TEX1: x y z rhw u v; the -0.5 puts texel centres on pixel centres.
        float* v = stackalloc float[36];
        float* corners = stackalloc float[12] { 0, 0, 1, 0, 0, 1, 1, 0, 1, 1, 0, 1 };
        for (int i = 0; i < 6; i++)
        {
            float* p = v + i * 6;
            p[0] = corners[i * 2] * w - 0.5f;
            p[1] = corners[i * 2 + 1] * h - 0.5f;
            p[2] = 0f;
            p[3] = 1f;
            p[4] = corners[i * 2];
            p[5] = corners[i * 2 + 1];
        }
        IDirect3DDevice9_SetTexture(Renderer_Device, 0u, (IDirect3DBaseTexture9*)(nint)hTex);
        IDirect3DDevice9_SetFVF(Renderer_Device, D3DFVF_XYZRHW | D3DFVF_TEX1);
        IDirect3DDevice9_DrawPrimitiveUP(Renderer_Device, D3DPT_TRIANGLELIST, 2u, v, 24u);
    }

    /// <summary>Pans: moves the target along the view's right and up axes against the mouse move, io/500 per pixel.</summary>
    internal static void CameraPan(int MoveX, int MoveY)
    {
        float cy = MathF.Cos(il), sy = MathF.Sin(il), cp = MathF.Cos(im), sp = MathF.Sin(im);
        float dx = -MoveX * io / 500f, dy = MoveY * io / 500f;
        Renderer_Target.x += cy * dx + sy * sp * dy;
        Renderer_Target.y += cp * dy;
        Renderer_Target.z += -sy * dx + cy * sp * dy;
    }

    /// <summary>The texture in an image file (PNG, BMP, TGA, JPEG), or null when it cannot be read.</summary>
    internal static IDirect3DTexture9* LoadTexture(sbyte* pFileName)
    {
        IDirect3DTexture9* tex;
        if (D3DXCreateTextureFromFileExA(Renderer_Device, pFileName, 0u, 0u, 1u, 0u, _D3DFORMAT.D3DFMT_A8R8G8B8, _D3DPOOL.D3DPOOL_MANAGED, 1u, 1u, 0u, null, null, &tex) != D3D_OK)
        {
            return null;
        }
        return tex;
    }

    /// <summary>A new texture of hTex's size holding the normal map of hTex's heights (its luminance), scaled by fHeight.</summary>
    internal static IDirect3DTexture9* CreateNormal(ulong hTex, float fHeight)
    {
        IDirect3DTexture9* src = (IDirect3DTexture9*)(nint)hTex, dst;
        if (src == null || D3DXCreateTexture(Renderer_Device, *(uint*)src, *((uint*)src + 1), 1u, 0u, _D3DFORMAT.D3DFMT_A8R8G8B8, _D3DPOOL.D3DPOOL_MANAGED, &dst) != D3D_OK)
        {
            return null;
        }
        D3DXComputeNormalMap(dst, src, null, 0u, 16u, fHeight);
        return dst;
    }

    /// <summary>
    /// The box's 12 edges as one line list in Color, corners from the matrix at +60 (position
    /// plus or minus each scaled axis). fSize, the model's size, is not needed: the box has its own.
    /// </summary>
    internal static void Obb_Render(SeleneTool.SObbData* pObb, uint Color, float fSize)
    {
        float* m = (float*)pObb + 15;
        float* c = stackalloc float[24];
        for (int i = 0; i < 8; i++)
        {
            for (int k = 0; k < 3; k++)
            {
                c[i * 3 + k] = m[12 + k] + ((i & 1) != 0 ? m[k] : -m[k]) + ((i & 2) != 0 ? m[4 + k] : -m[4 + k]) + ((i & 4) != 0 ? m[8 + k] : -m[8 + k]);
            }
        }
        float* v = stackalloc float[24 * 4];
        int n = 0;
        for (int i = 0; i < 8; i++)
        {
            for (int bit = 1; bit < 8; bit <<= 1)
            {
                if ((i & bit) == 0)
                {
                    Renderer_Vertex(v, n++, c[i * 3], c[i * 3 + 1], c[i * 3 + 2], Color);
                    int j = (i | bit) * 3;
                    Renderer_Vertex(v, n++, c[j], c[j + 1], c[j + 2], Color);
                }
            }
        }
        Renderer_DrawLines(v, 12);
    }

    /// <summary>
    /// The collision's face edges as a grey line list, then the edges of the faces whose attribute
    /// is Select as a red one. Normals are not drawn, so fSize is unused.
    /// </summary>
    internal static void CCollision_Render(SeleneTool.CCollision* pCollision, float fSize, int Select)
    {
        int faces = *(int*)((nint)pCollision + 308);
        byte* face = (byte*)*(int*)((nint)pCollision + 296), vert = (byte*)*(int*)((nint)pCollision + 300);
        float[] buffer = new float[faces * 24];
        fixed (float* v = buffer)
        {
            for (int pass = 0; pass < 2; pass++)
            {
                uint color = pass == 0 ? 0xFFC0C0C0u : 0xFFFF0000u;
                int n = 0;
                for (int f = 0; f < faces; f++)
                {
                    uint* idx = (uint*)(face + f * 32);
                    if (pass == 1 && (int)idx[7] != Select)
                    {
                        continue;
                    }
                    for (int e = 0; e < 6; e++)
                    {
                        float* p = (float*)(vert + idx[(e + 1) / 2 % 3] * 28);
                        Renderer_Vertex(v, n++, p[0], p[1], p[2], color);
                    }
                }
                Renderer_DrawLines(v, n / 2);
            }
        }
    }
}
