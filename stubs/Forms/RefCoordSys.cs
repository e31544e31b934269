// Stand-in for the host program's reference coordinate systems: the items a panel offers and the chosen one.
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations.Forms
{
    /// <summary>One reference a panel can express values in; it converts matrices to and from it.</summary>
    public abstract class RefCoordSysItem
    {
        protected RefCoordSysItem(string name)
        {
            Name = name;
            Transform = new Transform((ProjectObject)null);
        }

        public string Name { get; set; }

        public virtual Transform Transform { get; set; }

        internal Matrix4 ReferenceGlobal => Transform != null ? Transform.GlobalMatrix : Matrix4.Identity;

        public Matrix4 GetMatrixInReference(Transform t) => ReferenceGlobal.Inverse() * t.GlobalMatrix;

        public Matrix4 GetGlobalMatrixFromReference(Matrix4 m) => ReferenceGlobal * m;

        /// <summary>A matrix given in this reference, expressed relative to the parent transform.</summary>
        public Matrix4 GetMatrixFromReference(Transform parent, Matrix4 m) => parent.GlobalMatrix.Inverse() * ReferenceGlobal * m;

        public override string ToString() => Name;
    }

    public class WorldRefCoordSys : RefCoordSysItem
    {
        public WorldRefCoordSys() : base("World") { }
        public WorldRefCoordSys(string name) : base(name) { }
    }

    public class UcsRefCoordSys : RefCoordSysItem
    {
        public UcsRefCoordSys() : this("UCS") { }
        public UcsRefCoordSys(string name) : base(name) { }

        /// <summary>The active station's UCS; identity without a station.</summary>
        public override Transform Transform
        {
            get
            {
                Station station = Station.ActiveStation;
                return station != null && station.UCS != null ? station.UCS : base.Transform;
            }
        }
    }

    public class ParentRefCoordSys : RefCoordSysItem
    {
        public ParentRefCoordSys() : this("Parent") { }
        public ParentRefCoordSys(string name) : base(name) { }
    }

    public class LocalRefCoordSys : RefCoordSysItem
    {
        public LocalRefCoordSys() : this("Local") { }
        public LocalRefCoordSys(string name) : base(name) { }
    }

    public class RefFrameCoordSys : RefCoordSysItem
    {
        public RefFrameCoordSys() : this("Ref. frame") { }
        public RefFrameCoordSys(string name) : base(name) { }
    }

    public class UserDefAxisRefCoordSys : RefCoordSysItem
    {
        public UserDefAxisRefCoordSys(string name) : base(name) { }
    }

    public class RefCoordSysItemCollection : Collection<RefCoordSysItem>
    {
        private readonly RefCoordSys _owner;

        internal RefCoordSysItemCollection(RefCoordSys owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, RefCoordSysItem item)
        {
            base.InsertItem(index, item);
            _owner.OnItemsChanged(null);
        }

        protected override void SetItem(int index, RefCoordSysItem item)
        {
            RefCoordSysItem old = this[index];
            base.SetItem(index, item);
            _owner.OnItemsChanged(old);
        }

        protected override void RemoveItem(int index)
        {
            RefCoordSysItem old = this[index];
            base.RemoveItem(index);
            _owner.OnItemsChanged(old);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _owner.OnItemsChanged(_owner.Current);
        }
    }

    /// <summary>The list of references a panel offers and the current one (not a control).</summary>
    public class RefCoordSys
    {
        private RefCoordSysItem _current;

        public RefCoordSys()
        {
            Items = new RefCoordSysItemCollection(this);
        }

        public RefCoordSysItemCollection Items { get; }

        public event EventHandler ReferenceChanged;

        public event EventHandler ItemsCollectionChanged;

        public RefCoordSysItem Current
        {
            get => _current;
            set
            {
                if (_current == value)
                    return;
                _current = value;
                ReferenceChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void OnItemsChanged(RefCoordSysItem removed)
        {
            // Removing the current item falls back to the first one left.
            if (removed != null && removed == _current)
                Current = Items.Count > 0 ? Items[0] : null;
            ItemsCollectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A drop-down of the RefCoordSys items by name; choosing one makes it current.</summary>
    public class ReferenceComboBox : Control
    {
        private readonly ComboBox _combo;
        private RefCoordSys _refCoordSys;
        private bool _filling;

        public ReferenceComboBox()
        {
            _combo = new ComboBox();
            _combo.Name = "comboBox";
            _combo.DropDownStyle = ComboBoxStyle.DropDownList;
            _combo.Dock = DockStyle.Fill;
            _combo.SelectedIndexChanged += Combo_SelectedIndexChanged;
            Controls.Add(_combo);
            Size = new System.Drawing.Size(150, _combo.PreferredHeight);
        }

        public event EventHandler SelectionChanged;

        // Kept only: no frame is drawn for the chosen reference.
        public double GraphicalFrameSize { get; set; }
        public int GraphicalFrameWidth { get; set; }
        public bool ShowGraphicalFrame { get; set; }

        public RefCoordSys RefCoordSys
        {
            get => _refCoordSys;
            set
            {
                if (_refCoordSys != null)
                {
                    _refCoordSys.ItemsCollectionChanged -= RefCoordSys_ItemsChanged;
                    _refCoordSys.ReferenceChanged -= RefCoordSys_ReferenceChanged;
                }
                _refCoordSys = value;
                if (_refCoordSys != null)
                {
                    _refCoordSys.ItemsCollectionChanged += RefCoordSys_ItemsChanged;
                    _refCoordSys.ReferenceChanged += RefCoordSys_ReferenceChanged;
                }
                Fill();
            }
        }

        public int SelectedIndex
        {
            get => _combo.SelectedIndex;
            set => _combo.SelectedIndex = value;
        }

        public RefCoordSysItem SelectedItem => _combo.SelectedItem as RefCoordSysItem;

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            Fill();   // names may have changed since the list was filled
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                RefCoordSys = null;
            base.Dispose(disposing);
        }

        private void RefCoordSys_ItemsChanged(object sender, EventArgs e)
        {
            Fill();
        }

        private void RefCoordSys_ReferenceChanged(object sender, EventArgs e)
        {
            if (!_filling)
                Sync(false);
        }

        private void Fill()
        {
            Sync(true);
        }

        /// <summary>Shows the current item (after rebuilding the list), without raising SelectionChanged.</summary>
        private void Sync(bool rebuild)
        {
            _filling = true;
            try
            {
                if (rebuild)
                {
                    _combo.Items.Clear();
                    if (_refCoordSys != null)
                        foreach (RefCoordSysItem item in _refCoordSys.Items)
                            _combo.Items.Add(item);
                }
                _combo.SelectedIndex = _refCoordSys != null ? _refCoordSys.Items.IndexOf(_refCoordSys.Current) : -1;
            }
            finally
            {
                _filling = false;
            }
        }

        private void Combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_filling)
                return;
            RefCoordSysItem item = SelectedItem;
            if (_refCoordSys != null && item != null)
                _refCoordSys.Current = item;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
