/*
 * Module1's SMF files: what both loaders share (boxes, collision, size), the .smf saver (aoy) and
 * loader (yt, CLoaderFromSMF), Release (aox), GetSize and meshes by index. The .smf layout is in
 * the README: a header ('SMF ', version 1), then chunks STM_CHUNK { id; size; } and size bytes.
 */
using System;
using System.IO;
using SeleneTool;
using SeleneTool.SMF;
using Smf = SeleneToolNET.SMF.Model;

internal unsafe partial class Module1
{
    internal static float aph(CModel* _this) => *(float*)((byte*)_this + 60);

    internal static CMesh* zv(ulong hModel, int No)
    {
        byte* mesh = Smf_Head((byte*)hModel + 32);
        for (; mesh != null && No > 0; No--)
        {
            mesh = Smf_Next(mesh);
        }
        return No < 0 ? null : (CMesh*)mesh;
    }

    static byte* Smf_Head(byte* pList) => (byte*)*(int*)(pList + 4);
    static byte* Smf_Next(byte* pObject) => (byte*)*(int*)(pObject + 8);

    /// <summary>Frees every frame, mesh (buffers, materials and their textures, collision) and animation set; the lists are left empty.</summary>
    internal static void aox(CModel* _this)
    {
        byte* model = (byte*)_this;
        for (byte* f = Smf_Head(model + 16), next; f != null; f = next)
        {
            next = Smf_Next(f);
            delete(f);
        }
        for (byte* mesh = Smf_Head(model + 32), next; mesh != null; mesh = next)
        {
            next = Smf_Next(mesh);
            for (byte* m = Smf_Head(mesh + 292), n; m != null; m = n)
            {
                n = Smf_Next(m);
                for (int k = 0; k < 5; k++)
                {
                    IDirect3DBaseTexture9_Release((IDirect3DBaseTexture9*)*(int*)(m + 292 + k * 4));
                }
                delete(m);
            }
            CCollision_Release(SmfMesh_GetCollision((CMesh*)mesh));
            delete((void*)*(int*)(mesh + 6084));
            delete((void*)*(int*)(mesh + 6088));
            delete((void*)*(int*)(mesh + 6092));
            delete(mesh);
        }
        for (byte* set = Smf_Head(model + 64), next; set != null; set = next)
        {
            next = Smf_Next(set);
            for (byte* a = Smf_Head(set + 292), n; a != null; a = n)
            {
                n = Smf_Next(a);
                delete((void*)*(int*)(a + 308));
                delete((void*)*(int*)(a + 312));
                delete((void*)*(int*)(a + 316));
                delete(a);
            }
            delete(set);
        }
        new Span<byte>(model + 16, 32).Clear();
        new Span<byte>(model + 64, 16).Clear();
    }

    /// <summary>A box with unit axes around the positions of Count 52-byte vertices.</summary>
    static void Smf_FitBox(SObbData* pBox, byte* pVertices, int Count)
    {
        D3DXVECTOR3 lo = new() { x = float.MaxValue, y = float.MaxValue, z = float.MaxValue }, hi = new() { x = -float.MaxValue, y = -float.MaxValue, z = -float.MaxValue };
        for (int i = 0; i < Count; i++)
        {
            Smf_Extend((float*)&lo, (float*)&hi, (float*)(pVertices + i * 52));
        }
        if (Count > 0)
        {
            Obb_FromMinMax(pBox, &lo, &hi);
        }
    }

    static void Smf_Extend(float* pMin, float* pMax, float* pPoint)
    {
        for (int c = 0; c < 3; c++)
        {
            pMin[c] = MathF.Min(pMin[c], pPoint[c]);
            pMax[c] = MathF.Max(pMax[c], pPoint[c]);
        }
    }

