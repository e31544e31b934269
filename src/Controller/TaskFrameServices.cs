using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.Controller
{
    /// <summary>
    /// Moves mechanisms and conveyors that a controller knows about, and updates the base frames
    /// the controller keeps for them, so the controller and the station agree. Objects no
    /// controller knows about are left to the caller (the Try methods answer false).
    /// </summary>
    public static class TaskFrameServices
    {
        public static Task<bool> TryMoveMechanismAsync(Mechanism mechanism, Matrix4 newGlobalMatrix)
        {
            RsIrc5Controller controller = mechanism?.Task?.Parent as RsIrc5Controller;
            if (controller == null)
                return Task.FromResult(false);

            mechanism.Transform.GlobalMatrix = newGlobalMatrix;
            foreach (RsMechanicalUnit unit in controller.FindMechanicalUnitsByMechanism(mechanism))
                unit.BaseFrame = mechanism.Transform.GlobalMatrix;
            return Task.FromResult(true);
        }

        public static async Task<bool> TryMoveConveyorAsync(Conveyor conveyor, Matrix4 newGlobalMatrix)
        {
            if (conveyor?.Layout == null || !conveyor.Layout.ConveyorConnections.Any(c => c.Irc5Controller != null))
                return false;

            conveyor.Transform.GlobalMatrix = newGlobalMatrix;
            await UpdateCnvBaseFramesAsync(conveyor.Layout.ConveyorConnections, showWarning: true);
            return true;
        }

        /// <summary>
        /// Sets each connection's mechanical unit base frame to the connection's global frame.
        /// With showWarning, a connection whose controller or unit is missing is logged.
        /// </summary>
        public static Task UpdateCnvBaseFramesAsync(ConveyorConnectionCollection connections, bool showWarning)
        {
            foreach (ConveyorConnection conn in connections)
            {
                RsMechanicalUnit unit = conn.Irc5Controller?.MechanicalUnits.FirstOrDefault(u => u.Name == conn.MechanicalUnitName);
                if (unit != null)
                    unit.BaseFrame = conn.Transform.GlobalMatrix;
                else if (showWarning)
                    Logger.AddMessage(new LogMessage(string.Format("The base frame of conveyor connection '{0}' was not updated: mechanical unit '{1}' was not found in a controller.",
                        conn.Name, conn.MechanicalUnitName), LogMessageSeverity.Warning));
            }
            return Task.CompletedTask;
        }
    }
}
