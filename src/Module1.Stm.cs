/*
 * Module1's STM models: .stm files read and written, meshes, materials, collisions and drawing.
 * The file (README, "STM files"): the bytes "STM\0", int version 1, then chunks STM_CHUNK
 * { id, size } each followed by size bytes of data; ids are four characters as MSVC writes 'ABCD'
 * (first character in the high byte). Offsets of the objects: see SeleneTool.STM in SeleneTool.cs.
 */
using System;
using System.IO;
using System.Text;
using Stm = SeleneToolNET.STM.Model;

internal unsafe partial class Module1
{
    /// <summary>
    /// Ids are compared with each chunk header's first four bytes, read as a little-endian uint.
    /// STM_MAGIC is compared the same way with the file's first four bytes.
    /// </summary>
    const uint STM_MAGIC = 0x004D5453, STM_MODL = 0x4D4F444C, STM_FRAM = 0x4652414D, STM_XFRM = 0x5846524D, STM_MESH = 0x4D455348, STM_MTRL = 0x4D54524C, STM_COLL = 0x434F4C4C;
    const uint STM_NAME = 0x4E414D45, STM_OPTA = 0x4F505441, STM_OPTB = 0x4F505442, STM_OPTC = 0x4F505443, STM_OPTD = 0x4F505444, STM_OPTE = 0x4F505445, STM_VALU = 0x56414C55, STM_PARM = 0x5041524D, STM_MAP0 = 0x4D415030;
    const uint STM_IDX4 = 0x49445834, STM_IDX2 = 0x49445832, STM_OBB = 0x004F4242, STM_REND = 0x52454E44, STM_C_AT = 0x435F4154, STM_C_FC = 0x435F4643, STM_C_VX = 0x435F5658;
    /// <summary>Vertex streams V_PC V_N V_B V_UV (pointers at mesh +292 +296 +300 +304): their ids and strides.</summary>
    static readonly uint[] StmMesh_StreamIds = { 0x565F5043, 0x00565F4E, 0x00565F42, 0x565F5556 };
    /// <summary>
    /// Bytes per vertex, in StmMesh_StreamIds order; V_PC's 16 bytes are a position and a 4-byte
    /// colour.
    /// </summary>
    static readonly int[] StmMesh_StreamStrides = { 16, 12, 12, 8 };
    /// <summary>The material option bytes that OPTA..OPTE set (ReadMaterialOptionA..E).</summary>
    static readonly int[] StmMaterial_Options = { 386, 378, 377, 379, 376 };

