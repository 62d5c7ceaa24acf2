/*
 * Edits one I/O signal connection of a parent object. The object combos list signal owners, plus
 * the station's controllers when the parent is a station. Choosing a source object lists its
 * signals by direction, and the source signal's type decides which target signals are offered.
 * Each combo change reruns ValidateInput, which sets CanApply. Apply replaces the edited
 * connection at its old position in Connections and updates it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio;
using ABBInternal.GUISupport;

namespace RobotStudio.UI.SmartComponents
{
    internal partial class ConnectionControl : ItemControlBase
    {
        /// <summary>
        /// Connection being edited, or null for a new one. Apply swaps it for the newly built
        /// connection.
        /// </summary>
        private IOConnection _connection;

        public ConnectionControl(ProjectObject parent, IOConnection connection) : base(parent)
        {
            InitializeComponent();

            _connection = connection;

            UpdateObjectCombo(_comboSourceObj, true, typeof(IHasIOSignals));
            UpdateObjectCombo(_comboTargetObj, true, typeof(IHasIOSignals));

            // Controllers are appended after the candidates listed above. When that list has any
            // entries, index 0 selected below comes from it.
            if (Parent is Station station)
            {
                _comboSourceObj.Items.AddRange(station.Irc5Controllers.ToArray());
                _comboTargetObj.Items.AddRange(station.Irc5Controllers.ToArray());
            }

            if (connection == null)
            {
                if (_comboSourceObj.Items.Count > 0)
                    _comboSourceObj.SelectedIndex = 0;

                if (_comboTargetObj.Items.Count > 0)
                    _comboTargetObj.SelectedIndex = 0;
            }
            else
            {
                // Objects are set before signal names because selecting an object fires its
                // handler, which fills the signal list that these names are matched against.
                if (connection.SourceObject != null)
                {
                    if (!_comboSourceObj.Items.Contains(connection.SourceObject))
                        _comboSourceObj.Items.Add(connection.SourceObject);
                    _comboSourceObj.SelectedItem = connection.SourceObject;
                }

                if (connection.TargetObject != null)
                {
                    if (!_comboTargetObj.Items.Contains(connection.TargetObject))
                        _comboTargetObj.Items.Add(connection.TargetObject);
                    _comboTargetObj.SelectedItem = connection.TargetObject;
                }

                _comboSourceSignal.Text = connection.SourceSignal;
                _comboTargetSignal.Text = connection.TargetSignal;

                checkAllowCycle.Checked = connection.AllowCycle;
            }

            // Called directly so that CanApply reflects the loaded state even when no selection
            // event ran, for example with empty candidate lists.
            ValidateInput();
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

        private void _comboSourceObj_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<IOSignalType> filter = new List<IOSignalType>();
            // The parent's own inputs feed its children, while any other object drives a
            // connection through its outputs. So the source list shows input types for the parent
            // and output types otherwise.
            if (SelectedSource == Parent)
            {
                filter.Add(IOSignalType.DigitalInput);
                filter.Add(IOSignalType.AnalogInput);
                filter.Add(IOSignalType.DigitalGroupInput);
            }
            else
            {
                filter.Add(IOSignalType.DigitalOutput);
                filter.Add(IOSignalType.AnalogOutput);
                filter.Add(IOSignalType.DigitalGroupOutput);
            }

            UpdateSignalCombo(_comboSourceSignal, SelectedSource, filter);

            ValidateInput();
        }

        private void _comboTargetObj_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateTargetCombo();

            ValidateInput();
        }

        private void _comboSourceSignal_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateTargetCombo();

            ValidateInput();
        }

        private void _comboTargetSignal_SelectedIndexChanged(object sender, EventArgs e)
        {
            ValidateInput();
        }

        private void UpdateTargetCombo()
        {
            // The current target signal is remembered so that the selection survives the list
            // being rebuilt, provided the name is still offered.
            string targetSignal = _comboTargetSignal.SelectedItem as string;
            IOSignalType? sourceType = Helpers.GetSignalType(SelectedSource, _comboSourceSignal.Text);
            // With no resolvable source signal type, the target list is left as it was.
            if (!sourceType.HasValue)
                return;

            List<IOSignalType> filter = new List<IOSignalType>();
            // Across the parent boundary a signal passes through unchanged, so the target must
            // have the same type: a parent DigitalInput to a child gives a DigitalInput target.
            // Between two children, or from the parent to itself, an output drives an input and
            // vice versa: a child DigitalOutput gives a DigitalInput target, and a parent
            // DigitalInput to the parent gives a DigitalOutput target.
            if ((SelectedSource == Parent || SelectedTarget == Parent) && SelectedSource != SelectedTarget)
            {
                filter.Add(sourceType.Value);
            }
            else
            {
                if (sourceType.Value == IOSignalType.DigitalInput)
                    filter.Add(IOSignalType.DigitalOutput);
                else if (sourceType.Value == IOSignalType.DigitalOutput)
                    filter.Add(IOSignalType.DigitalInput);
                else if (sourceType.Value == IOSignalType.DigitalGroupInput)
                    filter.Add(IOSignalType.DigitalGroupOutput);
                else if (sourceType.Value == IOSignalType.DigitalGroupOutput)
                    filter.Add(IOSignalType.DigitalGroupInput);
                else if (sourceType.Value == IOSignalType.AnalogInput)
                    filter.Add(IOSignalType.AnalogOutput);
                else if (sourceType.Value == IOSignalType.AnalogOutput)
                    filter.Add(IOSignalType.AnalogInput);
            }

            UpdateSignalCombo(_comboTargetSignal, SelectedTarget, filter);
            if (targetSignal != null && _comboTargetSignal.Items.Contains(targetSignal))
                _comboTargetSignal.SelectedItem = targetSignal;
        }

        private void ValidateInput()
        {
            errorProvider1.Clear();

            // Starts valid and is cleared when either signal type cannot be resolved, or when a
            // logic gate target rejects the chosen signal.
            bool ok = true;

            IOSignalType? sourceType = Helpers.GetSignalType(SelectedSource, _comboSourceSignal.Text);
            IOSignalType? targetType = Helpers.GetSignalType(SelectedTarget, _comboTargetSignal.Text);
            if (!sourceType.HasValue || !targetType.HasValue)
                ok = false;

            // For a target that Helpers.IsLogicGate accepts, the signal must exist in its
            // IOSignals and be UI-visible. A hidden signal blocks Apply and shows a warning naming
            // the signal and the component's Operator property value.
            if (ok && Helpers.IsLogicGate(SelectedTarget))
            {
                IOSignal targetSignal = ((IHasIOSignals)SelectedTarget).IOSignals[_comboTargetSignal.Text];
                if (targetSignal == null)
                    ok = false;
                else if (!targetSignal.UIVisible)
                {
                    ok = false;
                    errorProvider1.SetError(_comboTargetSignal, string.Format(Resources.CantConnect, targetSignal.Name, ((SmartComponent)SelectedTarget).Properties["Operator"].Value));
                }
            }

            CanApply = ok;
        }

        public override bool Apply()
        {
            if (HasConnections == null)
                return true;

            // An edited connection is put back where it was, so Connections keeps its order; a new
            // one goes at the end.
            int index = HasConnections.Connections.Count;
            if (_connection != null)
            {
                // IndexOf runs before Remove, because after removal the edited connection no
                // longer has a position to look up.
                index = HasConnections.Connections.IndexOf(_connection);
                HasConnections.Connections.Remove(_connection);
            }

            _connection = new IOConnection(SelectedSource, _comboSourceSignal.Text, SelectedTarget, _comboTargetSignal.Text, checkAllowCycle.Checked);
            HasConnections.Connections.Insert(index, _connection);
            _connection.Update();
            return true;
        }
    }
}
