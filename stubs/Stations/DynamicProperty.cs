// Stand-in for the host program's API: dynamic properties and I/O signals (not the host's code).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    public enum ValueValidationResult { Valid, AboveMax, BelowMin, TooLong, TooShort, InvalidType, InvalidValue, InvalidSyntax, AlreadyExists, NotAllowed }

    public class ValueValidationInfo
    {
        internal ValueValidationInfo(ValueValidationResult result, string errorMessage)
        {
            Result = result;
            ErrorMessage = errorMessage;
        }

        internal static readonly ValueValidationInfo Valid = new ValueValidationInfo(ValueValidationResult.Valid, null);

        public bool Success => Result == ValueValidationResult.Valid;
        public ValueValidationResult Result { get; }
        /// <summary>The limit or type the value broke, shown beside the result's text.</summary>
        public string ErrorMessage { get; }
    }

    public static class KnownAttributeKey
    {
        public const string MinValue = "MinValue";
        public const string MaxValue = "MaxValue";
        public const string Quantity = "Quantity";
        public const string Slider = "Slider";
        public const string AllowedValues = "AllowedValues";
        public const string DisplayValues = "DisplayValues";
        public const string VectorUsage = "VectorUsage";
        public const string MinLength = "MinLength";
        public const string MaxLength = "MaxLength";
        public const string AllowedCharacters = "AllowedCharacters";
        public const string AutoApply = "AutoApply";
        public const string CustomValidation = "CustomValidation";
        public const string Multiline = "Multiline";
        public const string AllowedTypes = "AllowedTypes";
        public const string AllowParent = "AllowParent";
        public const string ValueFilter = "ValueFilter";
    }

    public class DynamicPropertyChangedEventArgs : EventArgs
    {
        public DynamicPropertyChangedEventArgs(DynamicProperty property) => Property = property;
        public DynamicProperty Property { get; }
    }

    public delegate void DynamicPropertyChangedEventHandler(object sender, DynamicPropertyChangedEventArgs e);

    public class IOSignalChangedEventArgs : EventArgs
    {
        public IOSignalChangedEventArgs(IOSignal signal) => Signal = signal;
        public IOSignal Signal { get; }
    }

    public delegate void IOSignalChangedEventHandler(object sender, IOSignalChangedEventArgs e);

    public class DynamicProperty : IOwnedItem
    {
        object _value;
        bool _readOnly;
        bool _uiVisible = true;
        string _description = string.Empty;

        /// <summary>The type name is a full name such as System.Double or ABB.Robotics.Math.Vector3.</summary>
        public DynamicProperty(string name, string valueTypeName)
        {
            Name = name;
            ValueType = Type.GetType(valueTypeName)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(valueTypeName)).FirstOrDefault(t => t != null)
                ?? throw new ArgumentException("Unknown type " + valueTypeName, nameof(valueTypeName));
            _value = ValueType == typeof(string) ? string.Empty : ValueType.IsValueType ? Activator.CreateInstance(ValueType) : null;
        }

        public static IEnumerable<Type> GetValidTypes()
        {
            return new[] { typeof(double), typeof(int), typeof(bool), typeof(string), typeof(Vector3), typeof(Color), typeof(GraphicComponent) };
        }

        public string Name { get; }
        public Type ValueType { get; }
        public ProjectObject Parent { get; private set; }
        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();

        public object Value
        {
            get => _value;
            set
            {
                object v = Coerce(value);
                if (Equals(v, _value))
                    return;
                object old = _value;
                _value = v;
                Project.UndoContext.Record(() => Value = old);
                (Parent as SmartComponent)?.OnPropertyValueChanged(this);
            }
        }

        public string DisplayValue => Convert.ToString(_value, CultureInfo.CurrentCulture) ?? string.Empty;

        /// <summary>The text a smart component's resource asset gives, else the one set here.</summary>
        public string Description
        {
            get => (Parent as SmartComponent)?.GetResourceText("DynamicProperty", Name, "description") ?? _description;
            set => _description = value;
        }

        public bool ReadOnly
        {
            get => _readOnly;
            set { _readOnly = value; (Parent as SmartComponent)?.RaisePropertyChanged(this); }
        }

        public bool UIVisible
        {
            get => _uiVisible;
            set { _uiVisible = value; (Parent as SmartComponent)?.RaisePropertyChanged(this); }
        }

        /// <summary>The bindings in this property's owner or above that read or write it.</summary>
        public PropertyBinding[] GetBindings()
        {
            if (Parent == null)
                return new PropertyBinding[0];
            return Parent.GetAllParents(true).OfType<IHasPropertyBindings>().SelectMany(p => p.Bindings)
                .Where(b => (b.SourceObject == Parent && b.SourceProperty == Name) || (b.TargetObject == Parent && b.TargetProperty == Name))
                .ToArray();
        }

        /// <summary>
        /// Checks the value against the type and the MinValue, MaxValue, MinLength, MaxLength and
        /// AllowedValues attributes.
        /// </summary>
        public ValueValidationInfo ValidateValue(object value)
        {
            object v;
            try
            {
                v = Coerce(value);
            }
            catch (Exception)
            {
                return new ValueValidationInfo(ValueValidationResult.InvalidType, ValueType.Name);
            }
            if (v is IConvertible && !(v is string) && !(v is bool))
            {
                double d = Convert.ToDouble(v, CultureInfo.InvariantCulture);
                if (Attributes.TryGetValue(KnownAttributeKey.MinValue, out string min) && d < ParseNumber(min))
                    return new ValueValidationInfo(ValueValidationResult.BelowMin, min);
                if (Attributes.TryGetValue(KnownAttributeKey.MaxValue, out string max) && d > ParseNumber(max))
                    return new ValueValidationInfo(ValueValidationResult.AboveMax, max);
            }
            if (v is string s)
            {
                if (Attributes.TryGetValue(KnownAttributeKey.MinLength, out string minLength) && s.Length < int.Parse(minLength, CultureInfo.InvariantCulture))
                    return new ValueValidationInfo(ValueValidationResult.TooShort, minLength);
                if (Attributes.TryGetValue(KnownAttributeKey.MaxLength, out string maxLength) && s.Length > int.Parse(maxLength, CultureInfo.InvariantCulture))
                    return new ValueValidationInfo(ValueValidationResult.TooLong, maxLength);
            }
            if (Attributes.TryGetValue(KnownAttributeKey.AllowedValues, out string allowed)
                && !allowed.Split(';').Contains(Convert.ToString(v, CultureInfo.InvariantCulture)))
                return new ValueValidationInfo(ValueValidationResult.NotAllowed, allowed);
            return ValueValidationInfo.Valid;
        }

        /// <summary>Sets the value only when it is valid.</summary>
        public ValueValidationInfo TrySetValue(object value)
        {
            ValueValidationInfo info = ValidateValue(value);
            if (info.Success)
                Value = value;
            return info;
        }

        void IOwnedItem.SetParent(ProjectObject parent) => Parent = parent;

        static double ParseNumber(string s) => double.Parse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);

        /// <summary>The value in this property's type; numbers convert between numeric types.</summary>
        object Coerce(object value)
        {
            if (value == null)
            {
                if (ValueType.IsValueType)
                    throw new ArgumentException("A value of type " + ValueType.Name + " is needed.");
                return null;
            }
            if (ValueType.IsInstanceOfType(value))
                return value;
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(ValueType))
                return Convert.ChangeType(value, ValueType, CultureInfo.InvariantCulture);
            throw new ArgumentException("A value of type " + ValueType.Name + " is needed.");
        }
    }

    public enum IOSignalType { DigitalInput, DigitalOutput, AnalogInput, AnalogOutput, DigitalGroupInput, DigitalGroupOutput }

    public class IOSignal : IOwnedItem
    {
        object _value;
        bool _readOnly, _autoReset, _uiVisible = true;
        double _minValue, _maxValue;
        string _description = string.Empty;

        public IOSignal(string name, IOSignalType signalType)
        {
            Name = name;
            SignalType = signalType;
            _value = IsAnalog ? (object)0.0 : 0;
        }

        public string Name { get; }
        public IOSignalType SignalType { get; }
        public ProjectObject Parent { get; private set; }

        bool IsAnalog => SignalType == IOSignalType.AnalogInput || SignalType == IOSignalType.AnalogOutput;
        bool IsDigital => SignalType == IOSignalType.DigitalInput || SignalType == IOSignalType.DigitalOutput;

        /// <summary>A boxed int for digital and group signals, a boxed double for analog ones.</summary>
        public object Value
        {
            get => _value;
            set
            {
                object v = Coerce(value);
                if (Equals(v, _value))
                    return;
                object old = _value;
                _value = v;
                Project.UndoContext.Record(() => Value = old);
                (Parent as ISignalOwner)?.OnIOSignalValueChanged(this);
            }
        }

        public string Description
        {
            get => (Parent as SmartComponent)?.GetResourceText("IOSignal", Name, "description") ?? _description;
            set => _description = value;
        }

        public bool UIVisible { get => _uiVisible; set { _uiVisible = value; OnChanged(); } }
        public bool ReadOnly { get => _readOnly; set { _readOnly = value; OnChanged(); } }
        public bool AutoReset { get => _autoReset; set { _autoReset = value; OnChanged(); } }
        public double MinValue { get => _minValue; set { _minValue = value; OnChanged(); } }
        public double MaxValue { get => _maxValue; set { _maxValue = value; OnChanged(); } }

        /// <summary>Digital values are 0 or 1, group values not negative, and analog values
        /// within MinValue and MaxValue when MinValue is below MaxValue.</summary>
        public ValueValidationInfo ValidateValue(object value)
        {
            double v;
            try
            {
                v = Convert.ToDouble(Coerce(value), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return new ValueValidationInfo(ValueValidationResult.InvalidType, IsAnalog ? "Double" : "Int32");
            }
            double min = IsAnalog ? _minValue : 0, max = IsDigital ? 1 : IsAnalog ? _maxValue : double.MaxValue;
            if (IsAnalog && min >= max)
                return ValueValidationInfo.Valid;
            if (v < min)
                return new ValueValidationInfo(ValueValidationResult.BelowMin, min.ToString(CultureInfo.InvariantCulture));
            if (v > max)
                return new ValueValidationInfo(ValueValidationResult.AboveMax, max.ToString(CultureInfo.InvariantCulture));
            return ValueValidationInfo.Valid;
        }

        public ValueValidationInfo TrySetValue(object value)
        {
            ValueValidationInfo info = ValidateValue(value);
            if (info.Success)
                Value = value;
            return info;
        }

        void IOwnedItem.SetParent(ProjectObject parent) => Parent = parent;

        void OnChanged() => (Parent as ISignalOwner)?.RaiseIOSignalChanged(this);

        object Coerce(object value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            return IsAnalog ? (object)Convert.ToDouble(value, CultureInfo.InvariantCulture) : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
    }
}