    /// <summary>A model from a .stm file; 0 after a Logout line when the file is missing, short or not an .stm file.</summary>
    internal static SeleneTool.STM.CModel* acx(sbyte* pFileName)
    {
        string name = new string(pFileName);
        CFile file;
        if (!CFile_Open(&file, pFileName, false))
        {
            Stm.Logout($"STM: cannot open {name}");
            return null;
        }
        uint size = CFile_GetSize(&file);
        // One buffer holds the whole file, and chunk data pointers point into it until it is
        // deleted.
        byte* data = (byte*)@new(size);
        // Needs a full read, the 8-byte header, the magic and version 1.
        bool ok = CFile_Read(&file, data, size) == size && size >= 8 && *(uint*)data == STM_MAGIC && *(int*)(data + 4) == 1;
        CFile_Close(&file);
        // A bad file still gets a model and a loader; the loop is skipped and the error path frees
        // them.
        string error = ok ? null : $"STM: {name} is not an .stm file";
        // Before any chunk, the float at +192 is 1 and the int at +208 is -1; a MODL chunk
        // replaces the float.
        var model = (SeleneTool.STM.CModel*)@new((uint)sizeof(SeleneTool.STM.CModel));
        *(float*)((nint)model + 192) = 1f;
        *(int*)((nint)model + 208) = -1;
        SeleneTool.STM.CLoaderFromSTM loader;
        StmLoaderFromStm_Construct(&loader, model);
        Stm.Logout($"STM: loading {name}");
        for (uint pos = 8; ok && pos < size;)
        {
            bool whole = size - pos >= 8;
            uint id = whole ? *(uint*)(data + pos) : 0, n = whole ? *(uint*)(data + pos + 4) : 0;
            byte* p = data + pos + 8;
            // A chunk is broken if its header is cut, its data runs past the end, or it is shorter
            // than its id needs: 60 bytes for FRAM and XFRM, 16 for MODL, 4 for MESH. At size 100
            // and pos 90, n = 5 fails, since only 2 bytes follow the header.
            if (!whole || n > size - pos - 8 || n < (id == STM_FRAM || id == STM_XFRM ? 60u : id == STM_MODL ? 16u : id == STM_MESH ? 4u : 0u))
            {
                error = $"STM: {name}: truncated or broken chunk at byte {pos}";
                break;
            }
            Stm.Progress(0, (int)n);
            // Unknown ids are passed over by their size.
            switch (id)
            {
                case STM_MODL:
                    Buffer.MemoryCopy(p, (byte*)model + 16, 12, 12);
                    *(float*)((nint)model + 192) = *(float*)(p + 12);
                    break;
                case STM_FRAM: StmLoaderFromStm_ReadFrame(&loader, p, n); break;
                case STM_XFRM: StmLoaderFromStm_ReadExtraFrame(&loader, p, n); break;
                case STM_MESH: StmLoaderFromStm_ReadMesh(&loader, p, n); break;
                // Map names are read relative to the .stm file's folder.
                case STM_MTRL: StmLoaderFromStm_ReadMaterial(&loader, p, n, Path.GetDirectoryName(name)); break;
                case STM_COLL: StmLoaderFromStm_ReadCollision(&loader, p, n); break;
            }
            Stm.Progress((int)n, (int)n);
            // A chunk at byte 8 with n = 16 moves pos to 32.
            pos += 8 + n;
            Stm.ProgressAll((int)pos, (int)size);
        }
        // The loader and the buffer are freed on both paths; avl and delete free the model only on
        // error.
        StmLoaderFromStm_Destruct(&loader);
        delete(data);
        if (error != null)
        {
            Stm.Logout(error);
            avl(model);
            delete(model);
            return null;
        }
        // Runs only for a model loaded without error.
        StmModel_UpdateNodeCount(model);
        // Counts are read at base + 12 of each list (meshes 48, frames 64, extra frames 80,
        // materials 96, collisions 112); +28 is logged as octree nodes.
        Stm.Logout($"STM: {*(int*)((nint)model + 60)} meshes, {*(int*)((nint)model + 108)} materials, {*(int*)((nint)model + 76)} frames ({*(int*)((nint)model + 28)} octree nodes), {*(int*)((nint)model + 92)} extra frames, {*(int*)((nint)model + 124)} collisions");
        return model;
    }

    /// <summary>A material chunk: sub-chunks NAME, OPTA..OPTE, VALU, PARM and MAP0..MAP3 (the four maps' file names; their textures are loaded, a relative name from Folder).</summary>
    internal static void StmLoaderFromStm_ReadMaterial(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, string Folder)
    {
        var m = (SeleneTool.STM.CMaterial*)@new((uint)sizeof(SeleneTool.STM.CMaterial));
        // The material is added before its sub-chunks are read, so an empty MTRL chunk still adds
        // one.
        List_Add((byte*)*(int*)_this + 96, m);
        // Reading stops at the first sub-chunk whose header or data overruns Size, and the rest is
        // ignored.
        for (uint pos = 0; Size - pos >= 8 && *(uint*)(pData + pos + 4) <= Size - pos - 8; pos += 8 + *(uint*)(pData + pos + 4))
        {
            uint id = *(uint*)(pData + pos), n = *(uint*)(pData + pos + 4);
            byte* p = pData + pos + 8;
            if (id == STM_NAME)
            {
                StmFile_ReadText((sbyte*)m + 32, p, n);
            }
            else if (id - STM_MAP0 < 4u)
            {
                StmFile_ReadText((sbyte*)m + 392 + (id - STM_MAP0) * 260, p, n);
                fixed (byte* f = Encoding.UTF8.GetBytes(Path.Combine(Folder, new string((sbyte*)m + 392 + (id - STM_MAP0) * 260)) + "\0"))
                {
                    // The map loads from Folder joined with the name, and a rooted name stays as
                    // is. The slot's name field goes along and is rewritten from the chunk right
                    // after, so avm saves it unchanged.
                    StmMaterial_LoadMap((ulong)m, (int)(id - STM_MAP0), (sbyte*)f);
                }
                StmFile_ReadText((sbyte*)m + 392 + (id - STM_MAP0) * 260, p, n);   // the name as the file wrote it
            }
            else if (n >= (id == STM_PARM ? 8u : 4u))
            {
                switch (id)
                {
                    case STM_OPTA: StmLoaderFromStm_ReadMaterialOptionA(_this, p, n, m); break;
                    case STM_OPTB: StmLoaderFromStm_ReadMaterialOptionB(_this, p, n, m); break;
                    case STM_OPTC: StmLoaderFromStm_ReadMaterialOptionC(_this, p, n, m); break;
                    case STM_OPTD: StmLoaderFromStm_ReadMaterialOptionD(_this, p, n, m); break;
                    case STM_OPTE: StmLoaderFromStm_ReadMaterialOptionE(_this, p, n, m); break;
                    case STM_VALU: StmLoaderFromStm_ReadMaterialValue(_this, p, n, m); break;
                    case STM_PARM: StmLoaderFromStm_ReadMaterialParam(_this, p, n, m); break;
                }
            }
        }
    }

