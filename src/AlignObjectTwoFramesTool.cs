/*
 * Moves every selected object that has a transform so that its pose relative to a FROM frame
 * becomes the same pose relative to a TO frame. Two selection pickers supply the FROM and TO
 * objects. GetObjectTransform turns any picked or selected object into the transform it moves or
 * measures, and a null result makes validation fail or skips the object. Changing either picker
 * redraws a preview of the old and new poses, and the graphics are kept in _tmpGfx. Apply repeats
 * the same matrix math and offers each object to TaskFrameServices as a mechanism, then as a
 * conveyor; if neither call handles it, the code writes the object's global matrix directly.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.Environment;
using ValleTia.Controller;
using ValleTia.StationLogic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ValleTia.ObjectToolControls
{
    /// <summary>
    /// Tool dialog for aligning objects with two reference frames
    /// </summary>
    public partial class AlignObjectTwoFramesTool : ToolControlBase
    {
        /// <summary>
        /// Owns every graphic UpdatePreview draws until ClearPreview deletes them, so old previews
        /// do not pile up in the station view.
        /// </summary>
        List<TemporaryGraphic> _tmpGfx = new List<TemporaryGraphic>();

        /// <summary>
        /// Default construction
        /// </summary>
        public AlignObjectTwoFramesTool()
        {
            InitializeComponent();

            // FROM object - any frame object
            Station oStation = Station.ActiveStation;
            // Both pickers accept the same four types, and the drop-down lists are limited to the
            // active station.
            objectSelectionControl1.AddValidType(typeof(Frame));
            objectSelectionControl1.AddValidType(typeof(RsTarget));
            objectSelectionControl1.AddValidType(typeof(RsWorkObject));
            objectSelectionControl1.AddValidType(typeof(RsToolData));
            objectSelectionControl1.AddDropDownScope(oStation);

            // TO object - any frame object
            objectSelectionControl2.AddValidType(typeof(Frame));
            objectSelectionControl2.AddValidType(typeof(RsTarget));
            objectSelectionControl2.AddValidType(typeof(RsWorkObject));
            objectSelectionControl2.AddValidType(typeof(RsToolData));
            objectSelectionControl2.AddDropDownScope(oStation);
        }

        protected override bool ValidateToolControl()
        {
            // Apply dereferences both resolved transforms, so both pickers must resolve to a
            // non-null transform before the tool counts as valid.
            return GetObjectTransform(objectSelectionControl1.SelectedObject) != null &&
                GetObjectTransform(objectSelectionControl2.SelectedObject) != null;
        }

        #region event handlers

        private void objectSelectionControl1_SelectedObjectChanged(object sender, EventArgs e)
        {
            UpdatePreview();
        }

        private void objectSelectionControl2_SelectedObjectChanged(object sender, EventArgs e)
        {
            UpdatePreview();
        }

        private void AlignObjectTwoFramesTool_Activate(object sender, EventArgs e)
        {
            // Activate pick-to-select
            SelectionModeHelper.SetSelectionMode(SelectionModes.Targets);
        }

        private void AlignObjectTwoFramesTool_Deactivate(object sender, EventArgs e)
        {
            // Removes the preview graphics when the tool loses focus, so they do not stay in the
            // view.
            ClearPreview();
        }

        private void AlignObjectTwoFramesTool_Clear(object sender, EventArgs e)
        {
            // The preview is deleted before the pickers are emptied, so no graphics are left tied
            // to the old frames.
            ClearPreview();
            objectSelectionControl1.SelectedObject = null;
            objectSelectionControl2.SelectedObject = null;
        }

        private async void AlignObjectTwoFramesTool_Apply(object sender, EventArgs e)
        {
            try
            {
                // The inverse of the FROM frame turns each selected object's world pose into a
                // pose relative to FROM.
                Matrix4 fromInv = GetObjectTransform(objectSelectionControl1.SelectedObject).GlobalMatrix.Inverse();
                Matrix4 to = GetObjectTransform(objectSelectionControl2.SelectedObject).GlobalMatrix;

                int nCounter = 0;

                foreach (object from in (object[])Selection)
                {
                    // check if the from object has a transform object and is movable
                    Transform oTrans = GetObjectTransform(from);
                    if (oTrans != null)
                    {
                        Matrix4 fromMat = oTrans.GlobalMatrix;

                        // relMat is the object's pose in FROM coordinates, and to * relMat puts
                        // that same relative pose onto TO. Without rotation, a FROM frame at
                        // (1,0,0), an object at (1,2,0) and a TO frame at (5,0,0) give relMat
                        // (0,2,0) and newMat (5,2,0).
                        Matrix4 relMat = fromInv * fromMat;

                        Matrix4 newMat = to * relMat;

                        // With ||, the conveyor call runs only when the mechanism call returns
                        // false. The direct matrix write below is the fallback when neither call
                        // handles the object.
                        if ((await TaskFrameServices.TryMoveMechanismAsync(from as Mechanism, newMat)) ||
                            (await TaskFrameServices.TryMoveConveyorAsync(from as Conveyor, newMat)))
                        {
                            // Do nothing. The movement was handled in the called methods.
                        }
                        else
                        {
                            oTrans.GlobalMatrix = newMat;
                        }
                        // Counts each object that has a transform, whichever path moved it, and
                        // the log message reports this count.
                        nCounter++;
                    }
                }

                // log message
                if (nCounter > 0)
                    Logger.AddMessage(new LogMessage(String.Format(ObjectToolResource.OBJECT_PLACED, nCounter)));

                // update the graphics
                UpdatePreview();
            }
            catch (Exception ex)
            {
                // Any exception thrown during Apply, including from the awaited moves, is logged
                // here.
                ApplicationLogger.LogException(ex);
            }
        }

        #endregion // event handlers

        #region helper methods

        private void UpdatePreview()
        {
            // Clears first, so an early return below leaves no preview at all instead of a stale
            // one.
            ClearPreview();

            Station station  = Station.ActiveStation;
            Transform oFromTrans = GetObjectTransform(objectSelectionControl1.SelectedObject);
            Transform oToTrans = GetObjectTransform(objectSelectionControl2.SelectedObject);

            if (oFromTrans == null || oToTrans == null)
                return;

            Matrix4 fromInv = oFromTrans.GlobalMatrix.Inverse();

            foreach (object from in (object[])Selection)
            {
                // check if the from object has a transform object and is movable
                Transform oTrans = GetObjectTransform(from);
                if (oTrans != null)
                {
                    Matrix4 fromMat = oTrans.GlobalMatrix;

                    // Same math as Apply, so the preview shows exactly where Apply will place each
                    // object.
                    Matrix4 relMat = fromInv * fromMat;
                    Matrix4 newMat = oToTrans.GlobalMatrix * relMat;

                    // A red circle marks the current pose and a second red circle marks the
                    // computed pose.
                    _tmpGfx.Add(station.TemporaryGraphics.DrawCircle(fromMat, 0.1, 2, Color.Red));
                    _tmpGfx.Add(station.TemporaryGraphics.DrawCircle(newMat, 0.1, 2, Color.Red));

                    // The arrow points from the current position to the computed new one.
                    _tmpGfx.Add(station.TemporaryGraphics.DrawArrow(fromMat.Translation, newMat.Translation, 0.01, 2, Color.Yellow));
                }
            }
        }

        private void ClearPreview()
        {
            foreach (TemporaryGraphic g in _tmpGfx)
            {
                // Deletes each graphic from the view, and the list is emptied afterwards so
                // nothing is deleted twice.
                g.Delete();
            }

            _tmpGfx.Clear();
        }

        /// <summary>
        /// The transform that placing moves or measures: a work object's object frame, a tool
        /// data's frame, or the object's own transform; null for anything else.
        /// </summary>
        private Transform GetObjectTransform(object obj)
        {
            // Work objects and tool data are checked before the general interface, so they resolve
            // to their object frame or tool frame.
            if (obj is RsWorkObject)
                return ((RsWorkObject)obj).ObjectFrame;
            if (obj is RsToolData)
                return ((RsToolData)obj).Frame;
            // Returns null for anything that does not implement IHasTransform, and for a null obj.
            return (obj as IHasTransform)?.Transform;
        }

        #endregion // helper methods

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlignObjectTwoFramesTool));
            this.objectSelectionControl1 = new ABB.Robotics.RobotStudio.Stations.Forms.ObjectSelectionControl();
            this.objectSelectionControl2 = new ABB.Robotics.RobotStudio.Stations.Forms.ObjectSelectionControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // objectSelectionControl1
            // 
            this.objectSelectionControl1.AutoSelectNextControl = true;
            resources.ApplyResources(this.objectSelectionControl1, "objectSelectionControl1");
            this.objectSelectionControl1.Filter = null;
            this.objectSelectionControl1.InitialText = "";
            this.objectSelectionControl1.Name = "objectSelectionControl1";
            this.objectSelectionControl1.ReadOnly = false;
            this.objectSelectionControl1.SelectedObject = null;
            this.objectSelectionControl1.SelectedObjectChanged += new System.EventHandler(this.objectSelectionControl1_SelectedObjectChanged);
            // 
            // objectSelectionControl2
            // 
            this.objectSelectionControl2.AutoSelectNextControl = true;
            resources.ApplyResources(this.objectSelectionControl2, "objectSelectionControl2");
            this.objectSelectionControl2.Filter = null;
            this.objectSelectionControl2.InitialText = "";
            this.objectSelectionControl2.Name = "objectSelectionControl2";
            this.objectSelectionControl2.ReadOnly = false;
            this.objectSelectionControl2.SelectedObject = null;
            this.objectSelectionControl2.SelectedObjectChanged += new System.EventHandler(this.objectSelectionControl2_SelectedObjectChanged);
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // AlignObjectTwoFramesTool
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.objectSelectionControl2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.objectSelectionControl1);
            this.Name = "AlignObjectTwoFramesTool";
            this.NeedsSelection = true;
            this.ShowApplyButton = true;
            this.ShowCloseButton = true;
            this.StickySelection = true;
            this.Apply += new System.EventHandler(this.AlignObjectTwoFramesTool_Apply);
            this.Clear += new System.EventHandler(this.AlignObjectTwoFramesTool_Clear);
            this.Activate += new System.EventHandler(this.AlignObjectTwoFramesTool_Activate);
            this.Deactivate += new System.EventHandler(this.AlignObjectTwoFramesTool_Deactivate);
            this.ResumeLayout(false);
        }

        #endregion

        private ObjectSelectionControl objectSelectionControl1;
        private ObjectSelectionControl objectSelectionControl2;
        private System.Windows.Forms.Panel panel1;
        private IContainer components;
    }
}
