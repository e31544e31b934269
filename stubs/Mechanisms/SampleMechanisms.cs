// Stand-in for the host program's library robots: builds a sample robot on a track with its controller.
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    public static class SampleMechanisms
    {
        private const double Deg = System.Math.PI / 180;

        /// <summary>
        /// Adds "Controller1" (Auto) with task "T_ROB1" (made the active task), the track "Track" (External, 0..3 m
        /// along X) and the six-axis "Robot" attached to the track's flange, mechanical units ROB_1, TRACK and CNV1
        /// (no mechanism), tool "tool1", work object "wobj1" and target "Target_10".
        /// </summary>
        public static RsIrc5Controller AddRobotOnTrack(Station station)
        {
            var controller = new RsIrc5Controller("Controller1") { SystemState = SystemState.Auto };
            var task = new RsTask("T_ROB1");
            controller.Tasks.Add(task);

            Mechanism track = CreateTrack();
            Mechanism robot = CreateRobot();
            station.GraphicComponents.Add(track);
            station.GraphicComponents.Add(robot);
            station.Attachments.Add(new Attachment { Name = "Robot on Track", AttachmentParent = track, AttachmentChild = robot });
            track.Task = task;
            robot.Task = task;
            task.Mechanism = robot;

            var robUnit = new RsMechanicalUnit("ROB_1", robot);
            var trackUnit = new RsMechanicalUnit("TRACK", track);
            controller.MechanicalUnits.Add(robUnit);
            controller.MechanicalUnits.Add(trackUnit);
            controller.MechanicalUnits.Add(new RsMechanicalUnit("CNV1", null));
            robUnit.BaseFrame = robot.Transform.GlobalMatrix;
            trackUnit.BaseFrame = track.Transform.GlobalMatrix;

            var tool = new RsToolData { Name = "tool1", RobotHold = true };
            task.DataDeclarations.Add(tool);
            tool.Frame.Matrix = Translation(0, 0, 0.2);

            var wobj = new RsWorkObject { Name = "wobj1" };
            task.DataDeclarations.Add(wobj);
            wobj.UserFrame.Matrix = Translation(1.2, 0, 0.2);

            // A reachable target: the start TCP, 0.1 m lower.
            var target = new RsTarget { Name = "Target_10", WorkObject = wobj };
            task.DataDeclarations.Add(target);
            Matrix4 pose = tool.Frame.GlobalMatrix;
            pose.Translate(new Vector3(0, 0, -0.1));
            target.Transform.GlobalMatrix = pose;

            task.ActiveTool = tool;
            task.ActiveWorkObject = wobj;
            station.Irc5Controllers.Add(controller);
            station.ActiveTask = task;
            return controller;
        }

        /// <summary>A one-axis track: the carriage slides 0..3 m along X; its flange is 0.1 m above the carriage.</summary>
        public static Mechanism CreateTrack()
        {
            var track = new Mechanism("Track", MechanismType.External, "Track 3m");
            track.AddJoint(JointType.Prismatic, Matrix4.Identity, new Vector3(1, 0, 0), 0, 3);
            track.FlangeOffset = Translation(0, 0, 0.1);
            return track;
        }

        /// <summary>
        /// A six-axis industrial arm: shoulder 0.4 m up and 0.15 m forward, upper arm 0.7 m, forearm 0.7 m, flange
        /// 0.1 m behind the wrist centre with Z along the last axis. Starts at a non-singular pose.
        /// </summary>
        public static Mechanism CreateRobot()
        {
            var robot = new Mechanism("Robot", MechanismType.Robot, "Arm 1.4m");
            var z = new Vector3(0, 0, 1);
            var y = new Vector3(0, 1, 0);
            var x = new Vector3(1, 0, 0);
            robot.AddJoint(JointType.Rotational, Matrix4.Identity, z, -170 * Deg, 170 * Deg);
            robot.AddJoint(JointType.Rotational, Translation(0.15, 0, 0.4), y, -90 * Deg, 150 * Deg);
            robot.AddJoint(JointType.Rotational, Translation(0, 0, 0.7), y, -180 * Deg, 75 * Deg);
            robot.AddJoint(JointType.Rotational, Translation(0.2, 0, 0.1), x, -180 * Deg, 180 * Deg);
            robot.AddJoint(JointType.Rotational, Translation(0.5, 0, 0), y, -125 * Deg, 125 * Deg);
            robot.AddJoint(JointType.Rotational, Translation(0.1, 0, 0), x, -400 * Deg, 400 * Deg);
            robot.FlangeOffset = new Matrix4(Vector3.ZeroVector, new Vector3(0, 90 * Deg, 0));
            robot.SetJointValues(new[] { 0, 10 * Deg, 20 * Deg, 0, 30 * Deg, 0 }, false);
            return robot;
        }

        private static Matrix4 Translation(double x, double y, double z)
        {
            return new Matrix4(new Vector3(x, y, z), Vector3.ZeroVector);
        }
    }
}
