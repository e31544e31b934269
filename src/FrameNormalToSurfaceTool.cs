/*
 * Turns each selected frame or target so that a chosen local axis points along the surface normal
 * of a picked part or face, and can also move it onto that surface. When the tool's Apply event
 * fires, FrameNormalToSurfaceTool_Apply gets the normal and the closest surface point for each
 * selected object's origin and passes them to ApplyNormalToFrame. ApplyNormalToFrame reads the
 * wanted axis from the six radio buttons through getSelectedAxisVector and rotates the frame with
 * AlignVectorOfMatrixToVector. The whole batch is one undo step, and afterwards the axis choice,
 * the picked surface and the offset go back to their starting values.
 */
using System;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;


namespace ValleTia.ObjectToolControls
{
    /// <summary>
    /// Tool that aligns selected frames or targets to the surface normal of a part or face.
    /// </summary>
    public partial class FrameNormalToSurfaceTool : ABB.Robotics.RobotStudio.Stations.Forms.ToolControlBase
    {

        /// <summary>
        /// The designer UI is built first, and only then is the picker limited to parts and faces.
        /// The offset box starts disabled to match the unchecked checkbox.
        /// </summary>
        public FrameNormalToSurfaceTool()
            : base()
        {
            InitializeComponent();

            objectSelectionControl1.AddValidType(typeof(Part));

            objectSelectionControl1.AddValidType(typeof(Face));

            checkBox1.CheckedChanged += new EventHandler(checkBox1_CheckedChanged);

            numericTextBox1.Enabled = false;

        }


        /// <summary>
        /// Throws if no part or face is picked, or if any selection item is neither a Frame nor an
        /// RsTarget. A point with no normal is logged and skipped, so the rest of the batch still
        /// runs.
        /// </summary>
        private void FrameNormalToSurfaceTool_Apply(object sender, EventArgs e)
        {
            if (this.objectSelectionControl1.SelectedObject == null)
            {
                throw new System.InvalidOperationException("SelectedObject can't be null.");
            }

            ABB.Robotics.RobotStudio.Stations.Part faceOwner = this.objectSelectionControl1.SelectedObject as ABB.Robotics.RobotStudio.Stations.Part;
            ABB.Robotics.RobotStudio.Stations.Face face = this.objectSelectionControl1.SelectedObject as ABB.Robotics.RobotStudio.Stations.Face;

            if (face == null && faceOwner == null)
            {
                throw new System.InvalidOperationException("SelectedObject must be either Part or Face.");
            }

            // The Begin/End pair sits around a try/finally so the undo context stays balanced even
            // when an exception leaves the loop. Every frame changed by one Apply is undone
            // together.
            ABB.Robotics.RobotStudio.Project.UndoContext.BeginUndoStep();

            try
            {

                foreach (object obj in this.Selection)
                {
                    if (!(obj is ABB.Robotics.RobotStudio.Stations.Frame) && !(obj is RsTarget))
                    {
                        throw new System.InvalidOperationException("Object in selection must be either Frame or RsTarget");
                    }
                    IHasTransform target = (IHasTransform)obj;

                    ABB.Robotics.Math.Vector3 origin = target.Transform.GlobalMatrix.Translation;
                    ABB.Robotics.Math.Vector3 normal = new Vector3();
                    ABB.Robotics.Math.Vector3 closestPoint = new Vector3();

                    bool gotNormal = false;

                    // A picked face is queried directly. A picked part searches its own faces, and
                    // the face it finds is not used further.
                    if (face != null)
                    {
                        gotNormal = face.GetNormalToSurface(origin, out closestPoint, out normal);
                    }
                    else if (faceOwner != null)
                    {
                        ABB.Robotics.RobotStudio.Stations.Face targetFace;
                        gotNormal = faceOwner.TryGetNormalToSurface(origin, out closestPoint, out normal, out targetFace);
                    }

                    if (gotNormal)
                    {
                        this.ApplyNormalToFrame(target, normal, closestPoint);
                    }
                    else
                    {
                        ABB.Robotics.RobotStudio.Logger.AddMessage(new ABB.Robotics.RobotStudio.LogMessage(Caption, "", ObjectToolResource.ERROR_CANT_FIND_NORMAL, ABB.Robotics.RobotStudio.LogMessageSeverity.Error), true);
                    }

                }
            }
            finally
            {
                ABB.Robotics.RobotStudio.Project.UndoContext.EndUndoStep();
            }
            // This reset runs only when the loop did not throw. It restores +Z, clears the picked
            // surface and zeroes the offset.
            this.radioButton_posZ.Checked = true;
            this.objectSelectionControl1.SelectedObject = null;
            numericTextBox1.Value = 0;
        }


