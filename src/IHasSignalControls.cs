/*
 * Lets callers ask an implementer for a WPF element by signal name.
 */
using System.Windows;

namespace RobotStudio.UI.SmartComponents
{
	internal interface IHasSignalControls
	{
		FrameworkElement FindSignalControl(string name);
	}
}