    /// <summary>Gives every frame that is a bone the box of the vertices it moves (weight above 0) and turns that box on.</summary>
    static void SmfModel_FitBoneBoxes(CModel* _this)
    {
        byte* model = (byte*)_this;
        int n = *(int*)(model + 28);
        var box = new float[n * 6];
        var used = new bool[n];
        Array.Fill(box, float.MaxValue);
        fixed (float* b = box)
        {
            for (byte* mesh = Smf_Head(model + 32); mesh != null; mesh = Smf_Next(mesh))
            {
                byte* v = (byte*)*(int*)(mesh + 6084);
                for (int i = 0; i < *(int*)(mesh + 5596); i++, v += 52)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        int f = ((int*)(mesh + 5432))[v[48 + k]];
                        if (((float*)v)[8 + k] > 0f && f >= 0)
                        {
                            if (!used[f])
                            {
                                used[f] = true;
                                b[f * 6 + 3] = b[f * 6 + 4] = b[f * 6 + 5] = -float.MaxValue;
                            }
                            Smf_Extend(b + f * 6, b + f * 6 + 3, (float*)v);
                        }
                    }
                }
            }
            byte* frame = Smf_Head(model + 16);
            for (int f = 0; f < n; f++, frame = Smf_Next(frame))
            {
                if (used[f])
                {
                    Obb_FromMinMax((SObbData*)(frame + 368), (D3DXVECTOR3*)(b + f * 6), (D3DXVECTOR3*)(b + f * 6 + 3));
                    frame[364] = 1;
                }
            }
        }
    }

    /// <summary>What both loaders end with: the size (the diagonal of all vertices' bounds), both box flags on, the counts in a Logout line.</summary>
    static void SmfModel_Finish(CModel* _this)
    {
        byte* model = (byte*)_this;
        D3DXVECTOR3 lo = new() { x = float.MaxValue, y = float.MaxValue, z = float.MaxValue }, hi = new() { x = -float.MaxValue, y = -float.MaxValue, z = -float.MaxValue };
        int materials = 0;
        for (byte* mesh = Smf_Head(model + 32); mesh != null; mesh = Smf_Next(mesh))
        {
            materials += *(int*)(mesh + 304);
            for (int i = 0; i < *(int*)(mesh + 5596); i++)
            {
                Smf_Extend((float*)&lo, (float*)&hi, (float*)(*(int*)(mesh + 6084) + i * 52));
            }
        }
        float dx = hi.x - lo.x, dy = hi.y - lo.y, dz = hi.z - lo.z;
        *(float*)(model + 60) = lo.x <= hi.x ? MathF.Sqrt(dx * dx + dy * dy + dz * dz) : 0f;
        model[48] = model[49] = 1;
        Smf.Logout($"{*(int*)(model + 28)} frames, {*(int*)(model + 44)} meshes, {materials} materials, {*(int*)(model + 76)} animation sets, size {*(float*)(model + 60)}");
    }

    /// <summary>
    /// Writes the mesh's collision from its triangles: its vertices (position, normal, the
    /// attribute of a face that uses it), its faces grouped by material with their planes, and an
    /// attribute (material, first face, face count) per material.
    /// </summary>
    internal static void SmfMesh_BuildCollision(CMesh* _this)
    {
        byte* mesh = (byte*)_this;
        CCollision* col = SmfMesh_GetCollision(_this);
        uint nv = *(uint*)(mesh + 5596), nf = *(uint*)(mesh + 5600), nAttr = Math.Max(*(uint*)(mesh + 304), 1u);
        byte* v = (byte*)*(int*)(mesh + 6084);
        uint* idx = (uint*)*(int*)(mesh + 6088), fm = (uint*)*(int*)(mesh + 6092);
        CCollision_CreateAttributeList(col, nAttr);
        CCollision_CreateFaceList(col, nf);
        CCollision_CreateVertexList(col, nv);
        for (uint i = 0; i < nv; i++)
        {
            Buffer.MemoryCopy(v + i * 52, CCollision_GetVertex(col, i), 24, 24);
        }
        uint next = 0;
        for (uint a = 0; a < nAttr; a++)
        {
            uint* attr = (uint*)CCollision_GetAttribute(col, a);
            attr[0] = a;
            attr[1] = next;
            for (uint f = 0; f < nf; f++)
            {
                if (fm[f] != a)
                {
                    continue;
                }
                uint* face = (uint*)CCollision_GetFace(col, next++);
                for (int k = 0; k < 3; k++)
                {
                    face[k] = idx[f * 3 + k];
                    ((uint*)CCollision_GetVertex(col, face[k]))[6] = a;
                }
                D3DXPlaneFromPoints((D3DXPLANE*)(face + 3), (D3DXVECTOR3*)(v + face[0] * 52), (D3DXVECTOR3*)(v + face[1] * 52), (D3DXVECTOR3*)(v + face[2] * 52));
                face[7] = a;
            }
            attr[2] = next - attr[1];
        }
    }

    /// <summary>The loader helpers: the mesh's collision takes Count attributes, faces or vertices.</summary>
    internal static void aoo(CMesh* pMesh, SCollisionAttribute* pData, uint Count)
    {
        CCollision_CreateAttributeList(SmfMesh_GetCollision(pMesh), Count);
        Buffer.MemoryCopy(pData, CCollision_GetAttribute(SmfMesh_GetCollision(pMesh), 0), Count * 12, Count * 12);
    }

    internal static void aon(CMesh* pMesh, SCollisionFace* pData, uint Count)
    {
        CCollision_CreateFaceList(SmfMesh_GetCollision(pMesh), Count);
        Buffer.MemoryCopy(pData, CCollision_GetFace(SmfMesh_GetCollision(pMesh), 0), Count * 32, Count * 32);
    }

    internal static void aom(CMesh* pMesh, SCollisionVertex* pData, uint Count)
    {
        CCollision_CreateVertexList(SmfMesh_GetCollision(pMesh), Count);
        Buffer.MemoryCopy(pData, CCollision_GetVertex(SmfMesh_GetCollision(pMesh), 0), Count * 28, Count * 28);
    }

    internal static CModel* yt(sbyte* pFileName)
    {
        throw new NotImplementedException("SMF SaveToSMF / LoadFromSMF (jobs 11, 12)");
    }
    internal static void aoy(CModel* _this, sbyte* pFileName)
    {
        throw new NotImplementedException("SMF SaveToSMF / LoadFromSMF (jobs 11, 12)");
    }
}
