// Stand-in for the host program's API: stations, components and controllers (not the host's
// code).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Xml;
using RobotStudio.Services.Modeling;
using RobotStudio.Services.RobApi.Retained;

namespace ABB.Robotics.RobotStudio.Stations
{
    /// <summary>
    /// IHasTransform declares no members in this stub, whereas the host's interface gives the
    /// object's Transform.
    /// </summary>
    public interface IHasTransform { }
    public interface IAttachableParent { }
    public interface IAttachableChild { }
    public interface IMechanismLink { }

    public interface IHasGraphicComponents
    {
        GraphicComponentCollection GraphicComponents { get; }
    }

    public interface IHasDynamicProperties
    {
        NamedItemCollection<DynamicProperty> Properties { get; }
        /// <summary>Raised on every value change.</summary>
        event DynamicPropertyChangedEventHandler PropertyValueChanged;
        /// <summary>Raised when a property's definition (visibility, description...) changes.</summary>
        event DynamicPropertyChangedEventHandler PropertyChanged;
    }

    public interface IHasIOSignals
    {
        NamedItemCollection<IOSignal> IOSignals { get; }
        event IOSignalChangedEventHandler IOSignalValueChanged;
        event IOSignalChangedEventHandler IOSignalChanged;
    }

    public interface IHasPropertyBindings
    {
        ProjectItemCollection<PropertyBinding> Bindings { get; }
    }

    public interface IHasIOConnections
    {
        ProjectItemCollection<IOConnection> Connections { get; }
    }

    public interface IHasFrames
    {
        IEnumerable<Frame> Frames { get; }
    }

    /// <summary>What raises a signal's events on the object that holds it.</summary>
    internal interface ISignalOwner
    {
        void OnIOSignalValueChanged(IOSignal signal);
        void RaiseIOSignalChanged(IOSignal signal);
    }

    public class GraphicComponent : ProjectObject
    {
        /// <summary>The library the component was loaded from; null when it is not tied to one.</summary>
        public GraphicComponentLibrary Library { get; internal set; }

        /// <summary>
        /// The copy made by this stub carries only the name, whereas the host's CopyInstance copies
        /// the whole component.
        /// </summary>
        public virtual GraphicComponent CopyInstance() => new GraphicComponent { Name = Name };
    }

    public class Frame : ProjectObject { }

    public class Mechanism : GraphicComponent
    {
        public double[] JointValues { get; set; } = new double[0];

        public double[] GetJointValues() => (double[])JointValues.Clone();
    }

