// Stand-in for the host program's object picker box: one project object chosen from a drop-down or by picking.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace ABB.Robotics.RobotStudio.Stations.Forms
{
    public class ObjectSelectionControlChangingEventArgs : CancelEventArgs
    {
        public ObjectSelectionControlChangingEventArgs(ProjectObject changingObject)
        {
            ChangingObject = changingObject;
        }

        public ProjectObject ChangingObject { get; }
    }

    public class ObjectSelectionControl : UserControl
    {
        private readonly ComboBox _combo;
        private readonly Label _label = new Label();
        private readonly List<Type> _validTypes = new List<Type>();
        private readonly List<ProjectObject> _scopes = new List<ProjectObject>();
        private ProjectObject _selected;
        private bool _filling;

        public ObjectSelectionControl()
        {
            _combo = new ComboBox();
            _combo.Name = "comboBox";
            _combo.DropDownStyle = ComboBoxStyle.DropDownList;
            _combo.Dock = DockStyle.Fill;
            _combo.DropDown += (s, e) => Fill();
            _combo.SelectedIndexChanged += Combo_SelectedIndexChanged;
            Controls.Add(_combo);
            _label.Dock = DockStyle.Top;
            _label.Visible = false;
            Controls.Add(_label);
            Size = new System.Drawing.Size(200, _combo.PreferredHeight);
            InitialText = "";
        }

        public event EventHandler<ObjectSelectionControlChangingEventArgs> SelectedObjectChanging;

        public event EventHandler SelectedObjectChanged;

        public Predicate<object> Filter { get; set; }

        public bool AutoSelectNextControl { get; set; }

        public string InitialText { get; set; }   // kept only

        public string LabelText
        {
            get => _label.Text;
            set { _label.Text = value; _label.Visible = !string.IsNullOrEmpty(value); }
        }

        public bool ReadOnly
        {
            get => !_combo.Enabled;
            set => _combo.Enabled = !value;
        }

        /// <summary>Setting a new object raises SelectedObjectChanging (which can cancel it), then SelectedObjectChanged.</summary>
        public ProjectObject SelectedObject
        {
            get => _selected;
            set
            {
                if (value == _selected)
                    return;
                if (value != null)
                {
                    ObjectSelectionControlChangingEventArgs args = new ObjectSelectionControlChangingEventArgs(value);
                    SelectedObjectChanging?.Invoke(this, args);
                    if (args.Cancel)
                    {
                        ShowSelected();
                        return;
                    }
                }
                _selected = value;
                ShowSelected();
                SelectedObjectChanged?.Invoke(this, EventArgs.Empty);
                InputSupport.NotifyPanel(this);
            }
        }

        /// <summary>The objects the drop-down offers: valid types within the scopes that pass the filter.</summary>
        public ProjectObject[] DropDownObjects
        {
            get
            {
                List<ProjectObject> found = new List<ProjectObject>();
                _scopes.ForEach(scope => Collect(scope, found));
                return found.Distinct().ToArray();
            }
        }

        public void AddValidType(Type t)
        {
            _validTypes.Add(t);
        }

        public void AddDropDownScope(ProjectObject scope)
        {
            if (scope != null)
                _scopes.Add(scope);
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            GraphicPicker.NoteFocus(this);
        }

        private bool IsValid(ProjectObject o) => _validTypes.Count == 0 || _validTypes.Any(t => t.IsInstanceOfType(o));

        private void Collect(ProjectObject parent, List<ProjectObject> found)
        {
            foreach (ProjectObject child in parent.Children)
            {
                if (IsValid(child) && (Filter == null || Filter(child)))
                    found.Add(child);
                Collect(child, found);
            }
        }

        /// <summary>A picked object of a valid type becomes the selected one.</summary>
        internal void ApplyPick(ProjectObject picked)
        {
            if (picked == null || !IsValid(picked) || ReadOnly || !Enabled)
                return;
            SelectedObject = picked;
            if (AutoSelectNextControl && Parent != null && _selected == picked)
                Parent.SelectNextControl(this, true, true, true, true);
        }

        private void Fill()
        {
            _filling = true;
            try
            {
                _combo.Items.Clear();
                foreach (ProjectObject o in DropDownObjects)
                    _combo.Items.Add(o);
                if (_selected != null && !_combo.Items.Contains(_selected))
                    _combo.Items.Add(_selected);
                _combo.SelectedItem = _selected;
            }
            finally
            {
                _filling = false;
            }
        }

        private void ShowSelected()
        {
            _filling = true;
            try
            {
                if (_selected != null && !_combo.Items.Contains(_selected))
                    _combo.Items.Add(_selected);
                _combo.SelectedIndex = _selected != null ? _combo.Items.IndexOf(_selected) : -1;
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
            SelectedObject = _combo.SelectedItem as ProjectObject;
        }
    }
}
