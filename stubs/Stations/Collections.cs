// Stand-in for the host program's API: the collections a station's objects hold (not the host's
// code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ABB.Robotics.RobotStudio.Stations
{
    /// <summary>An item that learns which object holds it.</summary>
    internal interface IOwnedItem
    {
        void SetParent(ProjectObject parent);
    }

    /// <summary>
    /// Holds its items in order, gives each its owner as Parent, raises Changed on add and remove
    /// and records the inverse of each change in the open undo step.
    /// </summary>
    public class ProjectItemCollection<T> : IEnumerable<T>, ICollection where T : class
    {
        readonly List<T> _items = new List<T>();
        readonly ProjectObject _owner;

        internal ProjectItemCollection(ProjectObject owner) => _owner = owner;

        public event CollectionChangedEventHandler Changed;

        public int Count => _items.Count;

        public void Add(T item) => Insert(_items.Count, item);

        /// <summary>An index outside the list throws.</summary>
        public void Insert(int index, T item)
        {
            _items.Insert(index, item);
            OnChanged(item, _owner, () => Remove(item));
        }

        public bool Remove(T item)
        {
            int index = _items.IndexOf(item);
            if (index < 0)
                return false;
            _items.RemoveAt(index);
            OnChanged(item, null, () => Insert(index, item));
            return true;
        }

        public int IndexOf(T item) => _items.IndexOf(item);

        public T[] ToArray() => _items.ToArray();

        void OnChanged(T item, ProjectObject parent, Action undo)
        {
            ProjectObject obj = item as ProjectObject;
            if (obj != null)
                obj.Parent = parent;
            else
                ((IOwnedItem)item).SetParent(parent);
            Project.UndoContext.Record(undo);
            Changed?.Invoke(this, new CollectionChangedEventArgs());
            if (obj != null)
                ProjectObject.RaiseChanged(obj, ProjectObjectChangeType.ParentChanged);
        }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        void ICollection.CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => _items;
    }

    /// <summary>Items looked up by name; a missing name gives null.</summary>
    public class NamedItemCollection<T> : ProjectItemCollection<T> where T : class
    {
        readonly Func<T, string> _name;

        internal NamedItemCollection(ProjectObject owner, Func<T, string> name) : base(owner) => _name = name;

        public T this[string name] => this.FirstOrDefault(i => _name(i) == name);

        public bool Contains(string name) => this[name] != null;

        public bool Remove(string name) => Remove(this[name]);
    }

    public class GraphicComponentCollection : ProjectItemCollection<GraphicComponent>
    {
        internal GraphicComponentCollection(ProjectObject owner) : base(owner) { }

        /// <summary>The flag tells the host whether to delete the object; the stand-in keeps no
        /// other reference to it.</summary>
        public bool Remove(GraphicComponent item, bool delete) => Remove(item);
    }

    public class AssetCollection
    {
        readonly List<Asset> _assets = new List<Asset>();

        public void Add(Asset asset) => _assets.Add(asset);

        public bool TryGetAsset(string name, out Asset asset)
        {
            asset = _assets.FirstOrDefault(a => a.Name == name);
            return asset != null;
        }

        internal IEnumerable<Asset> All => _assets;
    }

    public class Asset
    {
        byte[] _data = new byte[0];

        public string Name { get; set; }

        public void SetData(byte[] data) => _data = data;

        public byte[] GetData() => _data;
    }
}
