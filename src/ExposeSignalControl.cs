/*
 * Offers a wizard page that exposes a signal of another object as a new signal on the parent
 * SmartComponent and links the two. The constructor fills the object combo with objects that have
 * I/O signals and selects the first, which loads the signal combo. Choosing a signal proposes its
 * name as the new name until the user types one. Every change reruns ValidateInput, which sets
 * CanApply. Apply copies the chosen signal's settings into a new signal on the SmartComponent and
 * adds a connection whose argument order depends on whether the signal is an input or an output.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Threading;

using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;

using ABBInternal.GUISupport;
using ABBInternal.GUISupport.IntelliText;
using System.ComponentModel;
using System.Windows.Forms;

namespace RobotStudio.UI.SmartComponents
{
    [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId="Expose")]// This control is about the SmartComponent Methods exposing signals thus the name.
    internal class ExposeSignalControl : ItemControlBase
    {
        #region Constructor

        public ExposeSignalControl(ProjectObject parent)
            : base(parent)
        {
            // This call is required by the Windows Forms Designer.
            InitializeComponent();

            // Update the object combo.
            UpdateObjectCombo(_comboSourceObj, false, 
                typeof(IHasIOSignals)); //allowed types

            if (_comboSourceObj.Items.Count > 0)
            {
                // Selecting the first item raises SelectedIndexChanged, which loads that object's
                // signals and validates. With no candidates nothing is selected, so the signal
                // combo stays empty.
                _comboSourceObj.SelectedIndex = 0;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Applies the wizard settings, i.e. creates a new signal on the SmartComponent and adds a connection.
        /// </summary>
        public override bool Apply()
        {
            string signalName = _comboSourceSignal.Text; // name of signal on the child
            String signalAlias = _textBoxName.Text.Trim(); // name of signal on the SmartComponent

            // Create the new signal.
            IOSignal sourceSignal = SelectedSource.IOSignals[signalName];
            // The new signal takes the alias and the source's type, then copies its flags, range
            // and current value, so the exposed signal starts out matching the child's.
            IOSignal signal = new IOSignal(signalAlias, sourceSignal.SignalType); 
            signal.AutoReset = sourceSignal.AutoReset;
            signal.MinValue = sourceSignal.MinValue;
            signal.MaxValue = sourceSignal.MaxValue;
            signal.ReadOnly = sourceSignal.ReadOnly;
            signal.UIVisible = sourceSignal.UIVisible;
            signal.TrySetValue(sourceSignal.Value);

            // Add the signal to SmartComponent.
            HasSignals.IOSignals.Add(signal);

            // Add child signal to SmartComponent.
            IOConnection conn = null;
            // Inputs pass Parent and the alias as the first endpoint and the child's signal as the
            // second; outputs swap the two pairs.
            switch (sourceSignal.SignalType)
            {
                case IOSignalType.DigitalInput:
                case IOSignalType.AnalogInput:
                case IOSignalType.DigitalGroupInput:
                    conn = new IOConnection(Parent, // to Parent (this SmartComponent)
                                            signalAlias, // name of signal on this SmartComponent
                                            SelectedSource as ProjectObject, // from (some child of this SmartComponent)
                                            signalName); // name of signal on Child
                    break;
                case IOSignalType.DigitalOutput:
                case IOSignalType.AnalogOutput:
                case IOSignalType.DigitalGroupOutput:
                    conn = new IOConnection(SelectedSource as ProjectObject, // from (some child of this SmartComponent)
                                            signalName,  // name of signal on Child
                                            Parent, // to Parent (this SmartComponent)
                                            signalAlias); // name of signal on this SmartComponent)
                    break;
            }

            // Add and update the new connection.
            HasConnections.Connections.Add(conn);
            conn.Update();

            return true;
        }

        #endregion

        /// <summary>
        /// Null when nothing is selected or the selected item has no I/O signals; ValidateInput
        /// tests this before allowing Apply.
        /// </summary>
        private IHasIOSignals SelectedSource
        {
            get
            {
                return _comboSourceObj.SelectedItem as IHasIOSignals;
            }
        }

        /// <summary>
        /// False while the name box only mirrors the chosen signal; once the user types, picking
        /// another signal no longer overwrites the name.
        /// </summary>
        private bool _userEditedId;

        private void _comboSourceObj_SelectedIndexChanged(object sender, EventArgs e)
        {
            //Update signals list for currently selected source
            UpdateSignalCombo(_comboSourceSignal, SelectedSource, null);

            ValidateInput();
        }

        private void _comboSourceSignal_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_userEditedId)
            {
                _textBoxName.Text = _comboSourceSignal.Text;
                // Assigning Text above raises TextChanged when the text differs, and that handler
                // sets the flag to true. Resetting it here keeps the name following the signal
                // until the user edits it.
                _userEditedId = false;//becomes true when user edit the id
            }

            ValidateInput();
        }

        private void _textBoxName_TextChanged(object sender, EventArgs e)
        {
            _userEditedId = true; // this is set to false when selecting another signal combo item

            ValidateInput();
        }

        /// <summary>
        /// Recomputes CanApply from scratch on each call. The name is tested in order: an empty
        /// name fails with no marker, a name already used by a signal on the SmartComponent is
        /// flagged SignalExists, and an invalid identifier is flagged InvalidName. For example, an
        /// alias equal to an existing signal fails at the second test and never reaches the third.
        /// </summary>
        private void ValidateInput()
        {
            errorProvider1.Clear();

            bool canApply = true;

            string name = _textBoxName.Text.Trim();

            if (string.IsNullOrEmpty(name))
            {
                canApply = false;
            }
            else if (HasSignals.IOSignals.Contains(name))
            {
                errorProvider1.SetError(_textBoxName, Resources.SignalExists);
                canApply = false;
            }
            else if (!Helpers.IsValidIdentifier(name))
            {
                errorProvider1.SetError(_textBoxName, Resources.InvalidName);
                canApply = false;
            }
            // Apply reads the chosen signal of the chosen child.
            if (SelectedSource == null || SelectedSource.IOSignals[_comboSourceSignal.Text] == null)
                canApply = false;

            CanApply = canApply;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the labels, combos, name box and error provider, lays them out from resources
        /// and wires the three change handlers that drive validation.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExposeSignalControl));
            this._textBoxName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this._comboSourceSignal = new System.Windows.Forms.ComboBox();
            this._labelProperty = new System.Windows.Forms.Label();
            this._comboSourceObj = new System.Windows.Forms.ComboBox();
            this._labelObject = new System.Windows.Forms.Label();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // _textBoxName
            // 
            resources.ApplyResources(this._textBoxName, "_textBoxName");
            this._textBoxName.Name = "_textBoxName";
            this._textBoxName.TextChanged += new System.EventHandler(this._textBoxName_TextChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // _comboSourceSignal
            // 
            this._comboSourceSignal.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboSourceSignal.FormattingEnabled = true;
            resources.ApplyResources(this._comboSourceSignal, "_comboSourceSignal");
            this._comboSourceSignal.Name = "_comboSourceSignal";
            this._comboSourceSignal.SelectedIndexChanged += new System.EventHandler(this._comboSourceSignal_SelectedIndexChanged);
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
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // ExposeSignalControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._textBoxName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this._comboSourceSignal);
            this.Controls.Add(this._labelProperty);
            this.Controls.Add(this._comboSourceObj);
            this.Controls.Add(this._labelObject);
            this.MaximumSize = new System.Drawing.Size(358, 92);
            this.Name = "ExposeSignalControl";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private IContainer components;
        private TextBox _textBoxName;
        private Label label3;
        private ComboBox _comboSourceSignal;
        private Label _labelProperty;
        private ComboBox _comboSourceObj;
        private Label _labelObject;
        private ErrorProvider errorProvider1;
    }
}
