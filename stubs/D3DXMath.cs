/*
 * Stand-in for the D3DX math functions that the native half calls, handed on to System.Numerics:
 * its types have D3DX's layouts, row-major with row vectors (v' = v * M), and it makes the same
 * left-handed view and projection.
 */
using System.Numerics;

internal unsafe partial class Module1
{
    public static D3DXMATRIX* D3DXMatrixMultiply(D3DXMATRIX* pOut, D3DXMATRIX* pM1, D3DXMATRIX* pM2)
    {
        *(Matrix4x4*)pOut = *(Matrix4x4*)pM1 * *(Matrix4x4*)pM2;
        return pOut;
    }

    public static D3DXMATRIX* D3DXMatrixLookAtLH(D3DXMATRIX* pOut, D3DXVECTOR3* pEye, D3DXVECTOR3* pAt, D3DXVECTOR3* pUp)
    {
        *(Matrix4x4*)pOut = Matrix4x4.CreateLookAtLeftHanded(*(Vector3*)pEye, *(Vector3*)pAt, *(Vector3*)pUp);
        return pOut;
    }

    public static D3DXMATRIX* D3DXMatrixPerspectiveFovLH(D3DXMATRIX* pOut, float FovY, float Aspect, float ZNear, float ZFar)
    {
        *(Matrix4x4*)pOut = Matrix4x4.CreatePerspectiveFieldOfViewLeftHanded(FovY, Aspect, ZNear, ZFar);
        return pOut;
    }

    /// <summary>A zero vector stays zero, as in D3DX.</summary>
    public static D3DXVECTOR3* D3DXVec3Normalize(D3DXVECTOR3* pOut, D3DXVECTOR3* pV)
    {
        *(Vector3*)pOut = *(Vector3*)pV == Vector3.Zero ? Vector3.Zero : Vector3.Normalize(*(Vector3*)pV);
        return pOut;
    }

    public static D3DXVECTOR3* D3DXVec3TransformCoord(D3DXVECTOR3* pOut, D3DXVECTOR3* pV, D3DXMATRIX* pM)
    {
        Vector4 r = Vector4.Transform(*(Vector3*)pV, *(Matrix4x4*)pM);
        *(Vector3*)pOut = new Vector3(r.X, r.Y, r.Z) / (r.W != 0f ? r.W : 1f);
        return pOut;
    }

    public static D3DXVECTOR3* D3DXVec3TransformNormal(D3DXVECTOR3* pOut, D3DXVECTOR3* pV, D3DXMATRIX* pM)
    {
        *(Vector3*)pOut = Vector3.TransformNormal(*(Vector3*)pV, *(Matrix4x4*)pM);
        return pOut;
    }

    /// <summary>The plane through three points; a degenerate triangle gives a zero normal.</summary>
    public static D3DXPLANE* D3DXPlaneFromPoints(D3DXPLANE* pOut, D3DXVECTOR3* pV1, D3DXVECTOR3* pV2, D3DXVECTOR3* pV3)
    {
        D3DXVECTOR3 n;
        *(Vector3*)&n = Vector3.Cross(*(Vector3*)pV2 - *(Vector3*)pV1, *(Vector3*)pV3 - *(Vector3*)pV1);
        D3DXVec3Normalize(&n, &n);
        *(Plane*)pOut = new Plane(*(Vector3*)&n, -Vector3.Dot(*(Vector3*)&n, *(Vector3*)pV1));
        return pOut;
    }

    public static D3DXQUATERNION* D3DXQuaternionRotationMatrix(D3DXQUATERNION* pOut, D3DXMATRIX* pM)
    {
        *(Quaternion*)pOut = Quaternion.CreateFromRotationMatrix(*(Matrix4x4*)pM);
        return pOut;
    }
}
