/*
 * Describes one end of a connection path: the connector point, the bounds of the item it sits on
 * and the side it faces. GetOffsetPoint uses these to give a point pushed out past that side.
 */
using System.Windows;

namespace RobotStudio.UI.SmartComponents
{
  internal struct ConnectorInfo
  {
    public double DesignerItemLeft { get; set; }
    public double DesignerItemTop { get; set; }
    public Size DesignerItemSize { get; set; }
    public Point Position { get; set; }
    public Point CenterOffset { get; set; }
    public ConnectorOrientation Orientation { get; set; }

    /// <summary>
    /// Pushes the point past the item's edge on the facing side while keeping the other coordinate
    /// of Position; e.g. Left with DesignerItemLeft 100 and offset 20 gives X 80. With no known
    /// side, Position itself is returned.
    /// </summary>
    public Point GetOffsetPoint(double offset)
    {
      switch(Orientation)
      {
        case ConnectorOrientation.Bottom:
          return new Point(Position.X, DesignerItemTop + DesignerItemSize.Height + offset);
        case ConnectorOrientation.Left:
          return new Point(DesignerItemLeft - offset, Position.Y);
        case ConnectorOrientation.Right:
          return new Point(DesignerItemLeft + DesignerItemSize.Width + offset, Position.Y);
        case ConnectorOrientation.Top:
          return new Point(Position.X, DesignerItemTop - offset);
        default:
          return Position;
      }
    }
  }
}
