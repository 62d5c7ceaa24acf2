/*
 * A read-only arrow between two fixed points: the constructor stores both points and derives the
 * arrow's rotation in degrees, and a styled template can bind to these values through
 * property-change notifications.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace RobotStudio.UI.SmartComponents
{
  public class ArrowControl : Control,INotifyPropertyChanged
  {
    private Point sourcePosition;
    private Point targetPosition;
    private double arrowAngle;

    static ArrowControl()
    {
      // Makes WPF look up the default style keyed to ArrowControl instead of the base Control
      // style, so the arrow's visuals come from that style.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ArrowControl), new FrameworkPropertyMetadata(typeof(ArrowControl)));
    }

    public ArrowControl(Point start, Point end)
    {
      this.SourcePosition = start;
      this.TargetPosition = end;
      // Atan2 gives radians, which are scaled to degrees; with WPF's downward Y axis, start (0,0)
      // to end (10,10) gives 45, and (0,10) to (100,10) gives 0.
      this.ArrowAngle = (180/Math.PI) * Math.Atan2((end.Y - start.Y), (end.X - start.X));
    }

    public Point SourcePosition
    {
      get
      {
        return sourcePosition;
      }

      private set
      {
        // Notifies only on a real change, so re-assigning an equal point does not make bindings
        // update.
        if(value != sourcePosition)
        {
          sourcePosition = value;
          OnPropertyChanged("SourcePosition");
        }
      }
    }

    public Point TargetPosition
    {
      get
      {
        return targetPosition;
      }

      private set
      {
        if(value != targetPosition)
        {
          targetPosition = value;
          OnPropertyChanged("TargetPosition");
        }
      }
    }

    public Brush PathColor
    {
      get
      {
        return Brushes.Gray;
      }
    }

    public double ArrowAngle
    {
      get
      {
        return arrowAngle;
      }
      set
      {
        // Unlike the position setters, this notifies on every assignment, even when the value is
        // equal.
        arrowAngle = value;
        OnPropertyChanged("ArrowAngle");
      }
    }

    private void OnPropertyChanged(string name)
    {
      if(PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
  }
}
