// Stand-in for the host program's API: saving and restoring object states (not the host's code).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;

namespace ABBInternal.StationLogic
{
    [Flags]
    public enum ObjectStates
    {
        None = 0,
        Transform = 1,
        TransformAndAttachment = 2,
        Visibility = 4,
        JointValue = 8,
        DynamicProperty = 16,
        IOSignal = 32,
        ObjectStateMask = 63,
        ControllerSignalValue = 64,
        ControllerVariableValue = 128,
        ControllerStateMask = 192,
    }

    /// <summary>An object node (Tag is the object) or a state node (States, Text names the item).</summary>
    public class StateTreeNode : WpfCheckedTreeNode
    {
        /// <summary>The image key names the host's picture for the node; the stand-in shows none.</summary>
        public StateTreeNode(ProjectObject obj, string text, string imageKey, bool isChecked)
        {
            Tag = obj;
            Text = text;
            IsChecked = isChecked;
        }

        public StateTreeNode(ObjectStates states, string text, string imageKey, bool isChecked)
        {
            States = states;
            Text = text;
            IsChecked = isChecked;
        }

        public ObjectStates States { get; }

        /// <summary>The object the node belongs to: its own Tag or its nearest parent's.</summary>
        internal ProjectObject Object => Tag as ProjectObject ?? (Parent as StateTreeNode)?.Object;
    }

    public static class SavedStateHelper
    {
        /// <summary>
        /// Records the values of the dynamic properties and I/O signals checked in the tree into a
        /// state of that name in the owner's saved states, replacing one of the same name. Other
        /// kinds of state (positions, visibility, controllers) have no values in the stand-in.
        /// </summary>
        public static Task SaveStates(ProjectObject owner, StateTreeNode root, string name, string description)
        {
            List<Action> restore = new List<Action>();
            foreach (StateTreeNode node in new[] { root }.Concat(root.Descendants<StateTreeNode>()).Where(n => n.IsChecked == true))
            {
                string item = node.Text;
                if (node.States == ObjectStates.DynamicProperty && node.Object is IHasDynamicProperties properties)
                {
                    object value = properties.Properties[item].Value;
                    restore.Add(() => properties.Properties[item]?.TrySetValue(value));
                }
                else if (node.States == ObjectStates.IOSignal && node.Object is IHasIOSignals signals)
                {
                    object value = signals.IOSignals[item].Value;
                    restore.Add(() => signals.IOSignals[item]?.TrySetValue(value));
                }
            }
            SavedStateCollection states = (owner as Project)?.SavedStates ?? ((SmartComponent)owner).SavedStates;
            states.Set(new SavedState(name, description, restore));
            return Task.CompletedTask;
        }

        /// <summary>Fills a controller's signal node with its configured signals.</summary>
        public static Task PopulateNode(StateTreeNode node)
        {
            if (node.States == ObjectStates.ControllerSignalValue && node.Object is RsIrc5Controller controller)
            {
                foreach (var signal in controller.ConfiguredSignals)
                    node.Children.Add(new StateTreeNode(ObjectStates.ControllerSignalValue, signal.Name, null, node.IsChecked == true));
            }
            return Task.CompletedTask;
        }
    }
}
