// Stand-in for the host program's 3D view: no drawing, only its temporary graphics, picker and update calls.
using System;
using System.Windows.Forms;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations.Forms
{
    public enum SelectionModes
    {
        Parts,
        Targets
    }

    public class GraphicPickEventArgs : EventArgs
    {
        public GraphicPickEventArgs(ProjectObject pickedObject, Vector3 pickedPosition)
        {
            PickedObject = pickedObject;
            PickedPosition = pickedPosition;
        }

        public ProjectObject PickedObject { get; }

        public Vector3 PickedPosition { get; }
    }

    public delegate void GraphicPickEventHandler(object sender, GraphicPickEventArgs e);

    /// <summary>The view of the open station: one instance per active station, null without one.</summary>
    public class GraphicControl
    {
        private static GraphicControl _active;
        private static Station _activeStation;

        private GraphicControl()
        {
            TemporaryGraphics = new TemporaryGraphicCollection();
            Picker = new GraphicPicker();
        }

        public static GraphicControl ActiveGraphicControl
        {
            get
            {
                Station station = Station.ActiveStation;
                if (station == null)
                    return null;
                if (_active == null || _activeStation != station)
                {
                    _active = new GraphicControl();
                    _activeStation = station;
                }
                return _active;
            }
        }

        public static bool SuspendUpdate { get; set; }

        public static void UpdateAll()
        {
        }

        public TemporaryGraphicCollection TemporaryGraphics { get; }

        public GraphicPicker Picker { get; }
    }

    /// <summary>Picking in the 3D view; Pick simulates the user's click.</summary>
    public class GraphicPicker
    {
        private static Control _focused;   // the PositionControl or ObjectSelectionControl that last had focus

        public static event GraphicPickEventHandler GraphicPick;

        public SelectionModes SelectionMode { get; set; }

        public bool MultiJogEnabled { get; private set; }

        internal static void NoteFocus(Control c)
        {
            _focused = c;
        }

        public void InitMultiRobotJog(Mechanism m)
        {
            MultiJogEnabled = true;
        }

        public void UpdateMultiRobotJog(Mechanism m)
        {
        }

        public void EndMultiRobotJog()
        {
            MultiJogEnabled = false;
        }

        /// <summary>
        /// A click on an object at a global point: the PositionControl that last had focus takes the
        /// point (in its reference) and raises Pick, or the ObjectSelectionControl that last had focus
        /// takes the object; then GraphicPick is raised.
        /// </summary>
        public void Pick(ProjectObject picked, Vector3 point)
        {
            Control target = _focused;
            if (target != null && !target.IsDisposed && target.Enabled)
            {
                PositionControl position = target as PositionControl;
                if (position != null && !position.ReadOnly)
                    position.ApplyPick(point);
                ObjectSelectionControl objectSelection = target as ObjectSelectionControl;
                if (objectSelection != null)
                    objectSelection.ApplyPick(picked);
            }
            GraphicPick?.Invoke(this, new GraphicPickEventArgs(picked, point));
        }
    }
}
