using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.Math;
using ValleTia.StationLogic;

namespace ValleTia.ObjectToolControls
{
    /// <summary>
    /// This tool control enables the user to create a frame from three points in the station.
    /// </summary>
    public partial class CreateFrameFromThreePoints : ABB.Robotics.RobotStudio.Stations.Forms.ToolControlBase
    {
        /// <summary>
        /// Temporary graphics drawn for the picked points. They are removed on every redraw, after
        /// Apply and in Dispose, so none stay in the graphics view once the panel is gone.
        /// </summary>
        ArrayList m_TempGfx = new System.Collections.ArrayList();

        public CreateFrameFromThreePoints()
        {
            InitializeComponent();

            // Places radioButton2 18 pixels past the width of radioButton1 on the same row. For
            // example, a width of 90 puts it at X = 108.
            radioButton2.Location = new Point(radioButton1.Size.Width + 18, radioButton2.Location.Y);

            //
            // Initialize the array of points
            //
            bPointsAreClicked = new bool[3];
            // Index i of positionControls matches index i of bPointsAreClicked. UpdateTempGfx and
            // the reset after Apply rely on this order.
            positionControls = new PositionControl[3];
            positionControls[0] = positionControl1;
            positionControls[1] = positionControl2;
            positionControls[2] = positionControl3;
        }

        private void CreateFrameFromThreePoints_Apply(object sender, System.EventArgs e)
        {
            if (userInputIsOK())
            {
                // All station changes below form one undo step, so a single undo removes the frame
                // and the UCS change together.
                ABB.Robotics.RobotStudio.Project.UndoContext.BeginUndoStep();
                try
                {
                    // Create a frame.
                    Vector3 point1 = positionControl1.Value;
                    Vector3 point2 = positionControl2.Value;
                    Vector3 point3 = positionControl3.Value;

                    // radioButton1 (the default) means frame origin, a point on the X axis and a
                    // point in the XY plane. radioButton2 means two points on the X axis and a
                    // point on the Y axis.
                    bool CalculateAsThreePointsFrame = radioButton1.Checked;

                    Matrix4 newFrameMatrix = Matrix4.Identity;
                    if (CalculateAsThreePointsFrame)
                    {
                        newFrameMatrix = Matrix4.FromThreePoint(point1, point2, point3);
                    }
                    else
                    {
                        newFrameMatrix = Matrix4.FromTwoPointXY(point1, point2, point3);  // here we make use of the third point's position!!
                    }

                    // Create a frame.
                    Frame frame = new Frame();
                    frame.Transform.Matrix = newFrameMatrix;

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
                    //
                    // reset the points after applying!
                    //
                    for (int Index = 0; Index < 3; Index++)
                    {
                        bPointsAreClicked[Index] = false;
                        positionControls[Index].Value = Vector3.ZeroVector;
                    }
                }
                finally
                {
                    // Done in finally so that the markers disappear and the undo step is closed
                    // even if creating the frame throws.
                    ClearTempGfx();
                    ABB.Robotics.RobotStudio.Project.UndoContext.EndUndoStep();
                }

            }
        }

        /// <summary>
        /// This function determines whether the tool control's controls
        /// contain OK values.
        /// </summary>
        /// <returns> if inputs are OK.</returns>
        private bool userInputIsOK()
        {
            // Fails when any two of the three points almost coincide or all three lie on one line.
            // The user sees a message and nothing is created.
            if (!ValidateToolControl())
            {
                System.Windows.Forms.MessageBox.Show(ObjectToolResource.CREATE_FRAME_THREE_POINTS_INVALID_POINTS);
                return false;
            }
            return true;
        }

        /// <summary>
        /// This function is called when the first position control pick is executed.
        /// </summary>
        /// <param name="sender"> sender control.</param>
        /// <param name="e"> not used.</param>
        private void positionControl1_Pick(object sender, System.EventArgs e)
        {
            bPointsAreClicked[0] = true;
            UpdateTempGfx();
            // Moves focus on through the tab order, wrapping at the end, so the next point can be
            // picked straight away.
            SelectNextControl(positionControl1, true, true, true, true);
        }

        /// <summary>
        /// This function is called when the second position control pick is executed.
        /// </summary>
        /// <param name="sender"> sender control.</param>
        /// <param name="e"> not used.</param>
        private void positionControl2_Pick(object sender, System.EventArgs e)
        {
            bPointsAreClicked[1] = true;
            UpdateTempGfx();
            SelectNextControl(positionControl2, true, true, true, true);
        }

