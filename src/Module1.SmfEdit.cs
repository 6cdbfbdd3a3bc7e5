/*
 * Module1's SMF edits: boxes, face flips, maps, collisions and drawing.
 */
using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    internal static void zl(ulong hFrame, float fRot)
    {
        throw new NotImplementedException("SMF edit and Render (jobs 13, 15-18)");
    }
    internal static void zm(ulong hFrame, float fRot)
    {
        throw new NotImplementedException("SMF edit and Render (jobs 13, 15-18)");
    }
    internal static void zn(ulong hFrame, float fRot)
    {
        throw new NotImplementedException("SMF edit and Render (jobs 13, 15-18)");
    }
    internal static void aag(ulong hMesh, float fRot)
    {
        throw new NotImplementedException("SMF edit and Render (jobs 13, 15-18)");
    }
    internal static void aah(ulong hMesh, float fRot)
    {
        throw new NotImplementedException("SMF edit and Render (jobs 13, 15-18)");
    }
    internal static void aai(ulong hMesh, float fRot)
    {
        throw new NotImplementedException("SMF edit and Render (jobs 13, 15-18)");
    }
    internal static void anz(SeleneTool.SMF.CMesh* _this)
    {
        throw new NotImplementedException("SMF edit and Render (jobs 13, 15-18)");
    }
    internal static void aoj(SeleneTool.SMF.CMesh* _this)
    {
        throw new NotImplementedException("SMF edit and Render (jobs 13, 15-18)");
    }
    internal static void acj(ulong hMaterial, sbyte* pFileName)
    {
        throw new NotImplementedException("SMF edit and Render (jobs 13, 15-18)");
    }
    internal static void acm(ulong hMaterial, sbyte* pFileName)
    {
        throw new NotImplementedException("SMF edit and Render (jobs 13, 15-18)");
    }
    internal static void acp(ulong hMaterial, sbyte* pFileName)
    {
        throw new NotImplementedException("SMF edit and Render (jobs 13, 15-18)");
    }
    internal static void acs(ulong hMaterial, sbyte* pFileName)
    {
        throw new NotImplementedException("SMF edit and Render (jobs 13, 15-18)");
    }
    internal static void apt(SeleneTool.SMF.CModel* _this, SeleneTool.CCollision* pCollision)
    {
        throw new NotImplementedException("SMF edit and Render (jobs 13, 15-18)");
    }
    internal static void aoz(SeleneTool.SMF.CModel* _this)
    {
        throw new NotImplementedException("SMF edit and Render (jobs 13, 15-18)");
    }
    internal static void apa(SeleneTool.SMF.CModel* _this)
    {
        throw new NotImplementedException("SMF edit and Render (jobs 13, 15-18)");
    }
}
