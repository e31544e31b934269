namespace ValleTia.ObjectToolControls
{
    partial class FrameNormalToSurfaceTool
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
            base.Dispose(disposing);
        }
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrameNormalToSurfaceTool));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.radioButton_negX = new System.Windows.Forms.RadioButton();
            this.radioButton_negY = new System.Windows.Forms.RadioButton();
            this.radioButton_negZ = new System.Windows.Forms.RadioButton();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.radioButton_posX = new System.Windows.Forms.RadioButton();
            this.radioButton_posY = new System.Windows.Forms.RadioButton();
            this.radioButton_posZ = new System.Windows.Forms.RadioButton();
            this.objectSelectionControl1 = new ABB.Robotics.RobotStudio.Stations.Forms.ObjectSelectionControl();
            this.numericTextBox1 = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBox1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.flowLayoutPanel2);
            this.groupBox1.Controls.Add(this.flowLayoutPanel1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // flowLayoutPanel2
            // 
            resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
            this.flowLayoutPanel2.Controls.Add(this.radioButton_negX);
            this.flowLayoutPanel2.Controls.Add(this.radioButton_negY);
            this.flowLayoutPanel2.Controls.Add(this.radioButton_negZ);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            // 
            // radioButton_negX
            // 
            resources.ApplyResources(this.radioButton_negX, "radioButton_negX");
            this.radioButton_negX.Name = "radioButton_negX";
            this.radioButton_negX.CheckedChanged += new System.EventHandler(this.radioButton_neg_CheckedChanged);
            // 
            // radioButton_negY
            // 
            resources.ApplyResources(this.radioButton_negY, "radioButton_negY");
            this.radioButton_negY.Name = "radioButton_negY";
            this.radioButton_negY.CheckedChanged += new System.EventHandler(this.radioButton_neg_CheckedChanged);
            // 
            // radioButton_negZ
            // 
            resources.ApplyResources(this.radioButton_negZ, "radioButton_negZ");
            this.radioButton_negZ.Name = "radioButton_negZ";
            this.radioButton_negZ.CheckedChanged += new System.EventHandler(this.radioButton_neg_CheckedChanged);
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.radioButton_posX);
            this.flowLayoutPanel1.Controls.Add(this.radioButton_posY);
            this.flowLayoutPanel1.Controls.Add(this.radioButton_posZ);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // radioButton_posX
            // 
            resources.ApplyResources(this.radioButton_posX, "radioButton_posX");
            this.radioButton_posX.Name = "radioButton_posX";
            this.radioButton_posX.CheckedChanged += new System.EventHandler(this.radioButton_pos_CheckedChanged);
            // 
            // radioButton_posY
            // 
            resources.ApplyResources(this.radioButton_posY, "radioButton_posY");
            this.radioButton_posY.Name = "radioButton_posY";
            this.radioButton_posY.CheckedChanged += new System.EventHandler(this.radioButton_pos_CheckedChanged);
            // 
            // radioButton_posZ
            // 
            resources.ApplyResources(this.radioButton_posZ, "radioButton_posZ");
            this.radioButton_posZ.Checked = true;
            this.radioButton_posZ.Name = "radioButton_posZ";
            this.radioButton_posZ.TabStop = true;
            this.radioButton_posZ.CheckedChanged += new System.EventHandler(this.radioButton_pos_CheckedChanged);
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
            this.objectSelectionControl1.Enter += new System.EventHandler(this.objectSelectionControl1_Enter);
            // 
            // numericTextBox1
            // 
            resources.ApplyResources(this.numericTextBox1, "numericTextBox1");
            this.numericTextBox1.ErrorProviderControl = null;
            this.numericTextBox1.MaxValue = 1000000000;
            this.numericTextBox1.MinValue = -1000000000;
            this.numericTextBox1.Name = "numericTextBox1";
            this.numericTextBox1.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.numericTextBox1.ReadOnly = false;
            this.numericTextBox1.ShowLabel = true;
            this.numericTextBox1.StepSize = 1;
            this.numericTextBox1.UserEdited = false;
            this.numericTextBox1.Value = 0;
            // 
            // checkBox1
            // 
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.Name = "checkBox1";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // FrameNormalToSurfaceTool
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.numericTextBox1);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.objectSelectionControl1);
            this.Name = "FrameNormalToSurfaceTool";
            this.NeedsSelection = true;
            this.ShowApplyButton = true;
            this.ShowCloseButton = true;
            this.Apply += new System.EventHandler(this.FrameNormalToSurfaceTool_Apply);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton radioButton_posX;
        private System.Windows.Forms.RadioButton radioButton_negX;
        private System.Windows.Forms.RadioButton radioButton_posY;
        private System.Windows.Forms.RadioButton radioButton_negY;
        private System.Windows.Forms.RadioButton radioButton_posZ;
        private System.Windows.Forms.RadioButton radioButton_negZ;
        private ABB.Robotics.RobotStudio.Stations.Forms.ObjectSelectionControl objectSelectionControl1;
        private ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox numericTextBox1;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Panel panel1;

    }
}
