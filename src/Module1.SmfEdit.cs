/*
 * Module1's SMF edits: boxes, face flips, maps, collisions and drawing.
 */
using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    internal static void zl(ulong hFrame, float fRot) => SmfFrame_Rotate(hFrame, 0, fRot);
    internal static void zm(ulong hFrame, float fRot) => SmfFrame_Rotate(hFrame, 1, fRot);
    internal static void zn(ulong hFrame, float fRot) => SmfFrame_Rotate(hFrame, 2, fRot);
    internal static void aag(ulong hMesh, float fRot) => SmfMesh_Rotate(hMesh, 0, fRot);
    internal static void aah(ulong hMesh, float fRot) => SmfMesh_Rotate(hMesh, 1, fRot);
    internal static void aai(ulong hMesh, float fRot) => SmfMesh_Rotate(hMesh, 2, fRot);

    internal static void SmfFrame_Rotate(ulong hFrame, int Axis, float fRot)
    {
        if (hFrame != 0)
        {
            Obb_Rotate((SeleneTool.SObbData*)((nint)hFrame + 368), Axis, fRot);
        }
    }

    internal static void SmfMesh_Rotate(ulong hMesh, int Axis, float fRot)
    {
        if (hMesh != 0)
        {
            Obb_Rotate((SeleneTool.SObbData*)((nint)hMesh + 5604), Axis, fRot);
        }
    }

    /// <summary>
    /// Turns the box's other two axes about its own axis Axis (0 X, 1 Y, 2 Z) by fRot radians, as
    /// D3DXMatrixRotationX/Y/Z turn the unit axes (about X, Y goes towards Z), then akf.
    /// </summary>
    internal static void Obb_Rotate(SeleneTool.SObbData* _this, int Axis, float fRot)
    {
        float* b = (float*)_this + 3 + (Axis + 1) % 3 * 3;
        float* c = (float*)_this + 3 + (Axis + 2) % 3 * 3;
        float cos = MathF.Cos(fRot), sin = MathF.Sin(fRot);
        for (int i = 0; i < 3; i++)
        {
            float bi = b[i];
            b[i] = cos * bi + sin * c[i];
            c[i] = cos * c[i] - sin * bi;
        }
        akf(_this);
    }

    /// <summary>
    /// Reverses every triangle's winding (the second and third index change places) and negates
    /// the vertex normals; the mesh's collision follows: its faces' winding, planes and vertex normals.
    /// </summary>
    internal static void anz(SeleneTool.SMF.CMesh* _this)
    {
        uint* idx = (uint*)*(int*)((nint)_this + 6088);
        for (int f = 0; f < *(int*)((nint)_this + 5600); f++, idx += 3)
        {
            (idx[1], idx[2]) = (idx[2], idx[1]);
        }
        byte* v = (byte*)*(int*)((nint)_this + 6084);
        for (int i = 0; i < *(int*)((nint)_this + 5596); i++)
        {
            Vec_Negate((float*)(v + i * 52 + 12), 3);
        }
        SeleneTool.CCollision* col = SmfMesh_GetCollision(_this);
        for (uint f = 0; f < CCollision_GetFaceCount(col); f++)
        {
            uint* face = (uint*)CCollision_GetFace(col, f);
            (face[1], face[2]) = (face[2], face[1]);
            Vec_Negate((float*)(face + 3), 4);
        }
        for (uint i = 0; i < CCollision_GetVertexCount(col); i++)
        {
            Vec_Negate((float*)((byte*)CCollision_GetVertex(col, i) + 12), 3);
        }
    }

    static void Vec_Negate(float* p, int Count)
    {
        for (int i = 0; i < Count; i++)
        {
            p[i] = -p[i];
        }
    }

    /// <summary>
    /// Fits the mesh's box to its vertices: the axes are the eigenvectors of the positions'
    /// covariance (cyclic Jacobi rotations, SmfModel_JacobiRotate), the centre and half extents
    /// come from the vertices' reach along each axis, then akf.
    /// </summary>
    internal static void aoj(SeleneTool.SMF.CMesh* _this)
    {
        int n = *(int*)((nint)_this + 5596);
        byte* vtx = (byte*)*(int*)((nint)_this + 6084);
        if (n == 0)
        {
            return;
        }
        float* mean = stackalloc float[3];
        for (int i = 0; i < n; i++)
        {
            for (int k = 0; k < 3; k++)
            {
                mean[k] += ((float*)(vtx + i * 52))[k] / n;
            }
        }
        float* a = stackalloc float[9];
        float* e = stackalloc float[9];
        for (int i = 0; i < n; i++)
        {
            float* p = (float*)(vtx + i * 52);
            for (int r = 0; r < 9; r++)
            {
                a[r] += (p[r / 3] - mean[r / 3]) * (p[r % 3] - mean[r % 3]) / n;
            }
        }
        e[0] = e[4] = e[8] = 1f;
        var A = (SeleneTool.SMF.MATRIX3x3*)a;
        var E = (SeleneTool.SMF.MATRIX3x3*)e;
        for (int sweep = 0; sweep < 50; sweep++)
        {
            for (int pq = 0; pq < 3; pq++)
            {
                int p = pq == 2 ? 1 : 0, q = pq == 0 ? 1 : 2, j = 3 - p - q;
                float apq = a[p * 3 + q];
                if (MathF.Abs(apq) <= 1e-12f * (MathF.Abs(a[p * 4]) + MathF.Abs(a[q * 4])))
                {
                    continue;
                }
                // Numerical Recipes' rotation: t = tan, s = sin, tau = s / (1 + cos).
                float theta = (a[q * 4] - a[p * 4]) / (2f * apq);
                float t = 1f / (MathF.Abs(theta) + MathF.Sqrt(theta * theta + 1f));
                t = theta < 0f ? -t : t;
                float c = 1f / MathF.Sqrt(t * t + 1f), s = t * c, tau = s / (1f + c);
                a[p * 4] -= t * apq;
                a[q * 4] += t * apq;
                a[p * 3 + q] = a[q * 3 + p] = 0f;
                SmfModel_JacobiRotate(null, A, s, tau, j, p, j, q);
                a[p * 3 + j] = a[j * 3 + p];
                a[q * 3 + j] = a[j * 3 + q];
                for (int r = 0; r < 3; r++)
                {
                    SmfModel_JacobiRotate(null, E, s, tau, r, p, r, q);
                }
            }
        }
        float* box = (float*)((nint)_this + 5604);
        new Span<float>(box, 3).Clear();
        for (int k = 0; k < 3; k++)
        {
            float* axis = box + 3 + k * 3;
            axis[0] = e[k];
            axis[1] = e[3 + k];
            axis[2] = e[6 + k];
            float lo = float.MaxValue, hi = float.MinValue;
            for (int i = 0; i < n; i++)
            {
                float* p = (float*)(vtx + i * 52);
                float d = p[0] * axis[0] + p[1] * axis[1] + p[2] * axis[2];
                lo = MathF.Min(lo, d);
                hi = MathF.Max(hi, d);
            }
            for (int c = 0; c < 3; c++)
            {
                box[c] += axis[c] * (lo + hi) * 0.5f;
            }
            box[12 + k] = (hi - lo) * 0.5f;
        }
        akf((SeleneTool.SObbData*)box);
    }

    internal static void acj(ulong hMaterial, sbyte* pFileName) => SmfMaterial_LoadMap(hMaterial, 0, pFileName);
    internal static void acm(ulong hMaterial, sbyte* pFileName) => SmfMaterial_LoadMap(hMaterial, 1, pFileName);
    internal static void acp(ulong hMaterial, sbyte* pFileName) => SmfMaterial_LoadMap(hMaterial, 2, pFileName);
    internal static void acs(ulong hMaterial, sbyte* pFileName) => SmfMaterial_LoadMap(hMaterial, 3, pFileName);

    /// <summary>A map file into texture slot No (3, the cube environment map, loads as a cube); a Logout line when it cannot be read.</summary>
    internal static void SmfMaterial_LoadMap(ulong hMaterial, int No, sbyte* pFileName)
    {
        if (hMaterial != 0 && !Texture_LoadSlot((int*)((nint)hMaterial + 292 + No * 4), (sbyte*)((nint)hMaterial + 312 + No * 260), pFileName, No == 3))
        {
            SeleneToolNET.SMF.Model.Logout("texture not loaded: " + new string(pFileName));
        }
    }

    internal static void apt(SeleneTool.SMF.CModel* _this, SeleneTool.CCollision* pCollision)
    {
        var mesh = (SeleneTool.SMF.CMesh*)*(int*)((nint)_this + 56);
        // CCollision_Copy frees the target's lists first, so a collision is not copied onto itself.
        if (mesh != null && SmfMesh_GetCollision(mesh) != pCollision)
        {
            CCollision_Copy(SmfMesh_GetCollision(mesh), pCollision);
        }
    }

    internal static void aoz(SeleneTool.SMF.CModel* _this)
    {
        SmfModel_DrawMeshes(_this);
    }

    internal static void apa(SeleneTool.SMF.CModel* _this)
    {
        if (Renderer_Device != null)
        {
            IDirect3DDevice9_SetRenderState(Renderer_Device, D3DRS_FILLMODE, D3DFILL_WIREFRAME);
            SmfModel_DrawMeshes(_this);
            IDirect3DDevice9_SetRenderState(Renderer_Device, D3DRS_FILLMODE, D3DFILL_SOLID);
        }
    }

    /// <summary>
    /// Draws every mesh's triangles grouped by material: one indexed draw per material that has
    /// faces, with its diffuse texture at stage 0 and its diffuse colour as the texture factor, so
    /// that a material is one state change and one draw however its faces lie in the index data.
    /// A mesh without materials is drawn once, untextured and white.
    /// </summary>
    static void SmfModel_DrawMeshes(SeleneTool.SMF.CModel* _this)
    {
        if (Renderer_Device == null)
        {
            return;
        }
        IDirect3DDevice9_SetFVF(Renderer_Device, D3DFVF_XYZ | D3DFVF_NORMAL | D3DFVF_TEX1);
        for (byte* mesh = (byte*)*(int*)((nint)_this + 36); mesh != null; mesh = (byte*)*(int*)(mesh + 8))
        {
            int faces = *(int*)(mesh + 5600);
            uint* idx = (uint*)*(int*)(mesh + 6088);
            uint* mtrlOf = (uint*)*(int*)(mesh + 6092);
            uint[] group = new uint[faces * 3];
            for (uint m = 0; m < Math.Max(*(uint*)(mesh + 304), 1u); m++)
            {
                byte* mtrl = (byte*)SmfMesh_GetMaterial((SeleneTool.SMF.CMesh*)mesh, m);
                int count = 0;
                for (int f = 0; f < faces; f++)
                {
                    if (mtrlOf[f] == m)
                    {
                        group[count * 3] = idx[f * 3];
                        group[count * 3 + 1] = idx[f * 3 + 1];
                        group[count * 3 + 2] = idx[f * 3 + 2];
                        count++;
                    }
                }
                if (count == 0)
                {
                    continue;
                }
                uint argb = 0xFFFFFFFFu;
                for (int k = 0; mtrl != null && k < 4; k++)
                {
                    argb = argb << 8 | (uint)(Math.Clamp(((float*)(mtrl + 1612))[(k + 3) % 4], 0f, 1f) * 255f + 0.5f);
                }
                IDirect3DDevice9_SetTexture(Renderer_Device, 0u, mtrl == null ? null : (IDirect3DBaseTexture9*)*(int*)(mtrl + 292));
                IDirect3DDevice9_SetRenderState(Renderer_Device, D3DRS_TEXTUREFACTOR, argb);
                fixed (uint* g = group)
                {
                    IDirect3DDevice9_DrawIndexedPrimitiveUP(Renderer_Device, D3DPT_TRIANGLELIST, 0u, (uint)*(int*)(mesh + 5596), (uint)count, g, D3DFMT_INDEX32, (void*)*(int*)(mesh + 6084), 52u);
                }
            }
        }
        IDirect3DDevice9_SetTexture(Renderer_Device, 0u, null);
    }
}
