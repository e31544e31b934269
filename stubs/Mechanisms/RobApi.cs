// Stand-in for the host program's controller-interface enums: execution state and mastership resources.
namespace RobotStudio.Services.RobApi
{
    // The joint jog panel jogs when the program is stopped, the linear jog panel when motion is enabled:
    // both mean "not running" here, so they are one value.
    public enum RobControllerExecutionState
    {
        Stopped,
        Enabled = Stopped
    }

    public enum RobMastershipResource
    {
        Motion
    }
}
