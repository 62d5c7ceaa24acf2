/*
 * Shows a checkable tree of a project object, its children and the kinds of state each one
 * carries. Beside the tree, a flat list groups the distinct state kinds found under the selected
 * nodes. SetRoot builds the tree through the recursive BuildTreeRec, and the model's Populate
 * event hands nodes to SavedStateHelper.PopulateNode. Selection or check changes in the tree
 * schedule one deferred rebuild of the list, and checking a list item pushes its value onto every
 * matching node under the selection. The Show Internal checkbox adds or removes the graphic
 * children of protected and base smart components.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;
using ABBInternal.StationLogic;
using RobotStudio.API.Internal;
using Frame = ABB.Robotics.RobotStudio.Stations.Frame;

namespace RobotStudio.UI.SmartComponents
{
    /// <summary>
    /// Interaction logic for StateTreeControl.xaml
    /// </summary>
    public partial class StateTreeControl : UserControl
    {
        /// <summary>
        /// Raised only when the IsChecked property of the root node changes, not for any other
        /// node.
        /// </summary>
        public event EventHandler AnyItemChecked;

        /// <summary>
        /// Backing collection for the state list, holding header rows with their state items after
        /// them; bound as the list's DataContext.
        /// </summary>
        readonly ObservableCollection<StateListItem> _listStates = new ObservableCollection<StateListItem>();
        WpfTreeModel _model;
        /// <summary>
        /// True while an UpdateStateList call is posted but has not yet run, so a burst of property
        /// changes leads to a single rebuild.
        /// </summary>
        bool _updateStateList;

        public StateTreeControl()
        {
            InitializeComponent();
            _model = new WpfTreeModel();
            _model.Populate += _model_Populate;
            _model.NodePropertyChanged += _model_NodePropertyChanged;
            treeView.TreeModel = _model;
            listStates.DataContext = _listStates;
        }

        public void SetRoot(ProjectObject root)
        {
            BuildTreeRec(root, _model.Root);
            // Selecting the top node schedules a state list rebuild covering the whole tree. A
            // second SetRoot call adds another top-level node, while RootNode still returns the
            // first.
            RootNode.IsSelected = true;
        }

        void StateListItem_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox check = e.OriginalSource as CheckBox;
            StateListItem item = check.DataContext as StateListItem;
            // The handler is detached while node check states are set, so the resulting IsChecked
            // notifications neither schedule list rebuilds nor raise AnyItemChecked.
            _model.NodePropertyChanged -= _model_NodePropertyChanged;
            // Matches nodes by exact States value below each selected node. For example, checking
            // the Visibility item sets every Visibility node under the selection.
            foreach (StateTreeNode node in _model.SelectedNodes.SelectMany(n => n.Descendants<StateTreeNode>().Where(n1 => n1.States == item.States)))
            {
                ((WpfCheckedTreeNode)node).IsChecked = check.IsChecked;
            }
            _model.NodePropertyChanged += _model_NodePropertyChanged;
        }

        void _model_NodePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected" || e.PropertyName == "IsChecked")
            {
                if (!_updateStateList)
                {
                    _updateStateList = true;
                    // Posted to the current synchronization context, so the rebuild runs after the
                    // current batch of changes and reads the final tree state.
                    System.Threading.SynchronizationContext.Current.Post(_ => UpdateStateList(), null);
                }
            }
            if (e.PropertyName == "IsChecked" && sender == RootNode)
            {
                if (AnyItemChecked != null)
                {
                    AnyItemChecked(this, EventArgs.Empty);
                }
            }
        }

        async void _model_Populate(WpfTreeNode obj)
        {
            // This is an async void handler, so nothing else can observe its exceptions;
            // population failures are caught and logged here instead.
            try
            {
                await SavedStateHelper.PopulateNode(obj as StateTreeNode);
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }
        }

        void ShowInternal_Checked(object sender, RoutedEventArgs e)
        {
            // Adds back the graphic children that BuildTreeRec skipped for protected and base
            // smart components while Show Internal was off.
            foreach (StateTreeNode node in _model.Root.Descendants<StateTreeNode>())
            {
                SmartComponent comp = node.Tag as SmartComponent;
                if (comp != null)
                {
                    if (comp.IsProtected || comp.IsBaseComponent)
                    {
                        foreach (GraphicComponent child in comp.GraphicComponents)
                        {
                            BuildTreeRec(child, node);
                        }
                    }
                }
            }
            // Called directly instead of posted, so the list reflects the added nodes at once.
            UpdateStateList();
        }

        void ShowInternal_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (StateTreeNode node in _model.Root.Descendants<StateTreeNode>())
            {
                SmartComponent comp = node.Tag as SmartComponent;
                if (comp != null)
                {
                    if (comp.IsProtected || comp.IsBaseComponent)
                    {
                        // Removes only children tagged with a graphic component and keeps the
                        // state category nodes.
                        node.Children.RemoveWhere(c => c.Tag is GraphicComponent);
                    }
                }
            }
            UpdateStateList();
        }

        void UpdateStateList()
        {
            // Rebuilds from scratch. Every descendant of a selected node that carries a state kind
            // contributes to exactly one item per distinct States value.
            _listStates.Clear();
            StateListItem controllerStateHeader = null;
            StateListItem objectStateHeader = null;
            foreach (StateTreeNode node in _model.SelectedNodes.SelectMany(n => n.Descendants<StateTreeNode>().Where(n1 => n1.States != ObjectStates.None)))
            {
                ObjectStates states = node.States;
                StateListItem item = _listStates.FirstOrDefault(i => i.States == states);
                if (item == null)
                {
                    // A new item takes the check state of the first node found with that state
                    // kind.
                    item = new StateListItem { States = states, IsChecked = ((WpfCheckedTreeNode)node).IsChecked, Text = GetStateName(states) };
                    if ((states & ObjectStates.ObjectStateMask) > 0)
                    {
                        if (objectStateHeader == null)
                        {
                            objectStateHeader = new StateListItem { Text = UI.SmartComponents.Resources.ObjectStates, IsHeader = true };
                            _listStates.Add(objectStateHeader);
                        }
                        // Each item is inserted right after its group header, so within a group
                        // items appear in reverse order of discovery. For example, finding
                        // IOSignal and then Visibility lists Visibility first.
                        _listStates.Insert(_listStates.IndexOf(objectStateHeader) + 1, item);
                    }
                    if ((states & ObjectStates.ControllerStateMask) > 0)
                    {
                        if (controllerStateHeader == null)
                        {
                            controllerStateHeader = new StateListItem { Text = UI.SmartComponents.Resources.ControllerStates, IsHeader = true };
                            _listStates.Add(controllerStateHeader);
                        }
                        _listStates.Insert(_listStates.IndexOf(controllerStateHeader) + 1, item);
                    }
                }
                else if (item.IsChecked != ((WpfCheckedTreeNode)node).IsChecked)
                {
                    // When nodes sharing a state kind disagree, the item shows the indeterminate
                    // value null.
                    item.IsChecked = null;
                }
            }
            // Cleared at the end so the next property change can post a new rebuild.
            _updateStateList = false;
        }

        /// <summary>
        /// Creates a node for obj with child nodes for each state kind it carries and recurses into
        /// graphic components, frames and controllers. The node is attached only if it has children
        /// or its parent is the model root, so objects without state are pruned.
        /// </summary>
        void BuildTreeRec(ProjectObject obj, WpfTreeNode parent)
        {
            // New nodes start checked only when the parent is a checked-tree node whose IsChecked
            // is exactly true; parents that are null or false give unchecked nodes.
            bool checkAll = ((parent as WpfCheckedTreeNode)?.IsChecked) == true;
            StateTreeNode node = new StateTreeNode(obj, obj.Name, obj.GetType().Name, checkAll);
            if (obj is IHasDynamicProperties props)
            {
                // Grouping nodes use ObjectStates.None, so UpdateStateList skips them. Only the
                // per-property leaves carry a state kind.
                StateTreeNode propNode = new StateTreeNode(ObjectStates.None, UI.SmartComponents.Resources.ObjectStates_DynamicPropertyValues, "Properties", checkAll);
                foreach (DynamicProperty p in props.Properties)
                {
                    StateTreeNode pNode = new StateTreeNode(ObjectStates.DynamicProperty, p.Name, null, checkAll);
                    propNode.Children.Add(pNode);
                }
                // Empty groups are dropped.
                if (propNode.Children.Count > 0)
                {
                    node.Children.Add(propNode);
                }
            }
            if (obj is IHasIOSignals ios)
            {
                StateTreeNode sigNode = new StateTreeNode(ObjectStates.None, UI.SmartComponents.Resources.ObjectStates_IOSignalValues, "IOSystem", checkAll);
                foreach (IOSignal s in ios.IOSignals)
                {
                    StateTreeNode sNode = new StateTreeNode(ObjectStates.IOSignal, s.Name, null, checkAll);
                    sigNode.Children.Add(sNode);
                }
                if (sigNode.Children.Count > 0)
                {
                    node.Children.Add(sigNode);
                }
            }
            if (obj is GraphicComponent)
            {
                // Graphic components inside a mechanism get only a visibility node, with no
                // transform node.
                if (obj.GetInternalParentOfType<Mechanism>(false) == null)
                {
                    node.Children.Add(new StateTreeNode(ObjectStates.TransformAndAttachment, UI.SmartComponents.Resources.ObjectStates_TransformAndAttachment, "Position", checkAll));
                }
                node.Children.Add(new StateTreeNode(ObjectStates.Visibility, UI.SmartComponents.Resources.ObjectStates_Visibility, "Camera", checkAll));
            }
            if (obj is Frame)
            {
                // Frames whose parent is a mechanism link likewise get only a visibility node.
                if (!(obj.Parent is IMechanismLink))
                {
                    node.Children.Add(new StateTreeNode(ObjectStates.TransformAndAttachment, UI.SmartComponents.Resources.ObjectStates_TransformAndAttachment, "Position", checkAll));
                }
                node.Children.Add(new StateTreeNode(ObjectStates.Visibility, UI.SmartComponents.Resources.ObjectStates_Visibility, "Camera", checkAll));
            }
            // Mechanisms that report no joint values get no joint node.
            if (obj is Mechanism mechanism && mechanism.GetJointValues().Length != 0)
            {
                node.Children.Add(new StateTreeNode(ObjectStates.JointValue, UI.SmartComponents.Resources.ObjectStates_JointValues,"Joint", checkAll));
            }
            if (obj is IHasGraphicComponents graphics)
            {
                SmartComponent comp = obj as SmartComponent;
                // Children of protected or base smart components are listed only when Show
                // Internal is checked. Other containers always recurse.
                if (checkShowInternal.IsChecked == true || comp == null || !(comp.IsBaseComponent || comp.IsProtected))
                {
                    foreach (GraphicComponent child in graphics.GraphicComponents)
                    {
                        BuildTreeRec(child, node);
                    }
                }
            }
            if (obj is IHasFrames frames)
            {
                foreach (Frame child in frames.Frames)
                {
                    BuildTreeRec(child, node);
                }
            }
            if (obj is Station station)
            {
                foreach (RsIrc5Controller controller in station.Irc5Controllers)
                {
                    BuildTreeRec(controller, node);
                }
            }
            if (obj is RsIrc5Controller irc5Controller)
            {
                node.Children.Add(new StateTreeNode(ObjectStates.ControllerSignalValue, UI.SmartComponents.Resources.ObjectStates_ControllSignalValues, "IOSystem", checkAll) { DelayPopulate = true });
                foreach (RsTask task in irc5Controller.Tasks)
                {
                    StateTreeNode tNode = new StateTreeNode(ObjectStates.None, task.Name, "RsTask", checkAll);
                    tNode.Children.Add(new StateTreeNode(ObjectStates.ControllerVariableValue, UI.SmartComponents.Resources.ObjectStates_ControllerVariableValues, "Properties", checkAll) { DelayPopulate = true });
                    node.Children.Add(tNode);
                }
            }
            // Controllers always receive a signal child, so every controller stays in the tree.
            if (node.Children.Count > 0 || parent == _model.Root)
            {
                parent.Children.Add(node);
            }
        }

        /// <summary>
        /// Maps a single state kind to its display text. Combined or unlisted values, None
        /// included, throw ArgumentException.
        /// </summary>
        string GetStateName(ObjectStates states)
        {
            switch (states)
            {
                case ObjectStates.ControllerSignalValue:
                    return UI.SmartComponents.Resources.ObjectStates_ControllSignalValues;
                case ObjectStates.ControllerVariableValue:
                    return UI.SmartComponents.Resources.ObjectStates_ControllerVariableValues;
                case ObjectStates.DynamicProperty:
                    return UI.SmartComponents.Resources.ObjectStates_DynamicPropertyValues;
                case ObjectStates.IOSignal:
                    return UI.SmartComponents.Resources.ObjectStates_IOSignalValues;
                case ObjectStates.JointValue:
                    return UI.SmartComponents.Resources.ObjectStates_JointValues;
                case ObjectStates.Transform:
                    return UI.SmartComponents.Resources.ObjectStates_Transform;
                case ObjectStates.TransformAndAttachment:
                    return UI.SmartComponents.Resources.ObjectStates_TransformAndAttachment;
                case ObjectStates.Visibility:
                    return UI.SmartComponents.Resources.ObjectStates_Visibility;
                default:
                    throw new ArgumentException("states");
            }
        }

        /// <summary>
        /// First throws InvalidOperationException if SetRoot has not added any node yet.
        /// </summary>
        public StateTreeNode RootNode => _model.Root.Children.First() as StateTreeNode;
    }

    /// <summary>
    /// One row of the state list, either a header or a three-state checkbox item for one state
    /// kind.
    /// </summary>
    public class StateListItem : INotifyPropertyChanged
    {
        bool? _checked;

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public string Text { get; set; }
        public ObjectStates States { get; set; }
        public bool IsHeader { get; set; }
        public string ItemTemplate => IsHeader ? "itemHeaderTemplate" : "itemCheckTemplate";

        public bool? IsChecked
        {
            get => _checked;
            set
            {
                // Notifies on every set, even when the value is unchanged.
                _checked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }
    }
}