    public class SmartComponent : GraphicComponent, IHasGraphicComponents, IHasDynamicProperties, IHasIOSignals,
        IHasPropertyBindings, IHasIOConnections, ISignalOwner
    {
        bool _isProtected;

        public SmartComponent()
        {
            GraphicComponents = new GraphicComponentCollection(this);
            Properties = new NamedItemCollection<DynamicProperty>(this, p => p.Name);
            IOSignals = new NamedItemCollection<IOSignal>(this, s => s.Name);
            Bindings = new ProjectItemCollection<PropertyBinding>(this);
            Connections = new ProjectItemCollection<IOConnection>(this);
        }

        public GraphicComponentCollection GraphicComponents { get; }
        public NamedItemCollection<DynamicProperty> Properties { get; }
        public NamedItemCollection<IOSignal> IOSignals { get; }
        public ProjectItemCollection<PropertyBinding> Bindings { get; }
        public ProjectItemCollection<IOConnection> Connections { get; }
        public AssetCollection Assets { get; } = new AssetCollection();
        public SavedStateCollection SavedStates { get; } = new SavedStateCollection();

        public event DynamicPropertyChangedEventHandler PropertyValueChanged;
        public event DynamicPropertyChangedEventHandler PropertyChanged;
        public event IOSignalChangedEventHandler IOSignalValueChanged;
        public event IOSignalChangedEventHandler IOSignalChanged;

        /// <summary>The code-behind class's full name; empty when the component has none.</summary>
        public string CodeBehindLocation { get; set; } = string.Empty;
        /// <summary>The language of the resource asset; empty means English.</summary>
        public string LanguageOverride { get; set; } = string.Empty;
        public Image Icon { get; set; }
        public bool UIVisible { get; set; } = true;
        public bool IsBaseComponent { get; set; }
        public bool CanBeSimulated { get; set; } = true;

        public bool IsProtected
        {
            get => _isProtected;
            set
            {
                _isProtected = value;
                RaiseChanged(this, ProjectObjectChangeType.PropertyChanged);
            }
        }

        /// <summary>Not when it or a component above it is locked or tied to a library.</summary>
        public bool IsEditable => !GetAllParents(true).OfType<SmartComponent>().Any(c => c.IsProtected || c.Library != null);

        public void RaisePropertyChanged(DynamicProperty property)
        {
            PropertyChanged?.Invoke(this, new DynamicPropertyChangedEventArgs(property));
            RaiseChanged(this, ProjectObjectChangeType.PropertyChanged);
        }

        public void RaiseIOSignalChanged(IOSignal signal)
        {
            IOSignalChanged?.Invoke(this, new IOSignalChangedEventArgs(signal));
            RaiseChanged(this, ProjectObjectChangeType.PropertyChanged);
        }

        internal void OnPropertyValueChanged(DynamicProperty property)
        {
            PropertyValueChanged?.Invoke(this, new DynamicPropertyChangedEventArgs(property));
            RaiseChanged(this, ProjectObjectChangeType.PropertyChanged);
            CodeBehindManager.Notify(this, cb => cb.OnPropertyValueChanged(this, property));
        }

        void ISignalOwner.OnIOSignalValueChanged(IOSignal signal)
        {
            IOSignalValueChanged?.Invoke(this, new IOSignalChangedEventArgs(signal));
            RaiseChanged(this, ProjectObjectChangeType.PropertyChanged);
            CodeBehindManager.Notify(this, cb => cb.OnIOSignalValueChanged(this, signal));
        }

        /// <summary>
        /// Reads an attribute of an element of the resource asset (Resources.{language}.xml), or
        /// null when there is none.
        /// </summary>
        internal string GetResourceText(string element, string name, string attribute)
        {
            string lang = string.IsNullOrEmpty(LanguageOverride) ? "en" : LanguageOverride;
            if (!Assets.TryGetAsset("Resources." + lang + ".xml", out Asset asset))
                return null;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Encoding.UTF8.GetString(asset.GetData()));
            foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName(element))
            {
                if (e.GetAttribute("name") == name && e.HasAttribute(attribute))
                    return e.GetAttribute(attribute);
            }
            return null;
        }

        /// <summary>
        /// Copies the properties, signals, assets and child components; the copy runs the same
        /// code-behind and belongs to no library.
        /// </summary>
        public override GraphicComponent CopyInstance()
        {
            SmartComponent copy = new SmartComponent
            {
                Name = Name, CodeBehindLocation = CodeBehindLocation, LanguageOverride = LanguageOverride,
                Icon = Icon, UIVisible = UIVisible, IsBaseComponent = IsBaseComponent, CanBeSimulated = CanBeSimulated,
            };
            foreach (DynamicProperty p in Properties)
            {
                DynamicProperty q = new DynamicProperty(p.Name, p.ValueType.FullName) { ReadOnly = p.ReadOnly, UIVisible = p.UIVisible, Value = p.Value, Description = p.Description };
                foreach (KeyValuePair<string, string> a in p.Attributes)
                    q.Attributes.Add(a.Key, a.Value);
                copy.Properties.Add(q);
            }
            foreach (IOSignal s in IOSignals)
            {
                copy.IOSignals.Add(new IOSignal(s.Name, s.SignalType)
                {
                    ReadOnly = s.ReadOnly, UIVisible = s.UIVisible, AutoReset = s.AutoReset, MinValue = s.MinValue,
                    MaxValue = s.MaxValue, Value = s.Value, Description = s.Description,
                });
            }
            foreach (Asset a in Assets.All)
            {
                Asset b = new Asset { Name = a.Name };
                b.SetData((byte[])a.GetData().Clone());
                copy.Assets.Add(b);
            }
            foreach (GraphicComponent child in GraphicComponents)
                copy.GraphicComponents.Add(child.CopyInstance());
            CodeBehindManager.CopyCodeBehind(this, copy);
            return copy;
        }
    }

    public class Station : Project, IHasGraphicComponents, IHasIOSignals, IHasIOConnections, IHasTransform, ISignalOwner
    {
        public Station()
        {
            GraphicComponents = new GraphicComponentCollection(this);
            IOSignals = new NamedItemCollection<IOSignal>(this, s => s.Name);
            Connections = new ProjectItemCollection<IOConnection>(this);
            Irc5Controllers = new ControllerCollection(this);
        }

        public static Station ActiveStation => ActiveProject as Station;

        public GraphicComponentCollection GraphicComponents { get; }
        public NamedItemCollection<IOSignal> IOSignals { get; }
        public ProjectItemCollection<IOConnection> Connections { get; }
        public ControllerCollection Irc5Controllers { get; }

        public event IOSignalChangedEventHandler IOSignalValueChanged;
        public event IOSignalChangedEventHandler IOSignalChanged;

        void ISignalOwner.OnIOSignalValueChanged(IOSignal signal)
        {
            IOSignalValueChanged?.Invoke(this, new IOSignalChangedEventArgs(signal));
            RaiseChanged(this, ProjectObjectChangeType.PropertyChanged);
        }

        void ISignalOwner.RaiseIOSignalChanged(IOSignal signal)
        {
            IOSignalChanged?.Invoke(this, new IOSignalChangedEventArgs(signal));
            RaiseChanged(this, ProjectObjectChangeType.PropertyChanged);
        }
    }

    public class ControllerCollection : ProjectItemCollection<RsIrc5Controller>
    {
        internal ControllerCollection(ProjectObject owner) : base(owner) { }
    }

    /// <summary>A robot controller: a device, so only its name, tasks and configured signals.</summary>
    public class RsIrc5Controller : ProjectObject
    {
        public RsIrc5Controller(string name, IEnumerable<RobRetainedIOSignal> signals, params RsTask[] tasks)
        {
            Name = name;
            ConfiguredSignals = signals.ToList();
            Tasks = tasks;
        }

        public IEnumerable<RsTask> Tasks { get; }

        internal IList<RobRetainedIOSignal> ConfiguredSignals { get; }
    }

    public class RsTask
    {
        public RsTask(string name) => Name = name;

        public string Name { get; }
    }
}
