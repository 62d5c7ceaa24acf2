/*
 * Lets callers ask an implementer for a WPF element by property name.
 */
using System.Windows;

namespace RobotStudio.UI.SmartComponents
{
	internal interface IHasPropertyControls
	{
		FrameworkElement FindPropertyControl(string name);
	}
}
