/*
 * Module1's LoadFromX: CLoaderFromX builds a model from the data objects of a DirectX text .x file,
 * read by XFileData (stubs/XFile.cs, the stand-in for D3DX's X-file interfaces); everything is
 * copied into arena objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SeleneTool;
using SeleneTool.SMF;
using Smf = SeleneToolNET.SMF.Model;

internal unsafe partial class Module1
{
    /// <summary>The folder of the .x file being read and its top-level materials by name.</summary>
    static string s_XFolder;
    /// <summary>
    /// Top-level Material objects by name, the first of a duplicate name kept. ReadMesh resolves
    /// by-name material references here, and ReadMaterial loads textures from s_XFolder.
    /// </summary>
    static Dictionary<string, XFileData> s_XMaterials;

    /// <summary>A model from a text .x file; 0 after a Logout line when the file is missing, not text .x, or broken.</summary>
    internal static CModel* ys(sbyte* pFileName, bool IsBlur)
    {
        string file = new string(pFileName);
        Smf.Logout($"LoadFromX: {file}");
        // The loader keeps this model pointer in its first int, where Load and the Read methods
        // find it.
        CModel* model = (CModel*)@new(96u);
        CLoaderFromX loader;
        // After construction, IsBlur goes to loader byte 4, and ReadMesh copies it into each mesh.
        SmfLoaderFromX_Construct(&loader, model);
        *(bool*)((byte*)&loader + 4) = IsBlur;
        try
        {
            // Only InvalidDataException is caught, the type the Read methods below throw for bad
            // indices, counts and references.
            SmfLoaderFromX_Load(&loader, XFileData.Read(file), Path.GetDirectoryName(file));
        }
        catch (InvalidDataException e)
        {
            // The model may already hold frames, meshes and materials, so it goes through aox
            // before delete; the null return tells the caller the load failed.
            Smf.Logout($"error: {e.Message}");
            aox(model);
            delete(model);
            model = null;
        }
        SmfLoaderFromX_Destruct(&loader);
        return model;
    }

    /// <summary>
    /// Materials are gathered first, so a mesh may refer to a material defined later in the file.
    /// </summary>
    static void SmfLoaderFromX_Load(CLoaderFromX* _this, List<XFileData> Objects, string Folder)
    {
        s_XFolder = Folder;
        s_XMaterials = new();
        foreach (var o in Objects)
        {
            if (o.Type == "Material")
            {
                s_XMaterials.TryAdd(o.Name, o);
            }
        }
        // Top-level frames and meshes get the identity as their parent world, and a top-level
        // frame gets parent index -1.
        D3DXMATRIX world = Smf_Identity();
        for (int i = 0; i < Objects.Count; i++)
        {
            switch (Objects[i].Type)
            {
                case "Frame": SmfLoaderFromX_ReadFrame(_this, Objects[i], -1, &world); break;
                case "Mesh": SmfLoaderFromX_ReadMesh(_this, Objects[i], "", &world); break;
                case "AnimationSet": SmfLoaderFromX_ReadAnimationSet(_this, Objects[i]); break;
            }
            // Progress counts top-level objects only, e.g. 2 of 5 after the second.
            Smf.Progress(i + 1, Objects.Count);
        }
        CModel* model = (CModel*)*(int*)_this;
        // FitBoneBoxes needs every mesh read and the per-bone frame indices at mesh +5432, so it
        // follows ResolveBoneIndices.
        SmfModel_ResolveBoneIndices(model);
        SmfModel_FitBoneBoxes(model);
        SmfModel_Finish(model);
    }

    static D3DXMATRIX Smf_Identity()
    {
        D3DXMATRIX m = default;
        // Indices 0, 5, 10 and 15 are the diagonal of the row-major 16-float array.
        m.m[0] = m.m[5] = m.m[10] = m.m[15] = 1f;
        return m;
    }

    /// <summary>Writes Text into a char[Size] field, cut to fit.</summary>
    static void Smf_SetText(byte* pField, int Size, string Text)
    {
        byte[] b = Encoding.UTF8.GetBytes(Text);
        // Room is kept for the zero: with Size 64, a 100-byte name keeps 63 bytes and then a 0.
        int n = Math.Min(b.Length, Size - 1);
        b.AsSpan(0, n).CopyTo(new Span<byte>(pField, n));
        pField[n] = 0;
    }

    /// <summary>A frame (its name, FrameTransformMatrix and parent index), then its child frames and meshes.</summary>
    static void SmfLoaderFromX_ReadFrame(CLoaderFromX* _this, XFileData o, int Parent, D3DXMATRIX* pParent)
    {
        byte* model = (byte*)*(int*)_this;
        byte* frame = (byte*)@new(532u);
        Smf_SetText(frame + 32, 260, o.Name);
        // The count before the add is the new frame's index, which is passed to children as
        // Parent, so frames are numbered depth-first and parents come before their children.
        int index = *(int*)(model + 28);
        List_Add(model + 16, frame);
        *(int*)(frame + 356) = Parent;
        D3DXMATRIX* local = (D3DXMATRIX*)(frame + 292);
        *local = Smf_Identity();
        // Without a FrameTransformMatrix the local matrix stays identity; otherwise its 16 floats
        // fill m in file order.
        XFileData t = o.Child("FrameTransformMatrix");
        for (int k = 0; t != null && k < 16; k++)
        {
            local->m[k] = t.Float();
        }
        D3DXMATRIX world;
        // local × parent in D3DX row-vector order, so the frame's own transform applies first.
        D3DXMatrixMultiply(&world, local, pParent);
        // The world translation row is the frame's origin. The frame starts as a zero-size box
        // there, which FitBoneBoxes replaces for frames that bones move.
        D3DXVECTOR3 origin = new() { x = world.m[12], y = world.m[13], z = world.m[14] };
        Obb_FromMinMax((SObbData*)(frame + 368), &origin, &origin);
        Smf.Logout($"frame {o.Name}");
        foreach (var c in o.Children)
        {
            if (c.Type == "Frame")
            {
                SmfLoaderFromX_ReadFrame(_this, c, index, &world);
            }
            else if (c.Type == "Mesh")
            {
                SmfLoaderFromX_ReadMesh(_this, c, o.Name, &world);
            }
        }
    }

    static float[] Smf_ReadFloats(XFileData o, int Count)
    {
        var f = new float[Count];
        for (int i = 0; i < Count; i++)
        {
            f[i] = o.Float();
        }
        return f;
    }

    /// <summary>A face list (count, then each face's corner count and indices), every index below Limit.</summary>
    static int[][] Smf_ReadFaces(XFileData o, int Limit)
    {
        var faces = new int[o.Count()][];
        for (int f = 0; f < faces.Length; f++)
        {
            faces[f] = new int[o.Count()];
            for (int k = 0; k < faces[f].Length; k++)
            {
                faces[f][k] = o.Int();
                // The unsigned compare also rejects negatives: -1 becomes 4294967295.
                if ((uint)faces[f][k] >= (uint)Limit)
                {
                    throw new InvalidDataException($"{o.Type} {o.Name}: index {faces[f][k]} out of range");
                }
            }
        }
        return faces;
    }

    /// <summary>
    /// A mesh: one vertex per (position, normal) pair that a corner uses; polygons as fans of
    /// triangles; a material per triangle. Vertices go into model space by the frame's world matrix,
    /// except in a skinned mesh, whose bone offsets already take its vertices as they are.
    /// </summary>
    static void SmfLoaderFromX_ReadMesh(CLoaderFromX* _this, XFileData o, string FrameName, D3DXMATRIX* pWorld)
    {
        byte* model = (byte*)*(int*)_this;
        // Reads follow the Mesh layout: the position count, the xyz triples, then faces indexing
        // those positions.
        int nPos = o.Count();
        float[] pos = Smf_ReadFloats(o, nPos * 3);
        int[][] faces = Smf_ReadFaces(o, nPos), nFaces = null;
        float[] nrm = null, uv = null;
        XFileData normals = o.Child("MeshNormals"), tc = o.Child("MeshTextureCoords"), mtrls = o.Child("MeshMaterialList");
        if (normals != null)
        {
            nrm = Smf_ReadFloats(normals, normals.Count() * 3);
            nFaces = Smf_ReadFaces(normals, nrm.Length / 3);
        }
        // Coordinates are per position; fewer pairs than positions throws, and extra pairs go
        // unused.
        if (tc != null && (uv = Smf_ReadFloats(tc, tc.Count() * 2)).Length < nPos * 2)
        {
            throw new InvalidDataException($"mesh {o.Name}: too few texture coordinates");
        }
        // There is one output vertex per distinct (position, normal) pair, so a position used with
        // three normals becomes three vertices. Without normals the normal item is -1.
        var vertexOf = new Dictionary<(int, int), int>();
        var src = new List<(int P, int N)>();
        var tris = new List<int>();
        var triFace = new List<int>();
        for (int f = 0; f < faces.Length; f++)
        {
            // Corner k of face f pairs with corner k of normal face f, so the two lists must match
            // face by face.
            if (nFaces != null && (f >= nFaces.Length || nFaces[f].Length != faces[f].Length))
            {
                throw new InvalidDataException($"mesh {o.Name}: its normal faces do not match its faces");
            }
            var corner = new int[faces[f].Length];
            for (int k = 0; k < corner.Length; k++)
            {
                var key = (faces[f][k], nFaces != null ? nFaces[f][k] : -1);
                if (!vertexOf.TryGetValue(key, out corner[k]))
                {
                    vertexOf[key] = corner[k] = src.Count;
                    src.Add(key);
                }
            }
            // Fan split: corners a b c d give (a b c) and (a c d), and a face with fewer than
            // three corners gives none. triFace keeps each triangle's source face.
            for (int k = 1; k + 1 < corner.Length; k++)
            {
                tris.AddRange(new[] { corner[0], corner[k], corner[k + 1] });
                triFace.Add(f);
            }
        }
        byte* mesh = (byte*)@new(6096u);
        Smf_SetText(mesh + 32, 260, o.Name != "" ? o.Name : FrameName);
        List_Add(model + 32, mesh);
        *(byte*)(mesh + 5593) = *((byte*)_this + 4);
        int nv = src.Count, nf = triFace.Count;
        *(int*)(mesh + 5596) = nv;
        *(int*)(mesh + 5600) = nf;
        // A vertex is 52 bytes: position, normal, uv and four weights as 12 floats, then four
        // bone-index bytes at 48.
        byte* v = (byte*)@new((uint)nv * 52u);
        uint* idx = (uint*)@new((uint)nf * 12u), fm = (uint*)@new((uint)nf * 4u);
        *(int*)(mesh + 6084) = (int)v;
        *(int*)(mesh + 6088) = (int)idx;
        *(int*)(mesh + 6092) = (int)fm;

        var faceMat = new int[faces.Length];
        if (mtrls != null)
        {
            // The material count in the file is skipped; the mesh's own count of added materials
            // is used instead.
            mtrls.Int();
            int n = mtrls.Count();
            // With fewer indices than faces, the rest repeat the last index read, so 2 indices for
            // 4 faces give faces 2 and 3 face 1's material. Extra indices are read and dropped.
            for (int f = 0; f < Math.Max(n, faces.Length); f++)
            {
                int m = f < n ? mtrls.Int() : faceMat[Math.Max(n - 1, 0)];
                if (f < faces.Length)
                {
                    faceMat[f] = m;
                }
            }
            foreach (var c in mtrls.Children)
            {
                // An untyped child is a by-name reference to a top-level material. An unknown name
                // throws, and other types are skipped.
                XFileData m = c.Type == null ? (s_XMaterials.GetValueOrDefault(c.Name) ?? throw new InvalidDataException($"material {c.Name} not found")) : c;
                if (m.Type == "Material")
                {
                    SmfLoaderFromX_ReadMaterial((CMesh*)mesh, m);
                }
            }
            // The int at +304 is the material count logged below; any face index at or past it, or
            // negative, throws.
            if (Array.Exists(faceMat, m => (uint)m >= *(uint*)(mesh + 304)))
            {
                throw new InvalidDataException($"mesh {o.Name}: a face has no material");
            }
        }

        var skins = o.Children.FindAll(c => c.Type == "SkinWeights");
        var w = new float[nPos * 4];
        var bi = new byte[nPos * 4];
        foreach (var s in skins)
        {
            string bone = s.String();
            // The bone count so far is this bone's index. At 40, the bone is logged and its data
            // is left unread.
            int b = *(int*)(mesh + 308);
            if (b == 40)
            {
                Smf.Logout($"mesh {o.Name}: bone {bone} left out, a mesh holds at most 40 bones");
                continue;
            }
            (*(int*)(mesh + 308))++;
            // Bone names take 64 bytes each from +2872, and offset matrices take 64 bytes each
            // from +312.
            Smf_SetText(mesh + 2872 + b * 64, 64, bone);
            // All vertex indices come before the weights, so they are read and checked first.
            var vi = new int[s.Count()];
            for (int j = 0; j < vi.Length; j++)
            {
                if ((uint)(vi[j] = s.Int()) >= (uint)nPos)
                {
                    throw new InvalidDataException($"SkinWeights {bone}: vertex {vi[j]} out of range");
                }
            }
            foreach (int p in vi)
            {
                float wt = s.Float();
                int slot = p * 4;
                // The slot with the smallest weight (the first of equals) is replaced only by a
                // larger weight, which keeps each position's four largest. Slots 0.5 0.3 0.1 0.05
                // plus 0.2 give 0.5 0.3 0.1 0.2.
                for (int k = 1; k < 4; k++)
                {
                    slot = w[p * 4 + k] < w[slot] ? p * 4 + k : slot;
                }
                if (wt > w[slot])
                {
                    w[slot] = wt;
                    bi[slot] = (byte)b;
                }
            }
            for (int k = 0; k < 16; k++)
            {
                ((float*)(mesh + 312 + b * 64))[k] = s.Float();
            }
        }

        for (int i = 0; i < nv; i++)
        {
            float* p = (float*)(v + i * 52);
            var (P, N) = src[i];
            for (int k = 0; k < 3; k++)
            {
                p[k] = pos[P * 3 + k];
                p[3 + k] = N >= 0 ? nrm[N * 3 + k] : 0f;
            }
            // Only unskinned meshes move to model space. Normals are transformed as directions,
            // then renormalized.
            if (skins.Count == 0)
            {
                D3DXVec3TransformCoord((D3DXVECTOR3*)p, (D3DXVECTOR3*)p, pWorld);
                D3DXVec3Normalize((D3DXVECTOR3*)(p + 3), D3DXVec3TransformNormal((D3DXVECTOR3*)(p + 3), (D3DXVECTOR3*)(p + 3), pWorld));
            }
            p[6] = uv != null ? uv[P * 2] : 0f;
            p[7] = uv != null ? uv[P * 2 + 1] : 0f;
            // Skin data is per position, so every vertex made from a position shares it.
            for (int k = 0; k < 4; k++)
            {
                p[8 + k] = w[P * 4 + k];
                v[i * 52 + 48 + k] = bi[P * 4 + k];
            }
        }
        for (int t = 0; t < nf * 3; t++)
        {
            idx[t] = (uint)tris[t];
            // Each triangle's material is written once per index, three times with the same value.
            fm[t / 3] = (uint)faceMat[triFace[t / 3]];
        }
        // The box is fitted after the transform, so it is in model space for unskinned meshes and
        // in the mesh's own space for skinned ones.
        Smf_FitBox((SObbData*)(mesh + 5604), v, nv);
        SmfMesh_BuildCollision((CMesh*)mesh);
        Smf.Logout($"mesh {new string((sbyte*)(mesh + 32))}: {nv} vertices, {nf} triangles, {*(int*)(mesh + 304)} materials, {*(int*)(mesh + 308)} bones");
    }

    /// <summary>A material of the mesh: face colour, power, specular and emissive colours, TextureFilename in slot 0 (loaded).</summary>
    static void SmfLoaderFromX_ReadMaterial(CMesh* pMesh, XFileData o)
    {
        // Reading restarts from the object's start, so a material referenced by several meshes
        // reads the same values each time.
        o.Rewind();
        byte* m = (byte*)@new(1704u);
        Smf_SetText(m + 32, 260, o.Name);
        List_Add((byte*)pMesh + 292, m);
        // Floats from +1612: face colour RGBA at 0..3, power at 12, specular RGB at 4..6 and
        // emissive RGB at 8..10, in Material order. Both fourth components are set to 1.
        float* f = (float*)(m + 1612);
        for (int k = 0; k < 4; k++)
        {
            f[k] = o.Float();
        }
        f[12] = o.Float();
        for (int k = 0; k < 3; k++)
        {
            f[4 + k] = o.Float();
        }
        for (int k = 0; k < 3; k++)
        {
            f[8 + k] = o.Float();
        }
        f[7] = f[11] = 1f;
        XFileData tex = o.Child("TextureFilename");
        if (tex != null)
        {
            Smf_SetText(m + 312, 260, tex.Rewind().String());
        }
        Smf.Logout($"material {o.Name}");
        SmfMaterial_LoadTextures((CMaterial*)m, s_XFolder);
    }

    /// <summary>Loads the texture of every slot that names a file, from Folder; a missing one is a Logout line.</summary>
    static void SmfMaterial_LoadTextures(CMaterial* _this, string Folder)
    {
        byte* name = stackalloc byte[260];
        for (int k = 0; k < 5; k++)
        {
            sbyte* file = SmfMaterial_GetTextureName(_this, k);
            if (*file == 0)
            {
                continue;
            }
            string path = Path.Combine(Folder, new string(file).Replace('\\', '/'));
            fixed (byte* p = Encoding.UTF8.GetBytes(path + "\0"))
            {
                // Slot k's texture pointer is at +292 + k×4, and name is a 260-byte scratch
                // buffer.
                if (!Texture_LoadSlot((int*)((byte*)_this + 292 + k * 4), (sbyte*)name, (sbyte*)p, k == 3))
                {
                    Smf.Logout($"texture {path} not loaded");
                }
            }
        }
    }

    /// <summary>
    /// An animation set: an animation per Animation (named by the frame it references) with its
    /// rotation, scale and position keys; a matrix key gives all three. The set's time is its last key.
    /// </summary>
    static void SmfLoaderFromX_ReadAnimationSet(CLoaderFromX* _this, XFileData o)
    {
        byte* model = (byte*)*(int*)_this;
        byte* set = (byte*)@new(312u);
        Smf_SetText(set + 32, 260, o.Name);
        List_Add(model + 64, set);
        uint time = 0;
        float* val = stackalloc float[16];
        foreach (var a in o.Children.FindAll(c => c.Type == "Animation"))
        {
            byte* anim = (byte*)@new(320u);
            // The animation is named after its first untyped child, the referenced frame, or else
            // its own name.
            Smf_SetText(anim + 32, 260, a.Children.Find(c => c.Type == null)?.Name ?? a.Name);
            List_Add(set + 292, anim);
            foreach (var key in a.Children.FindAll(c => c.Type == "AnimationKey"))
            {
                // The key type fixes the values per key: 4 for rotation, 3 for scale or position
                // and 16 for a matrix. Any other type throws.
                int type = key.Int(), n = key.Count();
                int size = type switch { 0 => 4, 1 or 2 => 3, 4 => 16, _ => throw new InvalidDataException($"AnimationKey: key type {type} unknown") };
                // A matrix key fills all three arrays, each sized to this key's count.
                if (type == 0 || type == 4)
                {
                    SmfAnimation_CreateRotateKeys((CAnimation*)anim, (uint)n);
                }
                if (type == 1 || type == 4)
                {
                    SmfAnimation_CreateScaleKeys((CAnimation*)anim, (uint)n);
                }
                if (type == 2 || type == 4)
                {
                    SmfAnimation_CreateTranslateKeys((CAnimation*)anim, (uint)n);
                }
                for (int i = 0; i < n; i++)
                {
                    uint t = (uint)key.Int();
                    if (key.Int() != size)
                    {
                        throw new InvalidDataException($"AnimationKey: a type {type} key holds {size} values");
                    }
                    for (int j = 0; j < size; j++)
                    {
                        val[j] = key.Float();
                    }
                    time = Math.Max(time, t);
                    // Records are the time followed by the values: 20 bytes for rotation and 16
                    // for scale and position. The arrays are pointed to at anim +312, +308 and
                    // +316.
                    float* rot = (float*)(*(int*)(anim + 312) + i * 20), scl = (float*)(*(int*)(anim + 308) + i * 16), trn = (float*)(*(int*)(anim + 316) + i * 16);
                    if (type == 4)
                    {
                        // The length of each of the first three rows is that axis's scale, and
                        // dividing by it leaves a rotation row: (2, 0, 0) gives scale 2 and (1, 0,
                        // 0). Elements 12..14 are the position.
                        D3DXMATRIX r = Smf_Identity();
                        for (int row = 0; row < 3; row++)
                        {
                            float* x = val + row * 4;
                            float s = MathF.Sqrt(x[0] * x[0] + x[1] * x[1] + x[2] * x[2]);
                            for (int c = 0; c < 3; c++)
                            {
                                r.m[row * 4 + c] = x[c] / s;
                            }
                            scl[1 + row] = s;
                            trn[1 + row] = val[12 + row];
                        }
                        *(uint*)rot = *(uint*)scl = *(uint*)trn = t;
                        D3DXQuaternionRotationMatrix((D3DXQUATERNION*)(rot + 1), &r);
                        continue;
                    }
                    float* k = type == 0 ? rot : type == 1 ? scl : trn;
                    *(uint*)k = t;
                    for (int j = 0; j < size; j++)
                    {
                        // The file gives w x y z. (j + 1) & 3 maps j = 0..3 to 1, 2, 3, 0, so the
                        // keys hold x y z w.
                        k[1 + j] = type == 0 ? val[(j + 1) & 3] : val[j];
                    }
                }
            }
        }
        // This is the largest key time over all animations and key types, or 0 when there are no
        // keys.
        SmfAnimationSet_SetTime((CAnimationSet*)set, time);
        Smf.Logout($"animation set {o.Name}: {*(int*)(set + 304)} animations, {time} ticks");
    }

    /// <summary>Gives every frame that is a bone the box of the vertices it moves (weight above 0) and turns that box on.</summary>
    static void SmfModel_FitBoneBoxes(CModel* _this)
    {
        byte* model = (byte*)_this;
        int n = *(int*)(model + 28);
        var box = new float[n * 6];
        var used = new bool[n];
        // Mins start at float.MaxValue, and a frame's max is reset to -float.MaxValue on first
        // use, so only frames that bones move get a box.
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
                        // The bone slot byte indexes the mesh's per-bone frame table at +5432. A
                        // zero weight or a negative frame adds nothing.
                        int f = ((int*)(mesh + 5432))[v[48 + k]];
                        if (((float*)v)[8 + k] > 0f && f >= 0)
                        {
                            if (!used[f])
                            {
                                used[f] = true;
                                b[f * 6 + 3] = b[f * 6 + 4] = b[f * 6 + 5] = -float.MaxValue;
                            }
                            // Grows min and max by the vertex position; skinned vertices are in
                            // the mesh's own space.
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
                    // Other frames keep ReadFrame's point box, with this byte untouched.
                    frame[364] = 1;
                }
            }
        }
    }
}
