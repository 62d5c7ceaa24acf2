// Stand-in for the host program's API: smart component services, code-behind and its built-in
// components (not the host's code).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.Services.Modeling
{
    public enum ErrorCode
    {
        IllegalIOConnection, IllegalPropertyBinding, CodeBehindNotFound, CodeBehindException,
        IllegalSignalConnection, IllegalPropertyConnection, CodeBehindSkippedVerification,
    }

    public class ErrorEventArgs : EventArgs
    {
        internal ErrorEventArgs(ErrorCode errorCode, ProjectObject obj, string text, ValueValidationInfo validationInfo, Exception exception)
        {
            ErrorCode = errorCode;
            Object = obj;
            Strings = new[] { text };
            ValidationInfo = validationInfo;
            Exception = exception;
        }

        public ErrorCode ErrorCode { get; }
        public string[] Strings { get; }
        public ValueValidationInfo ValidationInfo { get; }
        public Exception Exception { get; }
        public ProjectObject Object { get; }
    }

    public static class SmartComponentManager
    {
        public static event EventHandler<ErrorEventArgs> Error;

        /// <summary>Letters, digits and underscores, not starting with a digit.</summary>
        public static bool IsValidIdentifier(string id) => id != null && Regex.IsMatch(id, @"^[^\W\d]\w*$");

        internal static void RaiseError(ErrorCode code, ProjectObject obj, string text, ValueValidationInfo info, Exception ex)
        {
            Error?.Invoke(null, new ErrorEventArgs(code, obj, text, info, ex));
        }
    }

    public class VerifyingCertificateEventArgs : EventArgs
    {
        public enum CertTrust { No, Yes, Inherit }

        internal VerifyingCertificateEventArgs(X509Certificate2 certificate, string componentName)
        {
            Certificate = certificate;
            ComponentName = componentName;
        }

        /// <summary>Null when the code-behind is not signed.</summary>
        public X509Certificate2 Certificate { get; }
        public string ComponentName { get; }
        public CertTrust Trust { get; set; }
    }

    /// <summary>The code that runs behind a smart component.</summary>
    public abstract class SmartComponentCodeBehind
    {
        internal virtual void Start(SmartComponent component) { }
        /// <summary>
        /// In the public RobotStudio SDK, a code-behind overrides OnPropertyValueChanged and
        /// OnIOSignalValueChanged as public virtual methods. In this stub these hooks are internal,
        /// so only the built-in code-behinds in this assembly can override them.
        /// </summary>
        internal virtual void OnPropertyValueChanged(SmartComponent component, DynamicProperty property) { }
        internal virtual void OnIOSignalValueChanged(SmartComponent component, IOSignal signal) { }

        /// <summary>The signals the component sets from the given input.</summary>
        public virtual IEnumerable<IOSignal> QueryInternalConnections(SmartComponent component, IOSignal signal) => Enumerable.Empty<IOSignal>();
    }

    /// <summary>
    /// Starts the code-behind of a loaded component once its trust is settled: the stand-in's
    /// components carry no certificate, so each load asks through VerifyingCertificate unless that
    /// code was trusted for good before (then a skipped-verification warning is raised).
    /// </summary>
    public static class CodeBehindManager
    {
        static readonly ConditionalWeakTable<SmartComponent, SmartComponentCodeBehind> _running = new ConditionalWeakTable<SmartComponent, SmartComponentCodeBehind>();
        static readonly HashSet<string> _alwaysTrusted = new HashSet<string>();

        public static event EventHandler<VerifyingCertificateEventArgs> VerifyingCertificate;

        public static SmartComponentCodeBehind GetCodeBehind(SmartComponent component)
        {
            return _running.TryGetValue(component, out SmartComponentCodeBehind codeBehind) ? codeBehind : null;
        }

        internal static void Load(SmartComponent component)
        {
            string location = component.CodeBehindLocation;
            if (string.IsNullOrEmpty(location))
                return;
            if (Create(location) == null)
            {
                SmartComponentManager.RaiseError(ErrorCode.CodeBehindNotFound, component, location, null, null);
                return;
            }
            if (_alwaysTrusted.Contains(location))
            {
                SmartComponentManager.RaiseError(ErrorCode.CodeBehindSkippedVerification, component, component.Name, null, null);
            }
            else
            {
                VerifyingCertificateEventArgs e = new VerifyingCertificateEventArgs(null, component.Name);
                VerifyingCertificate?.Invoke(null, e);
                if (e.Trust == VerifyingCertificateEventArgs.CertTrust.No)
                    return;
                if (e.Trust == VerifyingCertificateEventArgs.CertTrust.Inherit)
                    _alwaysTrusted.Add(location);
            }
            Start(component);
        }

        /// <summary>A copy runs the code-behind its original runs, without asking again.</summary>
        internal static void CopyCodeBehind(SmartComponent original, SmartComponent copy)
        {
            if (GetCodeBehind(original) != null)
                Start(copy);
        }

        internal static void Notify(SmartComponent component, Action<SmartComponentCodeBehind> action)
        {
            SmartComponentCodeBehind codeBehind = GetCodeBehind(component);
            if (codeBehind == null)
                return;
            try
            {
                action(codeBehind);
            }
            catch (Exception ex)
            {
                SmartComponentManager.RaiseError(ErrorCode.CodeBehindException, component, component.Name, null, ex);
            }
        }

        static void Start(SmartComponent component)
        {
            _running.Add(component, Create(component.CodeBehindLocation));
            Notify(component, cb => cb.Start(component));
        }

        static SmartComponentCodeBehind Create(string location)
        {
            if (location.EndsWith(".BuiltIn.Expression"))
                return new ExpressionCodeBehind();
            if (location.EndsWith(".BuiltIn.LogicGate"))
                return new LogicGateCodeBehind();
            return null;
        }
    }

    /// <summary>
    /// Result is the Expression computed over the component's other properties; a change of the
    /// Expression adds a double property for each name it uses and drops those it no longer uses.
    /// </summary>
    class ExpressionCodeBehind : SmartComponentCodeBehind
    {
        internal override void Start(SmartComponent component) => OnPropertyValueChanged(component, component.Properties["Expression"]);

        internal override void OnPropertyValueChanged(SmartComponent component, DynamicProperty property)
        {
            if (property.Name == "Result")
                return;
            MathExpression expression = new MathExpression((string)component.Properties["Expression"].Value);
            if (property.Name == "Expression")
            {
                List<string> names = expression.Identifiers.ToList();
                foreach (DynamicProperty p in component.Properties.ToArray())
                {
                    if (p.Name != "Expression" && p.Name != "Result" && !names.Remove(p.Name))
                        component.Properties.Remove(p);
                }
                foreach (string name in names)
                    component.Properties.Add(new DynamicProperty(name, typeof(double).FullName));
            }
            component.Properties["Result"].Value = expression.Evaluate(name => Convert.ToDouble(component.Properties[name].Value, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Output is InputA and InputB combined by the Operator (AND, OR, XOR; NOT and NOP use InputA
    /// alone and hide InputB), set after Delay seconds.
    /// </summary>
    class LogicGateCodeBehind : SmartComponentCodeBehind
    {
        internal override void Start(SmartComponent component) => OnPropertyValueChanged(component, component.Properties["Operator"]);

        internal override void OnPropertyValueChanged(SmartComponent component, DynamicProperty property)
        {
            if (property.Name == "Operator")
                component.IOSignals["InputB"].UIVisible = IsBinary(component);
            Compute(component);
        }

        internal override void OnIOSignalValueChanged(SmartComponent component, IOSignal signal)
        {
            if (signal.Name != "Output")
                Compute(component);
        }

        public override IEnumerable<IOSignal> QueryInternalConnections(SmartComponent component, IOSignal signal)
        {
            if (signal.Name == "InputA" || (signal.Name == "InputB" && IsBinary(component)))
                yield return component.IOSignals["Output"];
        }

        static bool IsBinary(SmartComponent component) => new[] { "AND", "OR", "XOR" }.Contains(component.Properties["Operator"].Value);

        static void Compute(SmartComponent component)
        {
            int a = (int)component.IOSignals["InputA"].Value, b = (int)component.IOSignals["InputB"].Value;
            string op = (string)component.Properties["Operator"].Value;
            int result = op == "AND" ? a & b : op == "OR" ? a | b : op == "XOR" ? a ^ b : op == "NOT" ? 1 - a : a;
            double delay = Convert.ToDouble(component.Properties["Delay"].Value, CultureInfo.InvariantCulture);
            if (delay > 0 && SynchronizationContext.Current != null)
                Task.Delay(TimeSpan.FromSeconds(delay)).ContinueWith(t => component.IOSignals["Output"].Value = result, TaskScheduler.FromCurrentSynchronizationContext());
            else
                component.IOSignals["Output"].Value = result;
        }
    }
}
