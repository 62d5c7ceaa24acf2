/*
 * Lets the user expose a property of another station object as a new dynamic property of the
 * parent and bind the two. The object combo, the direction radios and the property combo feed each
 * other. Changing the object or the direction refills the property list. Choosing a property
 * proposes an ID until the user types one. Every change ends in ValidateInput, which sets
 * CanApply, and Apply adds the new property and a binding in the chosen direction.
 */
namespace RobotStudio.UI.SmartComponents
{
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

class ExposePropertyControl : ItemControlBase
{
	/// <summary>
	/// True once the ID box has changed. Auto-fill from the property combo sets the text and then
	/// resets this flag, so only the user's own typing stops further proposals.
	/// </summary>
	bool _userEditedId;

	ProjectObject SelectedSource
	{
		get { return _comboSourceObj.SelectedItem as ProjectObject; }
	}

	public ExposePropertyControl(ProjectObject parent) : base(parent)
	{
		InitializeComponent();

		// Populate the source object combobox with valid objects.
        UpdateObjectCombo(_comboSourceObj, false, new Type[] { typeof(IHasDynamicProperties), typeof(GraphicComponent) });
      
		// Selecting the first object raises SelectedIndexChanged, which sets up the radios and the
		// property list and validates before the check below.
		if (_comboSourceObj.Items.Count > 0)
		    _comboSourceObj.SelectedIndex = 0;

		// A proposed ID that already fails validation is cleared rather than shown with an error.
		// Clearing raises TextChanged, which is no edit of the user's.
		if (!String.IsNullOrEmpty(this.errorProvider1.GetError(_textBoxID)))
		{
			_textBoxID.Text = String.Empty;
			_userEditedId = false;
		}

	}

	void _textBoxID_TextChanged(object sender, EventArgs e)
	{
		_userEditedId = true;
		ValidateInput();
	}

	void _radioSource_CheckedChanged(object sender, EventArgs e)
	{
		if (_radioSource.Checked)
		{
            _labelObject.Text = Resources.SourceObject;
            _labelProperty.Text = Resources.SourceProperty;
		}
        ItemControlBase.UpdatePropertyCombo(_comboSourceProp, this.SelectedSource, _radioTarget.Checked);
		ValidateInput();
	}

	void _radioTarget_CheckedChanged(object sender, EventArgs e)
	{
		if (_radioTarget.Checked)
		{
            _labelObject.Text = Resources.TargetObject;
            _labelProperty.Text = Resources.TargetProperty;
		}
        ItemControlBase.UpdatePropertyCombo(_comboSourceProp, this.SelectedSource, _radioTarget.Checked);
		ValidateInput();
	}

	void _comboSourceObj_SelectedIndexChanged(object sender, EventArgs e)
	{
		// Only objects with dynamic properties can take the source role. For any other object the
		// target direction is forced and the source radio is disabled.
		if (this.SelectedSource is IHasDynamicProperties)
		{
			_radioSource.Enabled = true;
		}
		else
		{
			_radioTarget.Checked = true;
			_radioSource.Enabled = false;
		}

        ItemControlBase.UpdatePropertyCombo(_comboSourceProp, this.SelectedSource, _radioTarget.Checked);
		ValidateInput();
	}

	void _comboSourceProp_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (!_userEditedId)
		{
			// Proposed ID: the property "Transform.X" becomes "Transform_X".
			_textBoxID.Text = _comboSourceProp.Text.Replace('.', '_');
			_userEditedId = false;
		}
		ValidateInput();
	}

	void ValidateInput()
	{
		errorProvider1.Clear();

		bool valid = true;
		string newId = _textBoxID.Text.Trim();
		// An empty ID blocks Apply without showing an error, so a cleared box is not flagged.
		if (String.IsNullOrEmpty(newId))
		{
			valid = false;
		}
		else if (this.HasProperties.Properties.Contains(newId))
		{
			errorProvider1.SetError(_textBoxID, Resources.PropertyExists);
			valid = false;
		}
		else if (!Helpers.IsValidIdentifier(newId))
		{
			errorProvider1.SetError(_textBoxID, Resources.InvalidName);
			valid = false;
		}
        if (!_radioSource.Checked && !_radioTarget.Checked)
            valid = false;
        // A property whose type the helper returns as null also blocks Apply, and Apply depends on
        // this when it calls type.ToString().
        if (Helpers.GetPropertyType(this.SelectedSource, _comboSourceProp.Text) == null)
            valid = false;

		CanApply = valid;
	}

