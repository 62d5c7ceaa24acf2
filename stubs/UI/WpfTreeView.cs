// Stand-in for the host program's API: its WPF tree view, showing a WpfTreeModel with check
// boxes (not the host's code).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace ABB.Robotics.RobotStudio.UI
{
    public class WpfTreeView : TreeView
    {
        WpfTreeModel _model;

        public WpfTreeView()
        {
            FrameworkElementFactory check = new FrameworkElementFactory(typeof(CheckBox));
            check.SetBinding(ContentControl.ContentProperty, new Binding(nameof(WpfTreeNode.Text)));
            check.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(WpfCheckedTreeNode.IsChecked)));
            ItemTemplate = new HierarchicalDataTemplate { ItemsSource = new Binding(nameof(WpfTreeNode.Children)), VisualTree = check };
            Style itemStyle = new Style(typeof(TreeViewItem));
            itemStyle.Setters.Add(new Setter(TreeViewItem.IsSelectedProperty, new Binding(nameof(WpfTreeNode.IsSelected)) { Mode = BindingMode.TwoWay }));
            ItemContainerStyle = itemStyle;
            AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler((s, e) =>
            {
                if ((e.OriginalSource as TreeViewItem)?.DataContext is WpfTreeNode node)
                    _model?.Expand(node);
            }));
        }

        public WpfTreeModel TreeModel
        {
            get => _model;
            set
            {
                _model = value;
                ItemsSource = value?.Root.Children;
            }
        }
    }
}
