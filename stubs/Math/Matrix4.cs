// Stand-in for the host program's 4x4 transform: columns are the X, Y, Z axes and the translation.
using System;

namespace ABB.Robotics.Math
{
    public struct Matrix4
    {
        // Columns; axes have w = 0, the translation w = 1. default(Matrix4) is all zeros.
        public Vector4 x, y, z, t;

        public Matrix4(Vector4 x, Vector4 y, Vector4 z, Vector4 t)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.t = t;
        }

        // Euler angles in radians, R = Rz(z) * Ry(y) * Rx(x).
        public Matrix4(Vector3 position, Vector3 eulerZYX) : this()
        {
            t = new Vector4(position, 1);
            EulerZYX = eulerZYX;
        }

        public Matrix4(Vector3 position, Quaternion q)
        {
            double n = System.Math.Sqrt(q.q1 * q.q1 + q.q2 * q.q2 + q.q3 * q.q3 + q.q4 * q.q4);
            double w = q.q1 / n, a = q.q2 / n, b = q.q3 / n, c = q.q4 / n;
            this = FromRows(
                1 - 2 * (b * b + c * c), 2 * (a * b - c * w), 2 * (a * c + b * w),
                2 * (a * b + c * w), 1 - 2 * (a * a + c * c), 2 * (b * c - a * w),
                2 * (a * c - b * w), 2 * (b * c + a * w), 1 - 2 * (a * a + b * b), position);
        }

        public static Matrix4 Identity => FromRows(1, 0, 0, 0, 1, 0, 0, 0, 1, Vector3.ZeroVector);

        // Origin at p1, X towards p2, Y in the plane of the three points on p3's side.
        public static Matrix4 FromThreePoint(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            Vector3 ax = p2 - p1;
            ax.Normalize();
            Vector3 az = ax.Cross(p3 - p1);
            az.Normalize();
            return FromAxes(ax, az.Cross(ax), az, p1);
        }

        // X along p1->p2, origin at the foot of the perpendicular from p3 to that line, Y towards p3.
        public static Matrix4 FromTwoPointXY(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            Vector3 ax = p2 - p1;
            ax.Normalize();
            Vector3 origin = p1 + ax * ax.Dot(p3 - p1);
            Vector3 ay = p3 - origin;
            ay.Normalize();
            return FromAxes(ax, ay, ax.Cross(ay), origin);
        }

        public Vector3 Translation
        {
            get => new Vector3(t);
            set => t = new Vector4(value, 1);
        }

        // Reading gives angles with y in [-pi/2, pi/2]; at gimbal lock x is taken as 0.
        public Vector3 EulerZYX
        {
            get
            {
                double cy = System.Math.Sqrt(x.x * x.x + x.y * x.y);
                double ry = System.Math.Atan2(-x.z, cy);
                if (cy > 1e-9)
                {
                    return new Vector3(System.Math.Atan2(y.z, z.z), ry, System.Math.Atan2(x.y, x.x));
                }
                return new Vector3(0, ry, System.Math.Atan2(-y.x, y.y));
            }
            set
            {
                double cx = System.Math.Cos(value.x), sx = System.Math.Sin(value.x);
                double cy = System.Math.Cos(value.y), sy = System.Math.Sin(value.y);
                double cz = System.Math.Cos(value.z), sz = System.Math.Sin(value.z);
                this = FromRows(
                    cz * cy, cz * sy * sx - sz * cx, cz * sy * cx + sz * sx,
                    sz * cy, sz * sy * sx + cz * cx, sz * sy * cx - cz * sx,
                    -sy, cy * sx, cy * cx, Translation);
            }
        }

        // Rotation part as a unit quaternion (q1 = scalar part).
        public Quaternion Quaternion
        {
            get
            {
                double tr = x.x + y.y + z.z, s;
                if (tr > 0)
                {
                    s = System.Math.Sqrt(tr + 1) * 2;
                    return new Quaternion(s / 4, (y.z - z.y) / s, (z.x - x.z) / s, (x.y - y.x) / s);
                }
                if (x.x > y.y && x.x > z.z)
                {
                    s = System.Math.Sqrt(1 + x.x - y.y - z.z) * 2;
                    return new Quaternion((y.z - z.y) / s, s / 4, (y.x + x.y) / s, (z.x + x.z) / s);
                }
                if (y.y > z.z)
                {
                    s = System.Math.Sqrt(1 + y.y - x.x - z.z) * 2;
                    return new Quaternion((z.x - x.z) / s, (y.x + x.y) / s, s / 4, (z.y + y.z) / s);
                }
                s = System.Math.Sqrt(1 + z.z - x.x - y.y) * 2;
                return new Quaternion((x.y - y.x) / s, (z.x + x.z) / s, (z.y + y.z) / s, s / 4);
            }
        }

        public Matrix3 UpperLeft => new Matrix3(new Vector3(x), new Vector3(y), new Vector3(z));

        public Vector3 GetAxisVector(Axis axis) =>
            axis == Axis.X ? new Vector3(x) : axis == Axis.Y ? new Vector3(y) : new Vector3(z);

        public Vector3 MultiplyPoint(Vector3 p) => new Vector3(Apply(new Vector4(p, 1)));

        // a * b: apply b first, then a.
        public static Matrix4 operator *(Matrix4 a, Matrix4 b) =>
            new Matrix4(a.Apply(b.x), a.Apply(b.y), a.Apply(b.z), a.Apply(b.t));

