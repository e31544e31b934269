// Stand-in for the host program's simulation: its state, its configurations, and an awaitable value setter.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio.Stations;

namespace ABB.Robotics.RobotStudio
{
    public enum SimulationState
    {
        Stopped,
        Running
    }

    /// <summary>Nothing runs: the state is set by the example or a test, and StateChanged reports each change.</summary>
    public static class Simulator
    {
        private static SimulationState _state = SimulationState.Stopped;

        public static event EventHandler StateChanged;

        public static SimulationState State
        {
            get { return _state; }
            set
            {
                if (_state == value)
                    return;
                _state = value;
                StateChanged?.Invoke(null, EventArgs.Empty);
            }
        }
    }
}

namespace ABB.Robotics.RobotStudio.Stations
{
    public class SimulationConfiguration : ProjectObject
    {
        public SimulationConfiguration()
        {
            Name = "SimulationConfiguration";
        }

        /// <summary>The objects (such as conveyors) the simulation moves; not reparented.</summary>
        public List<ProjectObject> SimulatedObjects { get; } = new List<ProjectObject>();
    }
}

namespace RobotStudio.API.Internal
{
    /// <summary>Applies values through a setter; each Set runs at once and returns the setter's task.</summary>
    public class AsyncValueUpdater<T>
    {
        private readonly Func<T, Task> _setter;

        public AsyncValueUpdater(Func<T, Task> setter)
        {
            _setter = setter;
        }

        public Task Set(T value)
        {
            return _setter(value) ?? Task.CompletedTask;
        }
    }
}
