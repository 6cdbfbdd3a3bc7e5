/*
 * Reads and writes fields of native model, mesh, frame, material, animation and collision objects
 * at fixed byte offsets. Callers hold these objects as ulong handles that carry a 32-bit address,
 * and zero means none. Loader routines allocate frames, meshes and collision objects and fill them
 * from chunk streams, where each chunk has an 8-byte header of tag and size. Render routines walk
 * singly linked lists, whose next pointer sits at +8 of each node. They draw SObbData blocks
 * through Obb_Render, with a colour that depends on the stored selection, and then branch on a
 * Mode of 0, 1 or 2. Every move and scale helper ends by passing the edited SObbData block to akf.
 * Camera helpers change shared static values from mouse deltas and choose pan, zoom or rotate from
 * GetKeyState tests.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

#pragma warning disable 0626
internal unsafe partial class Module1
{

    /// <summary>
    /// Frees the arrays at +300, +292 and +296 in that order and zeroes each pointer after its
    /// delete, so a repeated call or a later Create call finds null and frees nothing twice. The
    /// counts at +304, +308 and +312 are zeroed last, even when an array was already null.
    /// </summary>
    internal static void CCollision_Release(SeleneTool.CCollision* _this)
    {
        uint num = (uint)(*(int*)((nint)_this + 300));
        if (num != 0u)
        {
            delete((void*)num);
            *(int*)((nint)_this + 300) = 0;
        }
        uint num2 = (uint)(*(int*)((nint)_this + 292));
        if (num2 != 0u)
        {
            delete((void*)num2);
            *(int*)((nint)_this + 292) = 0;
        }
        uint num3 = (uint)(*(int*)((nint)_this + 296));
        if (num3 != 0u)
        {
            delete((void*)num3);
            *(int*)((nint)_this + 296) = 0;
        }
        *(int*)((nint)_this + 304) = 0;
        *(int*)((nint)_this + 308) = 0;
        *(int*)((nint)_this + 312) = 0;
    }
    /// <summary>
    /// Replaces the face array at +296. Any old array is freed first, then Max 32-byte
    /// SCollisionFace slots are allocated, and Max becomes the face count at +308 that
    /// CCollision_GetFaceCount returns. The slots are left uninitialised; with Max 3 the request is
    /// 96 bytes.
    /// </summary>
    internal static void CCollision_CreateFaceList(SeleneTool.CCollision* _this, uint Max)
    {
        SeleneTool.SCollisionFace* ptr;
        uint num = (uint)(*(int*)((nint)_this + 296));
        if (num != 0u)
        {
            delete((void*)num);
            *(int*)((nint)_this + 296) = 0;
        }
        // 134217727 is the largest count whose product with 32 still fits in a uint (134217727 ×
        // 32 = 4294967264). Larger counts request uint.MaxValue instead of a wrapped product such
        // as 0x08000000 × 32 = 0.
        uint num2 = ((Max > 134217727u) ? uint.MaxValue : (Max * 32u));
        ptr = (SeleneTool.SCollisionFace*)@new(num2);
        bool flag = false;
        SeleneTool.SCollisionFace* ptr2;
        // flag turns true once ptr2 has taken the pointer, and the finally block frees the raw
        // allocation only while flag is still false.
        try
        {
            ptr2 = ptr;
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete((void*)ptr);
            }
        }
        *(int*)((nint)_this + 296) = (int)ptr2;
        *(int*)((nint)_this + 308) = (int)Max;
    }
    /// <summary>
    /// Same free-then-allocate order for the 12-byte attribute entries at +292, with the count at
    /// +304. 357913941 × 12 = 4294967292 is the last product that fits, so larger Max requests
    /// uint.MaxValue.
    /// </summary>
    internal static void CCollision_CreateAttributeList(SeleneTool.CCollision* _this, uint Max)
    {
        uint num = (uint)(*(int*)((nint)_this + 292));
        if (num != 0u)
        {
            delete((void*)num);
            *(int*)((nint)_this + 292) = 0;
        }
        uint num2 = ((Max > 357913941u) ? uint.MaxValue : (Max * 12u));
        *(int*)((nint)_this + 292) = (int)@new(num2);
        *(int*)((nint)_this + 304) = (int)Max;
    }
    /// <summary>
    /// Vertex array at +300 with 28-byte SCollisionVertex entries and the count at +312. 153391689
    /// × 28 = 4294967292 is the last product that fits, so any larger Max requests uint.MaxValue.
    /// </summary>
    internal static void CCollision_CreateVertexList(SeleneTool.CCollision* _this, uint Max)
    {
        SeleneTool.SCollisionVertex* ptr;
        uint num = (uint)(*(int*)((nint)_this + 300));
        if (num != 0u)
        {
            delete((void*)num);
            *(int*)((nint)_this + 300) = 0;
        }
        uint num2 = ((Max > 153391689u) ? uint.MaxValue : (Max * 28u));
        ptr = (SeleneTool.SCollisionVertex*)@new(num2);
        bool flag = false;
        SeleneTool.SCollisionVertex* ptr2;
        try
        {
            ptr2 = ptr;
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete((void*)ptr);
            }
        }
        *(int*)((nint)_this + 300) = (int)ptr2;
        *(int*)((nint)_this + 312) = (int)Max;
    }
    /// <summary>
    /// Writes no component and only returns the pointer, so every component holds whatever was in
    /// that memory until the caller sets it.
    /// </summary>
    internal static D3DXVECTOR3* D3DXVECTOR3_Construct(D3DXVECTOR3* _this)
    {
        return _this;
    }
    /// <summary>
    /// Valid indices for CCollision_GetAttribute run from 0 to this value minus one, and the value
    /// is the Max last stored by CCollision_CreateAttributeList.
    /// </summary>
    internal static uint CCollision_GetAttributeCount(SeleneTool.CCollision* _this)
    {
        return (uint)(*(int*)((nint)_this + 304));
    }
    /// <summary>
    /// Adds Index × 12 to the array pointer at +292 without a range test, so Index must be below
    /// CCollision_GetAttributeCount and the list must already exist; Index 2 gives the base plus
    /// 24.
    /// </summary>
    internal static SeleneTool.SCollisionAttribute* CCollision_GetAttribute(SeleneTool.CCollision* _this, uint Index)
    {
        return (SeleneTool.SCollisionAttribute*)((int)(Index * 12u) + *(int*)((nint)_this + 292));
    }
    /// <summary>
    /// Returns the address of the vector at +1628 inside the material, so writes through the result
    /// change the material itself.
    /// </summary>
    internal static D3DXVECTOR4* SmfMaterial_GetVector(SeleneTool.SMF.CMaterial* _this)
    {
        return (D3DXVECTOR4*)((nint)_this + 1628);
    }
    /// <summary>
    /// GetFloatA, GetFloatB and GetFloatC read the adjacent floats at +1660, +1664 and +1668 of the
    /// material.
    /// </summary>
    internal static float SmfMaterial_GetFloatA(SeleneTool.SMF.CMaterial* _this)
    {
        return *(float*)((nint)_this + 1660);
    }
    internal static float SmfMaterial_GetFloatB(SeleneTool.SMF.CMaterial* _this)
    {
        return *(float*)((nint)_this + 1664);
    }
    internal static float SmfMaterial_GetFloatC(SeleneTool.SMF.CMaterial* _this)
    {
        return *(float*)((nint)_this + 1668);
    }
    /// <summary>
    /// The byte at +1685 is set to 1 by SmfLoaderFromSmf_ReadMaterialOption, so this turns true
    /// once that chunk has been read for the material; any nonzero byte counts as true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool SmfMaterial_GetOption(SeleneTool.SMF.CMaterial* _this)
    {
        return *(byte*)((nint)_this + 1685) != 0;
    }
    /// <summary>
    /// Starts at the material pointer at +296 of the mesh, follows the link at +8 of each node and
    /// counts Index down; Index 0 returns the head, and an Index at or past the list length returns
    /// null. Index is reinterpreted as int, so values above int.MaxValue start negative, never
    /// reach zero and also end in null.
    /// </summary>
    internal static SeleneTool.SMF.CMaterial* SmfMesh_GetMaterial(SeleneTool.SMF.CMesh* _this, uint Index)
    {
        int num = (int)Index;
        SeleneTool.SMF.CMaterial* ptr = (SeleneTool.SMF.CMaterial*)(*(int*)((nint)_this + 296));
        while (ptr != null)
        {
            if (num == 0)
            {
                return ptr;
            }
            num--;
            ptr = (SeleneTool.SMF.CMaterial*)(*(int*)((nint)ptr + 8));
        }
        return null;
    }
    /// <summary>
    /// Same walk over the frame list whose head is at +20 of the model. SmfModel_FindFrame and
    /// SmfModel_ResolveBoneIndices number frames in this order, so their results can be passed back
    /// here.
    /// </summary>
    internal static SeleneTool.SMF.CFrame* SmfModel_GetFrame(SeleneTool.SMF.CModel* _this, uint Index)
    {
        int num = (int)Index;
        SeleneTool.SMF.CFrame* ptr = (SeleneTool.SMF.CFrame*)(*(int*)((nint)_this + 20));
        while (ptr != null)
        {
            if (num == 0)
            {
                return ptr;
            }
            num--;
            ptr = (SeleneTool.SMF.CFrame*)(*(int*)((nint)ptr + 8));
        }
        return null;
    }
    /// <summary>
    /// Returns the byte at +384, which StmLoaderFromStm_ReadMaterialParam sets to 1 when it stores
    /// the float at +368.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool StmMaterial_HasParam(SeleneTool.STM.CMaterial* _this)
    {
        return *(byte*)((nint)_this + 384) != 0;
    }
    /// <summary>
    /// Returns the byte at +386, which StmLoaderFromStm_ReadMaterialOptionA writes as 0 or 1.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool StmMaterial_GetOptionA(SeleneTool.STM.CMaterial* _this)
    {
        return *(byte*)((nint)_this + 386) != 0;
    }
    internal static uint StmModel_GetValue(SeleneTool.STM.CModel* _this)
    {
        return (uint)(*(int*)((nint)_this + 60));
    }
    /// <summary>
    /// The (int) cast keeps only the low 32 bits of the handle. A zero handle counts as no model,
    /// so the call is skipped without any error.
    /// </summary>
    internal static void SmfModel_UseFile(ulong hModel, sbyte* pFileName)
    {
        if (hModel != 0)
        {
            aoy((SeleneTool.SMF.CModel*)(int)hModel, pFileName);
        }
    }
    /// <summary>
    /// Calls aox on the model and then deletes it. After this the handle refers to freed memory, so
    /// the caller must drop it and pass it to no other method.
    /// </summary>
    internal static void SmfModel_Release(ulong hModel)
    {
        if (hModel != 0)
        {
            SeleneTool.SMF.CModel* ptr = (SeleneTool.SMF.CModel*)(int)hModel;
            if (ptr != null)
            {
                aox(ptr);
                delete(ptr);
            }
        }
    }
    /// <summary>
    /// Does nothing unless both handles are nonzero.
    /// </summary>
    internal static void SmfModel_SetCollision(ulong hModel, ulong hCollision)
    {
        if (hModel != 0 && hCollision != 0)
        {
            apt((SeleneTool.SMF.CModel*)(int)hModel, (SeleneTool.CCollision*)(int)hCollision);
        }
    }
    /// <summary>
    /// Checks for zero and forwards to the pointer overload of SmfModel_Render, passing Mode
    /// through unchanged.
    /// </summary>
    internal static void SmfModel_Render(ulong hModel, int Mode)
    {
        if (hModel != 0)
        {
            SmfModel_Render((SeleneTool.SMF.CModel*)(int)hModel, Mode);
        }
    }
    /// <summary>
    /// Stores the frame at +52 and the mesh at +56, the reverse of the parameter order.
    /// SmfModel_Render compares frames with +52 and meshes with +56 to choose the highlight value,
    /// and a zero handle clears that selection.
    /// </summary>
    internal static void SmfModel_SetSelection(ulong hModel, ulong hMesh, ulong hFrame)
    {
        if (hModel != 0)
        {
            SeleneTool.SMF.CModel* ptr = (SeleneTool.SMF.CModel*)(int)hModel;
            *(int*)((nint)ptr + 52) = (int)hFrame;
            *(int*)((nint)ptr + 56) = (int)hMesh;
        }
    }
    /// <summary>
    /// Returns 0 for a zero handle, so callers cannot tell a missing model from an aph result of 0.
    /// </summary>
    internal static float SmfModel_GetValue(ulong hModel)
    {
        if (hModel != 0)
        {
            return aph((SeleneTool.SMF.CModel*)(int)hModel);
        }
        return 0f;
    }
    /// <summary>
    /// SmfModel_RenderCollision reads both stored values: only the mesh equal to +84 receives the
    /// index from +88, and every other mesh is drawn with -1.
    /// </summary>
    internal static void SmfModel_SetCollisionTarget(ulong hModel, ulong hMesh, int Collision)
    {
        if (hModel != 0)
        {
            SeleneTool.SMF.CModel* ptr = (SeleneTool.SMF.CModel*)(int)hModel;
            *(int*)((nint)ptr + 84) = (int)hMesh;
            *(int*)((nint)ptr + 88) = Collision;
        }
    }
    /// <summary>
    /// Copies into the 260-byte buffer at +32, the field that IsNameEqual compares. Renaming a
    /// frame therefore changes what SmfModel_FindFrame and SmfModel_ResolveBoneIndices match.
    /// strcpy_s needs the name plus its terminator to fit in 260 bytes.
    /// </summary>
    internal static void SmfFrame_SetName(ulong hFrame, sbyte* pName)
    {
        if (hFrame != 0)
        {
            strcpy_s((sbyte*)((int)hFrame + 32), 260u, pName);
        }
    }
    /// <summary>
    /// A frame's SObbData block starts at +368, and its first float is the X position, so this
    /// pointer, though typed CFrame*, addresses that float. After the add, the whole block goes to
    /// akf.
    /// </summary>
    internal static void SmfFrame_MoveX(ulong hFrame, float fMove)
    {
        if (hFrame == 0)
        {
            return;
        }
        SeleneTool.SMF.CFrame* ptr = (SeleneTool.SMF.CFrame*)((int)hFrame + 368);
        *(float*)ptr = (float)((double)(*(float*)ptr) + (double)fMove);
        akf((SeleneTool.SObbData*)ptr);
    }
    /// <summary>
    /// Y is the second float of the block, at +372.
    /// </summary>
    internal static void SmfFrame_MoveY(ulong hFrame, float fMove)
    {
        if (hFrame == 0)
        {
            return;
        }
        SeleneTool.SMF.CFrame* ptr = (SeleneTool.SMF.CFrame*)(int)hFrame;
        *(float*)((nint)ptr + 372) = (float)((double)(*(float*)((nint)ptr + 372)) + (double)fMove);
        akf((SeleneTool.SObbData*)((nint)ptr + 368));
    }
    /// <summary>
    /// Z is the third float of the block, at +376.
    /// </summary>
    internal static void SmfFrame_MoveZ(ulong hFrame, float fMove)
    {
        if (hFrame == 0)
        {
            return;
        }
        SeleneTool.SMF.CFrame* ptr = (SeleneTool.SMF.CFrame*)(int)hFrame;
        *(float*)((nint)ptr + 376) = (float)((double)(*(float*)((nint)ptr + 376)) + (double)fMove);
        akf((SeleneTool.SObbData*)((nint)ptr + 368));
    }
    /// <summary>
    /// The scale floats lie 48 bytes into the block, at +416, +420 and +424. A sum at or below
    /// 0.0001 is clamped to 0.0001, so 0.5 shrunk by -1 gives -0.5 and is stored as 0.0001, which
    /// keeps the scale positive.
    /// </summary>
    internal static void SmfFrame_ScaleX(ulong hFrame, float fScale)
    {
        if (hFrame == 0)
        {
            return;
        }
        SeleneTool.SMF.CFrame* ptr = (SeleneTool.SMF.CFrame*)(int)hFrame;
        float num = (float)((double)(*(float*)((nint)ptr + 416)) + (double)fScale);
        *(float*)((nint)ptr + 416) = num;
        // The double constant is the float 0.0001 widened, so the test matches exactly the value
        // the clamp stores.
        if ((double)num <= 9.999999747378752E-05)
        {
            *(float*)((nint)ptr + 416) = 0.0001f;
        }
        akf((SeleneTool.SObbData*)((nint)ptr + 368));
    }
    /// <summary>
    /// Same clamp as SmfFrame_ScaleX, applied to the Y scale at +420.
    /// </summary>
    internal static void SmfFrame_ScaleY(ulong hFrame, float fScale)
    {
        if (hFrame == 0)
        {
            return;
        }
        SeleneTool.SMF.CFrame* ptr = (SeleneTool.SMF.CFrame*)(int)hFrame;
        float num = (float)((double)(*(float*)((nint)ptr + 420)) + (double)fScale);
        *(float*)((nint)ptr + 420) = num;
        if ((double)num <= 9.999999747378752E-05)
        {
            *(float*)((nint)ptr + 420) = 0.0001f;
        }
        akf((SeleneTool.SObbData*)((nint)ptr + 368));
    }
    /// <summary>
    /// Same clamp, applied to the Z scale at +424.
    /// </summary>
    internal static void SmfFrame_ScaleZ(ulong hFrame, float fScale)
    {
        if (hFrame == 0)
        {
            return;
        }
        SeleneTool.SMF.CFrame* ptr = (SeleneTool.SMF.CFrame*)(int)hFrame;
        float num = (float)((double)(*(float*)((nint)ptr + 424)) + (double)fScale);
        *(float*)((nint)ptr + 424) = num;
        if ((double)num <= 9.999999747378752E-05)
        {
            *(float*)((nint)ptr + 424) = 0.0001f;
        }
        akf((SeleneTool.SObbData*)((nint)ptr + 368));
    }
    /// <summary>
    /// Meshes keep their name in the same 260-byte buffer at +32 as frames.
    /// </summary>
    internal static void SmfMesh_SetName(ulong hMesh, sbyte* pName)
    {
        if (hMesh != 0)
        {
            strcpy_s((sbyte*)((int)hMesh + 32), 260u, pName);
        }
    }
    internal static void SmfMesh_Refresh(ulong hMesh)
    {
        if (hMesh != 0)
        {
            anz((SeleneTool.SMF.CMesh*)(int)hMesh);
        }
    }
    /// <summary>
    /// A mesh's SObbData block starts at +5604, with X, Y and Z at +5604, +5608 and +5612.
    /// SmfModel_GetCenter averages these same three floats.
    /// </summary>
    internal static void SmfMesh_MoveX(ulong hMesh, float fMove)
    {
        if (hMesh == 0)
        {
            return;
        }
        SeleneTool.SMF.CMesh* ptr = (SeleneTool.SMF.CMesh*)((int)hMesh + 5604);
        *(float*)ptr = (float)((double)(*(float*)ptr) + (double)fMove);
        akf((SeleneTool.SObbData*)ptr);
    }
    internal static void SmfMesh_MoveY(ulong hMesh, float fMove)
    {
        if (hMesh == 0)
        {
            return;
        }
        SeleneTool.SMF.CMesh* ptr = (SeleneTool.SMF.CMesh*)(int)hMesh;
        *(float*)((nint)ptr + 5608) = (float)((double)(*(float*)((nint)ptr + 5608)) + (double)fMove);
        akf((SeleneTool.SObbData*)((nint)ptr + 5604));
    }
    internal static void SmfMesh_MoveZ(ulong hMesh, float fMove)
    {
        if (hMesh == 0)
        {
            return;
        }
        SeleneTool.SMF.CMesh* ptr = (SeleneTool.SMF.CMesh*)(int)hMesh;
        *(float*)((nint)ptr + 5612) = (float)((double)(*(float*)((nint)ptr + 5612)) + (double)fMove);
        akf((SeleneTool.SObbData*)((nint)ptr + 5604));
    }
    /// <summary>
    /// Mesh scales sit 48 bytes into the block, at +5652 to +5660, as frame scales do. No 0.0001
    /// floor is applied here, so a mesh scale can reach zero or go negative.
    /// </summary>
    internal static void SmfMesh_ScaleX(ulong hMesh, float fScale)
    {
        if (hMesh == 0)
        {
            return;
        }
        SeleneTool.SMF.CMesh* ptr = (SeleneTool.SMF.CMesh*)(int)hMesh;
        *(float*)((nint)ptr + 5652) = (float)((double)(*(float*)((nint)ptr + 5652)) + (double)fScale);
        akf((SeleneTool.SObbData*)((nint)ptr + 5604));
    }
    internal static void SmfMesh_ScaleY(ulong hMesh, float fScale)
    {
        if (hMesh == 0)
        {
            return;
        }
        SeleneTool.SMF.CMesh* ptr = (SeleneTool.SMF.CMesh*)(int)hMesh;
        *(float*)((nint)ptr + 5656) = (float)((double)(*(float*)((nint)ptr + 5656)) + (double)fScale);
        akf((SeleneTool.SObbData*)((nint)ptr + 5604));
    }
    internal static void SmfMesh_ScaleZ(ulong hMesh, float fScale)
    {
        if (hMesh == 0)
        {
            return;
        }
        SeleneTool.SMF.CMesh* ptr = (SeleneTool.SMF.CMesh*)(int)hMesh;
        *(float*)((nint)ptr + 5660) = (float)((double)(*(float*)((nint)ptr + 5660)) + (double)fScale);
        akf((SeleneTool.SObbData*)((nint)ptr + 5604));
    }
    internal static void SmfMesh_Rebuild(ulong hMesh)
    {
        if (hMesh != 0)
        {
            aoj((SeleneTool.SMF.CMesh*)(int)hMesh);
        }
    }
    /// <summary>
    /// Material names use the same 260-byte buffer at +32.
    /// </summary>
    internal static void SmfMaterial_SetName(ulong hMaterial, sbyte* pName)
    {
        if (hMaterial != 0)
        {
            strcpy_s((sbyte*)((int)hMaterial + 32), 260u, pName);
        }
    }
    /// <summary>
    /// The STM handle wrappers repeat the SMF pattern: keep the low 32 bits, skip on a zero handle
    /// and forward to the named routine.
    /// </summary>
    internal static void StmModel_UseFile(ulong hModel, sbyte* pFileName)
    {
        if (hModel != 0)
        {
            avm((SeleneTool.STM.CModel*)(int)hModel, pFileName);
        }
    }
    /// <summary>
    /// Calls avl and then deletes the model. The handle is invalid afterwards and must not be
    /// reused.
    /// </summary>
    internal static void StmModel_Release(ulong hModel)
    {
        if (hModel != 0)
        {
            SeleneTool.STM.CModel* ptr = (SeleneTool.STM.CModel*)(int)hModel;
            if (ptr != null)
            {
                avl(ptr);
                delete(ptr);
            }
        }
    }
    internal static void StmModel_SetCollision(ulong hModel, ulong hCollision)
    {
        if (hModel != 0 && hCollision != 0)
        {
            awt((SeleneTool.STM.CModel*)(int)hModel, (SeleneTool.CCollision*)(int)hCollision);
        }
    }
    internal static void StmModel_Render(ulong hModel, int Mode)
    {
        if (hModel != 0)
        {
            StmModel_Render((SeleneTool.STM.CModel*)(int)hModel, Mode);
        }
    }
    /// <summary>
    /// Copies the other way from the setters, from the 260-byte name at +32 of the mesh into the
    /// caller's buffer. Size must leave room for the terminator.
    /// </summary>
    internal static void StmMesh_GetName(ulong hMesh, sbyte* pName, int Size)
    {
        if (hMesh != 0)
        {
            strcpy_s(pName, (uint)Size, (sbyte*)((int)hMesh + 32));
        }
    }
    internal static void StmMesh_Refresh(ulong hMesh)
    {
        if (hMesh != 0)
        {
            aux((SeleneTool.STM.CMesh*)(int)hMesh);
        }
    }
    internal static void StmMaterial_SetName(ulong hMaterial, sbyte* pName)
    {
        if (hMaterial != 0)
        {
            strcpy_s((sbyte*)((int)hMaterial + 32), 260u, pName);
        }
    }
    /// <summary>
    /// Each GetCount overload, for au, av, be, at and bb, returns the int at +12 of the object.
    /// </summary>
    internal static int GetCount(au* _this)
    {
        return *(int*)((nint)_this + 12);
    }
    internal static int GetCount(av* _this)
    {
        return *(int*)((nint)_this + 12);
    }
    /// <summary>
    /// Starts at the pointer at +4 and follows the +8 links. Returns null when Index is at or past
    /// the end, and also when Index is negative, since it then never reaches zero.
    /// </summary>
    internal static SeleneTool.STM.CMesh* GetAt(bc* _this, int Index)
    {
        SeleneTool.STM.CMesh* ptr = (SeleneTool.STM.CMesh*)(*(int*)((nint)_this + 4));
        while (ptr != null)
        {
            if (Index == 0)
            {
                return ptr;
            }
            Index--;
            ptr = (SeleneTool.STM.CMesh*)(*(int*)((nint)ptr + 8));
        }
        return null;
    }
    internal static int GetCount(be* _this)
    {
        return *(int*)((nint)_this + 12);
    }
    /// <summary>
    /// Each GetData overload returns the pointer stored at +8 of the given object, cast to the
    /// declared return type.
    /// </summary>
    internal static SeleneTool.SMF.CMaterial* GetData(ap* _this)
    {
        return (SeleneTool.SMF.CMaterial*)(*(int*)((nint)_this + 8));
    }
    internal static SeleneTool.SMF.CMesh* GetData(aq* _this)
    {
        return (SeleneTool.SMF.CMesh*)(*(int*)((nint)_this + 8));
    }
    internal static SeleneTool.STM.CMesh* GetData(ay* _this)
    {
        return (SeleneTool.STM.CMesh*)(*(int*)((nint)_this + 8));
    }
    /// <summary>
    /// Face count stored at +308 by CCollision_CreateFaceList.
    /// </summary>
    internal static uint CCollision_GetFaceCount(SeleneTool.CCollision* _this)
    {
        return (uint)(*(int*)((nint)_this + 308));
    }
    /// <summary>
    /// Adds Index × 32 to the face array at +296; Index must be below CCollision_GetFaceCount, and
    /// this method does not check it.
    /// </summary>
    internal static SeleneTool.SCollisionFace* CCollision_GetFace(SeleneTool.CCollision* _this, uint Index)
    {
        return (SeleneTool.SCollisionFace*)((int)(Index * 32u) + *(int*)((nint)_this + 296));
    }
    /// <summary>
    /// Adds Index × 28 to the vertex array at +300; Index must be below CCollision_GetVertexCount.
    /// </summary>
    internal static SeleneTool.SCollisionVertex* CCollision_GetVertex(SeleneTool.CCollision* _this, uint Index)
    {
        return (SeleneTool.SCollisionVertex*)((int)(Index * 28u) + *(int*)((nint)_this + 300));
    }
    internal static IDirect3DDevice9* GetDevice()
    {
        return Renderer_Device;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetDeviceFlag()
    {
        return Renderer_HasDevice;
    }
    /// <summary>
    /// Adds each delta divided by 250 to im and il, so a MoveY of 25 adds 0.1 to im. im is then
    /// clamped to plus or minus 95/360 of jn. il is wrapped into the range 0 to jn by adding or
    /// subtracting jn, so repeated turns do not keep growing.
    /// </summary>
    internal static void CameraRotate(int MoveX, int MoveY)
    {
        im = (float)((double)(float)MoveY / 250.0 + (double)im);
        il = (float)((double)(float)MoveX / 250.0 + (double)il);
        // If jn held 360, the clamp would keep im between -95 and 95.
        double num = (double)jn * -95.0 / 360.0;
        if ((double)im < num)
        {
            im = (float)num;
        }
        double num2 = (double)jn * 95.0 / 360.0;
        if ((double)im > num2)
        {
            im = (float)num2;
        }
        // Both loops repeat until il is in range, so a value several periods out is reduced one
        // period at a time, and il ends between 0 and jn inclusive.
        while (il < 0f)
        {
            il = (float)((double)jn + (double)il);
        }
        double num3 = jn;
        while ((double)il > num3)
        {
            il = (float)((double)il - (double)jn);
        }
    }
    /// <summary>
    /// Takes whichever delta has the larger magnitude, with ties going to MoveY, and subtracts that
    /// delta times ip divided by 1000 from io. A delta of 100 with ip at 5 lowers io by 0.5. io
    /// never ends below 0.1.
    /// </summary>
    internal static void CameraZoom(int MoveX, int MoveY)
    {
        int num = ((Math.Abs(MoveX) > Math.Abs(MoveY)) ? MoveX : MoveY);
        io = (float)((double)io - (double)(float)num * (double)ip / 1000.0);
        if ((double)io < 0.1000000014901161)
        {
            io = 0.1f;
        }
    }
    /// <summary>
    /// The first branch repeats the test in IsLeftButtonOnlyDown inline and pans. Otherwise the
    /// middle-or-both test zooms and the right-only test rotates. The first test ignores code 4, so
    /// code 1 together with code 4 still pans.
    /// </summary>
    internal static void CameraDragPanFirst(int MoveX, int MoveY)
    {
        if ((short)(GetKeyState(1) & 128) != 0 && (short)(GetKeyState(2) & 128) == 0)
        {
            CameraPan(MoveX, MoveY);
        }
        else if (IsMiddleOrBothButtonsDown())
        {
            // MoveX is negated before CameraZoom picks the dominant axis. For a positive ip, a
            // mostly horizontal drag with positive MoveX raises io, while a mostly vertical drag
            // with positive MoveY lowers it.
            CameraZoom(-MoveX, MoveY);
        }
        else if (IsRightButtonOnlyDown())
        {
            CameraRotate(MoveX, MoveY);
        }
    }
    /// <summary>
    /// Same branch order with the roles swapped: the first test rotates, middle or both pan, and
    /// right-only zooms without negating MoveX.
    /// </summary>
    internal static void CameraDragRotateFirst(int MoveX, int MoveY)
    {
        if ((short)(GetKeyState(1) & 128) != 0 && (short)(GetKeyState(2) & 128) == 0)
        {
            CameraRotate(MoveX, MoveY);
        }
        else if (IsMiddleOrBothButtonsDown())
        {
            CameraPan(MoveX, MoveY);
        }
        else if (IsRightButtonOnlyDown())
        {
            CameraZoom(MoveX, MoveY);
        }
    }
    /// <summary>
    /// Writes the texture behind the handle to pFileName in TGA format through
    /// D3DXSaveTextureToFileA. A zero handle writes nothing, and the call's result is not passed
    /// back.
    /// </summary>
    internal static void SaveTexture(sbyte* pFileName, ulong hTex)
    {
        if (hTex != 0)
        {
            D3DXSaveTextureToFileA(pFileName, _D3DXIMAGE_FILEFORMAT.D3DXIFF_TGA, (IDirect3DBaseTexture9*)(int)hTex, null);
        }
    }
    /// <summary>
    /// timeEndPeriod(1) ends a 1 ms timer-resolution request and has to match an earlier
    /// timeBeginPeriod(1) with the same value.
    /// </summary>
    internal static void EndTimerPeriod()
    {
        timeEndPeriod(1u);
    }
    /// <summary>
    /// Falls back to 1000 when ju is 0, so callers that divide by this value never divide by zero.
    /// </summary>
    internal static ulong GetTimeFrequency()
    {
        if (ju == 0uL)
        {
            return 1000uL;
        }
        return ju;
    }
    /// <summary>
    /// Codes 1 and 2 are the left and right mouse-button virtual-key codes, and every helper below
    /// applies the same &amp; 128 test to GetKeyState. An only-helper is true when its own code
    /// passes and the other code fails.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLeftButtonOnlyDown()
    {
        if ((short)(GetKeyState(1) & 128) != 0)
        {
            return (short)(GetKeyState(2) & 128) == 0;
        }
        return false;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsRightButtonOnlyDown()
    {
        if ((short)(GetKeyState(2) & 128) != 0)
        {
            return (short)(GetKeyState(1) & 128) == 0;
        }
        return false;
    }
    /// <summary>
    /// Code 4, the middle button, is enough on its own; otherwise codes 1 and 2 must both pass.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsMiddleOrBothButtonsDown()
    {
        if ((short)(GetKeyState(4) & 128) != 0)
        {
            return true;
        }
        if ((short)(GetKeyState(1) & 128) != 0 && (short)(GetKeyState(2) & 128) != 0)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Tests the left (160) and right (161) shift codes, then the generic shift code 16, and
    /// returns true at the first that passes. IsAltDown and IsControlDown follow the same pattern
    /// with 164/165/18 and 162/163/17.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsShiftDown()
    {
        if ((short)(GetKeyState(160) & 128) != 0)
        {
            return true;
        }
        if ((short)(GetKeyState(161) & 128) != 0)
        {
            return true;
        }
        return (short)(GetKeyState(16) & 128) != 0;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsAltDown()
    {
        if ((short)(GetKeyState(164) & 128) != 0)
        {
            return true;
        }
        if ((short)(GetKeyState(165) & 128) != 0)
        {
            return true;
        }
        return (short)(GetKeyState(18) & 128) != 0;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsControlDown()
    {
        if ((short)(GetKeyState(162) & 128) != 0)
        {
            return true;
        }
        if ((short)(GetKeyState(163) & 128) != 0)
        {
            return true;
        }
        return (short)(GetKeyState(17) & 128) != 0;
    }
    /// <summary>
    /// The vertex buffer object keeps its count at +8 and the IDirect3DVertexBuffer9 pointer at
    /// offset 0, which VertexBuffer_GetBuffer reads.
    /// </summary>
    internal static uint VertexBuffer_GetCount(SeleneTool.VertexBuffer* _this)
    {
        return (uint)(*(int*)((nint)_this + 8));
    }
    internal static IDirect3DVertexBuffer9* VertexBuffer_GetBuffer(SeleneTool.VertexBuffer* _this)
    {
        return (IDirect3DVertexBuffer9*)(*(int*)_this);
    }
    /// <summary>
    /// Stores Max at +296 before allocating 16-byte scale keys, whose pointer goes to +308.
    /// 268435455 × 16 = 4294967280 is the last product that fits, so larger Max requests
    /// uint.MaxValue.
    /// </summary>
    internal static void SmfAnimation_CreateScaleKeys(SeleneTool.SMF.CAnimation* _this, uint Max)
    {
        *(int*)((nint)_this + 296) = (int)Max;
        uint num = ((Max > 268435455u) ? uint.MaxValue : (Max * 16u));
        SeleneTool.SMF.SAnimationKey_Scale* ptr = (SeleneTool.SMF.SAnimationKey_Scale*)@new(num);
        bool flag = false;
        SeleneTool.SMF.SAnimationKey_Scale* ptr2;
        try
        {
            ptr2 = ptr;
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete((void*)ptr);
            }
        }
        *(int*)((nint)_this + 308) = (int)ptr2;
    }
    /// <summary>
    /// Rotate keys: the count goes to +300 and the 20-byte keys to +312, and the guard holds
    /// because 214748364 × 20 = 4294967280.
    /// </summary>
    internal static void SmfAnimation_CreateRotateKeys(SeleneTool.SMF.CAnimation* _this, uint Max)
    {
        *(int*)((nint)_this + 300) = (int)Max;
        uint num = ((Max > 214748364u) ? uint.MaxValue : (Max * 20u));
        SeleneTool.SMF.SAnimationKey_Rotate* ptr = (SeleneTool.SMF.SAnimationKey_Rotate*)@new(num);
        bool flag = false;
        SeleneTool.SMF.SAnimationKey_Rotate* ptr2;
        try
        {
            ptr2 = ptr;
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete((void*)ptr);
            }
        }
        *(int*)((nint)_this + 312) = (int)ptr2;
    }
    /// <summary>
    /// Translate keys: the count goes to +304 and the 16-byte keys to +316, with the same guard as
    /// the scale keys.
    /// </summary>
    internal static void SmfAnimation_CreateTranslateKeys(SeleneTool.SMF.CAnimation* _this, uint Max)
    {
        *(int*)((nint)_this + 304) = (int)Max;
        uint num = ((Max > 268435455u) ? uint.MaxValue : (Max * 16u));
        SeleneTool.SMF.SAnimationKey_Translate* ptr = (SeleneTool.SMF.SAnimationKey_Translate*)@new(num);
        bool flag = false;
        SeleneTool.SMF.SAnimationKey_Translate* ptr2;
        try
        {
            ptr2 = ptr;
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete((void*)ptr);
            }
        }
        *(int*)((nint)_this + 316) = (int)ptr2;
    }
    internal static void SmfAnimationSet_SetTime(SeleneTool.SMF.CAnimationSet* _this, uint Time)
    {
        *(int*)((nint)_this + 308) = (int)Time;
    }
    /// <summary>
    /// The pointer overloads match the handle versions but skip the zero test, so the frame must
    /// not be null. The block at +368 still goes to akf after each change.
    /// </summary>
    internal static void SmfFrame_MoveX(SeleneTool.SMF.CFrame* _this, float fMove)
    {
        SeleneTool.SMF.CFrame* ptr = (SeleneTool.SMF.CFrame*)((nint)_this + 368);
        *(float*)ptr = (float)((double)fMove + (double)(*(float*)ptr));
        akf((SeleneTool.SObbData*)ptr);
    }
    internal static void SmfFrame_MoveY(SeleneTool.SMF.CFrame* _this, float fMove)
    {
        *(float*)((nint)_this + 372) = (float)((double)fMove + (double)(*(float*)((nint)_this + 372)));
        akf((SeleneTool.SObbData*)((nint)_this + 368));
    }
    internal static void SmfFrame_MoveZ(SeleneTool.SMF.CFrame* _this, float fMove)
    {
        *(float*)((nint)_this + 376) = (float)((double)fMove + (double)(*(float*)((nint)_this + 376)));
        akf((SeleneTool.SObbData*)((nint)_this + 368));
    }
    /// <summary>
    /// Same 0.0001 floor as the handle version of SmfFrame_ScaleX.
    /// </summary>
    internal static void SmfFrame_ScaleX(SeleneTool.SMF.CFrame* _this, float fScale)
    {
        float num = (float)((double)fScale + (double)(*(float*)((nint)_this + 416)));
        *(float*)((nint)_this + 416) = num;
        if ((double)num <= 9.999999747378752E-05)
        {
            *(float*)((nint)_this + 416) = 0.0001f;
        }
        akf((SeleneTool.SObbData*)((nint)_this + 368));
    }
    internal static void SmfFrame_ScaleY(SeleneTool.SMF.CFrame* _this, float fScale)
    {
        float num = (float)((double)fScale + (double)(*(float*)((nint)_this + 420)));
        *(float*)((nint)_this + 420) = num;
        if ((double)num <= 9.999999747378752E-05)
        {
            *(float*)((nint)_this + 420) = 0.0001f;
        }
        akf((SeleneTool.SObbData*)((nint)_this + 368));
    }
    internal static void SmfFrame_ScaleZ(SeleneTool.SMF.CFrame* _this, float fScale)
    {
        float num = (float)((double)fScale + (double)(*(float*)((nint)_this + 424)));
        *(float*)((nint)_this + 424) = num;
        if ((double)num <= 9.999999747378752E-05)
        {
            *(float*)((nint)_this + 424) = 0.0001f;
        }
        akf((SeleneTool.SObbData*)((nint)_this + 368));
    }
    /// <summary>
    /// Keeps the model pointer at offset 0 and sets nothing else; the matching destructor has
    /// nothing to release.
    /// </summary>
    internal static SeleneTool.SMF.CLoaderFromSMF* SmfLoaderFromSmf_Construct(SeleneTool.SMF.CLoaderFromSMF* _this, SeleneTool.SMF.CModel* pModel)
    {
        *(int*)_this = (int)pModel;
        return _this;
    }
    internal static void SmfLoaderFromSmf_Destruct(SeleneTool.SMF.CLoaderFromSMF* _this)
    {
    }
    /// <summary>
    /// Ignores pData and Size. The chunk being present is enough to set the byte at +1685 that
    /// SmfMaterial_GetOption reports.
    /// </summary>
    internal static void SmfLoaderFromSmf_ReadMaterialOption(SeleneTool.SMF.CLoaderFromSMF* _this, byte* pData, uint Size, SeleneTool.SMF.CMaterial* pMtrl)
    {
        *(sbyte*)((nint)pMtrl + 1685) = 1;
    }
    /// <summary>
    /// The entry count is Size / 12 rounded down, so a 40-byte chunk gives 3 attributes and the
    /// last 4 bytes are dropped. pData itself is passed as the entry array.
    /// </summary>
    internal static void SmfLoaderFromSmf_ReadCollisionAttributes(SeleneTool.SMF.CLoaderFromSMF* _this, byte* pData, uint Size, SeleneTool.SMF.CMesh* pMesh)
    {
        aoo(pMesh, (SeleneTool.SCollisionAttribute*)pData, Size / 12u);
    }
    /// <summary>
    /// Size &gt;&gt; 5 divides by the 32-byte face size, so 100 bytes gives 3 faces.
    /// </summary>
    internal static void SmfLoaderFromSmf_ReadCollisionFaces(SeleneTool.SMF.CLoaderFromSMF* _this, byte* pData, uint Size, SeleneTool.SMF.CMesh* pMesh)
    {
        aon(pMesh, (SeleneTool.SCollisionFace*)pData, Size >> 5);
    }
    /// <summary>
    /// With 28-byte vertex entries, a 60-byte chunk gives 2 vertices.
    /// </summary>
    internal static void SmfLoaderFromSmf_ReadCollisionVertices(SeleneTool.SMF.CLoaderFromSMF* _this, byte* pData, uint Size, SeleneTool.SMF.CMesh* pMesh)
    {
        aom(pMesh, (SeleneTool.SCollisionVertex*)pData, Size / 28u);
    }
    /// <summary>
    /// Returns the pointer at +4, the same head offset that GetAt walks from.
    /// </summary>
    internal static SeleneTool.SMF.CFrame* GetFirst(au* _this)
    {
        return (SeleneTool.SMF.CFrame*)(*(int*)((nint)_this + 4));
    }
    internal static uint SmfMaterial_GetValueA(SeleneTool.SMF.CMaterial* _this)
    {
        return (uint)(*(int*)((nint)_this + 1696));
    }
    internal static uint SmfMaterial_GetValueB(SeleneTool.SMF.CMaterial* _this)
    {
        return (uint)(*(int*)((nint)_this + 1700));
    }
    /// <summary>
    /// Also clears the byte at +4, which SmfLoaderFromSmf_Construct leaves alone.
    /// </summary>
    internal static SeleneTool.SMF.CLoaderFromX* SmfLoaderFromX_Construct(SeleneTool.SMF.CLoaderFromX* _this, SeleneTool.SMF.CModel* pModel)
    {
        *(int*)_this = (int)pModel;
        *(sbyte*)((nint)_this + 4) = 0;
        return _this;
    }
    internal static void SmfLoaderFromX_Destruct(SeleneTool.SMF.CLoaderFromX* _this)
    {
    }
    /// <summary>
    /// Reads slot No of the 4-byte pointer table at +292; No is not range-checked.
    /// </summary>
    internal static IDirect3DBaseTexture9* SmfMaterial_GetTexture(SeleneTool.SMF.CMaterial* _this, int No)
    {
        return (IDirect3DBaseTexture9*)(*(int*)(No * 4 + (nint)_this + 292));
    }
    /// <summary>
    /// Names are 260-byte buffers starting at +312, so slot 1 begins at +572.
    /// </summary>
    internal static sbyte* SmfMaterial_GetTextureName(SeleneTool.SMF.CMaterial* _this, int No)
    {
        return (sbyte*)((nint)_this + No * 260 + 312);
    }
    internal static void SmfMesh_MoveX(SeleneTool.SMF.CMesh* _this, float fMove)
    {
        SeleneTool.SMF.CMesh* ptr = (SeleneTool.SMF.CMesh*)((nint)_this + 5604);
        *(float*)ptr = (float)((double)fMove + (double)(*(float*)ptr));
        akf((SeleneTool.SObbData*)ptr);
    }
    internal static void SmfMesh_MoveY(SeleneTool.SMF.CMesh* _this, float fMove)
    {
        *(float*)((nint)_this + 5608) = (float)((double)fMove + (double)(*(float*)((nint)_this + 5608)));
        akf((SeleneTool.SObbData*)((nint)_this + 5604));
    }
    internal static void SmfMesh_MoveZ(SeleneTool.SMF.CMesh* _this, float fMove)
    {
        *(float*)((nint)_this + 5612) = (float)((double)fMove + (double)(*(float*)((nint)_this + 5612)));
        akf((SeleneTool.SObbData*)((nint)_this + 5604));
    }
    internal static void SmfMesh_ScaleX(SeleneTool.SMF.CMesh* _this, float fScale)
    {
        *(float*)((nint)_this + 5652) = (float)((double)fScale + (double)(*(float*)((nint)_this + 5652)));
        akf((SeleneTool.SObbData*)((nint)_this + 5604));
    }
    internal static void SmfMesh_ScaleY(SeleneTool.SMF.CMesh* _this, float fScale)
    {
        *(float*)((nint)_this + 5656) = (float)((double)fScale + (double)(*(float*)((nint)_this + 5656)));
        akf((SeleneTool.SObbData*)((nint)_this + 5604));
    }
    internal static void SmfMesh_ScaleZ(SeleneTool.SMF.CMesh* _this, float fScale)
    {
        *(float*)((nint)_this + 5660) = (float)((double)fScale + (double)(*(float*)((nint)_this + 5660)));
        akf((SeleneTool.SObbData*)((nint)_this + 5604));
    }
    /// <summary>
    /// The collision object is embedded in the mesh at +5768, so this returns an interior address
    /// that lasts exactly as long as the mesh. SmfModel_RenderCollision uses the same offset.
    /// </summary>
    internal static SeleneTool.CCollision* SmfMesh_GetCollision(SeleneTool.SMF.CMesh* _this)
    {
        return (SeleneTool.CCollision*)((nint)_this + 5768);
    }
    internal static uint CCollision_GetVertexCount(SeleneTool.CCollision* _this)
    {
        return (uint)(*(int*)((nint)_this + 312));
    }
    /// <summary>
    /// Returns the byte at +5593 as a bool.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool SmfMesh_GetOption(SeleneTool.SMF.CMesh* _this)
    {
        return *(byte*)((nint)_this + 5593) != 0;
    }
    /// <summary>
    /// Returns the zero-based position of the first frame whose name matches exactly, or -1 when
    /// none does or the list is empty. With duplicate names the earliest frame wins. The result
    /// indexes the same list as SmfModel_GetFrame.
    /// </summary>
    internal static int SmfModel_FindFrame(SeleneTool.SMF.CModel* _this, sbyte* pName)
    {
        int result = 0;
        SeleneTool.SMF.CFrame* ptr = (SeleneTool.SMF.CFrame*)(*(int*)((nint)_this + 20));
        while (ptr != null)
        {
            if (IsNameEqual((ao*)ptr, pName))
            {
                return result;
            }
            result++;
            ptr = (SeleneTool.SMF.CFrame*)(*(int*)((nint)ptr + 8));
        }
        return -1;
    }
    /// <summary>
    /// Draws the embedded collision of every mesh, scaled by the model float at +60 divided by 100,
    /// so 250 gives 2.5. Only the mesh stored at +84 receives the index from +88, and all others
    /// get -1.
    /// </summary>
    internal static void SmfModel_RenderCollision(SeleneTool.SMF.CModel* _this)
    {
        SeleneTool.SMF.CMesh* ptr = (SeleneTool.SMF.CMesh*)(*(int*)((nint)_this + 36));
        while (ptr != null)
        {
            int num;
            if ((nint)ptr == *(int*)((nint)_this + 84))
            {
                num = *(int*)((nint)_this + 88);
            }
            else
            {
                num = -1;
            }
            CCollision_Render((SeleneTool.CCollision*)((nint)ptr + 5768), (float)((double)(*(float*)((nint)_this + 60)) / 100.0), num);
            ptr = (SeleneTool.SMF.CMesh*)(*(int*)((nint)ptr + 8));
        }
    }
    /// <summary>
    /// Draws in a fixed order: frame boxes if the byte at +49 is set, then mesh boxes if +48 is
    /// set, then the body chosen by Mode. Mode 0 calls aoz, 1 calls apa and 2 draws collisions; any
    /// other Mode draws only the enabled boxes.
    /// </summary>
    internal static void SmfModel_Render(SeleneTool.SMF.CModel* _this, int Mode)
    {
        if (*(byte*)((nint)_this + 49) != 0)
        {
            SeleneTool.SMF.CFrame* ptr = (SeleneTool.SMF.CFrame*)(*(int*)((nint)_this + 20));
            while (ptr != null)
            {
                // A frame whose byte at +364 is zero gets no box, even when frame boxes are
                // enabled.
                if (*(byte*)((nint)ptr + 364) != 0)
                {
                    uint pDiffuse;
                    // The frame equal to the selection at +52 gets the second colour value, and
                    // every other frame gets the first. The mesh pass below does the same against
                    // +56.
                    if ((nint)ptr != *(int*)((nint)_this + 52))
                    {
                        pDiffuse = 0xFF008080u;
                    }
                    else
                    {
                        pDiffuse = 0xFF00FFFFu;
                    }
                    Obb_Render((SeleneTool.SObbData*)((nint)ptr + 368), pDiffuse, *(float*)((nint)_this + 60));
                }
                ptr = (SeleneTool.SMF.CFrame*)(*(int*)((nint)ptr + 8));
            }
        }
        if (*(byte*)((nint)_this + 48) != 0)
        {
            SeleneTool.SMF.CMesh* ptr2 = (SeleneTool.SMF.CMesh*)(*(int*)((nint)_this + 36));
            while (ptr2 != null)
            {
                uint pDiffuse2;
                if ((nint)ptr2 != *(int*)((nint)_this + 56))
                {
                    pDiffuse2 = 0xFF800080u;
                }
                else
                {
                    pDiffuse2 = 0xFFFF00FFu;
                }
                Obb_Render((SeleneTool.SObbData*)((nint)ptr2 + 5604), pDiffuse2, *(float*)((nint)_this + 60));
                ptr2 = (SeleneTool.SMF.CMesh*)(*(int*)((nint)ptr2 + 8));
            }
        }
        switch (Mode)
        {
            case 0:
                aoz(_this);
                break;
            case 1:
                apa(_this);
                break;
            case 2:
                SmfModel_RenderCollision(_this);
                break;
        }
    }
    /// <summary>
    /// Sets the byte at +48 that gates the mesh-box pass in SmfModel_Render;
    /// SmfModel_EnableFrameBox sets +49 for the frame pass.
    /// </summary>
    internal static void SmfModel_EnableMeshBox(SeleneTool.SMF.CModel* _this, [MarshalAs(UnmanagedType.U1)] bool Enable)
    {
        *(bool*)((nint)_this + 48) = Enable;
    }
    internal static void SmfModel_EnableFrameBox(SeleneTool.SMF.CModel* _this, [MarshalAs(UnmanagedType.U1)] bool Enable)
    {
        *(bool*)((nint)_this + 49) = Enable;
    }
    internal static void SmfModel_SetSelection(SeleneTool.SMF.CModel* _this, SeleneTool.SMF.CMesh* pMesh, SeleneTool.SMF.CFrame* pFrame)
    {
        *(int*)((nint)_this + 52) = (int)pFrame;
        *(int*)((nint)_this + 56) = (int)pMesh;
    }
    internal static void SmfModel_SetCollisionTarget(SeleneTool.SMF.CModel* _this, SeleneTool.SMF.CMesh* pMesh, int Collision)
    {
        *(int*)((nint)_this + 84) = (int)pMesh;
        *(int*)((nint)_this + 88) = Collision;
    }
    /// <summary>
    /// Sums the position floats at +5604 to +5612 of every mesh and multiplies by the reciprocal of
    /// the int at +44. Meshes at X 2 and 4 with 2 stored there give 3. If that int is zero, the
    /// reciprocal is infinite, and the components become infinite or NaN.
    /// </summary>
    internal static D3DXVECTOR3* SmfModel_GetCenter(SeleneTool.SMF.CModel* _this, D3DXVECTOR3* Result)
    {
        *(float*)Result = 0f;
        *(float*)((nint)Result + 4) = 0f;
        *(float*)((nint)Result + 8) = 0f;
        SeleneTool.SMF.CMesh* ptr = (SeleneTool.SMF.CMesh*)(*(int*)((nint)_this + 36));
        while (ptr != null)
        {
            *(float*)Result = (float)((double)(*(float*)Result) + (double)(*(float*)((nint)ptr + 5604)));
            *(float*)((nint)Result + 4) = (float)((double)(*(float*)((nint)ptr + 5604 + 4)) + (double)(*(float*)((nint)Result + 4)));
            *(float*)((nint)Result + 8) = (float)((double)(*(float*)((nint)ptr + 5604 + 8)) + (double)(*(float*)((nint)Result + 8)));
            ptr = (SeleneTool.SMF.CMesh*)(*(int*)((nint)ptr + 8));
        }
        float num = (float)(1.0 / (float)(*(int*)((nint)_this + 44)));
        *(float*)Result = (float)((double)(*(float*)Result) * (double)num);
        *(float*)((nint)Result + 4) = (float)((double)(*(float*)((nint)Result + 4)) * (double)num);
        *(float*)((nint)Result + 8) = (float)((double)(*(float*)((nint)Result + 8)) * (double)num);
        return Result;
    }
    /// <summary>
    /// Adds up the per-mesh int at +5596 as a uint, so a total beyond uint.MaxValue wraps.
    /// SmfModel_GetFaceCount does the same with +5600.
    /// </summary>
    internal static uint SmfModel_GetVertexCount(SeleneTool.SMF.CModel* _this)
    {
        uint num = 0u;
        SeleneTool.SMF.CMesh* ptr = (SeleneTool.SMF.CMesh*)(*(int*)((nint)_this + 36));
        while (ptr != null)
        {
            num = (uint)(*(int*)((nint)ptr + 5596)) + num;
            ptr = (SeleneTool.SMF.CMesh*)(*(int*)((nint)ptr + 8));
        }
        return num;
    }
    internal static uint SmfModel_GetFaceCount(SeleneTool.SMF.CModel* _this)
    {
        uint num = 0u;
        SeleneTool.SMF.CMesh* ptr = (SeleneTool.SMF.CMesh*)(*(int*)((nint)_this + 36));
        while (ptr != null)
        {
            num = (uint)(*(int*)((nint)ptr + 5600)) + num;
            ptr = (SeleneTool.SMF.CMesh*)(*(int*)((nint)ptr + 8));
        }
        return num;
    }
    /// <summary>
    /// For each mesh, maps each of its names to the position of the frame with that name. The count
    /// is at +308 and the names are 64-byte slots from +2872. One int per name is written from
    /// +5432, and -1 is written where no frame matches. Each lookup restarts at the frame list
    /// head, so the cost is names times frames. The stored numbers are SmfModel_GetFrame positions.
    /// </summary>
    internal static void SmfModel_ResolveBoneIndices(SeleneTool.SMF.CModel* _this)
    {
        SeleneTool.SMF.CMesh* ptr = (SeleneTool.SMF.CMesh*)(*(int*)((nint)_this + 36));
        while (ptr != null)
        {
            int* indices = (int*)((nint)ptr + 5432);
            sbyte* names = (sbyte*)((nint)ptr + 2872);
            for (uint num2 = 0u; num2 < (uint)(*(int*)((nint)ptr + 308)); num2++)
            {
                int num3 = 0;
                int value = -1;
                SeleneTool.SMF.CFrame* frame = (SeleneTool.SMF.CFrame*)(*(int*)((nint)_this + 20));
                while (frame != null)
                {
                    if (IsNameEqual((ao*)frame, names))
                    {
                        value = num3;
                        break;
                    }
                    num3++;
                    frame = (SeleneTool.SMF.CFrame*)(*(int*)((nint)frame + 8));
                }
                *indices = value;
                indices++;
                names += 64;
            }
            ptr = (SeleneTool.SMF.CMesh*)(*(int*)((nint)ptr + 8));
        }
    }
    /// <summary>
    /// Treats AccM as a row-major 3x3 float array and updates the elements at (m1,n1) and (m2,n2)
    /// from their old values a and b. a becomes a − (pik_2t·a + b)·rt and b becomes b + (a −
    /// pik_2t·b)·rt. With rt 0.5, pik_2t 0, a 2 and b 4, the results are 0 and 5.
    /// </summary>
    internal static void SmfModel_JacobiRotate(SeleneTool.SMF.CModel* _this, SeleneTool.SMF.MATRIX3x3* AccM, float rt, float pik_2t, int m1, int n1, int m2, int n2)
    {
        float* ptr = (float*)((m1 * 3 + n1) * 4 + (nint)AccM);
        float num = *ptr;
        float* ptr2 = (float*)((m2 * 3 + n2) * 4 + (nint)AccM);
        float num2 = *ptr2;
        // Both old values are saved before the first store, so the second formula still uses the
        // old a; re-reading *ptr would mix old and new values.
        double num3 = num;
        *ptr = (float)(num3 - ((double)pik_2t * num3 + (double)num2) * (double)rt);
        *ptr2 = (float)(((double)num - (double)num2 * (double)pik_2t) * (double)rt + (double)num2);
    }
    internal static int GetCount(at* _this)
    {
        return *(int*)((nint)_this + 12);
    }
    /// <summary>
    /// Compares the name at +32 of the object with pName byte by byte until they differ or both
    /// end, so the match is exact and case-sensitive. "Bone" against "Bone1" fails at the
    /// terminator. Both strings must be NUL-terminated.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNameEqual(ao* _this, sbyte* pName)
    {
        sbyte* name = (sbyte*)((nint)_this + 32);
        while (*name == *pName)
        {
            if (*name == 0)
            {
                return true;
            }
            name++;
            pName++;
        }
        return false;
    }
    internal static D3DXVECTOR2* D3DXVECTOR2_Construct(D3DXVECTOR2* _this)
    {
        return _this;
    }
    /// <summary>
    /// The OS handle at +4 is -1 when no file is open.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CFile_IsOpen(CFile* _this)
    {
        return *(int*)((nint)_this + 4) != -1;
    }
    /// <summary>
    /// A closed file returns 0, the same as an empty one. Otherwise GetFileSize, called without a
    /// high-part pointer, gives only the low 32 bits of the size.
    /// </summary>
    internal static uint CFile_GetSize(CFile* _this)
    {
        uint num = (uint)(*(int*)((nint)_this + 4));
        if (num == uint.MaxValue)
        {
            return 0u;
        }
        return GetFileSize((void*)num, null);
    }
    /// <summary>
    /// The move methods 0, 1 and 2 are FILE_BEGIN, FILE_CURRENT and FILE_END, and SetFilePointer
    /// returns the new low 32-bit position. A closed file returns 0, which looks the same as a seek
    /// to the start.
    /// </summary>
    internal static uint CFile_SeekFromBegin(CFile* _this, int Offset)
    {
        uint num = (uint)(*(int*)((nint)_this + 4));
        if (num == uint.MaxValue)
        {
            return 0u;
        }
        return SetFilePointer((void*)num, Offset, null, 0u);
    }
    internal static uint CFile_SeekFromEnd(CFile* _this, int Offset)
    {
        uint num = (uint)(*(int*)((nint)_this + 4));
        if (num == uint.MaxValue)
        {
            return 0u;
        }
        return SetFilePointer((void*)num, Offset, null, 2u);
    }
    internal static uint CFile_SeekFromCurrent(CFile* _this, int Offset)
    {
        uint num = (uint)(*(int*)((nint)_this + 4));
        if (num == uint.MaxValue)
        {
            return 0u;
        }
        return SetFilePointer((void*)num, Offset, null, 1u);
    }
    internal static SeleneTool.STM.SDivVertex* SDivVertex_Construct(SeleneTool.STM.SDivVertex* _this)
    {
        return _this;
    }
    /// <summary>
    /// Linear interpolation, out = in0 + (in1 − in0)·fRate, on the floats at offsets 0–20 and
    /// 28–40, so fRate 0 gives in0 and 1 gives in1. The four bytes at 24–27 are handled separately
    /// below.
    /// </summary>
    internal static void MeshDivider_Lerp(SeleneTool.STM.CMeshDivider* _this, SeleneTool.STM.SDivVertex* pIn0, SeleneTool.STM.SDivVertex* pIn1, SeleneTool.STM.SDivVertex* pOut, float fRate)
    {
        *(float*)pOut = (float)(((double)(*(float*)pIn1) - (double)(*(float*)pIn0)) * (double)fRate + (double)(*(float*)pIn0));
        *(float*)((nint)pOut + 4) = (float)(((double)(*(float*)((nint)pIn1 + 4)) - (double)(*(float*)((nint)pIn0 + 4))) * (double)fRate + (double)(*(float*)((nint)pIn0 + 4)));
        *(float*)((nint)pOut + 8) = (float)(((double)(*(float*)((nint)pIn1 + 8)) - (double)(*(float*)((nint)pIn0 + 8))) * (double)fRate + (double)(*(float*)((nint)pIn0 + 8)));
        *(float*)((nint)pOut + 12) = (float)(((double)(*(float*)((nint)pIn1 + 12)) - (double)(*(float*)((nint)pIn0 + 12))) * (double)fRate + (double)(*(float*)((nint)pIn0 + 12)));
        *(float*)((nint)pOut + 16) = (float)(((double)(*(float*)((nint)pIn1 + 16)) - (double)(*(float*)((nint)pIn0 + 16))) * (double)fRate + (double)(*(float*)((nint)pIn0 + 16)));
        *(float*)((nint)pOut + 20) = (float)(((double)(*(float*)((nint)pIn1 + 20)) - (double)(*(float*)((nint)pIn0 + 20))) * (double)fRate + (double)(*(float*)((nint)pIn0 + 20)));
        *(float*)((nint)pOut + 28) = (float)(((double)(*(float*)((nint)pIn1 + 28)) - (double)(*(float*)((nint)pIn0 + 28))) * (double)fRate + (double)(*(float*)((nint)pIn0 + 28)));
        *(float*)((nint)pOut + 32) = (float)(((double)(*(float*)((nint)pIn1 + 32)) - (double)(*(float*)((nint)pIn0 + 32))) * (double)fRate + (double)(*(float*)((nint)pIn0 + 32)));
        *(float*)((nint)pOut + 36) = (float)(((double)(*(float*)((nint)pIn1 + 36)) - (double)(*(float*)((nint)pIn0 + 36))) * (double)fRate + (double)(*(float*)((nint)pIn0 + 36)));
        *(float*)((nint)pOut + 40) = (float)(((double)(*(float*)((nint)pIn1 + 40)) - (double)(*(float*)((nint)pIn0 + 40))) * (double)fRate + (double)(*(float*)((nint)pIn0 + 40)));
        // The byte difference is computed as an int and can be negative: going from 150 to 50 at
        // rate 0.5 gives −100·0.5 + 150 = 100. The truncated result is masked to 0–255.
        byte b = *(byte*)((nint)pIn0 + 24);
        *(sbyte*)((nint)pOut + 24) = (sbyte)((int)(uint)((double)(float)(*(byte*)((nint)pIn1 + 24) - b) * (double)fRate + (double)b) & 255);
        byte b2 = *(byte*)((nint)pIn0 + 25);
        *(sbyte*)((nint)pOut + 25) = (sbyte)((int)(uint)((double)(float)(*(byte*)((nint)pIn1 + 25) - b2) * (double)fRate + (double)b2) & 255);
        byte b3 = *(byte*)((nint)pIn0 + 26);
        *(sbyte*)((nint)pOut + 26) = (sbyte)((int)(uint)((double)(float)(*(byte*)((nint)pIn1 + 26) - b3) * (double)fRate + (double)b3) & 255);
        byte b4 = *(byte*)((nint)pIn0 + 27);
        *(sbyte*)((nint)pOut + 27) = (sbyte)((int)(uint)((double)(float)(*(byte*)((nint)pIn1 + 27) - b4) * (double)fRate + (double)b4) & 255);
    }
    /// <summary>
    /// Copies out the three area counts stored at +4, +8 and +12.
    /// </summary>
    internal static void MeshDivider_GetAreaCount(SeleneTool.STM.CMeshDivider* _this, uint* AreaX, uint* AreaY, uint* AreaZ)
    {
        *(int*)AreaX = *(int*)((nint)_this + 4);
        *(int*)AreaY = *(int*)((nint)_this + 8);
        *(int*)AreaZ = *(int*)((nint)_this + 12);
    }
    /// <summary>
    /// Area entries are 48 bytes, in an array whose pointer is at +20, ordered with x fastest, then
    /// y, then z: index = (countY·z + y)·countX + x. With countX 4 and countY 3, area (1,2,1) is
    /// index 21, at byte offset 1008. The coordinates are not checked against the counts.
    /// </summary>
    internal static SeleneTool.STM.DIVMESH* MeshDivider_GetDivMesh(SeleneTool.STM.CMeshDivider* _this, uint AreaX, uint AreaY, uint AreaZ)
    {
        return (SeleneTool.STM.DIVMESH*)(((*(int*)((nint)_this + 8) * (int)AreaZ + (int)AreaY) * *(int*)((nint)_this + 4) + (int)AreaX) * 48 + *(int*)((nint)_this + 20));
    }
    internal static SeleneTool.SObbData* StmFrame_GetObb(SeleneTool.STM.CFrame* _this)
    {
        return (SeleneTool.SObbData*)((nint)_this + 332);
    }
    internal static void StmLoaderBase_Destruct(SeleneTool.STM.CLoaderBase* _this)
    {
    }
    internal static SeleneTool.STM.CLoaderFromSTM* StmLoaderFromStm_Construct(SeleneTool.STM.CLoaderFromSTM* _this, SeleneTool.STM.CModel* pModel)
    {
        *(int*)_this = (int)pModel;
        return _this;
    }
    internal static void StmLoaderFromStm_Destruct(SeleneTool.STM.CLoaderFromSTM* _this)
    {
    }
    /// <summary>
    /// Reads a 4-byte int from pData and stores 1 for nonzero, 0 for zero, in the byte at +386.
    /// Size is not consulted, so the chunk must hold at least 4 bytes. Options B, C, D and E do the
    /// same into +378, +377, +379 and +376.
    /// </summary>
    internal static void StmLoaderFromStm_ReadMaterialOptionA(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMaterial* pMtrl)
    {
        byte b;
        if (*(int*)pData == 0)
        {
            b = 0;
        }
        else
        {
            b = 1;
        }
        byte b2 = b;
        *(byte*)((nint)pMtrl + 386) = b2;
    }
    /// <summary>
    /// Copies the first int of the chunk to +372 with no conversion.
    /// </summary>
    internal static void StmLoaderFromStm_ReadMaterialValue(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMaterial* pMtrl)
    {
        *(int*)((nint)pMtrl + 372) = *(int*)pData;
    }
    internal static void StmLoaderFromStm_ReadMaterialOptionB(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMaterial* pMtrl)
    {
        byte b;
        if (*(int*)pData == 0)
        {
            b = 0;
        }
        else
        {
            b = 1;
        }
        byte b2 = b;
        *(byte*)((nint)pMtrl + 378) = b2;
    }
    internal static void StmLoaderFromStm_ReadMaterialOptionC(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMaterial* pMtrl)
    {
        byte b;
        if (*(int*)pData == 0)
        {
            b = 0;
        }
        else
        {
            b = 1;
        }
        byte b2 = b;
        *(byte*)((nint)pMtrl + 377) = b2;
    }
    internal static void StmLoaderFromStm_ReadMaterialOptionD(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMaterial* pMtrl)
    {
        byte b;
        if (*(int*)pData == 0)
        {
            b = 0;
        }
        else
        {
            b = 1;
        }
        byte b2 = b;
        *(byte*)((nint)pMtrl + 379) = b2;
    }
    internal static void StmLoaderFromStm_ReadMaterialOptionE(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMaterial* pMtrl)
    {
        byte b;
        if (*(int*)pData == 0)
        {
            b = 0;
        }
        else
        {
            b = 1;
        }
        byte b2 = b;
        *(byte*)((nint)pMtrl + 376) = b2;
    }
    /// <summary>
    /// Marks the byte at +384 read by StmMaterial_HasParam, then takes the float from bytes 4–7 of
    /// the chunk and skips the first four, so the chunk needs at least 8 bytes.
    /// </summary>
    internal static void StmLoaderFromStm_ReadMaterialParam(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMaterial* pMtrl)
    {
        *(sbyte*)((nint)pMtrl + 384) = 1;
        float num = *(float*)((nint)pData + 4);
        *(float*)((nint)pMtrl + 368) = num;
    }
    /// <summary>
    /// Allocates 512 bytes and runs arh on them inside the try, so the raw block is freed if arh
    /// throws. It then hands the result to ask, together with the model pointer kept at offset 0 of
    /// the loader. The frame is filled from a record of at least 60 bytes, and Size is not checked
    /// against that.
    /// </summary>
    internal static void StmLoaderFromStm_ReadFrame(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size)
    {
        SeleneTool.STM.CFrame* ptr = (SeleneTool.STM.CFrame*)@new(512u);
        bool flag = false;
        SeleneTool.STM.CFrame* ptr2;
        try
        {
            ptr2 = (ptr != null) ? arh(ptr) : null;
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete((void*)ptr);
            }
        }
        ask((SeleneTool.STM.CModel*)(*(int*)_this), ptr2);
        *(int*)((nint)ptr2 + 328) = *(int*)((nint)pData + 32);
        // The nested loops copy pData bytes 0–31 unchanged to frame +296 to +327. Source offset 4i
        // + 8j lands at +296 + 4i + 8j, and the same offset plus 16 lands at +312 + 4i + 8j. With
        // the int at +328, bytes 0–35 end up contiguous, and StmFrame_GetChild reads its eight
        // ints from this range.
        byte* ptr3 = pData;
        byte* ptr4 = (byte*)((nint)ptr2 + 312);
        for (uint num = 2u; num > 0u; num--)
        {
            byte* ptr5 = ptr3;
            byte* ptr6 = ptr4;
            for (uint num2 = 2u; num2 > 0u; num2--)
            {
                *(int*)(ptr6 - 16) = *(int*)ptr5;
                *(int*)ptr6 = *(int*)(ptr5 + 16);
                ptr5 += 8;
                ptr6 += 8;
            }
            ptr3 += 4;
            ptr4 += 4;
        }
        // The two 12-byte vectors at pData+36 and pData+48 go to arl.
        arl(ptr2, (D3DXVECTOR3*)((nint)pData + 36), (D3DXVECTOR3*)((nint)pData + 48));
    }
    /// <summary>
    /// Builds a 508-byte mesh the same way and passes it to arp, then walks sub-chunks starting 4
    /// bytes into pData. Each sub-chunk is an 8-byte header, tag then size, followed by that many
    /// bytes.
    /// </summary>
    internal static void StmLoaderFromStm_ReadMesh(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size)
    {
        SeleneTool.STM.CMesh* ptr = (SeleneTool.STM.CMesh*)@new(508u);
        bool flag = false;
        SeleneTool.STM.CMesh* ptr2;
        try
        {
            ptr2 = (ptr != null) ? auo(ptr) : null;
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete((void*)ptr);
            }
        }
        arp((SeleneTool.STM.CModel*)(*(int*)_this), ptr2);
        byte* ptr3 = pData + 4;
        uint num = 4u;
        while (num < Size)
        {
            // Parsing stops instead of reading past Size when fewer than 8 bytes are left for a
            // header, or when a declared size exceeds what remains. Both checks come before num
            // advances, so num never passes Size. With Size 20, a header at 4 and a chunk of 8
            // ends exactly at 20, while a chunk of 9 breaks.
            if (Size - num < 8u)
            {
                break;
            }
            STM_CHUNK* ptr4 = (STM_CHUNK*)ptr3;
            ptr3 += 8;
            num += 8u;
            if ((uint)(*(int*)((nint)ptr4 + 4)) > Size - num)
            {
                break;
            }
            // Tags that match no case fall through and are skipped by their declared size.
            switch ((uint)(*(int*)ptr4))
            {
                case 1229215796u:
                    atr(_this, ptr3, (uint)(*(int*)((nint)ptr4 + 4)), ptr2);
                    break;
                case 5660494u:
                    atn(_this, ptr3, (uint)(*(int*)((nint)ptr4 + 4)), ptr2);
                    break;
                case 5194306u:
                    // This tag passes two 12-byte vectors straight to auz, the same call
                    // StmLoaderFromStm_ReadMeshBounds makes.
                    auz(ptr2, (D3DXVECTOR3*)ptr3, (D3DXVECTOR3*)((nint)ptr3 + 12));
                    break;
                case 5660482u:
                    // After its handler, this tag also sets the byte at +309 to 1, and the last
                    // case sets +308. Each flag stays 0 when its chunk is absent.
                    ato(_this, ptr3, (uint)(*(int*)((nint)ptr4 + 4)), ptr2);
                    *(sbyte*)((nint)ptr2 + 309) = 1;
                    break;
                case 1229215794u:
                    atq(_this, ptr3, (uint)(*(int*)((nint)ptr4 + 4)), ptr2);
                    break;
                case 1380273732u:
                    ats(_this, ptr3, (uint)(*(int*)((nint)ptr4 + 4)), ptr2);
                    break;
                case 1449087043u:
                    atm(_this, ptr3, (uint)(*(int*)((nint)ptr4 + 4)), ptr2);
                    break;
                case 1449088342u:
                    atp(_this, ptr3, (uint)(*(int*)((nint)ptr4 + 4)), ptr2);
                    *(sbyte*)((nint)ptr2 + 308) = 1;
                    break;
            }
            uint num3 = (uint)(*(int*)((nint)ptr4 + 4));
            ptr3 = (byte*)((int)num3 + (nint)ptr3);
            num = num3 + num;
        }
    }
    /// <summary>
    /// pData must hold at least 24 bytes for the two vectors.
    /// </summary>
    internal static void StmLoaderFromStm_ReadMeshBounds(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMesh* pMesh)
    {
        auz(pMesh, (D3DXVECTOR3*)pData, (D3DXVECTOR3*)((nint)pData + 12));
    }
    /// <summary>
    /// Identical to StmLoaderFromStm_ReadFrame, except the new frame goes to asl instead of ask.
    /// </summary>
    internal static void StmLoaderFromStm_ReadExtraFrame(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size)
    {
        SeleneTool.STM.CFrame* ptr = (SeleneTool.STM.CFrame*)@new(512u);
        bool flag = false;
        SeleneTool.STM.CFrame* ptr2;
        try
        {
            ptr2 = (ptr != null) ? arh(ptr) : null;
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete((void*)ptr);
            }
        }
        asl((SeleneTool.STM.CModel*)(*(int*)_this), ptr2);
        *(int*)((nint)ptr2 + 328) = *(int*)((nint)pData + 32);
        byte* ptr3 = pData;
        byte* ptr4 = (byte*)((nint)ptr2 + 312);
        for (uint num = 2u; num > 0u; num--)
        {
            byte* ptr5 = ptr3;
            byte* ptr6 = ptr4;
            for (uint num2 = 2u; num2 > 0u; num2--)
            {
                *(int*)(ptr6 - 16) = *(int*)ptr5;
                *(int*)ptr6 = *(int*)(ptr5 + 16);
                ptr5 += 8;
                ptr6 += 8;
            }
            ptr3 += 4;
            ptr4 += 4;
        }
        arl(ptr2, (D3DXVECTOR3*)((nint)pData + 36), (D3DXVECTOR3*)((nint)pData + 48));
    }
    /// <summary>
    /// Allocates 316 bytes, the size CCollision needs for its last field at +312, constructs them
    /// through xt and passes the result to asn, then dispatches three tags. Unlike ReadMesh,
    /// sub-chunks start at offset 0, and pData itself moves forward.
    /// </summary>
    internal static void StmLoaderFromStm_ReadCollision(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size)
    {
        SeleneTool.CCollision* ptr = (SeleneTool.CCollision*)@new(316u);
        bool flag = false;
        SeleneTool.CCollision* pCollision;
        try
        {
            pCollision = (ptr != null) ? xt(ptr) : null;
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete((void*)ptr);
            }
        }
        asn((SeleneTool.STM.CModel*)(*(int*)_this), pCollision);
        uint num = 0u;
        while (num < Size)
        {
            if (Size - num < 8u)
            {
                break;
            }
            STM_CHUNK* ptr2 = (STM_CHUNK*)pData;
            pData += 8;
            num += 8u;
            if ((uint)(*(int*)((nint)ptr2 + 4)) > Size - num)
            {
                break;
            }
            switch ((uint)(*(int*)ptr2))
            {
                case 1130316116u:
                    atx(_this, pData, (uint)(*(int*)((nint)ptr2 + 4)), pCollision);
                    break;
                case 1130317379u:
                    aty(_this, pData, (uint)(*(int*)((nint)ptr2 + 4)), pCollision);
                    break;
                case 1130321496u:
                    atz(_this, pData, (uint)(*(int*)((nint)ptr2 + 4)), pCollision);
                    break;
            }
            uint num4 = (uint)(*(int*)((nint)ptr2 + 4));
            pData = (byte*)((int)num4 + (nint)pData);
            num = num4 + num;
        }
    }
    internal static void StmLoaderFromX_Destruct(SeleneTool.STM.CLoaderFromX* _this)
    {
    }
    /// <summary>
    /// StmRenderData_GetCountA to GetCountD read consecutive uints at +296, +300, +304 and +308.
    /// </summary>
    internal static uint StmRenderData_GetCountA(SeleneTool.STM.CRenderData* _this)
    {
        return (uint)(*(int*)((nint)_this + 296));
    }
    internal static uint StmRenderData_GetCountB(SeleneTool.STM.CRenderData* _this)
    {
        return (uint)(*(int*)((nint)_this + 300));
    }
    internal static SeleneTool.SObbData* StmMesh_GetObb(SeleneTool.STM.CMesh* _this)
    {
        return (SeleneTool.SObbData*)((nint)_this + 344);
    }
    internal static SeleneTool.STM.CRenderData* GetData(ax* _this)
    {
        return (SeleneTool.STM.CRenderData*)(*(int*)((nint)_this + 8));
    }
    /// <summary>
    /// Picks one of eight ints at +296 + 4·((x·2 + y)·2 + z); with x, y and z each 0 or 1, (1,0,1)
    /// is slot 5 at +316. Larger coordinates read past the eight slots. These are the ints that
    /// ReadFrame copies from the first 32 bytes of the frame record.
    /// </summary>
    internal static int StmFrame_GetChild(SeleneTool.STM.CFrame* _this, uint x, uint y, uint z)
    {
        return *(int*)((int)(((x * 2u + y) * 2u + z + 74u) * 4u) + (nint)_this);
    }
    internal static uint StmRenderData_GetCountC(SeleneTool.STM.CRenderData* _this)
    {
        return (uint)(*(int*)((nint)_this + 304));
    }
    internal static uint StmRenderData_GetCountD(SeleneTool.STM.CRenderData* _this)
    {
        return (uint)(*(int*)((nint)_this + 308));
    }
    /// <summary>
    /// Walks the collision list from +116, following +8 of each CCollision. Every entry is drawn
    /// with the float at +192 divided by 100 and with the same index from +208.
    /// </summary>
    internal static void StmModel_RenderCollision(SeleneTool.STM.CModel* _this)
    {
        SeleneTool.CCollision* ptr = (SeleneTool.CCollision*)(*(int*)((nint)_this + 116));
        while (ptr != null)
        {
            CCollision_Render(ptr, (float)((double)(*(float*)((nint)_this + 192)) / 100.0), *(int*)((nint)_this + 208));
            ptr = (SeleneTool.CCollision*)(*(int*)((nint)ptr + 8));
        }
    }
    /// <summary>
    /// Mesh boxes are skipped in Mode 2. The first pass draws every mesh except the one at +144.
    /// The second pass draws only that mesh, with the value uint.MaxValue, so it comes after all
    /// the others. Mode then chooses avn, avo or collision drawing.
    /// </summary>
    internal static void StmModel_Render(SeleneTool.STM.CModel* _this, int Mode)
    {
        if (Mode != 2)
        {
            SeleneTool.STM.CMesh* ptr = (SeleneTool.STM.CMesh*)(*(int*)((nint)_this + 52));
            while (ptr != null)
            {
                if ((nint)ptr != *(int*)((nint)_this + 144))
                {
                    Obb_Render((SeleneTool.SObbData*)((nint)ptr + 344), 4284506208u, *(float*)((nint)_this + 192));
                }
                ptr = (SeleneTool.STM.CMesh*)(*(int*)((nint)ptr + 8));
            }
            ptr = (SeleneTool.STM.CMesh*)(*(int*)((nint)_this + 52));
            while (ptr != null)
            {
                if ((nint)ptr == *(int*)((nint)_this + 144))
                {
                    Obb_Render((SeleneTool.SObbData*)((nint)ptr + 344), uint.MaxValue, *(float*)((nint)_this + 192));
                }
                ptr = (SeleneTool.STM.CMesh*)(*(int*)((nint)ptr + 8));
            }
        }
        switch (Mode)
        {
            case 0:
                avn(_this);
                break;
            case 1:
                avo(_this);
                break;
            case 2:
                StmModel_RenderCollision(_this);
                break;
        }
    }
    /// <summary>
    /// StmModel_Render compares each mesh with the pointer stored at +144; null leaves no mesh
    /// selected.
    /// </summary>
    internal static void StmModel_SetSelectedMesh(SeleneTool.STM.CModel* _this, SeleneTool.STM.CMesh* pMesh)
    {
        *(int*)((nint)_this + 144) = (int)pMesh;
    }
    /// <summary>
    /// StmModel_RenderCollision passes this index to every collision.
    /// </summary>
    internal static void StmModel_SetCollisionIndex(SeleneTool.STM.CModel* _this, int Collision)
    {
        *(int*)((nint)_this + 208) = Collision;
    }
    internal static float StmModel_GetScale(SeleneTool.STM.CModel* _this)
    {
        return *(float*)((nint)_this + 192);
    }
    internal static uint StmModel_GetVertexCount(SeleneTool.STM.CModel* _this)
    {
        uint num = 0u;
        SeleneTool.STM.CMesh* ptr = (SeleneTool.STM.CMesh*)(*(int*)((nint)_this + 52));
        while (ptr != null)
        {
            num = (uint)(*(int*)((nint)ptr + 312)) + num;
            ptr = (SeleneTool.STM.CMesh*)(*(int*)((nint)ptr + 8));
        }
        return num;
    }
    internal static uint StmModel_GetFaceCount(SeleneTool.STM.CModel* _this)
    {
        uint num = 0u;
        SeleneTool.STM.CMesh* ptr = (SeleneTool.STM.CMesh*)(*(int*)((nint)_this + 52));
        while (ptr != null)
        {
            num = (uint)(*(int*)((nint)ptr + 316)) + num;
            ptr = (SeleneTool.STM.CMesh*)(*(int*)((nint)ptr + 8));
        }
        return num;
    }
    internal static int StmModel_GetIntA(SeleneTool.STM.CModel* _this)
    {
        return *(int*)((nint)_this + 168);
    }
    internal static int StmModel_GetIntB(SeleneTool.STM.CModel* _this)
    {
        return *(int*)((nint)_this + 176);
    }
    /// <summary>
    /// Passes three zeros and the ints at +16, +20 and +24 to awo, caches the result at +28 and
    /// returns it as a uint.
    /// </summary>
    internal static uint StmModel_UpdateNodeCount(SeleneTool.STM.CModel* _this)
    {
        int num = awo(_this, 0, 0, 0, *(int*)((nint)_this + 16), *(int*)((nint)_this + 20), *(int*)((nint)_this + 24));
        *(int*)((nint)_this + 28) = num;
        return (uint)num;
    }
    /// <summary>
    /// Copies the ints at +4 through +28 and the 260-byte name at +32 from Src, and leaves offset 0
    /// unchanged. Returns _this so calls can be chained.
    /// </summary>
    internal static aw* Assign(aw* _this, aw* Src)
    {
        *(int*)((nint)_this + 4) = *(int*)((nint)Src + 4);
        *(int*)((nint)_this + 8) = *(int*)((nint)Src + 8);
        *(int*)((nint)_this + 12) = *(int*)((nint)Src + 12);
        *(int*)((nint)_this + 16) = *(int*)((nint)Src + 16);
        *(int*)((nint)_this + 20) = *(int*)((nint)Src + 20);
        *(int*)((nint)_this + 24) = *(int*)((nint)Src + 24);
        *(int*)((nint)_this + 28) = *(int*)((nint)Src + 28);
        sbyte* ptr = (sbyte*)((nint)_this + 32);
        sbyte* source = (sbyte*)((nint)Src + 32);
        for (uint num = 260u; num > 0u; num--)
        {
            *ptr = *source;
            ptr++;
            source++;
        }
        return _this;
    }
    /// <summary>
    /// Same walk as GetAt(bc*) but typed for frames: the head is at +4, the links are at +8, and
    /// the result is null past the end or for a negative Index.
    /// </summary>
    internal static SeleneTool.STM.CFrame* GetAt(bb* _this, int Index)
    {
        SeleneTool.STM.CFrame* ptr = (SeleneTool.STM.CFrame*)(*(int*)((nint)_this + 4));
        while (ptr != null)
        {
            if (Index == 0)
            {
                return ptr;
            }
            Index--;
            ptr = (SeleneTool.STM.CFrame*)(*(int*)((nint)ptr + 8));
        }
        return null;
    }
    internal static int GetCount(bb* _this)
    {
        return *(int*)((nint)_this + 12);
    }
}
