/*
 * Exposes native model, frame, mesh and material operations as static methods that pass 64-bit
 * handles through to Module1 entry points. A handle is the address of a native object: the load
 * methods return one, and other methods either forward it or cast it back to CModel*, CFrame* or
 * CMesh* to edit fields in place, so every handle must come from these calls and the model must
 * not be used after Release. Frames and meshes are reached by index from a model handle, and
 * materials by index from a mesh handle. Each string argument is copied to unmanaged ANSI memory
 * for one native call and freed in a finally block. Logout and Progress forward to delegates that
 * SetCallback stores.
 */
using System;
using System.Runtime.InteropServices;
using SeleneTool;
using SeleneTool.SMF;

namespace SeleneToolNET.SMF
{
    public delegate void Callback_Logout(string Text);
    public delegate void Callback_Progress(int Pos, int Max);

    unsafe public class Model
    {
        /// <summary>
        /// These fields are static, so one pair of callbacks serves every model, and a later
        /// SetCallback call replaces both.
        /// </summary>
        static Callback_Logout m_LogoutFunc;
        static Callback_Progress m_ProgressFunc;

        public static void SetCallback(Callback_Logout FuncLogout, Callback_Progress FuncProgress)
        {
            m_LogoutFunc = FuncLogout;
            m_ProgressFunc = FuncProgress;
        }

        /// <summary>
        /// The stored delegate is invoked directly, so SetCallback must run first; if no delegate
        /// is stored, the call throws NullReferenceException. Progress has the same precondition.
        /// </summary>
        public static void Logout(string Text)
        {
            m_LogoutFunc(Text);
        }

        public static void Progress(int Pos, int Max)
        {
            m_ProgressFunc(Pos, Max);
        }