    /// <summary>Text of a chunk into a char[260], cut at 259 characters.</summary>
    static void StmFile_ReadText(sbyte* pDst, byte* pData, uint Size)
    {
        // Copies raw bytes, including a stored zero; a 300-byte name keeps 259 bytes and byte 259
        // becomes 0.
        Size = Math.Min(Size, 259u);
        Buffer.MemoryCopy(pData, pDst, Size, Size);
        pDst[Size] = 0;
    }

    /// <summary>Writes every chunk that acx reads.</summary>
    internal static void avm(SeleneTool.STM.CModel* _this, sbyte* pFileName)
    {
        byte* model = (byte*)_this;
        var w = new BinaryWriter(new MemoryStream());
        // The total object count feeds ProgressAll, which advances once per object written.
        int all = *(int*)(model + 60) + *(int*)(model + 76) + *(int*)(model + 92) + *(int*)(model + 108) + *(int*)(model + 124), done = 0;
        w.Write(STM_MAGIC);
        w.Write(1);
        w.Write(STM_MODL);
        // The 12 bytes from +16 and the float at +192, as acx reads them.
        w.Write(16);
        w.Write(new ReadOnlySpan<byte>(model + 16, 12));
        w.Write(*(float*)(model + 192));
        // A list's first node is at base + 4 and its count at base + 12, and each node links to
        // the next at +8.
        for (byte* f = (byte*)*(int*)(model + 68); f != null; f = (byte*)*(int*)(f + 8), Stm.ProgressAll(++done, all))
        {
            StmFile_WriteFrame(w, STM_FRAM, f);
        }
        for (byte* f = (byte*)*(int*)(model + 84); f != null; f = (byte*)*(int*)(f + 8), Stm.ProgressAll(++done, all))
        {
            StmFile_WriteFrame(w, STM_XFRM, f);
        }
        for (byte* m = (byte*)*(int*)(model + 100); m != null; m = (byte*)*(int*)(m + 8), Stm.ProgressAll(++done, all))
        {
            // StmFile_Close patches this nested chunk's size once its sub-chunks are written.
            long chunk = StmFile_Open(w, STM_MTRL);
            StmFile_WriteText(w, STM_NAME, m + 32);
            for (uint i = 0; i < 5; i++)
            {
                // OPTA + i pairs with StmMaterial_Options[i], and each option byte is written as a
                // 4-byte int.
                StmFile_Write(w, STM_OPTA + i, 4);
                w.Write((int)m[StmMaterial_Options[i]]);
            }
            StmFile_Write(w, STM_VALU, 4);
            w.Write(*(int*)(m + 372));
            // PARM, an int 0 followed by the float at +368, is written only when byte 384 is set.
            if (m[384] != 0)
            {
                StmFile_Write(w, STM_PARM, 8);
                w.Write(0);
                w.Write(*(float*)(m + 368));
            }
            for (uint i = 0; i < 4; i++)
            {
                if (m[392 + i * 260] != 0)
                {
                    StmFile_WriteText(w, STM_MAP0 + i, m + 392 + i * 260);
                }
            }
            StmFile_Close(w, chunk);
        }
        for (byte* m = (byte*)*(int*)(model + 52); m != null; m = (byte*)*(int*)(m + 8), Stm.ProgressAll(++done, all))
        {
            long chunk = StmFile_Open(w, STM_MESH);
            // The int 0 gives the MESH chunk the 4 bytes acx requires.
            w.Write(0);
            for (int i = 0; i < 4; i++)
            {
                if (*(int*)(m + 292 + i * 4) != 0)
                {
                    // The size is the vertex count at +312 times the stride, so 100 vertices give
                    // 1600 bytes of V_PC.
                    StmFile_Write(w, StmMesh_StreamIds[i], *(uint*)(m + 312) * (uint)StmMesh_StreamStrides[i], (byte*)*(int*)(m + 292 + i * 4));
                }
            }
            if (*(int*)(m + 320) != 0)
            {
                // The index size at +324 picks IDX2 or IDX4, at faces × 3 × index size bytes.
                StmFile_Write(w, *(int*)(m + 324) == 2 ? STM_IDX2 : STM_IDX4, *(uint*)(m + 316) * 3u * *(uint*)(m + 324), (byte*)*(int*)(m + 320));
            }
            // Writes 24 bytes from +124 of the box at +344, the same part StmFile_WriteFrame saves
            // for frames.
            StmFile_Write(w, STM_OBB, 24, m + 344 + 124);
            if (*(int*)(m + 340) != 0)
            {
                // The header declares count × 20 bytes, then each part writes its 20 bytes from
                // +292, as ats reads them.
                StmFile_Write(w, STM_REND, *(uint*)(m + 340) * 20u);
                for (byte* r = (byte*)*(int*)(m + 332); r != null; r = (byte*)*(int*)(r + 8))
                {
                    w.Write(new ReadOnlySpan<byte>(r + 292, 20));
                }
            }
            StmFile_Close(w, chunk);
        }
        for (byte* c = (byte*)*(int*)(model + 116); c != null; c = (byte*)*(int*)(c + 8), Stm.ProgressAll(++done, all))
        {
            long chunk = StmFile_Open(w, STM_COLL);
            // Records of 12, 32 and 28 bytes, the sizes atx, aty and atz divide by.
            StmFile_Write(w, STM_C_AT, *(uint*)(c + 304) * 12u, (byte*)*(int*)(c + 292));
            StmFile_Write(w, STM_C_FC, *(uint*)(c + 308) * 32u, (byte*)*(int*)(c + 296));
            StmFile_Write(w, STM_C_VX, *(uint*)(c + 312) * 28u, (byte*)*(int*)(c + 300));
            StmFile_Close(w, chunk);
        }
        // The file is built in memory first; a file that cannot be opened gets nothing, only a
        // Logout line.
        byte[] bytes = ((MemoryStream)w.BaseStream).ToArray();
        CFile file;
        if (!CFile_Open(&file, pFileName, true))
        {
            Stm.Logout($"STM: cannot write {new string(pFileName)}");
            return;
        }
        fixed (byte* p = bytes)
        {
            CFile_Write(&file, p, (uint)bytes.Length);
        }
        CFile_Close(&file);
        Stm.Logout($"STM: saved {new string(pFileName)} ({bytes.Length} bytes)");
    }

