// Stand-in for the host program's API: its Windows Forms value editors (not the host's code).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations.Forms
{
    public static class DpiSupport
    {
        public static int Adjust(int value)
        {
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                return (int)System.Math.Round(value * g.DpiX / 96);
        }
    }

    /// <summary>Units, number parsing and the one-row layout the editors share.</summary>
    internal static class Editors
    {
        internal static Size DefaultSize => new Size(DpiSupport.Adjust(200), DpiSupport.Adjust(22));

        /// <summary>
        /// This stub always labels lengths and positions in mm and angles in deg, whatever the user
        /// has set; RobotStudio's editors show the units chosen in its options.
        /// </summary>
        internal static string Unit(BuiltinQuantity q) => q == BuiltinQuantity.Length || q == BuiltinQuantity.Position ? "mm" : q == BuiltinQuantity.Angle ? "deg" : null;

        /// <summary>Current culture first, then '.' as the decimal point.</summary>
        internal static bool TryParse(string text, out double value) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        internal static string Format(double value) => value.ToString(CultureInfo.CurrentCulture);

        /// <summary>The label (when it has text) takes the left 40%; the editors share the rest.</summary>
        internal static void LayoutRow(Control owner, Label label, params Control[] editors)
        {
            int width = owner.ClientSize.Width, height = owner.ClientSize.Height;
            int x = label == null || string.IsNullOrEmpty(label.Text) ? 0 : width * 2 / 5, left = x;
            label?.SetBounds(0, 0, x, height);
            for (int i = 0; i < editors.Length; i++)
            {
                int right = left + (width - left) * (i + 1) / editors.Length;
                int w = System.Math.Max(0, right - x - (i < editors.Length - 1 ? DpiSupport.Adjust(2) : 0));
                editors[i].SetBounds(x, System.Math.Max(0, (height - editors[i].Height) / 2), w, editors[i].Height);
                x = right;
            }
        }

        internal static UnitLabel NewLabel() => new UnitLabel { TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true };
    }

    /// <summary>A label that shows its quantity's unit after its text, e.g. "Size (mm)".</summary>
    public class UnitLabel : Label
    {
        BuiltinQuantity _quantity;

        public BuiltinQuantity Quantity { get => _quantity; set { _quantity = value; Size = AutoSize ? PreferredSize : Size; Invalidate(); } }

        string Shown => string.IsNullOrEmpty(Text) || Editors.Unit(_quantity) == null ? Text : Text + " (" + Editors.Unit(_quantity) + ")";

        public override Size GetPreferredSize(Size proposedSize)
        {
            Size size = base.GetPreferredSize(proposedSize);
            size.Width += TextRenderer.MeasureText(Shown, Font).Width - TextRenderer.MeasureText(Text, Font).Width;
            return size;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Shown == Text)
                base.OnPaint(e);
            else
                TextRenderer.DrawText(e.Graphics, Shown, Font, ClientRectangle, Enabled ? ForeColor : SystemColors.GrayText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }

    /// <summary>A section header with a ▸ (collapsed) or ▾ (expanded) marker at its left.</summary>
    public class CollapseLabel : Label
    {
        bool _collapsed;

        public CollapseLabel()
        {
            Padding = new Padding(DpiSupport.Adjust(16), 0, 0, 0);
            TextAlign = ContentAlignment.MiddleLeft;
        }

        public bool Collapsed { get => _collapsed; set { _collapsed = value; Invalidate(); } }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int s = DpiSupport.Adjust(4), x = DpiSupport.Adjust(8), y = ClientSize.Height / 2;
            Point[] marker = _collapsed
                ? new[] { new Point(x - s / 2, y - s), new Point(x - s / 2, y + s), new Point(x + s / 2 + 1, y) }
                : new[] { new Point(x - s, y - s / 2), new Point(x + s, y - s / 2), new Point(x, y + s / 2 + 1) };
            using (Brush brush = new SolidBrush(ForeColor))
                e.Graphics.FillPolygon(brush, marker);
        }
    }

    public class NumericTextBox : UserControl
    {
        readonly UnitLabel _label = Editors.NewLabel();
        readonly TextBox _text = new TextBox();
        double _value;
        bool _setting;

        public NumericTextBox()
        {
            _text.TextChanged += OnTextChanged;
            Layout += (s, e) => Editors.LayoutRow(this, _label, _text);
            Controls.Add(_text);
            Controls.Add(_label);
            Size = Editors.DefaultSize;
            Value = 0;
        }

        public BuiltinQuantity Quantity { get => _label.Quantity; set => _label.Quantity = value; }
        public string LabelText { get => _label.Text; set { _label.Text = value; PerformLayout(); } }

        /// <summary>Raised when the user's text reads as a new number.</summary>
        public event EventHandler ValueChanged;

        public bool ReadOnly { get => _text.ReadOnly; set => _text.ReadOnly = value; }

        public double Value { get => _value; set { _value = value; _setting = true; _text.Text = Editors.Format(value); _setting = false; } }

        /// <summary>True once the user has typed; the caller resets it.</summary>
        public bool UserEdited { get; set; }

        void OnTextChanged(object sender, EventArgs e)
        {
            if (_setting)
                return;
            UserEdited = true;
            if (Editors.TryParse(_text.Text, out double value) && !value.Equals(_value))
            {
                _value = value;
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class NumericTextBoxArray : UserControl
    {
        readonly UnitLabel _label = Editors.NewLabel();
        readonly List<NumericTextBox> _boxes = new List<NumericTextBox>();
        bool _readOnly;

        public NumericTextBoxArray()
        {
            Controls.Add(_label);
            Layout += (s, e) => Editors.LayoutRow(this, _label, _boxes.ToArray());
            Size = Editors.DefaultSize;
        }

        public int NumTextBoxes
        {
            get => _boxes.Count;
            set
            {
                for (; _boxes.Count > System.Math.Max(0, value); _boxes.RemoveAt(_boxes.Count - 1))
                    _boxes[_boxes.Count - 1].Dispose();
                while (_boxes.Count < value)
                {
                    NumericTextBox box = new NumericTextBox { ReadOnly = _readOnly, Quantity = _label.Quantity };
                    box.ValueChanged += (s, e) => ValueChanged?.Invoke(this, e);
                    _boxes.Add(box);
                    Controls.Add(box);
                }
                PerformLayout();
            }
        }

        public string LabelText { get => _label.Text; set { _label.Text = value; PerformLayout(); } }
        public event EventHandler ValueChanged;

        public bool ReadOnly { get => _readOnly; set { _readOnly = value; _boxes.ForEach(box => box.ReadOnly = value); } }

        public NumericTextBox this[int index] => _boxes[index];

        /// <summary>Three boxes of the quantity, whose unit the label shows.</summary>
        internal void InitVector(BuiltinQuantity quantity)
        {
            _label.Quantity = quantity;
            NumTextBoxes = 3;
        }

        internal Vector3 Vector
        {
            get => new Vector3(_boxes[0].Value, _boxes[1].Value, _boxes[2].Value);
            set { _boxes[0].Value = value.X; _boxes[1].Value = value.Y; _boxes[2].Value = value.Z; }
        }
    }

    public class PositionControl : NumericTextBoxArray
    {
        public PositionControl() => InitVector(BuiltinQuantity.Position);
        public Vector3 Value { get => Vector; set => Vector = value; }
    }

    public class OrientationControl : NumericTextBoxArray
    {
        public OrientationControl() => InitVector(BuiltinQuantity.Angle);
        public Vector3 Value { get => Vector; set => Vector = value; }
    }

    public class DirectionControl : NumericTextBoxArray
    {
        public DirectionControl() => InitVector(BuiltinQuantity.None);
        public Vector3 Value { get => Vector; set => Vector = value; }
    }

    /// <summary>
    /// Offers the fixed entries, then each scope and everything below it that has a valid type
    /// (any type when none was added), is not excluded and passes Filter. The list is rebuilt
    /// whenever it is entered or drops down.
    /// </summary>
    public class ObjectSelectionControl : UserControl
    {
        readonly Label _label = Editors.NewLabel();
        readonly ComboBox _combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        readonly object _none = "(none)";
        readonly List<Type> _types = new List<Type>();
        readonly List<object> _exclusions = new List<object>(), _values = new List<object>();
        readonly List<ProjectObject> _scopes = new List<ProjectObject>();
        object _selected;
        bool _filling;

        public ObjectSelectionControl()
        {
            _combo.DropDown += (s, e) => Fill();
            _combo.Enter += (s, e) => Fill();
            _combo.SelectedIndexChanged += OnPicked;
            Layout += (s, e) => Editors.LayoutRow(this, _label, _combo);
            Controls.Add(_combo);
            Controls.Add(_label);
            Size = Editors.DefaultSize;
        }

        public void AddValidType(Type t) => _types.Add(t);
        public void AddDropDownExclusion(object o) => _exclusions.Add(o);
        public Predicate<object> Filter { get; set; }

        /// <summary>A fixed entry; null gives a "(none)" entry.</summary>
        public void AddDropDownValue(object value) => _values.Add(value);

        public void AddDropDownScope(ProjectObject scope) => _scopes.Add(scope);
        public string LabelText { get => _label.Text; set { _label.Text = value; PerformLayout(); } }
        public event EventHandler SelectedObjectChanged;
        public bool ReadOnly { get => !_combo.Enabled; set => _combo.Enabled = !value; }
        public object SelectedObject { get => _selected; set { _selected = value; Fill(); } }

        void Fill()
        {
            List<object> offered = _values.Distinct().ToList();
            HashSet<object> seen = new HashSet<object>();
            _scopes.ForEach(scope => Collect(scope, offered, seen));
            if (_selected != null && !offered.Contains(_selected))
                offered.Add(_selected);
            _filling = true;
            _combo.BeginUpdate();
            _combo.Items.Clear();
            offered.ForEach(o => _combo.Items.Add(o ?? _none));
            _combo.SelectedIndex = offered.IndexOf(_selected);
            _combo.EndUpdate();
            _filling = false;
        }

        void Collect(object o, List<object> offered, HashSet<object> seen)
        {
            if (o == null || !seen.Add(o))
                return;
            if ((_types.Count == 0 || _types.Exists(t => t.IsInstanceOfType(o))) && !_exclusions.Contains(o) && (Filter == null || Filter(o)) && !offered.Contains(o))
                offered.Add(o);
            if (o is IHasGraphicComponents owner)
                foreach (GraphicComponent child in owner.GraphicComponents)
                    Collect(child, offered, seen);
        }

        void OnPicked(object sender, EventArgs e)
        {
            object picked = _combo.SelectedItem == _none ? null : _combo.SelectedItem;
            if (_filling || _combo.SelectedIndex < 0 || Equals(picked, _selected))
                return;
            _selected = picked;
            SelectedObjectChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Shows its state as the signal low/high image; a toggle button is also shaded while high.</summary>
    public class DigitalButton : Button
    {
        readonly bool _toggle;
        int _value;

        public DigitalButton(bool toggle)
        {
            _toggle = toggle;
            TextImageRelation = TextImageRelation.ImageBeforeText;
            ImageAlign = ContentAlignment.MiddleLeft;
            Height = DpiSupport.Adjust(24);
            Value = 0;
        }

        public int Value
        {
            get => _value;
            set
            {
                _value = value != 0 ? 1 : 0;
                Image = _value == 1 ? ABBInternal.GUISupport.Images.SignalHigh : ABBInternal.GUISupport.Images.SignalLow;
                BackColor = _toggle && _value == 1 ? SystemColors.ControlDark : SystemColors.Control;
                UseVisualStyleBackColor = !(_toggle && _value == 1);
            }
        }
    }

    /// <summary>A button showing Text beside a number box.</summary>
    public class NumericButton : UserControl
    {
        readonly Button _button = new Button();
        readonly NumericUpDown _number = new NumericUpDown { Minimum = int.MinValue, Maximum = int.MaxValue };
        bool _setting;

        public NumericButton(bool analog)
        {
            _number.DecimalPlaces = analog ? 2 : 0;
            _button.Click += (s, e) => Clicked?.Invoke(this, e);
            Layout += (s, e) => Editors.LayoutRow(this, null, _button, _number);
            _number.ValueChanged += (s, e) => (_setting ? null : ValueChanged)?.Invoke(this, e);
            Controls.Add(_button);
            Controls.Add(_number);
            Size = new Size(DpiSupport.Adjust(200), DpiSupport.Adjust(24));
        }

        public override string Text { get => _button.Text; set { _button.Text = value; base.Text = value; } }
        public event EventHandler Clicked;

        /// <summary>Raised when the user changes the number.</summary>
        public event EventHandler ValueChanged;

        public decimal MinValue { get => _number.Minimum; set => _number.Minimum = value; }
        public decimal MaxValue { get => _number.Maximum; set => _number.Maximum = value; }

        /// <summary>Kept within MinValue..MaxValue.</summary>
        public double Value
        {
            get => (double)_number.Value;
            set
            {
                _setting = true;
                _number.Value = System.Math.Max(_number.Minimum, System.Math.Min(_number.Maximum, (decimal)value));
                _setting = false;
            }
        }
    }
}
