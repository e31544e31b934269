// Stand-in for the host program's input controls: values kept in SI units and shown in the active display unit.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations.Forms
{
    /// <summary>Unit conversion and panel notification shared by the input controls.</summary>
    internal static class InputSupport
    {
        private static MeasuringUnit Unit(BuiltinQuantity q)
        {
            if (q == BuiltinQuantity.Length)
                return Quantity.Length.ActiveMeasuringUnit;
            return q == BuiltinQuantity.Angle ? Quantity.Angle.ActiveMeasuringUnit : null;
        }

        public static string ToDisplay(BuiltinQuantity q, double si)
        {
            MeasuringUnit u = Unit(q);
            return u != null ? u.ConvertFromSIToDisplayString(si) : si.ToString("0.####", CultureInfo.InvariantCulture);
        }

        public static bool TryParse(BuiltinQuantity q, string text, out double si)
        {
            MeasuringUnit u = Unit(q);
            bool ok = double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out si);
            if (ok && u != null)
                si = u.ConvertToSI(si);
            return ok;
        }

        public static string LabelWithUnit(string text, BuiltinQuantity q)
        {
            MeasuringUnit u = Unit(q);
            return u != null ? string.Format("{0} ({1})", text, u.DisplayName).Trim() : text;
        }

        /// <summary>Asks the panel that holds the control to validate its input again.</summary>
        public static void NotifyPanel(Control c)
        {
            for (Control p = c.Parent; p != null; p = p.Parent)
            {
                if (p is ToolControlBase)
                {
                    ((ToolControlBase)p).OnInputValueChanged();
                    return;
                }
            }
        }

        /// <summary>A text box that commits typed text when Enter is pressed or the box is left.</summary>
        public static TextBox NewBox(string name, Action commit)
        {
            TextBox box = new TextBox();
            box.Name = name;
            box.Leave += (s, e) => commit();
            box.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    commit();
                    e.SuppressKeyPress = true;
                }
            };
            return box;
        }
    }

    /// <summary>A number with a unit, clamped to MinValue..MaxValue.</summary>
    public class NumericTextBox : UserControl
    {
        private readonly TextBox _box;
        private readonly Label _label = new Label();
        private double _value;
        private double _min = double.MinValue;
        private double _max = double.MaxValue;
        private BuiltinQuantity _quantity = BuiltinQuantity.None;
        private string _labelText = "";
        private bool _showLabel = true;
        private string _shown;

        public NumericTextBox()
        {
            _box = InputSupport.NewBox("textBox", Commit);
            Controls.Add(_box);   // Controls[0] is the text box
            _label.Name = "label";
            _label.TextAlign = ContentAlignment.MiddleLeft;
            Controls.Add(_label);
            StepSize = 1;
            Size = new Size(150, _box.PreferredHeight);
            ShowValue();
        }

        public event EventHandler ValueChanged;

        public double Value
        {
            get => _value;
            set => SetValue(value);
        }

        public double MinValue
        {
            get => _min;
            set { _min = value; SetValue(_value); }
        }

        public double MaxValue
        {
            get => _max;
            set { _max = value; SetValue(_value); }
        }

        public BuiltinQuantity Quantity
        {
            get => _quantity;
            set { _quantity = value; ShowValue(); }
        }

        public string LabelText
        {
            get => _labelText;
            set { _labelText = value ?? ""; ShowValue(); }
        }

        public bool ShowLabel
        {
            get => _showLabel;
            set { _showLabel = value; PerformLayout(); }
        }

        public bool ReadOnly
        {
            get => _box.ReadOnly;
            set => _box.ReadOnly = value;
        }

        public double StepSize { get; set; }
        public bool UserEdited { get; set; }
        public ErrorProvider ErrorProviderControl { get; set; }

        private void SetValue(double v)
        {
            if (_min <= _max)
                v = System.Math.Max(_min, System.Math.Min(_max, v));
            bool changed = v != _value;
            _value = v;
            ShowValue();
            if (changed)
            {
                ValueChanged?.Invoke(this, EventArgs.Empty);
                InputSupport.NotifyPanel(this);
            }
        }

        private void ShowValue()
        {
            _shown = InputSupport.ToDisplay(_quantity, _value);
            _box.Text = _shown;
            _label.Text = InputSupport.LabelWithUnit(_labelText, _quantity);
        }

        private void Commit()
        {
            double si;
            if (_box.Text == _shown || _box.ReadOnly)
                return;
            if (InputSupport.TryParse(_quantity, _box.Text, out si))
            {
                UserEdited = true;
                SetValue(si);
            }
            else
            {
                ShowValue();
            }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            if (_box == null)
                return;   // still being built
            int labelWidth = _showLabel ? ClientSize.Width * 2 / 5 : 0;
            _label.Visible = _showLabel;
            _label.SetBounds(0, 0, labelWidth, _box.PreferredHeight);
            _box.SetBounds(labelWidth, 0, ClientSize.Width - labelWidth, _box.PreferredHeight);
        }
    }

    /// <summary>Common part of the position, orientation and direction controls: a Vector3 in up to three boxes.</summary>
    public abstract class Vector3Control : UserControl
    {
        private readonly TextBox[] _boxes = new TextBox[3];
        private readonly string[] _shown = new string[3];
        private readonly Label _label = new Label();
        private Vector3 _value;
        private readonly BuiltinQuantity _quantity;   // the values' quantity: a position is a length whatever its label says
        private BuiltinQuantity _labelQuantity;
        private int _numBoxes = 3;
        private bool _showLabel = true;
        private bool _vertical;
        private string _labelText = "";

        protected Vector3Control(BuiltinQuantity quantity)
        {
            _quantity = _labelQuantity = quantity;
            for (int i = 0; i < 3; i++)
            {
                int index = i;
                _boxes[i] = InputSupport.NewBox("textBox" + "XYZ"[i], () => Commit(index));
                _boxes[i].Enter += (s, e) => OnInputFocused();
                Controls.Add(_boxes[i]);
            }
            _label.Name = "label";
            _label.TextAlign = ContentAlignment.MiddleLeft;
            Controls.Add(_label);
            Size = new Size(250, 2 * _boxes[0].PreferredHeight);
            ShowValue();
        }

        public event EventHandler ValueChanged;

        public Vector3 Value
        {
            get => _value;
            set
            {
                bool changed = value.x != _value.x || value.y != _value.y || value.z != _value.z;
                _value = value;
                ShowValue();
                if (changed)
                {
                    ValueChanged?.Invoke(this, EventArgs.Empty);
                    InputSupport.NotifyPanel(this);
                }
            }
        }

        public BuiltinQuantity LabelQuantity
        {
            get => _labelQuantity;
            set { _labelQuantity = value; ShowValue(); }
        }

        public string LabelText
        {
            get => _labelText;
            set { _labelText = value ?? ""; ShowValue(); }
        }

        public int NumTextBoxes
        {
            get => _numBoxes;
            set { _numBoxes = System.Math.Max(1, System.Math.Min(3, value)); PerformLayout(); }
        }

        public bool ShowLabel
        {
            get => _showLabel;
            set { _showLabel = value; PerformLayout(); }
        }

        public bool VerticalLayout
        {
            get => _vertical;
            set { _vertical = value; PerformLayout(); }
        }

        public bool ReadOnly
        {
            get => _boxes[0].ReadOnly;
            set
            {
                foreach (TextBox box in _boxes)
                    box.ReadOnly = value;
            }
        }

        public ErrorProvider ErrorProviderControl { get; set; }

        internal virtual void OnInputFocused()
        {
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            OnInputFocused();
        }

        private void ShowValue()
        {
            double[] v = { _value.x, _value.y, _value.z };
            for (int i = 0; i < 3; i++)
            {
                _shown[i] = InputSupport.ToDisplay(_quantity, v[i]);
                _boxes[i].Text = _shown[i];
            }
            _label.Text = InputSupport.LabelWithUnit(_labelText, _labelQuantity);
        }

        private void Commit(int index)
        {
            double si;
            if (_boxes[index].Text == _shown[index] || _boxes[index].ReadOnly)
                return;
            if (!InputSupport.TryParse(_quantity, _boxes[index].Text, out si))
            {
                ShowValue();
                return;
            }
            Vector3 v = _value;
            if (index == 0)
                v.x = si;
            else if (index == 1)
                v.y = si;
            else
                v.z = si;
            Value = v;
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            if (_boxes[2] == null)
                return;   // still being built
            int h = _boxes[0].PreferredHeight;
            int top = _showLabel ? h : 0;
            int w = _vertical ? ClientSize.Width : (ClientSize.Width - 4 * (_numBoxes - 1)) / _numBoxes;
            _label.Visible = _showLabel;
            _label.SetBounds(0, 0, ClientSize.Width, h);
            for (int i = 0; i < 3; i++)
            {
                _boxes[i].Visible = i < _numBoxes;
                if (_vertical)
                    _boxes[i].SetBounds(0, top + i * h, w, h);
                else
                    _boxes[i].SetBounds(i * (w + 4), top, w, h);
            }
        }
    }

    /// <summary>A position; a point picked in the 3D view while it has focus is applied in its reference.</summary>
    public class PositionControl : Vector3Control
    {
        public PositionControl() : base(BuiltinQuantity.Length)
        {
        }

        public event EventHandler Pick;

        public RefCoordSys RefCoordSys { get; set; }

        internal override void OnInputFocused()
        {
            GraphicPicker.NoteFocus(this);
        }

        /// <summary>Takes a picked global point, expressed in the current reference, then raises Pick.</summary>
        internal void ApplyPick(Vector3 globalPoint)
        {
            RefCoordSysItem item = RefCoordSys != null ? RefCoordSys.Current : null;
            Value = item != null ? item.ReferenceGlobal.Inverse().MultiplyPoint(globalPoint) : globalPoint;
            Pick?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>An orientation as Euler ZYX angles (no quaternion mode here).</summary>
    public class OrientationControl : Vector3Control
    {
        public OrientationControl() : base(BuiltinQuantity.Angle)
        {
        }

        public bool EnableModeChange { get; set; }
        public bool QuaternionMode { get; set; }
    }

    /// <summary>A translation vector in the chosen reference.</summary>
    public class DirectionControl : Vector3Control
    {
        public DirectionControl() : base(BuiltinQuantity.Length)
        {
        }

        public RefCoordSys RefCoordSys { get; set; }
    }
}
