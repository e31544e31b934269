/*
 * Holds one joint's controls, a SliderEx and a Label, together with that joint's type and index,
 * so they can be stored and passed as a single value.
 */
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using System.Windows.Forms;

namespace ValleTia.ObjectToolControls
{
    internal struct JointData
    {
        public SliderEx slider;
        public Label label;
        public ABB.Robotics.RobotStudio.Stations.JointType type;
        public int jointIndex;

        public JointData(ValleTia.GUISupport.SliderEx slider, Label label, ABB.Robotics.RobotStudio.Stations.JointType type, int jointIndex)
        {
            this.slider = slider;
            this.label = label;
            this.type = type;
            this.jointIndex = jointIndex;
        }
    }
}
