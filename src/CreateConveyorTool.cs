/*
 * Creates a new conveyor from a picked graphic component, or edits an existing one, from a belt
 * reference frame, a motion type, a size and a repeat flag. On load it builds a global belt frame
 * and two reference systems. The position and orientation controls are read against the current
 * one, and each edit redraws a temporary frame. On Apply, BuildConveyor passes the form values to
 * a ConveyorBuilder; for an existing conveyor, each connection's travel offset is then recomputed
 * from its global position saved before the rebuild. A project-change handler keeps the form in
 * step with the conveyor and closes the tool once it is removed, while ModifyConveyorTool opens it
 * on the selected conveyor and shows its name in the caption.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ValleTia.Controller;
using ValleTia.StationLogic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace ValleTia.ObjectToolControls
{
    /// <summary>
    /// A tool for creating and modifying Conveyors.
    /// </summary>
    /// <remarks>Used as external tool for the Create Conveyor and Modify Conveyor commands.</remarks>
    public class CreateConveyorTool : ToolControlBase
    {
        /// <summary>
        /// Null while creating and set only by the conveyor constructor; every create-versus-update
        /// branch in this class tests it.
        /// </summary>
        protected Conveyor _conveyor;
        /// <summary>
        /// Global belt reference frame held in the transform of a free Frame; reference systems
        /// express the position and orientation controls relative to it.
        /// </summary>
        private Transform _beltRefTransform;
        /// <summary>
        /// Frame drawn in the active graphics view; replaced on each control edit and deleted when
        /// the tool deactivates.
        /// </summary>
        private TemporaryGraphic _tmpReferenceFrameGfx;
        /// <summary>
        /// Local reference system; starts on the belt frame and then follows the transform of the
        /// selected geometry.
        /// </summary>
        private LocalRefCoordSys _localRefCoordSys;
        /// <summary>
        /// Parent reference system on the conveyor's transform, or on world when creating;
        /// CalcReferenceFrame expresses the belt frame relative to it.
        /// </summary>
        private ParentRefCoordSys _conveyorRefCoordSys;
        private IContainer components = null;
        private ReferenceComboBox comboReference;
        private System.Windows.Forms.ComboBox comboMotion;
        private NumericTextBox numericSize;
        private PositionControl refFramePosition;
        private OrientationControl refFrameOrientation;
        private System.Windows.Forms.GroupBox groupBox1;
        private ObjectSelectionControl selectGeometry;
        private CheckBox checkBoxRepeat;
        private RefCoordSys refCoordSys1;
        private WorldRefCoordSys worldRefCoordSys1;
        private UcsRefCoordSys ucsRefCoordSys1;

        /// <summary>
        /// Constructor
        /// </summary>
        public CreateConveyorTool()
        {
            InitializeComponent();

            // The filter accepts only graphic components with no library that are neither
            // conveyors nor mechanisms.
            selectGeometry.AddValidType(typeof(GraphicComponent));
            selectGeometry.Filter = (object obj) =>
            {
                GraphicComponent gfxComp = (GraphicComponent)obj;
                if ((gfxComp.Library == null) && !(gfxComp is Conveyor) && !(gfxComp is Mechanism))
                    return true;
                return false;
            };

            selectGeometry.AddDropDownScope(Station.ActiveStation);
            // The changing handler reapplies the filter and cancels, so an object the filter
            // rejects never becomes the selection.
            selectGeometry.SelectedObjectChanging += delegate (object sender, ObjectSelectionControlChangingEventArgs args)
            {
                if (selectGeometry.Filter(args.ChangingObject) == false)
                {
                    args.Cancel = true;
                }
            };

            // listen for changes to the conveyor
            ProjectObject.ProjectObjectChanged += Project_ProjectObjectChanged;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cnv"></param>
        public CreateConveyorTool(Conveyor cnv) : this()
        {
            if (cnv == null)
                throw new ArgumentNullException("cnv");

            // init with existing conveyor
            _conveyor = cnv;
            ShowApplyButton = true;
            ShowCreateButton = false;
            selectGeometry.Enabled = false;
            // A conveyor without parameterization leaves the size at the designer default of 0.
            if (_conveyor.ConveyorParameterization != null)
            {
                numericSize.Value = _conveyor.ConveyorParameterization.BeltRange;
            }
            checkBoxRepeat.Checked = cnv.Layout.ObjectSource.Repeating;
        }

        /// <summary>
        /// Called when the edited conveyor changes in the project; virtual so ModifyConveyorTool
        /// can also refresh its caption.
        /// </summary>
        protected virtual void UpdateConveyorInfo()
        {
            checkBoxRepeat.Checked = _conveyor.Layout.ObjectSource.Repeating;
        }

        /// <summary>
        /// Returns true when Apply or Create may run. For an existing conveyor, any difference in
        /// size, reference frame or repeat flag counts; a conveyor with no parameterization
        /// compares as size 0.
        /// </summary>
        protected override bool ValidateToolControl()
        {
            if (_conveyor != null)
            {
                if (numericSize.Value != (_conveyor.ConveyorParameterization?.BeltRange ?? 0))
                {
                    return true;
                }

                // AlmostEquals compares within a tolerance, so rounding left after a reference
                // change does not count as an edit.
                if (!CalcReferenceFrame().AlmostEquals(_conveyor.BeltReference))
                {
                    return true;
                }

                if (checkBoxRepeat.Checked != _conveyor.Layout.ObjectSource.Repeating)
                {
                    return true;
                }

                return false;
            }

            // A new conveyor needs a positive size: 0 keeps the button disabled, 1.5 enables it.
            if (numericSize.Value > 0)
            {
                return true;
            }

            return false;
        }

        private void comboMotion_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            UpdateVisibleControls();
        }

        private async void CreateConveyorTool_Apply(object sender, EventArgs e)
        {
            bool create = _conveyor == null;

            // Global translations of the connections before the rebuild, keyed by connection
            // object, so offsets can be recomputed against the new belt frame.
            Dictionary<ConveyorConnection, Vector3> savedPositions = new Dictionary<ConveyorConnection, Vector3>();
            if (!create)
            {
                foreach (ConveyorConnection cnvConn in _conveyor.Layout.ConveyorConnections)
                    savedPositions.Add(cnvConn, cnvConn.Transform.GlobalMatrix.Translation);
            }
            // build the new/updated conveyor
            Conveyor res = BuildConveyor();
            if (res == null)
                return;
            // The result replaces the current selection for both create and update.
            ABB.Robotics.RobotStudio.Selection.SelectedObjects.Clear();
            ABB.Robotics.RobotStudio.Selection.SelectedObjects.Add(res);

            if (create)
                Logger.AddMessage(string.Format(ObjectToolResource.ConveyorCreatedFormat, res.Name));
            else
            {
                // Each saved position is projected onto the rebuilt belt to get that connection's
                // new travel offset.
                foreach (ConveyorConnection conn in res.Layout.ConveyorConnections)
                {
                    // This assumes the rebuilt conveyor keeps the same connection objects; a
                    // connection not in savedPositions would throw a KeyNotFoundException
                    // here.
                    double travelOffset = res.GetTravelDistance(savedPositions[conn]);
                    // Linear belts clamp the offset to the belt range; with range 2, -0.3 becomes
                    // 0 and 2.4 becomes 2. Other parameterizations keep the raw value.
                    if (res.ConveyorParameterization.ParameterizationType == ConveyorParameterizationType.Linear)
                    {
                        // clamp closest position
                        travelOffset = Math.Max(travelOffset, 0);
                        travelOffset = Math.Min(travelOffset, res.ConveyorParameterization.BeltRange);
                    }
                    conn.TravelOffset = travelOffset;
                }

                // Graphics are refreshed before the connection base frames are updated
                // asynchronously, with the warning suppressed.
                Station.UpdateGraphics(true);
                await TaskFrameServices.UpdateCnvBaseFramesAsync(res.Layout.ConveyorConnections, showWarning: false);
            }
        }

        private void CreateConveyorTool_Load(object sender, EventArgs e)
        {
            _beltRefTransform = new Frame().Transform;

            // set initial ref frame
            _beltRefTransform.GlobalMatrix = _conveyor != null ? _conveyor.Transform.GlobalMatrix * _conveyor.BeltReference : worldRefCoordSys1.Transform.GlobalMatrix;

            // The local system starts on the belt frame, so its initial values are relative to the
            // belt frame itself.
            _localRefCoordSys = new LocalRefCoordSys();
            _localRefCoordSys.Transform = _beltRefTransform;
            _conveyorRefCoordSys = new ParentRefCoordSys();
            // When creating, the parent system uses the world transform, so the stored belt
            // reference is global.
            _conveyorRefCoordSys.Transform = _conveyor != null ? _conveyor.Transform : worldRefCoordSys1.Transform;
            refCoordSys1.Items.Add(_conveyorRefCoordSys);
            refCoordSys1.Items.Add(_localRefCoordSys);
            comboReference.SelectedIndex = refCoordSys1.Items.IndexOf(_localRefCoordSys);

            // Only the orientation is seeded here, expressed in the current reference system.
            Matrix4 m = refCoordSys1.Current.GetMatrixInReference(_beltRefTransform);
            refFrameOrientation.Value = m.EulerZYX;

            // The motion combo must be filled first, because UpdateVisibleControls and
            // UpdateMaxRange both read its selected item.
            UpdateCnvMotionsComboBox();
            UpdateVisibleControls();

            // config numeric range
            UpdateMaxRange();
        }

        /// <summary>
        /// Keeps the form in step with the project: it refreshes or closes for the edited conveyor,
        /// or drops a selected geometry that has left the project.
        /// </summary>
        private void Project_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            // close tool if changed object is the conveyor and it was removed
            if (e.ChangedObject.Equals(_conveyor))
            {
                // A conveyor no longer in any project is treated as deleted, so the tool closes
                // instead of refreshing.
                if (_conveyor.ContainingProject == null)
                {
                    CloseTool();
                    return;
                }
                UpdateConveyorInfo();
                UpdateMaxRange();
                return;
            }
            // if selected object is not in project, deselect it
            if (selectGeometry.SelectedObject != null && selectGeometry.SelectedObject.ContainingProject == null)
                selectGeometry.SelectedObject = null;
        }

        /// <summary>
        /// Returns null without an active station, and Apply then does nothing. Otherwise it
        /// configures a ConveyorBuilder from the controls and returns the compiled conveyor.
        /// </summary>
        private Conveyor BuildConveyor()
        {
            Station station = Station.ActiveStation;
            if (station == null)
                return null;

            // if we are creating a new CNV, we need a unique name
            string name = NamingManager.GetUniqueNameFromBaseName(NamingManager.GetDefaultNameForType(typeof(Conveyor)), typeof(Conveyor), station);


            // invoke the conveyor builder
            ConveyorBuilder cnvBuilder = new ConveyorBuilder();
            // With an existing conveyor the builder updates it and keeps its name; otherwise the
            // newly computed unique name is used.
            cnvBuilder.Conveyor = _conveyor;

            if (_conveyor == null)      // if creating a new CNV, set given name
            {
                cnvBuilder.Name = name;
            }
            else // if updating an existing CNV, remember the name
            {
                cnvBuilder.Name = _conveyor.Name;
            }

            // load belt reference frame from controls
            cnvBuilder.BeltReference = CalcReferenceFrame();

            // graphical object
            if (selectGeometry.SelectedObject is GraphicComponent)
                cnvBuilder.Components.Add((GraphicComponent)selectGeometry.SelectedObject);

            // The selected motion text picks the parameterization; only Linear and Rotational pass
            // the entered size, and any other choice passes None with size -1.
            if (comboMotion.SelectedItem as string == ObjectToolResource.CnvMotionLinear)
            {
                cnvBuilder.Parameterization = ConveyorBuilder.ParameterizationType.Linear;
                cnvBuilder.SizeProperty = numericSize.Value;
            }
            else if (comboMotion.SelectedItem as string == ObjectToolResource.CnvMotionRotational)
            {
                cnvBuilder.Parameterization = ConveyorBuilder.ParameterizationType.Rotational;
                cnvBuilder.SizeProperty = numericSize.Value;
            }
            else
            {
                cnvBuilder.Parameterization = ConveyorBuilder.ParameterizationType.None;
                cnvBuilder.SizeProperty = -1;
            }
            Conveyor cnv = cnvBuilder.Compile();

            // create a new conveyor if the builder did not modify existing conveyor
            if (_conveyor == null)
            {
                // A newly built conveyor is added to the station and to the simulated objects of
                // every simulation configuration in it.
                station.GraphicComponents.Add(cnv);

                // add the conveyor to the simulated objects of every simulation configuration
                foreach (SimulationConfiguration sim in Station.ActiveStation.SimulationConfigurations)
                    sim.SimulatedObjects.Add(cnv);
            }

            // The repeat flag is written after compile, for both new and updated conveyors.
            cnv.Layout.ObjectSource.Repeating = checkBoxRepeat.Checked;

            return cnv;
        }

        /// <summary>
        /// Rebuilds the motion list, keeping the previous choice if it is still listed and
        /// otherwise selecting the first item.
        /// </summary>
        private void UpdateCnvMotionsComboBox()
        {
            if (Station.ActiveStation == null)
                return;

            object oldObject = comboMotion.SelectedItem;
            comboMotion.Items.Clear();
            comboMotion.Items.Add(ObjectToolResource.CnvMotionLinear);

            if (oldObject != null && comboMotion.Items.Contains(oldObject))
            {
                comboMotion.SelectedItem = oldObject;
            }
            else
            {
                comboMotion.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Labels the size box as length for Linear and radius for Rotational, and hides and
        /// disables it for any other choice.
        /// </summary>
        private void UpdateVisibleControls()
        {
            bool showNumericSize = true;

            if (comboMotion.SelectedItem as string == ObjectToolResource.CnvMotionLinear)
            {
                numericSize.LabelText = ObjectToolResource.ConveyorLengthLabel;
            }
            else if (comboMotion.SelectedItem as string == ObjectToolResource.CnvMotionRotational)
            {
                numericSize.LabelText = ObjectToolResource.ConveyorRadiusLabel;
            }
            else
            {
                showNumericSize = false;
            }

            numericSize.Visible = numericSize.Enabled = showNumericSize;
        }

        /// <summary>
        /// A new reference system re-expresses the belt frame, so the position and orientation
        /// fields show the same frame in the new coordinates.
        /// </summary>
        private void ReferenceFrameChanged(object sender, System.EventArgs e)
        {
            UpdateAllValues();
        }

        private void RefFrame_ValueChanged(object sender, EventArgs e)
        {
            UpdateTempGfx();
        }

        /// <summary>
        /// Returns without drawing when no graphics view is active; otherwise it deletes the
        /// previous frame and draws the current one.
        /// </summary>
        private void UpdateTempGfx()
        {
            GraphicControl active = GraphicControl.ActiveGraphicControl;
            if (active == null)
                return;

            TemporaryGraphicCollection tempColl = active.TemporaryGraphics;

            // Remove Old
            if (_tmpReferenceFrameGfx != null)
                _tmpReferenceFrameGfx.Delete();

            // Add new frame
            _tmpReferenceFrameGfx = tempColl.DrawFrame(GetGlobalResult(), frameSize: 0.25, lineWidth: 4);
        }

        private void UpdateAllValues()
        {
            Matrix4 m = refCoordSys1.Current.GetMatrixInReference(_beltRefTransform);
            refFramePosition.Value = m.Translation;
            refFrameOrientation.Value = m.EulerZYX;
        }

        /// <summary>
        /// Deactivate handler that deletes the drawn frame.
        /// </summary>
        private void ClearTmpGfx(object sender, EventArgs e)
        {
            if (_tmpReferenceFrameGfx != null)
            {
                _tmpReferenceFrameGfx.Delete();
            }
        }

        /// <summary>
        /// Builds a matrix from the control values, translation first and then Euler ZYX angles,
        /// and converts it from the current reference system to global.
        /// </summary>
        private Matrix4 GetGlobalResult()
        {
            Matrix4 matrix = Matrix4.Identity;
            matrix.Translation = refFramePosition.Value;
            matrix.EulerZYX = refFrameOrientation.Value;

            return refCoordSys1.Current.GetGlobalMatrixFromReference(matrix);
        }

        /// <summary>
        /// Expresses the control values relative to the parent transform; both BuildConveyor and
        /// ValidateToolControl use it, so they compare like with like.
        /// </summary>
        private Matrix4 CalcReferenceFrame()
        {
            return refCoordSys1.Current.GetMatrixFromReference(_conveyorRefCoordSys.Transform,
                    new Matrix4(refFramePosition.Value, refFrameOrientation.Value));
        }

        /// <summary>
        /// The local reference follows the selected geometry's transform, or world if the object
        /// has none.
        /// </summary>
        private void selectGeometry_SelectedObjectChanged(object sender, EventArgs e)
        {
            IHasTransform hasTransform = selectGeometry.SelectedObject as IHasTransform;
            if (hasTransform != null)
            {
                _localRefCoordSys.Transform = hasTransform.Transform;
            }
            else
            {
                _localRefCoordSys.Transform = worldRefCoordSys1.Transform;
            }
        }

        /// <summary>
        /// Runs only for an existing linear conveyor. The minimum size becomes the largest
        /// connection travel offset, or 0 with no connections; offsets 0.4 and 1.2 give a minimum
        /// of 1.2, so the belt cannot shrink below a connection.
        /// </summary>
        private void UpdateMaxRange()
        {
            if (_conveyor == null)
            {
                return;
            }
            if (comboMotion.SelectedItem as string != ObjectToolResource.CnvMotionLinear)
            {
                return;
            }
            // clamp size within conveyor travel range
            ConveyorConnectionCollection connColl = _conveyor.Layout.ConveyorConnections;
            double maxTravelOffset = connColl.Any() ? connColl.Max(conn => conn.TravelOffset) : 0;

            numericSize.MinValue = maxTravelOffset;
            // Revalidates because the new minimum may change whether Apply is allowed.
            ValidateToolControlInternal();
        }

        /// <summary>
        /// The repeat flag is one of the differences ValidateToolControl checks, so toggling it
        /// revalidates.
        /// </summary>
        private void checkBoxRepeat_CheckedChanged(object sender, EventArgs e)
        {
            ValidateToolControlInternal();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The static project-change event would otherwise keep this tool referenced, so the
            // handler is detached here.
            if (disposing && components != null)
            {
                ProjectObject.ProjectObjectChanged -= Project_ProjectObjectChanged;
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateConveyorTool));
            System.Windows.Forms.Label labelReference;
            System.Windows.Forms.Label labelMotion;
            this.comboReference = new ABB.Robotics.RobotStudio.Stations.Forms.ReferenceComboBox();
            this.refCoordSys1 = new ABB.Robotics.RobotStudio.Stations.Forms.RefCoordSys();
            this.worldRefCoordSys1 = new ABB.Robotics.RobotStudio.Stations.Forms.WorldRefCoordSys("World");
            this.ucsRefCoordSys1 = new ABB.Robotics.RobotStudio.Stations.Forms.UcsRefCoordSys("UCS");
            this.comboMotion = new System.Windows.Forms.ComboBox();
            this.numericSize = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
            this.refFramePosition = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
            this.refFrameOrientation = new ABB.Robotics.RobotStudio.Stations.Forms.OrientationControl();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.selectGeometry = new ABB.Robotics.RobotStudio.Stations.Forms.ObjectSelectionControl();
            this.checkBoxRepeat = new System.Windows.Forms.CheckBox();
            labelReference = new System.Windows.Forms.Label();
            labelMotion = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelReference
            // 
            resources.ApplyResources(labelReference, "labelReference");
            labelReference.Name = "labelReference";
            // 
            // labelMotion
            // 
            resources.ApplyResources(labelMotion, "labelMotion");
            labelMotion.Name = "labelMotion";
            // 
            // comboReference
            // 
            resources.ApplyResources(this.comboReference, "comboReference");
            this.comboReference.GraphicalFrameSize = 0.25;
            this.comboReference.GraphicalFrameWidth = 5;
            this.comboReference.Name = "comboReference";
            this.comboReference.RefCoordSys = this.refCoordSys1;
            this.comboReference.ShowGraphicalFrame = true;
            this.comboReference.SelectionChanged += new System.EventHandler(this.ReferenceFrameChanged);
            // 
            // refCoordSys1
            // 
            this.refCoordSys1.Current = this.worldRefCoordSys1;
            this.refCoordSys1.Items.Add(this.worldRefCoordSys1);
            this.refCoordSys1.Items.Add(this.ucsRefCoordSys1);
            // 
            // worldRefCoordSys1
            // 
            resources.ApplyResources(this.worldRefCoordSys1, "worldRefCoordSys1");
            // 
            // ucsRefCoordSys1
            // 
            resources.ApplyResources(this.ucsRefCoordSys1, "ucsRefCoordSys1");
            // 
            // comboMotion
            // 
            resources.ApplyResources(this.comboMotion, "comboMotion");
            this.comboMotion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboMotion.Name = "comboMotion";
            this.comboMotion.SelectedIndexChanged += new System.EventHandler(this.comboMotion_SelectedIndexChanged);
            // 
            // numericSize
            // 
            resources.ApplyResources(this.numericSize, "numericSize");
            this.numericSize.ErrorProviderControl = null;
            this.numericSize.MaxValue = 1000000000D;
            this.numericSize.MinValue = -1000000000D;
            this.numericSize.Name = "numericSize";
            this.numericSize.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.numericSize.ReadOnly = false;
            this.numericSize.ShowLabel = true;
            this.numericSize.StepSize = 1D;
            this.numericSize.UserEdited = false;
            this.numericSize.Value = 0D;
            // 
            // refFramePosition
            // 
            resources.ApplyResources(this.refFramePosition, "refFramePosition");
            this.refFramePosition.ErrorProviderControl = null;
            this.refFramePosition.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.refFramePosition.Name = "refFramePosition";
            this.refFramePosition.NumTextBoxes = 3;
            this.refFramePosition.ReadOnly = false;
            this.refFramePosition.RefCoordSys = this.refCoordSys1;
            this.refFramePosition.ShowLabel = true;
            this.refFramePosition.VerticalLayout = false;
            this.refFramePosition.ValueChanged += new System.EventHandler(this.RefFrame_ValueChanged);
            // 
            // refFrameOrientation
            // 
            resources.ApplyResources(this.refFrameOrientation, "refFrameOrientation");
            this.refFrameOrientation.EnableModeChange = true;
            this.refFrameOrientation.ErrorProviderControl = null;
            this.refFrameOrientation.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Angle;
            this.refFrameOrientation.Name = "refFrameOrientation";
            this.refFrameOrientation.NumTextBoxes = 3;
            this.refFrameOrientation.QuaternionMode = false;
            this.refFrameOrientation.ReadOnly = false;
            this.refFrameOrientation.ShowLabel = true;
            this.refFrameOrientation.VerticalLayout = false;
            this.refFrameOrientation.ValueChanged += new System.EventHandler(this.RefFrame_ValueChanged);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.comboReference);
            this.groupBox1.Controls.Add(labelReference);
            this.groupBox1.Controls.Add(this.refFramePosition);
            this.groupBox1.Controls.Add(this.refFrameOrientation);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // selectGeometry
            // 
            resources.ApplyResources(this.selectGeometry, "selectGeometry");
            this.selectGeometry.AutoSelectNextControl = true;
            this.selectGeometry.Filter = null;
            this.selectGeometry.InitialText = "";
            this.selectGeometry.Name = "selectGeometry";
            this.selectGeometry.ReadOnly = false;
            this.selectGeometry.SelectedObject = null;
            this.selectGeometry.SelectedObjectChanged += new System.EventHandler(this.selectGeometry_SelectedObjectChanged);
            // 
            // checkBoxRepeat
            // 
            resources.ApplyResources(this.checkBoxRepeat, "checkBoxRepeat");
            this.checkBoxRepeat.Checked = true;
            this.checkBoxRepeat.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxRepeat.Name = "checkBoxRepeat";
            this.checkBoxRepeat.UseVisualStyleBackColor = true;
            this.checkBoxRepeat.CheckedChanged += new System.EventHandler(this.checkBoxRepeat_CheckedChanged);
            // 
            // CreateConveyorTool
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBoxRepeat);
            this.Controls.Add(this.selectGeometry);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.numericSize);
            this.Controls.Add(this.comboMotion);
            this.Controls.Add(labelMotion);
            this.Name = "CreateConveyorTool";
            this.ShowCloseButton = true;
            this.ShowCreateButton = true;
            this.StickySelection = true;
            this.SupportsSelectionChange = false;
            this.Apply += new System.EventHandler(this.CreateConveyorTool_Apply);
            this.Deactivate += new System.EventHandler(this.ClearTmpGfx);
            this.Load += new System.EventHandler(this.CreateConveyorTool_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }

    /// <summary>
    /// A tool for modifying Conveyors.
    /// </summary>
    /// <remarks>Used as external tool for the Modify Conveyor command</remarks>
    public class ModifyConveyorTool : CreateConveyorTool
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ModifyConveyorTool() : base((Conveyor)ABB.Robotics.RobotStudio.Selection.SelectedObjects.SingleSelectedObject)
        {
            // The caption is set once the base constructor has loaded the conveyor, so it can
            // include its name.
            UpdateCaption();
        }

        protected override void UpdateConveyorInfo()
        {
            base.UpdateConveyorInfo();
            UpdateCaption();
        }

        /// <summary>
        /// Uses the caption of the ModifyConveyor command button and appends ": name" when the
        /// conveyor has a non-empty name.
        /// </summary>
        private void UpdateCaption()
        {
            Caption = CommandBarButton.FromID("ModifyConveyor").Caption;
            if (_conveyor != null && !string.IsNullOrEmpty(_conveyor.Name))
                Caption = Caption + ": " + _conveyor.Name;
        }
    }
}
