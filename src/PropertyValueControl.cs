/*
 * Builds an editor control for a property from its type and attribute dictionary, and moves values
 * between that control and the property. CreateControl picks the control, may add a caption label
 * at the running y position, and hooks the caller's change handler. GetControlValue and
 * UpdateControlValue read and write the value by testing for the same control classes, so a new
 * type must be handled in all three. ComboItem keeps an allowed value apart from the text the
 * combo shows.
 */
namespace RobotStudio.UI.SmartComponents
{
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.Math;
using RobotStudio.API.Internal;

static class PropertyValueControl
{
	/// <summary>
	/// The AllowedValues attribute wins over the type; otherwise the type picks the control.
	/// Controls that handle read-only themselves reset readOnly to false, so the final Enabled line
	/// disables only the combo and the check box.
	/// </summary>
	internal static Control CreateControl(Control parent, ref int y, ProjectObject scope,
                                          Type type, string caption, bool readOnly,
										  Dictionary<string,string> attrs, EventHandler valueChanged)
	{
		Control result = null;
		bool hasCaption = false;

		string minvalue;
		attrs.TryGetValue(KnownAttributeKey.MinValue, out minvalue);
		string maxvalue;
		attrs.TryGetValue(KnownAttributeKey.MaxValue, out maxvalue);
		string slider;

		string quantity;
		BuiltinQuantity bq = BuiltinQuantity.None;
		// The Quantity attribute must name a BuiltinQuantity member, or Enum.Parse throws.
		if (attrs.TryGetValue(KnownAttributeKey.Quantity, out quantity))
			bq = (BuiltinQuantity)Enum.Parse(typeof(BuiltinQuantity), quantity);

		if (attrs.ContainsKey(KnownAttributeKey.AllowedValues))
		{
			hasCaption = true;
			ComboBox cbo = new ComboBox();
			cbo.DropDownStyle = ComboBoxStyle.DropDownList;
			// AllowedValues "A;B;C" with DisplayValues "Alpha;Beta" gives the items A/Alpha,
			// B/Beta and C/C.
			string[] s = attrs[KnownAttributeKey.AllowedValues].Split(new char[] { ';' });
			string[] d = attrs.ContainsKey(KnownAttributeKey.DisplayValues) ? attrs[KnownAttributeKey.DisplayValues].Split(new char[] { ';' }) : null;
			for (int i = 0; i < s.Length; ++i)
				cbo.Items.Add(new ComboItem(s[i], (d != null && i < d.Length) ? d[i] : s[i]));
			if (valueChanged != null)
				cbo.SelectedIndexChanged += valueChanged;
			result = cbo;
		}
		else if (type == typeof(double))
		{
			// A slider needs Slider to equal "True" exactly, plus both limits; otherwise a numeric
			// text box is used.
			if (attrs.TryGetValue(KnownAttributeKey.Slider, out slider) && (slider == Boolean.TrueString) && !String.IsNullOrEmpty(minvalue) && !String.IsNullOrEmpty(maxvalue))
			{
				ABBInternal.GUISupport.SliderEx num = new ABBInternal.GUISupport.SliderEx();
				num.Quantity = Quantity.GetBuiltinQuantity(bq);
				// Limits are parsed with the invariant culture, so "0.5" reads the same in every
				// locale. A comma counts as the decimal point, as the property dialog takes "0,5".
				num.InnerMinLimit = num.OuterMinLimit = Convert.ToDouble(minvalue.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
				num.InnerMaxLimit = num.OuterMaxLimit = Convert.ToDouble(maxvalue.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
				if (valueChanged != null)
					num.ValueChanged += valueChanged;
				num.AllowEdit = !readOnly;
				readOnly = false;
				hasCaption = true;
				result = num;
			}
			else
			{
				// This box shows the caption itself through LabelText, so no separate label is
				// added.
				NumericTextBox num = new NumericTextBox();
				num.Quantity = bq;
				num.LabelText = caption;
				if (valueChanged != null)
					num.ValueChanged += valueChanged;
				num.ReadOnly = readOnly;
				readOnly = false;
				result = num;
			}
		}
		else if (type == typeof(Int32))
		{
			hasCaption = true;
			NumericUpDown num = new NumericUpDown();
			num.Minimum = System.Convert.ToDecimal(Int32.MinValue);
			num.Maximum = System.Convert.ToDecimal(Int32.MaxValue);
			if (valueChanged != null)
			{
				num.ValueChanged += valueChanged;
				num.KeyUp += new KeyEventHandler(ud_KeyUp);
			}
			num.ReadOnly = readOnly;
			// NumericUpDown.ReadOnly stops typing but not the spin arrows; a zero increment makes
			// the arrows change nothing.
			if (readOnly)
				num.Increment = 0;
			readOnly = false;
			result = num;
		}
		else if (type == typeof(bool))
		{
			// The check box carries the caption as its text, so no label is added. Read-only is
			// left to the final Enabled line.
			CheckBox chk = new CheckBox();
			chk.AutoSize = true;
			chk.Text = caption;
			chk.CheckedChanged += valueChanged;
			result = chk;
		}
		else if (type == typeof(Vector3))
		{
			NumericTextBoxArray arr = null;
			// Length vectors get a direction control when VectorUsage is "Direction", otherwise a
			// position control. Angle vectors get an orientation control, and any other quantity
			// gets three plain boxes.
			if (bq == BuiltinQuantity.Length)
			{
				string usage = String.Empty;
				attrs.TryGetValue(KnownAttributeKey.VectorUsage, out usage);

				if (usage == "Direction")
				{
					DirectionControl dctrl = new DirectionControl();
					dctrl.LabelText = caption;
					if (valueChanged != null)
						dctrl.ValueChanged += valueChanged;
					dctrl.ReadOnly = readOnly;
					readOnly = false;
					result = dctrl;
				}
				else
					arr = new PositionControl();
			}
			else if (bq == BuiltinQuantity.Angle)
				arr = new OrientationControl();
			else
			{
				arr = new NumericTextBoxArray();
				arr.NumTextBoxes = 3;
			}
			if (arr != null)
			{
				arr.LabelText = caption;
				if (valueChanged != null)
					arr.ValueChanged += valueChanged;
				arr.ReadOnly = readOnly;
				readOnly = false;
				result = arr;
			}
		}
		else if (type == typeof(string))
		{
			hasCaption = true;
			TextBox tb = new TextBox();
			if (attrs.ContainsKey(KnownAttributeKey.MaxLength))
				tb.MaxLength = Convert.ToInt32(attrs[KnownAttributeKey.MaxLength], System.Globalization.CultureInfo.InvariantCulture);
			if (valueChanged != null)
				tb.TextChanged += valueChanged;
			tb.ReadOnly = readOnly;
			readOnly = false;
			if (attrs.ContainsKey(KnownAttributeKey.Multiline))
			{
				tb.Multiline = true;
				tb.Height = (int)DpiSupport.Adjust(60);
				tb.ScrollBars = ScrollBars.Both;
				tb.AcceptsReturn = true;
				tb.AcceptsTab = true;
			}
			result = tb;
		}
		else if (type == typeof(Color))
		{
			hasCaption = true;
			Button btn = new Button();
			btn.Height = (int)DpiSupport.Adjust(20);
			btn.UseVisualStyleBackColor = false;
			btn.FlatStyle = FlatStyle.Standard;
			// A read-only color button gets no click handler but stays enabled, since readOnly is
			// reset below.
			if (readOnly == false)
				btn.Click += delegate { ABBInternal.GUISupport.Services.ShowColorDialog(btn, false); };
			readOnly = false;
			if (valueChanged != null)
				btn.BackColorChanged += delegate(object s, EventArgs e) {
					Button b = (Button)s;
					if (b.FlatStyle == FlatStyle.Standard)
					{
						b.FlatStyle = FlatStyle.Popup;
						return;
					}
					valueChanged(s, e);
				};
			result = btn;
		}
		else if (!type.IsValueType) // Reference type
		{
			ObjectSelectionControl osc = new ObjectSelectionControl();
			string allowed;

			if (attrs.TryGetValue(KnownAttributeKey.AllowedTypes, out allowed))
			{
				foreach (string allowedtype in allowed.Split(new char[] { ';' }))
				{
					// Each allowed type name is tried as given, then qualified with each of the
					// two assemblies. Names that none of these resolve are dropped.
					Type t = Type.GetType(allowedtype);
					if (t == null)
						t = Type.GetType(allowedtype + ",ABB.Robotics.RobotStudio");
					if (t == null)
						t = Type.GetType(allowedtype + ",ABB.Robotics.RobotStudio.Stations");
					if (t != null)
						osc.AddValidType(t);
				}
			}
			else
			{
				osc.AddValidType(type);
			}

			// The scope object is left out of the list unless AllowParent reads as true.
			if (!attrs.TryGetValue(KnownAttributeKey.AllowParent, out allowed) || !Convert.ToBoolean(allowed))
				osc.AddDropDownExclusion(scope);

			if (attrs.TryGetValue(KnownAttributeKey.ValueFilter, out allowed))
				osc.Filter = new ValueFilter(allowed).Match;
			else // By default, don't allow selecting invisible SmartComponents
				osc.Filter = new Predicate<object>(delegate(object o)
				{
					SmartComponent sc = o as SmartComponent;
					if (sc == null)
						return true;

					// Only SmartComponents that are both hidden and base components are filtered
					// out.
					return sc.UIVisible || !sc.IsBaseComponent;
				});

			osc.AddDropDownValue(null);

			// Offers the scope and each of its ancestors. This uses up the scope parameter, which
			// is null after the loop.
			while (scope != null)
			{
				osc.AddDropDownScope(scope);
				scope = scope.Parent;
			}
			osc.LabelText = caption;
			if (valueChanged != null)
				osc.SelectedObjectChanged += valueChanged;
			osc.ReadOnly = readOnly;
			readOnly = false;
			result = osc;
		}
		// The caption goes at (0, y) and y moves past it, so the caller places the returned
		// control below the label.
		if (hasCaption)
		{
			UnitLabel lbl = new UnitLabel();
			lbl.Quantity = bq;
			lbl.AutoSize = true;
			lbl.Text = caption;
			lbl.Location = new Point(0, y);
			parent.Controls.Add(lbl);
			y += lbl.Height;
		}
		if (result != null)
			result.Enabled = !readOnly;
		return result;
	}

	/// <summary>
	/// Reading Value makes NumericUpDown commit the text typed so far, so ValueChanged fires while
	/// typing rather than only on leaving the box.
	/// </summary>
	static void ud_KeyUp(object sender, KeyEventArgs e)
	{
		decimal d = ((NumericUpDown)sender).Value;
	}

	/// <summary>
	/// Any exception is logged and null is returned. Null also comes back for a combo with no
	/// selection or for an unhandled type.
	/// </summary>
	internal static Object GetControlValue(Control ctl, Type type)
	{
		try
		{
			if (ctl is ComboBox)
			{
				ComboItem item = ((ComboBox)ctl).SelectedItem as ComboItem;
				// The stored value string is converted with the invariant culture, so "2.5"
				// becomes 2.5 for a double property.
				if (item != null)
					return Convert.ChangeType(item.Value, type, System.Globalization.CultureInfo.InvariantCulture);
			}
			else if (type == typeof(double))
			{
				NumericTextBox num = ctl as NumericTextBox;
				if (num != null)
					return num.Value;

				ABBInternal.GUISupport.SliderEx sl = ctl as ABBInternal.GUISupport.SliderEx;
				if (sl != null)
					return sl.Value;
			}
			else if (type == typeof(float))
			{
				NumericTextBox num = ctl as NumericTextBox;
				if (num != null)
					return (float)num.Value;

				ABBInternal.GUISupport.SliderEx sl = ctl as ABBInternal.GUISupport.SliderEx;
				if (sl != null)
					return (float)sl.Value;
			}
			else if (type == typeof(Int32))
			{
				return Convert.ToInt32(((NumericUpDown)ctl).Value);
			}
			else if (type == typeof(Int16))
			{
				return Convert.ToInt16(((NumericUpDown)ctl).Value);
			}
			else if (type == typeof(bool))
			{
				return ((CheckBox)ctl).Checked;
			}
			else if (type == typeof(Vector3))
			{
				if (ctl is DirectionControl)
					return ((DirectionControl)ctl).Value;

				if (ctl is PositionControl)
					return ((PositionControl)ctl).Value;

				if (ctl is OrientationControl)
					return ((OrientationControl)ctl).Value;

                NumericTextBoxArray arr = (NumericTextBoxArray)ctl;
                return new Vector3(arr[0].Value, arr[1].Value, arr[2].Value);
			}
			else if (type == typeof(string))
			{
				return ((TextBox)ctl).Text;
			}
			else if (type == typeof(Color))
			{
				return ((Button)ctl).BackColor;
			}
			else if (typeof(ProjectObject).IsAssignableFrom(type) ||
				     typeof(IHasTransform) == type ||
					 typeof(IHasGraphicComponents) == type ||
					 typeof(IAttachableParent) == type ||
					 typeof(IAttachableChild) == type)
			{
				// Project objects and the listed interfaces are read from the selection control.
				ObjectSelectionControl sel = (ObjectSelectionControl)ctl;
				return sel.SelectedObject;
			}
		}
		catch (Exception e)
		{
			ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException("", e);
		}
		return null;
	}

	/// <summary>
	/// Shows the value in a control CreateControl built for the type; the inverse of
	/// GetControlValue. A value that does not convert to the type throws.
	/// </summary>
	internal static void UpdateControlValue(Control ctl, Type type, object value)
	{
		if (ctl is ComboBox)
		{
			// Items are matched by invariant string, so 2.5 matches "2.5". With no match the
			// selection is unchanged, and with duplicates the last match wins.
			string s = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
			foreach (ComboItem item in ((ComboBox)ctl).Items)
				if (item.Value == s)
					((ComboBox)ctl).SelectedItem = item;
		}
		else if (type == typeof(double) || type == typeof(float))
		{
			// Float values go through the same double-valued controls.
			if (ctl is NumericTextBox)
				((NumericTextBox)ctl).Value = Convert.ToDouble(value);
			else
				((ABBInternal.GUISupport.SliderEx)ctl).Value = Convert.ToDouble(value);
		}
		else if (type == typeof(Int32) || type == typeof(Int16))
		{
			((NumericUpDown)ctl).Value = Convert.ToDecimal(value);
		}
		else if (type == typeof(bool))
		{
			((CheckBox)ctl).Checked = (bool)value;
		}
		else if (type == typeof(Vector3))
		{
			// A value that is not a Vector3 throws here.
			Vector3 v = (Vector3)value;
			if (ctl is DirectionControl)
				((DirectionControl)ctl).Value = v;
			else if (ctl is PositionControl)
				((PositionControl)ctl).Value = v;
			else if (ctl is OrientationControl)
				((OrientationControl)ctl).Value = v;
			else
			{
				NumericTextBoxArray arr = (NumericTextBoxArray)ctl;
				arr[0].Value = v.X;
				arr[1].Value = v.Y;
				arr[2].Value = v.Z;
			}
		}
		else if (type == typeof(string))
		{
			((TextBox)ctl).Text = (string)value;
		}
		else if (type == typeof(Color))
		{
			((Button)ctl).BackColor = (Color)value;
		}
		else if (ctl is ObjectSelectionControl)
		{
			((ObjectSelectionControl)ctl).SelectedObject = value;
		}
	}

	/// <summary>
	/// Regex.Match is unanchored, so the pattern "Box" passes an object whose string is "MyBox1".
	/// Null reads as an empty string, so the null entry passes only if the pattern matches empty
	/// text.
	/// </summary>
	class ValueFilter
	{
		Regex _regex;

		internal ValueFilter(string regex)
		{
			_regex = new Regex(regex);
		}

		internal bool Match(object obj)
		{
			return _regex.Match(Convert.ToString(obj)).Success;
		}
	}
}

/// <summary>
/// Pairs the stored value with its display text. ToString returns the display text, which is what
/// the combo shows.
/// </summary>
class ComboItem
{
	String _value;
	String _display;

	internal ComboItem(String value, String display)
	{
		_value = value;
		_display = display;
	}

	internal string Value
	{
		get
		{
			return _value;
		}
	}

	public override string ToString()
	{
		return _display;
	}
}

} // namespace
