// Stand-in for the host program's station content: builds the sample conveyor and collision set.
using System.Linq;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    public static class SampleConveyor
    {
        /// <summary>
        /// A linear conveyor "Conveyor" at (0, -1.5, 0) whose 2 m belt starts at (0, -1.5, 0.3) and runs along X,
        /// with connection "CNV1" (offset 0.2 m) to the controller, an object "CnvObj1" 0.5 m along the belt, and
        /// work object "wobjCNV1" following that object, declared in the task.
        /// </summary>
        public static Conveyor AddSampleConveyor(Station station, RsIrc5Controller controller, RsTask task)
        {
            Part belt = new Part { Name = "Belt" };
            Matrix4 top = Matrix4.Identity;
            top.Translation = new Vector3(1.0, 0, 0.3);
            belt.Faces.Add(new Face(top, 2.0, 0.4));

            ConveyorBuilder builder = new ConveyorBuilder
            {
                Name = "Conveyor",
                BeltReference = new Matrix4(new Vector3(0, 0, 0.3), Vector3.ZeroVector),
                Parameterization = ConveyorBuilder.ParameterizationType.Linear,
                SizeProperty = 2.0
            };
            builder.Components.Add(belt);
            Conveyor cnv = builder.Compile();
            cnv.Layout.ObjectSource.Repeating = true;

            station.GraphicComponents.Add(cnv);
            cnv.Transform.Matrix = new Matrix4(new Vector3(0, -1.5, 0), Vector3.ZeroVector);
            if (station.SimulationConfigurations.Count == 0)
                station.SimulationConfigurations.Add(new SimulationConfiguration());
            foreach (SimulationConfiguration sim in station.SimulationConfigurations)
                sim.SimulatedObjects.Add(cnv);

            ConveyorConnection conn = new ConveyorConnection
            {
                Name = "CNV1",
                Irc5Controller = controller,
                MechanicalUnitName = "CNV1"
            };
            cnv.Layout.ConveyorConnections.Add(conn);
            conn.TravelOffset = 0.2;
            RsMechanicalUnit unit = controller?.MechanicalUnits.FirstOrDefault(mu => mu.Name == conn.MechanicalUnitName);
            if (unit != null)
                unit.BaseFrame = conn.Transform.GlobalMatrix;

            ConveyorObject obj = new ConveyorObject { Name = "CnvObj1", Position = 0.5 };
            cnv.Layout.ConveyorObjects.Add(obj);

            if (task != null)
            {
                RsWorkObject wobj = new RsWorkObject
                {
                    Name = "wobjCNV1",
                    UserFrameMechanicalUnit = "CNV1",
                    FollowObject = obj
                };
                task.DataDeclarations.Add(wobj);
                wobj.UserFrame.GlobalMatrix = obj.Transform.GlobalMatrix;
            }
            return cnv;
        }

        /// <summary>A collision set for the sample station to hold.</summary>
        public static CollisionSet AddSampleCollisionSet(string name = "CollisionSet1")
        {
            return new CollisionSet
            {
                Name = name,
                Active = true,
                NearMissDistance = 0.01,
                HighlightLevel = CollisionHighlightLevel.Parts
            };
        }
    }
}
