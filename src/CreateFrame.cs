using System;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.UI;
using ValleTia.StationLogic;

namespace ValleTia.ObjectToolControls
{
    /// <summary>
    /// This tool control enables the user to create a frame in the station.
    /// </summary>
    public partial class CreateFrame : ABB.Robotics.RobotStudio.Stations.Forms.ToolControlBase 
    {
		public CreateFrame() {
            InitializeComponent();
		}

        /// <summary>
        /// This method is called when the tool control is 'applied'.
        /// </summary>
        /// <param name="sender"> Sender.</param>
        /// <param name="e"> No argument.</param>
        private void CreateFrame_Apply(object sender, System.EventArgs e) 
        {
            // userInputIsOK always returns true here, so Apply always goes on to create a frame.
            if (userInputIsOK()) 
            {
                // Everything up to EndUndoStep is one undo step. It is closed in finally, even
                // when an exception is thrown.
                ABB.Robotics.RobotStudio.Project.UndoContext.BeginUndoStep();
                try
                {
                    // Calculate position.
                    Vector3 point = positionControl1.Value;
                    Vector3 orientation = orientationControl1.Value;
                    // Position and orientation are taken as relative to the reference chosen in
                    // referenceComboBox1, not to world.
                    Matrix4 framePosition = new Matrix4(point, orientation);
                    // Left-multiplying by the reference's global matrix gives the frame in world
                    // coordinates. For example, a reference translated by (100, 0, 0) with no
                    // rotation and an entered point (0, 50, 0) give a frame at (100, 50, 0).
                    framePosition = referenceComboBox1.SelectedItem.Transform.GlobalMatrix * framePosition;

                    // Create a frame.
                    Frame frame = new Frame();
                    frame.Transform.Matrix = framePosition;

                    // Add the new frame to the station
                    Station station = Station.ActiveStation;
                    station.Frames.Add(frame);

                    // Create a unique name
                    string uniqueName = NamingManager.GetUniqueNameForType(typeof(Frame), station);
                    frame.Name = uniqueName;

                    // Log a message in the output window
                    Logger.AddMessage(new LogMessage(string.Format(ObjectToolResource.FRAME_CREATED, uniqueName)));

                    // Clear selection and select the new frame.
                    ABB.Robotics.RobotStudio.Selection.SelectedObjects.Clear();
                    ABB.Robotics.RobotStudio.Selection.SelectedObjects.Add(frame);

                    // Set UCS
                    if (checkBox1.Checked) 
                    {
                        station.UCS = frame.Transform;
                    }
                }
                finally
                {
                    ABB.Robotics.RobotStudio.Project.UndoContext.EndUndoStep();
                }
            
            }
        }

        /// <summary>
        /// This function determines whether the tool control's controls
        /// contain OK values.
        /// </summary>
        /// <returns> bool if inputs are OK.</returns>
        private bool userInputIsOK() 
        {
            return true;
        }

        /// <summary>
        /// This method is called by the base class when a validation of the 
        /// tool control is wanted.
        /// </summary>
        /// <returns> bool if input is valid (true), false otherwise.</returns>
        protected override bool ValidateToolControl() 
        {
            //
            // there is nothing to validate!
            //
            return true;
        }
    }
}
