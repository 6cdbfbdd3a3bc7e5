/*
 * The native classes that Module1 works on. Each lives in arena memory (Module1.@new) and is read
 * and written through byte offsets; only the fields that the wrappers name are declared. Every
 * object kept in a list starts with the 292-byte base object: +8 next object, +32 name char[260].
 * A list is 16 bytes: +4 head, +8 tail, +12 count.
 */
using System.Runtime.InteropServices;

/// <summary>Base object (frames, meshes, materials, collisions, animations).</summary>
[StructLayout(LayoutKind.Sequential, Size = 292)] internal struct ao { }
[StructLayout(LayoutKind.Sequential, Size = 292)] internal struct aw { }
/// <summary>Lists: SMF frames (au), SMF meshes (av), SMF materials (at), STM frames (bb), STM meshes (bc), STM materials (be).</summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct au { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct av { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct at { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct bb { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct bc { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct be { }
/// <summary>List positions whose object is at +8.</summary>
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct ap { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct aq { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct ax { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct ay { }

/// <summary>+4 the OS file handle, -1 when closed.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CFile { }

/// <summary>A chunk header of the .smf and .stm files; size bytes of data follow it.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct STM_CHUNK
{
    public uint id;
    public uint size;
}

namespace SeleneTool
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct SVector3
    {
        public float fX;
        public float fY;
        public float fZ;
    }

    /// <summary>
    /// An oriented box: +0 v3Pos, +12 three unit axes, +48 v3Scale (half extents); akf derives
    /// +60 the box matrix (axes scaled, then moved), +124 world min, +136 world max, +148 radius.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 164)]
    internal unsafe struct SObbData
    {
        public SVector3 v3Pos;
        fixed byte _axes[36];
        public SVector3 v3Scale;
    }

    /// <summary>+292 attributes (12 bytes each), +296 faces (32), +300 vertices (28), +304/+308/+312 their counts.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 316)] internal struct CCollision { }
    /// <summary>+0 material, +4 first face, +8 face count.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct SCollisionAttribute { }
    /// <summary>+0 three vertex indices, +12 plane (normal, d), +28 attribute.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct SCollisionFace { }
    /// <summary>+0 position, +12 normal, +24 attribute.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct SCollisionVertex { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct VertexBuffer { }
}

namespace SeleneTool.SMF
{
    /// <summary>
    /// +16 frame list, +32 mesh list, +48/+49 mesh and frame boxes on, +52 iSlctFrame, +56 iSlctMesh,
    /// +60 size, +64 animation set list, +84 iSlctCol_mshID, +88 iSlctCol_colID.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 96)]
    internal unsafe struct CModel
    {
        fixed byte _head[52];
        public int iSlctFrame;
        public int iSlctMesh;
        fixed byte _body[24];
        public int iSlctCol_mshID;
        public int iSlctCol_colID;
    }

    /// <summary>+292 transform matrix, +356 parent frame index (-1 for a root), +364 box flag, +368 MyOBB.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 532)]
    internal unsafe struct CFrame
    {
        fixed byte _head[368];
        public SObbData MyOBB;
    }

    /// <summary>
    /// +292 material list, +308 bone count, +312 bone offset matrices (40 x 64), +2872 bone names
    /// char[64], +5432 bone frame indices, +5593 option, +5596 vertex count, +5600 face count,
    /// +5604 _MyOBB, +5768 CCollision, +6084 vertices (52 bytes each: position, normal,
    /// texture coordinates, four bone weights, four bone indices), +6088 indices (three per face),
    /// +6092 material index per face.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 6096)]
    internal unsafe struct CMesh
    {
        fixed byte _head[5604];
        public SObbData _MyOBB;
    }

    /// <summary>
    /// +292 five texture pointers, +312 five texture file names char[260], +1612 diffuse colour,
    /// +1628 specular colour, +1644 emissive colour (vector4 each), +1660 power, +1664/+1668 floats,
    /// +1685 option, +1696/+1700 values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1704)] internal struct CMaterial { }
    /// <summary>+292 animation list, +308 time.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 312)] internal struct CAnimationSet { }
    /// <summary>Name: the frame it moves. +296/+300/+304 key counts, +308/+312/+316 key arrays.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 320)] internal struct CAnimation { }
    /// <summary>Time, then scale.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct SAnimationKey_Scale { }
    /// <summary>Time, then quaternion x y z w.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 20)] internal struct SAnimationKey_Rotate { }
    /// <summary>Time, then position.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct SAnimationKey_Translate { }
    [StructLayout(LayoutKind.Sequential, Size = 36)] internal struct MATRIX3x3 { }
    /// <summary>+0 model, +4 IsBlur.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CLoaderFromX { }
    /// <summary>+0 model.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CLoaderFromSMF { }
}

namespace SeleneTool.STM
{
    /// <summary>
    /// +16/+20/+24 area counts, +28 octree node count, lists (+4 head, +12 count): +48 meshes, +64
    /// frames, +80 extra frames, +96 materials, +112 collisions; +144 selected mesh, +168/+176 ints,
    /// +192 scale, +208 selected collision attribute (-1 none).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 212)] internal struct CModel { }
    /// <summary>+296 eight child frame indices ((x*2+y)*2+z), +328 an int, +332 box.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 512)] internal struct CFrame { }
    /// <summary>
    /// Vertex streams +292 V_PC (16 bytes a vertex: position, colour), +296 V_N (normal, 12), +300
    /// V_B (tangent, 12), +304 V_UV (texture coordinates, 8); +308/+309 V_UV/V_B flags, +312 vertex count, +316 face count, +320 indices (three a face), +324 index
    /// size (2 or 4), +328 list of CRenderData, +344 box.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 508)] internal struct CMesh { }
    /// <summary>
    /// +292 four textures (diffuse, specular, normal, cube environment), +368 param, +372 value,
    /// +376..+379 and +386 options, +384 has-param, +392 the four maps' file names char[260].
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1432)] internal struct CMaterial { }
    /// <summary>A drawn part of a mesh: +292 material index, +296 first vertex, +300 vertex count, +304 first face, +308 face count.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 312)] internal struct CRenderData { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CLoaderBase { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CLoaderFromSTM { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CLoaderFromX { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct CMeshDivider { }
    [StructLayout(LayoutKind.Sequential, Size = 44)] internal struct SDivVertex { }
    [StructLayout(LayoutKind.Sequential, Size = 48)] internal struct DIVMESH { }
}
