namespace ValleTia.ObjectToolControls
{
  using System.Collections.ObjectModel;
  using System.Threading.Tasks;

  using ABB.Robotics.RobotStudio;
  using ABB.Robotics.RobotStudio.Stations;
  using ABB.Robotics.RobotStudio.Stations.Forms;

  using ValleTia.SpecialNodes;

  public partial class RefCoordSysSelectionToolBase
  {
    private bool undoOpen;

    /// <summary>
    /// The reference coordinate systems offered in the combobox.
    /// </summary>
    protected RefCoordSys RefCoordSysCurrent
    {
      get { return refCoordSys; }
    }

    protected bool IsStation
    {
      get { return Project.ActiveProject is Station; }
    }

    /// <summary>
    /// Sets the parent, local and reference frame systems from the given object; world and UCS
    /// do not depend on it.
    /// </summary>
    protected void SetRefCoordSysTransforms(object selectedObject)
    {
      RsWorkObject workObject = selectedObject as RsWorkObject;
      if (selectedObject is SpecialNodeWobjObjectFrame)
      {
        workObject = ((SpecialNodeWobjObjectFrame)selectedObject).WorkObject;
      }

      if (workObject != null)
      {
        Transform parent = new Transform(null);
        parent.Matrix = GetWobjParentTransform(workObject);
        parentRefCoordSys.Transform = parent;
        localRefCoordSys.Transform = workObject.ObjectFrame;
      }
      else if (selectedObject is RsToolData)
      {
        parentRefCoordSys.Transform = GetParentTransform((ProjectObject)selectedObject);
        localRefCoordSys.Transform = ((RsToolData)selectedObject).Frame;
      }
      else if (selectedObject is IHasTransform)
      {
        parentRefCoordSys.Transform = GetParentTransform(selectedObject as ProjectObject);
        localRefCoordSys.Transform = ((IHasTransform)selectedObject).Transform;
      }

      RsTarget target = selectedObject as RsTarget;
      if (target != null && target.WorkObject != null)
      {
        refFrameCoordSys.Transform = target.WorkObject.ObjectFrame;
      }
    }

    /// <summary>
    /// The transform of the nearest ancestor that has one; the world for an object without.
    /// </summary>
    private Transform GetParentTransform(ProjectObject po)
    {
      for (ProjectObject parent = po == null ? null : po.Parent; parent != null; parent = parent.Parent)
      {
        if (parent is IHasTransform)
        {
          return ((IHasTransform)parent).Transform;
        }
        if (parent is Station)
        {
          return ((Station)parent).Transform;
        }
      }
      return worldRefCoordSys.Transform;
    }

    /// <summary>
    /// Opens one undo step for the change that follows; Apply closes it after Execute.
    /// </summary>
    protected Task CreateUndo()
    {
      if (!undoOpen)
      {
        Project.UndoContext.BeginUndoStep(Caption);
        undoOpen = true;
      }
      return Task.CompletedTask;
    }

    private void EndUndo()
    {
      if (undoOpen)
      {
        undoOpen = false;
        Project.UndoContext.EndUndoStep();
      }
    }

    /// <summary>
    /// Outside a station nothing redraws the moved objects by itself.
    /// </summary>
    protected void FinalizeToolUsage(Collection<object> objects)
    {
      GraphicControl.UpdateAll();
    }

    protected virtual void SetFocusInternal()
    {
    }
  }
}
