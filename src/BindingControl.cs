/*
 * Edits one property binding of a parent object. Two object combos are filled with candidates;
 * picking a source object lists its properties, and the source property's type narrows which
 * target properties are offered. Every combo change reruns ValidateInput, which sets CanApply.
 * Apply swaps the edited binding for a new one in the parent's Bindings collection and updates it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio;
using ABBInternal.GUISupport;

namespace RobotStudio.UI.SmartComponents
{
    internal partial class BindingControl : ItemControlBase
    {
        /// <summary>
        /// Binding being edited, or null for a new one. Apply replaces it with the binding it
        /// creates, so a second Apply removes that one rather than adding a duplicate.
        /// </summary>
        private PropertyBinding _binding;

        public BindingControl(ProjectObject parent, PropertyBinding binding) : base(parent)
        {
            InitializeComponent();

            _binding = binding;

            UpdateObjectCombo(_comboSourceObj, true, typeof(IHasDynamicProperties), typeof(GraphicComponent));
            UpdateObjectCombo(_comboTargetObj, true, typeof(IHasDynamicProperties), typeof(GraphicComponent));

            // With no binding, the first candidate of each list is selected. This fires the object
            // handlers, which fill the property combos.
            if (binding == null)
            {
                if (_comboSourceObj.Items.Count > 0)
                    _comboSourceObj.SelectedIndex = 0;

                if (_comboTargetObj.Items.Count > 0)
                    _comboTargetObj.SelectedIndex = 0;
            }
            else
            {
                if (binding.SourceObject != null)
                {
                    // An object from the binding that is not among the listed candidates is added,
                    // so it can still be shown as selected.
                    if (!_comboSourceObj.Items.Contains(binding.SourceObject))
                        _comboSourceObj.Items.Add(binding.SourceObject);
                    _comboSourceObj.SelectedItem = binding.SourceObject;
                }

                if (binding.TargetObject != null)
                {
                    if (!_comboTargetObj.Items.Contains(binding.TargetObject))
                        _comboTargetObj.Items.Add(binding.TargetObject);
                    _comboTargetObj.SelectedItem = binding.TargetObject;
                }

                // Objects are selected first because that fires their handlers, which fill the
                // property lists that these names are matched against.
                _comboSourceProp.Text = binding.SourceProperty;
                _comboTargetProp.Text = binding.TargetProperty;
                
                checkAllowCycle.Checked = binding.AllowCycle;
            }

            errorProvider1.Icon = System.Drawing.Icon.FromHandle(Images.Warning.GetHicon());
        }

        private ProjectObject SelectedSource
        {
            get
            {
                return _comboSourceObj.SelectedItem as ProjectObject;
            }
        }

        private ProjectObject SelectedTarget
        {
            get
            {
                return _comboTargetObj.SelectedItem as ProjectObject;
            }
        }

        private void UpdateTargetProps()
        {
            List<Type> filter = new List<Type>();
            // The source property's type is the filter key. With no resolvable source type, the
            // filter stays empty and that empty list is passed on.
            Type sourceType = Helpers.GetPropertyType(SelectedSource, _comboSourceProp.Text);
            if (sourceType != null)
            {
                foreach (Type type in DynamicProperty.GetValidTypes())
                {
                    // A target type is offered when the source value either assigns to it directly
                    // or possibly does. These are the same two tests that ValidateInput applies.
                    if (Helpers.IsAssignable(sourceType, type) || Helpers.MaybeAssignable(sourceType, type, out _))
                        filter.Add(type);
                }
            }

            UpdatePropertyCombo(_comboTargetProp, SelectedTarget, true, filter);
        }

        private void _comboTargetObj_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateTargetProps();

            ValidateInput();
        }

        private void _comboSourceObj_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdatePropertyCombo(_comboSourceProp, SelectedSource, false, null);

            ValidateInput();
        }

        private void _comboSourceProp_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateTargetProps();

            ValidateInput();
        }

        private void _comboTargetProp_SelectedIndexChanged(object sender, EventArgs e)
        {
            ValidateInput();
        }

        private void ValidateInput()
        {
            Type source = Helpers.GetPropertyType(SelectedSource, _comboSourceProp.Text);
            Type target = Helpers.GetPropertyType(SelectedTarget, _comboTargetProp.Text);

            errorProvider1.Clear();

            bool ok = false;

            if (source != null && target != null)
            {
                // Binding a property to itself is refused. The same object with the same property
                // name fails, while the same object with two different property names passes.
                if ((SelectedSource != SelectedTarget || (_comboSourceProp.Text != _comboTargetProp.Text)))
                {
                    if (Helpers.IsAssignable(source, target))
                    {
                        ok = true;
                    }
                    else if (Helpers.MaybeAssignable(source, target, out string warning))
                    {
                        ok = true;
                        errorProvider1.SetError(_comboTargetProp, warning);
                    }
                }
            }

            CanApply = ok;
        }

        public override bool Apply()
        {
            if (HasBindings == null)
                return true;

            if (_binding != null)
                HasBindings.Bindings.Remove(_binding);

            // The edited binding is removed and a fresh one is added, so an edited binding does
            // not keep its old position in Bindings.
            _binding = new PropertyBinding(SelectedSource, _comboSourceProp.Text, SelectedTarget, _comboTargetProp.Text, checkAllowCycle.Checked);
            HasBindings.Bindings.Add(_binding);
            _binding.Update();
            return true;
        }
    }
}
