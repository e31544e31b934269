/*
 * Re-orients a set of targets so that one chosen axis of each points along the matching axis of a
 * reference frame, target or tool data the user picks. The targets are the global selection
 * captured when the control is created. The user then picks the reference object in the selection
 * control. On Apply, the reference axis is read from the reference object's global matrix and each
 * target's global matrix is rebuilt. With the lock box checked, a second axis of each target stays
 * fixed and the aligned axis is projected so it is square to it. Without it, only the aligned axis
 * is forced and the other two are rebuilt around it. Each target keeps its translation in both
 * cases.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ValleTia.StationLogic;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;

namespace ValleTia.ObjectToolControls
{
    public class AlignTargetsByTarget : ToolControlBase
    {
        private ObjectSelectionControl objectSelectionControl1;
        /// <summary>
        /// Names the axis, X, Y or Z, that is read from the reference matrix and that each target's
        /// same-named axis is turned toward.
        /// </summary>
        private ComboBox comboBox1;
        /// <summary>
        /// Names the target axis held fixed while aligning; it is read only when the lock box is
        /// checked and is disabled otherwise.
        /// </summary>
        private ComboBox comboBox2;
        private Label label1;
        private IContainer components;
        private CheckBox customCheckBoxLock;

        /// <summary>
        /// Snapshot of the global selection taken once in the constructor; Apply iterates this
        /// array and does not re-read the selection.
        /// </summary>
        protected object[] m_selectedObjects;

        public AlignTargetsByTarget()
        {
            this.InitializeComponent();
            this.SelectionChanged += new EventHandler(AlignTargetsByTarget_SelectionChanged);

            // Item order fixes the index mapping 0 = X, 1 = Y, 2 = Z; the default X to align and Z
            // to lock differ, so the defaults pass Apply's same-axis check.
            this.comboBox1.Items.Clear();
            this.comboBox1.Items.Add("X");
            this.comboBox1.Items.Add("Y");
            this.comboBox1.Items.Add("Z");
            this.comboBox1.SelectedIndex = 0;

            this.comboBox2.Items.Clear();
            this.comboBox2.Items.Add("X");
            this.comboBox2.Items.Add("Y");
            this.comboBox2.Items.Add("Z");
            this.comboBox2.SelectedIndex = 2;


            // Apply reads anything implementing IHasTransform through its Transform and reads tool
            // data through its Frame.
            this.objectSelectionControl1.AddValidType(typeof(Frame));
            this.objectSelectionControl1.AddValidType(typeof(RsTarget));
            this.objectSelectionControl1.AddValidType(typeof(RsToolData));


            m_selectedObjects = ABB.Robotics.RobotStudio.Selection.SelectedObjects.ToArray();

            RsTarget firstTarget = m_selectedObjects.OfType<RsTarget>().FirstOrDefault();

            // The drop-down scope is set to the project of the first selected target; with no
            // target selected, no scope is added.
            if (firstTarget != null)
            {
                this.objectSelectionControl1.AddDropDownScope(firstTarget.ContainingProject);
            }
            
            System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager(typeof(AlignTargetsByTarget));

            // With exactly one selected object its name goes into the caption, which casts it to
            // ProjectObject; zero or several objects show the multiple-selection text.
            if (m_selectedObjects.Length == 1)
            {
                this.Caption = string.Format("{0}: {1}", resourceManager.GetString("$this.Caption"), ((ProjectObject)m_selectedObjects[0]).Name);
            }
            else
            {
                this.Caption = string.Format("{0}: ({1})", resourceManager.GetString("$this.Caption"), ObjectToolResource.ALIGN_FRAME_MULTIPLE_SELECTION);
            }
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlignTargetsByTarget));
            this.objectSelectionControl1 = new ABB.Robotics.RobotStudio.Stations.Forms.ObjectSelectionControl();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.customCheckBoxLock = new System.Windows.Forms.CheckBox();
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
            this.objectSelectionControl1.Enter += new System.EventHandler(this.objectSelectionControl1_Enter);
            // 
            // comboBox1
            // 
            resources.ApplyResources(this.comboBox1, "comboBox1");
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.Name = "comboBox1";
            // 
            // comboBox2
            // 
            resources.ApplyResources(this.comboBox2, "comboBox2");
            this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox2.Name = "comboBox2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // customCheckBoxLock
            // 
            resources.ApplyResources(this.customCheckBoxLock, "customCheckBoxLock");
            this.customCheckBoxLock.Checked = true;
            this.customCheckBoxLock.CheckState = System.Windows.Forms.CheckState.Checked;
            this.customCheckBoxLock.Name = "customCheckBoxLock";
            this.customCheckBoxLock.UseVisualStyleBackColor = true;
            this.customCheckBoxLock.CheckedChanged += new System.EventHandler(this.customCheckBoxLock_CheckedChanged);
            // 
            // AlignTargetsByTarget
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.comboBox2);
            this.Controls.Add(this.customCheckBoxLock);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.objectSelectionControl1);
            this.Name = "AlignTargetsByTarget";
            this.ShowApplyButton = true;
            this.ShowClearButton = true;
            this.ShowCloseButton = true;
            this.SupportsSelectionChange = false;
            this.Apply += new System.EventHandler(this.AlignTargetsByTarget_Apply);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Reads the reference matrix, then rewrites the global matrix of every captured target;
        /// nothing is changed if no reference is picked or the locked axis equals the aligned axis.
        /// </summary>
        private void AlignTargetsByTarget_Apply(object sender, EventArgs e)
        {

            ABB.Robotics.Math.Matrix4 matrix;

            if (objectSelectionControl1.SelectedObject is IHasTransform)
            {
                matrix = ((IHasTransform)objectSelectionControl1.SelectedObject).Transform.GlobalMatrix;
            }
            else if (objectSelectionControl1.SelectedObject is RsToolData)
            {
                matrix = ((RsToolData)objectSelectionControl1.SelectedObject).Frame.GlobalMatrix;
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(ObjectToolResource.ALIGN_TARGET_NO_OBJECT_SELECTED);
                return;
            }

            string firstAxis = comboBox1.SelectedItem as string;
            string secondAxis = comboBox2.SelectedItem as string;

            // A locked axis equal to the aligned axis cannot give two distinct directions to build
            // a frame from, so this case is rejected before any target is changed.
            if (customCheckBoxLock.Checked && firstAxis == secondAxis)
            {
                System.Windows.Forms.MessageBox.Show(ObjectToolResource.ALIGN_TARGET_INVALID_AXIS);
                return;
            }

            // Taken once from the reference and not normalized here; each branch below normalizes
            // its own result.
            ABB.Robotics.Math.Vector3 referenceAxis = GetVectorByStringID(matrix, firstAxis);
            foreach (IHasTransform target in m_selectedObjects)
            {
                ABB.Robotics.Math.Matrix4 mTarget = target.Transform.GlobalMatrix;
                if (customCheckBoxLock.Checked)
                {
                    // Keeps the target's locked axis and projects the reference axis onto a plane
                    // through the origin built from it, then normalizes it to serve as the new
                    // aligned axis.
                    ABB.Robotics.Math.Vector3 lockVec = GetVectorByStringID(mTarget, secondAxis);
                    ABB.Robotics.Math.Plane lockPlane = new Plane(lockVec, Vector3.ZeroVector);
                    Vector3 newAlignVec = lockPlane.ProjectPoint(referenceAxis);
                    newAlignVec.Normalize();

                    mTarget = CreateRightHandedMatrixFromTwoAxis(lockVec,
                                                            newAlignVec,
                                                            mTarget.t,
                                                            secondAxis,
                                                            firstAxis);

                }
                else
                {
                    // With no lock, the other two axes are derived from the target's current
                    // orientation.
                    mTarget = AlignMatrix(mTarget, referenceAxis, firstAxis);
                }
                target.Transform.GlobalMatrix = mTarget;
            }
        }

        /// <summary>
        /// Keeps the lock vector and the align vector in their own columns and fills the third
        /// column with their cross product, taken in the order that keeps the frame right-handed
        /// (X×Y=Z, Y×Z=X, Z×X=Y). For example, with lock Z and align X, Y = Z×X. The translation is
        /// copied unchanged, and axis names other than X, Y or Z leave the identity rotation.
        /// </summary>
        Matrix4 CreateRightHandedMatrixFromTwoAxis(Vector3 lockVec, Vector3 alignVec, Vector4 translation, string lockAxis, string alignAxis)
        {
            ABB.Robotics.Math.Matrix4 matrix = ABB.Robotics.Math.Matrix4.Identity;
            
            if (lockAxis == "X")
            {
                // Set Z-axis by computing the cross product of lockAxis(X) and alignAxis(Y) 
                if (alignAxis == "Y")
                {
                    Vector3 Zaxis = lockVec.Cross(alignVec);
                    Zaxis.Normalize();
                    matrix = new Matrix4(new Vector4(lockVec, 0), new Vector4(alignVec, 0), new Vector4(Zaxis, 0), translation);
                }
                else // Set Y-axis by computing the cross product of alignAxis(Z) and lockAxis(X) 
                {
                    Vector3 Yaxis = alignVec.Cross(lockVec);
                    Yaxis.Normalize();
                    matrix = new Matrix4(new Vector4(lockVec, 0), new Vector4(Yaxis, 0), new Vector4(alignVec, 0), translation);
                }
            }
            else if (lockAxis == "Y")
            {
                // Set Z-axis by computing the cross product of alignAxis(X) and lockAxis(Y) 
                if (alignAxis == "X")
                {
                    Vector3 Zaxis = alignVec.Cross(lockVec);
                    Zaxis.Normalize();
                    matrix = new Matrix4(new Vector4(alignVec, 0), new Vector4(lockVec, 0), new Vector4(Zaxis, 0), translation);
                }
                else // Set X-axis by computing the cross product of lockAxis(Y) and alignAxis(Z) 
                {
                    Vector3 Xaxis = lockVec.Cross(alignVec);
                    Xaxis.Normalize();
                    matrix = new Matrix4(new Vector4(Xaxis, 0), new Vector4(lockVec, 0), new Vector4(alignVec, 0), translation);
                }
            }
            else if (lockAxis == "Z")
            {
                // Set Y-axis by computing the cross product of lockAxis(Z) and alignAxis(X) 
                if (alignAxis == "X")
                {
                    Vector3 Yaxis = lockVec.Cross(alignVec);
                    Yaxis.Normalize();
                    matrix = new Matrix4(new Vector4(alignVec, 0), new Vector4(Yaxis, 0), new Vector4(lockVec, 0), translation);
                }
                else // Set X-axis by computing the cross product of alignAxis(Y) and lockAxis(Z) 
                {
                    Vector3 Xaxis = alignVec.Cross(lockVec);
                    Xaxis.Normalize();
                    matrix = new Matrix4(new Vector4(Xaxis, 0), new Vector4(alignVec, 0), new Vector4(lockVec, 0), translation);
                }
            }
            return matrix;
        }

        // used when the second axis is not locked
        private Matrix4 AlignMatrix(Matrix4 origMat, Vector3 alignVec, string alignAxis)
        {
            // Places alignVec in the chosen column and builds the next two columns by cross
            // products with one original axis, so the last column is the original axis with its
            // part along alignVec removed. For example, with the identity matrix and alignVec
            // (0,1,0) on X: y = (0,0,1)×(0,1,0) = (-1,0,0) and z = (0,1,0)×(-1,0,0) = (0,0,1).
            // That gives a 90° turn about Z.
            ABB.Robotics.Math.Matrix4 mat = new Matrix4();
            if (alignAxis == "X")
            {
                mat.x = new Vector4(alignVec, 0);
                mat.y = new Vector4((new Vector3(origMat.z)).Cross(alignVec), 0);
                mat.z = new Vector4(alignVec.Cross(new Vector3(mat.y)), 0);
            }
            else if (alignAxis == "Y")
            {
                mat.y = new Vector4(alignVec, 0);
                mat.z = new Vector4((new Vector3(origMat.x)).Cross(alignVec), 0);
                mat.x = new Vector4(alignVec.Cross(new Vector3(mat.z)), 0);
            }
            else
            {
                mat.z = new Vector4(alignVec, 0);
                mat.x = new Vector4((new Vector3(origMat.y)).Cross(alignVec), 0);
                mat.y = new Vector4(alignVec.Cross(new Vector3(mat.x)), 0);
            }
            
            // alignVec and the cross products are not unit length in general, so all three columns
            // are normalized after they are built.
            mat.x.Normalize();
            mat.y.Normalize();
            mat.z.Normalize();
            mat.t = origMat.t;

            return mat;
        }

        /// <summary>
        /// Returns the x, y or z vector of the matrix; any ID other than X or Y, including null,
        /// yields z.
        /// </summary>
        private ABB.Robotics.Math.Vector3 GetVectorByStringID(ABB.Robotics.Math.Matrix4 mat, string axisID)
        {
            if (axisID == "X")
                return new ABB.Robotics.Math.Vector3(mat.x);
            else if (axisID == "Y")
                return new ABB.Robotics.Math.Vector3(mat.y);
            else
                return new ABB.Robotics.Math.Vector3(mat.z);
        }

        private void AlignTargetsByTarget_SelectionChanged(object sender, EventArgs e)
        {
            ValidateSelection();
        }

        /// <summary>
        /// Validate the set of selected objects.
        /// </summary>
        /// <returns>True if the set of selected objects is valid for this tool; otherwise false.</returns>
        protected override bool ValidateToolControl()
        {
            // Reports valid only once a reference object has been picked in the selection control.
            return objectSelectionControl1.SelectedObject != null;
        }

        private void objectSelectionControl1_Enter(object sender, EventArgs e)
        {
            // Switches picking to parts mode when the reference field gets focus, so clicks in the
            // graphics pick whole parts.
            SelectionModeHelper.SetSelectionMode(ABB.Robotics.RobotStudio.Stations.Forms.SelectionModes.Parts);
        }

        private void ValidateSelection()
        {
        }

        private void customCheckBoxLock_CheckedChanged(object sender, EventArgs e)
        {
            // The second axis combo is used only when locking, so it is enabled only while the box
            // is checked.
            if (customCheckBoxLock.Checked)
                comboBox2.Enabled = true;
            else
                comboBox2.Enabled = false;
        }
    }
}