        /// <summary>
        /// Aligns the frame to the normal and makes its position equal to the closestPoint.
        /// </summary>
        private void ApplyNormalToFrame(IHasTransform frame, Vector3 normal, Vector3 closestPoint)
        {


            // The rotations turn about the frame's own origin, so the translation is kept. If the
            // chosen axis already points along the normal, nothing rotates. If it points exactly
            // against it (dAngle is pi), a half turn about the frame's x axis flips it, or about y
            // when the chosen axis is ±x. Example: with +Z chosen and normal (0,0,-1), rotating pi
            // about x sends Z to -Z.
            ABB.Robotics.Math.Matrix4 matNew = frame.Transform.GlobalMatrix;
            ABB.Robotics.Math.Vector3 origin = matNew.Translation;
            ABB.Robotics.Math.Vector3 alignAxis = getSelectedAxisVector(matNew);  // Align this axis to the normal

            double dAngle;
            if (!AlignVectorOfMatrixToVector(alignAxis, normal, origin, ref matNew, out dAngle) && dAngle != 0.0)
            {
                ABB.Robotics.Math.Vector3 halfTurnAxis = new Vector3(matNew.x.x, matNew.x.y, matNew.x.z);
                // The selected axis points opposite to the normal, so turn it 180 degrees about another axis
                if (Math.Abs(alignAxis.Dot(halfTurnAxis)).AlmostEquals(1.0))
                {
                    // x axis is aligned with normal, rotate about the y axis instead.
                    halfTurnAxis = new Vector3(matNew.y.x, matNew.y.y, matNew.y.z);
                }
                matNew.Rotate(origin, halfTurnAxis, Math.PI);
            }
            // update targetpostion to the closest pos

            if (checkBox1.Checked)
            {
                // With the checkbox on, the translation becomes closestPoint plus normal times the
                // offset, using the normal as returned. For example, closest point (0,0,10),
                // normal (0,0,1) and offset 5 give (0,0,15). With the checkbox off, the origin
                // stays where it was.
                Vector3 targetPos = closestPoint;
                targetPos += normal * numericTextBox1.Value;
                matNew.t.x = targetPos.x;
                matNew.t.y = targetPos.y;
                matNew.t.z = targetPos.z;
            }

            // Writing the global matrix back is the only change made to the selected object.
            frame.Transform.GlobalMatrix = matNew;

        }

        /// <summary>
        /// Returns the frame's x, y or z axis taken from mat, negated for the neg buttons. With no
        /// button checked it returns the zero vector.
        /// </summary>
        private Vector3 getSelectedAxisVector(Matrix4 mat)
        {
            Vector3 axis = Vector3.ZeroVector;  // Align this axis to the normal

            if (radioButton_posX.Checked)
            {
                axis = new Vector3(mat.x.x, mat.x.y, mat.x.z);
            }
            else if (radioButton_negX.Checked)
            {
                axis = new Vector3(-mat.x.x, -mat.x.y, -mat.x.z);
            }
            else if (radioButton_posY.Checked)
            {
                axis = new Vector3(mat.y.x, mat.y.y, mat.y.z);
            }
            else if (radioButton_negY.Checked)
            {
                axis = new Vector3(-mat.y.x, -mat.y.y, -mat.y.z);
            }
            else if (radioButton_posZ.Checked)
            {
                axis = new Vector3(mat.z.x, mat.z.y, mat.z.z);
            }
            else if (radioButton_negZ.Checked)
            {
                axis = new Vector3(-mat.z.x, -mat.z.y, -mat.z.z);

            }
            return axis;
        }

