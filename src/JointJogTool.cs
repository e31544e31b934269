using ABB.Robotics.RobotStudio.Stations.Forms;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace ValleTia.ObjectToolControls
{
    /// <summary>
    /// A tool allowing jogging by axis on an moveable mechanism.
    /// </summary>
    /// <remarks>Used as external tool for the Jog robot joint command.</remarks>
    public class JointJogTool : ToolControlBase
    {
        JointJogControl _ctl;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Integration.ElementHost elementHost1;

        /// <summary>
        /// Contructor
        /// </summary>
        public JointJogTool() 
        {
            InitializeComponent();
            // The jog control follows the tool's selection; only a mechanism is jogged.
            this.SelectionChanged += JointJogControl_SelectionChanged;
            // A WPF control is hosted inside this WinForms tool through the ElementHost, which is
            // created in InitializeComponent before this line.
            elementHost1.Child = _ctl = new JointJogControl();
        }

        private void JointJogControl_SelectionChanged(object sender, EventArgs e)
        {
            // The first selected object is used. Selecting something that is not a mechanism sets
            // Mech to null.
            _ctl.Mech = Selection.FirstOrDefault() as ABB.Robotics.RobotStudio.Stations.Mechanism;
        }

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.AutoSize = true;
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(200, 200);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = null;
            // 
            // JointJogTool
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.elementHost1);
            this.Name = "JointJogTool";
            this.NeedsSelection = true;
            this.Size = new System.Drawing.Size(200, 200);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
