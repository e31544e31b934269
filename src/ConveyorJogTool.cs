/*
 * A RobotStudio tool control that jogs the one selected conveyor with a slider, measured against a
 * chosen conveyor connection and work object. A selection change fills the connection list, which
 * fills the work-object list, which recomputes the slider's limits and position. Each slider
 * change is sent as the difference from the last value through an async updater to the layout's
 * jog. `_enableJogging` blocks that while code itself sets the slider. While a simulation runs,
 * input is disabled and the slider follows the helper's WorkObjectMoved event. Static dictionaries
 * shared by every instance remember the last connection per conveyor and the last work object per
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;

using RobotStudio.API.Internal;
using ABB.Robotics.Math;

namespace ValleTia.ObjectToolControls
{
    public class ConveyorJogTool : ToolControlBase
    {
        private Conveyor _cnv;
        /// <summary>
        /// Written when the connection selector changes. Read as the fallback choice when the
        /// connection list is rebuilt, and to find the helper to follow during simulation.
        /// </summary>
        private static Dictionary<Conveyor, ConveyorConnection> _lastSelectedConnection = new Dictionary<Conveyor, ConveyorConnection>();
        private static Dictionary<ConveyorConnection, RsWorkObject> _lastSelectedWorkObject = new Dictionary<ConveyorConnection, RsWorkObject>();
        /// <summary>
        /// Gate for sliderJog_ValueChanged: code sets it false around its own writes to
        /// sliderJog.Value so that they do not jog the conveyor.
        /// </summary>
        private bool _enableJogging;
        /// <summary>
        /// Slider value at the last jog or the last programmatic set. A jog moves by the
        /// difference: with 100 stored and the slider at 130, the conveyor is jogged by 30.
        /// </summary>
        private double _lastValue;
        private ValleTia.GUISupport.SliderEx sliderJog;

        private ConveyorConnection Connection
        {
            get { return connectionSelector.SelectedItem as ConveyorConnection; }
        }

        private RsWorkObject Wobj
        {
            get { return wobjSelector.SelectedItem as RsWorkObject; }
        }

        private ConveyorObject ConveyorObject
        {
            get
            {
                // Null when no work object is selected or when its user frame does not follow a
                // ConveyorObject.
                return Wobj?.GetUserFrameFollowObject() as ConveyorObject;
            }
        }

        private AsyncValueUpdater<double> _jogConveyor;
        /// <summary>The helper whose WorkObjectMoved this tool follows while a simulation runs.</summary>
        private ConveyorConnectionWorkobjectHelper _wobjHelper;

        public ConveyorJogTool()
        {
            InitializeComponent();

            base.NeedsSelection = true;
            base.StickySelection = true;
            base.SupportsSelectionChange = false;

            // The lambda reads _cnv when it runs, so jogs go to whichever conveyor is selected at
            // that moment.
            _jogConveyor = new AsyncValueUpdater<double>(value => _cnv.Layout.JogConveyor(value));

            base.Deactivate += new EventHandler(ConveyorJogTool_Deactivate);
            base.Activate += new EventHandler(ConveyorJogTool_Activate);
            base.SelectionChanged += new EventHandler(ConveyorJogTool_SelectionChanged);
        }

        private void ConveyorJogTool_SelectionChanged(object sender, EventArgs e)
        {
            // Single throws unless exactly one object is selected, and the cast throws if that
            // object is not a Conveyor.
            _cnv = (Conveyor)base.Selection.Single();
            _enableJogging = true;
            UpdateConnectionSelector();
            UpdateWobjSelector();
            // The quantity is set after the selectors have already computed limits once, and the
            // next line recomputes them.
            sliderJog.Quantity = _cnv.IsRotational ? Quantity.Angle : Quantity.Length;
            UpdateSliderLimits();

            if (Simulator.State == SimulationState.Running)
                UpdateForSimulation();
        }

        private void ConveyorJogTool_Activate(object sender, EventArgs e)
        {
            // The handlers are attached only while the tool is active; Deactivate removes them
            // again.
            ProjectObject.ProjectObjectChanged += ProjectObject_ProjectObjectChanged;
            Simulator.StateChanged += Simulator_StateChanged;
        }

        private void ConveyorJogTool_Deactivate(object sender, EventArgs e)
        {
            ProjectObject.ProjectObjectChanged -= ProjectObject_ProjectObjectChanged;
            Simulator.StateChanged -= Simulator_StateChanged;
        }

        /// <summary>
        /// Any state other than Running restores user input, stops following the helper and
        /// rebuilds the work-object list. Rebuilding drops items that WobjHelper_WorkObjectMoved
        /// added but the filter would not list.
        /// </summary>
        private void Simulator_StateChanged(object sender, EventArgs e)
        {
            if (Simulator.State == SimulationState.Running)
                UpdateForSimulation();
            else
            {
                sliderJog.Enabled = true;
                wobjSelector.Enabled = true;
                connectionSelector.Enabled = true;
                // _wobjHelper is not cleared, but removing a handler that is not attached has no
                // effect.
                if (_wobjHelper != null)
                    _wobjHelper.WorkObjectMoved -= WobjHelper_WorkObjectMoved;
                UpdateWobjSelector();
            }
        }

        private void UpdateForSimulation()
        {
            // prevent user input during simulation
            sliderJog.Enabled = false;
            wobjSelector.Enabled = false;
            connectionSelector.Enabled = false;

            // ensure update of slider ui if conveyor moves inside Simulator
            if (_lastSelectedConnection.TryGetValue(_cnv, out var connection) &&
                _cnv.Layout.ConveyorConnectionWorkobjectHelpers.TryGetValue(connection, out var wobjHelper))
            {
                // The handler is attached only when a helper exists for the last connection
                // remembered for this conveyor, and detached when the simulation stops.
                _wobjHelper = wobjHelper;
                wobjHelper.WorkObjectMoved += WobjHelper_WorkObjectMoved;
            }
        }

        /// <summary>
        /// Only three changes matter: any work object, a connection whose parent is the current
        /// conveyor, and an item added to the current conveyor's layout. Anything else is ignored.
        /// </summary>
        private void ProjectObject_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            var changedWobj = e.ChangedObject as RsWorkObject;
            var changedConnection = e.ChangedObject as ConveyorConnection;
            var changedLayout = e.ChangedObject as ConveyorLayout;

            if (changedWobj != null)
            {
                // If the workobject is moved the selector may be outdated.
                UpdateWobjSelector();
            }
            else if (changedConnection != null
                && changedConnection.Parent == _cnv)
            {
                UpdateConnectionSelector();
            }
            else if (changedLayout != null 
                && changedLayout == _cnv.Layout
                && e.ChangeType == ProjectObjectChangeType.ItemAdded)
            {
                UpdateConnectionSelector();
            }
        }

        private void UpdateWobjSelector()
        {
            RsWorkObject selected = Wobj;
            wobjSelector.Items.Clear();
            // Without a connection the list stays empty and UpdateSliderLimits falls back to the
            // unconnected range.
            RsIrc5Controller controller = Connection?.Irc5Controller;

            if (controller != null)
            {
                controller.MechanicalUnits.Single(mu => mu.Name == Connection.MechanicalUnitName);

                // Work objects from all tasks whose user frame is moved by the connection's
                // mechanical unit and that follow some object.
                var workObjects = controller.Tasks
                    .SelectMany(t => t.DataDeclarations)
                    .OfType<RsWorkObject>()
                    .Where(wobj => wobj.UserFrameMechanicalUnit == Connection.MechanicalUnitName
                        && wobj.GetUserFrameFollowObject() != null);
                wobjSelector.Items.AddRange(workObjects.ToArray());

                // Choice order: keep the current item if it is still listed, else the one
                // remembered for this connection, else the only item; otherwise nothing is
                // selected.
                if (selected != null && wobjSelector.Items.Contains(selected))
                    wobjSelector.SelectedItem = selected;
                else if (_lastSelectedWorkObject.TryGetValue(Connection, out var lastSelectedWorkObject)
                    && wobjSelector.Items.Contains(lastSelectedWorkObject))
                    wobjSelector.SelectedItem = lastSelectedWorkObject;
                else if (wobjSelector.Items.Count == 1)
                    wobjSelector.SelectedItem = wobjSelector.Items[0];
            }

            UpdateSliderLimits();
        }

        private void UpdateConnectionSelector()
        {
            var connection = Connection;
            connectionSelector.Items.Clear();
            // Lists every connection of the conveyor's layout, not just those whose parent is this
            // conveyor.
            connectionSelector.Items.AddRange(_cnv.Layout.ConveyorConnections.ToArray());

            // Same order as for work objects, but this falls back to the first item whenever any
            // exist.
            if (connection != null && connectionSelector.Items.Contains(connection))
                connectionSelector.SelectedItem = connection;
            else if (_lastSelectedConnection.TryGetValue(_cnv, out var lastSelectedConnection)
                && connectionSelector.Items.Contains(lastSelectedConnection))
                connectionSelector.SelectedItem = lastSelectedConnection;
            else if (connectionSelector.Items.Count > 0)
                connectionSelector.SelectedItem = connectionSelector.Items[0];

            // Called explicitly because reselecting the same item may not raise
            // SelectedIndexChanged.
            UpdateWobjSelector();
        }

        private void UpdateSliderLimits()
        {
            double outerMax, outerMin, currentPosition;

            // Connected mode: positions are relative to the connection's TravelOffset. With
            // BeltRange 2000 and TravelOffset 500, the range is -500..1500.
            if (Connection != null && Wobj != null)
            {
                sliderJog.ShowLimits = true;

                double beltRange = _cnv.ConveyorParameterization.BeltRange;
                outerMax = beltRange - Connection.TravelOffset;
                outerMin = -Connection.TravelOffset;

                _enableJogging = false;
                // Example: TravelDistance 800, object Position 100, TravelOffset 500 and
                // SynchronizationSwitchOffset 50 give 350. A null switch offset counts as 0.
                if (ConveyorObject != null)
                    currentPosition = (_cnv.TravelDistance + ConveyorObject.Position) 
                        - Connection.TravelOffset
                        - (Connection.SynchronizationSwitchOffset ?? 0);
                else
                    currentPosition = Connection.ConnectedObjectPosition - Connection.TravelOffset;

                // The limits widen to include the current position, so the value set below is
                // never outside the range.
                if (outerMax < currentPosition)
                    outerMax = currentPosition;

                if (outerMin > currentPosition)
                    outerMin = currentPosition;
                
                sliderJog.InnerMaxLimit = sliderJog.OuterMaxLimit = outerMax;
                sliderJog.InnerMinLimit = sliderJog.OuterMinLimit = outerMin;
                sliderJog.Value = currentPosition;
                _lastValue = sliderJog.Value;
                _enableJogging = true;
            }
            else
            {
                // Unconnected mode: a symmetric range of a quarter belt. BeltRange 2000 gives
                // -500..500.
                sliderJog.ShowLimits = false;
                double beltRange = _cnv.ConveyorParameterization.BeltRange;
                var innerMax = sliderJog.InnerMaxLimit;
                var innerMin = sliderJog.InnerMinLimit;
                sliderJog.InnerMaxLimit = sliderJog.OuterMaxLimit = beltRange / 4;
                sliderJog.InnerMinLimit = sliderJog.OuterMinLimit = -beltRange / 4;
                _enableJogging = false;
                // The slider resets to 0 only when the limits actually changed, so repeated calls
                // keep its current position.
                if (!innerMax.AlmostEquals(sliderJog.InnerMaxLimit) || !innerMin.AlmostEquals(sliderJog.InnerMinLimit))
                    sliderJog.Value = 0;
                _lastValue = sliderJog.Value;
                _enableJogging = true;
            }
        }

        /// <summary>
        /// Records the choice before rebuilding the work-object list, so that the rebuild can use
        /// it.
        /// </summary>
        private void connectionSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            // When the connection changes we select the last workobject 
            // for this connection in this session.
            _lastSelectedConnection[_cnv] = Connection;
            UpdateWobjSelector();
        }

        private void WobjHelper_WorkObjectMoved(object sender, WorkObjectMovedEventArgs e)
        {
            if (Connection == null)
                return;

            // The moved work object is added to the list if missing and then selected, so the
            // limits are recomputed for it.
            if (wobjSelector.SelectedItem != e.WorkObject)
            {
                if (!wobjSelector.Items.Contains(e.WorkObject))
                    wobjSelector.Items.Add(e.WorkObject);

                wobjSelector.SelectedItem = e.WorkObject;
                UpdateSliderLimits();
            }

            // suppress jogging while the slider follows the work object
            _enableJogging = false;
            sliderJog.Value = e.Position;
            _enableJogging = true;
        }

        private void wobjSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            _lastSelectedWorkObject[Connection] = Wobj;
            UpdateSliderLimits();
        }

        /// <summary>
        /// async void: exceptions cannot reach a caller, so they are caught and logged here.
        /// </summary>
        private async void sliderJog_ValueChanged(object sender, EventArgs e)
        {
            if (!_enableJogging)
                return;

            try
            {
                var task = _jogConveyor.Set(sliderJog.Value - _lastValue);
                // _lastValue is updated before awaiting, so changes made while a jog is pending
                // send only their own difference. Moving 0 to 10 sends 10, then 10 to 15 sends 5.
                _lastValue = sliderJog.Value;
                await task;
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }
        }

        private void sliderJog_EndDrag(object sender, EventArgs e)
        {
            // Without a connection and work object, releasing the slider recentres it on 0.
            // _lastValue is reset first, so the resulting change sends a zero jog and the conveyor
            // stays where it was.
            if (Connection == null || Wobj == null)
            {
                _lastValue = 0;
                sliderJog.Value = 0;
                return;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Detaches from the helper so that it no longer calls into the disposed control.
            if (_wobjHelper != null)
                _wobjHelper.WorkObjectMoved -= WobjHelper_WorkObjectMoved;
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox connectionSelector;
        private System.Windows.Forms.ComboBox wobjSelector;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox refGroup;

        /// <summary>
        /// Designer layout; it wires the slider's EndDrag and ValueChanged events and both
        /// selectors' SelectedIndexChanged events to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConveyorJogTool));
            this.sliderJog = new ValleTia.GUISupport.SliderEx();
            this.label1 = new System.Windows.Forms.Label();
            this.connectionSelector = new System.Windows.Forms.ComboBox();
            this.wobjSelector = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.refGroup = new System.Windows.Forms.GroupBox();
            this.refGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // sliderJog
            // 
            resources.ApplyResources(this.sliderJog, "sliderJog");
            this.sliderJog.AllowEdit = true;
            this.sliderJog.BackColor = System.Drawing.Color.Transparent;
            this.sliderJog.FineTune = false;
            this.sliderJog.FineTuneDelta = 1D;
            this.sliderJog.InnerMaxLimit = 100D;
            this.sliderJog.InnerMinLimit = -100D;
            this.sliderJog.IsExtAxis = false;
            this.sliderJog.LargeDelta = 10D;
            this.sliderJog.Name = "sliderJog";
            this.sliderJog.OuterMaxLimit = 100D;
            this.sliderJog.OuterMinLimit = -100D;
            this.sliderJog.RubberBandMode = false;
            this.sliderJog.ShowButtons = true;
            this.sliderJog.ShowLimits = true;
            this.sliderJog.ShowSliderValue = true;
            this.sliderJog.SmallDelta = 1D;
            this.sliderJog.Value = 0D;
            this.sliderJog.EndDrag += new System.EventHandler(this.sliderJog_EndDrag);
            this.sliderJog.ValueChanged += new System.EventHandler(this.sliderJog_ValueChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // connectionSelector
            // 
            resources.ApplyResources(this.connectionSelector, "connectionSelector");
            this.connectionSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.connectionSelector.FormattingEnabled = true;
            this.connectionSelector.Name = "connectionSelector";
            this.connectionSelector.SelectedIndexChanged += new System.EventHandler(this.connectionSelector_SelectedIndexChanged);
            // 
            // wobjSelector
            // 
            resources.ApplyResources(this.wobjSelector, "wobjSelector");
            this.wobjSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.wobjSelector.FormattingEnabled = true;
            this.wobjSelector.Name = "wobjSelector";
            this.wobjSelector.SelectedIndexChanged += new System.EventHandler(this.wobjSelector_SelectedIndexChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // refGroup
            // 
            resources.ApplyResources(this.refGroup, "refGroup");
            this.refGroup.Controls.Add(this.label2);
            this.refGroup.Controls.Add(this.label3);
            this.refGroup.Controls.Add(this.connectionSelector);
            this.refGroup.Controls.Add(this.wobjSelector);
            this.refGroup.Name = "refGroup";
            this.refGroup.TabStop = false;
            // 
            // ConveyorJogTool
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.refGroup);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.sliderJog);
            this.Name = "ConveyorJogTool";
            this.refGroup.ResumeLayout(false);
            this.refGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
