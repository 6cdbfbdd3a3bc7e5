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
    /// <summary>
    /// Returns the float at offset 60, which SmfModel_Finish fills with the length of the diagonal
    /// of all vertices' bounds, or 0 when the model has no vertices.
    /// </summary>
    internal static float aph(CModel* _this) => *(float*)((byte*)_this + 60);

    /// <summary>
    /// Walks No links along the mesh list and returns the mesh it lands on. For example, No 2 with
    /// three meshes gives the third mesh, while No 2 with two meshes runs off the end and gives
    /// null. A negative No also gives null.
    /// </summary>
    internal static CMesh* zv(ulong hModel, int No)
    {
        // The mesh list's header sits at model offset 32, and Smf_Head reads its first object from
        // that header.
        byte* mesh = Smf_Head((byte*)hModel + 32);
        for (; mesh != null && No > 0; No--)
        {
            mesh = Smf_Next(mesh);
        }
        return No < 0 ? null : (CMesh*)mesh;
    }

    /// <summary>
    /// Pointers are held as 32-bit int fields: a list's first object is at header offset 4, and
    /// each object's next object is at its own offset 8.
    /// </summary>
    static byte* Smf_Head(byte* pList) => (byte*)*(int*)(pList + 4);
    static byte* Smf_Next(byte* pObject) => (byte*)*(int*)(pObject + 8);

    /// <summary>Frees every frame, mesh (buffers, materials and their textures, collision) and animation set; the lists are left empty.</summary>
    internal static void aox(CModel* _this)
    {
        byte* model = (byte*)_this;
        for (byte* f = Smf_Head(model + 16), next; f != null; f = next)
        {
            // The link is read before delete(f), because freeing f would also free the next
            // pointer stored inside it.
            next = Smf_Next(f);
            delete(f);
        }
        for (byte* mesh = Smf_Head(model + 32), next; mesh != null; mesh = next)
        {
            next = Smf_Next(mesh);
            // Each mesh's material list is at mesh offset 292. Each material's five texture slots
            // are released before the material itself is freed.
            for (byte* m = Smf_Head(mesh + 292), n; m != null; m = n)
            {
                n = Smf_Next(m);
                for (int k = 0; k < 5; k++)
                {
                    IDirect3DBaseTexture9_Release((IDirect3DBaseTexture9*)*(int*)(m + 292 + k * 4));
                }
                delete(m);
            }
            // The mesh's collision is released, then the buffers the mesh owns: vertices at 6084,
            // indices at 6088 and the per-face material array at 6092.
            CCollision_Release(SmfMesh_GetCollision((CMesh*)mesh));
            delete((void*)*(int*)(mesh + 6084));
            delete((void*)*(int*)(mesh + 6088));
            delete((void*)*(int*)(mesh + 6092));
            delete(mesh);
        }
        // Animation sets hang off model offset 64. Each set's animations hang off set offset 292.
        // The three buffers freed per animation are the KSCL, KROT and KPOS key arrays named in
        // s_SmfAnimation.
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
        // Clears the 16-byte headers of the frame list (16) and mesh list (32), including their
        // counts at 28 and 44. The next line clears the set list header at 64, whose count is at
        // 76. The model block itself is left for the caller to free.
        new Span<byte>(model + 16, 32).Clear();
        new Span<byte>(model + 64, 16).Clear();
    }

    /// <summary>A box with unit axes around the positions of Count 52-byte vertices.</summary>
    static void Smf_FitBox(SObbData* pBox, byte* pVertices, int Count)
    {
        // lo starts at the largest float and hi at the most negative, so the first point sets both
        // bounds.
        D3DXVECTOR3 lo = new() { x = float.MaxValue, y = float.MaxValue, z = float.MaxValue }, hi = new() { x = -float.MaxValue, y = -float.MaxValue, z = -float.MaxValue };
        for (int i = 0; i < Count; i++)
        {
            Smf_Extend((float*)&lo, (float*)&hi, (float*)(pVertices + i * 52));
        }
        // With no vertices lo still exceeds hi, so the box is left as it was.
        if (Count > 0)
        {
            Obb_FromMinMax(pBox, &lo, &hi);
        }
    }

    /// <summary>
    /// Widens the bounds per component; only the first three floats of pPoint are read.
    /// </summary>
    static void Smf_Extend(float* pMin, float* pMax, float* pPoint)
    {
        for (int c = 0; c < 3; c++)
        {
            pMin[c] = MathF.Min(pMin[c], pPoint[c]);
            pMax[c] = MathF.Max(pMax[c], pPoint[c]);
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
            // The material count at mesh offset 304 is summed only for the Logout line.
            materials += *(int*)(mesh + 304);
            for (int i = 0; i < *(int*)(mesh + 5596); i++)
            {
                Smf_Extend((float*)&lo, (float*)&hi, (float*)(*(int*)(mesh + 6084) + i * 52));
            }
        }
        // When no mesh has vertices, lo.x stays above hi.x and the size is 0. Bounds from (0,0,0)
        // to (3,4,0), for example, give a size of 5.
        float dx = hi.x - lo.x, dy = hi.y - lo.y, dz = hi.z - lo.z;
        *(float*)(model + 60) = lo.x <= hi.x ? MathF.Sqrt(dx * dx + dy * dy + dz * dz) : 0f;
        model[48] = model[49] = 1;
        // The frame, mesh and set counts come from the list headers at 28, 44 and 76.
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
        // nAttr is at least 1, so a mesh with no materials still gets one attribute, and it
        // collects the faces whose material is 0.
        uint nv = *(uint*)(mesh + 5596), nf = *(uint*)(mesh + 5600), nAttr = Math.Max(*(uint*)(mesh + 304), 1u);
        byte* v = (byte*)*(int*)(mesh + 6084);
        uint* idx = (uint*)*(int*)(mesh + 6088), fm = (uint*)*(int*)(mesh + 6092);
        // The three lists are created at their final sizes before any record is filled in.
        CCollision_CreateAttributeList(col, nAttr);
        CCollision_CreateFaceList(col, nf);
        CCollision_CreateVertexList(col, nv);
        for (uint i = 0; i < nv; i++)
        {
            // Only the first 24 bytes of each 52-byte vertex are copied, the position and the
            // normal. The attribute field is written while the faces are visited.
            Buffer.MemoryCopy(v + i * 52, CCollision_GetVertex(col, i), 24, 24);
        }
        // next is one running face index shared by all attributes, so each material's faces end up
        // contiguous. For example, fm {1,0,1} gives attribute 0 the range first 0, count 1, and
        // attribute 1 the range first 1, count 2.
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
                // The collision face takes the triangle's three indices. Each vertex it uses is
                // tagged with a; a vertex shared by several materials keeps the last tag written,
                // which is the highest material among them.
                uint* face = (uint*)CCollision_GetFace(col, next++);
                for (int k = 0; k < 3; k++)
                {
                    face[k] = idx[f * 3 + k];
                    ((uint*)CCollision_GetVertex(col, face[k]))[6] = a;
                }
                // The plane's four floats fill face words 3 to 6, and word 7 holds the attribute,
                // making the 32-byte face record.
                D3DXPlaneFromPoints((D3DXPLANE*)(face + 3), (D3DXVECTOR3*)(v + face[0] * 52), (D3DXVECTOR3*)(v + face[1] * 52), (D3DXVECTOR3*)(v + face[2] * 52));
                face[7] = a;
            }
            // The count is how far next moved while this attribute was filled.
            attr[2] = next - attr[1];
        }
    }

    /// <summary>The loader helpers: the mesh's collision takes Count attributes, faces or vertices.</summary>
    internal static void aoo(CMesh* pMesh, SCollisionAttribute* pData, uint Count)
    {
        // Each helper creates its list at Count records and then copies Count records in one
        // block: 12 bytes per attribute, 32 per face and 28 per vertex, matching the sizes in
        // s_SmfCollision.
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

    /// <summary>A chunk id as MSVC writes 'IDX4': the first character in the high byte.</summary>
    static uint Smf_Id(string Id) => (uint)(Id[0] << 24 | Id[1] << 16 | Id[2] << 8 | Id[3]);

    /// <summary>
    /// The chunks of an object's fields: Size bytes at Offset when Count is -1, else an array of
    /// Size-byte records whose pointer is at Offset and whose count is at Count. SaveToSMF writes
    /// them in this order after the object's NAME; LoadFromSMF takes them in any order.
    /// </summary>
    static readonly (string Id, int Offset, int Count, uint Size)[] s_SmfFrame = { ("MATX", 292, -1, 64), ("PARE", 356, -1, 4), ("OBB ", 368, -1, 60), ("OBBF", 364, -1, 1) },
        s_SmfMesh = { ("VERT", 6084, 5596, 52), ("FACE", 6088, 5600, 12), ("MOPT", 5593, -1, 1), ("OBB ", 5604, -1, 60) },
        s_SmfMaterial = { ("COLR", 1612, -1, 60), ("VALU", 1696, -1, 8) },
        s_SmfCollision = { ("C_AT", 292, 304, 12), ("C_FC", 296, 308, 32), ("C_VX", 300, 312, 28) },
        s_SmfSet = { ("TIME", 308, -1, 4) },
        s_SmfAnimation = { ("KSCL", 308, 296, 16), ("KROT", 312, 300, 20), ("KPOS", 316, 304, 16) };

    /// <summary>
    /// Writes the 8-byte id and size header, then Size bytes of pData. Begin calls it with null and
    /// 0 to leave a placeholder header.
    /// </summary>
    static void SmfSave_Chunk(CFile* f, string Id, void* pData, uint Size)
    {
        STM_CHUNK c = new() { id = Smf_Id(Id), size = Size };
        CFile_Write(f, &c, 8u);
        CFile_Write(f, pData, Size);
    }

    /// <summary>Starts a chunk of chunks: the object's NAME (when Named), then its Fields; SmfSave_End writes its size.</summary>
    static uint SmfSave_Begin(CFile* f, string Id, byte* pObject, (string Id, int Offset, int Count, uint Size)[] Fields, bool Named = true)
    {
        // Seeking by 0 returns the current position, which is where this chunk's header starts.
        uint at = CFile_SeekFromCurrent(f, 0);
        SmfSave_Chunk(f, Id, null, 0u);
        if (Named)
        {
            // NAME holds the bytes before the first zero of the 260-byte name at offset 32; no
            // terminator is written.
            SmfSave_Chunk(f, "NAME", pObject + 32, (uint)new ReadOnlySpan<byte>(pObject + 32, 260).IndexOf((byte)0));
        }
        foreach (var (id, offset, count, size) in Fields)
        {
            // A fixed field writes Size bytes in place. An array writes count × Size bytes from
            // the pointer stored at Offset; for example, 100 vertices make a 5200-byte VERT chunk.
            SmfSave_Chunk(f, id, count < 0 ? pObject + offset : (void*)*(int*)(pObject + offset), count < 0 ? size : *(uint*)(pObject + count) * size);
        }
        return at;
    }

    static void SmfSave_End(CFile* f, uint At)
    {
        // The size excludes the chunk's own 8-byte header, so it covers the data and every nested
        // chunk written since Begin.
        uint end = CFile_SeekFromCurrent(f, 0), size = end - At - 8;
        // Offset At + 4 is the size word of the placeholder header.
        CFile_SeekFromBegin(f, (int)At + 4);
        CFile_Write(f, &size, 4u);
        // Seeks back to the end so the next write appends rather than overwriting.
        CFile_SeekFromBegin(f, (int)end);
    }

    /// <summary>Writes the model as .smf: the header, then a FRAM chunk per frame, a MESH per mesh, an ANIS per animation set (README).</summary>
    internal static void aoy(CModel* _this, sbyte* pFileName)
    {
        byte* model = (byte*)_this;
        string file = new string(pFileName);
        Smf.Logout($"SaveToSMF: {file}");
        CFile f;
        if (!CFile_Open(&f, pFileName, true))
        {
            Smf.Logout($"error: cannot create {file}");
            return;
        }
        // The header is two uints: the 'SMF ' id and version 1.
        uint* head = stackalloc uint[2] { Smf_Id("SMF "), 1u };
        CFile_Write(&f, head, 8u);
        // Progress counts top-level objects: after each frame, mesh and set, done is raised and
        // reported against total.
        int done = 0, total = *(int*)(model + 28) + *(int*)(model + 44) + *(int*)(model + 76);
        for (byte* fr = Smf_Head(model + 16); fr != null; fr = Smf_Next(fr), Smf.Progress(++done, total))
        {
            SmfSave_End(&f, SmfSave_Begin(&f, "FRAM", fr, s_SmfFrame));
        }
        for (byte* ms = Smf_Head(model + 32); ms != null; ms = Smf_Next(ms), Smf.Progress(++done, total))
        {
            // The mesh's SmfSave_End(at) comes only after its FMAT, bone, MTRL and COLL chunks, so
            // the mesh size includes them. nb is the bone count at offset 308.
            uint at = SmfSave_Begin(&f, "MESH", ms, s_SmfMesh), nb = *(uint*)(ms + 308);
            // FMAT holds one uint per face.
            SmfSave_Chunk(&f, "FMAT", (void*)*(int*)(ms + 6092), *(uint*)(ms + 5600) * 4u);
            // Bone names (from 2872) and bone offsets (from 312) are 64 bytes per bone.
            SmfSave_Chunk(&f, "BNAM", ms + 2872, nb * 64u);
            SmfSave_Chunk(&f, "BOFS", ms + 312, nb * 64u);
            for (byte* mt = Smf_Head(ms + 292); mt != null; mt = Smf_Next(mt))
            {
                uint m = SmfSave_Begin(&f, "MTRL", mt, s_SmfMaterial);
                // Of the five texture slots, only those with a non-empty name are saved, as TEX0
                // to TEX4.
                for (int k = 0; k < 5; k++)
                {
                    sbyte* name = SmfMaterial_GetTextureName((CMaterial*)mt, k);
                    if (*name != 0)
                    {
                        SmfSave_Chunk(&f, "TEX" + k, name, (uint)new ReadOnlySpan<byte>(name, 260).IndexOf((byte)0));
                    }
                }
                // The one-byte OPTN chunk is written only when SmfMaterial_GetOption is true.
                if (SmfMaterial_GetOption((CMaterial*)mt))
                {
                    SmfSave_Chunk(&f, "OPTN", mt + 1685, 1u);
                }
                SmfSave_End(&f, m);
            }
            // The collision object at mesh offset 5768 is saved without a NAME.
            SmfSave_End(&f, SmfSave_Begin(&f, "COLL", ms + 5768, s_SmfCollision, false));
            SmfSave_End(&f, at);
        }
        for (byte* set = Smf_Head(model + 64); set != null; set = Smf_Next(set), Smf.Progress(++done, total))
        {
            uint at = SmfSave_Begin(&f, "ANIS", set, s_SmfSet);
            for (byte* a = Smf_Head(set + 292); a != null; a = Smf_Next(a))
            {
                SmfSave_End(&f, SmfSave_Begin(&f, "ANIM", a, s_SmfAnimation));
            }
            SmfSave_End(&f, at);
        }
        // The file size is read before the file is closed.
        Smf.Logout($"saved {*(int*)(model + 28)} frames, {*(int*)(model + 44)} meshes, {*(int*)(model + 76)} animation sets, {CFile_GetSize(&f)} bytes");
        CFile_Close(&f);
    }

    static void Smf_Check(bool Ok, string What)
    {
        if (!Ok)
        {
            // Every reading error ends up as this exception, which yt catches to discard the
            // partly built model.
            throw new InvalidDataException(What);
        }
    }

    /// <summary>Steps p to the next chunk in p..End: its id, data and size; false at End. A chunk that overruns End is an error.</summary>
    static bool Smf_NextChunk(ref byte* p, byte* End, out string Id, out byte* pData, out uint Size)
    {
        Id = null;
        // pData is set before the End test, so the out values are defined even when false is
        // returned.
        pData = p + 8;
        Size = 0;
        if (p >= End)
        {
            return false;
        }
        // The 8-byte header and the declared size must both fit before End. For example, with 20
        // bytes left a size of 16 fails, since only 12 remain after the header.
        Smf_Check(End - p >= 8 && *(uint*)(p + 4) <= End - p - 8, "truncated chunk");
        uint id = *(uint*)p;
        // Rebuilds the four characters high byte first, the reverse of Smf_Id.
        Id = new string(new[] { (char)(id >> 24), (char)(id >> 16 & 255), (char)(id >> 8 & 255), (char)(id & 255) });
        Size = *(uint*)(p + 4);
        // p skips the whole data, so nested chunks are passed over here and are parsed only by a
        // caller that walks pData.
        p = pData + Size;
        return true;
    }

    /// <summary>Reads a NAME chunk or one of Fields into pObject; false for any other chunk.</summary>
    static bool Smf_ReadField(byte* pObject, string Id, byte* pData, uint Size, (string Id, int Offset, int Count, uint Size)[] Fields)
    {
        if (Id == "NAME")
        {
            // Keeping NAME under 260 bytes leaves room in the 260-byte field for a terminator.
            Smf_Check(Size < 260, "NAME longer than 259 bytes");
            Buffer.MemoryCopy(pData, pObject + 32, Size, Size);
            return true;
        }
        foreach (var (id, offset, count, size) in Fields)
        {
            if (id == Id)
            {
                // A fixed field must match its size exactly; an array must be a whole number of
                // records. For example, VERT with 104 bytes gives 2 vertices, while 100 bytes is
                // an error.
                Smf_Check(count < 0 ? Size == size : Size % size == 0, $"chunk {Id}: {Size} bytes do not fit");
                if (count >= 0)
                {
                    // Any earlier buffer is freed, so a repeated array chunk replaces the previous
                    // one; the count becomes Size divided by the record size.
                    delete((void*)*(int*)(pObject + offset));
                    *(int*)(pObject + offset) = (int)@new(Size);
                    *(uint*)(pObject + count) = Size / size;
                }
                Buffer.MemoryCopy(pData, count < 0 ? pObject + offset : (void*)*(int*)(pObject + offset), Size, Size);
                return true;
            }
        }
        return false;
    }

    /// <summary>Reads an object that holds its NAME and Fields only.</summary>
    static void Smf_ReadObject(byte* pObject, byte* pData, uint Size, (string Id, int Offset, int Count, uint Size)[] Fields)
    {
        for (byte* p = pData; Smf_NextChunk(ref p, pData + Size, out string id, out byte* d, out uint n);)
        {
            // Only NAME and the listed fields are accepted here; any other chunk id aborts the
            // load.
            Smf_Check(Smf_ReadField(pObject, id, d, n, Fields), $"unknown chunk {id}");
        }
    }

    /// <summary>A model from an .smf file; 0 after a Logout line when the file is missing, foreign, truncated or malformed.</summary>
    internal static CModel* yt(sbyte* pFileName)
    {
        string file = new string(pFileName);
        Smf.Logout($"LoadFromSMF: {file}");
        CFile f;
        if (!CFile_Open(&f, pFileName, false))
        {
            Smf.Logout($"error: cannot open {file}");
            return null;
        }
        uint size = CFile_GetSize(&f);
        // The whole file is read into one buffer. A short read is recorded in whole and checked
        // inside the try, so it fails through the same cleanup path.
        byte* buf = (byte*)@new(size), model = (byte*)@new(96u);
        bool whole = CFile_Read(&f, buf, size) == size;
        CFile_Close(&f);
        CLoaderFromSMF loader;
        // The loader wraps the model; ReadMesh reaches the model's mesh list through the loader's
        // first field.
        SmfLoaderFromSmf_Construct(&loader, (CModel*)model);
        try
        {
            Smf_Check(whole && size >= 8 && *(uint*)buf == Smf_Id("SMF ") && *(uint*)(buf + 4) == 1u, $"{file} is not an .smf file");
            // Progress is reported as bytes consumed out of the file size.
            for (byte* p = buf + 8; Smf_NextChunk(ref p, buf + size, out string id, out byte* d, out uint n); Smf.Progress((int)(p - buf), (int)size))
            {
                if (id == "FRAM")
                {
                    byte* fr = (byte*)@new(532u);
                    // The count taken before List_Add is the new frame's own index.
                    int index = *(int*)(model + 28);
                    List_Add(model + 16, fr);
                    *(int*)(fr + 356) = -1;
                    Smf_ReadObject(fr, d, n, s_SmfFrame);
                    // A parent must be -1 or an earlier frame. For example, the third frame (index
                    // 2) may have parent -1, 0 or 1.
                    Smf_Check(*(int*)(fr + 356) >= -1 && *(int*)(fr + 356) < index, "a frame's parent does not come before it");
                    akf((SObbData*)(fr + 368));
                    Smf.Logout($"frame {new string((sbyte*)(fr + 32))}");
                }
                else if (id == "MESH")
                {
                    // Texture names are resolved against the .smf file's folder.
                    SmfLoaderFromSmf_ReadMesh(&loader, d, n, Path.GetDirectoryName(file));
                }
                else
                {
                    Smf_Check(id == "ANIS", $"unknown chunk {id}");
                    byte* set = (byte*)@new(312u);
                    // Objects are added to their lists before they are read, so aox also frees one
                    // that failed halfway.
                    List_Add(model + 64, set);
                    for (byte* q = d; Smf_NextChunk(ref q, d + n, out string sid, out byte* sd, out uint sn);)
                    {
                        // A set's chunks are NAME, TIME or ANIM; each ANIM is read as a separate
                        // animation object.
                        if (!Smf_ReadField(set, sid, sd, sn, s_SmfSet))
                        {
                            Smf_Check(sid == "ANIM", $"unknown chunk {sid}");
                            byte* a = (byte*)@new(320u);
                            List_Add(set + 292, a);
                            Smf_ReadObject(a, sd, sn, s_SmfAnimation);
                        }
                    }
                    // The log shows the animation count at offset 304 and the TIME value at offset
                    // 308.
                    Smf.Logout($"animation set {new string((sbyte*)(set + 32))}: {*(int*)(set + 304)} animations, {*(int*)(set + 308)} ticks");
                }
            }
            // Bone indices are resolved only after every chunk has been read.
            SmfModel_ResolveBoneIndices((CModel*)model);
            SmfModel_Finish((CModel*)model);
        }
        catch (InvalidDataException e)
        {
            Smf.Logout($"error: {e.Message}");
            // aox frees everything loaded so far before the model block itself is freed and null
            // is returned.
            aox((CModel*)model);
            delete(model);
            model = null;
        }
        // The buffer and the loader are released on both the success and the error path.
        delete(buf);
        SmfLoaderFromSmf_Destruct(&loader);
        return (CModel*)model;
    }

    /// <summary>A mesh chunk: its fields, FMAT, BNAM, BOFS, a MTRL per material and COLL; then every index is checked against what it points into.</summary>
    static void SmfLoaderFromSmf_ReadMesh(CLoaderFromSMF* _this, byte* pData, uint Size, string Folder)
    {
        // The mesh is added to the model's list first, so the error path's aox frees it.
        byte* ms = (byte*)@new(6096u);
        List_Add((byte*)*(int*)_this + 32, ms);
        // nfm records how many FMAT entries were read; it is compared with the face count after
        // the loop.
        uint nfm = 0;
        for (byte* p = pData; Smf_NextChunk(ref p, pData + Size, out string id, out byte* d, out uint n);)
        {
            if (Smf_ReadField(ms, id, d, n, s_SmfMesh))
            {
                continue;
            }
            switch (id)
            {
                case "FMAT":
                    Smf_Check(n % 4 == 0, "FMAT is not a uint per face");
                    nfm = n / 4;
                    delete((void*)*(int*)(ms + 6092));
                    *(int*)(ms + 6092) = (int)@new(n);
                    Buffer.MemoryCopy(d, (void*)*(int*)(ms + 6092), n, n);
                    break;
                case "BNAM":
                case "BOFS":
                    // Up to 40 bones are accepted. BNAM and BOFS both set the bone count at 308,
                    // so the chunk read last decides it.
                    Smf_Check(n % 64 == 0 && n <= 40 * 64, $"{id}: at most 40 bones of 64 bytes");
                    Buffer.MemoryCopy(d, ms + (id == "BNAM" ? 2872 : 312), n, n);
                    *(uint*)(ms + 308) = n / 64;
                    break;
                case "MTRL":
                    byte* mt = (byte*)@new(1704u);
                    List_Add(ms + 292, mt);
                    for (byte* q = d; Smf_NextChunk(ref q, d + n, out string tid, out byte* td, out uint tn);)
                    {
                        if (tid == "OPTN")
                        {
                            // OPTN is tested first, so it goes to the option reader and not to
                            // Smf_ReadField.
                            SmfLoaderFromSmf_ReadMaterialOption(_this, td, tn, (CMaterial*)mt);
                        }
                        else if (!Smf_ReadField(mt, tid, td, tn, s_SmfMaterial))
                        {
                            // A texture name must be TEX0 to TEX4 and shorter than 260 bytes.
                            Smf_Check(tid.StartsWith("TEX") && tid[3] >= '0' && tid[3] <= '4' && tn < 260, $"unknown chunk {tid}");
                            Buffer.MemoryCopy(td, SmfMaterial_GetTextureName((CMaterial*)mt, tid[3] - '0'), tn, tn);
                        }
                    }
                    Smf.Logout($"material {new string((sbyte*)(mt + 32))}");
                    // Textures are loaded after all of the material's chunks have been read.
                    SmfMaterial_LoadTextures((CMaterial*)mt, Folder);
                    break;
                case "COLL":
                    for (byte* q = d; Smf_NextChunk(ref q, d + n, out string cid, out byte* cd, out uint cn);)
                    {
                        switch (cid)
                        {
                            case "C_AT": SmfLoaderFromSmf_ReadCollisionAttributes(_this, cd, cn, (CMesh*)ms); break;
                            case "C_FC": SmfLoaderFromSmf_ReadCollisionFaces(_this, cd, cn, (CMesh*)ms); break;
                            case "C_VX": SmfLoaderFromSmf_ReadCollisionVertices(_this, cd, cn, (CMesh*)ms); break;
                            default: throw new InvalidDataException($"unknown chunk {cid}");
                        }
                    }
                    break;
                default: throw new InvalidDataException($"unknown chunk {id}");
            }
        }
        // nm is at least 1, so in a mesh without materials every face must use material 0.
        uint nv = *(uint*)(ms + 5596), nf = *(uint*)(ms + 5600), nm = Math.Max(*(uint*)(ms + 304), 1u);
        uint* idx = (uint*)*(int*)(ms + 6088), fm = (uint*)*(int*)(ms + 6092);
        CCollision* col = SmfMesh_GetCollision((CMesh*)ms);
        // A mesh with no faces and no FMAT passes, since both counts are 0.
        Smf_Check(nfm == nf, "FMAT does not give every face a material");
        for (uint i = 0; i < nf * 3; i++)
        {
            // Every index must be below the vertex count and every face material below nm. For
            // example, with 4 vertices an index of 4 fails.
            Smf_Check(idx[i] < nv && fm[i / 3] < nm, "a face's vertex or material is out of range");
        }
        for (uint i = 0; i < CCollision_GetFaceCount(col) * 3; i++)
        {
            Smf_Check(((uint*)CCollision_GetFace(col, i / 3))[i % 3] < CCollision_GetVertexCount(col), "a collision face's vertex is out of range");
        }
        for (uint i = 0; i < CCollision_GetAttributeCount(col); i++)
        {
            uint* a = (uint*)CCollision_GetAttribute(col, i);
            // Widening to ulong keeps first + count from wrapping; in uint, a first of 0xFFFFFFFF
            // plus a count of 2 would become 1 and pass.
            Smf_Check((ulong)a[1] + a[2] <= CCollision_GetFaceCount(col), "a collision attribute's faces are out of range");
        }
        // akf runs on the mesh's box once all chunks have been read.
        akf((SObbData*)(ms + 5604));
        Smf.Logout($"mesh {new string((sbyte*)(ms + 32))}: {nv} vertices, {nf} triangles, {*(int*)(ms + 304)} materials, {*(int*)(ms + 308)} bones");
    }
}
