// Stand-in for the host program's API: the project object model (not the host's code).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ABB.Robotics.RobotStudio
{
    public enum ProjectObjectChangeType { ParentChanged, Rename, PropertyChanged, Update, Localized, Relocated }

    public class ProjectObjectChangedEventArgs : EventArgs
    {
        public ProjectObjectChangedEventArgs(ProjectObject changedObject, ProjectObjectChangeType changeType)
        {
            ChangedObject = changedObject;
            ChangeType = changeType;
        }

        public ProjectObject ChangedObject { get; }
        public ProjectObjectChangeType ChangeType { get; }
    }

    public delegate void ProjectObjectChangedEventHandler(object sender, ProjectObjectChangedEventArgs e);

    public class CollectionChangedEventArgs : EventArgs { }

    public delegate void CollectionChangedEventHandler(object sender, CollectionChangedEventArgs e);

    public class ProjectObject
    {
        string _name;

        public static event ProjectObjectChangedEventHandler ProjectObjectChanged;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaiseChanged(this, ProjectObjectChangeType.Rename);
            }
        }

        /// <summary>Set by the collection that holds the object.</summary>
        public ProjectObject Parent { get; internal set; }

        /// <summary>The nearest project at or above the object; null once it has left it.</summary>
        public Project ContainingProject => GetAllParents(true).OfType<Project>().FirstOrDefault();

        public ProjectObjectAttributes Attributes { get; } = new ProjectObjectAttributes();

        public IEnumerable<ProjectObject> GetAllParents(bool includeSelf)
        {
            for (ProjectObject o = includeSelf ? this : Parent; o != null; o = o.Parent)
                yield return o;
        }

        public T GetInternalParentOfType<T>(bool includeSelf) where T : class
        {
            return GetAllParents(includeSelf).OfType<T>().FirstOrDefault();
        }

        public override string ToString() => Name;

        internal static void RaiseChanged(ProjectObject obj, ProjectObjectChangeType type)
        {
            ProjectObjectChanged?.Invoke(obj, new ProjectObjectChangedEventArgs(obj, type));
        }
    }

    public class ProjectObjectAttributes
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public object this[string key] => _values[key];

        public bool ContainsAttributeKey(string key) => _values.ContainsKey(key);

        /// <summary>Overwrites a value already stored under the key.</summary>
        public void Add(string key, object value) => _values[key] = value;

        public bool TryGetValue(string key, out string value)
        {
            value = _values.TryGetValue(key, out object o) ? Convert.ToString(o, CultureInfo.InvariantCulture) : null;
            return value != null;
        }

        public void Remove(string key) => _values.Remove(key);
    }
}
