using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// Browser node standing for a work object's object frame. It is selected in place of the work
    /// object when the object frame itself is meant, so it is a project object (selections hold
    /// those) without a transform of its own: users take WorkObject.ObjectFrame.
    /// </summary>
    public class SpecialNodeWobjObjectFrame : ProjectObject
    {
        public SpecialNodeWobjObjectFrame(RsWorkObject workObject)
        {
            WorkObject = workObject;
            Name = workObject?.Name;
        }

        public RsWorkObject WorkObject { get; }
    }
}
