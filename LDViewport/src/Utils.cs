namespace LDViewport;

/// <summary>
/// Matrix, vector and ray helpers of the viewport. Matrices are RLGL2.Matrix values: m0..m15 hold
/// the column-major layout that OpenGL reads, with the translation in m12, m13, m14.
/// MatrixMultiply(a, b) applies a first and then b to a point.
/// </summary>
public static class Utils
{
    public static float Lerp(float start, float end, float amount) => start + (end - start) * amount;

    /// <summary>
    /// True when point lies inside the rectangle at position with the given size, edges included.
    /// </summary>
    public static bool PointInsideRect(Vector2 point, Vector2 position, Vector2 size)
    {
        return point.X >= position.X && point.X <= position.X + size.X &&
               point.Y >= position.Y && point.Y <= position.Y + size.Y;
    }

    public static RLGL2.Matrix MatrixIdentity() => RLGL2.Matrix.Identity;

    public static RLGL2.Matrix MatrixTranslate(float x, float y, float z)
    {
        var m = RLGL2.Matrix.Identity;
        m.m12 = x;
        m.m13 = y;
        m.m14 = z;
        return m;
    }

    public static RLGL2.Matrix MatrixScale(float x, float y, float z)
    {
        var m = RLGL2.Matrix.Identity;
        m.m0 = x;
        m.m5 = y;
        m.m10 = z;
        return m;
    }

    /// <summary>
    /// Rotation by angle radians about axis (normalised here), counter-clockwise when looking down
    /// the axis toward the origin.
    /// </summary>
    public static RLGL2.Matrix MatrixRotate(Vector3 axis, float angle)
    {
        var a = axis.Normalized();
        float c = MathF.Cos(angle);
        float s = MathF.Sin(angle);
        float t = 1f - c;
        var m = RLGL2.Matrix.Identity;
        // Column-major: m0..m2 is the image of X, m4..m6 of Y, m8..m10 of Z.
        m.m0 = t * a.X * a.X + c;
        m.m1 = t * a.X * a.Y + s * a.Z;
        m.m2 = t * a.X * a.Z - s * a.Y;
        m.m4 = t * a.X * a.Y - s * a.Z;
        m.m5 = t * a.Y * a.Y + c;
        m.m6 = t * a.Y * a.Z + s * a.X;
        m.m8 = t * a.X * a.Z + s * a.Y;
        m.m9 = t * a.Y * a.Z - s * a.X;
        m.m10 = t * a.Z * a.Z + c;
        return m;
    }

    /// <summary>
    /// The rotation matrix of a unit quaternion; it turns points as Vector3.Rotate does.
    /// </summary>
    public static RLGL2.Matrix QuaternionToMatrix(Quaternion q)
    {
        float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
        float xy = q.X * q.Y, xz = q.X * q.Z, yz = q.Y * q.Z;
        float wx = q.W * q.X, wy = q.W * q.Y, wz = q.W * q.Z;
        var m = RLGL2.Matrix.Identity;
        m.m0 = 1f - 2f * (yy + zz);
        m.m1 = 2f * (xy + wz);
        m.m2 = 2f * (xz - wy);
        m.m4 = 2f * (xy - wz);
        m.m5 = 1f - 2f * (xx + zz);
        m.m6 = 2f * (yz + wx);
        m.m8 = 2f * (xz + wy);
        m.m9 = 2f * (yz - wx);
        m.m10 = 1f - 2f * (xx + yy);
        return m;
    }

    /// <summary>
    /// The combined transform that applies a first and then b.
    /// </summary>
    public static RLGL2.Matrix MatrixMultiply(RLGL2.Matrix a, RLGL2.Matrix b)
    {
        var x = a.ToArray();
        var y = b.ToArray();
        var r = new float[16];
        for (int col = 0; col < 4; col++)
            for (int row = 0; row < 4; row++)
            {
                float sum = 0f;
                for (int k = 0; k < 4; k++)
                    sum += y[k * 4 + row] * x[col * 4 + k];
                r[col * 4 + row] = sum;
            }
        return RLGL2.Matrix.FromArray(r);
    }

