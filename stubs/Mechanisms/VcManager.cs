// Stand-in for the host program's virtual-controller services: execution-state event, flanges, base frames.
using System;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;

namespace RobotStudio.Services.Controller
{
    public static class VcManager
    {
        public static event Action<RsIrc5Controller, RobControllerExecutionState> ExecutionStateChanged;

        internal static void RaiseExecutionStateChanged(RsIrc5Controller controller, RobControllerExecutionState state)
        {
            ExecutionStateChanged?.Invoke(controller, state);
        }

        /// <summary>The flange a joint moves; mechanisms here have one flange, behind their last joint.</summary>
        public static int GetFlangeIndexFromMechJoint(Mechanism mechanism, int jointIndex)
        {
            if (jointIndex < 0 || jointIndex >= mechanism.GetJointValues().Length)
                throw new ArgumentOutOfRangeException(nameof(jointIndex));
            if (mechanism.GetFlanges().Length == 0)
                throw new InvalidOperationException("The mechanism has no flange.");
            return 0;
        }

        public static void GetCurrentMechUnitCalibPosition(RsMechanicalUnit unit, out Matrix4 calibPosition)
        {
            calibPosition = unit.BaseFrame;
        }
    }
}
