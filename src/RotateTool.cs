/*
 * Rotates the selected objects by an angle around an axis that passes through a base point entered
 * in the current reference coordinate system. The axis is either the reference's X, Y or Z
 * direction, chosen by radio button, or a user-defined line from the base point to an end point,
 * picked through the extra reference entry added in InitializeComponent. Execute records undo and
 * then rewrites each object's global matrix through GetGlobalResult. UpdateAllValues switches
 * which inputs are enabled to match the selected reference, and it runs again whenever the first
 * selected object's transform or reference changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace ValleTia.ObjectToolControls
{
    /// <summary>
    /// RotateTool
    /// </summary>
    public class RotateTool : RefCoordSysSelectionToolBase
    {
        /// <summary>
        /// RotateTool
        /// </summary>
        public RotateTool()
        {
            InitializeComponent();
            // The same handler method is passed to the matching -= in Dispose; delegates compare
            // by target and method, so that call removes this subscription.
            ProjectObject.ProjectObjectChanged += new ProjectObjectChangedEventHandler(Project_ProjectObjectChanged);
        }

        /// <summary>
        /// Dispose RotateTool and registered events
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing the handler stops project events from calling into this panel after
                // disposal.
                ProjectObject.ProjectObjectChanged -= new ProjectObjectChangedEventHandler(Project_ProjectObjectChanged);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and adds the user-defined axis entry to the reference items, so it can
        /// be chosen like any other reference system.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RotateTool));
            this.positionControlBasePos = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
            this.positionControlEndPos = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
            this.radioButtonX = new System.Windows.Forms.RadioButton();
            this.radioButtonY = new System.Windows.Forms.RadioButton();
            this.radioButtonZ = new System.Windows.Forms.RadioButton();
            this.numericTextBoxRot = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
            this.userDefAxisRefCoordSys = new ABB.Robotics.RobotStudio.Stations.Forms.UserDefAxisRefCoordSys("User defined axis");
            this.panel1 = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // referenceCombo
            // 
            resources.ApplyResources(this.referenceCombo, "referenceCombo");
            this.refCoordSys.Items.Add(this.userDefAxisRefCoordSys);
            // 
            // labelReference
            // 
            resources.ApplyResources(this.labelReference, "labelReference");
            // 
            // positionControlBasePos
            // 
            resources.ApplyResources(this.positionControlBasePos, "positionControlBasePos");
            this.positionControlBasePos.ErrorProviderControl = null;
            this.positionControlBasePos.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.None;
            this.positionControlBasePos.Name = "positionControlBasePos";
            this.positionControlBasePos.NumTextBoxes = 3;
            this.positionControlBasePos.ReadOnly = false;
            this.positionControlBasePos.RefCoordSys = this.refCoordSys;
            this.positionControlBasePos.ShowLabel = true;
            this.positionControlBasePos.VerticalLayout = false;
            // 
            // positionControlEndPos
            // 
            resources.ApplyResources(this.positionControlEndPos, "positionControlEndPos");
            this.positionControlEndPos.ErrorProviderControl = null;
            this.positionControlEndPos.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.None;
            this.positionControlEndPos.Name = "positionControlEndPos";
            this.positionControlEndPos.NumTextBoxes = 3;
            this.positionControlEndPos.ReadOnly = false;
            this.positionControlEndPos.RefCoordSys = this.refCoordSys;
            this.positionControlEndPos.ShowLabel = true;
            this.positionControlEndPos.VerticalLayout = false;
            // 
            // radioButtonX
            // 
            resources.ApplyResources(this.radioButtonX, "radioButtonX");
            this.radioButtonX.Checked = true;
            this.radioButtonX.Name = "radioButtonX";
            this.radioButtonX.TabStop = true;
            // 
            // radioButtonY
            // 
            resources.ApplyResources(this.radioButtonY, "radioButtonY");
            this.radioButtonY.Name = "radioButtonY";
            // 
            // radioButtonZ
            // 
            resources.ApplyResources(this.radioButtonZ, "radioButtonZ");
            this.radioButtonZ.Name = "radioButtonZ";
            // 
            // numericTextBoxRot
            // 
            resources.ApplyResources(this.numericTextBoxRot, "numericTextBoxRot");
            this.numericTextBoxRot.ErrorProviderControl = null;
            this.numericTextBoxRot.MaxValue = 1000000000D;
            this.numericTextBoxRot.MinValue = -1000000000D;
            this.numericTextBoxRot.Name = "numericTextBoxRot";
            this.numericTextBoxRot.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Angle;
            this.numericTextBoxRot.ReadOnly = false;
            this.numericTextBoxRot.ShowLabel = true;
            this.numericTextBoxRot.StepSize = 1D;
            this.numericTextBoxRot.UserEdited = false;
            this.numericTextBoxRot.Value = 0D;
            // 
            // userDefAxisRefCoordSys
            // 
            resources.ApplyResources(this.userDefAxisRefCoordSys, "userDefAxisRefCoordSys");
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.numericTextBoxRot);
            this.panel1.Controls.Add(this.flowLayoutPanel1);
            this.panel1.Name = "panel1";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.radioButtonX);
            this.flowLayoutPanel1.Controls.Add(this.radioButtonY);
            this.flowLayoutPanel1.Controls.Add(this.radioButtonZ);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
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
            // panel5
            // 
            resources.ApplyResources(this.panel5, "panel5");
            this.panel5.Name = "panel5";
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel5);
            this.Controls.Add(this.positionControlEndPos);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.positionControlBasePos);
            this.Controls.Add(this.panel3);
            this.Name = "RotateTool";
            this.Controls.SetChildIndex(this.labelReference, 0);
            this.Controls.SetChildIndex(this.referenceCombo, 0);
            this.Controls.SetChildIndex(this.panel3, 0);
            this.Controls.SetChildIndex(this.positionControlBasePos, 0);
            this.Controls.SetChildIndex(this.panel4, 0);
            this.Controls.SetChildIndex(this.positionControlEndPos, 0);
            this.Controls.SetChildIndex(this.panel5, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Execute
        /// </summary>
        protected override async void Execute()
        {
            // The selection and reference are read once, so the loop below works on one consistent
            // snapshot.
            Collection<object> collection = selectedObjects;
            RefCoordSys coordSys = RefCoordSysCurrent;

            // Without a selection or a reference, there is nothing to rotate and no undo step is
            // created.
            if ((collection == null) || (collection.Count == 0) || (coordSys == null))
            {
                return;
            }

            // Awaited before the loop, so the undo step exists before the first transform is
            // changed.
            await CreateUndo();

            foreach (object obj in collection)
            {
                IHasTransform iht = obj as IHasTransform;
                // Every object is rotated about the same axis and by the same angle, whatever its
                // own position.
                ApplyOrientation(iht.Transform);
            }

            if (!IsStation)
            {
                FinalizeToolUsage(collection);
            }

            // move focus to the textbox
            SetFocusInternal();
        }

        private void ApplyOrientation(Transform trf)
        {
            // The rotated matrix is written back to GlobalMatrix; the object's global pose
            // changes, not its local one.
            trf.GlobalMatrix = GetGlobalResult(trf.GlobalMatrix);
        }

        /// <summary>
        /// Set focus to the first numeric textbox
        /// </summary>
        protected override void SetFocusInternal()
        {
            // Focus goes to the first child control of the angle box, so the user can type a new
            // angle straight away.
            numericTextBoxRot.Controls[0].Focus();
        }

        /// <summary>
        /// Update the values of all controls
        /// </summary>
        protected override void UpdateAllValues()
        {           
            // if we are currently shutting down, return
            if (Controls.Count == 0)
            {
                // An empty Controls collection is treated as shutdown, so no control is touched.
                return;
            }

            // update coord sys transforms
            if (selectedObjects.Count > 0)
            {
                // Only the first selected object sets up the reference transforms, even when
                // several are selected.
                SetRefCoordSysTransforms(selectedObjects[0]);                
            }

            // In user-defined axis mode the end point defines the direction, so the end point is
            // enabled and the axis buttons are disabled; the else branch reverses this.
            if ((referenceCombo != null) && (referenceCombo.SelectedItem == userDefAxisRefCoordSys)) // We are using the user defined axis reference
            {                                
                { // Enable second position
                    positionControlEndPos.Enabled = true;
                }

                { // disable axis direction
                    radioButtonX.Enabled = false;
                    radioButtonY.Enabled = false;
                    radioButtonZ.Enabled = false;
                }

                // Change label
                this.positionControlBasePos.LabelText = ObjectToolResource.AXIS_START_POINT;                                
            }            
            else
            {
                { // Disable Second position given that we are not using the user defined axis
                    positionControlEndPos.Enabled = false;
                }
                { // Enable axis direction 
                    radioButtonX.Enabled = true;
                    radioButtonY.Enabled = true;
                    radioButtonZ.Enabled = true;
                }                

                // Change label
                this.positionControlBasePos.LabelText = ObjectToolResource.ROTATE_AROUND;                
            }
        }

        /// <summary>
        /// Update graphic objects
        /// </summary>
        protected override void UpdateTempGfx()
        {
        }
        private Matrix4 GetGlobalResult(Matrix4 objGlobalTransform)
        {
            Matrix4 result = objGlobalTransform;
            double angle = numericTextBoxRot.Value;            

            // Example: base (0,0,0) and end (0,0,100) give the axis (0,0,1), so the object turns
            // about a vertical line through the origin of the reference.
            if (referenceCombo.SelectedItem == this.userDefAxisRefCoordSys) // We are using the user defined axis reference
            {
                // Let's transform the positions
                Matrix4 initialPos = ABB.Robotics.Math.Matrix4.Identity;
                initialPos.Translation = this.positionControlBasePos.Value;
                Matrix4 initialPosGlobal = refCoordSys.Current.GetGlobalMatrixFromReference(initialPos);

                Matrix4 endPos = ABB.Robotics.Math.Matrix4.Identity;
                endPos.Translation = this.positionControlEndPos.Value;
                Matrix4 endPosGlobal = refCoordSys.Current.GetGlobalMatrixFromReference(endPos);

                // get vector
                ABB.Robotics.Math.Vector3 axis = endPosGlobal.Translation - initialPosGlobal.Translation;
                // The direction is normalized, so only the line through the two points matters and
                // not their distance.
                axis.Normalize();

                result.Rotate(initialPosGlobal.Translation, axis, angle);
            }
            else
            {
                // Let's transform the RotationCenter
                Matrix4 initialPos = ABB.Robotics.Math.Matrix4.Identity;
                initialPos.Translation = this.positionControlBasePos.Value;
                Matrix4 initialPosGlobal = refCoordSys.Current.GetGlobalMatrixFromReference(initialPos);
                // The pivot is the base point converted to global coordinates; the axis comes from
                // the checked radio button.
                result.Rotate(initialPosGlobal.Translation, GetSelectedAxis(), angle);
            }
            return result;
        }

        private Vector3 GetSelectedAxis()
        {
            Matrix3 refGlobalTransform = refCoordSys.Current.Transform.GlobalMatrix.UpperLeft;            
            // Exactly one button in the group is checked, X by default. Example: Y checked gives
            // (0,1,0), and multiplying by the reference's rotation turns it into that reference's
            // Y axis in global coordinates.
            Vector3 axis = new Vector3((radioButtonX.Checked) ? 1 : 0, (radioButtonY.Checked) ? 1 : 0, (radioButtonZ.Checked) ? 1 : 0);
            return refGlobalTransform.Multiply(axis);
        }

        /// <summary>
        /// Validates that the indata to the tool is proper.
        /// </summary>
        protected override bool ValidateToolControl()
        {
            // An angle whose magnitude is at most 1e-8, such as the initial 0, counts as invalid
            // input.
            return Math.Abs(this.numericTextBoxRot.Value) > 1.0e-8;
        }

        private PositionControl positionControlBasePos;
        private PositionControl positionControlEndPos;
        private RadioButton radioButtonX;
        private RadioButton radioButtonY;
        private RadioButton radioButtonZ;
        private NumericTextBox numericTextBoxRot;
        private UserDefAxisRefCoordSys userDefAxisRefCoordSys;

        private void Project_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            // Events can still arrive after disposal, and they are ignored then.
            if (IsDisposed)
            {
                return;
            }

            // Only changes to the first selected object refresh the panel.
            if (selectedObjects.Count == 0 || e.ChangedObject != selectedObjects[0])
            {
                return;
            }
            
            // Only transform and reference changes refresh the panel; all other change types are
            // ignored.
            switch (e.ChangeType)
            {
                case ProjectObjectChangeType.TransformChange:
                case ProjectObjectChangeType.RefCoordSysChange:
                    UpdateAllValues();
                    break;
                default:
                    break;
            }
        }

        private Panel panel1;
        private Panel panel3;
        private Panel panel4;
        private Panel panel5;
        private FlowLayoutPanel flowLayoutPanel1;
    }
}