    /// <summary>A chunk header, then Size bytes from pData when it is given.</summary>
    static void StmFile_Write(BinaryWriter w, uint Id, uint Size, byte* pData = null)
    {
        w.Write(Id);
        w.Write(Size);
        // Without pData, the caller must write exactly Size bytes after the header.
        if (pData != null)
        {
            w.Write(new ReadOnlySpan<byte>(pData, (int)Size));
        }
    }

    static void StmFile_WriteText(BinaryWriter w, uint Id, byte* pText)
    {
        // The length includes the zero, so "a.png" is written as 6 bytes.
        int n = new ReadOnlySpan<byte>(pText, 260).IndexOf((byte)0) + 1;
        StmFile_Write(w, Id, (uint)n, pText);
    }

    /// <summary>The 60 bytes ReadFrame takes: eight child indices, the int at +328, the box's min and max.</summary>
    static void StmFile_WriteFrame(BinaryWriter w, uint Id, byte* pFrame)
    {
        StmFile_Write(w, Id, 60);
        // 36 bytes from +296 (the eight child indices and the int at +328), then 24 bytes from
        // +124 of the box at +332.
        w.Write(new ReadOnlySpan<byte>(pFrame + 296, 36));
        w.Write(new ReadOnlySpan<byte>(pFrame + 332 + 124, 24));
    }

    /// <summary>Starts a chunk whose size StmFile_Close fills in.</summary>
    static long StmFile_Open(BinaryWriter w, uint Id)
    {
        StmFile_Write(w, Id, 0);
        // The position after the header is where the data starts.
        return w.BaseStream.Position;
    }

    static void StmFile_Close(BinaryWriter w, long Start)
    {
        long end = w.BaseStream.Position;
        // The size field is the header's last 4 bytes: data from 108 to 150 writes 42 at 104, then
        // writing resumes at the end.
        w.Seek((int)Start - 4, SeekOrigin.Begin);
        w.Write((int)(end - Start));
        w.Seek((int)end, SeekOrigin.Begin);
    }