        // General inverse (Gauss-Jordan with partial pivoting).
        public Matrix4 Inverse()
        {
            double[,] m = ToArray();
            double[,] inv = Identity.ToArray();
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++)
                {
                    if (System.Math.Abs(m[r, c]) > System.Math.Abs(m[p, c]))
                    {
                        p = r;
                    }
                }
                if (System.Math.Abs(m[p, c]) < 1e-15)
                {
                    throw new InvalidOperationException("Matrix is singular.");
                }
                for (int k = 0; k < 4; k++)
                {
                    (m[c, k], m[p, k]) = (m[p, k], m[c, k]);
                    (inv[c, k], inv[p, k]) = (inv[p, k], inv[c, k]);
                }
                double d = m[c, c];
                for (int k = 0; k < 4; k++)
                {
                    m[c, k] /= d;
                    inv[c, k] /= d;
                }
                for (int r = 0; r < 4; r++)
                {
                    double f = m[r, c];
                    if (r == c || f == 0)
                    {
                        continue;
                    }
                    for (int k = 0; k < 4; k++)
                    {
                        m[r, k] -= f * m[c, k];
                        inv[r, k] -= f * inv[c, k];
                    }
                }
            }
            return FromArray(inv);
        }

        // In place, for rotation + translation only: R' = R^T, t' = -R^T t.
        public void InvertRigid()
        {
            Vector3 p = Translation;
            this = FromRows(x.x, x.y, x.z, y.x, y.y, y.z, z.x, z.y, z.z, Vector3.ZeroVector);
            Translation = -MultiplyPoint(p);
        }

        // Moves the translation by v, in global axes.
        public void Translate(Vector3 v)
        {
            Translation = Translation + v;
        }

        // Rotates in place about the global axis through point (right-hand rule, radians).
        public void Rotate(Vector3 point, Vector3 axis, double angle)
        {
            axis.Normalize();
            double c = System.Math.Cos(angle), s = System.Math.Sin(angle), k = 1 - c;
            double ux = axis.x, uy = axis.y, uz = axis.z;
            Matrix4 r = FromRows(
                c + ux * ux * k, ux * uy * k - uz * s, ux * uz * k + uy * s,
                uy * ux * k + uz * s, c + uy * uy * k, uy * uz * k - ux * s,
                uz * ux * k - uy * s, uz * uy * k + ux * s, c + uz * uz * k, Vector3.ZeroVector);
            r.Translation = point - r.MultiplyPoint(point);
            this = r * this;
        }

        public void Rotate(Vector3 axis, double angle)
        {
            Rotate(Vector3.ZeroVector, axis, angle);
        }

        // Snaps entries that rounding left next to 0 or +-1.
        public void Clean()
        {
            double[,] m = ToArray();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    double v = m[r, c];
                    m[r, c] = System.Math.Abs(v) < 1e-12 ? 0 : System.Math.Abs(System.Math.Abs(v) - 1) < 1e-12 ? System.Math.Sign(v) : v;
                }
            }
            this = FromArray(m);
        }

        public bool AlmostEquals(Matrix4 o)
        {
            double[,] a = ToArray(), b = o.ToArray();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    if (!a[r, c].AlmostEquals(b[r, c], 1e-6))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public override string ToString() => $"[x {x}, y {y}, z {z}, t {t}]";

        private Vector4 Apply(Vector4 v) => new Vector4(
            x.x * v.x + y.x * v.y + z.x * v.z + t.x * v.w,
            x.y * v.x + y.y * v.y + z.y * v.z + t.y * v.w,
            x.z * v.x + y.z * v.y + z.z * v.z + t.z * v.w,
            x.w * v.x + y.w * v.y + z.w * v.z + t.w * v.w);

        private static Matrix4 FromAxes(Vector3 ax, Vector3 ay, Vector3 az, Vector3 origin) =>
            new Matrix4(new Vector4(ax, 0), new Vector4(ay, 0), new Vector4(az, 0), new Vector4(origin, 1));

        private static Matrix4 FromRows(double r00, double r01, double r02, double r10, double r11, double r12,
            double r20, double r21, double r22, Vector3 translation) =>
            FromAxes(new Vector3(r00, r10, r20), new Vector3(r01, r11, r21), new Vector3(r02, r12, r22), translation);

        // m[row, column]
        private double[,] ToArray() => new double[,]
        {
            { x.x, y.x, z.x, t.x },
            { x.y, y.y, z.y, t.y },
            { x.z, y.z, z.z, t.z },
            { x.w, y.w, z.w, t.w },
        };

        private static Matrix4 FromArray(double[,] m) => new Matrix4(
            new Vector4(m[0, 0], m[1, 0], m[2, 0], m[3, 0]),
            new Vector4(m[0, 1], m[1, 1], m[2, 1], m[3, 1]),
            new Vector4(m[0, 2], m[1, 2], m[2, 2], m[3, 2]),
            new Vector4(m[0, 3], m[1, 3], m[2, 3], m[3, 3]));
    }

    // Rotation/scale part of a Matrix4 (columns are the axes).
    public struct Matrix3
    {
        private readonly Vector3 _x, _y, _z;

        internal Matrix3(Vector3 x, Vector3 y, Vector3 z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public Vector3 Multiply(Vector3 v) => _x * v.x + _y * v.y + _z * v.z;
    }

    // Unit quaternion; q1 is the scalar part, q2..q4 the vector part.
    public struct Quaternion
    {
        public double q1, q2, q3, q4;

        public Quaternion(double q1, double q2, double q3, double q4)
        {
            this.q1 = q1;
            this.q2 = q2;
            this.q3 = q3;
            this.q4 = q4;
        }
    }
}
