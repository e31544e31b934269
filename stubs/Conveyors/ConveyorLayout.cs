// Stand-in for the host program's conveyor layout: connections, objects on the belt and jogging.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    public class ConveyorLayout : ProjectObject
    {
        internal ConveyorLayout(Conveyor conveyor)
        {
            Name = "Layout";
            Parent = conveyor;
            ObjectSource = new ConveyorObjectSource(this);
            ConveyorConnections = new ConveyorConnectionCollection(this);
            ConveyorObjects = new ProjectObjectCollection<ConveyorObject>(this);
        }

        public Conveyor Conveyor
        {
            get { return Parent as Conveyor; }
        }

        public ConveyorObjectSource ObjectSource { get; }

        public ConveyorConnectionCollection ConveyorConnections { get; }

        public Dictionary<ConveyorConnection, ConveyorConnectionWorkobjectHelper> ConveyorConnectionWorkobjectHelpers { get; }
            = new Dictionary<ConveyorConnection, ConveyorConnectionWorkobjectHelper>();

        /// <summary>The objects on the belt.</summary>
        public ProjectObjectCollection<ConveyorObject> ConveyorObjects { get; }

        public override IEnumerable<ProjectObject> Children
        {
            get { return ConveyorObjects; }
        }

        /// <summary>
        /// Advances the belt by a distance (an angle on a rotational conveyor). The objects on the belt
        /// move with it; work objects following one of them get their user frame moved along, and the
        /// helper of the connection for their mechanical unit reports the new position.
        /// </summary>
        public Task JogConveyor(double distance)
        {
            Conveyor conveyor = Conveyor;
            if (conveyor == null)
                throw new InvalidOperationException("The layout belongs to no conveyor.");
            if (conveyor.ConveyorParameterization == null)
                throw new InvalidOperationException("Conveyor '" + conveyor.Name + "' has no motion to jog.");

            Dictionary<ConveyorObject, Matrix4> before = ConveyorObjects.ToDictionary(o => o, o => o.Transform.GlobalMatrix);
            conveyor.TravelDistance += distance;
            foreach (ConveyorObject obj in ConveyorObjects)
                RaiseProjectObjectChanged(obj, ProjectObjectChangeType.TransformChanged);

            foreach (RsWorkObject wobj in FindWorkObjects())
            {
                ConveyorObject followed = wobj.FollowObject as ConveyorObject;
                if (followed == null || !before.ContainsKey(followed))
                    continue;

                Matrix4 delta = followed.Transform.GlobalMatrix * before[followed].Inverse();
                wobj.UserFrame.GlobalMatrix = delta * wobj.UserFrame.GlobalMatrix;

                ConveyorConnection conn = ConveyorConnections.FirstOrDefault(c => c.MechanicalUnitName == wobj.UserFrameMechanicalUnit);
                ConveyorConnectionWorkobjectHelper helper;
                if (conn != null && ConveyorConnectionWorkobjectHelpers.TryGetValue(conn, out helper))
                {
                    // The same position the jog panel computes: belt position of the object seen from the connection.
                    double position = conveyor.TravelDistance + followed.Position - conn.TravelOffset - (conn.SynchronizationSwitchOffset ?? 0);
                    helper.OnWorkObjectMoved(new WorkObjectMovedEventArgs(wobj, position));
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>Work objects of the connected controllers and of the station's controllers.</summary>
        private IEnumerable<RsWorkObject> FindWorkObjects()
        {
            List<RsIrc5Controller> controllers = ConveyorConnections.Select(c => c.Irc5Controller).Where(c => c != null).ToList();
            Station station = Conveyor.ContainingProject as Station;
            if (station != null)
                controllers.AddRange(station.Irc5Controllers);
            return controllers.Distinct()
                .SelectMany(c => c.Tasks)
                .SelectMany(t => t.DataDeclarations)
                .OfType<RsWorkObject>()
                .Distinct()
                .ToList();
        }
    }

    /// <summary>Where objects come onto the belt; Repeating means new ones keep coming.</summary>
    public class ConveyorObjectSource
    {
        private readonly ConveyorLayout _layout;
        private bool _repeating;

        internal ConveyorObjectSource(ConveyorLayout layout)
        {
            _layout = layout;
        }

        public bool Repeating
        {
            get { return _repeating; }
            set
            {
                _repeating = value;
                ProjectObject.RaiseProjectObjectChanged(_layout, ProjectObjectChangeType.PropertyChanged);
            }
        }
    }

    /// <summary>An object on the belt; its frame sits at belt coordinate TravelDistance + Position.</summary>
    public class ConveyorObject : ProjectObject, IHasTransform
    {
        private double _position;

        public ConveyorObject()
        {
            Transform = new Transform(this, BeltGlobal);
        }

        public Transform Transform { get; }

        /// <summary>The belt coordinate of the object when the belt is at TravelDistance 0.</summary>
        public double Position
        {
            get { return _position; }
            set
            {
                _position = value;
                RaiseProjectObjectChanged(this, ProjectObjectChangeType.TransformChanged);
            }
        }

        private Matrix4 BeltGlobal()
        {
            Conveyor conveyor = (Parent as ConveyorLayout)?.Conveyor;
            return conveyor != null ? conveyor.BeltGlobal(conveyor.TravelDistance + Position) : Matrix4.Identity;
        }
    }

    /// <summary>Reports work objects of one connection moved by the conveyor.</summary>
    public class ConveyorConnectionWorkobjectHelper
    {
        public event EventHandler<WorkObjectMovedEventArgs> WorkObjectMoved;

        internal void OnWorkObjectMoved(WorkObjectMovedEventArgs e)
        {
            WorkObjectMoved?.Invoke(this, e);
        }
    }

    public class WorkObjectMovedEventArgs : EventArgs
    {
        public WorkObjectMovedEventArgs(RsWorkObject workObject, double position)
        {
            WorkObject = workObject;
            Position = position;
        }

        public RsWorkObject WorkObject { get; }

        public double Position { get; }
    }
}