    /// <summary>Frees meshes (streams, render data), frames, extra frames, materials (textures) and collisions.</summary>
    internal static void avl(SeleneTool.STM.CModel* _this)
    {
        // Walks the five lists at 48, 64, 80, 96 and 112, each with its head at base + 4.
        for (int list = 48; list <= 112; list += 16)
        {
            byte* o = (byte*)*(int*)((nint)_this + list + 4);
            while (o != null)
            {
                // The next pointer is read before the node is deleted.
                byte* next = (byte*)*(int*)(o + 8);
                if (list == 48)
                {
                    // A mesh frees its four stream buffers, its index buffer and its REND parts.
                    foreach (int f in new[] { 292, 296, 300, 304, 320 })
                    {
                        delete((void*)*(int*)(o + f));
                    }
                    for (byte* r = (byte*)*(int*)(o + 332), rn; r != null; r = rn)
                    {
                        rn = (byte*)*(int*)(r + 8);
                        delete(r);
                    }
                }
                for (int t = 0; list == 96 && t < 4; t++)
                {
                    // Materials release the textures in their four map slots.
                    IDirect3DBaseTexture9_Release((IDirect3DBaseTexture9*)*(int*)(o + 292 + t * 4));
                }
                if (list == 112)
                {
                    CCollision_Release((SeleneTool.CCollision*)o);
                }
                delete(o);
                o = next;
            }
        }
        // Clears the five 16-byte list headers so the model is empty; the model itself is not
        // freed here.
        new Span<byte>((byte*)_this + 48, 80).Clear();
        *(int*)((nint)_this + 144) = 0;
    }

    /// <summary>The model's collision list takes a copy of pCollision.</summary>
    internal static void awt(SeleneTool.STM.CModel* _this, SeleneTool.CCollision* pCollision)
    {
        // The 316-byte block goes through xt, CCollision_Copy fills it, and asn puts it in the
        // list that avl releases.
        SeleneTool.CCollision* copy = xt((SeleneTool.CCollision*)@new(316u));
        CCollision_Copy(copy, pCollision);
        asn(_this, copy);
    }

    /// <summary>Mode 0: each mesh's REND parts, with their materials' four textures on stages 0-3.</summary>
    internal static void avn(SeleneTool.STM.CModel* _this)
    {
        if (Renderer_Device == null)
        {
            return;
        }
        // The FVF matches the 36-byte vertices that StmMesh_Vertices builds.
        IDirect3DDevice9_SetFVF(Renderer_Device, D3DFVF_XYZ | D3DFVF_NORMAL | D3DFVF_DIFFUSE | D3DFVF_TEX1);
        for (byte* m = (byte*)*(int*)((nint)_this + 52); m != null; m = (byte*)*(int*)(m + 8))
        {
            // The vertices are built once per mesh and stay pinned while all its parts draw.
            fixed (byte* v = StmMesh_Vertices(m))
            {
                for (byte* r = (byte*)*(int*)(m + 332); r != null; r = (byte*)*(int*)(r + 8))
                {
                    // An index past the end gives no material, and all four stages are cleared.
                    byte* mtrl = (byte*)adq((ulong)_this, *(int*)(r + 292));
                    for (uint s = 0; s < 4; s++)
                    {
                        IDirect3DDevice9_SetTexture(Renderer_Device, s, mtrl == null ? null : (IDirect3DBaseTexture9*)*(int*)(mtrl + 292 + s * 4));
                    }
                    // The first vertex, vertex count, first face and face count follow the
                    // material index in the part's 20 bytes.
                    StmMesh_Draw(m, v, *(uint*)(r + 296), *(uint*)(r + 300), *(uint*)(r + 304), *(uint*)(r + 308));
                }
            }
        }
    }

    /// <summary>Mode 1: every mesh whole in wireframe, untextured.</summary>
    internal static void avo(SeleneTool.STM.CModel* _this)
    {
        if (Renderer_Device == null)
        {
            return;
        }
        // Wireframe is on for the whole pass, solid is set back afterwards, and stage 0 has no
        // texture.
        IDirect3DDevice9_SetRenderState(Renderer_Device, D3DRS_FILLMODE, D3DFILL_WIREFRAME);
        IDirect3DDevice9_SetTexture(Renderer_Device, 0, null);
        IDirect3DDevice9_SetFVF(Renderer_Device, D3DFVF_XYZ | D3DFVF_NORMAL | D3DFVF_DIFFUSE | D3DFVF_TEX1);
        for (byte* m = (byte*)*(int*)((nint)_this + 52); m != null; m = (byte*)*(int*)(m + 8))
        {
            fixed (byte* v = StmMesh_Vertices(m))
            {
                // Each mesh draws whole, with all its vertices and faces.
                StmMesh_Draw(m, v, 0, *(uint*)(m + 312), 0, *(uint*)(m + 316));
            }
        }
        IDirect3DDevice9_SetRenderState(Renderer_Device, D3DRS_FILLMODE, D3DFILL_SOLID);
    }

