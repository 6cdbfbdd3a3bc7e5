/*
 * Module1's STM models: .stm files read and written, meshes, materials, collisions and drawing.
 */
using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    internal static SeleneTool.STM.CModel* acx(sbyte* pFileName)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void avm(SeleneTool.STM.CModel* _this, sbyte* pFileName)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void avl(SeleneTool.STM.CModel* _this)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void awt(SeleneTool.STM.CModel* _this, SeleneTool.CCollision* pCollision)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void avn(SeleneTool.STM.CModel* _this)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void avo(SeleneTool.STM.CModel* _this)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static SeleneTool.STM.CMesh* adk(ulong hModel, int No)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void aux(SeleneTool.STM.CMesh* _this)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static SeleneTool.STM.CMaterial* adq(ulong hModel, int No)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void afk(ulong hMaterial, sbyte* pFileName)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void afn(ulong hMaterial, sbyte* pFileName)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void afq(ulong hMaterial, sbyte* pFileName)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void aft(ulong hMaterial, sbyte* pFileName)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static SeleneTool.STM.CFrame* arh(SeleneTool.STM.CFrame* _this)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static SeleneTool.STM.CMesh* auo(SeleneTool.STM.CMesh* _this)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void ask(SeleneTool.STM.CModel* _this, SeleneTool.STM.CFrame* pFrame)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void asl(SeleneTool.STM.CModel* _this, SeleneTool.STM.CFrame* pFrame)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void arp(SeleneTool.STM.CModel* _this, SeleneTool.STM.CMesh* pMesh)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void asn(SeleneTool.STM.CModel* _this, SeleneTool.CCollision* pCollision)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void arl(SeleneTool.STM.CFrame* _this, D3DXVECTOR3* pMin, D3DXVECTOR3* pMax)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void auz(SeleneTool.STM.CMesh* _this, D3DXVECTOR3* pMin, D3DXVECTOR3* pMax)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void atr(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMesh* pMesh)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void atq(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMesh* pMesh)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void atn(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMesh* pMesh)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void ato(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMesh* pMesh)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void atm(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMesh* pMesh)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void atp(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMesh* pMesh)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void ats(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.STM.CMesh* pMesh)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void atx(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.CCollision* pCollision)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void aty(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.CCollision* pCollision)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static void atz(SeleneTool.STM.CLoaderFromSTM* _this, byte* pData, uint Size, SeleneTool.CCollision* pCollision)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
    internal static int awo(SeleneTool.STM.CModel* _this, int X, int Y, int Z, int SizeX, int SizeY, int SizeZ)
    {
        throw new NotImplementedException("STM (jobs 19-23)");
    }
}