        /// <summary>
        /// This function is called when the third position control pick is executed.
        /// </summary>
        /// <param name="sender"> sender control.</param>
        /// <param name="e"> not used.</param>
        private void positionControl3_Pick(object sender, System.EventArgs e)
        {
            bPointsAreClicked[2] = true;
            UpdateTempGfx();
            SelectNextControl(positionControl3, true, true, true, true);
        }

        /// <summary>
        /// This function is called when the radio buttons are changed.
        /// </summary>
        /// <param name="sender"> sender control.</param>
        /// <param name="e"> not used.</param>
        private void radioButton1_CheckedChanged(object sender, System.EventArgs e)
        {
            // radioButton2 has no handler of its own, so this one sets the labels for both modes.
            if (radioButton1.Checked)
            {
                positionControl1.LabelText = ObjectToolResource.CREATE_FRAME_THREE_POINTS_FRAME_POSITION;
                positionControl2.LabelText = ObjectToolResource.CREATE_FRAME_THREE_POINTS_POINT_X_AXIS;
                positionControl3.LabelText = ObjectToolResource.CREATE_FRAME_THREE_POINTS_POINT_XY_PLANE;

                this.radioButton2.Checked = false;
            }
            else
            {
                positionControl1.LabelText = ObjectToolResource.CREATE_FRAME_THREE_POINTS_FIRST_POINT_X_AXIS;
                positionControl2.LabelText = ObjectToolResource.CREATE_FRAME_THREE_POINTS_SECOND_POINT_X_AXIS;
                positionControl3.LabelText = ObjectToolResource.CREATE_FRAME_THREE_POINTS_POINT_Y_AXIS;

                this.radioButton2.Checked = true;
            }
        }

        /// <summary>
        /// This method is called by the base class when a validation of the 
        /// tool control is wanted.
        /// </summary>
        /// <returns> bool if input is valid (true), false otherwise.</returns>
        protected override bool ValidateToolControl()
        {
            //
            // validate whether the points really form a plane
            //
            Vector3 point1 = positionControl1.Value;
            Vector3 point2 = positionControl2.Value;
            Vector3 point3 = positionControl3.Value;

            // The comparison uses a tolerance, so points that differ only slightly still count as
            // equal.
            if (point1.AlmostEquals(point2)) {
                return false;
            }
            if (point1.AlmostEquals(point3)) {
                return false;
            }
            if (point2.AlmostEquals(point3)) {
                return false;
            }
            // Points on one straight line span no plane.
            if (AlignObjectThreePointTool.AreCollinear(point1, point2, point3)) {
                return false;
            }

            return true; // everythings seems to be fine
        }

        private void ClearTempGfx()
        {
            foreach (TemporaryGraphic gfx in m_TempGfx) 
            {
                gfx.Delete();
            }
            m_TempGfx.Clear();
        }
        private void UpdateTempGfx()
        {
            GraphicControl gControl = GraphicControl.ActiveGraphicControl;
            // Old graphics are cleared before the null check, so they are removed even when no
            // graphic control is active.
            ClearTempGfx();
            if (gControl == null) 
            {
                return;
            }
            //
            // Draw a mark for each picked point
            //
            for (int Index = 0; Index < 3; Index++)
            {
                if (bPointsAreClicked[Index])
                {
                    // Only picked points get a marker. A value typed into a box without picking
                    // draws nothing.
                    m_TempGfx.Add(gControl.TemporaryGraphics.DrawMarker(positionControls[Index].Value, 20, 2, true, Color.Yellow));
                }
            }
            // Lines go from the first point to the second and from the first to the third. No line
            // joins the second and third points.
            if (bPointsAreClicked[0] && bPointsAreClicked[1])
            {
                m_TempGfx.Add(gControl.TemporaryGraphics.DrawLine(positionControls[0].Value, positionControls[1].Value, 1, Color.White));
            }
            if (bPointsAreClicked[0] && bPointsAreClicked[2])
            {
                m_TempGfx.Add(gControl.TemporaryGraphics.DrawLine(positionControls[0].Value, positionControls[2].Value, 2, Color.White));
            }
        }
        private void CreateFrameFromThreePoints_Load(object sender, System.EventArgs e)
        {

        }
    }
}    
