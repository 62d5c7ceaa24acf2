/*
 * Declares one method, IncHighlight, which takes an integer; each implementer defines its effect.
 */
namespace RobotStudio.UI.SmartComponents
{
	internal interface IHighlight
	{
		void IncHighlight(int val);
	}
}
