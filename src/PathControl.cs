/*
 * Draws one connection line on the designer canvas, either a signal connection or a property
 * binding, between a named connector on a source control and one on a target control (or a free
 * point while no target is set). It listens to LayoutUpdated on both controls, locates each
 * connector's position and facing side, asks PathFinder2 for a route around the component boxes on
 * the canvas, and exposes the resulting geometry, arrow angle and colour for a template to bind.
 * Selecting or highlighting it recolours it, raises its Z order and bumps a highlight count on
 * both connectors' view-models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.UI.SmartComponents
{
  public class PathControl : Control,INotifyPropertyChanged
  {
    /// <summary>
    /// Holds the IOConnection or PropertyBinding given to the second constructor; it stays null for
    /// a path built with the first one.
    /// </summary>
    public Object ConnectionOrBinding { get; private set; }

    static PathControl()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(PathControl), new FrameworkPropertyMetadata(typeof(PathControl)));
    }

    private ConnectionType _type;
    private Brush _pathColor = Brushes.Gray;
    private FrameworkElement _sourceControl;
    private FrameworkElement _targetControl;
    private string _sourceItem;
    private string _targetItem;
    private Point _sourcePosition;
    private Point _targetPosition;
    private PathGeometry _pathGeometry;
    /// <summary>
    /// Copied into every ConnectorInfo this path builds; changing it through CenterOffset forces a
    /// redraw.
    /// </summary>
    private Point _centerOffset = new Point(0, 0);
    private double _arrowAngle;
    private bool _selected;
    private bool _highlighted;
    /// <summary>
    /// Passed unchanged to PathFinder2 with each routing request.
    /// </summary>
    private int _midOffset;

    /// <summary>
    /// Colours per kind and state: pale when idle, mid when highlighted, strong when selected;
    /// connections are green and bindings red.
    /// </summary>
    private static Brush connectionPale = new SolidColorBrush(Color.FromRgb(185, 210, 191));
    private static Brush connectionMid = new SolidColorBrush(Color.FromRgb(123, 173, 127));
    private static Brush connectionStrong = Brushes.DarkGreen;
    private static Brush bindingPale = new SolidColorBrush(Color.FromRgb(220, 185, 191));
    private static Brush bindingMid = new SolidColorBrush(Color.FromRgb(193, 123, 127));
    private static Brush bindingStrong = Brushes.DarkRed;

    /// <summary>
    /// Starts a path with only a source end; the target item is empty, so UpdatePath draws to
    /// TargetPosition, which UpdateConnection sets.
    /// </summary>
    internal PathControl(ConnectionType type, FrameworkElement srcControl, String srcItem)
    {
      _type = type;
      this.SourceControl = srcControl;
      _sourceItem = srcItem;
      this.TargetControl = null;
      _targetItem = "";
      _midOffset = 0;
    }

    /// <summary>
    /// The kind and both item names come from the object's runtime type: IOConnection gives signal
    /// names, PropertyBinding gives property names, and anything else throws ArgumentException
    /// before the controls are attached.
    /// </summary>
    internal PathControl(object connectionOrBinding, FrameworkElement srcControl, FrameworkElement tgtControl, Int32 midOffset)
    {
      this.ConnectionOrBinding = connectionOrBinding;

      { // extract given item from binding
        IOConnection conn = connectionOrBinding as IOConnection;
        if(conn != null)
        {
          _type = ConnectionType.Connection;
          _sourceItem = conn.SourceSignal;
          _targetItem = conn.TargetSignal;
        }
        else
        {
          PropertyBinding pb = connectionOrBinding as PropertyBinding;
          if(pb != null)
          {
            _type = ConnectionType.Binding;
            _sourceItem = pb.SourceProperty;
            _targetItem = pb.TargetProperty;
          }
          else
            throw new ArgumentException();
        }
      }

      this.SourceControl = srcControl;
      this.TargetControl = tgtControl;
      _midOffset = midOffset;
    }

    public FrameworkElement SourceControl
    {
      get
      {
        return _sourceControl;
      }

      // Moves the LayoutUpdated subscription from the old control to the new one, so only the
      // current ends trigger redraws; -= works because handlers with the same target and method
      // compare equal.
      set
      {
        if(value != _sourceControl)
        {
          if(_sourceControl != null)
          {
            _sourceControl.LayoutUpdated -= new EventHandler(connector_LayoutUpdated);
          }
          _sourceControl = value;
          if(_sourceControl != null)
          {
            _sourceControl.LayoutUpdated += new EventHandler(connector_LayoutUpdated);
          }
        }
      }
    }

    public FrameworkElement TargetControl
    {
      get
      {
        return _targetControl;
      }

      set
      {
        if(value != _targetControl)
        {
          if(_targetControl != null)
          {
            _targetControl.LayoutUpdated -= new EventHandler(connector_LayoutUpdated);
          }
          _targetControl = value;
          if(_targetControl != null)
          {
            _targetControl.LayoutUpdated += new EventHandler(connector_LayoutUpdated);
          }
        }
      }
    }

    public ABB.Robotics.RobotStudio.ProjectObject SourceObject
    {
      get
      {
        // Gives null both when no control is set and when its DataContext is not a VmComponent.
        if(_sourceControl == null || !(_sourceControl.DataContext is VmComponent))
          return null;
        return ((VmComponent)_sourceControl.DataContext).Component;
      }
    }

    public ABB.Robotics.RobotStudio.ProjectObject TargetObject
    {
      get
      {
        if(_targetControl == null || !(_targetControl.DataContext is VmComponent))
          return null;
        return ((VmComponent)_targetControl.DataContext).Component;
      }
    }

    public String SourceItem
    {
      get { return _sourceItem; }
    }

    public String TargetItem
    {
      get { return _targetItem; }
    }

    public Point SourcePosition
    {
      get
      {
        return _sourcePosition;
      }

      // Private so positions only change through UpdatePath, which records the positions it has
      // just drawn.
      private set
      {
        if(value != _sourcePosition)
        {
          _sourcePosition = value;
          OnPropertyChanged("SourcePosition");
        }
      }
    }

    public Point TargetPosition
    {
      get
      {
        return _targetPosition;
      }

      private set
      {
        if(value != _targetPosition)
        {
          _targetPosition = value;
          OnPropertyChanged("TargetPosition");
        }
      }
    }

    public Point CenterOffset
    {
      get { return _centerOffset; }
      // Any change forces a redraw even though neither connector position has moved.
      set
      {
        if(value != _centerOffset)
        {
          _centerOffset = value;
          UpdatePath(true);
        }
      }
    }

    public PathGeometry PathGeometry
    {
      get
      {
        return _pathGeometry;
      }
      set
      {
        _pathGeometry = value;
        OnPropertyChanged("PathGeometry");
      }
    }

    public double ArrowAngle
    {
      get
      {
        return _arrowAngle;
      }
      set
      {
        _arrowAngle = value;
        OnPropertyChanged("ArrowAngle");
      }
    }

    public Brush PathColor
    {
      // Computed from state, with no backing field; Selected takes precedence over Highlighted, so
      // Highlighted and Selected raise its change themselves.
      get
      {
        switch(_type)
        {
          case ConnectionType.Connection:
            if(Selected)
              return connectionStrong;
            else if(Highlighted)
              return connectionMid;
            else
              return connectionPale;
          case ConnectionType.Binding:
            if(Selected)
              return bindingStrong;
            else if(Highlighted)
              return bindingMid;
            else
              return bindingPale;
          default:
            return Brushes.Gray;
        }
      }
    }

    public Boolean Highlighted
    {
      get { return _highlighted; }
      set
      {
        // The change guard keeps connector counts balanced: each switch to true adds 1 and each
        // switch back subtracts 1, so a path that is both selected and highlighted holds 2 on each
        // connector.
        if(value != _highlighted)
        {
          _highlighted = value;
          OnPropertyChanged("PathColor");
          UpdateConnectors(value);
          UpdateZ();
        }
      }
    }

    public Boolean Selected
    {
      get { return _selected; }
      set
      {
        if(_selected != value)
        {
          _selected = value;
          OnPropertyChanged("PathColor");
          UpdateConnectors(value);
          UpdateZ();
        }
      }
    }

    /// <summary>
    /// Adds or removes one unit of highlight on the view-model of each connector, skipping ends
    /// whose connector or view-model is missing or does not implement IHighlight.
    /// </summary>
    private void UpdateConnectors(Boolean highlight)
    {
      IHighlight src = FindConnectorContext(_sourceControl, _sourceItem) as IHighlight;
      if(src != null)
        src.IncHighlight((highlight ? 1 : -1));
      IHighlight tgt = FindConnectorContext(_targetControl, _targetItem) as IHighlight;
      if(tgt != null)
        tgt.IncHighlight((highlight ? 1 : -1));
    }

    private void UpdateZ()
    {
      // Base layer 1, plus one each for highlight and selection, so a selected and highlighted
      // path sits at Z 3, above idle ones.
      Int32 z = 1 + (Highlighted ? 1 : 0) + (Selected ? 1 : 0);
      DesignerCanvas canvas = DesignerCanvas.GetDesignerCanvas(this);
      if(canvas != null)
        canvas.SetZ(this, z);
    }

    public ConnectionType ConnectionType
    {
      get { return _type; }
    }

    #region update connection

    /// <summary>
    /// LayoutUpdated fires often, so this passes force=false and the geometry is rebuilt only when
    /// a connector has moved.
    /// </summary>
    private void connector_LayoutUpdated(object sender, EventArgs e)
    {
      UpdatePath(false);
    }

    /// <summary>
    /// Both ends must resolve; without a target control a zero-size, left-facing target is
    /// synthesised at TargetPosition and always redrawn. Positions are stored after drawing, so the
    /// next comparison is against what was last drawn.
    /// </summary>
    public void UpdatePath(Boolean force)
    {
      ConnectorInfo? sourceInfo = GetConnectorInfo(_sourceControl, _sourceItem, false);
      ConnectorInfo? targetInfo = GetConnectorInfo(_targetControl, _targetItem, true);

      if(_targetControl == null)
      {
        targetInfo = new ConnectorInfo()
        {
          CenterOffset = new Point(0, 0),
          DesignerItemLeft = _targetPosition.X,
          DesignerItemSize = new Size(0, 0),
          DesignerItemTop = _targetPosition.Y,
          Orientation = ConnectorOrientation.Left,
          Position = _targetPosition
        };
      }

      // Redraw geometry only if forced, if a position has changed or if there is no target control
      if(sourceInfo != null && targetInfo != null)
      {
        if(force
          || sourceInfo.Value.Position != _sourcePosition
          || targetInfo.Value.Position != _targetPosition
          || _targetControl == null
          )
        {
          UpdateGeometry(sourceInfo.Value, targetInfo.Value);
          SourcePosition = sourceInfo.Value.Position;
          TargetPosition = targetInfo.Value.Position;
        }
      }
    }

    private object FindConnectorContext(FrameworkElement ctrl, String item)
    {
      FrameworkElement fe = FindConnector(ctrl, item);
      if(fe == null)
        return null;
      return fe.DataContext;
    }

    /// <summary>
    /// A connection looks up signal rows and a binding looks up property rows; a control that lacks
    /// the matching interface gives null.
    /// </summary>
    private FrameworkElement FindConnector(FrameworkElement ctrl, String item)
    {
      if(_type == ConnectionType.Connection && ctrl is IHasSignalControls)
        return ((IHasSignalControls)ctrl).FindSignalControl(item);
      if(_type == ConnectionType.Binding && ctrl is IHasPropertyControls)
        return ((IHasPropertyControls)ctrl).FindPropertyControl(item);
      return null;
    }

    /// <summary>
    /// Returns null when the connector cannot be found, placed, or lies inside the canvas view
    /// without a designer item. The target flag picks the left edge for targets and the right edge
    /// for sources.
    /// </summary>
    private ConnectorInfo? GetConnectorInfo(FrameworkElement ctrl, String item, Boolean target)
    {
      FrameworkElement connector = FindConnector(ctrl, item);
      if(connector == null)
        return null;
      var info = new ConnectorInfo();
      FrameworkElement designerItem = DesignerCanvas.GetDesignerItem(connector);
      if(designerItem != null)
      {
        info.Orientation = (target ? ConnectorOrientation.Left : ConnectorOrientation.Right);
        info.DesignerItemLeft = Canvas.GetLeft(designerItem);
        info.DesignerItemTop = Canvas.GetTop(designerItem);
        info.DesignerItemSize = new Size(designerItem.RenderSize.Width, designerItem.RenderSize.Height);
        info.CenterOffset = _centerOffset;
        DesignerCanvas canvas = DesignerCanvas.GetDesignerCanvas(connector);
        if(canvas != null)
        {
          // The connector's centre is snapped onto the item's edge on its facing side; e.g. a
          // source on an item at Left 100 with width 200 gets X 300 at the connector's centre
          // height.
          Point location = new Point(connector.ActualWidth * 0.5, connector.ActualHeight * 0.5);
          location = connector.TransformToAncestor(canvas).Transform(location);
          switch(info.Orientation)
          {
            case ConnectorOrientation.Left:
              location.X = info.DesignerItemLeft;
              break;
            case ConnectorOrientation.Top:
              location.Y = info.DesignerItemTop;
              break;
            case ConnectorOrientation.Right:
              location.X = info.DesignerItemLeft + designerItem.ActualWidth;
              break;
            case ConnectorOrientation.Bottom:
              location.Y = info.DesignerItemTop + designerItem.ActualHeight;
              break;
          }
          info.Position = location;
        }
      }
      else
      {
        // For a connector outside any designer item the anchor is one third across for a source
        // and two thirds for a target, then clamped onto the canvas border it lies beyond.
        Point location = new Point(connector.ActualWidth * (target ? 0.666 : 0.333), connector.ActualHeight * 0.5);
        DesignerCanvas canvas = DesignerCanvas.GetDesignerCanvas(this);
        try
        {
          // TransformToVisual throws when the two elements share no visual tree, so this is
          // checked first and any other failure also yields null.
          if(false == CommonAncestor(connector, canvas))
            return null;
          location = connector.TransformToVisual(canvas).Transform(location);
        }
        catch
        {
          return null;
        }
        info.Orientation = ConnectorOrientation.None;
        // The facing side points back into the canvas: a point left of it is pinned to X 0 and
        // faces Right, and only the first crossed border is used.
        if(location.X < 0)
        {
          location.X = 0;
          info.Orientation = ConnectorOrientation.Right;
        }
        else if(location.X > canvas.ActualWidth)
        {
          location.X = canvas.ActualWidth;
          info.Orientation = ConnectorOrientation.Left;
        }
        else if(location.Y < 0)
        {
          location.Y = 0;
          info.Orientation = ConnectorOrientation.Bottom;
        }
        else if(location.Y > canvas.ActualHeight)
        {
          location.Y = canvas.ActualHeight;
          info.Orientation = ConnectorOrientation.Top;
        }
        else
          return null;

        info.Position = location;
        info.DesignerItemLeft = location.X;
        info.DesignerItemTop = location.Y;
        info.DesignerItemSize = new Size(0, 0);
        info.CenterOffset = _centerOffset;
      }
      return info;
    }

    /// <summary>
    /// Records every ancestor of the first element, itself included, then walks up from the second
    /// until one is found in that list.
    /// </summary>
    private Boolean CommonAncestor(DependencyObject elem1, DependencyObject elem2)
    {
      var visualBranch1 = new List<DependencyObject>();
      for(; elem1 != null; elem1 = VisualTreeHelper.GetParent(elem1))
        visualBranch1.Add(elem1);

      for(; elem2 != null; elem2 = VisualTreeHelper.GetParent(elem2))
        if(visualBranch1.Contains(elem2))
          return true;
      return false;
    }

    private void UpdateGeometry(ConnectorInfo sourceInfo, ConnectorInfo targetInfo)
    {
      try
      {
        var otherItems = new List<Rect>();
        // Every ComponentControl on the canvas becomes an obstacle rectangle for routing; other
        // children are ignored.
        foreach(object obj in DesignerCanvas.GetDesignerCanvas(this).Children)
        {
          ComponentControl componentCtrl = obj as ComponentControl;
          if(componentCtrl != null)
          {
            otherItems.Add(DesignerCanvas.GetActualRect(componentCtrl));
          }
        }

        PathGeometry geometry = new PathGeometry();
        List<Point> points = PathFinder2.FindPath(sourceInfo, targetInfo, otherItems, _midOffset);
        if(points != null && points.Count > 0)
        {
          PathFigure figure = new PathFigure();
          // The first point starts the figure and the rest form one stroked polyline; removing by
          // value removes index 0 here because that is the first match.
          figure.StartPoint = points[0];
          points.Remove(points[0]);
          PolyLineSegment segment = new PolyLineSegment(points, true);
          figure.Segments.Add(segment);
          geometry.Figures.Add(figure);
          PathGeometry = geometry;
        }
      }
      catch { }

      // The arrow points into the target's facing side: Left gives 0 (pointing right), Top 90,
      // Bottom 270; with no side (None) the previous angle stays.
      switch(targetInfo.Orientation)
      {
        case ConnectorOrientation.Left:
          ArrowAngle = 0;
          break;
        case ConnectorOrientation.Right:
          ArrowAngle = 180;
          break;
        case ConnectorOrientation.Top:
          ArrowAngle = 90;
          break;
        case ConnectorOrientation.Bottom:
          ArrowAngle = 270;
          break;
      }
    }

    #endregion

    private void OnPropertyChanged(string name)
    {
      if(PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Position is set before the control so that a null control draws to that point; UpdatePath
    /// then always redraws, because a missing target control bypasses the change check.
    /// </summary>
    internal void UpdateConnection(Point targetPosition, FrameworkElement targetControl, string targetItem)
    {
      TargetPosition = targetPosition;
      TargetControl = targetControl;
      _targetItem = targetItem;
      UpdatePath(false);
    }
  }
}
