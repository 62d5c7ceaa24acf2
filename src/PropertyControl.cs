/*
 * Provides a panel for creating a new dynamic property or editing an existing one in the
 * HasProperties collection. The type combo drives the whole panel: each selection refills the
 * attribute-name suggestions and rebuilds the value editor, carrying the previous value over where
 * it still converts. Attribute rows in the list view feed both the value editor and the stored
 * property. VerifyInput checks the name and sets CanApply. Apply writes the flags, attributes,
 * value and description back, and a new property is added to the collection only once its value
 * has converted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using RobotStudio.UI.Controls;
using ABB.Robotics.RobotStudio.Stations;
using System.Globalization;
using ABBInternal.GUISupport;

namespace RobotStudio.UI.SmartComponents
{
	/// <summary>
	/// Summary description for PropertyControl.
	/// </summary>
	internal class PropertyControl : ItemControlBase
	{
		/// <summary>
		/// Null while a new property is still unsaved; after the first successful Apply it holds
		/// the created property, so a later Apply edits it instead of adding a second one.
		/// </summary>
		private DynamicProperty _property;
		private Control _valueControl;
		/// <summary>
		/// The type the current value editor was built for, used to read that editor's value before
		/// it is replaced.
		/// </summary>
		private Type _currentType;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox _textBoxID;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox _comboBoxType;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Panel _panelValue;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ListView _listViewAttributes;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ComboBox _comboAttribName;
		private System.Windows.Forms.ComboBox _comboAttribValue;
		private System.Windows.Forms.Button _buttonAdd;
		private System.Windows.Forms.Button _buttonRemove;
		private System.Windows.Forms.ErrorProvider errorProvider1;
		private System.Windows.Forms.CheckBox _checkBoxReadonly;
		private System.Windows.Forms.CheckBox _checkBoxHidden;
		private System.Windows.Forms.TextBox _textBoxDescription;
		private Label label7;
		private Label label5;

		public PropertyControl(ProjectObject parent, DynamicProperty property)
			: base(parent)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			_property = property;

			// The combo is filled before anything is selected, because SelectedItem can only be
			// set to an item already in the list.
			foreach(Type t in DynamicProperty.GetValidTypes())
				_comboBoxType.Items.Add(t);

			if (_property != null)
			{
				_textBoxID.Text = _property.Name;
				_textBoxDescription.Text = _property.Description;

				// The checkbox means hidden, so it holds the inverse of UIVisible.
				_checkBoxHidden.Checked = !_property.UIVisible;
				_checkBoxReadonly.Checked = _property.ReadOnly;

				foreach(KeyValuePair<string, string> pair in _property.Attributes)
					_listViewAttributes.Items.Add(new ListViewItem(new string[] {pair.Key, pair.Value}));				

				// Setting the type fires SelectedIndexChanged, which builds the attribute
				// suggestions and the value editor. That is why attributes are loaded first.
				// Because _currentType is still null, UpdateValueControl takes the starting value
				// from _property.
				_comboBoxType.SelectedItem = _property.ValueType;

				// The name and type of an existing property cannot be changed here, only its
				// flags, attributes, value and description.
				_textBoxID.Enabled = false;
				_comboBoxType.Enabled = false;
			}
			else
				_comboBoxType.SelectedItem = typeof(double);
		}

		private void _textBoxID_TextChanged(object sender, System.EventArgs e)
		{
			VerifyInput();
		}

		private void _comboBoxType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateAttributeNameCombo();
			UpdateValueControl();

			// This is assigned only after the rebuild, so UpdateValueControl still reads the old
			// editor with the type it was made for.
			_currentType = _comboBoxType.SelectedItem as Type;
		}

		private void _comboBoxType_DropDown(object sender, System.EventArgs e)
		{
			WinFormsUtils.AdjustDropDown((ComboBox)sender);
		}

		private void UpdateValueControl()
		{
			object oldValue = null;
			// The old value is read from the current editor if one exists, otherwise from the
			// edited property, otherwise it stays null for a new property.
			if(_valueControl!=null && _currentType!=null)	// There is an existing control.
				oldValue = PropertyValueControl.GetControlValue(_valueControl, _currentType);
			else if(_property!=null)	// There is an existing property
				oldValue = _property.Value; // Take its value.

			Type t = (Type)_comboBoxType.SelectedItem;

			// The old editor and its label are disposed, so their window handles go with them.
			foreach(Control old in _panelValue.Controls.Cast<Control>().ToArray())
				old.Dispose();
			_panelValue.Controls.Clear();

			// Current attribute rows are passed to the new editor, so limits such as MinValue
			// shape it. Names stay unique because _buttonAdd_Click updates a matching row instead
			// of adding another.
			Dictionary<string, string> attributes = new Dictionary<string,string>();
			foreach(ListViewItem item in _listViewAttributes.Items)
				attributes.Add(item.SubItems[0].Text, item.SubItems[1].Text);

			// y is passed by reference, and the editor is placed at whatever value CreateControl
			// leaves in it.
			int y = 0;
			if(t==typeof(bool))
				y += 10;	// Workaround.

			_valueControl = PropertyValueControl.CreateControl(_panelValue, ref y, Parent, t, string.Empty, false, attributes, null);

			_valueControl.Location = new Point(0, y);
			_valueControl.Width = _panelValue.Width;
			_valueControl.Anchor = AnchorStyles.Right | AnchorStyles.Left | AnchorStyles.Top;
			_panelValue.Controls.Add(_valueControl);

			// A value that does not convert to the new type is dropped silently, and the fresh
			// editor keeps its default.
			if(oldValue!=null)
			{
				try
				{
					PropertyValueControl.UpdateControlValue(_valueControl, t, oldValue);
				}
				catch
				{
				}
			}
		}

		private void VerifyInput()
		{
			errorProvider1.Clear();

			bool apply = true;
			string name = _textBoxID.Text.Trim();
			if(string.IsNullOrEmpty(name))
				apply = false;
			else
			{
				// A taken name is allowed only when it is the edited property's own name. For
				// example, a new property named like an existing one gets the PropertyExists
				// error.
				if(HasProperties.Properties.Contains(name) && (_property==null || _property.Name!=name))
				{
					errorProvider1.SetError(_textBoxID, Resources.PropertyExists);
					apply = false;
				}
				else if(!Helpers.IsValidIdentifier(name))
				{
					errorProvider1.SetError(_textBoxID, Resources.InvalidName);
					apply = false;
				}
			}

			// Any empty, taken or invalid name disables applying.
			CanApply = apply;
		}

		public override bool Apply()
		{
			DynamicProperty property = _property;
			// A new property takes its type from the type's ToString name. An existing one has its
			// attributes cleared so that rows removed in the list do not survive.
			if(property==null)
				property = new DynamicProperty(_textBoxID.Text.Trim(), _comboBoxType.SelectedItem.ToString());
			else
				property.Attributes.Clear();

			property.UIVisible = !_checkBoxHidden.Checked;
			property.ReadOnly = _checkBoxReadonly.Checked;

			// Attributes
			foreach(ListViewItem item in _listViewAttributes.Items)
				property.Attributes.Add(item.SubItems[0].Text, item.SubItems[1].Text);			

			// Value
			try
			{
				// The hidden flag, read-only flag and attributes are already written at this
				// point. If conversion fails, an existing property keeps those changes while a new
				// one is never added.
				property.Value = PropertyValueControl.GetControlValue(_valueControl, property.ValueType);
			}
			catch(Exception ex)
			{
				// A value that cannot be stored is shown at its editor, and the dialog stays open.
				errorProvider1.SetError(_valueControl, ex.Message);
				return false;
			}
			
			// The property is added to the collection only once, on the first successful Apply.
			if(_property==null)
			{
				_property = property;
				HasProperties.Properties.Add(_property);
			}


			// The description is stored only through Helpers.UpdateResource, and only when a
			// SmartComponent is present and the text differs from the current description.
			if (SmartComponent != null && _textBoxDescription.Text != property.Description) {
				Helpers.UpdateResource(SmartComponent, property, "description", _textBoxDescription.Text);
			}
			return true;
		}

		/// <summary>
		/// Suggests attribute names for the selected type, with AutoApply offered for every type.
		/// It then drops names already present, so an int property that has MinValue is offered
		/// only MaxValue, AllowedValues, DisplayValues and AutoApply.
		/// </summary>
		void UpdateAttributeNameCombo()
		{
			_comboAttribName.Items.Clear();
			Type type = _comboBoxType.SelectedItem as Type;

			if(type==typeof(double))
			{
				_comboAttribName.Items.Add(KnownAttributeKey.MinValue);
				_comboAttribName.Items.Add(KnownAttributeKey.MaxValue);
				_comboAttribName.Items.Add(KnownAttributeKey.Quantity);
				_comboAttribName.Items.Add(KnownAttributeKey.Slider);
			}

			if(type==typeof(int))
			{
				_comboAttribName.Items.Add(KnownAttributeKey.MinValue);
				_comboAttribName.Items.Add(KnownAttributeKey.MaxValue);
				_comboAttribName.Items.Add(KnownAttributeKey.AllowedValues);
				_comboAttribName.Items.Add(KnownAttributeKey.DisplayValues);
			}

			if(type==typeof(Vector3))
			{
				_comboAttribName.Items.Add(KnownAttributeKey.Quantity);
				_comboAttribName.Items.Add(KnownAttributeKey.VectorUsage);
			}

			if(type==typeof(string))
			{
				_comboAttribName.Items.Add(KnownAttributeKey.MinLength);
				_comboAttribName.Items.Add(KnownAttributeKey.MaxLength);
				_comboAttribName.Items.Add(KnownAttributeKey.AllowedCharacters);
				_comboAttribName.Items.Add(KnownAttributeKey.AllowedValues);
			}

			_comboAttribName.Items.Add(KnownAttributeKey.AutoApply);

			foreach(ListViewItem item in _listViewAttributes.Items)
			{
				if(_comboAttribName.Items.Contains(item.Text))
					_comboAttribName.Items.Remove(item.Text);
			}
		}

		/// <summary>
		/// Linear search on the name column; returns null when no row has that name.
		/// </summary>
		ListViewItem FindAttributeItem(string name)
		{
			foreach(ListViewItem item in _listViewAttributes.Items)
			{
				if(item.SubItems[0].Text==name)
					return item;
			}
			return null;
		}

		private void _listViewAttributes_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Editing starts only for exactly one selected row, copying its name and value into
			// the input combos.
			_buttonRemove.Enabled = _listViewAttributes.SelectedItems.Count>0;
			if(_listViewAttributes.SelectedItems.Count==1)
			{
				_comboAttribName.Text = _listViewAttributes.SelectedItems[0].Text;				
				_comboAttribValue.Text = _listViewAttributes.SelectedItems[0].SubItems[1].Text;
			}
		}

		/// <summary>
		/// Refills the value suggestions for the typed attribute name. It switches the button to
		/// Set when a row with that name exists, pre-filling its value, and to Add when none does.
		/// </summary>
		private void _comboAttribName_TextChanged(object sender, System.EventArgs e)
		{
			_comboAttribValue.Items.Clear();

			if(_comboAttribName.Text==KnownAttributeKey.Quantity)
			{
				// A vector can only have quantity of position or vector.
				if((_comboBoxType.SelectedItem as Type)!=typeof(Vector3))
					_comboAttribValue.Items.AddRange(Enum.GetNames(typeof(BuiltinQuantity)));
				else
				{
					_comboAttribValue.Items.Add(Enum.GetName(typeof(BuiltinQuantity), BuiltinQuantity.Position));
					_comboAttribValue.Items.Add(Enum.GetName(typeof(BuiltinQuantity), BuiltinQuantity.Vector));
				}
			}
			else if(_comboAttribName.Text==KnownAttributeKey.AutoApply
				|| _comboAttribName.Text==KnownAttributeKey.Slider
				|| _comboAttribName.Text==KnownAttributeKey.CustomValidation)
			{
				_comboAttribValue.Items.Add(bool.TrueString);
				_comboAttribValue.Items.Add(bool.FalseString);
			}
			else if(_comboAttribName.Text==KnownAttributeKey.VectorUsage)
			{
				_comboAttribValue.Items.Add("Position");
				_comboAttribValue.Items.Add("Direction");
			}

			ListViewItem item = FindAttributeItem(_comboAttribName.Text);
			if(item!=null)
			{
				_comboAttribValue.Text = item.SubItems[1].Text;
				_buttonAdd.Text = Resources.Set;
			}
			else
				_buttonAdd.Text = Resources.Add;

			ValidateAttributeInput();
		}		

		private void _comboAttribValue_TextChanged(object sender, EventArgs e)
		{
			ValidateAttributeInput();
		}

		/// <summary>
		/// The Add button is enabled only when both fields are filled and the value passes the
		/// check for its name. Names without a check, such as AllowedCharacters or VectorUsage,
		/// accept any text. AllowedValues and DisplayValues need at least one ';', so "a;b" passes,
		/// "a" fails, and "a;" passes as two parts.
		/// </summary>
		private void ValidateAttributeInput()
		{
			errorProvider1.SetError(_comboAttribValue, string.Empty);

			if(string.IsNullOrEmpty(_comboAttribName.Text) ||
				string.IsNullOrEmpty(_comboAttribValue.Text))
			{
				_buttonAdd.Enabled = false;
				return;
			}

			string error = string.Empty;
			if(_comboAttribName.Text==KnownAttributeKey.Quantity)
			{
				if(!Enum.IsDefined(typeof(BuiltinQuantity), _comboAttribValue.Text))
					error = Resources.InvalidValue;
			}
			else if(_comboAttribName.Text==KnownAttributeKey.MinValue
				|| _comboAttribName.Text==KnownAttributeKey.MaxValue)
			{
				if((_comboBoxType.SelectedItem as Type)==typeof(double)) // Different check when property type is double.
				{
					double d;
					// A comma is read as a decimal point before invariant parsing, so "1,5"
					// becomes 1.5, while "1,000.5" becomes "1.000.5" and fails.
					if(!double.TryParse(_comboAttribValue.Text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
						error = Resources.InvalidValue;
				}
				else
				{					
					int i;
					// For a type that is neither double nor int, MinValue and MaxValue values are
					// not checked.
					if((_comboBoxType.SelectedItem as Type)==typeof(int) && !int.TryParse(_comboAttribValue.Text, out i))
						error = Resources.InvalidValue;
				}
			}
			else if(_comboAttribName.Text==KnownAttributeKey.MinLength 
				|| _comboAttribName.Text==KnownAttributeKey.MaxLength)
			{
				int i;
				if(!int.TryParse(_comboAttribValue.Text, out i))
					error = Resources.InvalidValue;
			}
			else if(_comboAttribName.Text==KnownAttributeKey.AutoApply
				|| _comboAttribName.Text==KnownAttributeKey.Slider)
			{
				bool b;
				if(!bool.TryParse(_comboAttribValue.Text, out b))
					error = Resources.InvalidValue;
			}
			else if(_comboAttribName.Text==KnownAttributeKey.AllowedValues
				|| _comboAttribName.Text==KnownAttributeKey.DisplayValues)
			{
				// Must at least contain 2 values.
				if(_comboAttribValue.Text.Split(';').Length<2)
					error = Resources.AllowedValuesHint;
			}

			if(string.IsNullOrEmpty(error))
			{
				_buttonAdd.Enabled = true;
			}
			else
			{
				_buttonAdd.Enabled = false;
				errorProvider1.SetError(_comboAttribValue, error);
			}
		}

		/// <summary>
		/// Updates the matching row or appends a new one, then rebuilds the value editor so the new
		/// attribute takes effect.
		/// </summary>
		private void _buttonAdd_Click(object sender, System.EventArgs e)
		{
			ListViewItem item = FindAttributeItem(_comboAttribName.Text);
			if(item!=null)
			{
				item.SubItems[1].Text = _comboAttribValue.Text;
			}
			else
			{
				item = new ListViewItem(new string[] {_comboAttribName.Text, _comboAttribValue.Text});
				_listViewAttributes.Items.Add(item);
			}

			_buttonAdd.Text = Resources.Set;

			UpdateValueControl();
		}

		private void _buttonRemove_Click(object sender, System.EventArgs e)
		{
			// The Remove button is enabled only while a row is selected, so index 0 exists. After
			// removal the name is offered again, and the removed row goes back into the input
			// combos so it can be re-added at once.
			ListViewItem item = _listViewAttributes.SelectedItems[0];
			_listViewAttributes.Items.Remove(item);			
			UpdateAttributeNameCombo();

			_comboAttribName.Text = item.SubItems[0].Text;
			_comboAttribValue.Text = item.SubItems[1].Text;

			UpdateValueControl();			
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components created through the container, such as the error provider, are disposed
			// only on an explicit dispose.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertyControl));
			this.label1 = new System.Windows.Forms.Label();
			this._textBoxID = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this._comboBoxType = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this._panelValue = new System.Windows.Forms.Panel();
			this.label4 = new System.Windows.Forms.Label();
			this._listViewAttributes = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this._comboAttribName = new System.Windows.Forms.ComboBox();
			this._comboAttribValue = new System.Windows.Forms.ComboBox();
			this._buttonAdd = new System.Windows.Forms.Button();
			this._buttonRemove = new System.Windows.Forms.Button();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this._checkBoxHidden = new System.Windows.Forms.CheckBox();
			this._checkBoxReadonly = new System.Windows.Forms.CheckBox();
			this._textBoxDescription = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// _textBoxID
			// 
			resources.ApplyResources(this._textBoxID, "_textBoxID");
			this._textBoxID.Name = "_textBoxID";
			this._textBoxID.TextChanged += new System.EventHandler(this._textBoxID_TextChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// _comboBoxType
			// 
			this._comboBoxType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._comboBoxType.FormattingEnabled = true;
			resources.ApplyResources(this._comboBoxType, "_comboBoxType");
			this._comboBoxType.Name = "_comboBoxType";
			this._comboBoxType.DropDown += new System.EventHandler(this._comboBoxType_DropDown);
			this._comboBoxType.SelectedIndexChanged += new System.EventHandler(this._comboBoxType_SelectedIndexChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// _panelValue
			// 
			resources.ApplyResources(this._panelValue, "_panelValue");
			this._panelValue.Name = "_panelValue";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// _listViewAttributes
			// 
			this._listViewAttributes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
			this._listViewAttributes.FullRowSelect = true;
			this._listViewAttributes.HideSelection = false;
			resources.ApplyResources(this._listViewAttributes, "_listViewAttributes");
			this._listViewAttributes.MultiSelect = false;
			this._listViewAttributes.Name = "_listViewAttributes";
			this._listViewAttributes.UseCompatibleStateImageBehavior = false;
			this._listViewAttributes.View = System.Windows.Forms.View.Details;
			this._listViewAttributes.SelectedIndexChanged += new System.EventHandler(this._listViewAttributes_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// columnHeader2
			// 
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// _comboAttribName
			// 
			this._comboAttribName.FormattingEnabled = true;
			resources.ApplyResources(this._comboAttribName, "_comboAttribName");
			this._comboAttribName.Name = "_comboAttribName";
			this._comboAttribName.TextChanged += new System.EventHandler(this._comboAttribName_TextChanged);
			// 
			// _comboAttribValue
			// 
			this._comboAttribValue.FormattingEnabled = true;
			resources.ApplyResources(this._comboAttribValue, "_comboAttribValue");
			this._comboAttribValue.Name = "_comboAttribValue";
			this._comboAttribValue.TextChanged += new System.EventHandler(this._comboAttribValue_TextChanged);
			// 
			// _buttonAdd
			// 
			resources.ApplyResources(this._buttonAdd, "_buttonAdd");
			this._buttonAdd.Name = "_buttonAdd";
			this._buttonAdd.UseVisualStyleBackColor = true;
			this._buttonAdd.Click += new System.EventHandler(this._buttonAdd_Click);
			// 
			// _buttonRemove
			// 
			resources.ApplyResources(this._buttonRemove, "_buttonRemove");
			this._buttonRemove.Name = "_buttonRemove";
			this._buttonRemove.UseVisualStyleBackColor = true;
			this._buttonRemove.Click += new System.EventHandler(this._buttonRemove_Click);
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			// 
			// _checkBoxHidden
			// 
			resources.ApplyResources(this._checkBoxHidden, "_checkBoxHidden");
			this._checkBoxHidden.Name = "_checkBoxHidden";
			this._checkBoxHidden.UseVisualStyleBackColor = true;
			// 
			// _checkBoxReadonly
			// 
			resources.ApplyResources(this._checkBoxReadonly, "_checkBoxReadonly");
			this._checkBoxReadonly.Name = "_checkBoxReadonly";
			this._checkBoxReadonly.UseVisualStyleBackColor = true;
			// 
			// _textBoxDescription
			// 
			resources.ApplyResources(this._textBoxDescription, "_textBoxDescription");
			this._textBoxDescription.Name = "_textBoxDescription";
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// PropertyControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label7);
			this.Controls.Add(this._textBoxDescription);
			this.Controls.Add(this._checkBoxReadonly);
			this.Controls.Add(this._checkBoxHidden);
			this.Controls.Add(this._buttonRemove);
			this.Controls.Add(this._buttonAdd);
			this.Controls.Add(this._comboAttribValue);
			this.Controls.Add(this._comboAttribName);
			this.Controls.Add(this._listViewAttributes);
			this.Controls.Add(this.label4);
			this.Controls.Add(this._panelValue);
			this.Controls.Add(this.label3);
			this.Controls.Add(this._comboBoxType);
			this.Controls.Add(this.label2);
			this.Controls.Add(this._textBoxID);
			this.Controls.Add(this.label1);
			this.Name = "PropertyControl";
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
