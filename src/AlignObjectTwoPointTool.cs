/*
 * Translates each selected mechanism or conveyor using four points that the user enters in the
 * chosen reference coordinate system: two on the moving side and two reference points. Execute
 * turns the points into world coordinates. It takes a scale factor from the two pairs'
 * separations, measured either as full 3D distance or along one checked axis, and shifts each
 * object's translation by the offset from the first reference point to the first moving point,
 * times that factor. Each control's ValueChanged marks its point in pointsAreChanged, so
 * UpdateTempGfx draws only the points that have been set. ValidateToolControl rejects an empty
 * axis choice and coinciding points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.Controller;

namespace ValleTia.ObjectToolControls
{
	public class AlignObjectTwoPointTool : RefCoordSysSelectionToolBase
	{
		#region Component Designer generated code

		private PositionControl positionControl1;
		private PositionControl positionControl2;
		private CheckBox checkBoxX;
		private CheckBox checkBoxY;
		private CheckBox checkBoxZ;
		private Panel panel1;
		private PositionControl positionControl3;
		private PositionControl positionControl4;
		private Panel panel2;
		private Panel panel3;
		private Panel panel4;
		private FlowLayoutPanel flowLayoutPanel1;
		private Label label1;

		#endregion

		/// <summary>
		/// One flag per position control, in order 1 to 4. A flag is set when that control raises
		/// ValueChanged, and it decides what UpdateTempGfx draws.
		/// </summary>
		bool [] pointsAreChanged = new bool[4];
		/// <summary>
		/// Holds the four position controls in the same index order as pointsAreChanged.
		/// </summary>
		PositionControl[] positionControls = new PositionControl[4];
		
		public AlignObjectTwoPointTool()
		{
			InitializeComponent();
			positionControls[0] = positionControl1;
			positionControls[1] = positionControl2;
			positionControls[2] = positionControl3;
			positionControls[3] = positionControl4;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		
		#region ToolControlBase implementation

		protected override async void Execute()
		{
			Vector3 refPos1 = new Vector3();
			Vector3 refPos2 = new Vector3();
			double factor = 1.0;
			// Apply button clicked
			Matrix4 refMat = refCoordSys.Current.Transform.GlobalMatrix;
			// The control values are in the reference coordinate system, so they are mapped to
			// world coordinates before any distance is taken.
			Vector3 movePos1 = refMat.MultiplyPoint(positionControl1.Value);
			Vector3 movePos2 = refMat.MultiplyPoint(positionControl2.Value);
			if (checkBoxX.Checked && checkBoxY.Checked && checkBoxZ.Checked)
			{
				refPos1 = refMat.MultiplyPoint(positionControl3.Value);
				refPos2 = refMat.MultiplyPoint(positionControl4.Value);
				// With all three axes checked, the factor is the ratio of the two pairs' full
				// distances. For example, points 1 and 2 lying 200 apart and points 3 and 4 lying
				// 100 apart give a factor of 2.
				factor = (movePos1 - movePos2).Length() / (refPos1 - refPos2).Length();
			}
			else			
			{
				refPos1 = refMat.MultiplyPoint(positionControl3.Value);
				refPos2 = refMat.MultiplyPoint(positionControl4.Value);
				// Projection
				Vector3 normal = new Vector3();
				// These checks run in order, so when two boxes are checked the later one wins: Z
				// over Y, and Y over X.
				if (checkBoxX.Checked)
					normal = refMat.GetAxisVector(Axis.X);
				if (checkBoxY.Checked)
					normal = refMat.GetAxisVector(Axis.Y);
				if (checkBoxZ.Checked)
					normal = refMat.GetAxisVector(Axis.Z);

				// Ratio of the two pairs' separations measured only along the chosen axis of the
				// reference frame.
				factor = (movePos1-movePos2).Dot(normal) / (refPos1 - refPos2).Dot(normal);

				factor *= (refPos2 - refPos1).Length()/(refPos2 - refPos1).Length(); //Correct the factor
            }
			// Only Mechanism and Conveyor entries of the selection are moved; any other selected
			// item is passed over.
			IEnumerator enu = ((object[])base.Selection).GetEnumerator();
			Matrix4 newMat;
			while (enu.MoveNext())
			{
				Mechanism movingObject = enu.Current as Mechanism;
				if (movingObject != null)
				{
					newMat = movingObject.Transform.GlobalMatrix;
					// Only the translation changes, so the object's rotation is kept.
					newMat.Translation = newMat.Translation + (movePos1 - refPos1)*factor;
                    // If TaskFrameServices does not handle the move, the world matrix is set
                    // directly.
                    if (!(await TaskFrameServices.TryMoveMechanismAsync(movingObject, newMat)))
                    {
                        movingObject.Transform.GlobalMatrix = newMat;
                    }
                    // Skips the conveyor check for an item that was already handled as a
                    // mechanism.
                    continue;
				}

				Conveyor movingConveyor = enu.Current as Conveyor;
				if (movingConveyor != null)
				{
					newMat = movingConveyor.Transform.GlobalMatrix;
					newMat.Translation = newMat.Translation + (movePos1 - refPos1)*factor;
                    if (!(await TaskFrameServices.TryMoveConveyorAsync(movingConveyor, newMat)))
                    {
                        movingConveyor.Transform.GlobalMatrix = newMat;
                    }
                }
			}
		}

		protected override void UpdateTempGfx()
		{
			ClearTempGfx();

			// Temporary graphics are drawn through the active graphic control, not the station.
			GraphicControl control = GraphicControl.ActiveGraphicControl;

			// Can't draw temporary graphics, no valid graphic control
			if (control == null)
				return;

			Vector3 pos1 = new Vector3();
			if (pointsAreChanged[0])
			{
				pos1 = refCoordSys.Current.Transform.GlobalMatrix.MultiplyPoint(positionControl1.Value);
				temporaryGfx.Add(control.TemporaryGraphics.DrawMarker(pos1, 20, 4, true, Color.Yellow));
				// Only the first two points get text labels; the third and fourth are bare
				// markers.
				temporaryGfx.Add(control.TemporaryGraphics.DrawText(pos1, ObjectToolResource.ALIGN_OBJECT_GFX_TEXT_FROM));
			}

			Vector3 pos2 = new Vector3();
			if (pointsAreChanged[1])
			{
				pos2 = refCoordSys.Current.Transform.GlobalMatrix.MultiplyPoint(positionControl2.Value);
				temporaryGfx.Add(control.TemporaryGraphics.DrawMarker(pos2, 20, 4, true, Color.Yellow));
				temporaryGfx.Add(control.TemporaryGraphics.DrawText(pos2, ObjectToolResource.ALIGN_OBJECT_GFX_TEXT_TO));
			}

			Vector3 pos3 = new Vector3();
			if (pointsAreChanged[2])
			{
				pos3 = refCoordSys.Current.Transform.GlobalMatrix.MultiplyPoint(positionControl3.Value);
				temporaryGfx.Add(control.TemporaryGraphics.DrawMarker(pos3, 20, 4, true, Color.Yellow));
			}

			Vector3 pos4 = new Vector3();
			if (pointsAreChanged[3])
			{
				pos4 = refCoordSys.Current.Transform.GlobalMatrix.MultiplyPoint(positionControl4.Value);
				temporaryGfx.Add(control.TemporaryGraphics.DrawMarker(pos4, 20, 4, true, Color.Yellow));
			}

			if (pointsAreChanged[0] && pointsAreChanged[1])
			{
				// Red joins points 1 and 2, green joins points 3 and 4, and the white lines join
				// each point to its counterpart in the other pair.
				temporaryGfx.Add(control.TemporaryGraphics.DrawLine(pos1, pos2, 1, Color.Red));
			}
			if (pointsAreChanged[2] && pointsAreChanged[3])
			{
				temporaryGfx.Add(control.TemporaryGraphics.DrawLine(pos3, pos4, 1, Color.Green));
			}

			if (pointsAreChanged[0] && pointsAreChanged[2])
			{
				temporaryGfx.Add(control.TemporaryGraphics.DrawLine(pos1, pos3, 2, Color.White));
			}
			if (pointsAreChanged[1] && pointsAreChanged[3])
			{
				temporaryGfx.Add(control.TemporaryGraphics.DrawLine(pos2, pos4, 2, Color.White));
			}
		}

		protected override bool ValidateToolControl()
		{
			// With no axis checked there is nothing to scale by, so Execute must not run.
			if (!(checkBoxX.Checked || checkBoxY.Checked || checkBoxZ.Checked))
				return false;

			Vector3 movePos1 = positionControl1.Value;
			Vector3 movePos2 = positionControl2.Value;
			Vector3 refPos1 = positionControl3.Value;
			Vector3 refPos2 = positionControl4.Value;
			// These comparisons use the raw control values, so they compare points in reference
			// coordinates.
			if (movePos1.AlmostEquals(refPos1))
				return false;
			if (movePos2.AlmostEquals(refPos2))
				return false;
			// The third and fourth points give the divisor in Execute, so they must differ too.
			if (refPos1.AlmostEquals(refPos2))
				return false;
			return true;
		}

		#endregion 

		#region Visual Studio Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlignObjectTwoPointTool));
			this.positionControl1 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
			this.positionControl2 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
			this.positionControl3 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
			this.positionControl4 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
			this.checkBoxX = new System.Windows.Forms.CheckBox();
			this.checkBoxY = new System.Windows.Forms.CheckBox();
			this.checkBoxZ = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.panel4 = new System.Windows.Forms.Panel();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// referenceCombo
			// 
			resources.ApplyResources(this.referenceCombo, "referenceCombo");
			// 
			// labelReference
			// 
			resources.ApplyResources(this.labelReference, "labelReference");
			// 
			// positionControl1
			// 
			resources.ApplyResources(this.positionControl1, "positionControl1");
			this.positionControl1.ErrorProviderControl = null;
			this.positionControl1.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
			this.positionControl1.Name = "positionControl1";
			this.positionControl1.NumTextBoxes = 3;
			this.positionControl1.ReadOnly = false;
			this.positionControl1.RefCoordSys = this.refCoordSys;
			this.positionControl1.ShowLabel = true;
			this.positionControl1.VerticalLayout = false;
			this.positionControl1.Pick += new System.EventHandler(this.positionControls_Pick);
			this.positionControl1.ValueChanged += new System.EventHandler(this.positionControls_ValueChanged);
			// 
			// positionControl2
			// 
			resources.ApplyResources(this.positionControl2, "positionControl2");
			this.positionControl2.ErrorProviderControl = null;
			this.positionControl2.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
			this.positionControl2.Name = "positionControl2";
			this.positionControl2.NumTextBoxes = 3;
			this.positionControl2.ReadOnly = false;
			this.positionControl2.RefCoordSys = this.refCoordSys;
			this.positionControl2.ShowLabel = true;
			this.positionControl2.VerticalLayout = false;
			this.positionControl2.Pick += new System.EventHandler(this.positionControls_Pick);
			this.positionControl2.ValueChanged += new System.EventHandler(this.positionControls_ValueChanged);
			// 
			// positionControl3
			// 
			resources.ApplyResources(this.positionControl3, "positionControl3");
			this.positionControl3.ErrorProviderControl = null;
			this.positionControl3.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
			this.positionControl3.Name = "positionControl3";
			this.positionControl3.NumTextBoxes = 3;
			this.positionControl3.ReadOnly = false;
			this.positionControl3.RefCoordSys = this.refCoordSys;
			this.positionControl3.ShowLabel = true;
			this.positionControl3.VerticalLayout = false;
			this.positionControl3.Pick += new System.EventHandler(this.positionControls_Pick);
			this.positionControl3.ValueChanged += new System.EventHandler(this.positionControls_ValueChanged);
			// 
			// positionControl4
			// 
			resources.ApplyResources(this.positionControl4, "positionControl4");
			this.positionControl4.ErrorProviderControl = null;
			this.positionControl4.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
			this.positionControl4.Name = "positionControl4";
			this.positionControl4.NumTextBoxes = 3;
			this.positionControl4.ReadOnly = false;
			this.positionControl4.RefCoordSys = this.refCoordSys;
			this.positionControl4.ShowLabel = true;
			this.positionControl4.VerticalLayout = false;
			this.positionControl4.ValueChanged += new System.EventHandler(this.positionControls_ValueChanged);
			// 
			// checkBoxX
			// 
			resources.ApplyResources(this.checkBoxX, "checkBoxX");
			this.checkBoxX.Checked = true;
			this.checkBoxX.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxX.Name = "checkBoxX";
			// 
			// checkBoxY
			// 
			resources.ApplyResources(this.checkBoxY, "checkBoxY");
			this.checkBoxY.Checked = true;
			this.checkBoxY.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxY.Name = "checkBoxY";
			// 
			// checkBoxZ
			// 
			resources.ApplyResources(this.checkBoxZ, "checkBoxZ");
			this.checkBoxZ.Checked = true;
			this.checkBoxZ.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxZ.Name = "checkBoxZ";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// panel2
			// 
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";
			// 
			// panel3
			// 
			resources.ApplyResources(this.panel3, "panel3");
			this.panel3.Name = "panel3";
			// 
			// panel4
			// 
			resources.ApplyResources(this.panel4, "panel4");
			this.panel4.Name = "panel4";
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Controls.Add(this.checkBoxX);
			this.flowLayoutPanel1.Controls.Add(this.checkBoxY);
			this.flowLayoutPanel1.Controls.Add(this.checkBoxZ);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// AlignObjectTwoPointTool
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.flowLayoutPanel1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.positionControl4);
			this.Controls.Add(this.panel4);
			this.Controls.Add(this.positionControl3);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.positionControl2);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.positionControl1);
			this.Controls.Add(this.panel1);
			this.Name = "AlignObjectTwoPointTool";
			this.Controls.SetChildIndex(this.labelReference, 0);
			this.Controls.SetChildIndex(this.referenceCombo, 0);
			this.Controls.SetChildIndex(this.panel1, 0);
			this.Controls.SetChildIndex(this.positionControl1, 0);
			this.Controls.SetChildIndex(this.panel2, 0);
			this.Controls.SetChildIndex(this.positionControl2, 0);
			this.Controls.SetChildIndex(this.panel3, 0);
			this.Controls.SetChildIndex(this.positionControl3, 0);
			this.Controls.SetChildIndex(this.panel4, 0);
			this.Controls.SetChildIndex(this.positionControl4, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.flowLayoutPanel1, 0);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private void positionControls_Pick(object sender, EventArgs e)
		{
			if (!(sender is PositionControl))
				return;
			// After a point is picked, focus moves to the next tab-stop control and wraps around,
			// so successive picks fill the fields in turn.
			SelectNextControl( (Control)sender, true, true, true, true);
		}

		private void positionControls_ValueChanged(object sender, EventArgs e)
		{
			// Maps the sender to its index in pointsAreChanged; an unrecognised sender marks
			// nothing but still triggers a redraw.
			if (sender == this.positionControl1)
			{
				pointsAreChanged[0] = true;
			}
			else if (sender == this.positionControl2)
			{
				pointsAreChanged[1] = true;
			}
			else if (sender == this.positionControl3)
			{
				pointsAreChanged[2] = true;
			}
			else if (sender == this.positionControl4)
			{
				pointsAreChanged[3] = true;
			}

			UpdateTempGfx();
		}
	}
}
