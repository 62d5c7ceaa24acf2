// Stand-in for the host program's API: its slider and its text box of completion names (not the
// host's code).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace ABBInternal.GUISupport
{
    /// <summary>A track bar over the inner limits beside a text box that takes values within the outer limits.</summary>
    public class SliderEx : UserControl
    {
        const int Steps = 1000;
        readonly TrackBar _track = new TrackBar { AutoSize = false, Maximum = Steps, TickStyle = TickStyle.None, SmallChange = 10, LargeChange = 100 };
        readonly TextBox _text = new TextBox();
        double _innerMin, _outerMin, _innerMax = 100, _outerMax = 100, _value;
        bool _setting;

        public SliderEx()
        {
            _track.Scroll += (s, e) => Change(_innerMin + (_innerMax - _innerMin) * _track.Value / Steps, true);
            _text.TextChanged += (s, e) =>
            {
                if (!_setting && Editors.TryParse(_text.Text, out double v) && v >= _outerMin && v <= _outerMax)
                    Change(v, false);
            };
            _text.Leave += (s, e) => Display(true);
            Controls.Add(_track);
            Controls.Add(_text);
            Size = new Size(DpiSupport.Adjust(200), DpiSupport.Adjust(24));
            Display(true);
        }

        public Quantity Quantity { get; set; }
        public double InnerMinLimit { get => _innerMin; set { _innerMin = value; Display(false); } }
        public double OuterMinLimit { get => _outerMin; set => _outerMin = value; }
        public double InnerMaxLimit { get => _innerMax; set { _innerMax = value; Display(false); } }
        public double OuterMaxLimit { get => _outerMax; set => _outerMax = value; }

        /// <summary>Raised when the user moves the slider or types a number within the outer limits.</summary>
        public event EventHandler ValueChanged;

        public bool AllowEdit { get => !_text.ReadOnly; set { _text.ReadOnly = !value; _track.Enabled = value; } }
        public double Value { get => _value; set { _value = value; Display(true); } }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            int width = ClientSize.Width, textWidth = width / 3;
            _track.SetBounds(0, 0, Math.Max(0, width - textWidth - DpiSupport.Adjust(2)), ClientSize.Height);
            _text.SetBounds(width - textWidth, Math.Max(0, (ClientSize.Height - _text.Height) / 2), textWidth, _text.Height);
        }

        void Change(double value, bool showText)
        {
            bool changed = !value.Equals(_value);
            _value = value;
            Display(showText);
            if (changed)
                ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Puts the value on the track bar and, if asked, in the text box.</summary>
        void Display(bool showText)
        {
            double range = _innerMax - _innerMin;
            _setting = true;
            _track.Value = range > 0 ? (int)Math.Round(Math.Max(0, Math.Min(1, (_value - _innerMin) / range)) * Steps) : 0;
            if (showText)
                _text.Text = Editors.Format(_value);
            _setting = false;
        }
    }

    /// <summary>A text box with the names it can complete; the stand-in offers no list of them.</summary>
    public class IntelliTextBox : TextBox
    {
        public IntelliText.IntelliTextModel IntelliText { get; } = new IntelliText.IntelliTextModel();
    }
}

namespace ABBInternal.GUISupport.IntelliText
{
    /// <summary>A completion name; member tells member names from operators, Tag is the caller's.</summary>
    public class TreeItem
    {
        public TreeItem(string name, bool member, object tag)
        {
            Name = name ?? string.Empty;
            Tag = tag;
        }

        public string Name { get; }
        public object Tag { get; }
        internal List<TreeItem> Children { get; } = new List<TreeItem>();

        public TreeItem Add(string name, bool member, object tag)
        {
            TreeItem item = new TreeItem(name, member, tag);
            Children.Add(item);
            return item;
        }

        public void Add(TreeItem item) => Children.Add(item);
    }

    /// <summary>
    /// Completion names as a tree: "Box.Width" is child "Width" of the root's child "Box". Where
    /// siblings share a name, each of them is followed.
    /// </summary>
    public class IntelliTextModel
    {
        public TreeItem RootItem { get; } = new TreeItem(string.Empty, false, null);

        public TreeItem FindExact(string path) => Find(path, false).FirstOrDefault();

        /// <summary>Items under the path's head whose name starts with its last part.</summary>
        public List<TreeItem> FindMatches(string prefix) => Find(prefix, true);

        List<TreeItem> Find(string path, bool prefix)
        {
            string[] parts = (path ?? string.Empty).Split('.');
            List<TreeItem> items = new List<TreeItem> { RootItem };
            for (int i = 0; i < parts.Length - 1; i++)
                items = items.SelectMany(item => item.Children).Where(child => child.Name == parts[i]).ToList();
            string last = parts[parts.Length - 1];
            return items.SelectMany(item => item.Children)
                .Where(child => prefix ? child.Name.StartsWith(last, StringComparison.Ordinal) : child.Name == last).ToList();
        }
    }
}