    /// <summary>
    /// The inverse matrix. A singular matrix has no inverse and gives the identity.
    /// </summary>
    public static RLGL2.Matrix MatrixInvert(RLGL2.Matrix mat)
    {
        var m = mat.ToArray();
        var inv = new float[16];

        // Cofactor expansion of the 4x4 matrix (adjugate divided by the determinant).
        inv[0] = m[5] * m[10] * m[15] - m[5] * m[11] * m[14] - m[9] * m[6] * m[15] + m[9] * m[7] * m[14] + m[13] * m[6] * m[11] - m[13] * m[7] * m[10];
        inv[4] = -m[4] * m[10] * m[15] + m[4] * m[11] * m[14] + m[8] * m[6] * m[15] - m[8] * m[7] * m[14] - m[12] * m[6] * m[11] + m[12] * m[7] * m[10];
        inv[8] = m[4] * m[9] * m[15] - m[4] * m[11] * m[13] - m[8] * m[5] * m[15] + m[8] * m[7] * m[13] + m[12] * m[5] * m[11] - m[12] * m[7] * m[9];
        inv[12] = -m[4] * m[9] * m[14] + m[4] * m[10] * m[13] + m[8] * m[5] * m[14] - m[8] * m[6] * m[13] - m[12] * m[5] * m[10] + m[12] * m[6] * m[9];
        inv[1] = -m[1] * m[10] * m[15] + m[1] * m[11] * m[14] + m[9] * m[2] * m[15] - m[9] * m[3] * m[14] - m[13] * m[2] * m[11] + m[13] * m[3] * m[10];
        inv[5] = m[0] * m[10] * m[15] - m[0] * m[11] * m[14] - m[8] * m[2] * m[15] + m[8] * m[3] * m[14] + m[12] * m[2] * m[11] - m[12] * m[3] * m[10];
        inv[9] = -m[0] * m[9] * m[15] + m[0] * m[11] * m[13] + m[8] * m[1] * m[15] - m[8] * m[3] * m[13] - m[12] * m[1] * m[11] + m[12] * m[3] * m[9];
        inv[13] = m[0] * m[9] * m[14] - m[0] * m[10] * m[13] - m[8] * m[1] * m[14] + m[8] * m[2] * m[13] + m[12] * m[1] * m[10] - m[12] * m[2] * m[9];
        inv[2] = m[1] * m[6] * m[15] - m[1] * m[7] * m[14] - m[5] * m[2] * m[15] + m[5] * m[3] * m[14] + m[13] * m[2] * m[7] - m[13] * m[3] * m[6];
        inv[6] = -m[0] * m[6] * m[15] + m[0] * m[7] * m[14] + m[4] * m[2] * m[15] - m[4] * m[3] * m[14] - m[12] * m[2] * m[7] + m[12] * m[3] * m[6];
        inv[10] = m[0] * m[5] * m[15] - m[0] * m[7] * m[13] - m[4] * m[1] * m[15] + m[4] * m[3] * m[13] + m[12] * m[1] * m[7] - m[12] * m[3] * m[5];
        inv[14] = -m[0] * m[5] * m[14] + m[0] * m[6] * m[13] + m[4] * m[1] * m[14] - m[4] * m[2] * m[13] - m[12] * m[1] * m[6] + m[12] * m[2] * m[5];
        inv[3] = -m[1] * m[6] * m[11] + m[1] * m[7] * m[10] + m[5] * m[2] * m[11] - m[5] * m[3] * m[10] - m[9] * m[2] * m[7] + m[9] * m[3] * m[6];
        inv[7] = m[0] * m[6] * m[11] - m[0] * m[7] * m[10] - m[4] * m[2] * m[11] + m[4] * m[3] * m[10] + m[8] * m[2] * m[7] - m[8] * m[3] * m[6];
        inv[11] = -m[0] * m[5] * m[11] + m[0] * m[7] * m[9] + m[4] * m[1] * m[11] - m[4] * m[3] * m[9] - m[8] * m[1] * m[7] + m[8] * m[3] * m[5];
        inv[15] = m[0] * m[5] * m[10] - m[0] * m[6] * m[9] - m[4] * m[1] * m[10] + m[4] * m[2] * m[9] + m[8] * m[1] * m[6] - m[8] * m[2] * m[5];

        float det = m[0] * inv[0] + m[1] * inv[4] + m[2] * inv[8] + m[3] * inv[12];
        if (MathF.Abs(det) < 1e-30f)
            return RLGL2.Matrix.Identity;

        float invDet = 1f / det;
        for (int i = 0; i < 16; i++)
            inv[i] *= invDet;
        return RLGL2.Matrix.FromArray(inv);
    }

    /// <summary>
    /// View matrix of an eye at eye looking at target, with up giving the screen's upward
    /// direction. After it the eye is at the origin looking down -Z, with +Y up on screen.
    /// </summary>
    public static RLGL2.Matrix MatrixLookAt(Vector3 eye, Vector3 target, Vector3 up)
    {
        var z = (eye - target).Normalized();
        var x = Vector3.Cross(up, z).Normalized();
        var y = Vector3.Cross(z, x);

        var m = RLGL2.Matrix.Identity;
        m.m0 = x.X; m.m1 = y.X; m.m2 = z.X;
        m.m4 = x.Y; m.m5 = y.Y; m.m6 = z.Y;
        m.m8 = x.Z; m.m9 = y.Z; m.m10 = z.Z;
        m.m12 = -Vector3.Dot(x, eye);
        m.m13 = -Vector3.Dot(y, eye);
        m.m14 = -Vector3.Dot(z, eye);
        return m;
    }

