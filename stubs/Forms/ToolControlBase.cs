// Stand-in for the host program's tool panel base: selection, Apply/Create/Clear/Close buttons and the panel events.
using System;
using System.Linq;
using System.Windows.Forms;

namespace ABB.Robotics.RobotStudio.Stations.Forms
{
    public class ToolControlBase : UserControl
    {
        private readonly FlowLayoutPanel _buttonPanel;
        private readonly Button _buttonApply;
        private readonly Button _buttonCreate;
        private readonly Button _buttonClear;
        private readonly Button _buttonClose;
        private ProjectObject[] _selection = new ProjectObject[0];
        private string _caption = "";
        private bool _loaded;
        private bool _inHost;
        private bool _selectionPending;
        private bool _showApply;
        private bool _showCreate;
        private bool _showClear;
        private bool _showClose;

        public ToolControlBase()
        {
            _buttonPanel = new FlowLayoutPanel();
            _buttonPanel.Name = "panelButtons";
            _buttonPanel.Dock = DockStyle.Bottom;
            _buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            _buttonPanel.Height = 32;
            _buttonPanel.Visible = false;
            _buttonClose = AddButton("buttonClose", "Close", (s, e) => CloseTool());
            _buttonClear = AddButton("buttonClear", "Clear", (s, e) => Clear?.Invoke(this, EventArgs.Empty));
            _buttonCreate = AddButton("buttonCreate", "Create", ApplyButton_Click);
            _buttonApply = AddButton("buttonApply", "Apply", ApplyButton_Click);
            Controls.Add(_buttonPanel);
            SupportsSelectionChange = true;
        }

        public event EventHandler Activate;

        public event EventHandler Deactivate;

        public event EventHandler Clear;

        public event EventHandler Apply;

        public event EventHandler SelectionChanged;

        public string Caption
        {
            get => _caption;
            set => _caption = value ?? "";
        }

        /// <summary>The project objects of the host selection, as last taken by the panel.</summary>
        public ProjectObject[] Selection => _selection;

        /// <summary>True (the default): the panel takes the host selection again each time it changes.</summary>
        public bool SupportsSelectionChange { get; set; }

        // Kept only.
        public bool NeedsSelection { get; set; }
        public bool StickySelection { get; set; }
        public bool SupportsUndoRedo { get; set; }
        public bool AppendSelectionNameToCaption { get; set; }

        public bool ShowApplyButton
        {
            get => _showApply;
            set { _showApply = value; UpdateButtons(); }
        }

        public bool ShowCreateButton
        {
            get => _showCreate;
            set { _showCreate = value; UpdateButtons(); }
        }

        public bool ShowClearButton
        {
            get => _showClear;
            set { _showClear = value; UpdateButtons(); }
        }

        public bool ShowCloseButton
        {
            get => _showClose;
            set { _showClose = value; UpdateButtons(); }
        }

        /// <summary>Removes the panel from its host and disposes it.</summary>
        public void CloseTool()
        {
            if (IsDisposed)
                return;
            LeaveHost();
            if (Parent != null)
                Parent.Controls.Remove(this);
            Dispose();
        }

        protected virtual bool ValidateToolControl()
        {
            return true;
        }

        protected virtual void OnUndoRedo()
        {
        }

        /// <summary>Enables Apply and Create only while ValidateToolControl() holds (once the panel has loaded).</summary>
        protected void ValidateToolControlInternal()
        {
            if (!_loaded || IsDisposed)
                return;
            bool valid = ValidateToolControl();
            _buttonApply.Enabled = valid;
            _buttonCreate.Enabled = valid;
        }

        internal void OnInputValueChanged()
        {
            ValidateToolControlInternal();
        }

        /// <summary>Called by the tool host once the panel is in it: Activate, then the host selection.</summary>
        internal void EnterHost()
        {
            _inHost = true;
            ABB.Robotics.RobotStudio.Selection.SelectedObjects.Changed += HostSelection_Changed;
            Activate?.Invoke(this, EventArgs.Empty);
            RequestHostSelection();
        }

        internal void LeaveHost()
        {
            if (!_inHost)
                return;
            _inHost = false;
            ABB.Robotics.RobotStudio.Selection.SelectedObjects.Changed -= HostSelection_Changed;
            Deactivate?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();   // raises Load, so the selection comes after it
            if (_loaded)
                return;
            _loaded = true;
            if (_selectionPending)
                TakeHostSelection();
            else
                ValidateToolControlInternal();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                LeaveHost();
            base.Dispose(disposing);
        }

        private void HostSelection_Changed(object sender, EventArgs e)
        {
            if (SupportsSelectionChange && !IsDisposed)
                RequestHostSelection();
        }

        private void RequestHostSelection()
        {
            if (_loaded)
                TakeHostSelection();
            else
                _selectionPending = true;
        }

        private void TakeHostSelection()
        {
            _selectionPending = false;
            _selection = ABB.Robotics.RobotStudio.Selection.SelectedObjects.OfType<ProjectObject>().ToArray();
            SelectionChanged?.Invoke(this, EventArgs.Empty);
            ValidateToolControlInternal();
        }

        private void ApplyButton_Click(object sender, EventArgs e)
        {
            if (!ValidateToolControl())
            {
                ValidateToolControlInternal();
                return;
            }
            Apply?.Invoke(this, EventArgs.Empty);
            ValidateToolControlInternal();
        }

        private Button AddButton(string name, string text, EventHandler click)
        {
            Button b = new Button();
            b.Name = name;
            b.Text = text;
            b.Visible = false;
            b.Click += click;
            _buttonPanel.Controls.Add(b);
            return b;
        }

        private void UpdateButtons()
        {
            _buttonApply.Visible = _showApply;
            _buttonCreate.Visible = _showCreate;
            _buttonClear.Visible = _showClear;
            _buttonClose.Visible = _showClose;
            _buttonPanel.Visible = _showApply || _showCreate || _showClear || _showClose;
        }
    }
}
