/*
 * Stand-in for the D3DX math functions that the native half calls, handed on to System.Numerics:
 * its types have D3DX's layouts, row-major with row vectors (v' = v * M), and it makes the same
 * left-handed view and projection.
 */
using System.Numerics;

internal unsafe partial class Module1
{
    public static D3DXMATRIX* D3DXMatrixMultiply(D3DXMATRIX* p0, D3DXMATRIX* p1, D3DXMATRIX* p2)
    {
        *(Matrix4x4*)p0 = *(Matrix4x4*)p1 * *(Matrix4x4*)p2;
        return p0;
    }

    public static D3DXMATRIX* D3DXMatrixLookAtLH(D3DXMATRIX* p0, D3DXVECTOR3* p1, D3DXVECTOR3* p2, D3DXVECTOR3* p3)
    {
        *(Matrix4x4*)p0 = Matrix4x4.CreateLookAtLeftHanded(*(Vector3*)p1, *(Vector3*)p2, *(Vector3*)p3);
        return p0;
    }

    public static D3DXMATRIX* D3DXMatrixPerspectiveFovLH(D3DXMATRIX* p0, float p1, float p2, float p3, float p4)
    {
        *(Matrix4x4*)p0 = Matrix4x4.CreatePerspectiveFieldOfViewLeftHanded(p1, p2, p3, p4);
        return p0;
    }

    /// <summary>A zero vector stays zero, as in D3DX.</summary>
    public static D3DXVECTOR3* D3DXVec3Normalize(D3DXVECTOR3* p0, D3DXVECTOR3* p1)
    {
        *(Vector3*)p0 = *(Vector3*)p1 == Vector3.Zero ? Vector3.Zero : Vector3.Normalize(*(Vector3*)p1);
        return p0;
    }

    public static D3DXVECTOR3* D3DXVec3TransformCoord(D3DXVECTOR3* p0, D3DXVECTOR3* p1, D3DXMATRIX* p2)
    {
        Vector4 r = Vector4.Transform(*(Vector3*)p1, *(Matrix4x4*)p2);
        *(Vector3*)p0 = new Vector3(r.X, r.Y, r.Z) / (r.W != 0f ? r.W : 1f);
        return p0;
    }

    public static D3DXVECTOR3* D3DXVec3TransformNormal(D3DXVECTOR3* p0, D3DXVECTOR3* p1, D3DXMATRIX* p2)
    {
        *(Vector3*)p0 = Vector3.TransformNormal(*(Vector3*)p1, *(Matrix4x4*)p2);
        return p0;
    }

    /// <summary>The plane through three points; a degenerate triangle gives a zero normal.</summary>
    public static D3DXPLANE* D3DXPlaneFromPoints(D3DXPLANE* p0, D3DXVECTOR3* p1, D3DXVECTOR3* p2, D3DXVECTOR3* p3)
    {
        D3DXVECTOR3 n;
        *(Vector3*)&n = Vector3.Cross(*(Vector3*)p2 - *(Vector3*)p1, *(Vector3*)p3 - *(Vector3*)p1);
        D3DXVec3Normalize(&n, &n);
        *(Plane*)p0 = new Plane(*(Vector3*)&n, -Vector3.Dot(*(Vector3*)&n, *(Vector3*)p1));
        return p0;
    }

    public static D3DXQUATERNION* D3DXQuaternionRotationMatrix(D3DXQUATERNION* p0, D3DXMATRIX* p1)
    {
        *(Quaternion*)p0 = Quaternion.CreateFromRotationMatrix(*(Matrix4x4*)p1);
        return p0;
    }
}
