/*
 * Lets the user drive a numeric property of one object from a math expression over numeric
 * properties of the parent and its child components, through a hidden Expression SmartComponent.
 * The constructor offers operators and numeric properties as completions and fills the target
 * combos. When editing, it rebuilds the readable expression from the existing bindings. Typing
 * runs a light check at once, and a full parse runs after one idle second, on leaving the box, or
 * when the target changes; each check sets CanApply. Apply rewrites each name such as Box.Width
 * into Box_Width, stores the text in the Expression property, binds each source property in and
 * binds Result out to the target.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;

using ABBInternal.GUISupport;
using System.Windows.Forms;
using ABBInternal.GUISupport.IntelliText;

namespace RobotStudio.UI.SmartComponents
{
    internal class ExpressionBindingControl : ItemControlBase
    {
        #region Fields and Properties

        /// <summary>
        /// The Expression component this wizard writes to; taken from the binding when editing,
        /// otherwise null until Apply loads a new one.
        /// </summary>
        private SmartComponent _expression;

        /// <summary>
        /// Value types accepted for source and target properties; AddMembers and the target
        /// property combo both filter by it.
        /// </summary>
        private List<Type> _allowedTypes = new List<Type>();

        /// <summary>
        /// Null when nothing is selected; compared against completion tags to reject binding a
        /// property to itself.
        /// </summary>
        private ProjectObject SelectedTarget
        {
            get
            {
                return _comboTargetObj.SelectedItem as ProjectObject;
            }
        }

        #endregion

        #region Constructor

        public ExpressionBindingControl(ProjectObject parent, PropertyBinding binding)
            : base(parent)
        {
            // This call is required by the Windows Forms Designer.
            InitializeComponent();

            _allowedTypes.Add(typeof(double));
            _allowedTypes.Add(typeof(float));
            _allowedTypes.Add(typeof(int));
            _allowedTypes.Add(typeof(short));

            // Configure the IntelliText box.
            foreach (string str in MathExpression.GetAllowedOperators())
                if (str.Length > 1) // All operators except '+' and '-'
                    _intelliTextBox.IntelliText.RootItem.Add(str, false, null);

            // Add properties for this SmartComponent.
            AddMembers(Parent, _intelliTextBox.IntelliText.RootItem);
            // Each child component gets its own completion branch, named after it and tagged with
            // it. The branch is added only when the child has at least one numeric property.
            foreach (GraphicComponent gc in HasGraphicComponents.GraphicComponents)
            {
                ABBInternal.GUISupport.IntelliText.TreeItem item = new ABBInternal.GUISupport.IntelliText.TreeItem(((ProjectObject)gc).Name, true, gc);
                if (AddMembers(gc, item))
                    _intelliTextBox.IntelliText.RootItem.Add(item);
            }

            // Update the object combo.
            UpdateObjectCombo(_comboTargetObj, true, 
                typeof(IHasDynamicProperties), // Allowed types
                typeof(GraphicComponent));              // Allowed types

            // Do some special stuff if we're editing an existing wizard.
            if (binding == null)
            {
                // A new binding starts on the first target; editing instead restores the old
                // target, property and expression below.
                if (_comboTargetObj.Items.Count > 0)
                    _comboTargetObj.SelectedIndex = 0;
            }
            else
            {
                // Do we have a target object? (It should always be set)
                if (binding.TargetObject != null)
                {
                    // If it is not in the combobox, add it.
                    if (!_comboTargetObj.Items.Contains(binding.TargetObject))
                        _comboTargetObj.Items.Add(binding.TargetObject);

                    // Set target object.
                    _comboTargetObj.SelectedItem = binding.TargetObject;
                }

                // Update the TargetProperty combobox.
                _comboTargetProp.Text = binding.TargetProperty;

                // Set source object.
                _expression = (SmartComponent)binding.SourceObject;

                // Set IntelliText.
                string expr = _expression.Properties["Expression"].Value as string;
                // Set SourcePropertyN for those properties with explicit bindings.
                foreach (PropertyBinding pb in HasBindings.Bindings)
                {
                    // Only bindings into the expression component matter. Each one replaces its
                    // target identifier with the readable name. A binding from child Box's Width
                    // into property Box_Width turns Box_Width back into Box.Width, while one from
                    // the parent's Width into Width leaves Width as it is.
                    if (pb.SourceObject != null && pb.TargetObject == _expression)
                    {
                        string replacement = pb.SourceObject == parent ? pb.SourceProperty : string.Concat(pb.SourceObject.Name, '.', pb.SourceProperty);
                        expr = Helpers.ReplaceIdentifier(expr, pb.TargetProperty, replacement);
                    }
                }

                _intelliTextBox.Text = expr;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds each property of obj whose value type is allowed as a child of the given tree item,
        /// tagged with obj so the owning object can be found later. Returns whether anything was
        /// added, which is false for an object without dynamic properties.
        /// </summary>
        private bool AddMembers(ProjectObject obj, ABBInternal.GUISupport.IntelliText.TreeItem parent)
        {
            bool added = false;

            IHasDynamicProperties hasProps = obj as IHasDynamicProperties;
            if (hasProps != null)
            {
                foreach (DynamicProperty prop in hasProps.Properties)
                {
                    if (_allowedTypes.Contains(prop.ValueType))
                    {
                        parent.Add(prop.Name, true, hasProps);
                        added = true;
                    }
                }
            }

            return added;
        }

        /// <summary>
        /// Gets the distinct identifiers in the expression text that are neither operators nor numbers.
        /// </summary>
        /// <returns></returns>
        private List<string> GetSourceProperties()
        {
            List<string> sources = new List<string>();

            // The dot is not a separator, so a dotted name such as Box.Width stays one token. For
            // "Box.Width * 2 + Height - Height" the tokens are Box.Width, 2, Height and Height; 2
            // parses as a number and the repeated Height is dropped, giving Box.Width and Height.
            char[] validSeparators = " \t+-*/%^()".ToCharArray();
            string[] tokens = _intelliTextBox.Text.Split(validSeparators, StringSplitOptions.RemoveEmptyEntries);

            foreach (string s in tokens)
            {
                double val;
                if (!sources.Contains(s) && !IsMathOperator(s) && !double.TryParse(s, out val))
                    sources.Add(s);
            }

            return sources;
        }

        /// <summary>
        /// Validates the expression while typing and restarts the timer for the full validation.
        /// </summary>
        private void _intelliTextBox_TextChanged(object sender, EventArgs e)
        {
            // The partial check keeps the error marker current while typing. Stopping and then
            // starting the timer restarts its one-second wait, so the full check runs only after a
            // pause.
            ValidateInput(false);

            // Postpone SourceN detection until typing has stopped
            timer1.Stop();
            timer1.Start();
        }

        private void _intelliTextBox_Leave(object sender, EventArgs e)
        {
            // Stopping the timer first keeps a pending tick from repeating the full check just
            // done here.
            timer1.Stop();
            ValidateInput(true);
        }

        /// <summary>
        /// Updates the wizard's CanApply property based on current selections.
        /// </summary>
        private void _comboTargetObj_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Refills the property combo with the target's numeric properties before validating,
            // since the self-binding test depends on both selections.
            UpdatePropertyCombo(_comboTargetProp, SelectedTarget, true, _allowedTypes);
            ValidateInput(true);
        }

        private void _comboTargetProp_TextChanged(object sender, EventArgs e)
        {
            ValidateInput(true);
        }

        /// <summary>
        /// Matching ignores case, so an operator written in another case is still not taken for a
        /// property name.
        /// </summary>
        private bool IsMathOperator(string str)
        {
            foreach (string oper in MathExpression.GetAllowedOperators())
                if (string.Compare(str, oper, true) == 0)
                    return true;

            return false;
        }

        /// <summary>
        /// With fullCheck false, names only need to be a prefix of a known member, so partly typed
        /// names are not flagged. With fullCheck true, the expression is parsed, names must match
        /// exactly, and binding the target to itself is rejected.
        /// </summary>
        private void ValidateInput(bool fullCheck)
        {
            errorProvider1.Clear();

            bool canApply = true;

            // An empty target property or expression fails with no error marker.
            if (string.IsNullOrEmpty(_comboTargetProp.Text))
                canApply = false;

            if (string.IsNullOrEmpty(_intelliTextBox.Text))
                canApply = false;

            // Check if a valid expression only on tab-out
            if (canApply && fullCheck)
            {
                // Dotted names are rewritten to the same underscore identifiers that Apply stores,
                // so the parser checks the expression in the form it will be saved.
                string expressionTemp = _intelliTextBox.Text;

                foreach (string prop in GetSourceProperties())
                {
                    // Since SourceN has not yet been added we can not ReplaceComponentIdentifier()
                    // target object yet.
                    expressionTemp = Helpers.ReplaceIdentifier(expressionTemp, prop, prop.Replace('.', '_'));
                }

                MathExpression expr = new MathExpression(expressionTemp);
                if (!expr.IsValid)
                {
                    canApply = false;
                    errorProvider1.SetError(_intelliTextBox, Resources.InvalidExpression);
                }
            }

            if (canApply)
            {
                foreach (string prop in GetSourceProperties())
                {
                    ABBInternal.GUISupport.IntelliText.TreeItem item = _intelliTextBox.IntelliText.FindExact(prop);
                    // A name is flagged PropertyNotFound when the full check finds no exact
                    // completion, or the partial check finds none it could still grow into.
                    if ((fullCheck && item == null) || (!fullCheck && _intelliTextBox.IntelliText.FindMatches(prop).Count == 0))
                    {
                        canApply = false;
                        errorProvider1.SetError(_intelliTextBox, string.Format(Resources.PropertyNotFound, prop));
                    }
                    // We don't allow binding a property to itself, that would cause a circular reference.
                    if (fullCheck && item != null && item.Tag == SelectedTarget && item.Name == _comboTargetProp.Text)
                    {
                        canApply = false;
                        errorProvider1.SetError(_comboTargetProp, Resources.NotAllowed);
                    }
                }
            }

            CanApply = canApply;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Applies the wizard settings, i.e. adds the settings to this SmartComponent and does updates where necessary.
        /// </summary>
        public override bool Apply()
        {
            // A first Apply loads a fresh Expression component from the library, hides it, makes
            // its Expression property read-only and adds it as a child. When editing, the old
            // bindings into it are removed first, so only the new ones remain.
            if (_expression == null)
            {
                string path = Path.Combine(AppConfiguration.ABBLibraryDirectory, @"Components\Expression.rslib");
                _expression = GraphicComponentLibrary.Load(path, true).RootComponent.CopyInstance() as SmartComponent;
                _expression.UIVisible = false;
                _expression.Properties["Expression"].ReadOnly = true;
                HasGraphicComponents.GraphicComponents.Add(_expression);
            }
            else
                Helpers.RemoveExpressionBindings(HasBindings, _expression); // Otherwise clear old expression first

            string newExpression = _intelliTextBox.Text.Trim();
            // Maps each name as typed to its underscore form. GetSourceProperties yields distinct
            // names, so Add never meets a repeated key.
            Dictionary<string, string> sourceNames = new Dictionary<string, string>();

            // Now properties can be replaced with SourceNs
            foreach (string property in GetSourceProperties())
            {
                string sourceName = property.Replace('.', '_');
                newExpression = Helpers.ReplaceIdentifier(newExpression, property, sourceName);
                sourceNames.Add(property, sourceName);
            }

            // Set the expression property.
            _expression.Properties["Expression"].Value = newExpression;

            // Add the source bindings.
            foreach (KeyValuePair<string, string> source in sourceNames)
            {
                // FindExact returns the completion for the typed name. Its tag is the owning
                // object and its name is the source property, bound to the expression property
                // named by the underscore form.
                ABBInternal.GUISupport.IntelliText.TreeItem item = _intelliTextBox.IntelliText.FindExact(source.Key);
                PropertyBinding pb = new PropertyBinding((ProjectObject)item.Tag, item.Name, _expression, source.Value);
                HasBindings.Bindings.Add(pb);
                pb.Update();
            }

            // Add the target binding.
            PropertyBinding resultBinding = new PropertyBinding(_expression, "Result", SelectedTarget, _comboTargetProp.Text);
            HasBindings.Bindings.Add(resultBinding);
            resultBinding.Update();

            return true;
        }

        #endregion

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Stopping makes the tick fire once, so each pause in typing triggers a single full
            // check.
            timer1.Stop();
            ValidateInput(true);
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
        /// Creates the controls, sets the one-second timer interval used for delayed validation and
        /// wires the text, selection and leave handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExpressionBindingControl));
            this._comboTargetProp = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this._comboTargetObj = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this._intelliTextBox = new ABBInternal.GUISupport.IntelliTextBox();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // _comboTargetProp
            // 
            this._comboTargetProp.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboTargetProp.FormattingEnabled = true;
            resources.ApplyResources(this._comboTargetProp, "_comboTargetProp");
            this._comboTargetProp.Name = "_comboTargetProp";
            this._comboTargetProp.TextChanged += new System.EventHandler(this._comboTargetProp_TextChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // _comboTargetObj
            // 
            this._comboTargetObj.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboTargetObj.FormattingEnabled = true;
            resources.ApplyResources(this._comboTargetObj, "_comboTargetObj");
            this._comboTargetObj.Name = "_comboTargetObj";
            this._comboTargetObj.SelectedIndexChanged += new System.EventHandler(this._comboTargetObj_SelectedIndexChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _intelliTextBox
            // 
            resources.ApplyResources(this._intelliTextBox, "_intelliTextBox");
            this._intelliTextBox.Name = "_intelliTextBox";
            this._intelliTextBox.TextChanged += new System.EventHandler(this._intelliTextBox_TextChanged);
            this._intelliTextBox.Leave += new System.EventHandler(this._intelliTextBox_Leave);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // ExpressionBindingControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._intelliTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this._comboTargetProp);
            this.Controls.Add(this.label4);
            this.Controls.Add(this._comboTargetObj);
            this.Controls.Add(this.label3);
            this.MaximumSize = new System.Drawing.Size(500, 100);
            this.Name = "ExpressionBindingControl";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox _comboTargetProp;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox _comboTargetObj;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private ABBInternal.GUISupport.IntelliTextBox _intelliTextBox;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.Timer timer1;
    }
}
