/*
 * Lists the sides a connector can face, plus None for no side.
 */
namespace RobotStudio.UI.SmartComponents
{
    internal enum ConnectorOrientation
    {
        None,
        Left,
        Top,
        Right,
        Bottom,
    }
}
