/*
 * Panel with one combo for a signal owner and one for its signal, built in code and sized to fit
 * them. Choosing an owner rebuilds the signal list with a single digital direction, picked from
 * the panel's role and from whether the owner is the parent. Any owner or signal change raises the
 * shared static SignalTypeChanged, so listeners can reread GetSignalType. GetData and Equals both
 * report the currently selected pair.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.UI;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace RobotStudio.UI.SmartComponents
{
    class SignalPanel : BasePanel
    {
        ComboBox cboSource;
        ComboBox cboSignal;
        ProjectObject _parent;
        /// <summary>
        /// True when the panel picks the source end of a link and false for the target end. It
        /// flips which digital direction is listed.
        /// </summary>
        internal bool _source;

        internal SignalPanel(ProjectObject parent, bool source, ProjectObject selected, string signal)
        {
            _parent = parent;
            _source = source;

            cboSource = new ComboBox();
            cboSource.DropDownStyle = ComboBoxStyle.DropDownList;
            cboSource.Location = new Point(3, 3);
            this.Controls.Add(cboSource);
            cboSource.SelectedIndexChanged += new EventHandler(cboSource_SelectedIndexChanged);

            cboSignal = new ComboBox();
            cboSignal.DropDownStyle = ComboBoxStyle.DropDownList;
            // Stacked under the owner combo with a 3-pixel gap, which relies on cboSource already
            // having its location set.
            cboSignal.Location = new Point(3, cboSource.Bottom + 3);
            this.Controls.Add(cboSignal);
            cboSignal.SelectedIndexChanged += new EventHandler(cboSignal_SelectedIndexChanged);

            ItemControlBase.UpdateObjectCombo(cboSource, parent, true, typeof(IHasIOSignals));

            if (parent is Station)
                cboSource.Items.AddRange(((Station)parent).Irc5Controllers.ToArray());

            // Selecting the given owner fires cboSource_SelectedIndexChanged, which fills the
            // signal list first. The signal is then added if that filter left it out, so a stored
            // pair can still be shown.
            if (selected != null)
            {
                if (!cboSource.Items.Contains(selected))
                    cboSource.Items.Add(selected);
                cboSource.SelectedItem = selected;
                if (!cboSignal.Items.Contains(signal))
                    cboSignal.Items.Add(signal);
                cboSignal.SelectedItem = signal;
            }
            else if (cboSource.Items.Count > 0)
                cboSource.SelectedIndex = 0;

            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BorderStyle = BorderStyle.FixedSingle;
        }

        private void cboSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<IOSignalType> filter = new List<IOSignalType>();
            ProjectObject source = cboSource.SelectedItem as ProjectObject;
            // For the source end, the parent offers its digital inputs and other owners offer
            // their digital outputs; for the target end this is reversed. Only digital signals are
            // listed here, unlike in ConnectionControl.
            if (_source)
            {
                if (source == _parent)
                    filter.Add(IOSignalType.DigitalInput);
                else
                    filter.Add(IOSignalType.DigitalOutput);
            }
            else
            {
                if (source == _parent)
                    filter.Add(IOSignalType.DigitalOutput);
                else
                    filter.Add(IOSignalType.DigitalInput);   
            }

            ItemControlBase.UpdateSignalCombo(cboSignal, source, filter);

            if (SignalTypeChanged != null)
                SignalTypeChanged(this, EventArgs.Empty);
        }

        private void cboSignal_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SignalTypeChanged != null)
                SignalTypeChanged(this, EventArgs.Empty);
        }

        internal bool Equals(ProjectObject obj, string signal, bool source)
        {
            // The owner is compared by reference and the signal by string value, and the panel's
            // role must match as well.
            return obj == cboSource.SelectedItem && signal == cboSignal.SelectedItem as string && source == _source;
        }

        internal override bool GetData(IHasGraphicComponents parent, bool source, string input, out ProjectObject obj, out string signal)
        {
            // The parameters are ignored. The result comes only from the two combos and is true
            // just when both hold a selection.
            obj = cboSource.SelectedItem as ProjectObject;
            signal = cboSignal.SelectedItem as string;
            return obj != null && signal != null;
        }

        internal override IOSignalType? GetSignalType(bool source)
        {
            return Helpers.GetSignalType(cboSource.SelectedItem as ProjectObject, cboSignal.SelectedItem as string);
        }

        /// <summary>
        /// Static, so one subscription hears changes from every SignalPanel instance, and the
        /// sender identifies which panel changed.
        /// </summary>
        internal static event EventHandler SignalTypeChanged;
    }
}
