// Stand-in for a station file the host program would open: the sample station of the example and the tests.
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    public static class SampleStation
    {
        /// <summary>
        /// Builds the sample station, makes it the active project and clears the selection: a robot on a
        /// track on a controller task, with a tool, a work object and a target; a conveyor with a connection
        /// and a work object following an object on its belt; a box part, a frame and a collision set.
        /// </summary>
        public static Station Open()
        {
            Selection.SelectedObjects.Clear();
            Project.ActiveProject = null;

            Station station = new Station { Name = "Station" };
            RsIrc5Controller controller = SampleMechanisms.AddRobotOnTrack(station);
            SampleConveyor.AddSampleConveyor(station, controller, station.ActiveTask);

            // A 0.2 m box standing on the floor: one face a side, each normal pointing out.
            Part part = new Part { Name = "Box" };
            part.Transform.Matrix = new Matrix4(new Vector3(1.0, 0.8, 0), new Vector3());
            double h = 0.1;
            part.Faces.Add(new Face(new Matrix4(new Vector3(0, 0, 2 * h), new Vector3()), 2 * h, 2 * h));
            part.Faces.Add(new Face(new Matrix4(new Vector3(0, 0, 0), new Vector3(System.Math.PI, 0, 0)), 2 * h, 2 * h));
            part.Faces.Add(new Face(new Matrix4(new Vector3(h, 0, h), new Vector3(0, System.Math.PI / 2, 0)), 2 * h, 2 * h));
            part.Faces.Add(new Face(new Matrix4(new Vector3(-h, 0, h), new Vector3(0, -System.Math.PI / 2, 0)), 2 * h, 2 * h));
            part.Faces.Add(new Face(new Matrix4(new Vector3(0, h, h), new Vector3(-System.Math.PI / 2, 0, 0)), 2 * h, 2 * h));
            part.Faces.Add(new Face(new Matrix4(new Vector3(0, -h, h), new Vector3(System.Math.PI / 2, 0, 0)), 2 * h, 2 * h));
            station.GraphicComponents.Add(part);

            Frame frame = new Frame { Name = "Frame1" };
            frame.Transform.Matrix = new Matrix4(new Vector3(0.5, 1.0, 0.3), new Vector3(0, 0, System.Math.PI / 2));
            station.Frames.Add(frame);

            station.CollisionSets.Add(SampleConveyor.AddSampleCollisionSet());

            Project.ActiveProject = station;
            return station;
        }
    }
}
