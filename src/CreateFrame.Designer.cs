using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations.Forms;
namespace ValleTia.ObjectToolControls 
{
	partial class CreateFrame 
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) 
		{
			if (disposing && (components != null)) 
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ValleTia.ObjectToolControls.CreateFrame));
            this.positionControl1 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
            this.refCoordSys1 = new ABB.Robotics.RobotStudio.Stations.Forms.RefCoordSys();
            this.worldRefCoordSys1 = new ABB.Robotics.RobotStudio.Stations.Forms.WorldRefCoordSys("World");
            this.ucsRefCoordSys1 = new ABB.Robotics.RobotStudio.Stations.Forms.UcsRefCoordSys("UCS");
            this.orientationControl1 = new ABB.Robotics.RobotStudio.Stations.Forms.OrientationControl();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.referenceComboBox1 = new ABB.Robotics.RobotStudio.Stations.Forms.ReferenceComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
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
            this.positionControl1.RefCoordSys = this.refCoordSys1;
            this.positionControl1.ShowLabel = true;
            this.positionControl1.VerticalLayout = false;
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
            // orientationControl1
            // 
            resources.ApplyResources(this.orientationControl1, "orientationControl1");
            this.orientationControl1.ErrorProviderControl = null;
            this.orientationControl1.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Angle;
            this.orientationControl1.Name = "orientationControl1";
            this.orientationControl1.NumTextBoxes = 3;
            this.orientationControl1.ReadOnly = false;
            this.orientationControl1.ShowLabel = true;
            this.orientationControl1.VerticalLayout = false;
            // 
            // checkBox1
            // 
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.Name = "checkBox1";
            // 
            // referenceComboBox1
            // 
            resources.ApplyResources(this.referenceComboBox1, "referenceComboBox1");
            this.referenceComboBox1.GraphicalFrameSize = 0.25;
            this.referenceComboBox1.GraphicalFrameWidth = 5;
            this.referenceComboBox1.Name = "referenceComboBox1";
            this.referenceComboBox1.RefCoordSys = this.refCoordSys1;
            this.referenceComboBox1.ShowGraphicalFrame = true;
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
            // CreateFrame
            // 
            this.AppendSelectionNameToCaption = false;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.orientationControl1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.positionControl1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.referenceComboBox1);
            this.Controls.Add(this.label1);
            this.Name = "CreateFrame";
            this.ShowClearButton = true;
            this.ShowCloseButton = true;
            this.ShowCreateButton = true;
            this.Apply += new System.EventHandler(this.CreateFrame_Apply);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
		private ABB.Robotics.RobotStudio.Stations.Forms.PositionControl positionControl1;
		private ABB.Robotics.RobotStudio.Stations.Forms.OrientationControl orientationControl1;
		private System.Windows.Forms.CheckBox checkBox1;
		private ReferenceComboBox referenceComboBox1;
		private System.Windows.Forms.Label label1;
        private RefCoordSys refCoordSys1;
        private WorldRefCoordSys worldRefCoordSys1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private UcsRefCoordSys ucsRefCoordSys1;
	}
}
