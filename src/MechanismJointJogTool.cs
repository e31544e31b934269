/*
 * Implements a jog panel for the mechanism picked in the station, with one slider per joint,
 * readouts for the robot configuration and the TCP position, a step-size box, and an optional
 * slider for one joint of an external mechanism in the same task. A selection change runs
 * UpdateSelectedMechanism, which clears the panel, finds the external candidates, checks for a
 * multi-axis robot, rebuilds the controls, loads the limits and values, and subscribes to
 * joint-value events. Slider moves pass through SliderEx_ValueChanged into
 * SetJointValuesFromSliders, serialized by a semaphore and wrapped in undo steps. The moved values
 * are then committed to the controller. Joint-value events feed positions back into the sliders,
 * with _isSetValueAllowed switched off so those writes do not jog again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Environment;
using ValleTia.AttachmentManager;
using ValleTia.GUISupport;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.Math;

namespace ValleTia.ObjectToolControls
{
    public class MechanismJointJogTool : ABB.Robotics.RobotStudio.Stations.Forms.ToolControlBase
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The mechanism being jogged, or null when none is shown. UpdateSelectedMechanism sets it
        /// and ClearSelectedMechanism resets it.
        /// </summary>
        Mechanism _mechanism;
        /// <summary>
        /// Holds one entry per robot slider in build order. When external axes exist, it ends with
        /// one extra entry for the external slider. The GetRange loops read only the first N
        /// entries, where N is the mechanism's joint count, so the external entry is handled
        /// separately.
        /// </summary>
        List<JointData> _joints = new List<JointData>();

        /// <summary>
        /// Set to false while UpdateSliderValues writes slider positions, so the ValueChanged
        /// events from those writes do not move the mechanism again. It starts false and becomes
        /// true in OnLoad.
        /// </summary>
        bool _isSetValueAllowed;
        /// <summary>
        /// Set between BeginDrag and EndDrag. While it is set, every value change joins the single
        /// undo step opened by BeginDrag, and the commit to the controller waits for EndDrag.
        /// </summary>
        bool _isDraggingSlider;
        /// <summary>
        /// These two flags are filled by BuildControls from the joint types. They decide whether
        /// each slider gets its own unit label, and which units the step label shows.
        /// </summary>
        bool _rotationalJoints;
        bool _prismaticJoints;

        /// <summary>
        /// The step in display units, kept within 0.1 to 15 by Stepsize_ValueChanged. It is read
        /// from the options store in the constructor and written back on each accepted change.
        /// </summary>
        private double _stepSize = 1.0;

        /// <summary>
        /// Holds a single permit, so only one slider handler at a time can run a jog step. This
        /// matters because a step may await inverse kinematics before it finishes.
        /// </summary>
        private System.Threading.SemaphoreSlim _asyncLock = new System.Threading.SemaphoreSlim(1);

        NumericTextBox _mechNumStepSize;
        Label _labelStepUnits;
        Label _labelCfgVal;
        Label _labelTcpVal;

        bool _hasExternalAxis;
        /// <summary>
        /// Lists the external mechanisms offered in the combo box. UseExtAxis fills it for each
        /// newly selected mechanism.
        /// </summary>
        List<Mechanism> _extMechanisms = new List<Mechanism>();
        /// <summary>
        /// The external mechanism that owns the joint chosen in the combo box. Its
        /// JointValuesChanged event is hooked alongside the robot's.
        /// </summary>
        Mechanism _selExtMech;
        SliderEx _sliderExtAxis;
        bool _isLockedTcp;
        JointType _extJointType;
        bool _bExtPrismatic;
        /// <summary>
        /// The value comes from the combo text, so every array access subtracts 1.
        /// </summary>
        int _extJointNumber; //Use 1-based index

        /// <summary>
        /// Taken from the active graphic control in OnLoad. Each jog is wrapped in
        /// InitMultiRobotJog and EndMultiRobotJog on it.
        /// </summary>
        GraphicPicker _picker;
        private CheckBox _checkboxLockTCP;

        /// <summary>
        /// The global pose of the robot's first flange, captured when the TCP lock was last saved.
        /// </summary>
        Matrix4 _SavedFlangeTf;
        /// <summary>
        /// The robot flange pose relative to the chosen external flange, computed as
        /// inverse(external flange) × robot flange. Multiplying the external flange's new pose by
        /// this value gives the flange pose that keeps the TCP locked.
        /// </summary>
        Matrix4 _matMech2ExtFL;

        /// <summary>
        /// True when the robot is among the children attached to the selected external mechanism.
        /// In that case the lock target is the saved global flange pose itself.
        /// </summary>
        bool _bExtAxisMovesRobot;

        /// <summary>
        /// Set by CheckMultiAxis, and only for serial mechanisms flagged as MultiAxisRobot. It
        /// gates the arm-plane checkbox and plane redraws.
        /// </summary>
        bool _bMultiAxisMech = false;
        CheckBox _checkboxShowArmPlanes;
        /// <summary>
        /// These temporary graphics stay in the station until Delete is called. For that reason,
        /// every path that replaces or drops them deletes them first.
        /// </summary>
        TemporaryGraphic _armPlane;
        TemporaryGraphic _refPlane;

        ToolTip _toolTip = new ToolTip();

        /// <summary>
        /// Subscribes to the unit-change, project-change and controller-state events that Dispose
        /// later removes. The step size is read from the same options key that
        /// Stepsize_ValueChanged writes.
        /// </summary>
        public MechanismJointJogTool()
        {
            InitializeComponent();

            this.SupportsUndoRedo = true;
            this.SelectionChanged += MechanismJointJogTool_SelectionChanged;

            Quantity.Length.ActiveMeasuringUnitChanged += LengthAngle_ActiveMeasuringUnitChanged;
            Quantity.Angle.ActiveMeasuringUnitChanged += LengthAngle_ActiveMeasuringUnitChanged;

            _stepSize = (double)Options.GetValue("RobotStudio", "JointJogTool.StepSize");

            ProjectObject.ProjectObjectChanged += new ProjectObjectChangedEventHandler(Station_ProjectObjectChanged);

            RobotStudio.Services.Controller.VcManager.ExecutionStateChanged += VcManager_ExecutionStateChanged;
        }

        /// <summary>
        /// The tool is enabled only while the controller that owns the mechanism's task is stopped.
        /// State changes from other controllers, or arriving when no mechanism or task is shown,
        /// are ignored.
        /// </summary>
        private void VcManager_ExecutionStateChanged(
            ABB.Robotics.RobotStudio.Stations.RsIrc5Controller changedController,
            RobotStudio.Services.RobApi.RobControllerExecutionState executionState
        ) {
            if (_mechanism is object && _mechanism.Task is object) {
                var controller = _mechanism.Task.Parent as ABB.Robotics.RobotStudio.Stations.RsIrc5Controller;
                if (controller is object && changedController == controller) {
                    this.Enabled =
                        executionState == RobotStudio.Services.RobApi.RobControllerExecutionState.Stopped;
                }
            }
        }

        /// <summary>
        /// Unsubscribes in the same set the constructor subscribed, detaches from the shown
        /// mechanisms, and removes the arm-plane graphics, because temporary graphics stay in the
        /// station until they are deleted.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Quantity.Length.ActiveMeasuringUnitChanged -= LengthAngle_ActiveMeasuringUnitChanged;
                Quantity.Angle.ActiveMeasuringUnitChanged -= LengthAngle_ActiveMeasuringUnitChanged;

                ProjectObject.ProjectObjectChanged -= Station_ProjectObjectChanged;

                RobotStudio.Services.Controller.VcManager.ExecutionStateChanged -= VcManager_ExecutionStateChanged;

                ClearSelectedMechanism();

                if (_armPlane != null)
                {
                    _armPlane.Delete();
                    _armPlane = null;
                }

                if (_refPlane != null)
                {
                    _refPlane.Delete();
                    _refPlane = null;
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Turns on slider-driven jogging and fetches the picker that the jog handlers use.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            _isSetValueAllowed = true;
            _picker = ABB.Robotics.RobotStudio.Stations.Forms.GraphicControl.ActiveGraphicControl.Picker;
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MechanismJointJogTool));
            this.SuspendLayout();

            this.AppendSelectionNameToCaption = false;

            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "MechanismJointJogTool";
            this.NeedsSelection = true;
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Empties the panel before a rebuild, disposing the removed controls. The joint and
        /// external lists must be cleared together with the controls, because their entries
        /// refer to the removed sliders.
        /// </summary>
        private void ClearForm()
        {
            // Disposing a child control removes it from Controls, so index 0 always holds the next
            // remaining control, and the loop ends once the collection is empty.
            while (this.Controls.Count > 0)
            {
                this.Controls[0].Dispose();
            }

            _extMechanisms.Clear();
            _joints.Clear();
        }

        /// <summary>
        /// Maps a slider position to a mechanism joint index. For model names starting with
        /// "IRB14000", positions 0 and 1 stay the same, positions 2 to 5 become joints 3 to 6, and
        /// position 6 becomes joint 2. For example, slider 4 drives joint 5. Every other model or
        /// position maps to itself. If reading the model name throws, the error is logged and the
        /// position is returned unchanged.
        /// </summary>
        private int GetJointIndexFromSliderIndex(int sliderIndex)
        {
            // can't catch all types of dual arm robots this way    

            try
            {
                if (_mechanism.ModelName.ToUpper().StartsWith("IRB14000"))
                {
                    if (sliderIndex < 2)
                        return sliderIndex;
                    else if (sliderIndex < 6)
                        return sliderIndex + 1;
                    else if (sliderIndex == 6)
                        return 2;
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex, false);
            }

            return sliderIndex;
        }

        /// <summary>
        /// Lays out the controls from top to bottom, with yOffset tracking the next free row. It
        /// expects ClearForm to have emptied both the panel and _joints first, and it reads
        /// _hasExternalAxis, _extMechanisms and _bMultiAxisMech, which are set before it is called.
        /// </summary>
        private void BuildControls()
        {
            int marginX = RobotStudio.API.Internal.DpiSupport.Adjust(10);
            int numJoints = 0;

            int yOffset = 10;

            if (_mechanism == null)
                return;

            // The joint count is taken from the length of the current joint-value array.
            numJoints = _mechanism.GetJointValues().GetLength(0);

            JointType[] jointTypes = _mechanism.GetJointTypes();
            _prismaticJoints = false;
            _rotationalJoints = false;
            // Any type other than Rotational counts as prismatic.
            foreach (JointType jointType in jointTypes)
            {
                if (jointType == JointType.Rotational)
                    _rotationalJoints = true;
                else
                    _prismaticJoints = true;
            }

            int controlIndex = 0;

            for (controlIndex = 0; controlIndex < numJoints; controlIndex++)
            {
                // _joints.Count equals controlIndex here because the list starts empty. The mapped
                // index picks the joint whose type, unit and value this slider carries.
                int localIndex = GetJointIndexFromSliderIndex(_joints.Count);
                SliderEx slider = new SliderEx();
                this.Controls.Add(slider);
                slider.Location = new Point(marginX, yOffset);
                slider.Width = this.ClientSize.Width - marginX * 2;
                slider.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
                slider.ValueChanged += new EventHandler(SliderEx_ValueChanged);
                slider.BeginDrag += new EventHandler(SliderEx_BeginDrag);
                slider.EndDrag += new EventHandler(SliderEx_EndDrag);
                slider.TabIndex = controlIndex + 1;
                slider.Quantity = Quantity.Angle;
                slider.IsExtAxis = false;
                if (jointTypes[localIndex] == JointType.Prismatic)
                    slider.Quantity = Quantity.Length;
                slider.FineTune = false;
                // The slider name and tooltip use the slider position plus one, not the mapped
                // joint index.
                slider.Name = "J" + (controlIndex + 1);
                _toolTip.SetToolTip(slider, slider.Name);

                Label label = null;
                // Per-slider unit labels are added only when the mechanism mixes rotational and
                // prismatic joints. In that case each slider is narrowed by the label's width so
                // both fit on one row.
                if (_prismaticJoints && _rotationalJoints)
                {
                    label = new Label();
                    this.Controls.Add(label);
                    slider.Width -= RobotStudio.API.Internal.DpiSupport.Adjust(24);
                    label.Location = new System.Drawing.Point(slider.Right, yOffset);
                    label.AutoSize = false;
                    label.Width = RobotStudio.API.Internal.DpiSupport.Adjust(24);
                    label.Height = slider.Height;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                    label.TextAlign = ContentAlignment.MiddleLeft;
                }

                // Adding the slider height minus one makes consecutive sliders overlap by a single
                // pixel.
                yOffset += slider.Height - 1;
                _joints.Add(new JointData(slider, label, jointTypes[localIndex], localIndex));
            }

            controlIndex += 2;

            int smallYOffset = RobotStudio.API.Internal.DpiSupport.Adjust(4);
            // configuration control
            if (_mechanism.MechanismType == MechanismType.Serial)
            {
                Label configurationLabel = new Label();
                this.Controls.Add(configurationLabel);
                configurationLabel.AutoSize = false;
                configurationLabel.Anchor = AnchorStyles.Left | AnchorStyles.Top;
                configurationLabel.Width = RobotStudio.API.Internal.DpiSupport.Adjust(32);
                configurationLabel.Height = RobotStudio.API.Internal.DpiSupport.Adjust(16);
                configurationLabel.TextAlign = ContentAlignment.MiddleLeft;
                configurationLabel.Text = ObjectToolResource.JJOG_CFG;
                configurationLabel.Location = new Point(marginX, yOffset + smallYOffset);

                _labelCfgVal = new Label();
                this.Controls.Add(_labelCfgVal);
                _labelCfgVal.AutoSize = false;
                _labelCfgVal.Anchor = AnchorStyles.Left | AnchorStyles.Top;
                _labelCfgVal.Width = 140;
                _labelCfgVal.Height = RobotStudio.API.Internal.DpiSupport.Adjust(16);
                _labelCfgVal.TextAlign = ContentAlignment.MiddleCenter;
                _labelCfgVal.FlatStyle = FlatStyle.Standard;
                _labelCfgVal.BorderStyle = BorderStyle.Fixed3D;
                _labelCfgVal.Location = new Point(marginX + configurationLabel.Width + 5, yOffset + smallYOffset);
                yOffset = _labelCfgVal.Location.Y + _labelCfgVal.Height;
            }

            // TCP value control
            Label tcpLabel = new Label();
            this.Controls.Add(tcpLabel);
            tcpLabel.AutoSize = false;
            tcpLabel.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            tcpLabel.Width = RobotStudio.API.Internal.DpiSupport.Adjust(32);
            tcpLabel.Height = RobotStudio.API.Internal.DpiSupport.Adjust(16);
            tcpLabel.TextAlign = ContentAlignment.MiddleLeft;
            tcpLabel.Text = ObjectToolResource.JJOG_TCP;
            tcpLabel.Location = new Point(marginX, yOffset + smallYOffset);

            _labelTcpVal = new Label();
            this.Controls.Add(_labelTcpVal);
            _labelTcpVal.AutoSize = false;
            _labelTcpVal.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            _labelTcpVal.Width = RobotStudio.API.Internal.DpiSupport.Adjust(140);
            _labelTcpVal.Height = RobotStudio.API.Internal.DpiSupport.Adjust(16);
            _labelTcpVal.TextAlign = ContentAlignment.MiddleCenter;
            _labelTcpVal.FlatStyle = FlatStyle.Standard;
            _labelTcpVal.BorderStyle = BorderStyle.Fixed3D;
            _labelTcpVal.Location = new Point(marginX + tcpLabel.Width + 5, yOffset + smallYOffset);
            yOffset = _labelTcpVal.Location.Y + _labelTcpVal.Height;

            // step size control
            Label stepsizeLabel = new Label();
            this.Controls.Add(stepsizeLabel);
            stepsizeLabel.AutoSize = true;
            stepsizeLabel.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            stepsizeLabel.TextAlign = ContentAlignment.MiddleLeft;
            stepsizeLabel.Text = ObjectToolResource.JJOG_STEP;
            stepsizeLabel.Location = new Point(marginX, yOffset + smallYOffset);

            _mechNumStepSize = new NumericTextBox();
            _mechNumStepSize.ShowLabel = false;
            this.Controls.Add(_mechNumStepSize);
            _mechNumStepSize.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            _mechNumStepSize.Name = "numStepSize";
            _mechNumStepSize.Width = RobotStudio.API.Internal.DpiSupport.Adjust(60);
            _mechNumStepSize.TabIndex = controlIndex;
            controlIndex++;
            _mechNumStepSize.Value = _stepSize;
            _mechNumStepSize.Location = new Point(stepsizeLabel.Location.X + stepsizeLabel.Width + 5, stepsizeLabel.Location.Y);
            // The handler is attached after the initial Value is assigned, so building the form
            // does not write the step size back to the options store.
            _mechNumStepSize.ValueChanged += new EventHandler(Stepsize_ValueChanged);

            // step size units
            _labelStepUnits = new Label();
            this.Controls.Add(_labelStepUnits);
            _labelStepUnits.AutoSize = false;
            _labelStepUnits.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            _labelStepUnits.Width = RobotStudio.API.Internal.DpiSupport.Adjust(60);
            _labelStepUnits.Height = RobotStudio.API.Internal.DpiSupport.Adjust(16);
            _labelStepUnits.TextAlign = ContentAlignment.MiddleLeft;
            // UpdateControls fills this text at the end of BuildControls.
            _labelStepUnits.Text = "";
            _labelStepUnits.Location = new Point(_mechNumStepSize.Location.X + _mechNumStepSize.Width + 3, stepsizeLabel.Location.Y);

            yOffset = _mechNumStepSize.Bottom;

            if (_hasExternalAxis)
            {
                Label extAxesLabel = new Label();
                this.Controls.Add(extAxesLabel);
                extAxesLabel.AutoSize = true;
                extAxesLabel.Text = ObjectToolResource.JJOG_EXTAX;
                extAxesLabel.Name = "labelExternalAxes";
                extAxesLabel.TextAlign = ContentAlignment.TopLeft;
                extAxesLabel.Location = new Point(marginX, yOffset + smallYOffset);
                yOffset = extAxesLabel.Bottom;

                ComboBox combo = new ComboBox();
                this.Controls.Add(combo);
                combo.DropDownStyle = ComboBoxStyle.DropDownList;
                combo.Name = "comboExtJoints";
                combo.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
                combo.Location = new Point(marginX, yOffset + smallYOffset);
                combo.TabIndex = controlIndex;
                controlIndex++;
                // Adds one item per joint of each external mechanism, in the form "Name:Jn" with n
                // counted from 1. comboExtJoints_SelectedIndexChanged parses this format back, so
                // for example "M:J2" selects joint index 1 of mechanism M.
                foreach (Mechanism mech in _extMechanisms)
                {
                    int numJointsExt = mech.GetJointValues().GetLength(0);

                    for (int jointIndex = 1; jointIndex <= numJointsExt; jointIndex++)
                    {
                        string strMechItem = mech.Name;
                        strMechItem += ":J";
                        strMechItem += jointIndex.ToString();
                        combo.Items.Add(strMechItem);
                    }
                }

                combo.SelectedIndexChanged += new EventHandler(comboExtJoints_SelectedIndexChanged);
                combo.DropDown += (s, e) => WinFormsUtils.AdjustDropDown((ComboBox)s);

                _checkboxLockTCP = new CheckBox();
                this.Controls.Add(_checkboxLockTCP);
                _checkboxLockTCP.Name = "checkboxLockTCP";
                _checkboxLockTCP.Text = ObjectToolResource.JJOG_LOCKTCP;
                _checkboxLockTCP.AutoSize = true;
                _checkboxLockTCP.TextAlign = ContentAlignment.MiddleLeft;
                _checkboxLockTCP.Anchor = AnchorStyles.Right | AnchorStyles.Top;
                // The combo box takes whatever width the lock checkbox and the margins leave free.
                combo.Width = this.ClientSize.Width - _checkboxLockTCP.Width - marginX * 2 - 4;
                _checkboxLockTCP.Location = new Point(combo.Right + 4, yOffset + smallYOffset);
                _checkboxLockTCP.TabIndex = controlIndex;
                yOffset = Math.Max(combo.Bottom, _checkboxLockTCP.Bottom);
                controlIndex++;

                _checkboxLockTCP.CheckedChanged += new EventHandler(checkboxLockTCP_CheckedChanged);

                _sliderExtAxis = new SliderEx();
                this.Controls.Add(_sliderExtAxis);
                _sliderExtAxis.Location = new Point(marginX, yOffset + smallYOffset);
                _sliderExtAxis.Width = this.ClientSize.Width - marginX * 2;
                _sliderExtAxis.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
                _sliderExtAxis.ValueChanged += new EventHandler(SliderEx_ValueChanged);
                _sliderExtAxis.BeginDrag += new EventHandler(SliderEx_BeginDrag);
                _sliderExtAxis.EndDrag += new EventHandler(SliderEx_EndDrag);
                _sliderExtAxis.TabIndex = controlIndex;
                controlIndex++;
                _sliderExtAxis.Quantity = Quantity.Angle;
                _sliderExtAxis.IsExtAxis = true;
                // This type is only provisional. Setting SelectedIndex below runs
                // comboExtJoints_SelectedIndexChanged, which stores the chosen joint's real type,
                // quantity and _joints entry.
                _bExtPrismatic = (_extJointType == JointType.Prismatic);
                _sliderExtAxis.Quantity = _bExtPrismatic ? Quantity.Length : Quantity.Angle;
                yOffset = _sliderExtAxis.Bottom;
                _sliderExtAxis.FineTune = false;

                // Stored with index 0 because the external slider is read through _extJointNumber
                // rather than through this entry's jointIndex.
                _joints.Add(new JointData(_sliderExtAxis, null, _extJointType, 0)); //Use 0-based index


                // At least one item exists here, because UseExtAxis adds only mechanisms that have
                // joints. This line must run after the step box, the unit label and the readouts
                // exist, since the handler calls UpdateControls and UpdateSliderValues.
                combo.SelectedIndex = 0;

                _bExtAxisMovesRobot = this.IsMovedBaseFrame();
            }

            // The arm-plane checkbox is offered only for multi-axis robots whose kinematics data
            // uses the old arm-angle definition.
            if (_bMultiAxisMech == true)
            {
                var data = RobotStudio.API.Internal.MechanismExtensions.GetKinematicsData(_mechanism);
                if (data.UseOldArmAngleDefinition)
                {
                    _checkboxShowArmPlanes = new CheckBox();
                    _checkboxShowArmPlanes.Location = new Point(marginX, yOffset + smallYOffset);
                    _checkboxShowArmPlanes.Name = "checkboxShowArmPlanes";
                    _checkboxShowArmPlanes.Text = ObjectToolResource.SHOW_ARM_PLANES;
                    _checkboxShowArmPlanes.Width = this.ClientSize.Width / 2 + marginX * 3;
                    _checkboxShowArmPlanes.Height = RobotStudio.API.Internal.DpiSupport.Adjust(26);
                    _checkboxShowArmPlanes.TextAlign = ContentAlignment.MiddleLeft;
                    _checkboxShowArmPlanes.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                    _checkboxShowArmPlanes.TabIndex = controlIndex;
                    controlIndex++;
                    _checkboxShowArmPlanes.CheckedChanged += new EventHandler(m_checkboxShowArmPlanes_CheckedChanged);
                    this.Controls.Add(_checkboxShowArmPlanes);
                    yOffset = _checkboxShowArmPlanes.Bottom;
                }
            }

            // Sizes the panel to end one small margin below the last control added.
            this.Height = yOffset + smallYOffset;

            UpdateControls();
        }

        /// <summary>
        /// Waits up to 100 ms for the jog lock. If the lock is not obtained, this change does not
        /// move the mechanism. Outside a drag, each change gets its own undo step and its own
        /// controller commit. During a drag, BeginDrag and EndDrag supply both.
        /// </summary>
        private async void SliderEx_ValueChanged(object sender, EventArgs e)
        {
            if (!_isSetValueAllowed)
                return;

            bool locked = await _asyncLock.WaitAsync(100);

            if (locked)
            {
                try
                {
                    if (!_isDraggingSlider)
                        BeginUndoStep(sender);

                    _picker.InitMultiRobotJog(_mechanism);

                    // Awaited so that any inverse-kinematics solve for a locked TCP finishes
                    // before the multi-robot jog is ended.
                    await SetJointValuesFromSliders((SliderEx)sender);

                    _picker.EndMultiRobotJog();

                    if (!_isDraggingSlider)
                    {
                        ABB.Robotics.RobotStudio.Project.UndoContext.EndUndoStep();

                        CommitJointValues(sender == _sliderExtAxis);
                    }
                }
                catch (Exception excep)
                {
                    // The exception is logged, and the finally block releases the lock so later
                    // jogs are not blocked.
                    ApplicationLogger.LogExceptionOnce(excep, true);
                }
                finally
                {
                    _asyncLock.Release();
                }
            }
        }

        /// <summary>
        /// Waits without a timeout so the start of a drag is never skipped. It opens the undo step
        /// that spans the whole drag and starts the multi-robot jog, and EndDrag closes both.
        /// </summary>
        private async void SliderEx_BeginDrag(object sender, EventArgs e)
        {
            if (_isDraggingSlider)
                return;

            await _asyncLock.WaitAsync();

            BeginUndoStep(sender);

            _picker.InitMultiRobotJog(_mechanism);
            _isDraggingSlider = true;

            _asyncLock.Release();
        }

        /// <summary>
        /// Ends the drag's jog and undo step under the lock, then commits the final values to the
        /// controller once the lock has been released.
        /// </summary>
        private async void SliderEx_EndDrag(object sender, EventArgs e)
        {
            if (!_isDraggingSlider)
                return;

            await _asyncLock.WaitAsync();

            _isDraggingSlider = false;
            _picker.EndMultiRobotJog();

            ABB.Robotics.RobotStudio.Project.UndoContext.EndUndoStep();

            _asyncLock.Release();

            CommitJointValues(sender == _sliderExtAxis);
        }

        /// <summary>
        /// Only a single ProjectObject selection is looked at, and a mechanism found under it with
        /// no joints counts as none. The panel is rebuilt when a different mechanism is chosen, or
        /// when the shown one is multi-axis but was built without arm-plane support. Reselecting
        /// the same mechanism changes nothing. When neither case applies and no mechanism was
        /// found, the tool is detached and disabled.
        /// </summary>
        private void MechanismJointJogTool_SelectionChanged(object sender, EventArgs e)
        {
            Mechanism selectedMech = null;

            if (this.Selection != null && this.Selection.Length == 1
                    && this.Selection[0] is ProjectObject)
            {
                selectedMech = Setup.FindDescendantMechanism(this.Selection[0]);
                if (selectedMech == null || selectedMech.GetJointTypes().Length == 0)
                    selectedMech = null;
            }

            if ((selectedMech != null && selectedMech != _mechanism) ||
                (_mechanism != null && _mechanism.MultiAxisRobot == true && _bMultiAxisMech == false))
            {
                UpdateSelectedMechanism(selectedMech);
            }
            else
            {
                if (selectedMech == null)
                    ClearSelectedMechanism();
            }
        }

        /// <summary>
        /// Unhooks both joint-value subscriptions, resets the selection state, disables the tool
        /// and deletes the plane graphics. The controls stay on the panel until the next rebuild
        /// runs ClearForm.
        /// </summary>
        private void ClearSelectedMechanism()
        {
            if (_mechanism != null)
                _mechanism.JointValuesChanged -= Mechanism_JointValuesChanged;

            if (_hasExternalAxis && _selExtMech != null)
                _selExtMech.JointValuesChanged -= Mechanism_JointValuesChanged;

            _hasExternalAxis = false;
            _selExtMech = null;
            _mechanism = null;
            _bMultiAxisMech = false;

            if (_checkboxLockTCP != null)
                _checkboxLockTCP.Enabled = false;

            this.Caption = ObjectToolResource.MECHANISM_JOINT_JOG_LABEL;
            this.Enabled = false;
            if (_armPlane != null)
            {
                _armPlane.Delete();
                _armPlane = null;
            }
            if (_refPlane != null)
            {
                _refPlane.Delete();
                _refPlane = null;
            }
        }

        /// <summary>
        /// Unhooks the previous mechanisms before the fields are overwritten. UseExtAxis and
        /// CheckMultiAxis run before BuildControls because it reads their results. The joint-value
        /// events are hooked last, once the sliders and labels that their handler writes to exist.
        /// </summary>
        private void UpdateSelectedMechanism(Mechanism mechanism)
        {
            if (_mechanism != null)
                _mechanism.JointValuesChanged -= Mechanism_JointValuesChanged;

            if (_selExtMech != null && _hasExternalAxis)
                _selExtMech.JointValuesChanged -= Mechanism_JointValuesChanged;

            _mechanism = mechanism;
            this.Caption = ObjectToolResource.MECHANISM_JOINT_JOG_LABEL + ": " + _mechanism.Name;

            try
            {
                // The tool is enabled only when the controller's retained state reports Stopped.
                // With no task, no controller or no retained state it is enabled, and if the query
                // throws, the error is logged and the tool is enabled.
                var controller = _mechanism.Task?.Parent as ABB.Robotics.RobotStudio.Stations.RsIrc5Controller;
                var retained = controller?.GetControllerConnection()?.GetRetained();
                if (retained != null) {
                    this.Enabled =
                        retained.Rapid.ControllerExecutionState ==
                        RobotStudio.Services.RobApi.RobControllerExecutionState.Stopped;
                } else {
                    this.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex, false);
                this.Enabled = true;
            }

            ClearForm();
            UseExtAxis();
            CheckMultiAxis();
            if (_armPlane != null)
            {
                _armPlane.Delete();
                _armPlane = null;
            }
            if (_refPlane != null)
            {
                _refPlane.Delete();
                _refPlane = null;
            }

            BuildControls();
            UpdateSliderOuterLimits();
            UpdateSliderInnerLimits();
            UpdateSliderValues(true);

            _mechanism.JointValuesChanged += Mechanism_JointValuesChanged;

            if (_hasExternalAxis && _selExtMech != null)
                _selExtMech.JointValuesChanged += Mechanism_JointValuesChanged;
        }

        /// <summary>
        /// Raised for both the robot and the selected external mechanism. When the TCP is locked
        /// and the change comes from the external mechanism, the TCP readout is left as it is while
        /// the sliders and configuration are refreshed.
        /// </summary>
        private void Mechanism_JointValuesChanged(object sender, EventArgs e)
        {
            UpdateSliderOuterLimits();
            UpdateSliderInnerLimits();
            bool bUpdateTCP = !(_isLockedTcp && (sender == _selExtMech));
            UpdateSliderValues(bUpdateTCP);

            if (_bMultiAxisMech == true)
                UpdatePlanes();
        }

        /// <summary>
        /// A value below 0.1 or above 15 is reset to that bound, and the method returns without
        /// saving; for example, 20 becomes 15. Accepted values below 1.0 make the box step by 0.1,
        /// and all others step by 1.0. The slider deltas are then recomputed, and the value is
        /// stored in the field and in the options store.
        /// </summary>
        private void Stepsize_ValueChanged(object sender, EventArgs e)
        {
            if (_mechNumStepSize.Value < 0.1)
            {
                _mechNumStepSize.Value = 0.1;
                return;
            }

            if (_mechNumStepSize.Value > 15)
            {
                _mechNumStepSize.Value = 15;
                return;
            }

            if (_mechNumStepSize.Value < 1.0)
                _mechNumStepSize.StepSize = 0.1;
            else
                _mechNumStepSize.StepSize = 1.0;

            UpdateControls();

            _stepSize = _mechNumStepSize.Value;
            Options.SetValue("RobotStudio", "JointJogTool.StepSize", _mechNumStepSize.Value);
        }

        private void LengthAngle_ActiveMeasuringUnitChanged(object sender, EventArgs e)
        {
            // The step controls exist once a mechanism has been shown.
            if (_labelStepUnits != null)
                UpdateControls();
            // Limits and positions are reloaded so the sliders and the TCP readout follow the new
            // unit.
            if (_mechanism != null)
            {
                UpdateSliderOuterLimits();
                UpdateSliderInnerLimits();
                UpdateSliderValues(true);
            }
        }

        /// <summary>
        /// Parses an item such as "M:J3" into mechanism name "M" and joint number 3, since Remove
        /// drops the leading "J". The first external mechanism with that name is chosen, and the
        /// joint's type sets the slider's quantity and step deltas. The lock checkbox is enabled
        /// only for non-linear mechanisms that have flanges. When it is disabled it is also
        /// unchecked, and its CheckedChanged handler then clears the lock.
        /// </summary>
        private void comboExtJoints_SelectedIndexChanged(object sender, EventArgs e)
        {
            string strSelMech = (string)((ComboBox)sender).SelectedItem;
            string[] parts = strSelMech.Split(':');
            string strMech = parts[0];
            string strJoint = parts[1];
            strJoint = strJoint.Remove(0, 1);
            _extJointNumber = Int32.Parse(strJoint);

            _selExtMech = _extMechanisms.Find(m => m.Name == strMech);
            JointType[] extTypes = _selExtMech.GetJointTypes();
            _extJointType = extTypes[_extJointNumber - 1];
            _bExtPrismatic = (_extJointType == JointType.Prismatic);
            _sliderExtAxis.Quantity = _bExtPrismatic ? Quantity.Length : Quantity.Angle;
            // The external entry is last in _joints; its type sets the slider's step deltas.
            _joints[_joints.Count - 1] = new JointData(_sliderExtAxis, null, _extJointType, 0);
            UpdateControls();

            // Recomputed for each choice, because attachment is checked against the newly selected
            // external mechanism.
            _bExtAxisMovesRobot = this.IsMovedBaseFrame();

            _sliderExtAxis.Name = _selExtMech.Name + ":J" + _extJointNumber;
            _toolTip.SetToolTip(_sliderExtAxis, _sliderExtAxis.Name);

            // Limits and the slider value are reloaded for the joint just chosen.
            UpdateSliderOuterLimits();
            UpdateSliderInnerLimits();
            UpdateSliderValues(true);

            _checkboxLockTCP.Enabled =
                (_selExtMech.MechanismType != MechanismType.Linear &&
                    _selExtMech.GetFlanges().Length != 0);
            if (_checkboxLockTCP.Enabled == false)
                _checkboxLockTCP.Checked = false;
        }

        /// <summary>
        /// Checking the box saves the current robot flange pose relative to the external flange.
        /// Unchecking it only clears the flag and leaves the saved matrices unused.
        /// </summary>
        private void checkboxLockTCP_CheckedChanged(object sender, EventArgs e)
        {
            if (_checkboxLockTCP.Checked == true)
            {
                _isLockedTcp = true;
                SaveValuesForLockTCP();
            }
            else
                _isLockedTcp = false;
        }

        /// <summary>
        /// Checking the box draws the planes from the current pose. Unchecking it deletes both
        /// plane graphics.
        /// </summary>
        private void m_checkboxShowArmPlanes_CheckedChanged(object sender, EventArgs e)
        {
            if (_checkboxShowArmPlanes.Checked == true)
            {
                UpdatePlanes();
            }
            else
            {
                if (_armPlane != null)
                {
                    _armPlane.Delete();
                    _armPlane = null;
                }
                if (_refPlane != null)
                {
                    _refPlane.Delete();
                    _refPlane = null;
                }
            }
        }

        /// <summary>
        /// Reacts only to changes of the shown mechanism while it is a multi-axis robot. If the
        /// panel was built without multi-axis support, the selection logic reruns to rebuild it.
        /// UpdatePlanes then redraws only if the arm-plane checkbox is checked.
        /// </summary>
        private void Station_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            if (e != null && e.ChangedObject == _mechanism && _mechanism.MultiAxisRobot == true)
            {
                if (_bMultiAxisMech == false)
                    MechanismJointJogTool_SelectionChanged(this, new EventArgs());

                UpdatePlanes();
            }
        }

        /// <summary>
        /// Loads the static limits into the outer range of each robot slider, indexed by its mapped
        /// joint index. The external slider takes entry n−1 of its own mechanism's static limits.
        /// </summary>
        private void UpdateSliderOuterLimits()
        {
            if (_mechanism != null)
            {
                double[] arrMin;
                double[] arrMax;
                _mechanism.GetStaticJointLimits(out arrMin, out arrMax);
                foreach (JointData data in _joints.GetRange(0, arrMin.GetLength(0)))
                {
                    data.slider.OuterMinLimit = arrMin[data.jointIndex];
                    data.slider.OuterMaxLimit = arrMax[data.jointIndex];
                }
                if (_hasExternalAxis)
                {
                    _selExtMech.GetStaticJointLimits(out arrMin, out arrMax);
                    _sliderExtAxis.OuterMinLimit = arrMin[_extJointNumber - 1];
                    _sliderExtAxis.OuterMaxLimit = arrMax[_extJointNumber - 1];
                }
            }
        }

        /// <summary>
        /// Works like UpdateSliderOuterLimits, but reads GetJointLimits and sets the inner range.
        /// </summary>
        private void UpdateSliderInnerLimits()
        {
            if (_mechanism != null)
            {
                double[] arrMin;
                double[] arrMax;
                _mechanism.GetJointLimits(out arrMin, out arrMax);
                foreach (JointData data in _joints.GetRange(0, arrMin.GetLength(0)))
                {
                    data.slider.InnerMinLimit = arrMin[data.jointIndex];
                    data.slider.InnerMaxLimit = arrMax[data.jointIndex];
                }
                if (_hasExternalAxis)
                {
                    _selExtMech.GetJointLimits(out arrMin, out arrMax);
                    _sliderExtAxis.InnerMinLimit = arrMin[_extJointNumber - 1];
                    _sliderExtAxis.InnerMaxLimit = arrMax[_extJointNumber - 1];
                }
            }
        }

        /// <summary>
        /// Turns off slider-driven jogging for the duration of the writes, so assigning slider
        /// values does not move the mechanism again, and turns it back on at the end.
        /// </summary>
        private void UpdateSliderValues(bool updateTCP = true)
        {
            _isSetValueAllowed = false;
            if (_mechanism != null)
            {
                double[] jointValues = _mechanism.GetJointValues();

                foreach (JointData data in _joints.GetRange(0, jointValues.GetLength(0)))
                {
                    data.slider.Value = jointValues[data.jointIndex];
                }

                if (_mechanism.MechanismType == MechanismType.Serial)
                {
                    _labelCfgVal.Text = "";
                    ConfigurationData cfgData = _mechanism.GetConfiguration();
                    // Shows the configuration as Cf1, Cf4, Cf6 and Cfx separated by spaces.
                    _labelCfgVal.Text = cfgData.Cf1.ToString() + " " + cfgData.Cf4.ToString() + " " + cfgData.Cf6.ToString() + " " + cfgData.Cfx.ToString();
                }

                if (updateTCP)
                {
                    Matrix4 mat;
                    // Uses the task's active tool frame when there is one. Otherwise it builds a
                    // local tool pose, which is the first tooldata frame for linear mechanisms and
                    // the first flange's link matrix times its offset for other types, or identity
                    // when neither exists. That pose is multiplied onto the mechanism's global
                    // matrix. The readout shows the translation's x, y and z converted from SI to
                    // the display unit.
                    if ((_mechanism.Task != null) && (_mechanism.Task.ActiveTool != null))
                        mat = _mechanism.Task.ActiveTool.Frame.GlobalMatrix;
                    else
                    {
                        // determine active tool data, start from mechanism base
                        Matrix4 matLocalTool = Matrix4.Identity;
                        if (_mechanism.MechanismType == MechanismType.Linear)
                        {
                            ToolDataInfo[] toolInfo = _mechanism.GetToolDataInfo();
                            if (toolInfo.Length > 0)
                                matLocalTool = toolInfo[0].ToolFrame;
                        }
                        else
                        {
                            if (_mechanism.GetFlanges().Length > 0)
                            {
                                Flange flange = _mechanism.GetFlanges()[0];
                                matLocalTool = flange.Link.Transform.Matrix * flange.Offset;
                            }
                        }
                        mat = _mechanism.Transform.GlobalMatrix * matLocalTool;
                    }

                    _labelTcpVal.Text =
                            Quantity.Length.ActiveMeasuringUnit.ConvertFromSIToDisplayString(mat.Translation.x) + " " +
                            Quantity.Length.ActiveMeasuringUnit.ConvertFromSIToDisplayString(mat.Translation.y) + " " +
                            Quantity.Length.ActiveMeasuringUnit.ConvertFromSIToDisplayString(mat.Translation.z);
                }
            }

            // The external slider is refreshed from the selected joint of its own mechanism.
            if (_hasExternalAxis)
            {
                _sliderExtAxis.Value = _selExtMech.GetJointValues()[_extJointNumber - 1];
            }
            _isSetValueAllowed = true;
        }

        /// <summary>
        /// For the external slider, a copy of the original values is kept. With the TCP locked,
        /// redraw is suspended, the external joint is moved, and inverse kinematics tries to bring
        /// the robot back to the locked pose. If that fails, the external joint is restored. For
        /// robot sliders, the full joint array is rebuilt from the first N sliders at their mapped
        /// indices. The finally block always turns redraw back on.
        /// </summary>
        private async System.Threading.Tasks.Task SetJointValuesFromSliders(SliderEx slider)
        {
            try
            {
                if (slider.IsExtAxis)
                {
                    double[] extJointValuesOrig = _selExtMech.GetJointValues();
                    double[] extjointValues = _selExtMech.GetJointValues();
                    extjointValues[_extJointNumber - 1] = _sliderExtAxis.Value;

                    if (_isLockedTcp)
                    {
                        GraphicControl.SuspendUpdate = true;
                        _selExtMech.SetJointValues(extjointValues, false);

                        bool bSuccess = await TryReachLockedTCP();

                        if (bSuccess == false)
                            _selExtMech.SetJointValues(extJointValuesOrig, false);
                    }
                    else
                    {
                        _selExtMech.SetJointValues(extjointValues, false);
                    }
                }
                else
                {
                    double[] jointValues = new double[_mechanism.GetJointValues().GetLength(0)];
                    foreach (JointData data in _joints.GetRange(0, jointValues.GetLength(0)))
                    {
                        jointValues[data.jointIndex] = data.slider.Value;
                    }

                    _mechanism.SetJointValues(jointValues, false);
                    _picker.UpdateMultiRobotJog(_mechanism);

                    // Moving the robot while the TCP is locked makes its new pose the one that is
                    // held from then on.
                    if (_isLockedTcp)
                        SaveValuesForLockTCP();
                }

                GraphicControl.UpdateAll();
            }
            finally
            {
                GraphicControl.SuspendUpdate = false;
            }
        }

        /// <summary>
        /// Collects candidate external mechanisms from every mechanical unit of every controller in
        /// the active station. Each candidate must share the shown mechanism's task and must not be
        /// the mechanism itself, a duplicate, a serial mechanism or one with no joints. The TCP
        /// lock is reset as well.
        /// </summary>
        private void UseExtAxis()
        {
            _hasExternalAxis = false;
            _extMechanisms.Clear();
            _isLockedTcp = false;
            _bExtPrismatic = false;

            foreach (RsIrc5Controller c in Station.ActiveStation.Irc5Controllers)
            {
                foreach (RsMechanicalUnit u in c.MechanicalUnits)
                {
                    var m = u.Mechanism;
                    if (m != null && m != _mechanism && m.Task == _mechanism.Task)
                    {
                        if (!_extMechanisms.Contains(m) &&
                            m.MechanismType != MechanismType.Serial &&
                            m.GetJointValues().Length != 0) // A simulated coordinated Ext Axis has 0 joints :(
                        {
                            // When both mechanisms are of type External, a candidate is kept only
                            // if one of them is attached to the other, in either direction.
                            if (m.MechanismType == MechanismType.External && _mechanism.MechanismType == MechanismType.External)
                            {
                                Mechanism mechToolCheck;
                                Mechanism mechTrackCheck;

                                mechToolCheck = AttachmentSupport.GetAttachedMechanism(m);
                                mechTrackCheck = AttachmentSupport.GetAttachedMechanism(_mechanism);
                                if (mechToolCheck != _mechanism)
                                {
                                    if (mechTrackCheck != m)
                                        continue;
                                }
                            } 

                            _hasExternalAxis = true;
                            _extMechanisms.Add(m);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only a serial mechanism can count as multi-axis. Every other type leaves the flag false.
        /// </summary>
        private void CheckMultiAxis()
        {
            _bMultiAxisMech = false;

            if (_mechanism.MechanismType != MechanismType.Serial)
                return;

            _bMultiAxisMech = _mechanism.MultiAxisRobot;
        }

        /// <summary>
        /// Saves the robot's first flange pose and its pose relative to the external flange that
        /// belongs to the selected joint. If the flange-index lookup throws, flange 0 is used.
        /// Because inverse(external) × robot is stored, multiplying the external flange's later
        /// pose by it gives the robot flange pose that keeps the same relation.
        /// </summary>
        private void SaveValuesForLockTCP()
        {
            if (_isLockedTcp)
            {
                Flange robFlange = _mechanism.GetFlanges()[0];
                _SavedFlangeTf = robFlange.GlobalMatrix;

                int extFLIndex = 0;
                try
                {
                    extFLIndex = RobotStudio.Services.Controller.VcManager.GetFlangeIndexFromMechJoint(_selExtMech, _extJointNumber - 1);
                }
                catch (Exception)
                {
                }

                Flange extFlange = _selExtMech.GetFlanges()[extFLIndex];
                Matrix4 matExFl = extFlange.GlobalMatrix;
                matExFl.InvertRigid();

                _matMech2ExtFL = matExFl * _SavedFlangeTf;
            }
        }

        /// <summary>
        /// For each joint, converts the step from the active angle or length unit to SI. The small
        /// delta is that value, the large delta is ten times it and the fine-tune delta is a tenth
        /// of it. For example, a step of 2 with degrees active gives 2°, 20° and 0.2°, each in
        /// radians. The unit label lists the length unit, a slash and the angle unit, as the joint
        /// types require.
        /// </summary>
        private void UpdateControls()
        {
            foreach (JointData data in _joints)
            {
                if (data.label != null)
                    data.label.Text = data.type == JointType.Rotational ? Quantity.Angle.ActiveMeasuringUnit.DisplayName : Quantity.Length.ActiveMeasuringUnit.DisplayName;

                double si = (data.type == JointType.Rotational) ? Quantity.Angle.ActiveMeasuringUnit.ConvertToSI(_mechNumStepSize.Value) : Quantity.Length.ActiveMeasuringUnit.ConvertToSI(_mechNumStepSize.Value);
                data.slider.LargeDelta = 10 * si;
                data.slider.SmallDelta = si;
                data.slider.FineTuneDelta = 0.1 * si;
            }

            _labelStepUnits.Text = "";
            if (_prismaticJoints)
                _labelStepUnits.Text += Quantity.Length.ActiveMeasuringUnit.DisplayName;

            if (_prismaticJoints && _rotationalJoints)
                _labelStepUnits.Text += "/";

            if (_rotationalJoints)
                _labelStepUnits.Text += Quantity.Angle.ActiveMeasuringUnit.DisplayName;
        }

        /// <summary>
        /// Computes the flange target. When the robot rides on the external mechanism, the target
        /// is the saved global flange pose. Otherwise it is the external flange's new pose (link
        /// global matrix × offset) times the saved relation. The target is expressed in the robot
        /// base frame and solved with an identity tool. No solution returns false, and otherwise
        /// the result of SetJointValues is returned.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> TryReachLockedTCP()
        {
            Matrix4 targetFlangeTf;


            if (_bExtAxisMovesRobot)
                targetFlangeTf = _SavedFlangeTf;
            else
            {
                int extFLIndex = 0;
                try
                {
                    extFLIndex = RobotStudio.Services.Controller.VcManager.GetFlangeIndexFromMechJoint(_selExtMech, _extJointNumber - 1);
                }
                catch (Exception)
                {
                }

                Flange extFlange = _selExtMech.GetFlanges()[extFLIndex];
                targetFlangeTf = extFlange.Link.Transform.GlobalMatrix * extFlange.Offset * _matMech2ExtFL;
            }

            Matrix4 matBase = _mechanism.Transform.GlobalMatrix;
            matBase.InvertRigid();
            double[] rgJoints = await _mechanism.CalculateInverseKinematicsAsync(matBase * targetFlangeTf, Matrix4.Identity, false);

            if (rgJoints == null)
                return false;

            return _mechanism.SetJointValues(rgJoints, false);
        }

        /// <summary>
        /// True when the robot appears among the children attached to the selected external
        /// mechanism.
        /// </summary>
        private bool IsMovedBaseFrame()
        {
            return AttachmentSupport.GetAttachedChildren(_selExtMech, true).Contains(_mechanism);
        }

        /// <summary>
        /// When the external slider moved, the external mechanism is committed first. The robot is
        /// always committed because a locked TCP may have moved it too. Any exception is discarded.
        /// </summary>
        private async void CommitJointValues(bool extAxis)
        {
            try
            {
                if (extAxis)
                    await RobotStudio.API.Internal.ControllerHelper.CommitJointValues(_selExtMech);

                await RobotStudio.API.Internal.ControllerHelper.CommitJointValues(_mechanism);

            }
            catch
            {
                // ignored
            }

        }

        /// <summary>
        /// Names the undo step after the moved slider. An external move uses the external joint
        /// number. A robot move uses the slider's position plus one, found by a linear search, so
        /// the third slider gives "J3". A sender that is not found gives _joints.Count plus one.
        /// </summary>
        private void BeginUndoStep(object sender)
        {
            string strStep;
            if (sender == _sliderExtAxis)
            {
                strStep = ObjectToolResource.JOINT_JOG + " " + ObjectToolResource.EXT_AXIS + " " + _extJointNumber;
            }
            else
            {
                int jointIndex;
                for (jointIndex = 0; jointIndex < _joints.Count; jointIndex++)
                {
                    if (_joints[jointIndex].slider == sender)
                        break;
                }
                strStep = ObjectToolResource.JOINT_JOG + " J" + (jointIndex + 1);
            }
            ABB.Robotics.RobotStudio.Project.UndoContext.BeginUndoStep(strStep);
        }

        /// <summary>
        /// Runs only while the arm-plane checkbox exists and is checked and a mechanism is shown.
        /// If the arm-plane query fails, the existing graphics are left untouched. Otherwise both
        /// planes are deleted and redrawn, the reference plane at P0 and the arm plane at P1, both
        /// at the base angle. The arm plane turns red whenever s1afternode is nonzero, and both
        /// follow the mechanism's visibility.
        /// </summary>
        private void UpdatePlanes()
        {
            if ((_checkboxShowArmPlanes == null) || (_checkboxShowArmPlanes.Checked == false))
                return;

            if (_mechanism == null)
                return;

            Matrix4 refPointP0 = new Matrix4();
            Matrix4 refPointP1 = new Matrix4();

            double axis1angle = 0.0;
            double baseAngle = 0.0;
            int s1afternode = 0;

            if (!RobotStudio.API.Internal.ControllerHelper.GetArmPlaneInfo(_mechanism,
                                out refPointP0, out refPointP1, out axis1angle, out baseAngle, out s1afternode))
                return;

            Color color = Color.FromArgb(100, Color.WhiteSmoke);
            Color colorAlert = Color.FromArgb(100, Color.Red);
            Station st = Station.ActiveStation;

            if (_refPlane != null)
            {
                _refPlane.Delete();
                _refPlane = null;
            }
            _refPlane = st.TemporaryGraphics.DrawSurfaceRectangle(refPointP0, baseAngle, 0.3, color);
            _refPlane.Visible = _mechanism.Visible;

            if (_armPlane != null)
            {
                _armPlane.Delete();
                _armPlane = null;
            }
            _armPlane = st.TemporaryGraphics.DrawSurfaceRectangle(refPointP1, baseAngle, 0.3,
                                    s1afternode == 0 ? color : colorAlert);
            _armPlane.Visible = _mechanism.Visible;
        }

        /// <summary>
        /// After an undo or redo, the sliders are reloaded from the mechanism's restored values. If
        /// the mechanism no longer belongs to any project, the tool is closed.
        /// </summary>
        protected override void OnUndoRedo()
        {
            UpdateSliderValues();

            // mechanism has been deleted
            if (_mechanism != null && _mechanism.ContainingProject == null)
                this.CloseTool();
        }
    }
}
