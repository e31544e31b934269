// Stand-in for the host program's vector math: 3D vectors, homogeneous 4D vectors and planes.

namespace ABB.Robotics.Math
{
    public struct Vector3
    {
        public double x, y, z;

        public Vector3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3(Vector4 v) : this(v.x, v.y, v.z)
        {
        }

        public static Vector3 ZeroVector => new Vector3(0, 0, 0);

        public double Dot(Vector3 o) => x * o.x + y * o.y + z * o.z;

        public Vector3 Cross(Vector3 o) => new Vector3(y * o.z - z * o.y, z * o.x - x * o.z, x * o.y - y * o.x);

        public double SquareLength() => Dot(this);

        public double Length() => System.Math.Sqrt(SquareLength());

        public double Distance(Vector3 o) => (this - o).Length();

        // Angle between the two vectors, 0..pi; atan2 stays accurate near 0 and pi.
        public double Angle(Vector3 o) => System.Math.Atan2(Cross(o).Length(), Dot(o));

        // Scales to unit length in place; a zero vector stays zero.
        public void Normalize()
        {
            double len = Length();
            if (len > 0)
            {
                x /= len;
                y /= len;
                z /= len;
            }
        }

        public bool AlmostEquals(Vector3 o) =>
            x.AlmostEquals(o.x, 1e-6) && y.AlmostEquals(o.y, 1e-6) && z.AlmostEquals(o.z, 1e-6);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 v) => new Vector3(-v.x, -v.y, -v.z);
        public static Vector3 operator *(Vector3 v, double s) => new Vector3(v.x * s, v.y * s, v.z * s);
        public static Vector3 operator *(double s, Vector3 v) => v * s;

        public override string ToString() => $"[{x}, {y}, {z}]";
    }

    // Homogeneous vector: w = 0 for a direction, 1 for a point.
    public struct Vector4
    {
        public double x, y, z, w;

        public Vector4(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public Vector4(Vector3 v, double w) : this(v.x, v.y, v.z, w)
        {
        }

        // Normalizes the xyz part; w is kept.
        public void Normalize()
        {
            var v = new Vector3(this);
            v.Normalize();
            x = v.x;
            y = v.y;
            z = v.z;
        }

        public override string ToString() => $"[{x}, {y}, {z}, {w}]";
    }

    public struct Plane
    {
        private readonly Vector3 _normal;
        private readonly Vector3 _point;

        public Plane(Vector3 normal, Vector3 point)
        {
            _normal = normal;
            _normal.Normalize();
            _point = point;
        }

        // Foot of the perpendicular from p onto the plane.
        public Vector3 ProjectPoint(Vector3 p) => p - _normal * _normal.Dot(p - _point);
    }

    public enum Axis
    {
        X,
        Y,
        Z
    }

    public static class DoubleExtensions
    {
        // Equal within an absolute tolerance, widened relatively for large values.
        public static bool AlmostEquals(this double a, double b, double tolerance = 1e-9) =>
            System.Math.Abs(a - b) <= tolerance * System.Math.Max(1.0, System.Math.Max(System.Math.Abs(a), System.Math.Abs(b)));
    }
}
