/*
 * Abstract WinForms panel that lets a dialog ask for the chosen object and signal name, and for
 * the I/O signal type of the current choice.
 */
using System.Windows.Forms;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.UI;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace RobotStudio.UI.SmartComponents
{
    abstract class BasePanel : Panel
    {
        internal abstract bool GetData(IHasGraphicComponents parent, bool source, string input, out ProjectObject obj, out string signal);
        internal abstract IOSignalType? GetSignalType(bool source);
    }
}
