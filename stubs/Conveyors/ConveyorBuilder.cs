// Stand-in for the host program's conveyor builder: makes a conveyor from geometry, a belt frame and a size.
using System.Collections.Generic;
using System.Threading;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    public class ConveyorBuilder
    {
        public enum ParameterizationType
        {
            Linear,
            Rotational,
            None
        }

        /// <summary>When set, Compile rebuilds this conveyor in place (same object, same connections).</summary>
        public Conveyor Conveyor { get; set; }

        public string Name { get; set; }

        /// <summary>The belt frame relative to the conveyor; a new conveyor sits at the world origin.</summary>
        public Matrix4 BeltReference { get; set; } = Matrix4.Identity;

        /// <summary>Components taken over as the conveyor's geometry, keeping their global position.</summary>
        public List<GraphicComponent> Components { get; } = new List<GraphicComponent>();

        public ParameterizationType Parameterization { get; set; } = ParameterizationType.Linear;

        /// <summary>Belt length (linear) or radius (rotational); negative keeps the rebuilt conveyor's range (0 for a new one).</summary>
        public double SizeProperty { get; set; } = -1;

        public Conveyor Compile()
        {
            bool rebuild = Conveyor != null;
            Conveyor cnv = Conveyor ?? new Conveyor();
            if (!string.IsNullOrEmpty(Name))
                cnv.Name = Name;
            cnv.BeltReference = BeltReference;

            if (Parameterization == ParameterizationType.None)
            {
                cnv.ConveyorParameterization = null;
            }
            else
            {
                ConveyorParameterizationType type = Parameterization == ParameterizationType.Rotational
                    ? ConveyorParameterizationType.Rotational
                    : ConveyorParameterizationType.Linear;
                double range = SizeProperty >= 0 ? SizeProperty : (cnv.ConveyorParameterization?.BeltRange ?? 0);
                cnv.ConveyorParameterization = new ConveyorParameterization(type, range);
            }

            foreach (GraphicComponent component in Components)
            {
                if (component != cnv && !cnv.Geometry.Contains(component))
                    cnv.AddGeometry(component);
            }

            if (rebuild)
            {
                // Posted: the caller sets the repeat flag and the connection offsets after Compile returns.
                SynchronizationContext.Current?.Post(_ => ProjectObject.RaiseProjectObjectChanged(cnv, ProjectObjectChangeType.GeometryChanged), null);
                foreach (ConveyorConnection conn in cnv.Layout.ConveyorConnections)
                    ProjectObject.RaiseProjectObjectChanged(conn, ProjectObjectChangeType.TransformChanged);
                foreach (ConveyorObject obj in cnv.Layout.ConveyorObjects)
                    ProjectObject.RaiseProjectObjectChanged(obj, ProjectObjectChangeType.TransformChanged);
            }
            return cnv;
        }
    }
}
