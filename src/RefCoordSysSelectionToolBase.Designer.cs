namespace ValleTia.ObjectToolControls
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Windows.Forms;

  using ABB.Robotics.Math;
  using ABB.Robotics.RobotStudio;
  using ABB.Robotics.RobotStudio.Stations;
  using ABB.Robotics.RobotStudio.Stations.Forms;

  using ValleTia.SpecialNodes;

  /// <summary>
  /// Base class for tools that require a reference coordinate system
  /// </summary>
  public partial class RefCoordSysSelectionToolBase : ABB.Robotics.RobotStudio.Stations.Forms.ToolControlBase
  {

    #region variables

    protected ReferenceComboBox referenceCombo;

    protected RefCoordSys refCoordSys;   // Defines the items shown in the RefCoordSySelection combobox

    protected WorldRefCoordSys worldRefCoordSys;
    protected ParentRefCoordSys parentRefCoordSys;
    protected LocalRefCoordSys localRefCoordSys;
    protected UcsRefCoordSys ucsRefCoordSys;
    protected RefFrameCoordSys refFrameCoordSys;

    protected Label labelReference;
    private Station currentStation;

    protected List<TemporaryGraphic> temporaryGfx = new List<TemporaryGraphic>();
    protected Collection<object> selectedObjects = new Collection<object>();

    #endregion

    protected RefCoordSysSelectionToolBase()
    {
      InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
      ClearTempGfx();
      ABB.Robotics.RobotStudio.Project.ActiveProjectChanged -=
        new System.EventHandler(Project_ActiveProjectChanged);

      if (currentStation != null)
      {
        currentStation.UCSChanged -= new System.EventHandler(currentStation_UCSChanged);
      }
      base.Dispose(disposing);
    }

    #region protected virtual methods

    protected virtual void ClearTempGfx()
    {
      foreach (TemporaryGraphic gfx in temporaryGfx)
      {
        gfx.Delete();
      }
      temporaryGfx.Clear();
    }

    protected virtual void Execute()
    {
      if (this.DesignMode)
      {
        return;
      }
      throw new Exception("Execute() must be overridden.");
    }

    protected virtual void UpdateAllValues()
    {
    }

    protected virtual void UpdateTempGfx()
    {
    }
    protected virtual void ValidateSelection()
    {
      selectedObjects.Clear();
      if (Selection == null)
      {
        return;
      }

      bool isTargetSelection = true;
      foreach (object o in Selection)
      {

        if (false == o is RsTarget)
        {
          isTargetSelection = false;
        }

        if (o is IHasTransform)
        {
          selectedObjects.Add(o);
        }
        else if (o is RsWorkObject)
        {
          selectedObjects.Add(o);
        }
        else if (o is SpecialNodeWobjObjectFrame)
        {
          selectedObjects.Add(o);
        }
        else if (o is RsToolData)
        {
          selectedObjects.Add(o);
        }
        else
        {
          selectedObjects.Clear();
          break;
        }
      }
      if (isTargetSelection)
      {
        // enable FrameCoordSys
        if (false == refCoordSys.Items.Contains(refFrameCoordSys))
        {
          refCoordSys.Items.Add(refFrameCoordSys);
        }
      }
      else
      {
        // disable FrameCoordSys
        if (refCoordSys.Items.Contains(refFrameCoordSys))
        {
          refCoordSys.Items.Remove(refFrameCoordSys);
        }
      }
    }

    #endregion

    #region private methods

    private Matrix4 GetWobjParentTransform(RsWorkObject workobject)
    {
      ProjectObject parent = workobject.Parent;
      ProjectObject grandParent = parent == null ? null : parent.Parent;

      if (grandParent is RsIrc5Controller)
      {
        return (parent as RsTask).Frame;
      }

      if (grandParent is Station)
      {
        return (grandParent as Station).Transform.Matrix;
      }

      return Matrix4.Identity;
    }	

    private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RefCoordSysSelectionToolBase));
		this.worldRefCoordSys = new ABB.Robotics.RobotStudio.Stations.Forms.WorldRefCoordSys();
		this.parentRefCoordSys = new ABB.Robotics.RobotStudio.Stations.Forms.ParentRefCoordSys();
		this.localRefCoordSys = new ABB.Robotics.RobotStudio.Stations.Forms.LocalRefCoordSys();
		this.ucsRefCoordSys = new ABB.Robotics.RobotStudio.Stations.Forms.UcsRefCoordSys();
		this.refFrameCoordSys = new ABB.Robotics.RobotStudio.Stations.Forms.RefFrameCoordSys();
		this.labelReference = new System.Windows.Forms.Label();
		this.refCoordSys = new ABB.Robotics.RobotStudio.Stations.Forms.RefCoordSys();
		this.referenceCombo = new ABB.Robotics.RobotStudio.Stations.Forms.ReferenceComboBox();
		this.SuspendLayout();
		resources.ApplyResources(this.worldRefCoordSys, "worldRefCoordSys");
		resources.ApplyResources(this.parentRefCoordSys, "parentRefCoordSys");
		resources.ApplyResources(this.localRefCoordSys, "localRefCoordSys");
		resources.ApplyResources(this.ucsRefCoordSys, "ucsRefCoordSys");
		resources.ApplyResources(this.labelReference, "labelReference");
		this.labelReference.Name = "labelReference";
		this.refCoordSys.Current = this.worldRefCoordSys;
		this.refCoordSys.Items.Add(this.worldRefCoordSys);
		this.refCoordSys.Items.Add(this.parentRefCoordSys);
		this.refCoordSys.Items.Add(this.localRefCoordSys);
		this.refCoordSys.Items.Add(this.ucsRefCoordSys);
		this.refCoordSys.ReferenceChanged += new System.EventHandler(this.refCoordSys_ReferenceChanged);
		this.refCoordSys.ItemsCollectionChanged += new System.EventHandler(this.refCoordSys_ItemsCollectionChanged);
		resources.ApplyResources(this.referenceCombo, "referenceCombo");
		this.referenceCombo.GraphicalFrameSize = 0.25;
		this.referenceCombo.GraphicalFrameWidth = 5;
		this.referenceCombo.Name = "referenceCombo";
		this.referenceCombo.RefCoordSys = this.refCoordSys;
		this.referenceCombo.ShowGraphicalFrame = true;
		this.referenceCombo.SelectionChanged += new System.EventHandler(this.referenceCombo_SelectionChanged);
		this.Controls.Add(this.referenceCombo);
		this.Controls.Add(this.labelReference);
		this.Name = "RefCoordSysSelectionToolBase";
		this.NeedsSelection = true;
		this.ShowApplyButton = true;
		this.ShowCloseButton = true;
		resources.ApplyResources(this, "$this");
		this.Load += new System.EventHandler(this.RefCoordSysSelectionToolBase_Load);
		this.SelectionChanged += new System.EventHandler(this.RefCoordSysSelectionToolBase_SelectionChanged);
		this.Apply += new System.EventHandler(this.RefCoordSysSelectionToolBase_Apply);
		this.ResumeLayout(false);
	}

    private void SetDefaultReferenceCoordSystem()
    {
      if (selectedObjects.Count == 0)
      {
        return;
      }

      foreach (object o in selectedObjects)
      {
        if (o is RsTarget || o is Frame || o is RsWorkObject || o is SpecialNodeWobjObjectFrame)
        {
          referenceCombo.SelectedIndex = refCoordSys.Items.IndexOf(localRefCoordSys);
        }
        else
        {
          referenceCombo.SelectedIndex = refCoordSys.Items.IndexOf(worldRefCoordSys);
        }
      }
    }

    private void currentStation_UCSChanged(object sender, System.EventArgs e)
    {
      if (selectedObjects.Count > 0)
        SetRefCoordSysTransforms(selectedObjects[0]);
      UpdateAllValues();
      UpdateTempGfx();
    }

    private void referenceCombo_SelectionChanged(object sender, EventArgs e)
    {
      UpdateAllValues();
      UpdateTempGfx();
    }

    private void refCoordSys_ReferenceChanged(object sender, EventArgs e)
    {
      if (selectedObjects.Count > 0)
        SetRefCoordSysTransforms(selectedObjects[0]);
      UpdateAllValues();
      UpdateTempGfx();
    }

    private void refCoordSys_ItemsCollectionChanged(object sender, EventArgs e)
    {
    }

    private void RefCoordSysSelectionToolBase_SelectionChanged(object sender, EventArgs e)
    {
      ValidateSelection();
      if (selectedObjects.Count > 0)
        SetRefCoordSysTransforms(selectedObjects[0]);
      SetDefaultReferenceCoordSystem();
      UpdateAllValues();
      UpdateTempGfx();
    }

    private void RefCoordSysSelectionToolBase_Apply(object sender, System.EventArgs e)
    {
      if (selectedObjects.Count == 0)
      {
        return;
      }
      this.Execute();
      EndUndo();
      if (referenceCombo.SelectedItem == localRefCoordSys)
      {
        referenceCombo.RefCoordSys = refCoordSys;
      }
      UpdateTempGfx();
    }

    private void RefCoordSysSelectionToolBase_Load(object sender, System.EventArgs e)
    {
      currentStation = Station.ActiveStation;
      if (currentStation != null)
      {
        currentStation.UCSChanged += new System.EventHandler(currentStation_UCSChanged);
      }

      ABB.Robotics.RobotStudio.Project.ActiveProjectChanged +=
        new System.EventHandler(Project_ActiveProjectChanged);
    }

    private void Project_ActiveProjectChanged(object sender, System.EventArgs e)
    {

      Station new_station = Station.ActiveStation;

      if (currentStation != new_station)
      {
        if (currentStation != null)
        {
          currentStation.UCSChanged -=
            new System.EventHandler(currentStation_UCSChanged);
        }

        currentStation = new_station;

        if (currentStation != null)
        {
          currentStation.UCSChanged +=
           new System.EventHandler(currentStation_UCSChanged);
        }
      }
    }
    #endregion
  }
}
