/*
 * Wraps the STM model format in the same handle-passing style as the SMF namespace. LoadFromSTM
 * returns a native CModel address as UInt64, and later calls cast it back or forward it to Module1
 * entry points. Callbacks are held statically, with two progress delegates: one behind Progress
 * and one behind ProgressAll. Materials are looked up by index from the model handle rather than
 * from a mesh. Each string argument is copied to unmanaged ANSI memory for one call and freed in a
 * finally block.
 */
using System;
using System.Runtime.InteropServices;
using SeleneTool.STM;

namespace SeleneToolNET.STM
{
    public delegate void Callback_Logout(string Text);
    public delegate void Callback_Progress(int Pos, int Max);

    unsafe public class Model
    {
        /// <summary>
        /// These are static, so every STM model shares them, and SetCallback replaces all three at
        /// once.
        /// </summary>
        static Callback_Logout m_LogoutFunc;
        static Callback_Progress m_ProgressFunc1;
        static Callback_Progress m_ProgressFunc2;

        public static void SetCallback(Callback_Logout FuncLogout, Callback_Progress FuncProgress1, Callback_Progress FuncProgress2)
        {
            m_LogoutFunc = FuncLogout;
            m_ProgressFunc1 = FuncProgress1;
            m_ProgressFunc2 = FuncProgress2;
        }

        /// <summary>
        /// Each forwarder invokes its delegate directly, so SetCallback must run first; a missing
        /// delegate makes the call throw NullReferenceException.
        /// </summary>
        public static void Logout(string Text)
        {
            m_LogoutFunc(Text);
        }

        public static void Progress(int Pos, int Max)
        {
            m_ProgressFunc1(Pos, Max);
        }

        /// <summary>
        /// Uses the second progress delegate, which lets a caller report two levels of progress
        /// separately.
        /// </summary>
        public static void ProgressAll(int Pos, int Max)
        {
            m_ProgressFunc2(Pos, Max);
        }

        /// <summary>
        /// The returned pointer is widened to UInt64 and serves as the model handle for the other
        /// methods in this namespace.
        /// </summary>
        public static UInt64 LoadFromSTM(string FileName)
        {
            var ptr = Marshal.StringToHGlobalAnsi(FileName);

            try
            {
                return (UInt64)Module1.acx((sbyte*)ptr.ToPointer());
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static void SaveToSTM(UInt64 hModel, string FileName)
        {
            var ptr = Marshal.StringToHGlobalAnsi(FileName);

            try
            {
                Module1.StmModel_UseFile(hModel, (sbyte*)ptr.ToPointer());
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// A zero handle is ignored. Module1.avl runs before Module1.delete frees the object, so
        /// the order matters, and the handle must not be used again afterwards.
        /// </summary>
        public static void Release(UInt64 hModel)
        {
            if(hModel != 0)
            {
                CModel* p = (CModel*)hModel;

                if(p != null)
                {
                    Module1.avl(p);
                    Module1.delete(p);
                }
            }
        }

        /// <summary>
        /// Does nothing unless both values are nonzero; hCollision is narrowed to int, keeping its
        /// low 32 bits.
        /// </summary>
        public static void SetCollision(UInt64 hModel, UInt64 hCollision)
        {
            if(hModel != 0 && hCollision != 0)
            {
                Module1.StmModel_SetCollision(hModel, hCollision);
            }
        }

        public static void Render(UInt64 hModel, int Mode)
        {
            if(hModel != 0)
            {
                Module1.StmModel_Render((CModel*)hModel, Mode);
            }
        }
    }

    unsafe public class Mesh
    {
        /// <summary>
        /// The handle and index are forwarded with no zero check.
        /// </summary>
        public static UInt64 GetHandle(UInt64 hModel, int No)
        {
            return (UInt64)Module1.adk(hModel, No);
        }

        public static void FaceFlip(UInt64 hMesh)
        {
            if(hMesh != 0)
            {
                Module1.aux((CMesh*)hMesh);
            }
        }
    }

    unsafe public class Material
    {
        /// <summary>
        /// Unlike the SMF wrapper, this takes a model handle and indexes materials across the whole
        /// model.
        /// </summary>
        public static UInt64 GetHandle(UInt64 hModel, int No)
        {
            return (UInt64)Module1.adq(hModel, No);
        }

        public static void SetName(UInt64 hMaterial, string Name)
        {
            var ptr = Marshal.StringToHGlobalAnsi(Name);

            try
            {
                Module1.StmMaterial_SetName(hMaterial, (sbyte*)ptr.ToPointer());
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// The four Load methods differ only in their native entry point, and they return nothing
        /// for the caller to check.
        /// </summary>
        public static void LoadDiffuseMap(UInt64 hMaterial, string FileName)
        {
            var ptr = Marshal.StringToHGlobalAnsi(FileName);

            try
            {
                Module1.afk(hMaterial, (sbyte*)ptr.ToPointer());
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
                Module1.afn(hMaterial, (sbyte*)ptr.ToPointer());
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
                Module1.afq(hMaterial, (sbyte*)ptr.ToPointer());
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
                Module1.aft(hMaterial, (sbyte*)ptr.ToPointer());
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
}
