/*
 * Provides a jog panel that moves the active tool of a single selected serial robot, either in
 * steps while a button is held or to a pose typed into the text boxes. Selecting an object sets
 * the mechanism, its base frame and the multi-axis layout, and the boxes then show the tool pose
 * in the reference frame chosen in the combo box. A held button runs StartDeltaJog, then timer
 * ticks that each call DoDeltaMove, then EndDeltaJog. Both step jogs and typed poses end in
 * MoveToAbs, which solves inverse kinematics and sets joint values inside an undo step before the
 * joints are committed. The jog state lives in m_startPos, m_accDelta, m_deltaAxis and the signed
 * step fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.Math;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;

using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;

namespace ValleTia.ObjectToolControls
{
	/// <summary>
	/// Tool window whose controls all act on the one mechanism held in m_mechanism; most handlers
	/// return early or are disabled while it is null.
	/// </summary>
	public class MechanismLinearJogTool : ToolControlBase
	{
		#region Instance variables

		/// <summary>
		/// The selected serial mechanism, or null when the selection is not exactly one such
		/// device; Mechanism_JointValuesChanged is subscribed only on the current instance.
		/// </summary>
		private Mechanism m_mechanism;

		/// <summary>
		/// Length move increment
		/// </summary>
		private double m_deltaMove;
		/// <summary>
		/// Angular move increment
		/// </summary>
		private double m_deltaMoveR;
		/// <summary>
		/// Current axis, this is set in b1 and b2 mouse down
		/// </summary>
		private string m_deltaAxis;

		/// <summary>
		/// Set by any key other than Enter or Escape in a pose box and cleared on focus, so a box
		/// that only gained and lost focus does not move the robot.
		/// </summary>
		private bool m_edited;
		/// <summary>
		/// Taken from the active graphic control in the Load handler, so jogging and typed moves
		/// need Load to have run first.
		/// </summary>
		private GraphicPicker m_picker;

		/// <summary>
		/// Sum of the signed steps taken since the current jog began; DoDeltaMove applies this sum
		/// to m_startPos instead of chaining step on step, and EndDeltaJog resets it to zero.
		/// </summary>
		private double m_accDelta;
		/// <summary>
		/// Global tool frame captured at the start of each jog or typed move, so every step is
		/// measured from one fixed pose.
		/// </summary>
		private Matrix4 m_startPos = Matrix4.Identity;
		/// <summary>
		/// Mechanism base frame used to turn a global target into a base-relative pose; the
		/// calibration position from the virtual controller replaces it when one is found.
		/// </summary>
		private Matrix4 m_mechBase = Matrix4.Identity;

		/// <summary>
		/// True for a serial device that reports itself as a multi-axis robot; it turns on the arm
		/// angle controls and the arm angle inverse kinematics path.
		/// </summary>
		private bool m_bMultiAxisMech;
		/// <summary>
		/// Temporary graphic of the arm plane, redrawn by UpdatePlanes and deleted on deselection,
		/// unchecking or dispose.
		/// </summary>
		private TemporaryGraphic m_ArmPlane;
		private TemporaryGraphic m_RefPlane;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox_X;
		private System.Windows.Forms.Button button1_X;
		private System.Windows.Forms.Button button2_X;
		private System.Windows.Forms.Button button2_Y;
		private System.Windows.Forms.Button button1_Y;
		private System.Windows.Forms.TextBox textBox_Y;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button button2_Z;
		private System.Windows.Forms.Button button1_Z;
		private System.Windows.Forms.TextBox textBox_Z;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button button2_RX;
		private System.Windows.Forms.Button button1_RX;
		private System.Windows.Forms.TextBox textBox_RX;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button button2_RY;
		private System.Windows.Forms.Button button1_RY;
		private System.Windows.Forms.TextBox textBox_RY;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button button2_RZ;
		private System.Windows.Forms.Button button1_RZ;
		private System.Windows.Forms.TextBox textBox_RZ;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox comboBoxCoord;
		private ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox numericTextBoxStepSize;
		private Label labelStep;
		private Label labelStepSizeUnit;
		private Timer timerDeltaJog;
		private Label labelCfg;
		private Label label7;
		private Button button2_ArmAngle;
		private Button button1_ArmAngle;
		private TextBox textBox_ArmAngle;
		private System.ComponentModel.IContainer components;
		private CheckBox checkBoxShowArmPlanes;
		private Label label9;
		#endregion //Instance variable

		/// <summary>
		/// Subscribes to length and angle unit changes, which Dispose removes again. It restores
		/// the saved step size and adds the active work object and tool names as combo items 3 and
		/// 4 after the three designer items.
		/// </summary>
		public MechanismLinearJogTool()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			Quantity.Length.ActiveMeasuringUnitChanged += new EventHandler(LengthAngle_ActiveMeasuringUnitChanged);
			Quantity.Angle.ActiveMeasuringUnitChanged += new EventHandler(LengthAngle_ActiveMeasuringUnitChanged);
			labelStepSizeUnit.Text = String.Format("{0}/{1}", Quantity.Length.ActiveMeasuringUnit.DisplayName, Quantity.Angle.ActiveMeasuringUnit.DisplayName);
			numericTextBoxStepSize.Value = (double)Options.GetValue("RobotStudio", "LinearJogTool.StepSize");

			RsTask task = Station.ActiveStation.ActiveTask;
			comboBoxCoord.Items.Add( ((ProjectObject)task.ActiveWorkObject).Name );
			comboBoxCoord.Items.Add( ((ProjectObject)task.ActiveTool).Name );
			comboBoxCoord.SelectedIndex = 0;

			textBox_X.AutoSize = textBox_Y.AutoSize = textBox_Z.AutoSize = textBox_RX.AutoSize =
				textBox_RY.AutoSize = textBox_RZ.AutoSize = this.textBox_ArmAngle.AutoSize= false;

			// Pose boxes have AutoSize off so this DPI-scaled height of 18 logical pixels can be
			// applied to them.
			int height = RobotStudio.API.Internal.DpiSupport.Adjust(18);
			textBox_X.Height = textBox_Y.Height = textBox_Z.Height = textBox_RX.Height =
				textBox_RY.Height = textBox_RZ.Height = textBox_ArmAngle.Height = height;
		}

		/// <summary>
		/// Clean up any resources being used
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// These static event handlers are removed whether or not disposing is true, because
			// static events would otherwise keep this control alive.
			ProjectObject.ProjectObjectChanged -= new ProjectObjectChangedEventHandler(Project_ProjectObjectChanged);
			VcManager.ExecutionStateChanged -= new Action<RsIrc5Controller, RobControllerExecutionState>(VcManager_ExecutionStateChanged);
			Quantity.Length.ActiveMeasuringUnitChanged -= new EventHandler(LengthAngle_ActiveMeasuringUnitChanged);
			Quantity.Angle.ActiveMeasuringUnitChanged -= new EventHandler(LengthAngle_ActiveMeasuringUnitChanged);

			if( disposing )
			{
				if( m_ArmPlane != null )
				{
					m_ArmPlane.Delete();
					m_ArmPlane = null;
				}
				if (m_RefPlane != null)
				{
					m_RefPlane.Delete();
					m_RefPlane = null;
				}
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );

		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MechanismLinearJogTool));
			this.label1 = new System.Windows.Forms.Label();
			this.textBox_X = new System.Windows.Forms.TextBox();
			this.button1_X = new System.Windows.Forms.Button();
			this.button2_X = new System.Windows.Forms.Button();
			this.button2_Y = new System.Windows.Forms.Button();
			this.button1_Y = new System.Windows.Forms.Button();
			this.textBox_Y = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.button2_Z = new System.Windows.Forms.Button();
			this.button1_Z = new System.Windows.Forms.Button();
			this.textBox_Z = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.button2_RX = new System.Windows.Forms.Button();
			this.button1_RX = new System.Windows.Forms.Button();
			this.textBox_RX = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.button2_RY = new System.Windows.Forms.Button();
			this.button1_RY = new System.Windows.Forms.Button();
			this.textBox_RY = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.button2_RZ = new System.Windows.Forms.Button();
			this.button1_RZ = new System.Windows.Forms.Button();
			this.textBox_RZ = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.comboBoxCoord = new System.Windows.Forms.ComboBox();
			this.numericTextBoxStepSize = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
			this.labelStep = new System.Windows.Forms.Label();
			this.labelStepSizeUnit = new System.Windows.Forms.Label();
			this.timerDeltaJog = new System.Windows.Forms.Timer(this.components);
			this.label9 = new System.Windows.Forms.Label();
			this.labelCfg = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.button2_ArmAngle = new System.Windows.Forms.Button();
			this.button1_ArmAngle = new System.Windows.Forms.Button();
			this.textBox_ArmAngle = new System.Windows.Forms.TextBox();
			this.checkBoxShowArmPlanes = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// textBox_X
			// 
			this.textBox_X.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.textBox_X, "textBox_X");
			this.textBox_X.Name = "textBox_X";
			this.textBox_X.GotFocus += new System.EventHandler(this.t_GotFocus);
			this.textBox_X.KeyDown += new System.Windows.Forms.KeyEventHandler(this.t_KeyDown);
			this.textBox_X.LostFocus += new System.EventHandler(this.t_LostFocus);
			// 
			// button1_X
			// 
			resources.ApplyResources(this.button1_X, "button1_X");
			this.button1_X.Name = "button1_X";
			this.button1_X.UseCompatibleTextRendering = true;
			this.button1_X.KeyDown += new System.Windows.Forms.KeyEventHandler(this.b1_KeyDown);
			this.button1_X.KeyUp += new System.Windows.Forms.KeyEventHandler(this.b1_KeyUp);
			this.button1_X.MouseDown += new System.Windows.Forms.MouseEventHandler(this.b1_MouseDown);
			this.button1_X.MouseUp += new System.Windows.Forms.MouseEventHandler(this.b1_MouseUp);
			// 
			// button2_X
			// 
			resources.ApplyResources(this.button2_X, "button2_X");
			this.button2_X.Name = "button2_X";
			this.button2_X.UseCompatibleTextRendering = true;
			this.button2_X.KeyDown += new System.Windows.Forms.KeyEventHandler(this.b2_KeyDown);
			this.button2_X.KeyUp += new System.Windows.Forms.KeyEventHandler(this.b2_KeyUp);
			this.button2_X.MouseDown += new System.Windows.Forms.MouseEventHandler(this.b2_MouseDown);
			this.button2_X.MouseUp += new System.Windows.Forms.MouseEventHandler(this.b2_MouseUp);
			// 
			// button2_Y
			// 
			resources.ApplyResources(this.button2_Y, "button2_Y");
			this.button2_Y.Name = "button2_Y";
			this.button2_Y.UseCompatibleTextRendering = true;
			this.button2_Y.KeyDown += new System.Windows.Forms.KeyEventHandler(this.b2_KeyDown);
			this.button2_Y.KeyUp += new System.Windows.Forms.KeyEventHandler(this.b2_KeyUp);
			this.button2_Y.MouseDown += new System.Windows.Forms.MouseEventHandler(this.b2_MouseDown);
			this.button2_Y.MouseUp += new System.Windows.Forms.MouseEventHandler(this.b2_MouseUp);
			// 
			// button1_Y
			// 
			resources.ApplyResources(this.button1_Y, "button1_Y");
			this.button1_Y.Name = "button1_Y";
			this.button1_Y.UseCompatibleTextRendering = true;
			this.button1_Y.KeyDown += new System.Windows.Forms.KeyEventHandler(this.b1_KeyDown);
			this.button1_Y.KeyUp += new System.Windows.Forms.KeyEventHandler(this.b1_KeyUp);
			this.button1_Y.MouseDown += new System.Windows.Forms.MouseEventHandler(this.b1_MouseDown);
			this.button1_Y.MouseUp += new System.Windows.Forms.MouseEventHandler(this.b1_MouseUp);
			// 
			// textBox_Y
			// 
			this.textBox_Y.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.textBox_Y, "textBox_Y");
			this.textBox_Y.Name = "textBox_Y";
			this.textBox_Y.GotFocus += new System.EventHandler(this.t_GotFocus);
			this.textBox_Y.KeyDown += new System.Windows.Forms.KeyEventHandler(this.t_KeyDown);
			this.textBox_Y.LostFocus += new System.EventHandler(this.t_LostFocus);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// button2_Z
			// 
			resources.ApplyResources(this.button2_Z, "button2_Z");
			this.button2_Z.Name = "button2_Z";
			this.button2_Z.UseCompatibleTextRendering = true;
			this.button2_Z.KeyDown += new System.Windows.Forms.KeyEventHandler(this.b2_KeyDown);
			this.button2_Z.KeyUp += new System.Windows.Forms.KeyEventHandler(this.b2_KeyUp);
			this.button2_Z.MouseDown += new System.Windows.Forms.MouseEventHandler(this.b2_MouseDown);
			this.button2_Z.MouseUp += new System.Windows.Forms.MouseEventHandler(this.b2_MouseUp);
			// 
			// button1_Z
			// 
			resources.ApplyResources(this.button1_Z, "button1_Z");
			this.button1_Z.Name = "button1_Z";
			this.button1_Z.UseCompatibleTextRendering = true;
			this.button1_Z.KeyDown += new System.Windows.Forms.KeyEventHandler(this.b1_KeyDown);
			this.button1_Z.KeyUp += new System.Windows.Forms.KeyEventHandler(this.b1_KeyUp);
			this.button1_Z.MouseDown += new System.Windows.Forms.MouseEventHandler(this.b1_MouseDown);
			this.button1_Z.MouseUp += new System.Windows.Forms.MouseEventHandler(this.b1_MouseUp);
			// 
			// textBox_Z
			// 
			this.textBox_Z.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.textBox_Z, "textBox_Z");
			this.textBox_Z.Name = "textBox_Z";
			this.textBox_Z.GotFocus += new System.EventHandler(this.t_GotFocus);
			this.textBox_Z.KeyDown += new System.Windows.Forms.KeyEventHandler(this.t_KeyDown);
			this.textBox_Z.LostFocus += new System.EventHandler(this.t_LostFocus);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// button2_RX
			// 
			resources.ApplyResources(this.button2_RX, "button2_RX");
			this.button2_RX.Name = "button2_RX";
			this.button2_RX.UseCompatibleTextRendering = true;
			this.button2_RX.KeyDown += new System.Windows.Forms.KeyEventHandler(this.b2_KeyDown);
			this.button2_RX.KeyUp += new System.Windows.Forms.KeyEventHandler(this.b2_KeyUp);
			this.button2_RX.MouseDown += new System.Windows.Forms.MouseEventHandler(this.b2_MouseDown);
			this.button2_RX.MouseUp += new System.Windows.Forms.MouseEventHandler(this.b2_MouseUp);
			// 
			// button1_RX
			// 
			resources.ApplyResources(this.button1_RX, "button1_RX");
			this.button1_RX.Name = "button1_RX";
			this.button1_RX.UseCompatibleTextRendering = true;
			this.button1_RX.KeyDown += new System.Windows.Forms.KeyEventHandler(this.b1_KeyDown);
			this.button1_RX.KeyUp += new System.Windows.Forms.KeyEventHandler(this.b1_KeyUp);
			this.button1_RX.MouseDown += new System.Windows.Forms.MouseEventHandler(this.b1_MouseDown);
			this.button1_RX.MouseUp += new System.Windows.Forms.MouseEventHandler(this.b1_MouseUp);
			// 
			// textBox_RX
			// 
			this.textBox_RX.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.textBox_RX, "textBox_RX");
			this.textBox_RX.Name = "textBox_RX";
			this.textBox_RX.GotFocus += new System.EventHandler(this.t_GotFocus);
			this.textBox_RX.KeyDown += new System.Windows.Forms.KeyEventHandler(this.t_KeyDown);
			this.textBox_RX.LostFocus += new System.EventHandler(this.t_LostFocus);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// button2_RY
			// 
			resources.ApplyResources(this.button2_RY, "button2_RY");
			this.button2_RY.Name = "button2_RY";
			this.button2_RY.UseCompatibleTextRendering = true;
			this.button2_RY.KeyDown += new System.Windows.Forms.KeyEventHandler(this.b2_KeyDown);
			this.button2_RY.KeyUp += new System.Windows.Forms.KeyEventHandler(this.b2_KeyUp);
			this.button2_RY.MouseDown += new System.Windows.Forms.MouseEventHandler(this.b2_MouseDown);
			this.button2_RY.MouseUp += new System.Windows.Forms.MouseEventHandler(this.b2_MouseUp);
			// 
			// button1_RY
			// 
			resources.ApplyResources(this.button1_RY, "button1_RY");
			this.button1_RY.Name = "button1_RY";
			this.button1_RY.UseCompatibleTextRendering = true;
			this.button1_RY.KeyDown += new System.Windows.Forms.KeyEventHandler(this.b1_KeyDown);
			this.button1_RY.KeyUp += new System.Windows.Forms.KeyEventHandler(this.b1_KeyUp);
			this.button1_RY.MouseDown += new System.Windows.Forms.MouseEventHandler(this.b1_MouseDown);
			this.button1_RY.MouseUp += new System.Windows.Forms.MouseEventHandler(this.b1_MouseUp);
			// 
			// textBox_RY
			// 
			this.textBox_RY.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.textBox_RY, "textBox_RY");
			this.textBox_RY.Name = "textBox_RY";
			this.textBox_RY.GotFocus += new System.EventHandler(this.t_GotFocus);
			this.textBox_RY.KeyDown += new System.Windows.Forms.KeyEventHandler(this.t_KeyDown);
			this.textBox_RY.LostFocus += new System.EventHandler(this.t_LostFocus);
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// button2_RZ
			// 
			resources.ApplyResources(this.button2_RZ, "button2_RZ");
			this.button2_RZ.Name = "button2_RZ";
			this.button2_RZ.UseCompatibleTextRendering = true;
			this.button2_RZ.KeyDown += new System.Windows.Forms.KeyEventHandler(this.b2_KeyDown);
			this.button2_RZ.KeyUp += new System.Windows.Forms.KeyEventHandler(this.b2_KeyUp);
			this.button2_RZ.MouseDown += new System.Windows.Forms.MouseEventHandler(this.b2_MouseDown);
			this.button2_RZ.MouseUp += new System.Windows.Forms.MouseEventHandler(this.b2_MouseUp);
			// 
			// button1_RZ
			// 
			resources.ApplyResources(this.button1_RZ, "button1_RZ");
			this.button1_RZ.Name = "button1_RZ";
			this.button1_RZ.UseCompatibleTextRendering = true;
			this.button1_RZ.KeyDown += new System.Windows.Forms.KeyEventHandler(this.b1_KeyDown);
			this.button1_RZ.KeyUp += new System.Windows.Forms.KeyEventHandler(this.b1_KeyUp);
			this.button1_RZ.MouseDown += new System.Windows.Forms.MouseEventHandler(this.b1_MouseDown);
			this.button1_RZ.MouseUp += new System.Windows.Forms.MouseEventHandler(this.b1_MouseUp);
			// 
			// textBox_RZ
			// 
			this.textBox_RZ.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.textBox_RZ, "textBox_RZ");
			this.textBox_RZ.Name = "textBox_RZ";
			this.textBox_RZ.GotFocus += new System.EventHandler(this.t_GotFocus);
			this.textBox_RZ.KeyDown += new System.Windows.Forms.KeyEventHandler(this.t_KeyDown);
			this.textBox_RZ.LostFocus += new System.EventHandler(this.t_LostFocus);
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// comboBoxCoord
			// 
			this.comboBoxCoord.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.comboBoxCoord, "comboBoxCoord");
			this.comboBoxCoord.Items.AddRange(new object[] {
            resources.GetString("comboBoxCoord.Items"),
            resources.GetString("comboBoxCoord.Items1"),
            resources.GetString("comboBoxCoord.Items2")});
			this.comboBoxCoord.Name = "comboBoxCoord";
			this.comboBoxCoord.SelectedIndexChanged += new System.EventHandler(this.comboBoxCoord_SelectedIndexChanged);
			// 
			// numericTextBoxStepSize
			// 
			this.numericTextBoxStepSize.ErrorProviderControl = null;
			resources.ApplyResources(this.numericTextBoxStepSize, "numericTextBoxStepSize");
			this.numericTextBoxStepSize.MaxValue = 1000000000D;
			this.numericTextBoxStepSize.MinValue = -1000000000D;
			this.numericTextBoxStepSize.Name = "numericTextBoxStepSize";
			this.numericTextBoxStepSize.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Custom;
			this.numericTextBoxStepSize.ReadOnly = false;
			this.numericTextBoxStepSize.ShowLabel = false;
			this.numericTextBoxStepSize.StepSize = 1D;
			this.numericTextBoxStepSize.UserEdited = false;
			this.numericTextBoxStepSize.Value = 0D;
			this.numericTextBoxStepSize.ValueChanged += new System.EventHandler(this.numericTextBoxStepSize_ValueChanged);
			// 
			// labelStep
			// 
			resources.ApplyResources(this.labelStep, "labelStep");
			this.labelStep.Name = "labelStep";
			// 
			// labelStepSizeUnit
			// 
			resources.ApplyResources(this.labelStepSizeUnit, "labelStepSizeUnit");
			this.labelStepSizeUnit.Name = "labelStepSizeUnit";
			// 
			// timerDeltaJog
			// 
			this.timerDeltaJog.Tick += new System.EventHandler(this.timerDeltaJog_Tick);
			// 
			// label9
			// 
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			// 
			// labelCfg
			// 
			this.labelCfg.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.labelCfg, "labelCfg");
			this.labelCfg.Name = "labelCfg";
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// button2_ArmAngle
			// 
			resources.ApplyResources(this.button2_ArmAngle, "button2_ArmAngle");
			this.button2_ArmAngle.Name = "button2_ArmAngle";
			this.button2_ArmAngle.UseCompatibleTextRendering = true;
			this.button2_ArmAngle.KeyDown += new System.Windows.Forms.KeyEventHandler(this.b2_KeyDown);
			this.button2_ArmAngle.KeyUp += new System.Windows.Forms.KeyEventHandler(this.b2_KeyUp);
			this.button2_ArmAngle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.b2_MouseDown);
			this.button2_ArmAngle.MouseUp += new System.Windows.Forms.MouseEventHandler(this.b2_MouseUp);
			// 
			// button1_ArmAngle
			// 
			resources.ApplyResources(this.button1_ArmAngle, "button1_ArmAngle");
			this.button1_ArmAngle.Name = "button1_ArmAngle";
			this.button1_ArmAngle.UseCompatibleTextRendering = true;
			this.button1_ArmAngle.KeyDown += new System.Windows.Forms.KeyEventHandler(this.b1_KeyDown);
			this.button1_ArmAngle.KeyUp += new System.Windows.Forms.KeyEventHandler(this.b1_KeyUp);
			this.button1_ArmAngle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.b1_MouseDown);
			this.button1_ArmAngle.MouseUp += new System.Windows.Forms.MouseEventHandler(this.b1_MouseUp);
			// 
			// textBox_ArmAngle
			// 
			this.textBox_ArmAngle.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.textBox_ArmAngle, "textBox_ArmAngle");
			this.textBox_ArmAngle.Name = "textBox_ArmAngle";
			this.textBox_ArmAngle.GotFocus += new System.EventHandler(this.t_GotFocus);
			this.textBox_ArmAngle.KeyDown += new System.Windows.Forms.KeyEventHandler(this.t_KeyDown);
			this.textBox_ArmAngle.LostFocus += new System.EventHandler(this.t_LostFocus);
			// 
			// checkBoxShowArmPlanes
			// 
			resources.ApplyResources(this.checkBoxShowArmPlanes, "checkBoxShowArmPlanes");
			this.checkBoxShowArmPlanes.Name = "checkBoxShowArmPlanes";
			this.checkBoxShowArmPlanes.UseVisualStyleBackColor = true;
			this.checkBoxShowArmPlanes.CheckedChanged += new System.EventHandler(this.m_checkboxShowArmPlanes_CheckedChanged);
			// 
			// MechanismLinearJogTool
			// 
			this.AppendSelectionNameToCaption = false;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.checkBoxShowArmPlanes);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.button2_ArmAngle);
			this.Controls.Add(this.button1_ArmAngle);
			this.Controls.Add(this.textBox_ArmAngle);
			this.Controls.Add(this.labelCfg);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.labelStepSizeUnit);
			this.Controls.Add(this.labelStep);
			this.Controls.Add(this.numericTextBoxStepSize);
			this.Controls.Add(this.comboBoxCoord);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.button2_RZ);
			this.Controls.Add(this.button1_RZ);
			this.Controls.Add(this.textBox_RZ);
			this.Controls.Add(this.button2_RY);
			this.Controls.Add(this.button1_RY);
			this.Controls.Add(this.textBox_RY);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.button2_RX);
			this.Controls.Add(this.button1_RX);
			this.Controls.Add(this.textBox_RX);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.button2_Z);
			this.Controls.Add(this.button1_Z);
			this.Controls.Add(this.textBox_Z);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.button2_Y);
			this.Controls.Add(this.button1_Y);
			this.Controls.Add(this.textBox_Y);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.button2_X);
			this.Controls.Add(this.button1_X);
			this.Controls.Add(this.textBox_X);
			this.Controls.Add(this.label1);
			this.Name = "MechanismLinearJogTool";
			this.NeedsSelection = true;
			this.SelectionChanged += new System.EventHandler(this.MechanismLinearJogTool_SelectionChanged);
			this.Load += new System.EventHandler(this.MechanismLinearJogTool_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Methods

		// The handle of the focused child control, or IntPtr.Zero.
		internal IntPtr GetFocus()
		{
			return ActiveControl != null ? ActiveControl.Handle : IntPtr.Zero;
		}

		/// <summary>
		/// Finds the mechanism under the selected project object; the result is checked for null
		/// and for a serial device by the caller.
		/// </summary>
		private Mechanism GetMech(ProjectObject o)
		{
			return Setup.FindDescendantMechanism(o);
		}

		/// <summary>
		/// Rebinds the tool to the selected mechanism. A multiple or empty selection counts as no
		/// mechanism; reselecting the current mechanism returns early without rebuilding anything.
		/// </summary>
		private void MechanismLinearJogTool_SelectionChanged(object sender, System.EventArgs e)
		{
			string s = ObjectToolResource.MECHANISM_LIN_JOG_LABEL;

			Mechanism mech = null;
			if(Selection.GetLength(0)==1)
			{
				mech = GetMech(Selection[0]);
			}

			if (mech != null && mech == m_mechanism)
			{
				// Unchanged.
				return;
			}

			// Unsubscribe from the old mechanism before switching, so joint changes on a mechanism
			// no longer shown do not refresh this panel.
			if (m_mechanism!=null)
				m_mechanism.JointValuesChanged -= new EventHandler(Mechanism_JointValuesChanged);

			if (mech != null && mech.MechanismType == MechanismType.SerialDevice)
			{
				m_mechanism = mech;
				Caption = String.Format("{0}: {1}/{2}", s, m_mechanism.ToString(), m_mechanism.Task.ActiveTool.Name);

				RsIrc5Controller ctrl = m_mechanism.Task.Parent as RsIrc5Controller;
				// Any exception while reading the controller execution state leaves the tool
				// enabled.
				try
				{
					// Get robot call back enabled/disabled status.
					this.Enabled = ctrl.GetControllerConnection().GetRetained().Rapid.ControllerExecutionState == RobControllerExecutionState.Enabled;
				}
				catch
				{
					// Controller disconnected. Reconnect to RW 6 doesn't need reenable
					this.Enabled = true;
				}
				// Start pose, values and subscription are set before the base frame is read, so
				// UpdateValues runs first with the base frame of the previous selection.
				m_startPos = Tool.Frame.GlobalMatrix;
				UpdateValues();
				m_mechanism.JointValuesChanged += new EventHandler(Mechanism_JointValuesChanged);
				// Mech base position.
				m_mechBase = m_mechanism.Transform.GlobalMatrix;
				// Get virtual controller's current position if there is one to use that.
				if (ctrl != null)
				{
					// Only the first mechanical unit mapped to this mechanism is used to read the
					// calibration base frame.
					RsMechanicalUnit mechUnit = ctrl.FindMechanicalUnitsByMechanism(m_mechanism)[0];
					if (mechUnit != null)
					{
						VcManager.GetCurrentMechUnitCalibPosition(mechUnit, out m_mechBase);
					}
					// Old planes are removed because they belong to the previous mechanism;
					// UpdatePlanes draws new ones when the check box is set again.
					if (m_ArmPlane != null)
					{
						m_ArmPlane.Delete();
						m_ArmPlane = null;
					}
					if (m_RefPlane != null)
					{
						m_RefPlane.Delete();
						m_RefPlane = null;
					}
					// CheckMultiAxis must run before BuildMultiAxisControls, which reads
					// m_bMultiAxisMech to decide whether to show and shift controls.
					CheckMultiAxis();
					BuildMultiAxisControls();
				}
			}
			else
			{
				m_mechanism = null;
				Caption = s;
				Enabled = false;
				m_mechBase = Matrix4.Identity;
				m_bMultiAxisMech = false;
			}
		}

		/// <summary>
		/// Keeps the number shown in the step box and reinterprets it in the new unit: a step of 5
		/// means 0.005 m in millimetres but 0.127 m in inches.
		/// </summary>
		void LengthAngle_ActiveMeasuringUnitChanged(object sender, EventArgs e)
		{
			double v = numericTextBoxStepSize.Value;
			m_deltaMove = Quantity.Length.ActiveMeasuringUnit.ConvertToSI(v);
			m_deltaMoveR = Quantity.Angle.ActiveMeasuringUnit.ConvertToSI(v);

			labelStepSizeUnit.Text = String.Format("{0}/{1}", Quantity.Length.ActiveMeasuringUnit.DisplayName, Quantity.Angle.ActiveMeasuringUnit.DisplayName);

			UpdateValues();
		}

		/// <summary>
		/// Shows the tool pose as translation and ZYX Euler angles of the tool frame expressed in
		/// the selected reference frame, converted to the active display units, together with the
		/// robot configuration.
		/// </summary>
		private void UpdateValues()
		{
			if (m_mechanism == null)
				return;

			Matrix4 refSystem;
			// Index 1 uses the pose captured at jog start, so during a jog the boxes show the
			// offset from where the jog began rather than zero.
			if (comboBoxCoord.SelectedIndex == 1/*MECHANICAL_INTERFACE*/)
			{
				refSystem = m_startPos;
			}
			else
			{
				refSystem = RefCoordSystem;
			}

			// Relative pose = inverse of the reference frame times the global tool frame; with the
			// identity reference (index 0) this is the global tool pose.
			Matrix4 pos = refSystem.Inverse() * Tool.Frame.GlobalMatrix;
			Vector3 trans = pos.Translation;
			Vector3 eulerZYX = pos.EulerZYX;
            
			textBox_X.Text = Quantity.Length.ActiveMeasuringUnit.ConvertFromSIToDisplayString(trans.x);
			textBox_Y.Text = Quantity.Length.ActiveMeasuringUnit.ConvertFromSIToDisplayString(trans.y);
			textBox_Z.Text = Quantity.Length.ActiveMeasuringUnit.ConvertFromSIToDisplayString(trans.z);

			textBox_RX.Text = Quantity.Angle.ActiveMeasuringUnit.ConvertFromSIToDisplayString(eulerZYX.x);
			textBox_RY.Text = Quantity.Angle.ActiveMeasuringUnit.ConvertFromSIToDisplayString(eulerZYX.y);
			textBox_RZ.Text = Quantity.Angle.ActiveMeasuringUnit.ConvertFromSIToDisplayString(eulerZYX.z);
			labelCfg.Text = "";

			ConfigurationData cfgData = m_mechanism.GetConfiguration();
			labelCfg.Text = String.Format("{0} {1} {2} {3}", cfgData.Cf1.ToString(), cfgData.Cf4.ToString(), cfgData.Cf6.ToString(), cfgData.Cfx.ToString());

			// Update mutli-axis controls
			if (m_bMultiAxisMech && textBox_ArmAngle.Visible)
			{
				Matrix4 plane;
				Matrix4 arm;
				double armAngle = 0;
				double armLength = 0;
				int cfgX = 0;
				// If the arm plane data cannot be read the arm angle box keeps its previous text.
				if (!ControllerHelper.GetArmPlaneInfo(m_mechanism, out plane, out arm, out armAngle, out armLength, out cfgX))
				{
					return;
				}

				textBox_ArmAngle.Text = Quantity.Angle.ActiveMeasuringUnit.ConvertFromSIToDisplayString(armAngle);
			}

		}

		/// <summary>
		/// Maps the combo index to a global frame: 0 world (identity), 1 current tool frame, 2
		/// station UCS, 3 active work object, 4 active tool of the active task.
		/// </summary>
		private Matrix4 RefCoordSystem
		{
			get
			{
				switch (comboBoxCoord.SelectedIndex)
				{
					case 1: return Tool.Frame.GlobalMatrix;
					case 2: return Station.ActiveStation.UCS.GlobalMatrix;
					case 3: return Station.ActiveStation.ActiveTask.ActiveWorkObject.ObjectFrame.GlobalMatrix;
					case 4: return Station.ActiveStation.ActiveTask.ActiveTool.Frame.GlobalMatrix;
					default: return Matrix4.Identity;
				}
			}
		}

		/// <summary>
		/// Active tool of the selected mechanism's task; it needs m_mechanism to be non-null.
		/// </summary>
		private RsToolData Tool
		{
			get
			{
				return m_mechanism.Task.ActiveTool;
			}
		}

		private void Mechanism_JointValuesChanged(object sender, EventArgs e)
		{
			UpdateValues();
			if (m_bMultiAxisMech)
			{
				UpdatePlanes();
			}

		}

		/// <summary>
		/// Rebuilds combo items 3 and 4 when the station or a task changes, since the active work
		/// object or tool names may change with it.
		/// </summary>
		private void Project_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
		{
			ProjectObject po = e.ChangedObject;
			if (po is Station || po is RsTask)
			{
				int prevCS = comboBoxCoord.SelectedIndex;
				comboBoxCoord.Items.RemoveAt(3);
				comboBoxCoord.Items.RemoveAt(3);
				comboBoxCoord.Items.Add(((ProjectObject)Station.ActiveStation.ActiveTask.ActiveWorkObject).Name);
				comboBoxCoord.Items.Add(((ProjectObject)Station.ActiveStation.ActiveTask.ActiveTool).Name);

				// Only a previous choice of work object or tool (index 3 or 4) is restored;
				// indices 0 to 2 are not reassigned here.
				if (prevCS > 2)
				{
					comboBoxCoord.SelectedIndex = prevCS;
				}
			}
			// A change to the mechanism's own task can swap the active tool, so the caption and
			// start pose are refreshed.
			if (m_mechanism != null && po == m_mechanism.Task)
			{
				Caption = ObjectToolResource.MECHANISM_LIN_JOG_LABEL + ": " + this.m_mechanism.ToString() + "/" + this.m_mechanism.Task.ActiveTool.Name;
				m_startPos = Tool.Frame.GlobalMatrix;
				UpdateValues();
			}

			// A change to a multi-axis mechanism itself can alter its configuration, which moves
			// the arm planes.
			if (e != null && e.ChangedObject == m_mechanism && m_mechanism.MultiAxisRobot)
			{
				// Conf. change.
				UpdatePlanes();
			}
		}

		/// <summary>
		/// Treats matRel as a pose in the current reference frame and turns it into a global pose
		/// before moving.
		/// </summary>
		internal async Task<bool> MoveToRel(Matrix4 matRel, double armangle)
		{
			Matrix4 absMatrix = RefCoordSystem * matRel;
			return await MoveToAbs(absMatrix, armangle);
		}

		/// <summary>
		/// Moves the tool to a global pose. It returns true only when inverse kinematics finds a
		/// solution and joint values are set; no solution or any exception gives false and leaves
		/// the joints unchanged.
		/// </summary>
		internal async Task<bool> MoveToAbs(Matrix4 absolutePose, double armAngle)
		{
			Matrix4 mechInv = m_mechBase;
			// Rigid inversion is enough because the base frame is a rotation plus translation; the
			// product expresses the target relative to the mechanism base.
			mechInv.InvertRigid();
			Matrix4 pose = mechInv * absolutePose;
			try
			{
				double[] solution;
				if (m_bMultiAxisMech)
				{
					// Multi-axis robots are solved from the current joint values with the
					// requested arm angle as an extra input, and the tool frame is passed as is.
					double[] startValues = m_mechanism.GetJointValues();
					double[] armAngles = new double[] { armAngle };
					solution = await m_mechanism.CalculateInverseKinematicsAsync(pose, startValues, armAngles, Tool.Frame.Matrix, false);
				}
				else
				{
				Matrix4 toolPos = Tool.Frame.Matrix;
				// For a tool not held by the robot, its frame is passed relative to the first
				// flange, and only when the mechanism has at least one flange.
				if (!Tool.RobotHold)
				{
					// Stationary tool: use the frame relative to the flange.
					if (m_mechanism.GetFlanges().Length > 0)
					{
						Matrix4 flangeInv = m_mechanism.GetFlanges()[0].GlobalMatrix.Inverse();
						toolPos = flangeInv * Tool.Frame.GlobalMatrix;
					}
				}

					solution = await m_mechanism.CalculateInverseKinematicsAsync(pose, toolPos, false);
				}
				// Use value to move mechanism, otherwise don't.
				if (solution != null)
				{
					m_mechanism.SetJointValues(solution, false);
					// Multi-robot jog update is done only for the single-solution path.
					if (!m_bMultiAxisMech)
						m_picker.UpdateMultiRobotJog(m_mechanism);
					return true;
				}
				return false;
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// Computes one timer step of the jog and moves to it. Holding Shift multiplies the step by
		/// ten, so a step of 0.001 m becomes 0.01 m; after three ticks m_accDelta is 0.03 and the
		/// target is 30 mm from the start pose.
		/// </summary>
		private async Task<bool> DoDeltaMove()
		{
			double linearStep = (ModifierKeys & Keys.Shift) == Keys.Shift ? 10 * m_deltaMove : m_deltaMove;
			double angularStep = (ModifierKeys & Keys.Shift) == Keys.Shift ? 10 * m_deltaMoveR : m_deltaMoveR;
			double armAngle = 0;
			// An empty arm angle box leaves the arm angle at 0 instead of failing the conversion.
			if (m_bMultiAxisMech && !String.IsNullOrEmpty(textBox_ArmAngle.Text))
			{
				armAngle = Quantity.Angle.ActiveMeasuringUnit.ConvertToSIFromDisplayString(textBox_ArmAngle.Text);
			}

			Matrix4 referenceSystem = RefCoordSystem;	// This isn't affected by jogging since jogging is based on where
			// the mechanism started when the jog begun.

			Matrix4 startMatrix = m_startPos;
			Matrix4 endMatrix = startMatrix;

			// m_deltaAxis is the suffix of the pressed button's name, such as "X" or "RZ". Any
			// other value leaves the start pose and the arm angle unchanged.
			switch (m_deltaAxis)
			{
				case "X": m_accDelta += linearStep;
					endMatrix.Translate(m_accDelta * new Vector3(referenceSystem.x));
					break;
				case "Y": m_accDelta += linearStep;
					endMatrix.Translate(m_accDelta * new Vector3(referenceSystem.y));
					break;
				case "Z": m_accDelta += linearStep;
					endMatrix.Translate(m_accDelta * new Vector3(referenceSystem.z));
					break;
				// Rotations turn about an axis of the reference frame through the tool position at
				// jog start, so the tool origin stays in place; the angle is the accumulated total
				// in radians.
				case "RX": m_accDelta += angularStep;
					endMatrix.Rotate(startMatrix.Translation, new Vector3(referenceSystem.x), m_accDelta);
					break;
				case "RY": m_accDelta += angularStep;
					endMatrix.Rotate(startMatrix.Translation, new Vector3(referenceSystem.y), m_accDelta);
					break;
				case "RZ": m_accDelta += angularStep;
					endMatrix.Rotate(startMatrix.Translation, new Vector3(referenceSystem.z), m_accDelta);
					break;
				// An arm angle jog keeps the start pose and steps the arm angle from its current
				// value, not from the accumulated sum, so each tick adds one step to the live
				// angle.
				case "ArmAngle":
					Matrix4 plane;
					Matrix4 arm;
					double currentArmAngle = 0;
					double armLength = 0;
					int cfgX = 0;
					if (!ControllerHelper.GetArmPlaneInfo(m_mechanism, out plane, out arm, out currentArmAngle, out armLength, out cfgX))
					{
						return false;
					}
					armAngle = currentArmAngle + ((ModifierKeys & Keys.Shift) == Keys.Shift ? 10 * m_deltaMoveR : m_deltaMoveR);
					break;
			}
			return await MoveToAbs(endMatrix, armAngle);
		}

		/// <summary>
		/// Begins a held jog. Motion mastership is requested only when multi-robot jog is off, and
		/// a failed request is ignored so jogging still runs against the station.
		/// </summary>
		private async void StartDeltaJog()
		{
			try
			{
				//Request mastership if no multijog is On. 
				if (!m_picker.MultiJogEnabled)
				{
					var ctrl = m_mechanism.Task.Parent as RsIrc5Controller;
					if (ctrl != null)
						await ctrl.GetControllerConnection().Mastership.Request(RobMastershipResource.Motion);
				}
			}
			catch
			{
			}
			try
			{
				// The start pose and undo step are opened before any move, so every step of this
				// jog is undone as one action named after the axis.
				m_startPos = Tool.Frame.GlobalMatrix;
				Project.UndoContext.BeginUndoStep(ObjectToolResource.LINEAR_JOG + " " + m_deltaAxis);

				m_picker.InitMultiRobotJog(m_mechanism);

				// Start delta move in recording by registering timer. It runs before the first
				// move, so a release during that move ends the jog.
				timerDeltaJog.Interval = 200;
				timerDeltaJog.Start();

				await DoDeltaMove();
			}
			catch (Exception e)
			{
				ApplicationLogger.LogException(e);
			}
		}

		/// <summary>
		/// Ends a held jog in this order: stop the timer so no further steps run, close the
		/// multi-robot jog and the undo step, commit joint values to the controller, then release
		/// mastership if it was requested.
		/// </summary>
		private async void EndDeltaJog()
		{
			timerDeltaJog.Stop();
			// Commiting
			m_picker.EndMultiRobotJog();
			Project.UndoContext.EndUndoStep();

			try
			{
				await ControllerHelper.CommitJointValues(m_mechanism);

				//Release mastership if no multijog is On. 
				if (!m_picker.MultiJogEnabled)
				{
					var ctrl = m_mechanism.Task.Parent as RsIrc5Controller;
					if (ctrl != null)
						await ctrl.GetControllerConnection().Mastership.TryRelease(RobMastershipResource.Motion);
				}
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException(ex);
			}
			finally
			{
				// Not affected by recording.
				m_startPos = Tool.Frame.GlobalMatrix;
				m_accDelta = 0;

				UpdateValues();
			}
		}

		/// <summary>
		/// Buttons named button1_* jog in the negative direction: both step sizes are forced
		/// negative, keeping their magnitude.
		/// </summary>
		private void b1_MouseDown(object sender, MouseEventArgs e)
		{
			m_deltaMove = -Math.Abs(m_deltaMove);
			m_deltaMoveR = -Math.Abs(m_deltaMoveR);
			m_deltaAxis = ((Button)sender).Name.Split('_')[1];
			StartDeltaJog();
		}

		private void b1_MouseUp(object sender, MouseEventArgs e)
		{
			// The timer check ignores a release when no jog is running, such as after a jog
			// already ended by a failed step.
			if (timerDeltaJog.Enabled)
				EndDeltaJog();
		}

		private void b1_KeyDown(object sender, KeyEventArgs e)
		{
			// A held key repeats KeyDown; only the first one starts the jog.
			if (e.KeyCode == Keys.Space && !timerDeltaJog.Enabled)
			{
				m_deltaMove = -Math.Abs(m_deltaMove);
				m_deltaMoveR = -Math.Abs(m_deltaMoveR);

				m_deltaAxis = ((Button)sender).Name.Split('_')[1];
				StartDeltaJog();
			}
		}

		private void b1_KeyUp(object sender, KeyEventArgs e)
		{
			if (timerDeltaJog.Enabled)
				EndDeltaJog();
		}

		/// <summary>
		/// Buttons named button2_* jog in the positive direction by forcing both step sizes
		/// positive.
		/// </summary>
		private void b2_MouseDown(object sender, MouseEventArgs e)
		{
			m_deltaMove = Math.Abs(m_deltaMove);
			m_deltaMoveR = Math.Abs(m_deltaMoveR);
			m_deltaAxis = ((Button)sender).Name.Split('_')[1];
			StartDeltaJog();
		}

		private void b2_MouseUp(object sender, MouseEventArgs e)
		{
			if (timerDeltaJog.Enabled)
				EndDeltaJog();
		}

		private void b2_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Space && !timerDeltaJog.Enabled)
			{
				m_deltaMove = Math.Abs(m_deltaMove);
				m_deltaMoveR = Math.Abs(m_deltaMoveR);

				m_deltaAxis = ((Button)sender).Name.Split('_')[1];
				StartDeltaJog();
			}
		}

		private void b2_KeyUp(object sender, KeyEventArgs e)
		{
			if (timerDeltaJog.Enabled)
				EndDeltaJog();
		}

		/// <summary>
		/// Up and Down arrows move focus within each column of six jog buttons in X, Y, Z, RX, RY,
		/// RZ order, wrapping from RZ to X and back. Any other key or focus goes to the base
		/// handler.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (keyData == Keys.Up)
			{
				Control f = Control.FromHandle(GetFocus());
				if (f == button1_X)
				{
					button1_RZ.Focus();
					return true;
				}
				if (f == button1_Y)
				{
					button1_X.Focus();
					return true;
				}
				if (f == button1_Z)
				{
					button1_Y.Focus();
					return true;
				}
				if (f == button1_RX)
				{
					button1_Z.Focus();
					return true;
				}
				if (f == button1_RY)
				{
					button1_RX.Focus();
					return true;
				}
				if (f == button1_RZ)
				{
					button1_RY.Focus();
					return true;
				}
				if (f == button2_X)
				{
					button2_RZ.Focus();
					return true;
				}
				if (f == button2_Y)
				{
					button2_X.Focus();
					return true;
				}
				if (f == button2_Z)
				{
					button2_Y.Focus();
					return true;
				}
				if (f == button2_RX)
				{
					button2_Z.Focus();
					return true;
				}
				if (f == button2_RY)
				{
					button2_RX.Focus();
					return true;
				}
				if (f == button2_RZ)
				{
					button2_RY.Focus();
					return true;
				}
			}
			else if (keyData == Keys.Down)
			{
				Control f = Control.FromHandle(GetFocus());
				if (f == button1_X)
				{
					button1_Y.Focus();
					return true;
				}
				if (f == button1_Y)
				{
					button1_Z.Focus();
					return true;
				}
				if (f == button1_Z)
				{
					button1_RX.Focus();
					return true;
				}
				if (f == button1_RX)
				{
					button1_RY.Focus();
					return true;
				}
				if (f == button1_RY)
				{
					button1_RZ.Focus();
					return true;
				}
				if (f == button1_RZ)
				{
					button1_X.Focus();
					return true;
				}
				if (f == button2_X)
				{
					button2_Y.Focus();
					return true;
				}
				if (f == button2_Y)
				{
					button2_Z.Focus();
					return true;
				}
				if (f == button2_Z)
				{
					button2_RX.Focus();
					return true;
				}
				if (f == button2_RX)
				{
					button2_RY.Focus();
					return true;
				}
				if (f == button2_RY)
				{
					button2_RZ.Focus();
					return true;
				}
				if (f == button2_RZ)
				{
					button2_X.Focus();
					return true;
				}
			}

			return base.ProcessDialogKey(keyData);
		}

		/// <summary>
		/// Each tick runs one step; a failed or throwing step ends the jog. After the first tick
		/// the interval drops from 200 ms to 100 ms, so the first step after press gets a longer
		/// pause.
		/// </summary>
		private async void timerDeltaJog_Tick(object sender, EventArgs e)
		{
			bool ok = false;
			try
			{
				ok = await DoDeltaMove();

			}
			catch (Exception je)
			{
				ApplicationLogger.LogException(je);
			}
			if (!ok)
				EndDeltaJog();
			timerDeltaJog.Interval = 100;
		}

		/// <summary>
		/// Applies the pose typed in the boxes. Only the edited box is checked: both dot and comma
		/// become the current decimal separator, so "1.5" and "1,5" both parse, and invalid text
		/// refocuses the box and restores all values without moving.
		/// </summary>
		private async Task moveMechanism(TextBox t)
		{
			try
			{
				if (t.Text != null)
				{
					string s = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
					t.Text = t.Text.Replace(".", s);
					t.Text = t.Text.Replace(",", s);

					if (t.Text != "")
					{
						Convert.ToDouble(t.Text); // Throws on invalid input so the catch gets triggered.

					}
					else
						UpdateValues();
				}
				else
					UpdateValues();
			}
			catch
			{
				t.Focus();
				UpdateValues();
				return;
			}
			// The target is built from all six boxes in display units converted to SI, read as a
			// pose in the current reference frame.
			Matrix4 endlocal = new Matrix4(new Vector3(Quantity.Length.ActiveMeasuringUnit.ConvertToSIFromDisplayString(textBox_X.Text),
													   Quantity.Length.ActiveMeasuringUnit.ConvertToSIFromDisplayString(textBox_Y.Text),
													   Quantity.Length.ActiveMeasuringUnit.ConvertToSIFromDisplayString(textBox_Z.Text)),
												  new Vector3(Quantity.Angle.ActiveMeasuringUnit.ConvertToSIFromDisplayString(textBox_RX.Text),
													   Quantity.Angle.ActiveMeasuringUnit.ConvertToSIFromDisplayString(textBox_RY.Text),
													   Quantity.Angle.ActiveMeasuringUnit.ConvertToSIFromDisplayString(textBox_RZ.Text)));
			double armAngleSI = 0;
			if (m_bMultiAxisMech)
			{
				armAngleSI = Quantity.Angle.ActiveMeasuringUnit.ConvertToSIFromDisplayString(textBox_ArmAngle.Text);
			}

			// Each typed move is its own undo step, named after the suffix of the edited box's
			// name.
			Project.UndoContext.BeginUndoStep(ObjectToolResource.LIN_JOG + " " + t.Name.Split('_')[1]);
			await MoveToRel(endlocal, armAngleSI);
			Project.UndoContext.EndUndoStep();

			// Commiting
			await ControllerHelper.CommitJointValues(m_mechanism);

			// Re-captures the start pose so the next jog or display measures from the reached
			// pose.
			m_startPos = Tool.Frame.GlobalMatrix;
			UpdateValues();
		}

		/// <summary>
		/// Leaving a box that was typed in applies the typed pose, wrapped in a multi-robot jog
		/// session that is closed even on failure.
		/// </summary>
		private async void t_LostFocus(object sender, EventArgs e)
		{
			TextBox t = (TextBox)sender;

			// Only move mech when text boxes are edited
			if (!m_edited)
				return;

			m_picker.InitMultiRobotJog(m_mechanism);
			try
			{
				await moveMechanism(t);
			}
			catch (Exception exp)
			{
				ApplicationLogger.LogException(exp);
			}
			finally
			{
				m_picker.EndMultiRobotJog();
			}
		}

		private void t_GotFocus(object sender, EventArgs e)
		{
			m_edited = false;
		}

		/// <summary>
		/// Enter applies the typed pose only if the box was edited and then selects its text;
		/// Escape undoes the box's last edit; any other key marks the box as edited.
		/// </summary>
		private async void t_KeyDown(object sender, KeyEventArgs e)
		{
			TextBox t = (TextBox)sender;

			if (e.KeyCode == Keys.Enter)
			{
				if (m_edited)
				{
					try
					{
						await moveMechanism(t);
					}
					catch (Exception exp)
					{
						ApplicationLogger.LogException(exp);
					}
				}
				t.Select(0, t.Text.Length);
			}
			else if (e.KeyCode == Keys.Escape)
				t.Undo();
			else
				m_edited = true;
		}

		/// <summary>
		/// Keeps the step between 0.1 and 15 display units; after clamping it returns without
		/// updating the step fields. Values below 1 use a spinner increment of 0.1, larger ones 1.
		/// A value of 2 in millimetres gives m_deltaMove 0.002 and the same 2 in degrees gives
		/// m_deltaMoveR, then the value is saved to the options.
		/// </summary>
		private void numericTextBoxStepSize_ValueChanged(object sender, EventArgs e)
		{
			if (numericTextBoxStepSize.Value < 0.1)
			{
				numericTextBoxStepSize.Value = 0.1;
				return;
			}
			if (numericTextBoxStepSize.Value > 15)
			{
				numericTextBoxStepSize.Value = 15;
				return;
			}
			if (numericTextBoxStepSize.Value < 1)
			{
				numericTextBoxStepSize.StepSize = 0.1;
			}
			else
			{
				numericTextBoxStepSize.StepSize = 1;
			}
			this.m_deltaMove = Quantity.Length.ActiveMeasuringUnit.ConvertToSI(numericTextBoxStepSize.Value);
			this.m_deltaMoveR = Quantity.Angle.ActiveMeasuringUnit.ConvertToSI(numericTextBoxStepSize.Value);
			numericTextBoxStepSize.UserEdited = false;
			Options.SetValue("RobotStudio", "LinearJogTool.StepSize", numericTextBoxStepSize.Value);
		}

		private void comboBoxCoord_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateValues();
		}

		/// <summary>
		/// Project and controller events are subscribed here and removed in Dispose.
		/// </summary>
		private void MechanismLinearJogTool_Load(object sender, EventArgs e)
		{
			ProjectObject.ProjectObjectChanged += new ProjectObjectChangedEventHandler(Project_ProjectObjectChanged);
			VcManager.ExecutionStateChanged += new Action<RsIrc5Controller, RobControllerExecutionState>(VcManager_ExecutionStateChanged);
			m_picker = GraphicControl.ActiveGraphicControl.Picker;
		}

		/// <summary>
		/// Enables the tool only while the controller that owns the selected mechanism's task
		/// reports the enabled execution state; changes on other controllers are ignored.
		/// </summary>
		private void VcManager_ExecutionStateChanged(RsIrc5Controller changedController, RobControllerExecutionState executionState)
		{
			// No mechanism selected. No action.
			if (m_mechanism == null)
			{
				return;
			}

			RsIrc5Controller ctrl = m_mechanism.Task.Parent as RsIrc5Controller;
			if (ctrl != null && changedController == ctrl)
			{
				this.Enabled = executionState == RobControllerExecutionState.Enabled;
			}
		}

		/// <summary>
		/// Resets the multi-axis flag first, so a non-serial mechanism always ends up false.
		/// </summary>
		void CheckMultiAxis()
		{
			m_bMultiAxisMech = false; // Default = false
			if (m_mechanism.MechanismType != MechanismType.SerialDevice)
			{
				return;
			}

			m_bMultiAxisMech = m_mechanism.MultiAxisRobot;
			UpdateValues();
		}

		/// <summary>
		/// Grows or shrinks the layout only when the arm angle row's visibility must change:
		/// showing it moves the lower controls down by 20 and adds 50 to the height, hiding it
		/// reverses both, and an unchanged state moves nothing.
		/// </summary>
		void BuildMultiAxisControls()
		{
			int MultiAxisChange = 0;
			int HeightChange = 0;
			if (textBox_ArmAngle.Visible && !m_bMultiAxisMech)
			{
				MultiAxisChange = -20;
				HeightChange = -50;
			}
			else if (!textBox_ArmAngle.Visible && m_bMultiAxisMech)
			{
				MultiAxisChange = 20;
				HeightChange = 50;
			}
			// The plane check box is cleared on every rebuild, and shown only for multi-axis
			// robots whose kinematics use the old arm angle definition.
			checkBoxShowArmPlanes.Checked = false;
			checkBoxShowArmPlanes.Visible = (m_bMultiAxisMech & m_mechanism.GetKinematicsData().UseOldArmAngleDefinition);

			if (MultiAxisChange != 0)
			{
				// Move other project controls down. 
				label9.Location = new System.Drawing.Point(this.label9.Location.X, this.label9.Location.Y + MultiAxisChange);
				labelCfg.Location = new System.Drawing.Point(this.labelCfg.Location.X, this.labelCfg.Location.Y + MultiAxisChange);
				comboBoxCoord.Location = new System.Drawing.Point(this.comboBoxCoord.Location.X, this.comboBoxCoord.Location.Y + MultiAxisChange);
				labelStep.Location = new System.Drawing.Point(this.labelStep.Location.X, this.labelStep.Location.Y + MultiAxisChange);
				numericTextBoxStepSize.Location = new System.Drawing.Point(this.numericTextBoxStepSize.Location.X, this.numericTextBoxStepSize.Location.Y + MultiAxisChange);
				labelStepSizeUnit.Location = new System.Drawing.Point(this.labelStepSizeUnit.Location.X, this.labelStepSizeUnit.Location.Y + MultiAxisChange);

				// Show/hide multi-axis controls
				textBox_ArmAngle.Visible = m_bMultiAxisMech;
				label7.Visible = m_bMultiAxisMech;
				button1_ArmAngle.Visible = m_bMultiAxisMech;
				button2_ArmAngle.Visible = m_bMultiAxisMech;

				this.Height = this.Height + HeightChange;
			}
		}

		/// <summary>
		/// Returns the largest Y location among direct child controls, or 0 when there are none or
		/// all lie at Y 0 or above it.
		/// </summary>
		int GetBottomControlY()
		{
			int biggestY = 0;
			foreach (Control p in Controls)
			{
				if (p.Location.Y > biggestY)
				{
					biggestY = p.Location.Y;
				}
			}

			return biggestY;
		}

		/// <summary>
		/// Unchecking deletes both plane graphics; checking draws them at once from the current
		/// joint values.
		/// </summary>
		private void m_checkboxShowArmPlanes_CheckedChanged(object sender, EventArgs e)
		{
			if (!checkBoxShowArmPlanes.Checked)
			{
				if (m_ArmPlane != null)
				{
					m_ArmPlane.Delete();
					m_ArmPlane = null;
				}
				if (m_RefPlane != null)
				{
					m_RefPlane.Delete();
					m_RefPlane = null;
				}
			}
			else
			{
				UpdatePlanes();
			}
		}

		/// <summary>
		/// Redraws the reference plane and the arm plane for the current arm state when the check
		/// box is set. Both are armLength by 0.3 rectangles at alpha 100, and the arm plane is red
		/// when cfgX is nonzero, otherwise the same whitesmoke as the reference plane.
		/// </summary>
		void UpdatePlanes()
		{
			if (!checkBoxShowArmPlanes.Checked)
			{
				return;
			}
			if (m_mechanism == null)
			{
				return;
			}

			Matrix4 plane = new Matrix4();
			Matrix4 arm = new Matrix4();
			double armAngle = 0;
			double armLength = 0;
			int cfgX = 0;
			if (!ControllerHelper.GetArmPlaneInfo(m_mechanism, out plane, out arm, out armAngle, out armLength, out cfgX))
			{
				return;
			}

			System.Drawing.Color planeColor = System.Drawing.Color.FromArgb(100, System.Drawing.Color.WhiteSmoke);
			System.Drawing.Color armColor = System.Drawing.Color.FromArgb(100, System.Drawing.Color.Red);

			Station station = Station.ActiveStation;

			// Delete the existing plane if any
			if (m_RefPlane != null)
			{
				m_RefPlane.Delete();
				m_RefPlane = null;
			}
			// Draw the reference plane around arm.
			m_RefPlane = station.TemporaryGraphics.DrawSurfaceRectangle(plane, armLength, 0.3, planeColor);
			// Use the visibility of the mechanism to hide/show the plane.
			m_RefPlane.Visible = m_mechanism.Visible;
			// Delete the existing plane if any
			if (m_ArmPlane != null)
			{
				m_ArmPlane.Delete();
				m_ArmPlane = null;
			}
			// Draw the surface rectangle
			m_ArmPlane = station.TemporaryGraphics.DrawSurfaceRectangle(arm, armLength, 0.3, cfgX == 0 ? planeColor : armColor);
			// Use the visibility of the mechanism to hide/show the plane.
			m_ArmPlane.Visible = m_mechanism.Visible;
		}
		#endregion //Methods
	}
}
