/*
 * Edits the settings of one collision set through a form. When the selection changes and exactly
 * one collision set is selected, its active state, near-miss distance, colors, highlight options,
 * markup and invisible-object flags are copied into the controls. Apply writes the same values
 * back to that set. It then either runs a collision check, if automatic checking is on, or clears
 * the set's results when it is made inactive.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ValleTia.GUISupport;

namespace ValleTia.ObjectToolControls
{
    public class CollisionSetTool : ToolControlBase
    {
        #region Design
        private Label label1;
        private Label label2;
        private NumericTextBox numNearMiss;
        private Button buttonCollColor;
        private Button buttonMissColor;
        private CheckBox checkActive;
        private CheckBox customCheckBoxHighlight;
        private CheckBox checkMarkup;
        private FlowLayoutPanel flowLayoutPanel1;
        private ComboBox comboLevel;
        private CheckBox checkInvis;
        private FlowLayoutPanel flowLayoutPanel2;
        private FlowLayoutPanel flowLayoutPanel3;
        private IContainer components;
        #endregion

        public CollisionSetTool()
        {
            this.InitializeComponent();
            // Overrides the designer's None quantity so the near-miss distance is entered and
            // shown as a length.
            this.numNearMiss.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent( )
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CollisionSetTool));
            this.numNearMiss = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonCollColor = new System.Windows.Forms.Button();
            this.buttonMissColor = new System.Windows.Forms.Button();
            this.checkActive = new System.Windows.Forms.CheckBox();
            this.customCheckBoxHighlight = new System.Windows.Forms.CheckBox();
            this.checkMarkup = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.comboLevel = new System.Windows.Forms.ComboBox();
            this.checkInvis = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // numNearMiss
            // 
            resources.ApplyResources(this.numNearMiss, "numNearMiss");
            this.numNearMiss.ErrorProviderControl = null;
            this.numNearMiss.MaxValue = 1E+09D;
            this.numNearMiss.MinValue = -1E+09D;
            this.numNearMiss.Name = "numNearMiss";
            this.numNearMiss.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.None;
            this.numNearMiss.ReadOnly = false;
            this.numNearMiss.ShowLabel = true;
            this.numNearMiss.StepSize = 1D;
            this.numNearMiss.UserEdited = false;
            this.numNearMiss.Value = 0;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // buttonCollColor
            // 
            resources.ApplyResources(this.buttonCollColor, "buttonCollColor");
            this.buttonCollColor.Name = "buttonCollColor";
            this.buttonCollColor.Click += new System.EventHandler(this.buttonColor_Click);
            // 
            // buttonMissColor
            // 
            resources.ApplyResources(this.buttonMissColor, "buttonMissColor");
            this.buttonMissColor.Name = "buttonMissColor";
            this.buttonMissColor.Click += new System.EventHandler(this.buttonColor_Click);
            // 
            // checkActive
            // 
            resources.ApplyResources(this.checkActive, "checkActive");
            this.checkActive.Name = "checkActive";
            this.checkActive.UseVisualStyleBackColor = false;
            // 
            // customCheckBoxHighlight
            // 
            resources.ApplyResources(this.customCheckBoxHighlight, "customCheckBoxHighlight");
            this.customCheckBoxHighlight.Checked = true;
            this.customCheckBoxHighlight.CheckState = System.Windows.Forms.CheckState.Checked;
            this.customCheckBoxHighlight.Name = "customCheckBoxHighlight";
            this.customCheckBoxHighlight.UseVisualStyleBackColor = true;
            this.customCheckBoxHighlight.CheckedChanged += new System.EventHandler(this.customCheckBoxHighlight_CheckedChanged);
            // 
            // checkMarkup
            // 
            resources.ApplyResources(this.checkMarkup, "checkMarkup");
            this.checkMarkup.Name = "checkMarkup";
            this.checkMarkup.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.customCheckBoxHighlight);
            this.flowLayoutPanel1.Controls.Add(this.comboLevel);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // comboLevel
            // 
            resources.ApplyResources(this.comboLevel, "comboLevel");
            this.comboLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboLevel.FormattingEnabled = true;
            this.comboLevel.Items.AddRange(new object[] {
            resources.GetString("comboLevel.Items"),
            resources.GetString("comboLevel.Items1"),
            resources.GetString("comboLevel.Items2")});
            this.comboLevel.Name = "comboLevel";
            // 
            // checkInvis
            // 
            resources.ApplyResources(this.checkInvis, "checkInvis");
            this.checkInvis.Name = "checkInvis";
            this.checkInvis.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanel2
            // 
            resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
            this.flowLayoutPanel2.Controls.Add(this.label1);
            this.flowLayoutPanel2.Controls.Add(this.buttonCollColor);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            // 
            // flowLayoutPanel3
            // 
            resources.ApplyResources(this.flowLayoutPanel3, "flowLayoutPanel3");
            this.flowLayoutPanel3.Controls.Add(this.label2);
            this.flowLayoutPanel3.Controls.Add(this.buttonMissColor);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            // 
            // CollisionSetTool
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.checkInvis);
            this.Controls.Add(this.checkMarkup);
            this.Controls.Add(this.flowLayoutPanel3);
            this.Controls.Add(this.flowLayoutPanel2);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.numNearMiss);
            this.Controls.Add(this.checkActive);
            this.Name = "CollisionSetTool";
            this.NeedsSelection = true;
            this.ShowApplyButton = true;
            this.ShowCloseButton = true;
            this.Apply += new System.EventHandler(this.CollisionSetTool_Apply);
            this.SelectionChanged += new System.EventHandler(this.CollisionSetTool_SelectionChanged);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.flowLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void CollisionSetTool_Apply(object sender, EventArgs e)
        {
            if( this.Selection.Length != 1 )
                return;

            // Anything but a collision set is left alone.
            CollisionSet cs = this.Selection[0] as CollisionSet;
            if (cs == null)
                return;
            cs.Active = checkActive.Checked;
            cs.NearMissDistance = numNearMiss.Value;
            // The button's BackColor holds the chosen color; it is stored with alpha 128, so
            // collision and near-miss colors are half transparent.
            cs.CollisionColor = Color.FromArgb(128, buttonCollColor.BackColor);
            cs.NearMissColor = Color.FromArgb(128, buttonMissColor.BackColor);
            cs.Highlight = customCheckBoxHighlight.Checked;
            // Casts the combo index straight to the enum, so the three combo items must stay in
            // the enum's value order.
            cs.HighlightLevel = (CollisionHighlightLevel) comboLevel.SelectedIndex;
            cs.ShowMarkup = checkMarkup.Checked;
            cs.IncludeInvisible = checkInvis.Checked;
            // Activating checks collisions only when automatic checking is on; deactivating always
            // clears the set's earlier results.
            if (cs.Active)
            {
                if (CollisionDetector.AutoCheck)
                    CollisionDetector.CheckCollisions(cs);
            }
            else
            {
                CollisionDetector.ResetCollisions(cs);
            }
        }

        /// <summary>
        /// Both color buttons share this handler; the clicked button is passed on, and Apply later
        /// reads that button's BackColor as the color.
        /// </summary>
        private void buttonColor_Click( object sender, EventArgs e )
        {
            Services.ShowColorDialog( (Button) sender, false );
        }

        private void CollisionSetTool_SelectionChanged( object sender, EventArgs e )
        {
            // With several or no objects, or anything but a collision set, selected the fields
            // keep their previous values.
            if( this.Selection.Length != 1 ) 
                return;

            CollisionSet cs = this.Selection[0] as CollisionSet;
            if (cs == null)
                return;
            checkActive.Checked = cs.Active;
            numNearMiss.Value = cs.NearMissDistance;
            // Alpha is forced to 255 so the button shows the color opaque, whatever transparency
            // the set stores.
            buttonCollColor.BackColor = Color.FromArgb(255, cs.CollisionColor);
            buttonMissColor.BackColor = Color.FromArgb(255, cs.NearMissColor);
            customCheckBoxHighlight.Checked = cs.Highlight;
            // Assumes the stored level maps to one of the three combo indexes, the reverse of the
            // cast in Apply.
            comboLevel.SelectedIndex = (int) cs.HighlightLevel;
            checkMarkup.Checked = cs.ShowMarkup;
            checkInvis.Checked = cs.IncludeInvisible;
        }

        private void customCheckBoxHighlight_CheckedChanged(object sender, EventArgs e)
        {
            // The color labels and buttons are enabled only while highlighting is on.
            label1.Enabled = customCheckBoxHighlight.Checked;
            label2.Enabled = customCheckBoxHighlight.Checked;
            buttonCollColor.Enabled = customCheckBoxHighlight.Checked;
            buttonMissColor.Enabled = customCheckBoxHighlight.Checked;
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {

        }
    }
}
