/*
 * Stand-in for the D3DX math functions that the native half calls. Matrices are row-major with
 * row vectors (v' = v * M) and a left-handed view, as in D3DX.
 */
using System;

internal unsafe partial class Module1
{
    static D3DXMATRIX* D3DX_Set(D3DXMATRIX* pOut, params float[] m)
    {
        for (int i = 0; i < 16; i++)
        {
            pOut->m[i] = m[i];
        }
        return pOut;
    }

    public static D3DXMATRIX* D3DXMatrixMultiply(D3DXMATRIX* p0, D3DXMATRIX* p1, D3DXMATRIX* p2)
    {
        float* r = stackalloc float[16];
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                r[i * 4 + j] = p1->m[i * 4] * p2->m[j] + p1->m[i * 4 + 1] * p2->m[4 + j] + p1->m[i * 4 + 2] * p2->m[8 + j] + p1->m[i * 4 + 3] * p2->m[12 + j];
            }
        }
        for (int i = 0; i < 16; i++)
        {
            p0->m[i] = r[i];
        }
        return p0;
    }

    public static D3DXMATRIX* D3DXMatrixLookAtLH(D3DXMATRIX* p0, D3DXVECTOR3* p1, D3DXVECTOR3* p2, D3DXVECTOR3* p3)
    {
        D3DXVECTOR3 z = new() { x = p2->x - p1->x, y = p2->y - p1->y, z = p2->z - p1->z };
        D3DXVec3Normalize(&z, &z);
        D3DXVECTOR3 x = new() { x = p3->y * z.z - p3->z * z.y, y = p3->z * z.x - p3->x * z.z, z = p3->x * z.y - p3->y * z.x };
        D3DXVec3Normalize(&x, &x);
        D3DXVECTOR3 y = new() { x = z.y * x.z - z.z * x.y, y = z.z * x.x - z.x * x.z, z = z.x * x.y - z.y * x.x };
        return D3DX_Set(p0, x.x, y.x, z.x, 0, x.y, y.y, z.y, 0, x.z, y.z, z.z, 0,
            -(x.x * p1->x + x.y * p1->y + x.z * p1->z), -(y.x * p1->x + y.y * p1->y + y.z * p1->z), -(z.x * p1->x + z.y * p1->y + z.z * p1->z), 1);
    }

    public static D3DXMATRIX* D3DXMatrixPerspectiveFovLH(D3DXMATRIX* p0, float p1, float p2, float p3, float p4)
    {
        float ys = 1f / MathF.Tan(p1 / 2f), q = p4 / (p4 - p3);
        return D3DX_Set(p0, ys / p2, 0, 0, 0, 0, ys, 0, 0, 0, 0, q, 1, 0, 0, -p3 * q, 0);
    }

    public static D3DXVECTOR3* D3DXVec3Normalize(D3DXVECTOR3* p0, D3DXVECTOR3* p1)
    {
        float len = MathF.Sqrt(p1->x * p1->x + p1->y * p1->y + p1->z * p1->z);
        float k = len > 0f ? 1f / len : 0f;
        *p0 = new D3DXVECTOR3 { x = p1->x * k, y = p1->y * k, z = p1->z * k };
        return p0;
    }

    public static D3DXVECTOR3* D3DXVec3TransformCoord(D3DXVECTOR3* p0, D3DXVECTOR3* p1, D3DXMATRIX* p2)
    {
        float* m = p2->m;
        float x = p1->x, y = p1->y, z = p1->z;
        float w = x * m[3] + y * m[7] + z * m[11] + m[15];
        w = w != 0f ? 1f / w : 1f;
        *p0 = new D3DXVECTOR3 { x = (x * m[0] + y * m[4] + z * m[8] + m[12]) * w, y = (x * m[1] + y * m[5] + z * m[9] + m[13]) * w, z = (x * m[2] + y * m[6] + z * m[10] + m[14]) * w };
        return p0;
    }

    public static D3DXVECTOR3* D3DXVec3TransformNormal(D3DXVECTOR3* p0, D3DXVECTOR3* p1, D3DXMATRIX* p2)
    {
        float* m = p2->m;
        float x = p1->x, y = p1->y, z = p1->z;
        *p0 = new D3DXVECTOR3 { x = x * m[0] + y * m[4] + z * m[8], y = x * m[1] + y * m[5] + z * m[9], z = x * m[2] + y * m[6] + z * m[10] };
        return p0;
    }

    public static D3DXPLANE* D3DXPlaneFromPoints(D3DXPLANE* p0, D3DXVECTOR3* p1, D3DXVECTOR3* p2, D3DXVECTOR3* p3)
    {
        float ax = p2->x - p1->x, ay = p2->y - p1->y, az = p2->z - p1->z;
        float bx = p3->x - p1->x, by = p3->y - p1->y, bz = p3->z - p1->z;
        D3DXVECTOR3 n = new() { x = ay * bz - az * by, y = az * bx - ax * bz, z = ax * by - ay * bx };
        D3DXVec3Normalize(&n, &n);
        *p0 = new D3DXPLANE { a = n.x, b = n.y, c = n.z, d = -(n.x * p1->x + n.y * p1->y + n.z * p1->z) };
        return p0;
    }

    public static D3DXQUATERNION* D3DXQuaternionRotationMatrix(D3DXQUATERNION* p0, D3DXMATRIX* p1)
    {
        float* m = p1->m;
        float t = m[0] + m[5] + m[10];
        if (t > 0f)
        {
            float s = MathF.Sqrt(t + 1f) * 2f;
            *p0 = new D3DXQUATERNION { w = s / 4f, x = (m[6] - m[9]) / s, y = (m[8] - m[2]) / s, z = (m[1] - m[4]) / s };
        }
        else if (m[0] > m[5] && m[0] > m[10])
        {
            float s = MathF.Sqrt(1f + m[0] - m[5] - m[10]) * 2f;
            *p0 = new D3DXQUATERNION { x = s / 4f, y = (m[1] + m[4]) / s, z = (m[2] + m[8]) / s, w = (m[6] - m[9]) / s };
        }
        else if (m[5] > m[10])
        {
            float s = MathF.Sqrt(1f + m[5] - m[0] - m[10]) * 2f;
            *p0 = new D3DXQUATERNION { x = (m[1] + m[4]) / s, y = s / 4f, z = (m[6] + m[9]) / s, w = (m[8] - m[2]) / s };
        }
        else
        {
            float s = MathF.Sqrt(1f + m[10] - m[0] - m[5]) * 2f;
            *p0 = new D3DXQUATERNION { x = (m[2] + m[8]) / s, y = (m[6] + m[9]) / s, z = s / 4f, w = (m[1] - m[4]) / s };
        }
        return p0;
    }
}