        /// <summary>
        /// FileName is copied to unmanaged ANSI memory because the native call takes an sbyte
        /// pointer; characters outside the system ANSI code page cannot be passed exactly. The
        /// finally block frees the copy even if the call throws. The returned pointer is widened to
        /// UInt64 and becomes the model handle.
        /// </summary>
        public static UInt64 LoadFromX(string FileName, bool IsBlur)
        {
            var ptr = Marshal.StringToHGlobalAnsi(FileName);

            try
            {
                return (UInt64)Module1.ys((sbyte*)ptr.ToPointer(), IsBlur);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static UInt64 LoadFromSMF(string FileName)
        {
            var ptr = Marshal.StringToHGlobalAnsi(FileName);

            try
            {
                return (UInt64)Module1.yt((sbyte*)ptr.ToPointer());
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static void SaveToSMF(UInt64 hModel, string FileName)
        {
            var ptr = Marshal.StringToHGlobalAnsi(FileName);

            try
            {
                Module1.SmfModel_UseFile(hModel, (sbyte*)ptr.ToPointer());
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// A zero handle is ignored, so releasing 0 does nothing. Module1.aox runs on the object
        /// before Module1.delete frees it, and reversing the order would hand freed memory to aox.
        /// After this call the handle must not be used or released again.
        /// </summary>
        public static void Release(UInt64 hModel)
        {
            if(hModel != 0)
            {
                CModel* p = (CModel*)hModel;

                if(p != null)
                {
                    Module1.aox(p);
                    Module1.delete(p);
                }
            }
        }

        /// <summary>
        /// Nothing happens unless both values are nonzero. hCollision is narrowed to int before it
        /// is passed on, so only its low 32 bits count.
        /// </summary>
        public static void SetCollision(UInt64 hModel, UInt64 hCollision)
        {
            if(hModel != 0 && hCollision != 0)
            {
                Module1.SmfModel_SetCollision(hModel, hCollision);
            }
        }

        public static void Render(UInt64 hModel, int Mode)
        {
            if(hModel != 0)
            {
                Module1.SmfModel_Render((CModel*)hModel, Mode);
            }
        }

        /// <summary>
        /// Writes straight into the native model's selection fields. Both values are narrowed to
        /// int, which keeps only their low 32 bits.
        /// </summary>
        public static void SetSelect(UInt64 hModel, UInt64 hMesh, UInt64 hFrame)
        {
            if(hModel != 0)
            {
                CModel* p = (CModel*)hModel;
                p->iSlctFrame = (int)hFrame;
                p->iSlctMesh = (int)hMesh;
            }
        }

        /// <summary>
        /// Returns 0.0f for a zero handle without calling native code.
        /// </summary>
        public static float GetSize(UInt64 hModel)
        {
            if(hModel != 0)
            {
                return Module1.aph((CModel*)hModel);
            }
            else
            {
                return 0.0f;
            }
        }

        /// <summary>
        /// Like SetSelect, this writes the model's fields directly, and hMesh is narrowed to int.
        /// </summary>
        public static void SelectCollision(UInt64 hModel, UInt64 hMesh, int Collision)
        {
            if(hModel != 0)
            {
                CModel* p = (CModel*)hModel;
                p->iSlctCol_mshID = (int)hMesh;
                p->iSlctCol_colID = Collision;
            }
        }
    }

    unsafe public class Frame
    {
        /// <summary>
        /// The model handle and index are passed through with no zero check, so a zero or stale
        /// handle reaches native code unchanged.
        /// </summary>
        public static UInt64 GetHandle(UInt64 hModel, int No)
        {
            return (UInt64)Module1.SmfModel_GetFrame((CModel*)hModel, (uint)No);
        }

        public static void SetName(UInt64 hFrame, string Name)
        {
            var ptr = Marshal.StringToHGlobalAnsi(Name);

            try
            {
                Module1.SmfFrame_SetName(hFrame, (sbyte*)ptr.ToPointer());
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// The rotate methods forward the frame handle without the zero check that the move and
        /// scale methods make.
        /// </summary>
        public static void RotateXOBB(UInt64 hFrame, float fRot)
        {
            Module1.zl(hFrame, fRot);
        }

        public static void RotateYOBB(UInt64 hFrame, float fRot)
        {
            Module1.zm(hFrame, fRot);
        }

        public static void RotateZOBB(UInt64 hFrame, float fRot)
        {
            Module1.zn(hFrame, fRot);
        }

        /// <summary>
        /// Edits the frame's MyOBB in place by adding fMove to its X position, then passes the
        /// box's address to Module1.akf. The edit has to come first so that akf sees the new
        /// position. Example: X 1.5 with fMove 0.25 becomes 1.75. The Y and Z versions work the
        /// same way on their own axes.
        /// </summary>
        public static void MoveXOBB(UInt64 hFrame, float fMove)
        {
            if(hFrame != 0)
            {
                CFrame* p = (CFrame*)hFrame;
                p->MyOBB.v3Pos.fX = p->MyOBB.v3Pos.fX + fMove;

                Module1.akf(&p->MyOBB);
            }
        }

        public static void MoveYOBB(UInt64 hFrame, float fMove)
        {
            if(hFrame != 0)
            {
                CFrame* p = (CFrame*)hFrame;
                p->MyOBB.v3Pos.fY = p->MyOBB.v3Pos.fY + fMove;

                Module1.akf(&p->MyOBB);
            }
        }

        public static void MoveZOBB(UInt64 hFrame, float fMove)
        {
            if(hFrame != 0)
            {
                CFrame* p = (CFrame*)hFrame;
                p->MyOBB.v3Pos.fZ = p->MyOBB.v3Pos.fZ + fMove;

                Module1.akf(&p->MyOBB);
            }
        }

        /// <summary>
        /// Adds fScale to the X scale and clamps the result to a floor of 0.0001, so the frame box
        /// never gets a zero or negative scale. Example: 0.05 plus -0.1 gives -0.05, which is
        /// stored and then replaced by 0.0001 before akf runs. The Y and Z versions apply the same
        /// floor.
        /// </summary>
        public static void ScaleXOBB(UInt64 hFrame, float fScale)
        {
            if(hFrame != 0)
            {
                CFrame* p = (CFrame*)hFrame;
                float fSum = p->MyOBB.v3Scale.fX + fScale;

                p->MyOBB.v3Scale.fX = fSum;

                if(fSum <= 0.0001f)
                {
                    p->MyOBB.v3Scale.fX = 0.0001f;
                }

                Module1.akf(&p->MyOBB);
            }
        }

        public static void ScaleYOBB(UInt64 hFrame, float fScale)
        {
            if(hFrame != 0)
            {
                CFrame* p = (CFrame*)hFrame;
                float fSum = p->MyOBB.v3Scale.fY + fScale;

                p->MyOBB.v3Scale.fY = fSum;

                if(fSum <= 0.0001f)
                {
                    p->MyOBB.v3Scale.fY = 0.0001f;
                }

                Module1.akf(&p->MyOBB);
            }
        }

        public static void ScaleZOBB(UInt64 hFrame, float fScale)
        {
            if(hFrame != 0)
            {
                CFrame* p = (CFrame*)hFrame;
                float fSum = p->MyOBB.v3Scale.fZ + fScale;

                p->MyOBB.v3Scale.fZ = fSum;

                if(fSum <= 0.0001f)
                {
                    p->MyOBB.v3Scale.fZ = 0.0001f;
                }

                Module1.akf(&p->MyOBB);
            }
        }
    }

    /// <summary>
    /// Uses the same move, scale and akf pattern as Frame, but on the box held in CMesh's _MyOBB
    /// field.
    /// </summary>
    unsafe public class Mesh
    {
        public static UInt64 GetHandle(UInt64 hModel, int No)
        {
            return (UInt64)Module1.zv(hModel, No);
        }

        public static void SetName(UInt64 hMesh, string Name)
        {
            var ptr = Marshal.StringToHGlobalAnsi(Name);

            try
            {
                Module1.SmfMesh_SetName(hMesh, (sbyte*)ptr.ToPointer());
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Materials are looked up by index within a mesh, so this method takes a mesh handle and
        /// not a model handle.
        /// </summary>
        public static UInt64 GetMaterialHandle(UInt64 hMesh, int No)
        {
            return (UInt64)Module1.SmfMesh_GetMaterial((CMesh*)hMesh, (uint)No);
        }

        public static void FaceFlip(UInt64 hMesh)
        {
            if(hMesh != 0)
            {
                Module1.anz((CMesh*)hMesh);
            }
        }

        public static void RotateXOBB(UInt64 hMesh, float fRot)
        {
            Module1.aag(hMesh, fRot);
        }

        public static void RotateYOBB(UInt64 hMesh, float fRot)
        {
            Module1.aah(hMesh, fRot);
        }

        public static void RotateZOBB(UInt64 hMesh, float fRot)
        {
            Module1.aai(hMesh, fRot);
        }

        public static void MoveXOBB(UInt64 hMesh, float fMove)
        {
            if(hMesh != 0)
            {
                CMesh* p = (CMesh*)hMesh;
                p->_MyOBB.v3Pos.fX = p->_MyOBB.v3Pos.fX + fMove;

                Module1.akf(&p->_MyOBB);
            }
        }

        public static void MoveYOBB(UInt64 hMesh, float fMove)
        {
            if(hMesh != 0)
            {
                CMesh* p = (CMesh*)hMesh;
                p->_MyOBB.v3Pos.fY = p->_MyOBB.v3Pos.fY + fMove;

                Module1.akf(&p->_MyOBB);
            }
        }

        public static void MoveZOBB(UInt64 hMesh, float fMove)
        {
            if(hMesh != 0)
            {
                CMesh* p = (CMesh*)hMesh;
                p->_MyOBB.v3Pos.fZ = p->_MyOBB.v3Pos.fZ + fMove;

                Module1.akf(&p->_MyOBB);
            }
        }

        /// <summary>
        /// The new scale is the old value plus fScale, stored before Module1.akf receives the box's
        /// address.
        /// </summary>
        public static void ScaleXOBB(UInt64 hMesh, float fScale)
        {
            if(hMesh != 0)
            {
                CMesh* p = (CMesh*)hMesh;
                p->_MyOBB.v3Scale.fX = p->_MyOBB.v3Scale.fX + fScale;

                Module1.akf(&p->_MyOBB);
            }
        }

        public static void ScaleYOBB(UInt64 hMesh, float fScale)
        {
            if(hMesh != 0)
            {
                CMesh* p = (CMesh*)hMesh;
                p->_MyOBB.v3Scale.fY = p->_MyOBB.v3Scale.fY + fScale;

                Module1.akf(&p->_MyOBB);
            }
        }

        public static void ScaleZOBB(UInt64 hMesh, float fScale)
        {
            if(hMesh != 0)
            {
                CMesh* p = (CMesh*)hMesh;
                p->_MyOBB.v3Scale.fZ = p->_MyOBB.v3Scale.fZ + fScale;

                Module1.akf(&p->_MyOBB);
            }
        }

        public static void AxisFitOBB(UInt64 hMesh)
        {
            if(hMesh != 0)
            {
                Module1.aoj((CMesh*)hMesh);
            }
        }
    }

    /// <summary>
    /// Every method here copies its string to unmanaged ANSI memory for one native call and passes
    /// the material handle through without a zero check.
    /// </summary>
    unsafe public class Material
    {
        public static void SetName(UInt64 hMaterial, string Name)
        {
            var ptr = Marshal.StringToHGlobalAnsi(Name);

            try
            {
                Module1.SmfMaterial_SetName(hMaterial, (sbyte*)ptr.ToPointer());
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// The four Load methods differ only in their native entry point. Each returns void, so the
        /// caller gets no result to check after a load.
        /// </summary>
        public static void LoadDiffuseMap(UInt64 hMaterial, string FileName)
        {
            var ptr = Marshal.StringToHGlobalAnsi(FileName);

            try
            {
                Module1.acj(hMaterial, (sbyte*)ptr.ToPointer());
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static void LoadSpecularMap(UInt64 hMaterial, string FileName)
        {
            var ptr = Marshal.StringToHGlobalAnsi(FileName);

            try
            {
                Module1.acm(hMaterial, (sbyte*)ptr.ToPointer());
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static void LoadNormalMap(UInt64 hMaterial, string FileName)
        {
            var ptr = Marshal.StringToHGlobalAnsi(FileName);

            try
            {
                Module1.acp(hMaterial, (sbyte*)ptr.ToPointer());
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static void LoadCubeEnvMap(UInt64 hMaterial, string FileName)
        {
            var ptr = Marshal.StringToHGlobalAnsi(FileName);

            try
            {
                Module1.acs(hMaterial, (sbyte*)ptr.ToPointer());
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
}
