using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations.Forms;
namespace ValleTia.ObjectToolControls {
	partial class CreateFrameFromThreePoints {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			this.ClearTempGfx();
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() // this function is modified by hand
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ValleTia.ObjectToolControls.CreateFrameFromThreePoints));
            this.positionControl1 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
            this.positionControl2 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
            this.positionControl3 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // positionControl1
            // 
            resources.ApplyResources(this.positionControl1, "positionControl1");
            this.positionControl1.ErrorProviderControl = null;
            this.positionControl1.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.positionControl1.Name = "positionControl1";
            this.positionControl1.NumTextBoxes = 3;
            this.positionControl1.ReadOnly = false;
            this.positionControl1.RefCoordSys = null;
            this.positionControl1.ShowLabel = true;
            this.positionControl1.VerticalLayout = false;
            this.positionControl1.Pick += new System.EventHandler(this.positionControl1_Pick);
            // 
            // positionControl2
            // 
            resources.ApplyResources(this.positionControl2, "positionControl2");
            this.positionControl2.ErrorProviderControl = null;
            this.positionControl2.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.positionControl2.Name = "positionControl2";
            this.positionControl2.NumTextBoxes = 3;
            this.positionControl2.ReadOnly = false;
            this.positionControl2.RefCoordSys = null;
            this.positionControl2.ShowLabel = true;
            this.positionControl2.VerticalLayout = false;
            this.positionControl2.Pick += new System.EventHandler(this.positionControl2_Pick);
            // 
            // positionControl3
            // 
            resources.ApplyResources(this.positionControl3, "positionControl3");
            this.positionControl3.ErrorProviderControl = null;
            this.positionControl3.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.positionControl3.Name = "positionControl3";
            this.positionControl3.NumTextBoxes = 3;
            this.positionControl3.ReadOnly = false;
            this.positionControl3.RefCoordSys = null;
            this.positionControl3.ShowLabel = true;
            this.positionControl3.VerticalLayout = false;
            this.positionControl3.Pick += new System.EventHandler(this.positionControl3_Pick);
            // 
            // checkBox1
            // 
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox1.Name = "checkBox1";
            // 
            // radioButton1
            // 
            resources.ApplyResources(this.radioButton1, "radioButton1");
            this.radioButton1.Checked = true;
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.TabStop = true;
            this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // radioButton2
            // 
            resources.ApplyResources(this.radioButton2, "radioButton2");
            this.radioButton2.Name = "radioButton2";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.radioButton1);
            this.flowLayoutPanel1.Controls.Add(this.radioButton2);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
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
            // CreateFrameFromThreePoints
            // 
            this.AppendSelectionNameToCaption = false;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.positionControl3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.positionControl2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.positionControl1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "CreateFrameFromThreePoints";
            this.ShowClearButton = true;
            this.ShowCloseButton = true;
            this.ShowCreateButton = true;
            this.Apply += new System.EventHandler(this.CreateFrameFromThreePoints_Apply);
            this.Load += new System.EventHandler(this.CreateFrameFromThreePoints_Load);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion
		private PositionControl positionControl1;
		private PositionControl positionControl2;
		private PositionControl positionControl3;
		private System.Windows.Forms.CheckBox checkBox1;
		private bool[] bPointsAreClicked;
		private PositionControl[] positionControls;

        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
    }
}