    /// <summary>
    /// Perspective projection of the frustum whose near plane spans left..right and bottom..top.
    /// </summary>
    internal static RLGL2.Matrix MatrixFrustum(double left, double right, double bottom, double top, double near, double far)
    {
        float rl = (float)(right - left);
        float tb = (float)(top - bottom);
        float fn = (float)(far - near);
        var m = new RLGL2.Matrix
        {
            m0 = (float)(near * 2.0) / rl,
            m5 = (float)(near * 2.0) / tb,
            m8 = (float)(right + left) / rl,
            m9 = (float)(top + bottom) / tb,
            m10 = -(float)(far + near) / fn,
            m11 = -1f,
            m14 = -(float)(far * near * 2.0) / fn
        };
        return m;
    }

    /// <summary>
    /// Orthographic projection of the box left..right, bottom..top, -near..-far.
    /// </summary>
    internal static RLGL2.Matrix MatrixOrtho(double left, double right, double bottom, double top, double near, double far)
    {
        float rl = (float)(right - left);
        float tb = (float)(top - bottom);
        float fn = (float)(far - near);
        var m = RLGL2.Matrix.Identity;
        m.m0 = 2f / rl;
        m.m5 = 2f / tb;
        m.m10 = -2f / fn;
        m.m12 = -(float)(left + right) / rl;
        m.m13 = -(float)(top + bottom) / tb;
        m.m14 = -(float)(far + near) / fn;
        return m;
    }

    /// <summary>
    /// The projection Drawer.Begin3D sets for this camera on a width x height target.
    /// </summary>
    internal static RLGL2.Matrix CameraProjection(Camera camera, float aspect)
    {
        double near = RLGL2.rlGetCullDistanceNear();
        double far = RLGL2.rlGetCullDistanceFar();
        if (camera.Projection == Projection.Orthographic)
        {
            double halfHeight = camera.Fovy / 2.0;
            double halfWidth = halfHeight * aspect;
            return MatrixOrtho(-halfWidth, halfWidth, -halfHeight, halfHeight, near, far);
        }

        double top = near * Math.Tan(camera.Fovy * 0.5 * Math.PI / 180.0);
        double right = top * aspect;
        return MatrixFrustum(-right, right, -top, top, near, far);
    }

    /// <summary>
    /// Transforms a point (w = 1) by the matrix, without a perspective divide.
    /// </summary>
    public static Vector3 Vector3Transform(Vector3 v, RLGL2.Matrix mat)
    {
        return new Vector3(
            mat.m0 * v.X + mat.m4 * v.Y + mat.m8 * v.Z + mat.m12,
            mat.m1 * v.X + mat.m5 * v.Y + mat.m9 * v.Z + mat.m13,
            mat.m2 * v.X + mat.m6 * v.Y + mat.m10 * v.Z + mat.m14);
    }

    /// <summary>
    /// The ray through a pixel of a width x height view of the camera. screenPosition is in pixels
    /// from the top-left corner. A perspective ray starts at the camera; an orthographic ray starts
    /// on the near plane and runs along the view direction. The direction is a unit vector.
    /// </summary>
    public static Ray GetScreenToWorldRay(Vector2 screenPosition, Camera camera, int width, int height)
    {
        float ndcX = 2f * screenPosition.X / width - 1f;
        float ndcY = 1f - 2f * screenPosition.Y / height;

        var view = MatrixLookAt(camera.Position.AsF(), camera.Target.AsF(), camera.Up.AsF());
        var projection = CameraProjection(camera, (float)width / height);
        var inverse = MatrixInvert(MatrixMultiply(view, projection));

        var nearPoint = Unproject(ndcX, ndcY, -1f, inverse);
        var farPoint = Unproject(ndcX, ndcY, 1f, inverse);

        return new Ray
        {
            Position = camera.Projection == Projection.Perspective ? camera.Position.AsF() : nearPoint,
            Direction = (farPoint - nearPoint).Normalized()
        };
    }

    private static Vector3 Unproject(float x, float y, float z, RLGL2.Matrix inverseViewProjection)
    {
        var m = inverseViewProjection;
        float w = m.m3 * x + m.m7 * y + m.m11 * z + m.m15;
        var p = Vector3Transform(new Vector3(x, y, z), m);
        return p / w;
    }

    /// <summary>
    /// Where the ray meets the plane through planeCenter with the given normal, for hits at or in
    /// front of the ray's start.
    /// </summary>
    public static bool RayVsPlane(Ray ray, Vector3 planeCenter, Vector3 planeNormal, out Vector3 intersection)
    {
        return RayUtils.RayPlaneIntersection(ray, planeCenter, planeNormal, out intersection);
    }
}
