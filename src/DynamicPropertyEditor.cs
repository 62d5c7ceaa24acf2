/*
 * Tool window that lets the user view and edit the selected project object's dynamic properties
 * and I/O signals, each in a collapsible section whose controls are generated into its own panel.
 * Setting SelectedObject unsubscribes from the previous object's events, rebuilds both panels and
 * re-stacks them with UpdateLayout. Property edits stay pending (control Tag true) until Apply,
 * unless the property's AutoApply attribute is "true"; signal button actions are written to the
 * signal at once inside an undo step. Model events update or re-create single controls, while
 * collection changes are batched through updateTimer. The shared currentUpdate field marks the
 * control being written by code, so handlers can ignore the echo of their own writes.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using static ABB.Robotics.RobotStudio.Project;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.UI;
using ABBInternal.GUISupport;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RobotStudio.UI.SmartComponents
{
  public class DynamicPropertyEditor : ToolControlBase
  {
    /// <summary>
    /// The edited object, or null when nothing is shown; assign through SelectedObject so event
    /// subscriptions are swapped with it.
    /// </summary>
    private ProjectObject selectedObject;
    /// <summary>
    /// Pixel gap below each section label and between stacked controls.
    /// </summary>
    private const int padding = 5;
    /// <summary>
    /// Set only while UpdateControlValue or ApplyControlValue writes a control or property, and
    /// null otherwise; change handlers that receive this control return early.
    /// </summary>
    private Control currentUpdate;
    /// <summary>
    /// Set by the collection-changed handlers and cleared by updateTimer_Tick after the matching
    /// section has been rebuilt.
    /// </summary>
    private bool _needUpdateSignals;
    private bool _needUpdateProperties;
    private IContainer components;
    private ErrorProvider errorProvider1;
    private ToolTip toolTip1;
    private ImageList imageList1;
    private CollapseLabel _labelProperties;
    private Panel _panelSignals;
    private Panel _panelProperties;
    private CollapseLabel _labelSignals;
    /// <summary>
    /// Restarted on every collection change, so a burst of changes leads to a single rebuild on the
    /// next tick.
    /// </summary>
    private Timer updateTimer;

    public DynamicPropertyEditor()
    {
      this.InitializeComponent();
      // Images are added in this order, so SignalLow is index 0 and SignalHigh is index 1.
      this.imageList1.Images.Add(Images.SignalLow);
      this.imageList1.Images.Add(Images.SignalHigh);
      // Called directly with null arguments to colour the section labels once; the ThemeChanged
      // subscription only starts when the tool is activated.
      this.VisualStyle_ThemeChanged(null, null);
    }

    private void VisualStyle_ThemeChanged(object sender, EventArgs e)
    {
      this._labelSignals.BackColor = UIEnvironment.VisualStyle.GetThemeColor(ThemeColor.DockingCaptionBackColor);
      this._labelProperties.BackColor = UIEnvironment.VisualStyle.GetThemeColor(ThemeColor.DockingCaptionBackColor);
    }

    private void DynamicPropertyEditor_Activate(object sender, EventArgs e)
    {
      // Each subscription made here is removed in DynamicPropertyEditor_Deactivate, so activation
      // and deactivation must stay paired.
      UIEnvironment.VisualStyle.ThemeChanged += new EventHandler(this.VisualStyle_ThemeChanged);
      ProjectObject.ProjectObjectChanged += new ProjectObjectChangedEventHandler(this.ProjectObject_ProjectObjectChanged);
      (UIEnvironment.Windows["ObjectBrowser"].Control as IObjectBrowser).TreeView.DelaySelection = true;
    }

    private void DynamicPropertyEditor_Deactivate(object sender, EventArgs e)
    {
      ProjectObject.ProjectObjectChanged -= new ProjectObjectChangedEventHandler(this.ProjectObject_ProjectObjectChanged);
      UIEnvironment.VisualStyle.ThemeChanged -= new EventHandler(this.VisualStyle_ThemeChanged);
      // Going through the property rather than the field detaches from the object's events and
      // empties both panels.
      this.SelectedObject = null;
      (UIEnvironment.Windows["ObjectBrowser"].Control as IObjectBrowser).TreeView.DelaySelection = false;
    }

    private void DynamicPropertyEditor_SelectionChanged(object sender, EventArgs e)
    {
      // Only the first selected item is used; anything that is not a ProjectObject becomes null
      // and empties the editor.
      this.SelectedObject = this.Selection[0] as ProjectObject;
    }

    private ProjectObject SelectedObject
    {
      get => this.selectedObject;
      set
      {
        // A reference comparison, so selecting the same object again neither rebuilds the controls
        // nor subscribes twice.
        if ((object) this.selectedObject == (object) value)
          return;
        // HasProperties and HasSignals read the field, so the old object must be detached before
        // the field is replaced.
        if (this.HasProperties != null)
        {
          this.HasProperties.PropertyValueChanged -= new DynamicPropertyChangedEventHandler(this.sc_PropertyValueChanged);
          this.HasProperties.PropertyChanged -= new DynamicPropertyChangedEventHandler(this.sc_PropertyChanged);
          this.HasProperties.Properties.Changed -= new CollectionChangedEventHandler(this.Properties_Changed);
        }
        if (this.HasSignals != null)
        {
          this.HasSignals.IOSignalValueChanged -= new IOSignalChangedEventHandler(this.sc_IOSignalValueChanged);
          this.HasSignals.IOSignalChanged -= new IOSignalChangedEventHandler(this.sc_IOSignalChanged);
          this.HasSignals.IOSignals.Changed -= new CollectionChangedEventHandler(this.IOSignals_Changed);
        }
        this.selectedObject = value;
        this.toolTip1.RemoveAll();
        // Passing true subscribes the new object's section, unless that section is collapsed.
        this.UpdateProperties(true);
        this.UpdateSignals(true);
        this.UpdateLayout();
      }
    }

    private IHasDynamicProperties HasProperties
    {
      get => this.selectedObject as IHasDynamicProperties;
    }

    private IHasIOSignals HasSignals => this.selectedObject as IHasIOSignals;

    /// <summary>
    /// Only flags the work and restarts the timer, deferring the rebuild to updateTimer_Tick.
    /// </summary>
    private void Properties_Changed(object sender, CollectionChangedEventArgs e)
    {
      this._needUpdateProperties = true;
      this.updateTimer.Stop();
      this.updateTimer.Start();
    }

    private void IOSignals_Changed(object sender, CollectionChangedEventArgs e)
    {
      this._needUpdateSignals = true;
      this.updateTimer.Stop();
      this.updateTimer.Start();
    }

    private void _labelProperties_Click(object sender, EventArgs e)
    {
      // A collapsed section stops listening and an expanded one resubscribes, because true is
      // passed on.
      this._labelProperties.Collapsed = !this._labelProperties.Collapsed;
      this.UpdateProperties(true);
      this.UpdateLayout();
    }

    private void _labelSignals_Click(object sender, EventArgs e)
    {
      this._labelSignals.Collapsed = !this._labelSignals.Collapsed;
      this.UpdateSignals(true);
      this.UpdateLayout();
    }

    /// <summary>
    /// Rebuilds the properties section from scratch: the label stays at height 0 when there is no
    /// object or no properties, takes a DPI-adjusted 22 px header otherwise, and controls are
    /// created only while expanded, with y accumulating their stacked positions.
    /// </summary>
    private void UpdateProperties(bool updateSubscription)
    {
      // Pending edits are discarded along with their controls, so Apply is disabled first.
      this.EnableApplyButton(false);
      this._labelProperties.Height = 0;
      this._panelProperties.Controls.Clear();
      this._panelProperties.Height = 0;
      if (this.HasProperties == null)
        return;
      if (updateSubscription)
      {
        if (this._labelProperties.Collapsed)
        {
          this.HasProperties.PropertyValueChanged -= new DynamicPropertyChangedEventHandler(this.sc_PropertyValueChanged);
          this.HasProperties.PropertyChanged -= new DynamicPropertyChangedEventHandler(this.sc_PropertyChanged);
          this.HasProperties.Properties.Changed -= new CollectionChangedEventHandler(this.Properties_Changed);
        }
        else
        {
          this.HasProperties.PropertyValueChanged += new DynamicPropertyChangedEventHandler(this.sc_PropertyValueChanged);
          this.HasProperties.PropertyChanged += new DynamicPropertyChangedEventHandler(this.sc_PropertyChanged);
          this.HasProperties.Properties.Changed += new CollectionChangedEventHandler(this.Properties_Changed);
        }
      }
      if (this.HasProperties.Properties.Count == 0)
        return;
      this._labelProperties.Height = DpiSupport.Adjust(22);
      if (this._labelProperties.Collapsed)
        return;
      int y = 0;
      foreach (DynamicProperty property in this.HasProperties.Properties)
        this.AddControl(property, ref y);
      // y already includes the padding after the last control, so the panel ends one gap below it.
      this._panelProperties.Height = y;
    }

    protected override void OnSizeChanged(EventArgs e) => base.OnSizeChanged(e);

    /// <summary>
    /// Undo or redo can take the object out of its project; then the tool closes. Otherwise
    /// existing subscriptions are kept and only the controls are rebuilt.
    /// </summary>
    protected override void OnUndoRedo()
    {
      if (this.selectedObject == null || this.selectedObject.ContainingProject == null)
      {
        this.CloseTool();
      }
      else
      {
        this.toolTip1.RemoveAll();
        this.UpdateProperties(false);
        this.UpdateSignals(false);
        this.UpdateLayout();
      }
    }

    /// <summary>
    /// Apply becomes possible only when at least one control carries a pending edit (Tag true) and
    /// no control has error text; for example, one edited control plus another in error gives
    /// false.
    /// </summary>
    protected override bool ValidateToolControl()
    {
      bool canApply = false;
      // A copy is enumerated, because an ErrorProvider may add its icon windows to the panel
      // (Mono's does) when asked for a control's error.
      foreach (Control control in this._panelProperties.Controls.Cast<Control>().ToArray())
      {
        if (control.Tag is bool && (bool) control.Tag)
          canApply = true;
        if (!string.IsNullOrEmpty(this.errorProvider1.GetError(control)))
        {
          canApply = false;
          break;
        }
      }
      return canApply;
    }

    /// <summary>
    /// Same steps as UpdateProperties, applied to the signals section, except that the Apply button
    /// is left alone.
    /// </summary>
    private void UpdateSignals(bool updateSubscription)
    {
      this._labelSignals.Height = 0;
      this._panelSignals.Controls.Clear();
      this._panelSignals.Height = 0;
      if (this.HasSignals == null)
        return;
      if (updateSubscription)
      {
        if (this._labelSignals.Collapsed)
        {
          this.HasSignals.IOSignalValueChanged -= new IOSignalChangedEventHandler(this.sc_IOSignalValueChanged);
          this.HasSignals.IOSignalChanged -= new IOSignalChangedEventHandler(this.sc_IOSignalChanged);
          this.HasSignals.IOSignals.Changed -= new CollectionChangedEventHandler(this.IOSignals_Changed);
        }
        else
        {
          this.HasSignals.IOSignalValueChanged += new IOSignalChangedEventHandler(this.sc_IOSignalValueChanged);
          this.HasSignals.IOSignalChanged += new IOSignalChangedEventHandler(this.sc_IOSignalChanged);
          this.HasSignals.IOSignals.Changed += new CollectionChangedEventHandler(this.IOSignals_Changed);
        }
      }
      if (this.HasSignals.IOSignals.Count == 0)
        return;
      this._labelSignals.Height = DpiSupport.Adjust(22);
      if (this._labelSignals.Collapsed)
        return;
      int y = 0;
      foreach (IOSignal signal in this.HasSignals.IOSignals)
        this.AddControl(signal, ref y);
      this._panelSignals.Height = y;
    }

    /// <summary>
    /// Stacks the sections: properties panel below its label plus padding, signals label directly
    /// under that panel, signals panel below its label plus padding. With label top 0 and height
    /// 22, a 100 px properties panel spans 27–127 and the signals label 127–149; a 50 px signals
    /// panel then spans 154–204, so the height is min(600, 204) = 204.
    /// </summary>
    private void UpdateLayout()
    {
      this._panelProperties.Top = this._labelProperties.Bottom + padding;
      this._labelSignals.Top = this._panelProperties.Bottom;
      this._panelSignals.Top = this._labelSignals.Bottom + padding;
      int height = Math.Min(600, this._panelSignals.Bottom - this._labelProperties.Top);
      // The minimum height equals the computed height, so the tool cannot be shrunk below its
      // content up to the 600 px cap.
      this.MinimumSize = new Size(DpiSupport.Adjust(80), height);
      this.Height = height;
    }

    private void AddControl(DynamicProperty prop, ref int y)
    {
      if (!prop.UIVisible)
        return;
      // Taken before creation, so Controls[count] is the first control added for this property:
      // one CreateControl put into the panel itself, or else the returned control.
      int count = this._panelProperties.Controls.Count;
      Control control = null;
      try
      {
        control = this.CreateControl(prop, ref y);
      }
      catch (Exception ex)
      {
        // A property whose control cannot be built is logged and skipped, and the remaining
        // properties are still shown.
        ApplicationLogger.LogException("", ex);
      }
      if (control == null)
        return;
      control.Name = prop.Name;
      // Leaves room at the right for the error provider's icon.
      control.Width = this._panelProperties.Width - this.errorProvider1.Icon.Width;
      control.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      control.Location = new Point(0, y);
      this._panelProperties.Controls.Add(control);
      // Moves y below this control plus padding; CreateControl received y by reference too and may
      // already have moved it.
      y = control.Bottom + padding;
      if (this._panelProperties.Controls[count] is Label)
        this.toolTip1.SetToolTip(this._panelProperties.Controls[count], prop.Description);
      if (control.Controls.Count > 0 && control.Controls[0] is Label)
        this.toolTip1.SetToolTip(control.Controls[0], prop.Description);
      this.toolTip1.SetToolTip(control, prop.Description);
      // Filling the control also clears its pending flag and any error.
      this.UpdateControlValue(control, prop);
    }

    /// <summary>
    /// Unlike the property overload, creation failures are not caught here and no leading label is
    /// handled.
    /// </summary>
    private void AddControl(IOSignal signal, ref int y)
    {
      if (!signal.UIVisible)
        return;
      Control control = this.CreateControl(signal, ref y);
      if (control == null)
        return;
      control.Name = signal.Name;
      control.Width = this._panelSignals.Width - this.errorProvider1.Icon.Width;
      control.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      control.Location = new Point(0, y);
      this._panelSignals.Controls.Add(control);
      y = control.Bottom + padding;
      this.toolTip1.SetToolTip(control, signal.Description);
      this.UpdateControlValue(control, signal);
    }

    private void DynamicPropertyEditor_Apply(object sender, EventArgs e)
    {
      // Enumerates a snapshot array, and writes only visible, writable properties whose controls
      // have a pending edit.
      foreach (DynamicProperty property in this.HasProperties.Properties.ToArray())
      {
        if (!property.ReadOnly && property.UIVisible)
        {
          Control control = this._panelProperties.Controls[property.Name];
          if (control != null && (bool) control.Tag)
            this.ApplyControlValue(control, property);
        }
      }
      // Disabled even when a write failed; ApplyControlValue logs such failures.
      this.EnableApplyButton(false);
    }

    private void sc_PropertyValueChanged(object sender, DynamicPropertyChangedEventArgs e)
    {
      Control ctl = this._panelProperties.Controls[e.Property.Name];
      // When ApplyControlValue is writing this control's value, the control is currentUpdate and
      // is not overwritten with the value it just supplied.
      if (ctl == null || ctl == this.currentUpdate)
        return;
      this.UpdateControlValue(ctl, e.Property);
      // UpdateControlValue cleared the pending flag, so Apply is re-evaluated.
      this.UpdateApplyButton();
    }

    /// <summary>
    /// Re-creates a still-visible property's control at the same position; a property that became
    /// hidden, or visible with no control yet, triggers a full rebuild and relayout instead.
    /// </summary>
    private void sc_PropertyChanged(object sender, DynamicPropertyChangedEventArgs e)
    {
      bool rebuild = false;
      Control ctl = this._panelProperties.Controls[e.Property.Name];
      if (ctl != null)
      {
        if (e.Property.UIVisible)
        {
          int y = 0;
          int index = this._panelProperties.Controls.IndexOf(ctl);
          // A UnitLabel just before the control is removed with it, and the new controls start at
          // that label's top.
          if (index > 0 && this._panelProperties.Controls[index - 1] is UnitLabel)
          {
            y = this._panelProperties.Controls[index - 1].Top;
            this._panelProperties.Controls.RemoveAt(index - 1);
          }
          else
          {
            y = ctl.Top;
          }
          this._panelProperties.Controls.Remove(ctl);
          this.AddControl(e.Property, ref y);
        }
        else
          rebuild = true;
      }
      else if (e.Property.UIVisible)
        rebuild = true;
      if (!rebuild)
        return;
      this.UpdateProperties(false);
      this.UpdateLayout();
    }

    private void ProjectObject_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
    {
      // An object taken out of its project is dropped, which detaches events and clears the
      // panels.
      if (this.SelectedObject != null && this.SelectedObject.ContainingProject == null)
        this.SelectedObject = null;
      // Only PropertyChanged and Update changes refresh values, and only when a properties object
      // is selected.
      if (e.ChangeType != ProjectObjectChangeType.PropertyChanged && e.ChangeType != ProjectObjectChangeType.Update || this.HasProperties == null)
        return;
      foreach (DynamicProperty property in this.HasProperties.Properties)
      {
        // Properties of reference type are refreshed on any property or update change, since their
        // contents can change without a value-changed event for the property itself. A control
        // with an edit not yet applied keeps it.
        if (!property.ValueType.IsValueType)
        {
          Control ctl = this._panelProperties.Controls[property.Name];
          if (ctl != null && ctl != this.currentUpdate && !(ctl.Tag is bool edited && edited))
            this.UpdateControlValue(ctl, property);
        }
      }
    }

    /// <summary>
    /// Handles user edits of property controls; changes raised while code writes the control
    /// (currentUpdate) are ignored.
    /// </summary>
    private void PropertyControl_ValueChanged(object sender, EventArgs e)
    {
      Control ctl = sender as Control;
      if (ctl == this.currentUpdate)
        return;
      this.ValidateInput(ctl);
      DynamicProperty property = this.HasProperties.Properties[ctl.Name];
      string autoApply;
      // AutoApply matches "true" in any letter case; the value is then written at once as its own
      // undo step named after the property.
      if (property.Attributes.TryGetValue(KnownAttributeKey.AutoApply, out autoApply) && autoApply.ToLowerInvariant() == "true")
      {
        UndoContext.BeginUndoStep(property.Name);
        this.ApplyControlValue(ctl, property);
        UndoContext.EndUndoStep();
      }
      else
      {
        // Marks the edit as pending for Apply and re-checks every other property's control;
        // properties without a control map to null, which ValidateInput ignores.
        ctl.Tag = true;
        foreach (Control otherCtl in this.HasProperties.Properties.Select(p => this._panelProperties.Controls[p.Name]).Where(c => c != ctl))
          this.ValidateInput(otherCtl);
        this.UpdateApplyButton();
      }
    }

    /// <summary>
    /// Shows or clears the error icon for a control, using the property's own validation of the
    /// value the control currently holds.
    /// </summary>
    private void ValidateInput(Control ctl)
    {
      if (ctl == null)
        return;
      DynamicProperty prop = this.HasProperties.Properties[ctl.Name];
      ValueValidationInfo valueValidationInfo = prop.ValidateValue(this.GetControlValue(ctl, prop));
      if (valueValidationInfo.Success)
        this.errorProvider1.SetError(ctl, null);
      else
        this.errorProvider1.SetError(ctl, this.GetErrorString(prop, valueValidationInfo));
    }

    private void UpdateApplyButton()
    {
      this.EnableApplyButton(this.ValidateToolControl());
    }

    private Control CreateControl(DynamicProperty prop, ref int y)
    {
      // The attributes are copied into a new dictionary before being passed to the control
      // factory.
      Dictionary<string, string> attributes = new Dictionary<string, string>();
      foreach (KeyValuePair<string, string> attribute in prop.Attributes)
        attributes.Add(attribute.Key, attribute.Value);
      return PropertyValueControl.CreateControl(this._panelProperties, ref y, this.selectedObject, prop.ValueType, prop.Name, prop.ReadOnly, attributes, new EventHandler(this.PropertyControl_ValueChanged));
    }

    private void ApplyControlValue(Control ctl, DynamicProperty prop)
    {
      // Marks the control during the write so the resulting PropertyValueChanged event leaves it
      // untouched.
      this.currentUpdate = ctl;
      ValueValidationInfo valueValidationInfo = prop.TrySetValue(this.GetControlValue(ctl, prop));
      this.currentUpdate = null;
      // On success the pending flags are cleared; on failure the control keeps its value and Tag,
      // and the error goes to the log.
      if (valueValidationInfo.Success)
      {
        if (ctl is NumericTextBox numericTextBox)
          numericTextBox.UserEdited = false;
        ctl.Tag = false;
      }
      else
        ABB.Robotics.RobotStudio.Logger.AddMessage(new LogMessage(this.GetErrorString(prop, valueValidationInfo), LogMessageSeverity.Error));
    }

    private object GetControlValue(Control ctl, DynamicProperty prop)
    {
      return PropertyValueControl.GetControlValue(ctl, prop.ValueType);
    }

    /// <summary>
    /// Pushes the model value into a control; currentUpdate keeps the control's own change event
    /// from marking it as a user edit, and the finally block always clears it.
    /// </summary>
    private void UpdateControlValue(Control ctl, DynamicProperty prop)
    {
      this.currentUpdate = ctl;
      try
      {
        PropertyValueControl.UpdateControlValue(ctl, prop.ValueType, prop.Value);
        ctl.Tag = false;
        this.errorProvider1.SetError(ctl, null);
      }
      catch (Exception ex)
      {
        // A value the control cannot show is logged, leaving the previous display, pending flag
        // and error as they were.
        ApplicationLogger.LogException(nameof (UpdateControlValue), ex);
      }
      finally
      {
        this.currentUpdate = null;
      }
    }

    /// <summary>
    /// The result enum name is used as a resource key, falling back to the name itself; for
    /// property "Speed", a name with no resource and message "too high", the result is "Speed:
    /// &lt;name&gt; (too high)".
    /// </summary>
    private string GetErrorString(DynamicProperty prop, ValueValidationInfo info)
    {
      string key = info.Result.ToString();
      string str = Resources.ResourceManager.GetString(key) ?? key;
      if (!string.IsNullOrEmpty(info.ErrorMessage))
        str = str + " (" + info.ErrorMessage + ")";
      return prop.Name + ": " + str;
    }

    /// <summary>
    /// Digital signals get a DigitalButton, group and analog signals a NumericButton (created with
    /// false and true respectively); read-only signals are shown disabled and each control is
    /// labelled with the signal name.
    /// </summary>
    private Control CreateControl(IOSignal signal, ref int y)
    {
      Control control = null;
      if (signal.SignalType == IOSignalType.DigitalInput || signal.SignalType == IOSignalType.DigitalOutput)
      {
        DigitalButton digitalButton = new DigitalButton(!signal.AutoReset);
        digitalButton.Click += new EventHandler(this.SignalControl_Clicked);
        control = digitalButton;
      }
      else if (signal.SignalType == IOSignalType.DigitalGroupInput || signal.SignalType == IOSignalType.DigitalGroupOutput)
      {
        NumericButton numericButton = new NumericButton(false);
        numericButton.Clicked += new EventHandler(this.SignalControl_Clicked);
        numericButton.ValueChanged += new EventHandler(this.SignalControl_ValueChanged);
        control = numericButton;
      }
      else if (signal.SignalType == IOSignalType.AnalogInput || signal.SignalType == IOSignalType.AnalogOutput)
      {
        NumericButton numericButton = new NumericButton(true);
        // Bounds are set only when MinValue < MaxValue, so equal or inverted limits leave the
        // button's default range.
        if (signal.MinValue < signal.MaxValue)
        {
          numericButton.MinValue = Convert.ToDecimal(signal.MinValue);
          numericButton.MaxValue = Convert.ToDecimal(signal.MaxValue);
        }
        numericButton.Clicked += new EventHandler(this.SignalControl_Clicked);
        numericButton.ValueChanged += new EventHandler(this.SignalControl_ValueChanged);
        control = numericButton;
      }
      control.Enabled = !signal.ReadOnly;
      control.Text = signal.Name;
      return control;
    }

    private void UpdateControlValue(Control ctl, IOSignal signal)
    {
      // currentUpdate keeps the resulting button events from being treated as user input.
      this.currentUpdate = ctl;
      if (ctl is DigitalButton)
        ((DigitalButton) ctl).Value = (int) signal.Value;
      else if (ctl is NumericButton)
        ((NumericButton) ctl).Value = Convert.ToDouble(signal.Value, UIEnvironment.ClientCulture);
      this.currentUpdate = null;
    }

    private void SignalControl_ValueChanged(object sender, EventArgs e)
    {
      // The control was named after the signal in AddControl, so its name finds the signal again.
      IOSignal ioSignal = this.HasSignals.IOSignals[((Control) sender).Name];
      UndoContext.BeginUndoStep(ioSignal.Name);
      try
      {
        if (sender is NumericButton)
        {
          ioSignal.Value = ((NumericButton) sender).Value;
          this.UpdateApplyButton();
        }
      }
      catch (Exception ex)
      {
        ApplicationLogger.LogException(ioSignal.Name, ex);
        // A failed write is rolled back; EndUndoStep in finally still closes the step.
        UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
      }
      finally
      {
        UndoContext.EndUndoStep();
      }
    }

    private void SignalControl_Clicked(object sender, EventArgs e)
    {
      IOSignal ioSignal = this.HasSignals.IOSignals[((Control) sender).Name];
      UndoContext.BeginUndoStep(ioSignal.Name);
      try
      {
        // Toggles a digital signal: a displayed value of 0 writes 1, and 1 writes 0.
        if (sender is DigitalButton)
          ioSignal.Value = 1 - (int) ((DigitalButton) sender).Value;
        else if (sender is NumericButton)
          ioSignal.Value = ((NumericButton) sender).Value;
      }
      catch (Exception ex)
      {
        ApplicationLogger.LogException(ioSignal.Name, ex);
        UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
      }
      finally
      {
        UndoContext.EndUndoStep();
      }
    }

    private void sc_IOSignalValueChanged(object sender, IOSignalChangedEventArgs e)
    {
      Control ctl = this._panelSignals.Controls[e.Signal.Name];
      // Ignores the event raised while this control is being written by code.
      if (ctl == null || ctl == this.currentUpdate)
        return;
      this.UpdateControlValue(ctl, e.Signal);
    }

    private void sc_IOSignalChanged(object sender, IOSignalChangedEventArgs e)
    {
      bool rebuild = false;
      Control ctl = this._panelSignals.Controls[e.Signal.Name];
      if (ctl != null)
      {
        if (e.Signal.UIVisible)
        {
          this._panelSignals.Controls.Remove(ctl);
          // Top is still readable after removal, so the new control takes the old one's place.
          int top = ctl.Top;
          this.AddControl(e.Signal, ref top);
        }
        else
          rebuild = true;
      }
      else if (e.Signal.UIVisible)
        rebuild = true;
      if (!rebuild)
        return;
      this.UpdateSignals(false);
      this.UpdateLayout();
    }

    private void updateTimer_Tick(object sender, EventArgs e)
    {
      // Stopped first, so each burst of changes produces only one tick.
      this.updateTimer.Stop();
      if (this._needUpdateProperties)
      {
        this.UpdateProperties(false);
        this._needUpdateProperties = false;
      }
      if (this._needUpdateSignals)
      {
        this.UpdateSignals(false);
        this._needUpdateSignals = false;
      }
      // Layout is always recomputed, even when neither flag was set.
      this.UpdateLayout();
    }

    protected override void Dispose(bool disposing)
    {
      // The container holds the error provider, tooltip, image list and timer; the labels and
      // panels are child controls and are released by the base class.
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the child controls and applies layout resources, then declares the tool needs a
    /// selection, shows Apply and Close buttons, supports undo/redo, and wires the tool's Apply,
    /// SelectionChanged, Activate and Deactivate events.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof (DynamicPropertyEditor));
      this.errorProvider1 = new ErrorProvider(this.components);
      this.toolTip1 = new ToolTip(this.components);
      this.imageList1 = new ImageList(this.components);
      this._labelProperties = new CollapseLabel();
      this._labelSignals = new CollapseLabel();
      this._panelProperties = new Panel();
      this._panelSignals = new Panel();
      this.updateTimer = new Timer(this.components);
      ((ISupportInitialize) this.errorProvider1).BeginInit();
      this.SuspendLayout();
      this.errorProvider1.ContainerControl = this;
      this.imageList1.ColorDepth = ColorDepth.Depth8Bit;
      resources.ApplyResources(this.imageList1, "imageList1");
      this.imageList1.TransparentColor = Color.Transparent;
      resources.ApplyResources(this._labelProperties, "_labelProperties");
      this._labelProperties.BackColor = SystemColors.ControlLight;
      this._labelProperties.Collapsed = false;
      this._labelProperties.Name = "_labelProperties";
      this._labelProperties.Click += new EventHandler(this._labelProperties_Click);
      resources.ApplyResources(this._labelSignals, "_labelSignals");
      this._labelSignals.BackColor = SystemColors.ControlLight;
      this._labelSignals.Collapsed = false;
      this._labelSignals.Name = "_labelSignals";
      this._labelSignals.Click += new EventHandler(this._labelSignals_Click);
      resources.ApplyResources(this._panelProperties, "_panelProperties");
      this._panelProperties.Name = "_panelProperties";
      resources.ApplyResources(this._panelSignals, "_panelSignals");
      this._panelSignals.Name = "_panelSignals";
      this.updateTimer.Tick += new EventHandler(this.updateTimer_Tick);
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this._panelSignals);
      this.Controls.Add(this._panelProperties);
      this.Controls.Add(this._labelSignals);
      this.Controls.Add(this._labelProperties);
      this.Name = nameof (DynamicPropertyEditor);
      this.NeedsSelection = true;
      this.ShowApplyButton = true;
      this.ShowCloseButton = true;
      this.SupportsUndoRedo = true;
      this.Apply += new EventHandler(this.DynamicPropertyEditor_Apply);
      this.SelectionChanged += new EventHandler(this.DynamicPropertyEditor_SelectionChanged);
      this.Activate += new EventHandler(this.DynamicPropertyEditor_Activate);
      this.Deactivate += new EventHandler(this.DynamicPropertyEditor_Deactivate);
      ((ISupportInitialize) this.errorProvider1).EndInit();
      this.ResumeLayout(false);
    }
  }
}
