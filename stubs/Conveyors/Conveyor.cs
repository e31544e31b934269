// Stand-in for the host program's conveyor: a component with a belt frame along which objects and connections move.
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    public enum ConveyorParameterizationType
    {
        Linear,
        Rotational
    }

    /// <summary>How the belt moves. BeltRange is the belt length (linear) or the radius (rotational).</summary>
    public class ConveyorParameterization
    {
        public ConveyorParameterization(ConveyorParameterizationType type, double beltRange)
        {
            ParameterizationType = type;
            BeltRange = beltRange;
        }

        public double BeltRange { get; }

        public ConveyorParameterizationType ParameterizationType { get; }
    }

    /// <summary>
    /// Belt coordinates: a linear belt runs along the X axis of the belt reference; a rotational one
    /// turns about its Z axis (the coordinate is an angle) on a circle of radius BeltRange.
    /// </summary>
    public class Conveyor : GraphicComponent
    {
        public Conveyor()
        {
            BeltReference = Matrix4.Identity;
            Geometry = new ProjectObjectCollection<GraphicComponent>(this);
            Layout = new ConveyorLayout(this);
        }

        /// <summary>The belt frame, relative to the conveyor.</summary>
        public Matrix4 BeltReference { get; internal set; }

        /// <summary>Null for a conveyor without motion.</summary>
        public ConveyorParameterization ConveyorParameterization { get; internal set; }

        /// <summary>The current belt position: the sum of all jogs.</summary>
        public double TravelDistance { get; internal set; }

        public bool IsRotational
        {
            get { return ConveyorParameterization?.ParameterizationType == ConveyorParameterizationType.Rotational; }
        }

        public ConveyorLayout Layout { get; }

        /// <summary>The components the conveyor was built from (its geometry).</summary>
        public ProjectObjectCollection<GraphicComponent> Geometry { get; }

        public override IEnumerable<ProjectObject> Children
        {
            get { return Geometry.Cast<ProjectObject>().Concat(new ProjectObject[] { Layout }).Concat(Layout.ConveyorConnections); }
        }

        /// <summary>The belt coordinate of the belt position closest to a global point (not clamped to the range).</summary>
        public double GetTravelDistance(Vector3 point)
        {
            Vector3 local = (Transform.GlobalMatrix * BeltReference).Inverse().MultiplyPoint(point);
            if (IsRotational)
                return System.Math.Atan2(local.y, local.x);
            return local.x;
        }

        /// <summary>The global frame of the belt at a belt coordinate.</summary>
        internal Matrix4 BeltGlobal(double beltCoordinate)
        {
            Matrix4 onBelt = Matrix4.Identity;
            if (IsRotational)
            {
                onBelt = new Matrix4(Vector3.ZeroVector, new Vector3(0, 0, beltCoordinate));
                Matrix4 radius = Matrix4.Identity;
                radius.Translation = new Vector3(ConveyorParameterization.BeltRange, 0, 0);
                onBelt = onBelt * radius;
            }
            else
            {
                onBelt.Translation = new Vector3(beltCoordinate, 0, 0);
            }
            return Transform.GlobalMatrix * BeltReference * onBelt;
        }

        /// <summary>Takes a component over as geometry, keeping its global position.</summary>
        internal void AddGeometry(GraphicComponent component)
        {
            Matrix4 global = component.Transform.GlobalMatrix;
            if (component.Parent is Station station)
                station.GraphicComponents.Remove(component);
            else if (component.Parent is GraphicComponentGroup group)
                group.GraphicComponents.Remove(component);
            else if (component.Parent is Conveyor other)
                other.Geometry.Remove(component);
            Geometry.Add(component);
            component.Transform.GlobalMatrix = global;
        }
    }
}
