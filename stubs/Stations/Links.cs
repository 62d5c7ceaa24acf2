// Stand-in for the host program's API: property bindings and I/O connections, which pass values
// on (not the host's code).
using System;
using System.Linq;
using RobotStudio.Services.Modeling;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.Retained;

namespace ABB.Robotics.RobotStudio.Stations
{
    /// <summary>
    /// While it is held by a component, the binding passes the source property's value to the
    /// target on every change of it, and on Update.
    /// </summary>
    public class PropertyBinding : IOwnedItem
    {
        public PropertyBinding(ProjectObject sourceObject, string sourceProperty, ProjectObject targetObject, string targetProperty, bool allowCycle = false)
        {
            SourceObject = sourceObject;
            SourceProperty = sourceProperty;
            TargetObject = targetObject;
            TargetProperty = targetProperty;
            AllowCycle = allowCycle;
        }

        public ProjectObject SourceObject { get; }
        public string SourceProperty { get; }
        public ProjectObject TargetObject { get; }
        public string TargetProperty { get; }
        public bool AllowCycle { get; }
        public ProjectObject Parent { get; private set; }

        /// <summary>Checks both ends and passes the value; a missing or unmatched end raises
        /// SmartComponentManager.Error and passes nothing.</summary>
        public void Update()
        {
            DynamicProperty source = Find(SourceObject, SourceProperty), target = Find(TargetObject, TargetProperty);
            string error = source == null ? SourceObject?.Name + "." + SourceProperty + " not found"
                : target == null ? TargetObject?.Name + "." + TargetProperty + " not found"
                : !target.ValueType.IsAssignableFrom(source.ValueType) && !(IsNumber(source.ValueType) && IsNumber(target.ValueType))
                    ? source.ValueType.Name + " can't be bound to " + target.ValueType.Name : null;
            if (error != null)
                SmartComponentManager.RaiseError(ErrorCode.IllegalPropertyBinding, Parent, error, null, null);
            else
                Pass();
        }

        void IOwnedItem.SetParent(ProjectObject parent)
        {
            if (SourceObject is IHasDynamicProperties source)
            {
                source.PropertyValueChanged -= Source_PropertyValueChanged;
                if (parent != null)
                    source.PropertyValueChanged += Source_PropertyValueChanged;
            }
            Parent = parent;
        }

        void Source_PropertyValueChanged(object sender, DynamicPropertyChangedEventArgs e)
        {
            if (e.Property.Name == SourceProperty)
                Pass();
        }

        void Pass()
        {
            DynamicProperty source = Find(SourceObject, SourceProperty), target = Find(TargetObject, TargetProperty);
            if (source == null || target == null)
                return;
            ValueValidationInfo info = target.TrySetValue(source.Value);
            if (!info.Success)
                SmartComponentManager.RaiseError(ErrorCode.IllegalPropertyConnection, Parent, ToString(), info, null);
        }

        static DynamicProperty Find(ProjectObject obj, string name) => (obj as IHasDynamicProperties)?.Properties[name];

        static bool IsNumber(Type t) => t == typeof(double) || t == typeof(int) || t == typeof(float) || t == typeof(short);

        public override string ToString() => SourceObject?.Name + "." + SourceProperty + " -> " + TargetObject?.Name + "." + TargetProperty;
    }

    /// <summary>
    /// While it is held by a component or station, the connection passes the source signal's
    /// value to the target on every change of it, and on Update. A controller's signals are its
    /// configured ones; their values stay in the controller.
    /// </summary>
    public class IOConnection : IOwnedItem
    {
        public IOConnection(ProjectObject sourceObject, string sourceSignal, ProjectObject targetObject, string targetSignal, bool allowCycle = false)
        {
            SourceObject = sourceObject;
            SourceSignal = sourceSignal;
            TargetObject = targetObject;
            TargetSignal = targetSignal;
            AllowCycle = allowCycle;
        }

        public ProjectObject SourceObject { get; }
        public string SourceSignal { get; }
        public ProjectObject TargetObject { get; }
        public string TargetSignal { get; }
        public bool AllowCycle { get; }
        public ProjectObject Parent { get; private set; }

        public void Update()
        {
            object source = Find(SourceObject, SourceSignal), target = Find(TargetObject, TargetSignal);
            string error = source == null ? SourceObject?.Name + "." + SourceSignal + " not found"
                : target == null ? TargetObject?.Name + "." + TargetSignal + " not found"
                : Kind(source) != Kind(target) ? SourceSignal + " and " + TargetSignal + " are of different kinds" : null;
            if (error != null)
                SmartComponentManager.RaiseError(ErrorCode.IllegalIOConnection, Parent, error, null, null);
            else
                Pass();
        }

        void IOwnedItem.SetParent(ProjectObject parent)
        {
            if (SourceObject is IHasIOSignals source)
            {
                source.IOSignalValueChanged -= Source_IOSignalValueChanged;
                if (parent != null)
                    source.IOSignalValueChanged += Source_IOSignalValueChanged;
            }
            Parent = parent;
        }

        void Source_IOSignalValueChanged(object sender, IOSignalChangedEventArgs e)
        {
            if (e.Signal.Name == SourceSignal)
                Pass();
        }

        void Pass()
        {
            if (Find(SourceObject, SourceSignal) is IOSignal source && Find(TargetObject, TargetSignal) is IOSignal target)
            {
                ValueValidationInfo info = target.TrySetValue(source.Value);
                if (!info.Success)
                    SmartComponentManager.RaiseError(ErrorCode.IllegalSignalConnection, Parent, ToString(), info, null);
            }
        }

        static object Find(ProjectObject obj, string name)
        {
            return (object)(obj as IHasIOSignals)?.IOSignals[name]
                ?? (obj as RsIrc5Controller)?.ConfiguredSignals.FirstOrDefault(s => s.Name == name);
        }

        /// <summary>0 digital, 1 analog, 2 group.</summary>
        static int Kind(object signal)
        {
            if (signal is IOSignal s)
                return s.SignalType == IOSignalType.DigitalInput || s.SignalType == IOSignalType.DigitalOutput ? 0
                    : s.SignalType == IOSignalType.AnalogInput || s.SignalType == IOSignalType.AnalogOutput ? 1 : 2;
            RobIOSignalType t = ((RobRetainedIOSignal)signal).Type;
            return t == RobIOSignalType.DigitalInput || t == RobIOSignalType.DigitalOutput ? 0
                : t == RobIOSignalType.AnalogInput || t == RobIOSignalType.AnalogOutput ? 1 : 2;
        }

        public override string ToString() => SourceObject?.Name + "." + SourceSignal + " -> " + TargetObject?.Name + "." + TargetSignal;
    }
}
