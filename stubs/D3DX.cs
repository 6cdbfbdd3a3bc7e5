/*
 * Stand-in for the D3DX texture and font helpers: D3DXSaveTextureToFileA (writes a 32-bit
 * uncompressed TGA of the texture's pixels), D3DXComputeNormalMap (normals from height
 * differences), and D3DXCreateFontA with the font's DrawText (recorded as a "DrawText" call with
 * the text, position and colour) and Release. A font is arena memory: +0 device, +4 height.
 */
using System;
using System.IO;

internal struct ID3DXFont { }

internal unsafe partial class Module1
{
    /// <summary>Writes the texture's first face as a TGA, rows from the top; D3DERR_INVALIDCALL for other formats or an unwritable file.</summary>
    public static int D3DXSaveTextureToFileA(sbyte* pFileName, _D3DXIMAGE_FILEFORMAT Format, IDirect3DBaseTexture9* pTexture, tagPALETTEENTRY* pPalette)
    {
        if (Format != _D3DXIMAGE_FILEFORMAT.D3DXIFF_TGA)
        {
            return D3DERR_INVALIDCALL;
        }
        int w = *(int*)pTexture, h = *((int*)pTexture + 1);
        byte[] file = new byte[18 + w * h * 4];
        file[2] = 2;    // uncompressed true colour
        file[12] = (byte)w;
        file[13] = (byte)(w >> 8);
        file[14] = (byte)h;
        file[15] = (byte)(h >> 8);
        file[16] = 32;
        file[17] = 0x28;    // 8 alpha bits, origin top left
        new ReadOnlySpan<byte>((void*)*((int*)pTexture + 2), w * h * 4).CopyTo(file.AsSpan(18));
        try
        {
            File.WriteAllBytes(new string(pFileName).Replace('\\', '/'), file);
            return D3D_OK;
        }
        catch (Exception)
        {
            return D3DERR_INVALIDCALL;
        }
    }

    /// <summary>
    /// pTexture (same size as pSrcTexture) gets the normal map of pSrcTexture's heights: a height is
    /// the mean of the channels in Channel (1 red, 2 blue, 4 green, 8 alpha; 16 luminance = red,
    /// green, blue) over 255. Each texel's normal is normalize(-dh/dx * Amplitude, -dh/dy *
    /// Amplitude, 1) from central differences (one-sided at the edges, y down the rows), stored as
    /// BGR = (n + 1) / 2 * 255, alpha 255.
    /// </summary>
    public static int D3DXComputeNormalMap(IDirect3DTexture9* pTexture, IDirect3DTexture9* pSrcTexture, tagPALETTEENTRY* pSrcPalette, uint Flags, uint Channel, float Amplitude)
    {
        int w = *(int*)pSrcTexture, h = *((int*)pSrcTexture + 1);
        byte* src = (byte*)*((int*)pSrcTexture + 2), dst = (byte*)*((int*)pTexture + 2);
        uint mask = (Channel & 16u) != 0 ? 7u : Channel;
        float[] height = new float[w * h];
        for (int i = 0; i < w * h; i++)
        {
            // BGRA in memory: red is byte 2, green 1, blue 0, alpha 3.
            int sum = 0, n = 0;
            for (int bit = 0; bit < 4; bit++)
            {
                if ((mask & (1u << bit)) != 0)
                {
                    sum += src[i * 4 + bit switch { 0 => 2, 1 => 0, 2 => 1, _ => 3 }];
                    n++;
                }
            }
            height[i] = n == 0 ? 0f : sum / (255f * n);
        }
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                int x0 = Math.Max(x - 1, 0), x1 = Math.Min(x + 1, w - 1), y0 = Math.Max(y - 1, 0), y1 = Math.Min(y + 1, h - 1);
                float dx = x1 > x0 ? (height[y * w + x1] - height[y * w + x0]) / (x1 - x0) : 0f;
                float dy = y1 > y0 ? (height[y1 * w + x] - height[y0 * w + x]) / (y1 - y0) : 0f;
                D3DXVECTOR3 nrm = new() { x = -dx * Amplitude, y = -dy * Amplitude, z = 1f };
                D3DXVec3Normalize(&nrm, &nrm);
                byte* d = dst + (y * w + x) * 4;
                d[2] = (byte)((nrm.x + 1f) * 127.5f + 0.5f);
                d[1] = (byte)((nrm.y + 1f) * 127.5f + 0.5f);
                d[0] = (byte)((nrm.z + 1f) * 127.5f + 0.5f);
                d[3] = 255;
            }
        }
        return D3D_OK;
    }

    /// <summary>Keeps the device and Height; the other values are kept nowhere.</summary>
    public static int D3DXCreateFontA(IDirect3DDevice9* pDevice, int Height, uint Width, uint Weight, uint MipLevels, int Italic, uint CharSet, uint OutputPrecision, uint Quality, uint PitchAndFamily, sbyte* pFaceName, ID3DXFont** ppFont)
    {
        int* font = (int*)@new(8u);
        font[0] = (int)pDevice;
        font[1] = Height;
        *ppFont = (ID3DXFont*)font;
        return D3D_OK;
    }

    /// <summary>Records the text (Count bytes, or up to its end when negative) at the rectangle's top left; returns the text height.</summary>
    public static int ID3DXFont_DrawTextA(ID3DXFont* _this, void* pSprite, sbyte* pString, int Count, tagRECT* pRect, uint Format, uint Color)
    {
        D3D_Record(new("DrawText", Color: Color, X: pRect->left, Y: pRect->top, Text: Count < 0 ? new string(pString) : new string(pString, 0, Count)));
        return *((int*)_this + 1);
    }

    public static void ID3DXFont_Release(ID3DXFont* _this)
    {
        delete(_this);
    }
}
