/*
 * Distinguishes connections from bindings, with Unknown at -1 for neither.
 */
namespace RobotStudio.UI.SmartComponents
{
    public enum ConnectionType
    {
        Unknown = -1,
        Connection = 0,
        Binding = 1,
    }
}
