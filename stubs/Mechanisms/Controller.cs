// Stand-in for the host program's robot controllers: tasks, mechanical units and a plain connection.
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.Math;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;

namespace ABB.Robotics.RobotStudio.Stations
{
    public enum SystemState
    {
        Auto,
        Manual
    }

    public class RsIrc5Controller : ProjectObject
    {
        private RobControllerExecutionState _executionState = RobControllerExecutionState.Stopped;
        private readonly ControllerConnection _connection;

        public RsIrc5Controller(string name)
        {
            Name = name;
            MechanicalUnits = new ProjectObjectCollection<RsMechanicalUnit>(this);
            Tasks = new ProjectObjectCollection<RsTask>(this);
            _connection = new ControllerConnection(this);
        }

        public SystemState SystemState { get; set; } = SystemState.Auto;

        public ProjectObjectCollection<RsMechanicalUnit> MechanicalUnits { get; }

        public ProjectObjectCollection<RsTask> Tasks { get; }

        /// <summary>Setting it raises VcManager.ExecutionStateChanged.</summary>
        public RobControllerExecutionState ExecutionState
        {
            get { return _executionState; }
            set
            {
                _executionState = value;
                VcManager.RaiseExecutionStateChanged(this, value);
            }
        }

        public override IEnumerable<ProjectObject> Children
        {
            get { return MechanicalUnits.Cast<ProjectObject>().Concat(Tasks); }
        }

        public RsMechanicalUnit[] FindMechanicalUnitsByMechanism(Mechanism mechanism)
        {
            return MechanicalUnits.Where(u => u.Mechanism == mechanism).ToArray();
        }

        public ControllerConnection GetControllerConnection()
        {
            return _connection;
        }
    }

    public class RsMechanicalUnit : ProjectObject
    {
        private Matrix4 _baseFrame = Matrix4.Identity;

        public RsMechanicalUnit(string name, Mechanism mechanism)
        {
            Name = name;
            Mechanism = mechanism;
        }

        /// <summary>Null for a unit without a mechanism in the station (a conveyor).</summary>
        public Mechanism Mechanism { get; }

        /// <summary>
        /// The base frame the controller keeps, global. It is kept relative to the frame the mechanism hangs on,
        /// so it follows a track that carries the mechanism, as a coordinated controller does.
        /// </summary>
        public Matrix4 BaseFrame
        {
            get { return Mechanism != null ? Mechanism.Transform.ParentGlobalMatrix * _baseFrame : _baseFrame; }
            set { _baseFrame = Mechanism != null ? Mechanism.Transform.ParentGlobalMatrix.Inverse() * value : value; }
        }
    }

    public class RsTask : ProjectObject
    {
        private RsToolData _activeTool;
        private RsWorkObject _activeWorkObject;

        public RsTask(string name)
        {
            Name = name;
            DataDeclarations = new ProjectObjectCollection<ProjectObject>(this);
        }

        public Mechanism Mechanism { get; set; }

        public Matrix4 Frame { get; set; } = Matrix4.Identity;

        /// <summary>Tools, work objects and targets.</summary>
        public ProjectObjectCollection<ProjectObject> DataDeclarations { get; }

        public RsToolData ActiveTool
        {
            get { return _activeTool; }
            set
            {
                _activeTool = value;
                RaiseProjectObjectChanged(this, ProjectObjectChangeType.PropertyChanged);
            }
        }

        public RsWorkObject ActiveWorkObject
        {
            get { return _activeWorkObject; }
            set
            {
                _activeWorkObject = value;
                RaiseProjectObjectChanged(this, ProjectObjectChangeType.PropertyChanged);
            }
        }

        public override IEnumerable<ProjectObject> Children
        {
            get { return DataDeclarations; }
        }
    }

    /// <summary>The connection to a controller; every call completes at once.</summary>
    public class ControllerConnection
    {
        internal ControllerConnection(RsIrc5Controller controller)
        {
            Retained = new RetainedConnection(controller);
            Mastership = new MastershipDomain();
        }

        private RetainedConnection Retained { get; }

        public MastershipDomain Mastership { get; }

        public RetainedConnection GetRetained()
        {
            return Retained;
        }
    }

    public class RetainedConnection
    {
        internal RetainedConnection(RsIrc5Controller controller)
        {
            Rapid = new RapidDomain(controller);
        }

        public RapidDomain Rapid { get; }
    }

    public class RapidDomain
    {
        private readonly RsIrc5Controller _controller;

        internal RapidDomain(RsIrc5Controller controller)
        {
            _controller = controller;
        }

        public RobControllerExecutionState ControllerExecutionState
        {
            get { return _controller.ExecutionState; }
        }
    }

    /// <summary>Requests are granted at once; nothing is held.</summary>
    public class MastershipDomain
    {
        /// <summary>
        /// Returns a completed task at once in this stub, so a request never waits, never fails and
        /// holds no mastership, and TryRelease below has nothing to give back; on a real
        /// controller, mastership is held on the controller itself and a request can be refused
        /// while another client has it.
        /// </summary>
        public System.Threading.Tasks.Task Request(RobMastershipResource resource)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public System.Threading.Tasks.Task TryRelease(RobMastershipResource resource)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
