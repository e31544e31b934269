/*
 * Moves every selected object to one absolute pose, entered as a position and Euler ZYX angles in
 * the chosen reference coordinate system. UpdateAllValues loads the first selected object's pose
 * into the inputs and keeps it as the initial values. ValidateToolControl reports valid input only
 * once either value differs from those initial values. While values are edited, UpdateTempGfx
 * previews the target: a yellow line from the current position, a red circle at the target, and
 * the parts drawn at the target pose. After the position control raises Pick, the next graphic
 * pick of a frame, target, work object or tool data copies that item's orientation into the
 * orientation input. A read-only distance box is shown only for the refFrameCoordSys reference
 * with exactly one object selected.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace ValleTia.ObjectToolControls
{
    /// <summary>
    /// SetPositionTool
    /// </summary>
    public class SetPositionTool : RefCoordSysSelectionToolBase
    {
        /// <summary>
        /// SetPositionTool
        /// </summary>
        public SetPositionTool()
        {
            InitializeComponent();
            // Both subscriptions are removed again in Dispose with the same handler methods.
            ProjectObject.ProjectObjectChanged += new ProjectObjectChangedEventHandler(Project_ProjectObjectChanged);
            GraphicPicker.GraphicPick += new GraphicPickEventHandler(GraphicPicker_GraphicPick);
        }

        /// <summary>
        /// Dispose SetPositionTool and registered events
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Both handlers are removed, so pick and project events no longer reach this
                // disposed panel.
                GraphicPicker.GraphicPick -= new GraphicPickEventHandler(GraphicPicker_GraphicPick);
                ProjectObject.ProjectObjectChanged -= new ProjectObjectChangedEventHandler(Project_ProjectObjectChanged);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Execute
        /// </summary>
        protected override async void Execute()
        {
            Collection<object> collection = selectedObjects;
            RefCoordSys coordSys = RefCoordSysCurrent;

            // With no selection or no reference, the method returns before any undo step is
            // created.
            if ((collection == null) || (collection.Count == 0) || (coordSys == null))
                return;

            // The undo step is created before any transform changes.
            await CreateUndo();

            for (int i = 0; i < collection.Count; i++)
            {
                IHasTransform iht = collection[i] as IHasTransform;
                // Every object gets the same global matrix, so several selected objects all end up
                // at the identical pose.
                ApplyPosition(iht.Transform);
            }

            if (!IsStation)
            {
                FinalizeToolUsage(collection);
            }
        }

        /// <summary>
        /// UpdateTempGfx
        /// </summary>
        protected override void UpdateTempGfx()
        {
            // The previous preview is removed first, so repeated value changes never stack up
            // graphics.
            ClearTempGfx();

            if (selectedObjects.Count == 0)
                return;

            //GRAPHIC TEMP OBJECTS
            GraphicControl activeControl = GraphicControl.ActiveGraphicControl;

            if (activeControl == null)
                return;

            // Only the first selected object is previewed.
            Object obj = selectedObjects[0];
            IHasTransform iht = obj as IHasTransform;
            if (iht == null)
                return;

            ABB.Robotics.Math.Vector3 newPos = positionControl.Value;
            ABB.Robotics.Math.Matrix4 m4Object = iht.Transform.GlobalMatrix;

            ABB.Robotics.Math.Matrix4 m4Local = new ABB.Robotics.Math.Matrix4(newPos, orientationControl.Value);
            // The pose typed relative to the reference is converted to global coordinates, the
            // same way GetGlobalResult does it.
            ABB.Robotics.Math.Matrix4 m4Result = refCoordSys.Current.GetGlobalMatrixFromReference(m4Local);
            ABB.Robotics.Math.Vector3 newPosGlobal = m4Result.Translation;

            temporaryGfx.Add(activeControl.TemporaryGraphics.DrawLine(m4Object.Translation, newPosGlobal, 2, System.Drawing.Color.Yellow));

            ABB.Robotics.Math.Vector3 v = newPosGlobal - m4Object.Translation;
            // The circle radius is 20% of the move distance, with a minimum of 0.1. Example: a
            // distance of 2 gives 0.4, while 0.3 gives 0.06, which is raised to 0.1.
            double radius = v.Length() * 0.2;
            if (radius < 0.1)
            {
                radius = 0.1;
            }
            temporaryGfx.Add(
                activeControl.TemporaryGraphics.DrawCircle(
                    m4Result,
                    radius, 2, Color.Red));

            if (obj is GraphicComponent)
            {
                // Only graphic components get a shape preview at the target pose; other objects
                // show just the line and the circle.
                AddGraphicComponentPreview(obj as GraphicComponent, m4Result);
            }
        }

        /// <summary>
        /// Walks the component tree recursively. A Part is drawn at mat with the value 0.333 passed
        /// to DrawPart. Children of a Mechanism or a group are drawn at the parent matrix
        /// multiplied by their own local matrix, so they keep their offset from the parent. Any
        /// other type draws nothing.
        /// </summary>
        private void AddGraphicComponentPreview(GraphicComponent comp, Matrix4 mat)
        {
            if (comp is Part)
            {
                GraphicControl activeControl = GraphicControl.ActiveGraphicControl;
                temporaryGfx.Add(activeControl.TemporaryGraphics.DrawPart(mat, (Part)comp, 0.333));
            }
            else if (comp is Mechanism)
            {
                foreach (GraphicComponent childComp in ((Mechanism)comp).GraphicComponents)
                {
                    AddGraphicComponentPreview(childComp, mat * childComp.Transform.Matrix);
                }
            }
            else if (comp is GraphicComponentGroup)
            {
                foreach (GraphicComponent childComp in ((GraphicComponentGroup)comp).GraphicComponents)
                {
                    AddGraphicComponentPreview(childComp, mat * childComp.Transform.Matrix);
                }
            }
        }


        /// <summary>
        /// Validates that the indata to the tool is proper.
        /// </summary>
        protected override bool ValidateToolControl()
        {
            // check if position or orientation data has been modified
            if (initPosition.Distance(positionControl.Value) > 1E-10)
            {
                // A position change larger than 1e-10 is enough to allow execution.
                return true;
            }
            if (initOrientation.Distance(orientationControl.Value) > 1E-10)
            {
                return true;
            }
            
            // When both values still equal those read by UpdateAllValues, the input is reported as
            // invalid.
            return false;
        }

        /// <summary>
        /// Shows the first selected object's pose in the current reference; these are the initial
        /// values ValidateToolControl compares with.
        /// </summary>
        protected override void UpdateAllValues()
        {
            IHasTransform iht = selectedObjects.Count > 0 ? selectedObjects[0] as IHasTransform : null;
            if (iht == null)
                return;

            // The pose is expressed in the current reference, so changing the reference reloads
            // different numbers for the same object.
            Matrix4 m4Ref = refCoordSys.Current.GetMatrixInReference(iht.Transform);
            initPosition = m4Ref.Translation;
            initOrientation = m4Ref.EulerZYX;
            positionControl.Value = initPosition;
            orientationControl.Value = initOrientation;
        }

        private void ApplyPosition(Transform trf)
        {            
            // The object's current transform is ignored; only the values entered in the panel
            // decide the result.
            trf.GlobalMatrix = GetGlobalResult();            
        }

        private Matrix4 GetGlobalResult()
        {
            // Create a new matrix based on the input from the tool
            Matrix4 localMatrix = Matrix4.Identity;
            localMatrix.Translation = this.positionControl.Value;
            // The orientation input is interpreted as Euler ZYX angles, the same convention
            // UpdateAllValues reads back.
            localMatrix.EulerZYX = this.orientationControl.Value;

            // adjust orientation and local position
            return refCoordSys.Current.GetGlobalMatrixFromReference(localMatrix);
        }

        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetPositionTool));
            this.positionControl = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
            this.orientationControl = new ABB.Robotics.RobotStudio.Stations.Forms.OrientationControl();
            this.distanceControl = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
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
            // positionControl
            // 
            resources.ApplyResources(this.positionControl, "positionControl");
            this.positionControl.ErrorProviderControl = null;
            this.positionControl.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.positionControl.Name = "positionControl";
            this.positionControl.NumTextBoxes = 3;
            this.positionControl.ReadOnly = false;
            this.positionControl.RefCoordSys = this.refCoordSys;
            this.positionControl.ShowLabel = true;
            this.positionControl.VerticalLayout = false;
            this.positionControl.Pick += new EventHandler(positionControl_Pick);
            this.positionControl.ValueChanged += new System.EventHandler(this.positionControl_ValueChanged);
            // 
            // orientationControl
            // 
            resources.ApplyResources(this.orientationControl, "orientationControl");
            this.orientationControl.EnableModeChange = true;
            this.orientationControl.ErrorProviderControl = null;
            this.orientationControl.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Angle;
            this.orientationControl.Name = "orientationControl";
            this.orientationControl.NumTextBoxes = 3;
            this.orientationControl.QuaternionMode = false;
            this.orientationControl.ReadOnly = false;
            this.orientationControl.ShowLabel = true;
            this.orientationControl.VerticalLayout = false;
            this.orientationControl.ValueChanged += new System.EventHandler(this.orientationControl_ValueChanged);
            // 
            // distanceControl
            // 
            resources.ApplyResources(this.distanceControl, "distanceControl");
            this.distanceControl.ErrorProviderControl = null;
            this.distanceControl.MaxValue = 1000000000D;
            this.distanceControl.MinValue = -1000000000D;
            this.distanceControl.Name = "distanceControl";
            this.distanceControl.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.distanceControl.ReadOnly = true;
            this.distanceControl.ShowLabel = true;
            this.distanceControl.StepSize = 1D;
            this.distanceControl.UserEdited = false;
            this.distanceControl.Value = 0D;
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
            // SetPositionTool
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.distanceControl);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.orientationControl);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.positionControl);
            this.Controls.Add(this.panel1);
            this.Name = "SetPositionTool";
            this.Controls.SetChildIndex(this.labelReference, 0);
            this.Controls.SetChildIndex(this.referenceCombo, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.positionControl, 0);
            this.Controls.SetChildIndex(this.panel2, 0);
            this.Controls.SetChildIndex(this.orientationControl, 0);
            this.Controls.SetChildIndex(this.panel3, 0);
            this.Controls.SetChildIndex(this.distanceControl, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region variables
        // initial values used in ValidateTool
        private Vector3 initPosition;
        private Vector3 initOrientation;

        private PositionControl positionControl;
        private OrientationControl orientationControl;
        private NumericTextBox distanceControl;
        private bool positionPicked;
        #endregion // variables

        private Panel panel1;
        private Panel panel2;
        private Panel panel3;

        private void GraphicPicker_GraphicPick(object sender, ABB.Robotics.RobotStudio.Stations.Forms.GraphicPickEventArgs e)
        {
            // Positionpick is not active, return
            if (!positionPicked)
                return;

            // position picking not active
            positionPicked = false;

            // Only frames, targets, work objects and tool data supply a transform. For any other
            // pick, trf stays null and nothing changes except the reset flag, so picking is
            // one-shot.
            Transform trf = null;
            if (e.PickedObject is Frame || e.PickedObject is RsTarget)
            {
                trf = ((IHasTransform)e.PickedObject).Transform;
            }
            else if (e.PickedObject is RsWorkObject)
            {
                trf = ((RsWorkObject)e.PickedObject).ObjectFrame;
            }
            else if (e.PickedObject is RsToolData)
            {
                trf = ((RsToolData)e.PickedObject).Frame;
            }

            if (trf != null)
            {
                // Only the orientation of the picked item is taken, expressed in the current
                // reference; this handler leaves the position input untouched.
                Matrix4 m4pp = refCoordSys.Current.GetMatrixInReference(trf);
                orientationControl.Value = m4pp.EulerZYX;
                UpdateTempGfx();
                Logger.AddMessage(new LogMessage(
                    string.Format(ObjectToolResource.ORIENTATION_OF_USED, e.PickedObject.Name), LogMessageSeverity.Information));
            }
        }

        private void positionControl_Pick(object sender, EventArgs e)
        {
            positionPicked = true;
        }

        private void UpdateDistance()
        {
            // The distance is shown only for the refFrameCoordSys reference with exactly one
            // selected object.
            bool doShow = refCoordSys.Current == refFrameCoordSys && selectedObjects.Count == 1;

            // The XOR is true only when visibility must change. The panel then grows or shrinks by
            // the box's height. Example: the box is hidden and doShow is true, so the height grows
            // by the box height and the box becomes visible.
            if (doShow ^ distanceControl.Visible)
            {
                Size = new Size(Size.Width, Size.Height + distanceControl.Size.Height * (doShow ? 1 : -1));
                distanceControl.Visible = !distanceControl.Visible;
            }

            if (distanceControl.Visible)
            {
                // The distance is the length of the entered position vector, which is its distance
                // from the reference origin.
                distanceControl.Value = positionControl.Value.Length();
            }
        }

        private void positionControl_ValueChanged(object sender, EventArgs e)
        {
            // A position change refreshes the preview and then the distance box.
            UpdateTempGfx();
            UpdateDistance();
        }

        private void orientationControl_ValueChanged(object sender, EventArgs e)
        {
            // An orientation change only affects the preview, so the distance box is not updated.
            UpdateTempGfx();
        }

        private void Project_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            // Events that arrive after disposal are ignored.
            if (IsDisposed)
            {
                return;
            }

            // Only changes to the first selected object refresh the panel.
            if (selectedObjects.Count == 0 || e.ChangedObject != selectedObjects[0])
            {
                return;
            }

            // Only transform and reference changes reload the inputs, and a reload also resets the
            // initial values that ValidateToolControl compares with.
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
    }
}
