using ABB.Robotics.RobotStudio.Stations.Forms;

namespace ValleTia.StationLogic
{
    /// <summary>
    /// Sets what a pick in the graphics selects (parts, targets, ...).
    /// </summary>
    public static class SelectionModeHelper
    {
        public static void SetSelectionMode(SelectionModes mode)
        {
            GraphicControl gc = GraphicControl.ActiveGraphicControl;
            if (gc != null && gc.Picker != null)
                gc.Picker.SelectionMode = mode;
        }
    }
}
