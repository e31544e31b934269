// Stand-in for the host program's controller and UI namespaces: the panels import them but use no type.
namespace ABB.Robotics.RobotStudio.Controllers
{
    internal class NamespacePlaceholder
    {
    }
}

namespace ABB.Robotics.RobotStudio.UI
{
    internal class NamespacePlaceholder
    {
    }
}