    /// <summary>The mesh's vertices for drawing, 36 bytes each (XYZ NORMAL DIFFUSE TEX1): V_PC, V_N and V_UV, zeros for a missing stream.</summary>
    static byte[] StmMesh_Vertices(byte* pMesh)
    {
        uint count = *(uint*)(pMesh + 312);
        byte* pc = (byte*)*(int*)(pMesh + 292), n = (byte*)*(int*)(pMesh + 296), uv = (byte*)*(int*)(pMesh + 304);
        // Per vertex: position at 0, normal at 12, colour at 24 and uv at 28; V_B is not used.
        var vertices = new byte[count * 36];
        fixed (byte* v = vertices)
        {
            for (uint i = 0; i < count; i++)
            {
                Buffer.MemoryCopy(pc + i * 16, v + i * 36, 12, 12);
                *(uint*)(v + i * 36 + 24) = *(uint*)(pc + i * 16 + 12);
                if (n != null)
                {
                    Buffer.MemoryCopy(n + i * 12, v + i * 36 + 12, 12, 12);
                }
                if (uv != null)
                {
                    Buffer.MemoryCopy(uv + i * 8, v + i * 36 + 28, 8, 8);
                }
            }
        }
        return vertices;
    }

    /// <summary>Draws faces of a mesh over its drawing vertices; a part outside the mesh's vertices or faces is skipped.</summary>
    static void StmMesh_Draw(byte* pMesh, byte* pVertices, uint FirstVertex, uint VertexCount, uint FirstFace, uint FaceCount)
    {
        uint isz = *(uint*)(pMesh + 324);
        // A part must lie within the face count at +316 and the vertex count at +312, and an empty
        // part draws nothing.
        if (FaceCount == 0 || VertexCount == 0 || FirstFace + FaceCount > *(uint*)(pMesh + 316) || FirstVertex + VertexCount > *(uint*)(pMesh + 312))
        {
            return;
        }
        // Indices start FirstFace × 3 × index size bytes in, e.g. 60 bytes for face 10 with 2-byte
        // indices; they stay absolute into the whole vertex array.
        IDirect3DDevice9_DrawIndexedPrimitiveUP(Renderer_Device, D3DPT_TRIANGLELIST, FirstVertex, VertexCount, FaceCount, (byte*)*(int*)(pMesh + 320) + FirstFace * 3 * isz, isz == 2 ? D3DFMT_INDEX16 : D3DFMT_INDEX32, pVertices, 36);
    }

    /// <summary>The model's mesh No, 0 past the end.</summary>
    internal static SeleneTool.STM.CMesh* adk(ulong hModel, int No)
    {
        // Uses the mesh list at +48.
        return hModel == 0 ? null : GetAt((bc*)((int)hModel + 48), No);
    }

    /// <summary>Reverses each triangle of IDX2 or IDX4 and negates V_N.</summary>
    internal static void aux(SeleneTool.STM.CMesh* _this)
    {
        // Swapping each triangle's second and third index reverses its winding, and +324 picks 16-
        // or 32-bit indices.
        byte* idx = (byte*)*(int*)((nint)_this + 320);
        for (uint f = 0; f < *(uint*)((nint)_this + 316); f++)
        {
            if (*(int*)((nint)_this + 324) == 2)
            {
                ushort* t = (ushort*)idx + f * 3;
                (t[1], t[2]) = (t[2], t[1]);
            }
            else
            {
                uint* t = (uint*)idx + f * 3;
                (t[1], t[2]) = (t[2], t[1]);
            }
        }
        float* n = (float*)*(int*)((nint)_this + 296);
        // Three floats per vertex; without V_N nothing changes.
        for (uint i = 0; n != null && i < *(uint*)((nint)_this + 312) * 3; i++)
        {
            n[i] = -n[i];
        }
    }

    /// <summary>The model's material No, 0 past the end.</summary>
    internal static SeleneTool.STM.CMaterial* adq(ulong hModel, int No)
    {
        byte* m = hModel == 0 ? null : (byte*)*(int*)((int)hModel + 100);
        // Walks No links from the head at +100, so No 0 is the first material; a negative No walks
        // to the end and gives 0.
        for (; m != null && No != 0; No--)
        {
            m = (byte*)*(int*)(m + 8);
        }
        return (SeleneTool.STM.CMaterial*)m;
    }

