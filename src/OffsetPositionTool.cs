/*
 * A tool panel that offsets the selected objects by a translation and a rotation expressed in the
 * chosen reference coordinate system. Every edit redraws a preview: a line from the old to the new
 * position, a circle at the target and ghost copies of parts. Execute applies the same
 * GetGlobalResult matrix to each object inside an undo step. Changes to the first selected
 * object's geometry or transform reload the panel values.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace ValleTia.ObjectToolControls
{
  public class OffsetPositionTool : RefCoordSysSelectionToolBase
  {

    public OffsetPositionTool()
    {
      this.InitializeComponent();
      // The event is subscribed through the type and removed in Dispose, so the event does not
      // keep a disposed panel attached.
      ProjectObject.ProjectObjectChanged += Project_ProjectObjectChanged;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        ProjectObject.ProjectObjectChanged -= Project_ProjectObjectChanged;
      }
      base.Dispose(disposing);
    }

    protected override void UpdateTempGfx()
    {
      // The previous preview is cleared on each call, so only the current offset is ever drawn.
      ClearTempGfx();

      if (selectedObjects.Count == 0)
      {
        return;
      }

      var graphicControl = GraphicControl.ActiveGraphicControl;
      if (graphicControl == null)
      {
        return;
      }

      foreach (var selObj in selectedObjects)
      {
        var hasTransform = selObj as IHasTransform;
        if (hasTransform != null)
        {
          // Called before GetGlobalResult because that method reads refCoordSys for the object
          // being handled.
          SetRefCoordSysTransforms(selObj);

          var transform = hasTransform.Transform;
          var startPos = transform.GlobalMatrix;
          var endPos = GetGlobalResult(transform);

          temporaryGfx.Add(graphicControl.TemporaryGraphics.DrawLine(startPos.Translation, endPos.Translation, 2, Color.Yellow));

          // The circle radius is 20% of the move distance, with a minimum of 0.1. For example, a
          // move of 0.2 gives 0.04, which is raised to 0.1, while a move of 1 gives 0.2.
          var distance = (endPos.Translation - startPos.Translation).Length();
          var radius = distance * 0.2;
          if (radius < 0.1) radius = 0.1;

          temporaryGfx.Add(graphicControl.TemporaryGraphics.DrawCircle(endPos, radius, 2, Color.Red));

          if (selObj is GraphicComponent)
          {
            AddGraphicComponentPreview((GraphicComponent)selObj, endPos);
          }
        }
      }
    }

    /// <summary>
    /// Works recursively: parts are drawn at the given matrix with 0.333 as the last argument.
    /// Mechanisms and groups pass each child the parent matrix multiplied by the child's local
    /// matrix.
    /// </summary>
    private void AddGraphicComponentPreview(GraphicComponent comp, Matrix4 mat)
    {
      if (comp is Part)
      {
        var graphicControl = GraphicControl.ActiveGraphicControl;

        temporaryGfx.Add(
          graphicControl.TemporaryGraphics.DrawPart(mat, (Part)comp, 0.333));
      }
      else if (comp is Mechanism)
      {
        foreach (var childComp in ((Mechanism)comp).GraphicComponents)
        {
          AddGraphicComponentPreview(childComp, mat * childComp.Transform.Matrix);
        }

      }
      else if (comp is GraphicComponentGroup)
      {
        foreach (var childComp in ((GraphicComponentGroup)comp).GraphicComponents)
        {
          AddGraphicComponentPreview(childComp, mat * childComp.Transform.Matrix);
        }
      }
    }

    protected override bool ValidateToolControl()
    {
      // The panel is valid when either the translation or the rotation is nonzero.
      return directionControl.Value.SquareLength() > 0 || orientationControl.Value.SquareLength() > 0;
    }

    /// <summary>
    /// Every selected object with a transform is offset in its own reference, in one undo step.
    /// </summary>
    protected override async void Execute()
    {
      // Awaited before any transform is written, so every change below happens after the undo step
      // is created.
      await CreateUndo();

      foreach (var selObj in selectedObjects)
      {
        var hasTransform = selObj as IHasTransform;
        if (hasTransform != null)
        {
          SetRefCoordSysTransforms(selObj);
          ApplyPosition(hasTransform.Transform);
        }
      }
    }

    private void ApplyPosition(Transform trf)
    {
      trf.GlobalMatrix = GetGlobalResult(trf);
    }

    /// <summary>
    /// The translation uses only the reference orientation, with zero position, to rotate the
    /// direction vector. For example, with a reference turned 90° about z, a direction of (0.1, 0,
    /// 0) moves the object along global y.
    /// </summary>
    private Matrix4 GetGlobalResult(Transform trf) //Helper function, returning the suggested new Position/Orientation of the Object usig this offset.
    {
      /* This is added in the direction of the RefCoordSys Orientation. 
       * So it will move in the same direction as the RefCoordSys coordinate 
       * system regardless of it's orientation in the global space
       * */
      var oriMat = new Matrix4(Vector3.ZeroVector, refCoordSys.Current.Transform.GlobalMatrix.Quaternion);
      /*
       * Calculate the suggested position */
      var gTran = trf.GlobalMatrix.Translation + oriMat.MultiplyPoint(directionControl.Value);

      /* Calculate the suggested rotation */
      var gRot = new Matrix4(Vector3.ZeroVector, trf.GlobalMatrix.Quaternion);
      // The rotations are applied about the reference z, y and x axes, in that order, starting
      // from the object's current orientation.
      gRot.Rotate(new Vector3(oriMat.z), orientationControl.Value.z);
      gRot.Rotate(new Vector3(oriMat.y), orientationControl.Value.y);
      gRot.Rotate(new Vector3(oriMat.x), orientationControl.Value.x);

      /* Return the suggested new Position/Orientation matrix of the Object */
      return new Matrix4(gTran, gRot.Quaternion);
    }

    #region Component Designer generated code
    /// <summary required="true">
    ///  Required method for Designer support - do not modify
    ///  the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      var resources = new System.ComponentModel.ComponentResourceManager(typeof(OffsetPositionTool));
      directionControl = new DirectionControl();
      orientationControl = new OrientationControl();
      panel1 = new Panel();
      panel2 = new Panel();
      SuspendLayout();
      // 
      // Select Reference
      //
      resources.ApplyResources(referenceCombo, "referenceCombo");
      resources.ApplyResources(labelReference, "labelReference");
      // 
      // directionControl
      // 
      resources.ApplyResources(directionControl, "directionControl");
      directionControl.LabelText = "Translation";
      directionControl.Name = "directionControl";
      directionControl.RefCoordSys = refCoordSys;
      directionControl.ReadOnly = false;
      directionControl.ValueChanged += positionControl_ValueChanged;
      // 
      // orientationControl
      // 
      resources.ApplyResources(orientationControl, "orientationControl");
      orientationControl.ErrorProviderControl = null;
      orientationControl.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Angle;
      orientationControl.Name = "orientationControl";
      orientationControl.NumTextBoxes = 3;
      orientationControl.ReadOnly = false;
      orientationControl.ShowLabel = true;
      orientationControl.VerticalLayout = false;
      orientationControl.ValueChanged += orientationControl_ValueChanged;
      // 
      // panel1
      // 
      resources.ApplyResources(panel1, "panel1");
      panel1.Name = "panel1";
      // 
      // panel2
      // 
      resources.ApplyResources(panel2, "panel2");
      panel2.Name = "panel2";
      // 
      // OffsetPositionTool
      // 
      resources.ApplyResources(this, "$this");
      Controls.Add(this.orientationControl);
      Controls.Add(this.panel2);
      Controls.Add(this.directionControl);
      Controls.Add(this.panel1);
      Name = "OffsetPositionTool";
      Controls.SetChildIndex(this.labelReference, 0);
      Controls.SetChildIndex(this.referenceCombo, 0);
      Controls.SetChildIndex(this.panel1, 0);
      Controls.SetChildIndex(this.directionControl, 0);
      Controls.SetChildIndex(this.panel2, 0);
      Controls.SetChildIndex(this.orientationControl, 0);
      ResumeLayout(false);
      PerformLayout();

    }
    #endregion

    private DirectionControl directionControl;
    private Panel panel1;
    private Panel panel2;
    private OrientationControl orientationControl;

    private void positionControl_ValueChanged(object sender, EventArgs e)
    {
      UpdateTempGfx();
    }

    private void orientationControl_ValueChanged(object sender, EventArgs e)
    {
      UpdateTempGfx();
    }

    private void Project_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
    {
      // Guards against the event arriving after the panel has been disposed.
      if (IsDisposed)
      {
        return;
      }

      // Only the first selected object is tracked, and only geometry or transform changes trigger
      // a reload.
      if (selectedObjects.Count == 0 || e.ChangedObject != selectedObjects[0])
      {
        return;
      }

      switch (e.ChangeType)
      {
        case ProjectObjectChangeType.GeometryChanged:
        case ProjectObjectChangeType.TransformChanged:

          UpdateAllValues();
          break;
      }
    }
  }
}
