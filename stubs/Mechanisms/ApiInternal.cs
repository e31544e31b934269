// Stand-in for the host program's internal helpers: DPI scaling, kinematics data, committing joints to controllers.
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.API.Internal
{
    public static class DpiSupport
    {
        // No display scaling here.
        public static int Adjust(int value)
        {
            return value;
        }
    }

    public class KinematicsData
    {
        public bool UseOldArmAngleDefinition { get; set; }
    }

    public static class MechanismExtensions
    {
        public static KinematicsData GetKinematicsData(this Mechanism mechanism)
        {
            return new KinematicsData { UseOldArmAngleDefinition = false };
        }
    }

    public static class ControllerHelper
    {
        /// <summary>Every commit, in order: the mechanism and the joint values it had.</summary>
        public static List<KeyValuePair<Mechanism, double[]>> Commits { get; } = new List<KeyValuePair<Mechanism, double[]>>();

        public static System.Threading.Tasks.Task CommitJointValues(Mechanism mechanism)
        {
            Commits.Add(new KeyValuePair<Mechanism, double[]>(mechanism, mechanism.GetJointValues()));
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Arm planes of a multi-axis robot by the shoulder-elbow-wrist construction: the reference plane holds the
        /// base Z axis and the shoulder-wrist line, the arm plane holds the elbow; the arm angle turns one into the
        /// other about that line. Frames are global, X along the shoulder-wrist line, Z along the plane normal.
        /// False for a robot that is not multi-axis, or a stretched or vertical arm.
        /// </summary>
        public static bool GetArmPlaneInfo(Mechanism mechanism, out Matrix4 referencePlane, out Matrix4 armPlane,
            out double armAngle, out double armLength, out int cfgX)
        {
            referencePlane = Matrix4.Identity;
            armPlane = Matrix4.Identity;
            armAngle = 0;
            armLength = 0;
            cfgX = 0;
            List<GraphicComponent> links = mechanism.GraphicComponents.ToList();
            int n = links.Count - 1;
            if (!mechanism.MultiAxisRobot || n < 4)
                return false;
            Vector3 s = links[2].Transform.GlobalMatrix.Translation;
            Vector3 e = links[(n + 1) / 2].Transform.GlobalMatrix.Translation;
            Vector3 w = links[n - 1].Transform.GlobalMatrix.Translation;
            Vector3 u = w - s;
            armLength = u.Length();
            u.Normalize();
            Vector3 nRef = new Vector3(mechanism.Transform.GlobalMatrix.z).Cross(u);
            Vector3 nArm = (e - s).Cross(u);
            if (nRef.Length() < 1e-9 || nArm.Length() < 1e-9)
                return false;
            nRef.Normalize();
            nArm.Normalize();
            armAngle = System.Math.Atan2(nRef.Cross(nArm).Dot(u), nRef.Dot(nArm));
            referencePlane = new Matrix4(new Vector4(u, 0), new Vector4(nRef.Cross(u), 0), new Vector4(nRef, 0), new Vector4(s, 1));
            armPlane = new Matrix4(new Vector4(u, 0), new Vector4(nArm.Cross(u), 0), new Vector4(nArm, 0), new Vector4(s, 1));
            cfgX = mechanism.GetConfiguration().Cfx;
            return true;
        }
    }
}