    /// <summary>Map No (0 diffuse, 1 specular, 2 normal, 3 cube environment): the file name into its slot and the texture loaded; a Logout line when it cannot be read.</summary>
    static void StmMaterial_LoadMap(ulong hMaterial, int No, sbyte* pFileName)
    {
        // A zero hMaterial does nothing and logs nothing. Slot No's texture pointer is at +292 +
        // No×4 and its name at +392 + No×260.
        if (hMaterial != 0 && !Texture_LoadSlot((int*)((nint)hMaterial + 292 + No * 4), (sbyte*)((nint)hMaterial + 392 + No * 260), pFileName, No == 3))
        {
            Stm.Logout($"STM: cannot read the map {new string(pFileName)}");
        }
    }

    /// <summary>
    /// Each of these fixes the map number.
    /// </summary>
    internal static void afk(ulong hMaterial, sbyte* pFileName) => StmMaterial_LoadMap(hMaterial, 0, pFileName);
    internal static void afn(ulong hMaterial, sbyte* pFileName) => StmMaterial_LoadMap(hMaterial, 1, pFileName);
    internal static void afq(ulong hMaterial, sbyte* pFileName) => StmMaterial_LoadMap(hMaterial, 2, pFileName);
    internal static void aft(ulong hMaterial, sbyte* pFileName) => StmMaterial_LoadMap(hMaterial, 3, pFileName);

    internal static SeleneTool.STM.CFrame* arh(SeleneTool.STM.CFrame* _this)
    {
        return _this;
    }
    internal static SeleneTool.STM.CMesh* auo(SeleneTool.STM.CMesh* _this)
    {
        return _this;
    }
    /// <summary>
    /// These lists (frames 64, extra frames 80, meshes 48, collisions 112) are the ones avl frees.
    /// </summary>
    internal static void ask(SeleneTool.STM.CModel* _this, SeleneTool.STM.CFrame* pFrame)
    {
        List_Add((byte*)_this + 64, pFrame);
    }
    internal static void asl(SeleneTool.STM.CModel* _this, SeleneTool.STM.CFrame* pFrame)
    {
        List_Add((byte*)_this + 80, pFrame);
    }
    internal static void arp(SeleneTool.STM.CModel* _this, SeleneTool.STM.CMesh* pMesh)
    {
        List_Add((byte*)_this + 48, pMesh);
    }
    internal static void asn(SeleneTool.STM.CModel* _this, SeleneTool.CCollision* pCollision)
    {
        List_Add((byte*)_this + 112, pCollision);
    }
    /// <summary>
    /// The frame box is at +332 and the mesh box at +344; avm saves 24 bytes from +124 of each.
    /// </summary>
    internal static void arl(SeleneTool.STM.CFrame* _this, D3DXVECTOR3* pMin, D3DXVECTOR3* pMax)
    {
        Obb_FromMinMax((SeleneTool.SObbData*)((nint)_this + 332), pMin, pMax);
    }
    internal static void auz(SeleneTool.STM.CMesh* _this, D3DXVECTOR3* pMin, D3DXVECTOR3* pMax)
    {
        Obb_FromMinMax((SeleneTool.SObbData*)((nint)_this + 344), pMin, pMax);
    }

    /// <summary>
    /// A vertex stream into the mesh: the vertex count (set by V_PC) times Stride bytes.
    /// A stream read before V_PC, or a second copy of one, is ignored.
    /// </summary>
    static void StmMesh_ReadStream(SeleneTool.STM.CMesh* _this, int Stream, byte* pData, uint Size)
    {
        // The byte count comes from the vertex count, not Size, so all streams match V_PC; n is 0
        // until V_PC is read.
        uint n = *(uint*)((nint)_this + 312) * (uint)StmMesh_StreamStrides[Stream];
        int* slot = (int*)((nint)_this + 292 + Stream * 4);
        if (n != 0 && *slot == 0)
        {
            *slot = (int)@new(n);
            // Only min(n, Size) bytes are copied, and extra chunk bytes are dropped.
            Buffer.MemoryCopy(pData, (void*)*slot, n, Math.Min(n, Size));
        }
    }

    /// <summary>Indices of three per face, IndexSize 2 or 4; a second index chunk is ignored.</summary>
    static void StmMesh_ReadIndices(SeleneTool.STM.CMesh* _this, byte* pData, uint Size, uint IndexSize)
    {
        if (*(int*)((nint)_this + 320) == 0)
        {
            // Bytes short of a whole face are dropped: Size 20 with 2-byte indices gives 3 faces,
            // 18 bytes.
            uint faces = Size / (IndexSize * 3);
            *(int*)((nint)_this + 320) = (int)@new(faces * IndexSize * 3);
            Buffer.MemoryCopy(pData, (void*)*(int*)((nint)_this + 320), faces * IndexSize * 3, faces * IndexSize * 3);
            *(uint*)((nint)_this + 316) = faces;
            *(uint*)((nint)_this + 324) = IndexSize;
        }
    }

