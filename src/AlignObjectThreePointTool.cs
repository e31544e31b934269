/*
 * Aligns the selected objects so that the frame through three "from" points lands on the frame
 * through three "to" points. The six points are entered in six position controls, in the tool's
 * reference coordinate system. Each value change marks that point as user-changed in
 * pointsAreChanged and redraws the preview graphics, which show only changed points and lines
 * whose two ends have both been changed. ValidateToolControl returns false unless at least one
 * axis box is checked and each triple is distinct and not collinear. Execute converts the points
 * to global coordinates, builds both frames and applies the resulting move to every selected
 * object that has a transform.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace ValleTia.ObjectToolControls
{
	/// <summary>
	/// Align an object using three pairs of points.
	/// </summary>
	public class AlignObjectThreePointTool : RefCoordSysSelectionToolBase
	{
		/// <summary>
		/// Initializes a new instance of the AlignObjectThreePointTool class
		/// </summary>
		public AlignObjectThreePointTool()
		{
			// InitializeComponent must run first because it creates the six controls; filling the
			// array before it would store nulls.
			InitializeComponent();

			// Store the position controls in an array for convenience
			positionControls[0] = positionControl1;
			positionControls[1] = positionControl2;
			positionControls[2] = positionControl3;
			positionControls[3] = positionControl4;
			positionControls[4] = positionControl5;
			positionControls[5] = positionControl6;
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );

		}

		/// <summary>
		/// Clearing first keeps repeated calls, one per value change, from stacking old markers on
		/// new ones.
		/// </summary>
		protected override void UpdateTempGfx()
		{
			// Remove any existing temporary graphics
			ClearTempGfx();

			// Draw graphics for from and to on active graphic window
			GraphicControl gfx = GraphicControl.ActiveGraphicControl;
			// With no active graphics window the old graphics are still removed, but nothing new
			// is drawn.
			if( gfx == null )
				return;

			// The zero vectors are only placeholders; a line is drawn only when both of its flags
			// are set, so an unset point is never drawn.
			Vector3 from1 = new Vector3();
			Vector3 to1 = new Vector3();
			Vector3 from2 = new Vector3();
			Vector3 to2 = new Vector3();
			Vector3 from3 = new Vector3();
			Vector3 to3 = new Vector3();

			// Add marker graphics if the control point has been modified by the user
			Matrix4 rcsMatrix = refCoordSys.Current.Transform.GlobalMatrix;
			// Control values are in the reference frame, so rcsMatrix moves them to global
			// coordinates for drawing. Only the first pair also gets "from" and "to" text labels.
			if( pointsAreChanged[ 0 ] )
			{
				from1 = rcsMatrix.MultiplyPoint( positionControl1.Value );
				temporaryGfx.Add( gfx.TemporaryGraphics.DrawMarker( from1, 20.0, 4.0, true, Color.Yellow ) );
				temporaryGfx.Add( gfx.TemporaryGraphics.DrawText( from1, ObjectToolResource.ALIGN_OBJECT_GFX_TEXT_FROM ) );
			}
			if( pointsAreChanged[ 1 ] )
			{
				to1 = rcsMatrix.MultiplyPoint( positionControl2.Value );
				temporaryGfx.Add( gfx.TemporaryGraphics.DrawMarker( to1, 20.0, 4.0, true, Color.Yellow ) );
				temporaryGfx.Add( gfx.TemporaryGraphics.DrawText( to1, ObjectToolResource.ALIGN_OBJECT_GFX_TEXT_TO ) );
			}

			if( pointsAreChanged[ 2 ] )
			{
				from2 = rcsMatrix.MultiplyPoint( positionControl3.Value );
				temporaryGfx.Add( gfx.TemporaryGraphics.DrawMarker( from2, 20.0, 4.0, true, Color.Yellow ) );
			}
			if( pointsAreChanged[ 3 ] )
			{
				to2 = rcsMatrix.MultiplyPoint( positionControl4.Value );
				temporaryGfx.Add( gfx.TemporaryGraphics.DrawMarker( to2, 20.0, 4.0, true, Color.Yellow ) );
			}

			if( pointsAreChanged[ 4 ] )
			{
				from3 = rcsMatrix.MultiplyPoint( positionControl5.Value );
				temporaryGfx.Add( gfx.TemporaryGraphics.DrawMarker( from3, 20.0, 4.0, true, Color.Yellow ) );
			}
			if( pointsAreChanged[ 5 ] )
			{
				to3 = rcsMatrix.MultiplyPoint( positionControl6.Value );
				temporaryGfx.Add( gfx.TemporaryGraphics.DrawMarker( to3, 20.0, 4.0, true, Color.Yellow ) );
			}

			// Add line graphics if both end-points are defined
			// (i.e. the user has changed both points)
			if( pointsAreChanged[ 0 ] && pointsAreChanged[ 1 ] )
				temporaryGfx.Add( gfx.TemporaryGraphics.DrawLine( from1, to1, 1.0, Color.Red ) );
			// Each from/to pair gets its own colour: red for the first, green for the second, blue
			// for the third.
			if( pointsAreChanged[ 2 ] && pointsAreChanged[ 3 ] )
				temporaryGfx.Add( gfx.TemporaryGraphics.DrawLine( from2, to2, 1.0, Color.Green ) );
			if( pointsAreChanged[ 4 ] && pointsAreChanged[ 5 ] )
				temporaryGfx.Add( gfx.TemporaryGraphics.DrawLine( from3, to3, 1.0, Color.Blue ) );

			// Joining lines
			if( pointsAreChanged[ 0 ] && pointsAreChanged[ 2 ] )
				temporaryGfx.Add( gfx.TemporaryGraphics.DrawLine( from1, from2, 2.0, Color.White ) );
			// Together with the line above, this draws two white edges of the "from" triangle,
			// both starting at from1; the next two do the same for the "to" triangle.
			if( pointsAreChanged[ 0 ] && pointsAreChanged[ 4 ] )
				temporaryGfx.Add( gfx.TemporaryGraphics.DrawLine( from1, from3, 2.0, Color.White ) );
			if( pointsAreChanged[ 1 ] && pointsAreChanged[ 3 ] )
				temporaryGfx.Add( gfx.TemporaryGraphics.DrawLine( to1, to2, 2.0, Color.White ) );
			if( pointsAreChanged[ 1 ] && pointsAreChanged[ 5 ] )
				temporaryGfx.Add( gfx.TemporaryGraphics.DrawLine( to1, to3, 2.0, Color.White ) );
		}

		/// <summary>
		/// Moves each selected object with a transform by to * inverse(from), where from and to are
		/// the frames through the three "from" and the three "to" points.
		/// </summary>
		protected override void Execute()
		{
			// The inverse is used below to express translations back in the reference frame, where
			// the per-axis boxes apply.
			Matrix4 rcsMatrix = refCoordSys.Current.Transform.GlobalMatrix;
			Matrix4 rcsInverse = rcsMatrix.Inverse();
			Matrix4 from = Matrix4.FromThreePoint( rcsMatrix.MultiplyPoint( positionControl1.Value ),
				rcsMatrix.MultiplyPoint( positionControl3.Value ), rcsMatrix.MultiplyPoint( positionControl5.Value ) );
			Matrix4 to = Matrix4.FromThreePoint( rcsMatrix.MultiplyPoint( positionControl2.Value ),
				rcsMatrix.MultiplyPoint( positionControl4.Value ), rcsMatrix.MultiplyPoint( positionControl6.Value ) );
			// Example: if each "to" point is its "from" point shifted by (10,0,0), both frames
			// have the same orientation, so move is a pure translation by (10,0,0).
			Matrix4 move = to * from.Inverse();

			foreach( object o in selectedObjects )
			{
				IHasTransform iht = o as IHasTransform;
				// Objects without a transform are skipped without any error.
				if( iht == null )
					continue;

				Matrix4 oldMat = iht.Transform.GlobalMatrix;
				// Premultiplying applies move in global coordinates, after the object's current
				// placement.
				Matrix4 newMat = move * oldMat;
				// An unchecked axis keeps the object's coordinate along that axis of the reference.
				Vector3 oldPos = rcsInverse.MultiplyPoint( oldMat.Translation );
				Vector3 newPos = rcsInverse.MultiplyPoint( newMat.Translation );
				// The rotation part of move is always applied in full; only the translation is
				// masked. With only X checked, oldPos (1,2,3) and newPos (5,6,7) give (5,2,3).
				newMat.Translation = rcsMatrix.MultiplyPoint( new Vector3( checkBoxX.Checked ? newPos.x : oldPos.x,
					checkBoxY.Checked ? newPos.y : oldPos.y, checkBoxZ.Checked ? newPos.z : oldPos.z ) );
				iht.Transform.GlobalMatrix = newMat;
			}
		}

		protected override bool ValidateToolControl()
		{
			// With no axis checked, the move could not change any translation coordinate.
			if( !checkBoxX.Checked && !checkBoxY.Checked && !checkBoxZ.Checked ) return false;

			Vector3 p11 = positionControl1.Value;
			Vector3 p12 = positionControl2.Value;
			Vector3 p21 = positionControl3.Value;
			Vector3 p22 = positionControl4.Value;
			Vector3 p31 = positionControl5.Value;
			Vector3 p32 = positionControl6.Value;

			// Duplicates are rejected before AreCollinear, which normalizes edge vectors that must
			// be nonzero. Points are compared only within their own triple, so a from point may
			// equal a to point.
			if( p11.AlmostEquals( p21 ) ) return false;
			if( p11.AlmostEquals( p31 ) ) return false;
			if( p21.AlmostEquals( p31 ) ) return false;
			if( p12.AlmostEquals( p22 ) ) return false;
			if( p12.AlmostEquals( p32 ) ) return false;
			if( p22.AlmostEquals( p32 ) ) return false;

			if( AreCollinear( p11, p21, p31 ) ) return false;

			if( AreCollinear( p12, p22, p32 ) ) return false;

			return true;
		}

		/// <summary>
		/// True for a triple whose two edge directions are parallel or anti-parallel, i.e. the
		/// three points lie on one line and do not define a plane.
		/// </summary>
		internal static bool AreCollinear( Vector3 p1, Vector3 p2, Vector3 p3 )
		{
			// Both edges start at p1. Example: (0,0,0), (1,0,0), (2,0,0) give a dot product of 1,
			// which is collinear; (0,0,0), (1,0,0), (0,1,0) give 0, which is not.
			Vector3 v1 = p2 - p1;
			Vector3 v2 = p3 - p1;
			v1.Normalize();
			v2.Normalize();
			// Both vectors are unit length here, so the dot product is the cosine of the angle
			// between them; 0.999999 corresponds to an angle of roughly 0.08 degrees.
			return System.Math.Abs( v1.Dot( v2 ) ) > 0.999999;
		}

		/// <summary>
		/// Each position control's RefCoordSys is bound to the tool's refCoordSys, so its values
		/// are in that frame. The axis boxes start checked, so by default all three axes follow the
		/// move. positionControl6 has no Pick handler.
		/// </summary>
		private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlignObjectThreePointTool));
            this.positionControl1 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
            this.positionControl2 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
            this.positionControl3 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
            this.positionControl4 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
            this.positionControl5 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
            this.positionControl6 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
            this.checkBoxX = new System.Windows.Forms.CheckBox();
            this.checkBoxY = new System.Windows.Forms.CheckBox();
            this.checkBoxZ = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.panel6 = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            resources.ApplyResources(this.referenceCombo, "referenceCombo");
            resources.ApplyResources(this.labelReference, "labelReference");
            resources.ApplyResources(this.positionControl1, "positionControl1");
            this.positionControl1.ErrorProviderControl = null;
            this.positionControl1.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.positionControl1.Name = "positionControl1";
            this.positionControl1.NumTextBoxes = 3;
            this.positionControl1.ReadOnly = false;
            this.positionControl1.RefCoordSys = this.refCoordSys;
            this.positionControl1.ShowLabel = true;
            this.positionControl1.VerticalLayout = false;
            this.positionControl1.Pick += new System.EventHandler(this.positionControls_Pick);
            this.positionControl1.ValueChanged += new System.EventHandler(this.positionControls_ValueChanged);
            resources.ApplyResources(this.positionControl2, "positionControl2");
            this.positionControl2.ErrorProviderControl = null;
            this.positionControl2.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.positionControl2.Name = "positionControl2";
            this.positionControl2.NumTextBoxes = 3;
            this.positionControl2.ReadOnly = false;
            this.positionControl2.RefCoordSys = this.refCoordSys;
            this.positionControl2.ShowLabel = true;
            this.positionControl2.VerticalLayout = false;
            this.positionControl2.Pick += new System.EventHandler(this.positionControls_Pick);
            this.positionControl2.ValueChanged += new System.EventHandler(this.positionControls_ValueChanged);
            resources.ApplyResources(this.positionControl3, "positionControl3");
            this.positionControl3.ErrorProviderControl = null;
            this.positionControl3.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.positionControl3.Name = "positionControl3";
            this.positionControl3.NumTextBoxes = 3;
            this.positionControl3.ReadOnly = false;
            this.positionControl3.RefCoordSys = this.refCoordSys;
            this.positionControl3.ShowLabel = true;
            this.positionControl3.VerticalLayout = false;
            this.positionControl3.Pick += new System.EventHandler(this.positionControls_Pick);
            this.positionControl3.ValueChanged += new System.EventHandler(this.positionControls_ValueChanged);
            resources.ApplyResources(this.positionControl4, "positionControl4");
            this.positionControl4.ErrorProviderControl = null;
            this.positionControl4.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.positionControl4.Name = "positionControl4";
            this.positionControl4.NumTextBoxes = 3;
            this.positionControl4.ReadOnly = false;
            this.positionControl4.RefCoordSys = this.refCoordSys;
            this.positionControl4.ShowLabel = true;
            this.positionControl4.VerticalLayout = false;
            this.positionControl4.Pick += new System.EventHandler(this.positionControls_Pick);
            this.positionControl4.ValueChanged += new System.EventHandler(this.positionControls_ValueChanged);
            resources.ApplyResources(this.positionControl5, "positionControl5");
            this.positionControl5.ErrorProviderControl = null;
            this.positionControl5.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.positionControl5.Name = "positionControl5";
            this.positionControl5.NumTextBoxes = 3;
            this.positionControl5.ReadOnly = false;
            this.positionControl5.RefCoordSys = this.refCoordSys;
            this.positionControl5.ShowLabel = true;
            this.positionControl5.VerticalLayout = false;
            this.positionControl5.Pick += new System.EventHandler(this.positionControls_Pick);
            this.positionControl5.ValueChanged += new System.EventHandler(this.positionControls_ValueChanged);
            resources.ApplyResources(this.positionControl6, "positionControl6");
            this.positionControl6.ErrorProviderControl = null;
            this.positionControl6.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.positionControl6.Name = "positionControl6";
            this.positionControl6.NumTextBoxes = 3;
            this.positionControl6.ReadOnly = false;
            this.positionControl6.RefCoordSys = this.refCoordSys;
            this.positionControl6.ShowLabel = true;
            this.positionControl6.VerticalLayout = false;
            this.positionControl6.ValueChanged += new System.EventHandler(this.positionControls_ValueChanged);
            resources.ApplyResources(this.checkBoxX, "checkBoxX");
            this.checkBoxX.Checked = true;
            this.checkBoxX.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxX.Name = "checkBoxX";
            resources.ApplyResources(this.checkBoxY, "checkBoxY");
            this.checkBoxY.Checked = true;
            this.checkBoxY.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxY.Name = "checkBoxY";
            resources.ApplyResources(this.checkBoxZ, "checkBoxZ");
            this.checkBoxZ.Checked = true;
            this.checkBoxZ.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxZ.Name = "checkBoxZ";
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Name = "panel4";
            resources.ApplyResources(this.panel5, "panel5");
            this.panel5.Name = "panel5";
            resources.ApplyResources(this.panel6, "panel6");
            this.panel6.Name = "panel6";
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.checkBoxX);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxY);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxZ);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.positionControl6);
            this.Controls.Add(this.panel6);
            this.Controls.Add(this.positionControl5);
            this.Controls.Add(this.panel5);
            this.Controls.Add(this.positionControl4);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.positionControl3);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.positionControl2);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.positionControl1);
            this.Controls.Add(this.panel1);
            this.Name = "AlignObjectThreePointTool";
            this.Controls.SetChildIndex(this.labelReference, 0);
            this.Controls.SetChildIndex(this.referenceCombo, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.positionControl1, 0);
            this.Controls.SetChildIndex(this.panel2, 0);
            this.Controls.SetChildIndex(this.positionControl2, 0);
            this.Controls.SetChildIndex(this.panel3, 0);
            this.Controls.SetChildIndex(this.positionControl3, 0);
            this.Controls.SetChildIndex(this.panel4, 0);
            this.Controls.SetChildIndex(this.positionControl4, 0);
            this.Controls.SetChildIndex(this.panel5, 0);
            this.Controls.SetChildIndex(this.positionControl5, 0);
            this.Controls.SetChildIndex(this.panel6, 0);
            this.Controls.SetChildIndex(this.positionControl6, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.flowLayoutPanel1, 0);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

		private PositionControl positionControl1;
		private PositionControl positionControl2;
        private PositionControl positionControl3;
        private PositionControl positionControl4;
        private PositionControl positionControl5;
        private PositionControl positionControl6;

		private CheckBox checkBoxX;
		private CheckBox checkBoxY;
		private CheckBox checkBoxZ;
		private Panel panel1;
		private Panel panel2;
		private Panel panel3;
		private Panel panel4;
		private Panel panel5;
		private Panel panel6;
		private FlowLayoutPanel flowLayoutPanel1;
		private Label label1;

		// Track which points have been changed by the user
		bool[] pointsAreChanged = new bool[ 6 ];

		// Store the position controls in an array for convenience
		PositionControl[] positionControls = new PositionControl[ 6 ];

		/// <summary>
		/// After a point is picked, focus moves to the next tab stop, wrapping around, so the
		/// points can be picked one after another.
		/// </summary>
		void positionControls_Pick(object sender, EventArgs e)
		{
			if( sender is PositionControl )
			{
				SelectNextControl( (Control)sender, true, true, true, true );
			}
		}

		/// <summary>
		/// In the code here a flag is only ever set, never cleared, so once changed, a point stays
		/// drawn.
		/// </summary>
		private void positionControls_ValueChanged(object sender, EventArgs e)
		{
			if( sender == positionControl1) pointsAreChanged[0] = true;
			else if( sender == positionControl2 ) pointsAreChanged[1] = true;
			else if( sender == positionControl3) pointsAreChanged[2] = true;
			else if( sender == positionControl4 ) pointsAreChanged[3] = true;
            else if( sender == positionControl5 ) pointsAreChanged[4] = true;
            else if( sender == positionControl6 ) pointsAreChanged[5] = true;
			UpdateTempGfx();
		}
	}
}
