/*
 * A WinForms editor that either edits one existing IO signal or creates a numbered series of new
 * ones on the owning object. The _signal field picks the mode: when it is set, the constructor
 * loads that signal and locks its type, name and count; when it is null, the user picks all of
 * them. Each edit event calls ValidateInput, which checks names (create mode only) and parses the
 * value through GetSignalValue, then sets CanApply. Apply writes the controls into the signal, or
 * builds one IOSignal per name from GetSignalNames and adds each to HasSignals.IOSignals.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace RobotStudio.UI.SmartComponents
{
    internal class SignalControl : ItemControlBase
    {
        /// <summary>
        /// Null means create mode and non-null means edit mode; the constructor, Apply and
        /// ValidateInput all branch on it. Apply in create mode leaves it pointing at the last
        /// signal it created.
        /// </summary>
        IOSignal _signal;

        public SignalControl(ProjectObject parent, IOSignal signal, IOSignalType[] types = null)
            : base(parent)
        {
            InitializeComponent();
            _signal = signal;

            // A null types array lists every IOSignalType value; otherwise only the given types
            // are offered, in the given order.
            foreach (IOSignalType t in types ?? Enum.GetValues(typeof(IOSignalType)))
                comboSignalType.Items.Add(t);

            if (_signal != null) {
                // Setting the selection raises comboSignalType_SelectedIndexChanged, which enables
                // or disables the min/max and autoreset controls for this type before the fields
                // below are filled.
                comboSignalType.SelectedItem = _signal.SignalType;
                comboSignalType.Enabled = false;
                labelNum.Visible = false;
                numericNumSignals.Visible = false;
                panelIndex.Visible = false;
                textBaseName.Text = _signal.Name;
                textBaseName.Enabled = false;
                textBoxValue.Text = _signal.Value.ToString();
                textBoxDescription.Text = _signal.Description;
                _checkBoxHidden.Checked = !_signal.UIVisible;
                _checkBoxReadonly.Checked = _signal.ReadOnly;
                _checkBoxAutoreset.Checked = _signal.AutoReset;
                // Max is set before min so the clamping handler has already moved the limits; for
                // example max 10 then min -5 leaves numMinValue.Maximum at 10 and
                // numMaxValue.Minimum at -5.
                numMaxValue.Value = Convert.ToDecimal(_signal.MaxValue);
                numMinValue.Value = Convert.ToDecimal(_signal.MinValue);
            } else {
                // The default "0" parses for every type: 0 is a valid digital bit and group value,
                // and for analog the range starts as min 0, max 0, so it is not enforced. CanApply
                // stays false until a name is typed.
                comboSignalType.SelectedIndex = 0;
                textBoxValue.Text = "0";
            }

            // Without a smart component there is nowhere to store the description, so Apply skips
            // the resource update and the field is hidden.
            if (SmartComponent == null) {
                labelDescription.Visible = false;
                textBoxDescription.Visible = false;
            }
        }

        /// <summary>
        /// Always returns true; invalid input is kept out by CanApply, which ValidateInput sets.
        /// </summary>
        public override bool Apply()
        {
            if (_signal != null) {
                _signal.Value = GetSignalValue();
                _signal.ReadOnly = _checkBoxReadonly.Checked;
                _signal.UIVisible = !_checkBoxHidden.Checked;
                _signal.AutoReset = _checkBoxAutoreset.Checked;
                _signal.MinValue = Convert.ToDouble(numMinValue.Value);
                _signal.MaxValue = Convert.ToDouble(numMaxValue.Value);
                if (SmartComponent != null)
                    Helpers.UpdateResource(SmartComponent, _signal, "description", textBoxDescription.Text);
            } else {
                // Every name gets a new signal with the same type, value, flags, range and
                // description.
                foreach (string name in GetSignalNames()) {
                    _signal = new IOSignal(name, (IOSignalType)comboSignalType.SelectedItem);
                    _signal.Value = GetSignalValue();
                    _signal.ReadOnly = _checkBoxReadonly.Checked;
                    _signal.UIVisible = !_checkBoxHidden.Checked;
                    _signal.AutoReset = _checkBoxAutoreset.Checked;
                    _signal.MinValue = Convert.ToDouble(numMinValue.Value);
                    _signal.MaxValue = Convert.ToDouble(numMaxValue.Value);
                    HasSignals.IOSignals.Add(_signal);
                    if (SmartComponent != null)
                        Helpers.UpdateResource(SmartComponent, _signal, "description", textBoxDescription.Text);
                }
            }

            return true;
        }

        /// <summary>
        /// Example: base "di", count 3, start 5, step 2 gives di5, di7, di9. With a count of 1 the
        /// trimmed base name is used alone and the start index and step are ignored.
        /// </summary>
        List<string> GetSignalNames()
        {
            List<string> names = new List<string>();
            if (numericNumSignals.Value == 1) {
                names.Add(textBaseName.Text.Trim());
            } else {
                int s = 0;
                int index = (int)numericStartIndex.Value;
                while (s < numericNumSignals.Value) {
                    names.Add(textBaseName.Text.Trim() + index.ToString());
                    s++;
                    index += (int)numericStep.Value;
                }
            }
            return names;
        }

        /// <summary>
        /// An empty name or empty value makes the input invalid without showing an error icon, so a
        /// blank field is not flagged as a mistake.
        /// </summary>
        void ValidateInput()
        {
            errorProvider1.Clear();
            bool valid = true;

            if (_signal == null) {
                string baseName = textBaseName.Text.Trim();
                if (String.IsNullOrEmpty(baseName)) {
                    valid = false;
                } else if (!Helpers.IsValidIdentifier(baseName)) {
                    valid = false;
                    errorProvider1.SetError(textBaseName, Resources.InvalidName);
                } else {
                    // Every generated name is checked against the existing signals, so one clash
                    // anywhere in the series blocks the whole batch.
                    foreach (string name in GetSignalNames()) {
                        if (HasSignals.IOSignals.Contains(name)) {
                            valid = false;
                            errorProvider1.SetError(textBaseName, Resources.SignalExists);
                        }
                    }
                }
            }

            if (String.IsNullOrEmpty(textBoxValue.Text)) {
                valid = false;
            } else if (GetSignalValue() == null) {
                valid = false;
                errorProvider1.SetError(textBoxValue, Resources.InvalidValue);
            }

            CanApply = valid;
        }

        /// <summary>
        /// Returns a boxed int or double, or null when the text does not fit the selected type;
        /// null is the invalid marker that ValidateInput tests.
        /// </summary>
        object GetSignalValue()
        {
            IOSignalType type = (IOSignalType)comboSignalType.SelectedItem;
            switch (type) {
                case IOSignalType.DigitalInput:
                case IOSignalType.DigitalOutput:
                    int intValue;
                    // Digital signals accept only 0 or 1; "2" parses but returns null.
                    if (int.TryParse(textBoxValue.Text, out intValue) && (intValue == 1 || intValue == 0))
                        return intValue;
                    break;
                case IOSignalType.DigitalGroupInput:
                case IOSignalType.DigitalGroupOutput:
                    int groupValue;
                    // Group values take any int parsed in the current culture, with no range
                    // check.
                    if (int.TryParse(textBoxValue.Text, out groupValue))
                        return groupValue;
                    break;
                case IOSignalType.AnalogInput:
                case IOSignalType.AnalogOutput:
                    double doubleValue;
                    // Commas become dots and invariant culture is used, so "1,5" and "1.5" both
                    // give 1.5.
                    if (Double.TryParse(textBoxValue.Text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue)) 
                        if (numMinValue.Value >= numMaxValue.Value || (doubleValue >= Convert.ToDouble(numMinValue.Value) && doubleValue <= Convert.ToDouble(numMaxValue.Value)))
                            return doubleValue;
                    break;
            }
            return null;
        }

        private void comboSignalType_SelectedIndexChanged(object sender, EventArgs e)
        {
            IOSignalType type = (IOSignalType)comboSignalType.SelectedItem;
            // Min and max apply only to analog types and autoreset only to single-bit digital
            // types.
            panelMinMax.Enabled = type == IOSignalType.AnalogInput || type == IOSignalType.AnalogOutput;
            _checkBoxAutoreset.Enabled = type == IOSignalType.DigitalInput || type == IOSignalType.DigitalOutput;
            // The value rules depend on the type, so the current text is checked again.
            ValidateInput();
        }

        // The count, the start index and the step each change the names of a series.
        private void numericNumSignals_ValueChanged(object sender, EventArgs e)
        {
            // The start index and step only matter for a series, as GetSignalNames ignores them
            // for a single signal.
            panelIndex.Enabled = numericNumSignals.Value > 1;
            ValidateInput();
        }

        private void textBaseName_TextChanged(object sender, EventArgs e)
        {
            ValidateInput();
        }

        private void textBoxValue_TextChanged(object sender, EventArgs e)
        {
            ValidateInput();
        }

        /// <summary>
        /// Clamps whichever value crossed the other, then ties each control's limit to the other's
        /// value so the spinners cannot pass each other.
        /// </summary>
        private void numMinMaxValue_ValueChanged(object sender, EventArgs e)
        {
            if (numMinValue.Value > numMaxValue.Value)
                numMinValue.Value = numMaxValue.Value;
            if (numMaxValue.Value < numMinValue.Value)
                numMaxValue.Value = numMinValue.Value;
            numMinValue.Maximum = numMaxValue.Value;
            numMaxValue.Minimum = numMinValue.Value;
            // Re-checks an analog value against the new range.
            ValidateInput();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Owns errorProvider1, which is created with this container, so Dispose releases it
        /// through components.
        /// </summary>
        private IContainer components;

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SignalControl));
            this.numericStep = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.numericStartIndex = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.numericNumSignals = new System.Windows.Forms.NumericUpDown();
            this.labelNum = new System.Windows.Forms.Label();
            this.comboSignalType = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBaseName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panelIndex = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxValue = new System.Windows.Forms.TextBox();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.textBoxDescription = new System.Windows.Forms.TextBox();
            this.labelDescription = new System.Windows.Forms.Label();
            this.panelMinMax = new System.Windows.Forms.Panel();
            this.label8 = new System.Windows.Forms.Label();
            this.numMaxValue = new System.Windows.Forms.NumericUpDown();
            this.numMinValue = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this._checkBoxReadonly = new System.Windows.Forms.CheckBox();
            this._checkBoxHidden = new System.Windows.Forms.CheckBox();
            this._checkBoxAutoreset = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.numericStep)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericStartIndex)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericNumSignals)).BeginInit();
            this.panelIndex.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.panelMinMax.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMinValue)).BeginInit();
            this.SuspendLayout();
            // 
            // numericStep
            // 
            resources.ApplyResources(this.numericStep, "numericStep");
            this.numericStep.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numericStep.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericStep.Name = "numericStep";
            this.numericStep.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericStep.ValueChanged += new System.EventHandler(this.numericNumSignals_ValueChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // numericStartIndex
            // 
            resources.ApplyResources(this.numericStartIndex, "numericStartIndex");
            this.numericStartIndex.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.numericStartIndex.Name = "numericStartIndex";
            this.numericStartIndex.ValueChanged += new System.EventHandler(this.numericNumSignals_ValueChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // numericNumSignals
            // 
            resources.ApplyResources(this.numericNumSignals, "numericNumSignals");
            this.numericNumSignals.Maximum = new decimal(new int[] {
            1024,
            0,
            0,
            0});
            this.numericNumSignals.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericNumSignals.Name = "numericNumSignals";
            this.numericNumSignals.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericNumSignals.ValueChanged += new System.EventHandler(this.numericNumSignals_ValueChanged);
            // 
            // labelNum
            // 
            resources.ApplyResources(this.labelNum, "labelNum");
            this.labelNum.Name = "labelNum";
            // 
            // comboSignalType
            // 
            this.comboSignalType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboSignalType.FormattingEnabled = true;
            resources.ApplyResources(this.comboSignalType, "comboSignalType");
            this.comboSignalType.Name = "comboSignalType";
            this.comboSignalType.SelectedIndexChanged += new System.EventHandler(this.comboSignalType_SelectedIndexChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // textBaseName
            // 
            resources.ApplyResources(this.textBaseName, "textBaseName");
            this.textBaseName.Name = "textBaseName";
            this.textBaseName.TextChanged += new System.EventHandler(this.textBaseName_TextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // panelIndex
            // 
            resources.ApplyResources(this.panelIndex, "panelIndex");
            this.panelIndex.Controls.Add(this.label5);
            this.panelIndex.Controls.Add(this.numericStep);
            this.panelIndex.Controls.Add(this.numericStartIndex);
            this.panelIndex.Controls.Add(this.label6);
            this.panelIndex.Name = "panelIndex";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // textBoxValue
            // 
            resources.ApplyResources(this.textBoxValue, "textBoxValue");
            this.textBoxValue.Name = "textBoxValue";
            this.textBoxValue.TextChanged += new System.EventHandler(this.textBoxValue_TextChanged);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // textBoxDescription
            // 
            resources.ApplyResources(this.textBoxDescription, "textBoxDescription");
            this.textBoxDescription.Name = "textBoxDescription";
            // 
            // labelDescription
            // 
            resources.ApplyResources(this.labelDescription, "labelDescription");
            this.labelDescription.Name = "labelDescription";
            // 
            // panelMinMax
            // 
            resources.ApplyResources(this.panelMinMax, "panelMinMax");
            this.panelMinMax.Controls.Add(this.label8);
            this.panelMinMax.Controls.Add(this.numMaxValue);
            this.panelMinMax.Controls.Add(this.numMinValue);
            this.panelMinMax.Controls.Add(this.label9);
            this.panelMinMax.Name = "panelMinMax";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // numMaxValue
            // 
            this.numMaxValue.DecimalPlaces = 2;
            resources.ApplyResources(this.numMaxValue, "numMaxValue");
            this.numMaxValue.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.numMaxValue.Minimum = new decimal(new int[] {
            2147483647,
            0,
            0,
            -2147483648});
            this.numMaxValue.Name = "numMaxValue";
            this.numMaxValue.ValueChanged += new System.EventHandler(this.numMinMaxValue_ValueChanged);
            // 
            // numMinValue
            // 
            this.numMinValue.DecimalPlaces = 2;
            resources.ApplyResources(this.numMinValue, "numMinValue");
            this.numMinValue.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.numMinValue.Minimum = new decimal(new int[] {
            2147483647,
            0,
            0,
            -2147483648});
            this.numMinValue.Name = "numMinValue";
            this.numMinValue.ValueChanged += new System.EventHandler(this.numMinMaxValue_ValueChanged);
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // _checkBoxReadonly
            // 
            resources.ApplyResources(this._checkBoxReadonly, "_checkBoxReadonly");
            this._checkBoxReadonly.Name = "_checkBoxReadonly";
            this._checkBoxReadonly.UseVisualStyleBackColor = true;
            // 
            // _checkBoxHidden
            // 
            resources.ApplyResources(this._checkBoxHidden, "_checkBoxHidden");
            this._checkBoxHidden.Name = "_checkBoxHidden";
            this._checkBoxHidden.UseVisualStyleBackColor = true;
            // 
            // _checkBoxAutoreset
            // 
            resources.ApplyResources(this._checkBoxAutoreset, "_checkBoxAutoreset");
            this._checkBoxAutoreset.Name = "_checkBoxAutoreset";
            this._checkBoxAutoreset.UseVisualStyleBackColor = true;
            // 
            // SignalControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._checkBoxAutoreset);
            this.Controls.Add(this._checkBoxReadonly);
            this.Controls.Add(this._checkBoxHidden);
            this.Controls.Add(this.panelMinMax);
            this.Controls.Add(this.textBoxDescription);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.textBoxValue);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.panelIndex);
            this.Controls.Add(this.numericNumSignals);
            this.Controls.Add(this.labelNum);
            this.Controls.Add(this.comboSignalType);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBaseName);
            this.Controls.Add(this.label1);
            this.MaximumSize = new System.Drawing.Size(430, 200);
            this.Name = "SignalControl";
            ((System.ComponentModel.ISupportInitialize)(this.numericStep)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericStartIndex)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericNumSignals)).EndInit();
            this.panelIndex.ResumeLayout(false);
            this.panelIndex.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.panelMinMax.ResumeLayout(false);
            this.panelMinMax.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMinValue)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        private System.Windows.Forms.NumericUpDown numericStep;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown numericStartIndex;
        private System.Windows.Forms.Label label5;
        /// <summary>
        /// Designer range is 1 to 1024 signals per batch.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericNumSignals;
        private System.Windows.Forms.Label labelNum;
        private System.Windows.Forms.ComboBox comboSignalType;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBaseName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panelIndex;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxValue;
        /// <summary>
        /// Shows name and value errors next to textBaseName and textBoxValue; ValidateInput clears
        /// it at the start of every pass.
        /// </summary>
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.TextBox textBoxDescription;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.Panel panelMinMax;
        private System.Windows.Forms.Label label8;
        /// <summary>
        /// Both range controls allow ±2147483647 with two decimal places, and Apply converts them
        /// to double.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numMaxValue;
        private System.Windows.Forms.NumericUpDown numMinValue;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.CheckBox _checkBoxReadonly;
        private System.Windows.Forms.CheckBox _checkBoxHidden;
        private System.Windows.Forms.CheckBox _checkBoxAutoreset;
    }
}
