/*
 * Module1's SMF files: the model read from a DirectX text .x file, saved to and read from .smf, and released.
 */
using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    internal static SeleneTool.SMF.CModel* ys(sbyte* pFileName, bool IsBlur)
    {
        throw new NotImplementedException("SMF LoadFromX / SaveToSMF / LoadFromSMF (jobs 10-12, 14)");
    }
    internal static SeleneTool.SMF.CModel* yt(sbyte* pFileName)
    {
        throw new NotImplementedException("SMF LoadFromX / SaveToSMF / LoadFromSMF (jobs 10-12, 14)");
    }
    internal static void aoy(SeleneTool.SMF.CModel* _this, sbyte* pFileName)
    {
        throw new NotImplementedException("SMF LoadFromX / SaveToSMF / LoadFromSMF (jobs 10-12, 14)");
    }
    internal static void aox(SeleneTool.SMF.CModel* _this)
    {
        throw new NotImplementedException("SMF LoadFromX / SaveToSMF / LoadFromSMF (jobs 10-12, 14)");
    }
    internal static float aph(SeleneTool.SMF.CModel* _this)
    {
        throw new NotImplementedException("SMF LoadFromX / SaveToSMF / LoadFromSMF (jobs 10-12, 14)");
    }
    internal static SeleneTool.SMF.CMesh* zv(ulong hModel, int No)
    {
        throw new NotImplementedException("SMF LoadFromX / SaveToSMF / LoadFromSMF (jobs 10-12, 14)");
    }
    internal static void aoo(SeleneTool.SMF.CMesh* pMesh, SeleneTool.SCollisionAttribute* pData, uint Count)
    {
        throw new NotImplementedException("SMF LoadFromX / SaveToSMF / LoadFromSMF (jobs 10-12, 14)");
    }
    internal static void aon(SeleneTool.SMF.CMesh* pMesh, SeleneTool.SCollisionFace* pData, uint Count)
    {
        throw new NotImplementedException("SMF LoadFromX / SaveToSMF / LoadFromSMF (jobs 10-12, 14)");
    }
    internal static void aom(SeleneTool.SMF.CMesh* pMesh, SeleneTool.SCollisionVertex* pData, uint Count)
    {
        throw new NotImplementedException("SMF LoadFromX / SaveToSMF / LoadFromSMF (jobs 10-12, 14)");
    }
}