	public override bool Apply()
	{
		string propName = _comboSourceProp.Text;
		string newProp = _textBoxID.Text.Trim();

        Type type = Helpers.GetPropertyType(this.SelectedSource, propName);
		DynamicProperty prop = new DynamicProperty(newProp, type.ToString());
		// A dynamic source has its visibility, read-only state, attributes and value copied. For
		// other objects, Transform properties get a Quantity; the "Transform.R" test comes first
		// because "Transform.RX" also starts with "Transform.". So "Transform.RX" gets Angle and
		// "Transform.X" gets Length.
		if (this.SelectedSource is IHasDynamicProperties)
		{
			// Exposing a property from another property. Copy metadata.
			DynamicProperty orig = ((IHasDynamicProperties)this.SelectedSource).Properties[propName];
			prop.UIVisible = orig.UIVisible;
			prop.ReadOnly = orig.ReadOnly;

			// Attributes are copied. Order matters for some.
			foreach (KeyValuePair<string, string> attr in orig.Attributes)
				prop.Attributes.Add(attr.Key, attr.Value);
				
			prop.TrySetValue(orig.Value);
		}
        else if (propName.StartsWith("Transform.R"))
            prop.Attributes.Add(KnownAttributeKey.Quantity, "Angle");
        else if (propName.StartsWith("Transform."))
            prop.Attributes.Add(KnownAttributeKey.Quantity, "Length");

		HasProperties.Properties.Add(prop);

		// With the target radio checked, the parent's new property comes first and the selected
		// object's property second. With the source radio the two pairs swap.
		PropertyBinding pb = this._radioTarget.Checked ? new PropertyBinding(this.Parent, newProp, this.SelectedSource,
            propName) : new PropertyBinding(this.SelectedSource, propName, this.Parent, newProp);
		HasBindings.Bindings.Add(pb);
		pb.Update();

		return true;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Creates the child controls, takes their text and layout from the resources and wires the
	/// event handlers, so the constructor calls it before filling the combos.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExposePropertyControl));
		this._comboSourceProp = new System.Windows.Forms.ComboBox();
		this._labelProperty = new System.Windows.Forms.Label();
		this._comboSourceObj = new System.Windows.Forms.ComboBox();
		this._labelObject = new System.Windows.Forms.Label();
		this.label3 = new System.Windows.Forms.Label();
		this._textBoxID = new System.Windows.Forms.TextBox();
		this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
		this.label4 = new System.Windows.Forms.Label();
		this._radioSource = new System.Windows.Forms.RadioButton();
		this._radioTarget = new System.Windows.Forms.RadioButton();
		((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
		this.SuspendLayout();
		// 
		// _comboSourceProp
		// 
		this._comboSourceProp.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this._comboSourceProp.FormattingEnabled = true;
		resources.ApplyResources(this._comboSourceProp, "_comboSourceProp");
		this._comboSourceProp.Name = "_comboSourceProp";
		this._comboSourceProp.SelectedIndexChanged += new System.EventHandler(this._comboSourceProp_SelectedIndexChanged);
		// 
		// _labelProperty
		// 
		resources.ApplyResources(this._labelProperty, "_labelProperty");
		this._labelProperty.Name = "_labelProperty";
		// 
		// _comboSourceObj
		// 
		this._comboSourceObj.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this._comboSourceObj.FormattingEnabled = true;
		resources.ApplyResources(this._comboSourceObj, "_comboSourceObj");
		this._comboSourceObj.Name = "_comboSourceObj";
		this._comboSourceObj.SelectedIndexChanged += new System.EventHandler(this._comboSourceObj_SelectedIndexChanged);
		// 
		// _labelObject
		// 
		resources.ApplyResources(this._labelObject, "_labelObject");
		this._labelObject.Name = "_labelObject";
		// 
		// label3
		// 
		resources.ApplyResources(this.label3, "label3");
		this.label3.Name = "label3";
		// 
		// _textBoxID
		// 
		resources.ApplyResources(this._textBoxID, "_textBoxID");
		this._textBoxID.Name = "_textBoxID";
		this._textBoxID.TextChanged += new System.EventHandler(this._textBoxID_TextChanged);
		// 
		// errorProvider1
		// 
		this.errorProvider1.ContainerControl = this;
		// 
		// label4
		// 
		resources.ApplyResources(this.label4, "label4");
		this.label4.Name = "label4";
		// 
		// _radioSource
		// 
		resources.ApplyResources(this._radioSource, "_radioSource");
		this._radioSource.Name = "_radioSource";
		this._radioSource.TabStop = true;
		this._radioSource.UseVisualStyleBackColor = true;
		this._radioSource.CheckedChanged += new System.EventHandler(this._radioSource_CheckedChanged);
		// 
		// _radioTarget
		// 
		resources.ApplyResources(this._radioTarget, "_radioTarget");
		this._radioTarget.Name = "_radioTarget";
		this._radioTarget.TabStop = true;
		this._radioTarget.UseVisualStyleBackColor = true;
		this._radioTarget.CheckedChanged += new System.EventHandler(this._radioTarget_CheckedChanged);
		// 
		// ExposePropertyControl
		// 
		resources.ApplyResources(this, "$this");
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this._radioTarget);
		this.Controls.Add(this._radioSource);
		this.Controls.Add(this.label4);
		this.Controls.Add(this._textBoxID);
		this.Controls.Add(this.label3);
		this.Controls.Add(this._comboSourceProp);
		this.Controls.Add(this._labelProperty);
		this.Controls.Add(this._comboSourceObj);
		this.Controls.Add(this._labelObject);
		this.MaximumSize = new System.Drawing.Size(358, 144);
		this.Name = "ExposePropertyControl";
		((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();

	}

	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.ComboBox _comboSourceProp;
	private System.Windows.Forms.Label _labelProperty;
	private System.Windows.Forms.ComboBox _comboSourceObj;
	private System.Windows.Forms.Label _labelObject;
	private System.Windows.Forms.Label label3;
	private System.Windows.Forms.TextBox _textBoxID;
	private System.Windows.Forms.ErrorProvider errorProvider1;
	private System.Windows.Forms.Label label4;
	private System.Windows.Forms.RadioButton _radioTarget;
	private System.Windows.Forms.RadioButton _radioSource;
	}
}
