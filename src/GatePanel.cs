/*
 * Edits a logic-gate smart component: an operator list and a delay shown in milliseconds. The
 * constructor loads an existing gate's Operator and Delay into the controls. On first use, GetData
 * creates the gate from the library and adds it to the parent. It then writes the controls back
 * and returns the gate with the signal name to connect.
 */
namespace RobotStudio.UI.SmartComponents
{
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

class GatePanel : BasePanel
{
	ComboBox cboOperator;
	NumericUpDown nuDelay;
    /// <summary>
    /// Null until GetData creates a gate, when the panel was built without one.
    /// </summary>
    internal SmartComponent _gate;

	internal GatePanel(SmartComponent gate) : base()
	{
		this._gate = gate;

		this.cboOperator = new ComboBox();
		this.cboOperator.DropDownStyle = ComboBoxStyle.DropDownList;
		this.cboOperator.Items.AddRange(new string[] {
			"AND","OR","XOR","NOT","NOP"
		});
		this.cboOperator.SelectedIndexChanged += new EventHandler(cboOperator_SelectedIndexChanged);

		Label delayLabel = new Label();
		delayLabel.AutoSize = true;
		delayLabel.Text = Resources.Delay;
		this.nuDelay = new NumericUpDown();
		this.nuDelay.DecimalPlaces = 0;
		this.nuDelay.Width = 50;
		this.nuDelay.Maximum = new decimal(999999);
		this.nuDelay.Minimum = new decimal(0);

		if (gate != null)
		{
			this.cboOperator.SelectedItem = (string)gate.Properties["Operator"].Value;
			// Delay is stored in seconds and shown in milliseconds, so 0.25 shows as 250. A stored
			// delay above 999.999 s exceeds the box maximum, and NumericUpDown throws.
			this.nuDelay.Value = Convert.ToDecimal((double)gate.Properties["Delay"].Value * 1000);
		}
		else
		{
			this.cboOperator.SelectedIndex = 0;
		}
		this.cboOperator.Location = new Point(3, 3);
		this.Controls.Add(this.cboOperator);
		delayLabel.Location = new Point(3, this.cboOperator.Bottom + 6);
		this.Controls.Add(delayLabel);
		this.nuDelay.Location = new Point(delayLabel.Right + 3, this.cboOperator.Bottom + 3);
		this.Controls.Add(this.nuDelay);
		// Widens whichever of the two controls ends further left, so their right edges line up.
		if (this.nuDelay.Right < this.cboOperator.Right)
			this.nuDelay.Width += this.cboOperator.Right - this.nuDelay.Right;
		else if (this.cboOperator.Right < this.nuDelay.Right)
			this.cboOperator.Width += this.nuDelay.Right - this.cboOperator.Right;
		this.AutoSize = true;
		this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.BorderStyle = BorderStyle.FixedSingle;

	}

	void cboOperator_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (this.Parent != null)
			this.Parent.Invalidate();
	}

	// ----------------------------------------------------------
	// Base class overrides
	// ----------------------------------------------------------

	internal override bool GetData(IHasGraphicComponents parent, bool source, string input, out ProjectObject obj, out string signal)
	{
		// The gate is created only once; later calls reuse it and ignore the parent argument.
		if (_gate == null)
		{
            GraphicComponentLibrary library = GraphicComponentLibrary.Load(Path.Combine(ABBInternal.GUISupport.AppConfiguration.ABBLibraryDirectory,"Components\\LogicGate.rslib"), true);
			_gate = library.RootComponent.CopyInstance() as SmartComponent;
			parent.GraphicComponents.Add(_gate);
		}
		_gate.Properties["Operator"].Value = this.cboOperator.SelectedItem;
		// Milliseconds back to seconds: 250 becomes 0.25.
		_gate.Properties["Delay"].Value = 0.001 * Convert.ToDouble(this.nuDelay.Value);

		// As a source, the gate's Output signal is used; as a target, the caller's input name
		// passes through unchanged.
		if (source)
			signal = "Output";
		else
			signal = input; 

		obj = _gate;
		return true;
	}

	internal override IOSignalType? GetSignalType(bool source)
	{
		return source ? IOSignalType.DigitalOutput : IOSignalType.DigitalInput;
	}

	// ----------------------------------------------------------
	// Properties
	// ----------------------------------------------------------

	internal string Operator
	{
		get
		{
			return (string)this.cboOperator.SelectedItem;
		}
	}
}

}
