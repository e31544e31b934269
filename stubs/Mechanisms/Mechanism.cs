// Stand-in for the host program's mechanisms: a chain of joints with forward and inverse kinematics.
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    public enum JointType
    {
        Rotational,
        Prismatic
    }

    // The panels call one kind of mechanism by three names; they are one value here.
    public enum MechanismType
    {
        Robot,
        Serial = Robot,
        SerialDevice = Robot,
        TCPMover,
        Linear,
        External
    }

    public class ConfigurationData
    {
        public int Cf1 { get; set; }
        public int Cf4 { get; set; }
        public int Cf6 { get; set; }
        public int Cfx { get; set; }
    }

    public class ToolDataInfo
    {
        /// <summary>The tool frame relative to the mechanism's base.</summary>
        public Matrix4 ToolFrame { get; set; }
    }

    /// <summary>A body of a mechanism; its transform is relative to the mechanism.</summary>
    public class Link : Part
    {
    }

    public class Flange
    {
        public Flange(Link link, Matrix4 offset)
        {
            Link = link;
            Offset = offset;
        }

        public Link Link { get; }

        /// <summary>The flange frame relative to its link.</summary>
        public Matrix4 Offset { get; }

        public Matrix4 GlobalMatrix
        {
            get { return Link.Transform.GlobalMatrix * Offset; }
        }
    }

    /// <summary>
    /// Joint i moves link i+1: link(i+1) = link(i) * offset(i) * motion(axis(i), value(i)), link 0 being the base.
    /// The single flange sits on the last link.
    /// </summary>
    public class Mechanism : GraphicComponent
    {
        private class Joint
        {
            public JointType Type;
            public Matrix4 Offset;
            public Vector3 Axis;
            public double Min, Max, Value;
        }

        private readonly List<Joint> _joints = new List<Joint>();
        private readonly List<Link> _links = new List<Link>();

        public Mechanism(string name, MechanismType type, string modelName)
        {
            Name = name;
            MechanismType = type;
            ModelName = modelName;
            FlangeOffset = Matrix4.Identity;
            AddLink();
        }

        public event EventHandler JointValuesChanged;

        public MechanismType MechanismType { get; }

        public string ModelName { get; }

        public RsTask Task { get; set; }

        public bool MultiAxisRobot { get; set; }

        /// <summary>The flange frame relative to the last link.</summary>
        public Matrix4 FlangeOffset { get; set; }

        public IEnumerable<GraphicComponent> GraphicComponents
        {
            get { return _links; }
        }

        public override IEnumerable<ProjectObject> Children
        {
            get { return _links; }
        }

        /// <summary>Builder: adds a joint (value 0, or min if 0 is outside the limits) and the link it moves.</summary>
        public void AddJoint(JointType type, Matrix4 offsetFromPreviousLink, Vector3 axis, double min, double max)
        {
            axis.Normalize();
            double value = System.Math.Max(min, System.Math.Min(max, 0.0));
            _joints.Add(new Joint
            {
                Type = type, Offset = offsetFromPreviousLink, Axis = axis,
                Min = min, Max = max, Value = value
            });
            AddLink();
            UpdateLinks();
        }

        public JointType[] GetJointTypes()
        {
            return _joints.Select(j => j.Type).ToArray();
        }

        public double[] GetJointValues()
        {
            return _joints.Select(j => j.Value).ToArray();
        }

        /// <summary>One flag per joint; null for a mechanism without joints.</summary>
        public bool[] GetActiveJoints()
        {
            return _joints.Count == 0 ? null : _joints.Select(j => true).ToArray();
        }

        /// <summary>Nothing narrows the limits here, so the static limits are the current ones.</summary>
        public void GetStaticJointLimits(out double[] min, out double[] max)
        {
            GetJointLimits(out min, out max);
        }

        public void GetJointLimits(out double[] min, out double[] max)
        {
            min = _joints.Select(j => j.Min).ToArray();
            max = _joints.Select(j => j.Max).ToArray();
        }

        /// <summary>Moves the links; false, moving nothing, when a value is past a limit or the count is wrong.</summary>
        public bool SetJointValues(double[] values, bool notifyController)
        {
            if (values == null || values.Length != _joints.Count || !WithinLimits(values))
                return false;
            for (int i = 0; i < values.Length; i++)
                _joints[i].Value = values[i];
            UpdateLinks();
            JointValuesChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public Flange[] GetFlanges()
        {
            if (_joints.Count == 0)
                return new Flange[0];
            return new[] { new Flange(_links[_links.Count - 1], FlangeOffset) };
        }

        /// <summary>One entry per flange: the flange frame relative to the mechanism's base.</summary>
        public ToolDataInfo[] GetToolDataInfo()
        {
            return GetFlanges().Select(f => new ToolDataInfo
            {
                ToolFrame = f.Link.Transform.Matrix * f.Offset
            }).ToArray();
        }

        /// <summary>cf1, cf4, cf6: quadrant of joints 1, 4 and 6 (floor(angle / 90 degrees)).</summary>
        public ConfigurationData GetConfiguration()
        {
            return new ConfigurationData { Cf1 = Quadrant(0), Cf4 = Quadrant(3), Cf6 = Quadrant(5), Cfx = 0 };
        }

        public System.Threading.Tasks.Task<double[]> CalculateInverseKinematicsAsync(Matrix4 target, Matrix4 tool, bool useConfiguration)
        {
            return System.Threading.Tasks.Task.FromResult(SolveInverseKinematics(target, tool, GetJointValues()));
        }

        /// <summary>The arm angles are not a constraint here; the solve starts from startValues.</summary>
        public System.Threading.Tasks.Task<double[]> CalculateInverseKinematicsAsync(Matrix4 target, double[] startValues,
            double[] armAngles, Matrix4 tool, bool useConfiguration)
        {
            double[] start = startValues != null && startValues.Length == _joints.Count ? startValues : GetJointValues();
            return System.Threading.Tasks.Task.FromResult(SolveInverseKinematics(target, tool, start));
        }

        /// <summary>Link frames relative to the mechanism for the given joint values (link 0 is the base).</summary>
        private Matrix4[] ForwardKinematics(double[] values)
        {
            var frames = new Matrix4[_joints.Count + 1];
            Matrix4 m = Matrix4.Identity;
            frames[0] = m;
            for (int i = 0; i < _joints.Count; i++)
            {
                Joint j = _joints[i];
                Matrix4 motion = Matrix4.Identity;
                if (j.Type == JointType.Rotational)
                    motion.Rotate(j.Axis, values[i]);
                else
                    motion.Translation = j.Axis * values[i];
                m = m * j.Offset * motion;
                frames[i + 1] = m;
            }
            return frames;
        }

        /// <summary>
        /// Solves (flange relative to base) * tool = target by damped least squares (Levenberg-Marquardt)
        /// on position and orientation with a numeric Jacobian, keeping the joints inside the current limits.
        /// Null when it does not converge: out of reach, or reachable only past a limit.
        /// </summary>
        private double[] SolveInverseKinematics(Matrix4 target, Matrix4 tool, double[] start)
        {
            int n = _joints.Count;
            if (n == 0)
                return null;
            double[] q = Clamp(start);
            double[] r = Residual(q, target, tool);
            double cost = Dot(r, r);
            double lambda = 1e-3;
            const double h = 1e-7;
            for (int iter = 0; iter < 500 && !Converged(r); iter++)
            {
                var jac = new double[6, n];
                for (int c = 0; c < n; c++)
                {
                    double[] qh = (double[])q.Clone();
                    qh[c] += h;
                    double[] rh = Residual(qh, target, tool);
                    for (int k = 0; k < 6; k++)
                        jac[k, c] = (rh[k] - r[k]) / h;
                }
                var a = new double[n, n];
                var g = new double[n];
                for (int i = 0; i < n; i++)
                {
                    for (int k = 0; k < 6; k++)
                        g[i] -= jac[k, i] * r[k];
                    for (int c = 0; c < n; c++)
                    {
                        for (int k = 0; k < 6; k++)
                            a[i, c] += jac[k, i] * jac[k, c];
                    }
                    a[i, i] += lambda;
                }
                double[] dq = SolveLinear(a, g);
                double[] qn = Clamp(q.Select((v, i) => v + dq[i]).ToArray());
                double[] rn = Residual(qn, target, tool);
                double costN = Dot(rn, rn);
                if (costN < cost)
                {
                    q = qn;
                    r = rn;
                    cost = costN;
                    lambda = System.Math.Max(lambda / 10, 1e-12);
                }
                else
                {
                    lambda *= 10;
                    if (lambda > 1e8)
                        break;
                }
            }
            return Converged(r) && WithinLimits(q) ? q : null;
        }

        private void AddLink()
        {
            var link = new Link { Name = Name + (_links.Count == 0 ? "_Base" : "_Link" + _links.Count), Parent = this };
            _links.Add(link);
        }

        private void UpdateLinks()
        {
            Matrix4[] frames = ForwardKinematics(GetJointValues());
            for (int i = 0; i < frames.Length; i++)
                _links[i].Transform.Matrix = frames[i];
        }

        private bool WithinLimits(double[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (double.IsNaN(values[i]) || values[i] < _joints[i].Min - 1e-9 || values[i] > _joints[i].Max + 1e-9)
                    return false;
            }
            return true;
        }

        private double[] Clamp(double[] values)
        {
            return values.Select((v, i) => System.Math.Max(_joints[i].Min, System.Math.Min(_joints[i].Max, v))).ToArray();
        }

        private int Quadrant(int joint)
        {
            if (joint >= _joints.Count || _joints[joint].Type != JointType.Rotational)
                return 0;
            return (int)System.Math.Floor(_joints[joint].Value / (System.Math.PI / 2));
        }

        // Position error (m) and orientation error (rotation vector, rad) of the tool against the target.
        private double[] Residual(double[] q, Matrix4 target, Matrix4 tool)
        {
            Matrix4[] frames = ForwardKinematics(q);
            Matrix4 m = frames[frames.Length - 1] * FlangeOffset * tool;
            Vector3 dp = m.Translation - target.Translation;
            Vector3 w = RotationError(target, m);
            return new[] { dp.x, dp.y, dp.z, w.x, w.y, w.z };
        }

        // Rotation vector of Ra^T * Rb.
        private static Vector3 RotationError(Matrix4 a, Matrix4 b)
        {
            Vector3[] ca = { new Vector3(a.x), new Vector3(a.y), new Vector3(a.z) };
            Vector3[] cb = { new Vector3(b.x), new Vector3(b.y), new Vector3(b.z) };
            var e = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                    e[i, j] = ca[i].Dot(cb[j]);
            }
            Vector3 v = new Vector3(e[2, 1] - e[1, 2], e[0, 2] - e[2, 0], e[1, 0] - e[0, 1]) * 0.5;
            double s = v.Length();
            double c = (e[0, 0] + e[1, 1] + e[2, 2] - 1) / 2;
            if (s > 1e-9)
                return v * (System.Math.Atan2(s, c) / s);
            if (c > 0)
                return v;
            // Half a turn: the axis is the largest column of (E + I).
            int k = e[0, 0] >= e[1, 1] && e[0, 0] >= e[2, 2] ? 0 : e[1, 1] >= e[2, 2] ? 1 : 2;
            Vector3 axis = new Vector3(e[0, k], e[1, k], e[2, k]);
            if (k == 0) axis.x += 1; else if (k == 1) axis.y += 1; else axis.z += 1;
            axis.Normalize();
            return axis * System.Math.PI;
        }

        private static bool Converged(double[] r)
        {
            return System.Math.Sqrt(r[0] * r[0] + r[1] * r[1] + r[2] * r[2]) < 1e-6
                && System.Math.Sqrt(r[3] * r[3] + r[4] * r[4] + r[5] * r[5]) < 1e-6;
        }

        private static double Dot(double[] a, double[] b)
        {
            double s = 0;
            for (int i = 0; i < a.Length; i++)
                s += a[i] * b[i];
            return s;
        }

        // Gaussian elimination with partial pivoting; a is symmetric positive definite here.
        private static double[] SolveLinear(double[,] a, double[] b)
        {
            int n = b.Length;
            for (int c = 0; c < n; c++)
            {
                int p = c;
                for (int r = c + 1; r < n; r++)
                {
                    if (System.Math.Abs(a[r, c]) > System.Math.Abs(a[p, c]))
                        p = r;
                }
                for (int k = 0; k < n; k++)
                {
                    double t = a[c, k]; a[c, k] = a[p, k]; a[p, k] = t;
                }
                double tb = b[c]; b[c] = b[p]; b[p] = tb;
                for (int r = c + 1; r < n; r++)
                {
                    double f = a[r, c] / a[c, c];
                    for (int k = c; k < n; k++)
                        a[r, k] -= f * a[c, k];
                    b[r] -= f * b[c];
                }
            }
            var x = new double[n];
            for (int r = n - 1; r >= 0; r--)
            {
                double s = b[r];
                for (int k = r + 1; k < n; k++)
                    s -= a[r, k] * x[k];
                x[r] = s / a[r, r];
            }
            return x;
        }
    }
}