    /// <summary>
    /// Each index and stream handler only fixes the index size or the stream number.
    /// </summary>
    internal static void atr(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMesh* pMesh)
    {
        StmMesh_ReadIndices(pMesh, pData, Size, 4);
    }
    internal static void atq(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMesh* pMesh)
    {
        StmMesh_ReadIndices(pMesh, pData, Size, 2);
    }
    internal static void atn(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMesh* pMesh)
    {
        StmMesh_ReadStream(pMesh, 1, pData, Size);
    }
    internal static void ato(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMesh* pMesh)
    {
        StmMesh_ReadStream(pMesh, 2, pData, Size);
    }
    /// <summary>V_PC: sets the vertex count that the other streams follow.</summary>
    internal static void atm(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMesh* pMesh)
    {
        // Only the first V_PC counts. It gives Size / 16 vertices, so 100 bytes give 6 vertices
        // and 96 bytes are copied.
        if (*(int*)((nint)pMesh + 292) == 0)
        {
            *(uint*)((nint)pMesh + 312) = Size / 16;
            StmMesh_ReadStream(pMesh, 0, pData, Size);
        }
    }
    internal static void atp(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMesh* pMesh)
    {
        StmMesh_ReadStream(pMesh, 3, pData, Size);
    }
    /// <summary>REND: 20 bytes per part (material, first vertex, vertex count, first face, face count) into CRenderData +292.</summary>
    internal static void ats(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMesh* pMesh)
    {
        // One CRenderData per whole 20 bytes, appended in order to the list at +328 that avm
        // writes back.
        for (uint i = 0; i < Size / 20; i++)
        {
            byte* r = (byte*)@new((uint)sizeof(SeleneTool.STM.CRenderData));
            Buffer.MemoryCopy(pData + i * 20, r + 292, 20, 20);
            List_Add((byte*)pMesh + 328, r);
        }
    }
    internal static void atx(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.CCollision* pCollision)
    {
        // Gives Size / 12, / 32 and / 28 records; the list is created, then filled with whole
        // records through its pointer at +292, +296 or +300.
        CCollision_CreateAttributeList(pCollision, Size / 12);
        Buffer.MemoryCopy(pData, (void*)*(int*)((nint)pCollision + 292), Size / 12 * 12, Size / 12 * 12);
    }
    internal static void aty(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.CCollision* pCollision)
    {
        CCollision_CreateFaceList(pCollision, Size / 32);
        Buffer.MemoryCopy(pData, (void*)*(int*)((nint)pCollision + 296), Size / 32 * 32, Size / 32 * 32);
    }
    internal static void atz(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.CCollision* pCollision)
    {
        CCollision_CreateVertexList(pCollision, Size / 28);
        Buffer.MemoryCopy(pData, (void*)*(int*)((nint)pCollision + 300), Size / 28 * 28, Size / 28 * 28);
    }

    /// <summary>Octree nodes over the areas X..X+SizeX (and Y, Z): a node, split in halves along each axis longer than one area, down to single areas.</summary>
    internal static int awo(SeleneTool.STM.CModel* _this, int X, int Y, int Z, int SizeX, int SizeY, int SizeZ)
    {
        // Any empty axis gives no node.
        if (SizeX <= 0 || SizeY <= 0 || SizeZ <= 0)
        {
            return 0;
        }
        if (SizeX == 1 && SizeY == 1 && SizeZ == 1)
        {
            return 1;
        }
        // Halves round up, so SizeX 5 splits into 3 and 2. A size-1 axis splits into 1 and 0, and
        // empty halves count nothing, so 2×1×1 gives 1 + 2 = 3 nodes.
        int hx = (SizeX + 1) / 2, hy = (SizeY + 1) / 2, hz = (SizeZ + 1) / 2, count = 1;
        for (int i = 0; i < 8; i++)
        {
            // The bits of i pick the lower or upper half on x, y and z.
            int x = i >> 2, y = (i >> 1) & 1, z = i & 1;
            count += awo(_this, X + x * hx, Y + y * hy, Z + z * hz, x == 0 ? hx : SizeX - hx, y == 0 ? hy : SizeY - hy, z == 0 ? hz : SizeZ - hz);
        }
        return count;
    }
}
