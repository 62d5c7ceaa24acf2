// Stand-in for the host program's API: the model of its WPF tree view (not the host's code).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ABB.Robotics.RobotStudio.UI
{
    public class WpfTreeModel
    {
        public WpfTreeModel() => Root = new WpfTreeNode { Model = this };

        /// <summary>Raised when a node marked DelayPopulate is first expanded.</summary>
        public event Action<WpfTreeNode> Populate;
        /// <summary>Raised for a property change of any node; the sender is the node.</summary>
        public event PropertyChangedEventHandler NodePropertyChanged;

        public WpfTreeNode Root { get; }

        public IEnumerable<WpfTreeNode> SelectedNodes => Root.Descendants<WpfTreeNode>().Where(n => n.IsSelected);

        internal void RaiseNodePropertyChanged(WpfTreeNode node, PropertyChangedEventArgs e) => NodePropertyChanged?.Invoke(node, e);

        internal void Expand(WpfTreeNode node)
        {
            if (node.DelayPopulate)
            {
                node.DelayPopulate = false;
                Populate?.Invoke(node);
            }
        }
    }

    public class WpfTreeNode : INotifyPropertyChanged
    {
        bool _isSelected;

        public WpfTreeNode() => Children = new WpfTreeNodeCollection(this);

        public event PropertyChangedEventHandler PropertyChanged;

        public WpfTreeNodeCollection Children { get; }
        public WpfTreeNode Parent { get; internal set; }
        public object Tag { get; set; }
        public string Text { get; set; }
        /// <summary>The children are added when the node is first expanded.</summary>
        public bool DelayPopulate { get; set; }
        internal WpfTreeModel Model { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected)
                    return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>Every node below this one, depth first, of the given type.</summary>
        public IEnumerable<T> Descendants<T>() where T : WpfTreeNode
        {
            foreach (WpfTreeNode child in Children)
            {
                if (child is T t)
                    yield return t;
                foreach (T d in child.Descendants<T>())
                    yield return d;
            }
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventArgs e = new PropertyChangedEventArgs(name);
            PropertyChanged?.Invoke(this, e);
            WpfTreeNode root = this;
            while (root.Parent != null)
                root = root.Parent;
            root.Model?.RaiseNodePropertyChanged(this, e);
        }
    }

    public class WpfTreeNodeCollection : ObservableCollection<WpfTreeNode>
    {
        readonly WpfTreeNode _owner;

        internal WpfTreeNodeCollection(WpfTreeNode owner) => _owner = owner;

        public void RemoveWhere(Predicate<WpfTreeNode> match)
        {
            foreach (WpfTreeNode node in this.Where(n => match(n)).ToList())
                Remove(node);
        }

        protected override void InsertItem(int index, WpfTreeNode item)
        {
            item.Parent = _owner;
            base.InsertItem(index, item);
        }
    }

    /// <summary>
    /// Checking a node checks everything below it; a node with children is checked when all of
    /// them are, unchecked when none is, and null otherwise.
    /// </summary>
    public class WpfCheckedTreeNode : WpfTreeNode
    {
        bool? _isChecked = false;

        public bool? IsChecked
        {
            get => _isChecked;
            set => SetChecked(value, true);
        }

        void SetChecked(bool? value, bool down)
        {
            if (value == _isChecked)
                return;
            _isChecked = value;
            if (down && value.HasValue)
            {
                foreach (WpfCheckedTreeNode child in Children.OfType<WpfCheckedTreeNode>())
                    child.SetChecked(value, true);
            }
            OnPropertyChanged(nameof(IsChecked));
            if (Parent is WpfCheckedTreeNode parent)
            {
                List<bool?> states = parent.Children.OfType<WpfCheckedTreeNode>().Select(c => c.IsChecked).Distinct().ToList();
                parent.SetChecked(states.Count == 1 ? states[0] : null, false);
            }
        }
    }
}
