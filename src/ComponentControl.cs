/*
 * Code-behind for a component's view in the designer: it finds the on-screen row of a named signal
 * or property for the path drawing, draws arrows across the component for internal input-to-output
 * links reported by its code-behind, and handles the title double-click, the add-property and
 * add-signal buttons and a drop-down of controller signals. Each handler reads the component from
 * a VmComponent DataContext.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi.Retained;
using RobotStudio.UI;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Environment;
using RobotStudio.Services.Modeling;

namespace RobotStudio.UI.SmartComponents
{
  partial class ComponentControl : IHasSignalControls, IHasPropertyControls
  {
    public ComponentControl()
    {
      InitializeComponent();
    }

    #region IHasSignalControls Members

    /// <summary>
    /// Returns the generated container of the first property with this name, or null when no
    /// property matches or its container has not been generated yet.
    /// </summary>
    public FrameworkElement FindPropertyControl(string name)
    {
      foreach(VmDynamicProperty prop in properties.Items)
        if(prop.Name == name)
          return properties.ItemContainerGenerator.ContainerFromItem(prop) as FrameworkElement;
      return null;
    }

    /// <summary>
    /// Inputs are searched before outputs, so if an input and an output share a name, the input's
    /// control is returned.
    /// </summary>
    public FrameworkElement FindSignalControl(String name)
    {
      foreach(VmIOSignal signal in inputs.Items)
        if(signal.Name == name)
          return inputs.ItemContainerGenerator.ContainerFromItem(signal) as FrameworkElement;
      foreach(VmIOSignal signal in outputs.Items)
        if(signal.Name == name)
          return outputs.ItemContainerGenerator.ContainerFromItem(signal) as FrameworkElement;
      return null;
    }

    #endregion

    /// <summary>
    /// Rebuilds every arrow from scratch; the canvas is cleared first so that an early return (no
    /// SmartComponent or no code-behind) leaves it empty rather than stale.
    /// </summary>
    private void UpdateInternalConnections()
    {
      internalConnections.Children.Clear();
      SmartComponent sc = ((VmComponent)DataContext).Component as SmartComponent;
      if(sc == null)
        return;
      var codeBehind = CodeBehindManager.GetCodeBehind(sc);
      if(codeBehind == null)
        return;
      // go thru all signals
      foreach(IOSignal sig in sc.IOSignals)
      {
        // Only input signals start an internal link; the code-behind is asked which signals each
        // input drives.
        if(sig.SignalType == IOSignalType.AnalogInput
          || sig.SignalType == IOSignalType.DigitalInput
          || sig.SignalType == IOSignalType.DigitalGroupInput
          )
        {
          foreach(IOSignal connectedSignal in codeBehind.QueryInternalConnections(sc, sig))
          {
            FrameworkElement source = FindSignalControl(sig.Name);
            FrameworkElement target = FindSignalControl(connectedSignal.Name);

            if(source != null && target != null)
            {
              // Each end uses the vertical centre of its signal row, converted into the canvas's
              // coordinates, and X is then pinned so that the arrow spans the full canvas width:
              // source at 0, target at ActualWidth-1.
              Point sourcePos = new Point(0, source.ActualHeight * 0.5);
              sourcePos = source.TransformToVisual(internalConnections).Transform(sourcePos);
              sourcePos.X = 0;
              Point targetPos = new Point(0, target.ActualHeight * 0.5);
              targetPos = target.TransformToVisual(internalConnections).Transform(targetPos);
              targetPos.X = internalConnections.ActualWidth-1;

              internalConnections.Children.Add(new ArrowControl(sourcePos, targetPos));
            }
          }
        }
      }
    }

    /// <summary>
    /// Arrow endpoints depend on the canvas width and row positions, so they are recomputed
    /// whenever the canvas is resized.
    /// </summary>
    private void internalConnections_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      UpdateInternalConnections();
    }

    private void AddProperty_Click(object sender, RoutedEventArgs e)
    {
      ABBInternal.GUISupport.DialogBox.Show(new PropertyControl(((VmComponent)DataContext).Component, null), global::RobotStudio.UI.SmartComponents.Resources.AddProperty);
    }

    private void AddSignal_Click(object sender, RoutedEventArgs e)
    {
      ABBInternal.GUISupport.DialogBox.Show(new SignalControl(((VmComponent)DataContext).Component, null, null), global::RobotStudio.UI.SmartComponents.Resources.AddSignals);
    }

    private void Title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Acts only on a double (or further) click; single clicks are ignored.
      if(e.ClickCount >= 2)
      {
        SmartComponent sc = ((VmComponent)DataContext).Component as SmartComponent;
        if(sc != null)
        {
          if(sc.IsEditable)
          {
            // An editor window is matched by its Tag being this component, so an existing editor
            // is reused and activated instead of a second one being opened.
            SmartComponentEditorWindow editor = UIEnvironment.Windows.FindWindows(w => (w.Tag == sc)).FirstOrDefault() as SmartComponentEditorWindow;
            if(editor != null)
              ABB.Robotics.RobotStudio.Environment.Window.ActiveWindow = editor;
            else
              UIEnvironment.Windows.Add(editor = new SmartComponentEditorWindow(sc));
            editor.SetActiveTab(3);
          }
          else
          {
            // Non-editable components fall back to the generic properties command instead of the
            // editor.
            CommandBarButton.FromID("ToolProperties").Execute();
          }
        }
      }
    }

    private void DropDown_Opened(object sender, EventArgs e)
    {
      ComboBox dropDown = sender as ComboBox;
      // The list is rebuilt on each opening, so it reflects the component's current signals.
      dropDown.Items.Clear();
      VmComponent comp = DataContext as VmComponent;
      VcConfigurationData cfg = VcManager.GetConfigData(comp?.Component as RsIrc5Controller);
      if(cfg != null)
      {
        // Offers only controller signals whose names appear among neither the component's inputs
        // nor its outputs.
        foreach(RobRetainedIOSignal sig in cfg.IOConfiguration.Signals)
          if(false == comp.Inputs.Any(s => (s.Name == sig.Name))
            && false == comp.Outputs.Any(s => (s.Name == sig.Name))
            )
            dropDown.Items.Add(sig);
      }
    }
  }
}