        /// <summary>
        /// Rotates matAlign about vRotPos so that vAlign turns onto vTarget, using their cross
        /// product as the axis and the angle between them as the amount. Both inputs are normalized
        /// as local copies, so their lengths do not matter. If the directions are already parallel
        /// (dAngle 0) or opposite (dAngle pi), it returns false and leaves the matrix untouched,
        /// because the cross product is then nearly zero and gives no axis.
        /// </summary>
        private bool AlignVectorOfMatrixToVector(Vector3 vAlign, Vector3 vTarget, Vector3 vRotPos, ref Matrix4 matAlign, out double dAngle)
        {

            Vector3 targetDir = vTarget;
            Vector3 alignDir = vAlign;
            targetDir.Normalize();
            alignDir.Normalize();

            if (alignDir.AlmostEquals(targetDir) || alignDir.AlmostEquals(-targetDir))
            {
                dAngle = alignDir.AlmostEquals(-targetDir) ? Math.PI : 0;
                return false;
            }

            Vector3 rotationAxis = alignDir.Cross(targetDir);
            rotationAxis.Normalize();

            dAngle = alignDir.Angle(targetDir);

            matAlign.Rotate(vRotPos, rotationAxis, dAngle);
            matAlign.Clean();

            return true;
        }

        /// <summary>
        /// projects point onto a plane
        /// </summary>
        private Vector3 projectPointOnPlane(Vector3 vPoint, Vector3 vPlanePos, Vector3 vPlaneNormal)
        {
            // Removes the point's distance along the unit normal, which is normalized on a new
            // vector. Example: point (1,2,5), a plane through the origin and normal (0,0,2) give D
            // = 5 and the result (1,2,0).
            Vector3 normalizedVPlaneNormal = new Vector3(vPlaneNormal.x, vPlaneNormal.y, vPlaneNormal.z);
            normalizedVPlaneNormal.Normalize();
            double D = normalizedVPlaneNormal.Dot(vPoint - vPlanePos);
            Vector3 vPointProjOnPlane = vPoint - normalizedVPlaneNormal * D;
            return vPointProjOnPlane;
        }

        /// <summary>
        /// The tool counts as ready only once a part or face is picked. The frame selection is
        /// checked only later, in Apply.
        /// </summary>
        protected override bool ValidateToolControl()
        {
            if (this.objectSelectionControl1.SelectedObject != null)
            {
                return true;
            }

            return false;
        }

        private void objectSelectionControl1_Enter(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// Keeps the offset box usable only while moving onto the surface is turned on.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox1.Checked)
            {
                numericTextBox1.Enabled = true;
            }
            else
            { numericTextBox1.Enabled = false; }

        }

        /// <summary>
        /// The pos and neg buttons sit in two different flow panels, and WinForms makes radio
        /// buttons exclusive only within one container. So checking a neg button clears every pos
        /// button here, and the handler below does the reverse, leaving one axis chosen overall.
        /// </summary>
        private void radioButton_neg_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton c = sender as RadioButton;
            if (c != null)
            {
                if (c.Checked)
                {
                    // uncheck all selections except the current one
                    radioButton_posX.Checked = radioButton_posY.Checked = radioButton_posZ.Checked = false;
                }
            }
        }

        /// <summary>
        /// Events from buttons being unchecked are ignored, so clearing the other group does not
        /// set off further clearing.
        /// </summary>
        private void radioButton_pos_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton c = sender as RadioButton;
            if (c != null)
            {
                if (c.Checked)
                {
                    // uncheck all selections except the current one
                    radioButton_negX.Checked = radioButton_negY.Checked = radioButton_negZ.Checked = false;
                }
            }
        }


    }
}
