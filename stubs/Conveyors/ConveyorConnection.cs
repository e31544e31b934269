// Stand-in for the host program's conveyor connections: a controller's mechanical unit tracking a point on the belt.
using System.Collections;
using System.Collections.Generic;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    /// <summary>Its Parent is the conveyor; its frame sits on the belt at belt coordinate TravelOffset.</summary>
    public class ConveyorConnection : ProjectObject
    {
        private double _travelOffset;

        public ConveyorConnection()
        {
            Transform = new Transform(this, BeltGlobal);
        }

        public RsIrc5Controller Irc5Controller { get; set; }

        public string MechanicalUnitName { get; set; } = "";

        public double TravelOffset
        {
            get { return _travelOffset; }
            set
            {
                _travelOffset = value;
                RaiseProjectObjectChanged(this, ProjectObjectChangeType.PropertyChanged);
            }
        }

        public double? SynchronizationSwitchOffset { get; set; }

        public double ConnectedObjectPosition { get; set; }

        public Transform Transform { get; }

        private Matrix4 BeltGlobal()
        {
            Conveyor conveyor = Parent as Conveyor;
            return conveyor != null ? conveyor.BeltGlobal(TravelOffset) : Matrix4.Identity;
        }
    }

    public class ConveyorConnectionCollection : IEnumerable<ConveyorConnection>
    {
        private readonly List<ConveyorConnection> _items = new List<ConveyorConnection>();
        private readonly ConveyorLayout _layout;

        internal ConveyorConnectionCollection(ConveyorLayout layout)
        {
            _layout = layout;
        }

        /// <summary>Hangs the connection on the conveyor and gives it a work-object helper.</summary>
        public void Add(ConveyorConnection connection)
        {
            _items.Add(connection);
            connection.Parent = _layout.Conveyor;
            _layout.ConveyorConnectionWorkobjectHelpers[connection] = new ConveyorConnectionWorkobjectHelper();
            ProjectObject.RaiseProjectObjectChanged(_layout, ProjectObjectChangeType.ItemAdded);
        }

        public IEnumerator<ConveyorConnection> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
