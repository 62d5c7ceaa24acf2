/*
 * Supports the smart component editor: removing and deleting bindings, connections, properties and
 * signals, renaming identifiers inside expression text, recognizing logic gate and expression
 * components, and checking whether property types may be bound together. Deletions gather the
 * affected bindings or connections from the owner's parents, ask the user whether to remove them
 * too, and then change everything inside one undo step that is rolled back if an exception occurs.
 * ItemControlBase is a dialog page base that holds a parent project object and fills combo boxes
 * with child objects, property names and signal names. It filters those lists with the same type
 * checks that Helpers uses.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Linq;
using RobotStudio.API.Internal;
using RobotStudio.UI;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABBInternal.GUISupport;
using ABB.Robotics.RobotStudio.UI;
using ABB.Robotics.RobotStudio.Diagnostics;
using static ABB.Robotics.RobotStudio.Project;
using RobotStudio.Services.Controller;
using ABB.Robotics.RobotStudio.Environment;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Modeling;

namespace RobotStudio.UI.SmartComponents {

    internal static class Helpers {

        /// <summary>
        /// Removes every binding in bindingParent whose source or target is the given component.
        /// Matches are gathered into a separate list first and removed in a second loop, because
        /// removing from Bindings while enumerating it would change the collection being iterated.
        /// </summary>
        internal static void RemoveExpressionBindings(IHasPropertyBindings bindingParent, SmartComponent expression)
        {
            List<PropertyBinding> toRemove = new List<PropertyBinding>();

            foreach (PropertyBinding pb in bindingParent.Bindings)
            {
                if (pb.SourceObject == expression || pb.TargetObject == expression)
                {
                    toRemove.Add(pb);
                }
            }
            foreach (PropertyBinding pb in toRemove)
            {
                bindingParent.Bindings.Remove(pb);
            }
        }

        /// <summary>
        /// Replaces whole identifiers only, where an identifier starts with an ASCII letter and
        /// continues with word characters or dots. Each maximal match must equal oldWord exactly,
        /// so "a.b" and "ab" are not touched when oldWord is "a". For example, "x+xy" with oldWord
        /// "x" and newWord "z" becomes "z+xy": the match at 0 is replaced, the search resumes at 1,
        /// and "xy" does not equal "x".
        /// </summary>
        public static string ReplaceIdentifier(this string str, string oldWord, string newWord)
        {
            Regex identifierRegex = new Regex(@"[a-zA-Z][\w\.]*");
            Match match = identifierRegex.Match(str);
            while (match.Success)
            {
                if (match.ToString() == oldWord)
                {
                    str = str.Substring(0, match.Index) + newWord + str.Substring(match.Index + match.Length);
                    // Scanning resumes just after the inserted text, so newWord is never matched
                    // again, even if it equals or contains oldWord.
                    match = identifierRegex.Match(str, match.Index + newWord.Length);
                }
                else
                {
                    match = identifierRegex.Match(str, match.Index + match.Length);
                }
            }
            return str;
        }

        /// <summary>
        /// A component counts as a logic gate when its code-behind type name starts with either of
        /// the two LogicGate prefixes. Objects that are not SmartComponent, including null, give
        /// false.
        /// </summary>
        internal static bool IsLogicGate(ProjectObject obj)
        {
            return obj is SmartComponent && ((obj as SmartComponent).CodeBehindLocation.StartsWith("ABBInternal.SmartComponentServices.BuiltIn.LogicGate")
                || (obj as SmartComponent).CodeBehindLocation.StartsWith("RobotStudio.Services.Modeling.BuiltIn.LogicGate"));
        }

        internal static bool IsExpressionBinding(ProjectObject obj)
        {
            // Only built-in Expression components qualify, matched by code-behind prefix under
            // either namespace. Other objects, including null, fall through to false.
            if (obj is SmartComponent && (((SmartComponent)obj).CodeBehindLocation.StartsWith("ABBInternal.SmartComponentServices.BuiltIn.Expression") || ((SmartComponent)obj).CodeBehindLocation.StartsWith("RobotStudio.Services.Modeling.BuiltIn.Expression")))
            {
                // An Expression component counts as an expression binding only when its
                // "Expression" property is read-only. An editable Expression component gives
                // false.
                return ((SmartComponent)obj).Properties["Expression"].ReadOnly;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// True when at least one source type can be assigned to targetType under IsAssignable. An
        /// empty sourceTypes gives false.
        /// </summary>
        internal static bool IsAllowedTarget(Type targetType, IEnumerable<Type> sourceTypes)
        {
            foreach (Type st in sourceTypes)
            {
                if (IsAssignable(st, targetType)) return true;
            }
            return false;
        }

        /// <summary>
        /// Extends normal .NET assignability with two extra cases: int widening to double, and any
        /// interface source bound to a ProjectObject target. For example, IsAssignable(typeof(int),
        /// typeof(double)) returns true through the second test.
        /// </summary>
        internal static bool IsAssignable(Type source, Type target)
        {
            if (target.IsAssignableFrom(source)) return true;
            if (source == typeof(int) && target == typeof(double)) return true;
            if (source.IsInterface && target == typeof(ProjectObject)) return true;
            return false;
        }

        /// <summary>
        /// A looser check for bindings that might still work at run time even though IsAssignable
        /// rejects them. warning is always set, including when false is returned, and becomes the
        /// rounding message only for double to int.
        /// </summary>
        internal static bool MaybeAssignable(Type source, Type target, out string warning)
        {
            warning = Resources.BindingTypeWarning;
            // The source type is a base of the target type, so the value fits only if its actual
            // runtime type happens to match.
            if (source.IsAssignableFrom(target)) return true;
            // An unsealed ProjectObject type may have subclasses that implement the target
            // interface, and the next line is the mirror case.
            if (typeof(ProjectObject).IsAssignableFrom(source) && !source.IsSealed && target.IsInterface) return true;
            if (source.IsInterface && typeof(ProjectObject).IsAssignableFrom(target) && !target.IsSealed) return true;
            if (source.IsInterface && target.IsInterface) return true;
            if (source == typeof(double) && target == typeof(int))
            {
                warning = Resources.BindingRoundWarning;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Looks the signal up first on the object's own IOSignals. If it is not found there and
        /// the object is a controller, the signal is looked up in the virtual controller's I/O
        /// configuration. A null or empty name, a controller outside any project, a missing signal
        /// or an unmapped signal type all give null.
        /// </summary>
        internal static IOSignalType? GetSignalType(object obj, string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (obj is IHasIOSignals)
            {
                IOSignal sig = ((IHasIOSignals)obj).IOSignals[name];
                if (sig != null)
                    return sig.SignalType;
            }
            if (obj is RsIrc5Controller)
            {
                RsIrc5Controller controller = (RsIrc5Controller)obj;
                if (controller.ContainingProject == null)
                    return null;

                VcConfigurationData cfg = VcManager.GetConfigData(controller);
                if (cfg != null)
                {
                    RobotStudio.Services.RobApi.Retained.RobRetainedIOSignal sig = cfg.IOConfiguration.GetSignal(name);
                    if (sig != null)
                    {
                        // Maps controller signal types onto station signal types. Group signals
                        // become the DigitalGroup variants, and any other type falls out of the
                        // switch to null.
                        switch (sig.Type)
                        {
                            case RobIOSignalType.DigitalOutput:
                                return IOSignalType.DigitalOutput;
                            case RobIOSignalType.DigitalInput:
                                return IOSignalType.DigitalInput;
                            case RobIOSignalType.AnalogOutput:
                                return IOSignalType.AnalogOutput;
                            case RobIOSignalType.AnalogInput:
                                return IOSignalType.AnalogInput;
                            case RobIOSignalType.GroupOutput:
                                return IOSignalType.DigitalGroupOutput;
                            case RobIOSignalType.GroupInput:
                                return IOSignalType.DigitalGroupInput;
                        }
                    }
                }

            }

            return null;
        }

        /// <summary>
        /// A dynamic property with this name takes priority. Otherwise, any name beginning
        /// "Transform." on an object with a transform is treated as double without checking the
        /// suffix, so "Transform.RX" gives double. All other cases give null.
        /// </summary>
        internal static Type GetPropertyType(ProjectObject obj, string propName)
        {
            IHasDynamicProperties hdp = obj as IHasDynamicProperties;
            if (hdp != null)
            {
                DynamicProperty prop = hdp.Properties[propName];
                if (prop != null) return prop.ValueType;
            }
            if ((obj is IHasTransform) && (propName.StartsWith("Transform.")))
            {
                return typeof(double);
            }
            return null;
        }


        internal static bool IsValidIdentifier(string id)
        {
            return SmartComponentManager.IsValidIdentifier(id);
        }

        /// <summary>
        /// Stores one localized attribute in the component's asset "Resources.&lt;lang&gt;.xml",
        /// where lang comes from LanguageOverride and defaults to "en". If the asset does not exist
        /// yet, it is created holding an empty SmartComponent root. For example, with no override,
        /// property "Speed" and attribute "description", the asset Resources.en.xml gains a
        /// DynamicProperty element with name "Speed" and that description.
        /// </summary>
        internal static void UpdateResource(SmartComponent sc, object element, string attribute, string value)
        {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            string lang = sc.LanguageOverride;
            if (string.IsNullOrEmpty(lang)) lang = "en";
            string resName = string.Format("Resources.{0}.xml", lang);
            Asset res;
            if (!sc.Assets.TryGetAsset(resName, out res))
            {
                res = new Asset();
                res.Name = resName;
                res.SetData(encoding.GetBytes("<SmartComponent></SmartComponent>"));
                sc.Assets.Add(res);
            }
            string resXml = encoding.GetString(res.GetData());
            System.Xml.XmlDocument resDoc = new System.Xml.XmlDocument();
            resDoc.LoadXml(resXml);
            System.Xml.XmlElement resElem = null;
            // The component itself maps to the root element. Properties and signals map to child
            // elements found by name, and those elements are created when absent. Any other
            // element type leaves resElem null, so nothing is written.
            if (element is SmartComponent)
            {
                resElem = resDoc.DocumentElement;
            }
            else if (element is DynamicProperty)
            {
                DynamicProperty prop = (DynamicProperty)element;
                resElem = resDoc.SelectSingleNode(string.Format("/SmartComponent/DynamicProperty[@name='{0}']", prop.Name)) as System.Xml.XmlElement;
                if (resElem == null)
                {
                    resElem = resDoc.CreateElement("DynamicProperty");
                    resElem.SetAttribute("name", prop.Name);
                    resDoc.DocumentElement.AppendChild(resElem);
                }
            }
            else if (element is IOSignal)
            {
                IOSignal sig = (IOSignal)element;
                resElem = resDoc.SelectSingleNode(string.Format("/SmartComponent/IOSignal[@name='{0}']", sig.Name)) as System.Xml.XmlElement;
                if (resElem == null)
                {
                    resElem = resDoc.CreateElement("IOSignal");
                    resElem.SetAttribute("name", sig.Name);
                    resDoc.DocumentElement.AppendChild(resElem);
                }
            }
            if (resElem != null)
            {
                resElem.SetAttribute(attribute, value);
                // The whole document is serialized back into the asset. The change event is then
                // raised so that views of the property or signal pick up the new text.
                res.SetData(encoding.GetBytes(resDoc.OuterXml));
                if (element is DynamicProperty)
                {
                    sc.RaisePropertyChanged((DynamicProperty)element);
                }
                else if (element is IOSignal)
                {
                    sc.RaiseIOSignalChanged((IOSignal)element);
                }
            }
        }


        /// <summary>
        /// The undo step's description names the signal when exactly one is deleted, and otherwise
        /// uses the generic signals label. Connections are searched in the owner's parents for any
        /// that use one of the signals on the matching side.
        /// </summary>
        internal static void DeleteSignalsAndConnections(ProjectObject owner, IEnumerable<string> signals)
        {
            string desc = string.Format(Resources.DeleteItem, signals.Count() == 1 ? signals.First() : Resources.IOSignals);
            IEnumerable<IOConnection> conns = owner.GetAllParents(true).OfType<IHasIOConnections>().SelectMany(p => p.Connections.Where(c => (c.SourceObject == owner && signals.Contains(c.SourceSignal)) || (c.TargetObject == owner && signals.Contains(c.TargetSignal))));
            if (conns.Any())
            {
                // Yes deletes the connections and the signals. No keeps the connections but still
                // deletes the signals. Cancel returns before any undo step is opened.
                DialogResult res = MessageBox.Show(Resources.MsgDeleteConnections, desc, MessageBoxButtons.YesNoCancel);
                if (res == DialogResult.Cancel) return;
                if (res == DialogResult.No) conns = Enumerable.Empty<IOConnection>();
            }
            UndoContext.BeginUndoStep(desc);
            try
            {
                // conns is a lazy query over the same Connections collections that are being
                // changed, so it is captured into an array before anything is removed.
                foreach (IOConnection c in conns.ToArray())
                {
                    ((IHasIOConnections)c.Parent).Connections.Remove(c);
                }
                foreach (string s in signals)
                {
                    ((IHasIOSignals)owner).IOSignals.Remove(s);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and the whole step is rolled back, so the signals and
                // connections are either all removed or all kept.
                ApplicationLogger.LogException(desc, ex);
                UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
            }
            finally
            {
                // EndUndoStep runs on every path after BeginUndoStep, including after a rollback.
                UndoContext.EndUndoStep();
            }
        }


        /// <summary>
        /// Works like DeleteSignalsAndConnections but for dynamic properties and the bindings that
        /// refer to them. Property names are matched against SourceProperty or TargetProperty,
        /// depending on which side the owner is on.
        /// </summary>
        internal static void DeletePropertiesAndBindings(ProjectObject owner, IEnumerable<string> props)
        {
            string desc = string.Format(Resources.DeleteItem, props.Count() == 1 ? props.First() : Resources.DynamicProperties);
            IEnumerable<PropertyBinding> bnds = owner.GetAllParents(true).OfType<IHasPropertyBindings>().SelectMany(p => p.Bindings.Where(c => (c.SourceObject == owner && props.Contains(c.SourceProperty)) || (c.TargetObject == owner && props.Contains(c.TargetProperty))));
            if (bnds.Any())
            {
                DialogResult res = MessageBox.Show(Resources.MsgDeleteBindings, desc, MessageBoxButtons.YesNoCancel);
                if (res == DialogResult.Cancel) return;
                if (res == DialogResult.No) bnds = Enumerable.Empty<PropertyBinding>();
            }
            UndoContext.BeginUndoStep(desc);
            try
            {
                // The binding query is lazy and reads the same collections being modified, so it
                // is copied into an array first.
                foreach (PropertyBinding b in bnds.ToArray())
                {
                    ((IHasPropertyBindings)b.Parent).Bindings.Remove(b);
                }
                foreach (string s in props)
                {
                    ((IHasDynamicProperties)owner).Properties.Remove(s);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(desc, ex);
                UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
            }
            finally
            {
                UndoContext.EndUndoStep();
            }
        }


        /// <summary>
        /// Removes the given connections from their parents without asking the user, inside one
        /// undo step that is rolled back if an exception occurs.
        /// </summary>
        internal static void DeleteConnections(IEnumerable<IOConnection> connections)
        {
            string desc = string.Format(Resources.DeleteItem, Resources.IOConnection);
            UndoContext.BeginUndoStep(desc);
            try
            {
                foreach (IOConnection c in connections.ToArray())
                {
                    ((IHasIOConnections)c.Parent).Connections.Remove(c);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(desc, ex);
                UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
            }
            finally
            {
                UndoContext.EndUndoStep();
            }
        }

        /// <summary>
        /// Deletes bindings inside one undo step. When a binding's source is an expression
        /// component, all of that component's bindings under the binding's parent are removed, and
        /// the component itself is removed from its parent's graphic components, instead of only
        /// that one binding.
        /// </summary>
        internal static void DeleteBindings(IEnumerable<PropertyBinding> bindings)
        {
            string desc = string.Format(Resources.DeleteItem, Resources.PropertyBinding);
            UndoContext.BeginUndoStep(desc);
            try
            {
                foreach (PropertyBinding b in bindings.ToArray())
                {
                    SmartComponent e = b.SourceObject as SmartComponent;
                    // A source that is not a SmartComponent makes e null, and
                    // IsExpressionBinding(null) returns false, so the plain removal branch is
                    // taken.
                    if (IsExpressionBinding(e))
                    {
                        RemoveExpressionBindings((IHasPropertyBindings)b.Parent, e);
                        ((IHasGraphicComponents)e.Parent).GraphicComponents.Remove(e, true);
                    }
                    else
                        ((IHasPropertyBindings)b.Parent).Bindings.Remove(b);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(desc, ex);
                UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
            }
            finally
            {
                UndoContext.EndUndoStep();
            }
        }
    }


    /// <summary>
    /// Base for dialog pages that edit a project object's contents. The protected accessors cast
    /// the parent to each capability interface and give null when the parent does not implement it.
    /// Apply succeeds by default, Caption is empty, and Icon is null.
    /// </summary>
    internal class ItemControlBase : System.Windows.Forms.UserControl, IDialogPage
    {
        private ProjectObject _parent;
        private bool _canApply;

        protected ProjectObject Parent { get { return _parent; } }
        protected IHasGraphicComponents HasGraphicComponents { get { return _parent as IHasGraphicComponents; } }
        protected IHasDynamicProperties HasProperties { get { return _parent as IHasDynamicProperties; } }
        protected IHasIOSignals HasSignals { get { return _parent as IHasIOSignals; } }
        protected IHasPropertyBindings HasBindings { get { return _parent as IHasPropertyBindings; } }
        protected IHasIOConnections HasConnections { get { return _parent as IHasIOConnections; } }
        protected SmartComponent SmartComponent { get { return _parent as SmartComponent; } }

        /// <summary>
        /// Private, so that code outside the class must supply a parent when creating a page.
        /// </summary>
        private ItemControlBase()
        {
        }

        public ItemControlBase(ProjectObject parent)
        {
            _parent = parent;
        }

        public event EventHandler Activated;

        public event EventHandler CanApplyChanged;

        public virtual bool Apply()
        {
            return true;
        }

        public bool CanApply
        {
            get
            {
                return _canApply;
            }
            internal set
            {
                // CanApplyChanged is raised only when the value actually changes. Setting the same
                // value twice raises nothing.
                if (value != _canApply)
                {
                    _canApply = value;
                    if (CanApplyChanged != null)
                    {
                        CanApplyChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public string Caption
        {
            get { return string.Empty; }
        }

        public Bitmap Icon
        {
            get { return null; }
        }

        protected void UpdateObjectCombo(ComboBox combo, bool addParent, params Type[] allowedTypes)
        {
            UpdateObjectCombo(combo, this.Parent, addParent, allowedTypes);
        }

        /// <summary>
        /// Candidates are the parent itself, when addParent is set and it is not null, followed by
        /// the parent's graphic components. Each candidate is appended once if its runtime type is
        /// assignable to any allowed type. The combo is not cleared first, and passing no allowed
        /// types adds nothing.
        /// </summary>
        internal static void UpdateObjectCombo(ComboBox combo, ProjectObject parent, bool addParent, params Type[] allowedTypes)
        {
            List<object> parts = new List<object>();
            if (addParent && parent != null)
            {
                parts.Add(parent);
            }
            if (parent is IHasGraphicComponents)
            {
                parts.AddRange(((IHasGraphicComponents)parent).GraphicComponents.ToArray());
            }
            foreach (object obj in parts)
            {
                Type t = obj.GetType();
                foreach (Type a in allowedTypes)
                {
                    if (a.IsAssignableFrom(t))
                    {
                        combo.Items.Add(obj);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the combo and lists dynamic property names whose value type accepts at least one
        /// of sourceTypes. A null sourceTypes turns filtering off.
        /// </summary>
        internal static void UpdatePropertyCombo(ComboBox combo, ProjectObject obj, bool isTarget, List<Type> sourceTypes = null)
        {
            combo.Items.Clear();
            IHasDynamicProperties hdp = obj as IHasDynamicProperties;
            if (hdp != null)
            {
                foreach (DynamicProperty dp in hdp.Properties)
                {
                    if (sourceTypes == null || Helpers.IsAllowedTarget(dp.ValueType, sourceTypes))
                        combo.Items.Add(dp.Name);
                }
            }
            // Transform entries are offered only as binding targets, and never on the station.
            // They are typed as double, which matches GetPropertyType, so sourceTypes containing
            // int still admits them through the int-to-double rule.
            if (isTarget && obj is IHasTransform && !(obj is Station))
            {
                if (sourceTypes == null || Helpers.IsAllowedTarget(typeof(double), sourceTypes))
                {
                    combo.Items.Add("Transform.X");
                    combo.Items.Add("Transform.Y");
                    combo.Items.Add("Transform.Z");
                    combo.Items.Add("Transform.RX");
                    combo.Items.Add("Transform.RY");
                    combo.Items.Add("Transform.RZ");
                }
            }
            // The first entry is selected when the list is not empty, so callers read a valid
            // selection. An empty list leaves the selection as it was after Clear.
            if (combo.Items.Count > 0)
            {
                combo.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Clears the combo and lists signal names whose type is in allowedTypes, or all names when
        /// allowedTypes is null. Both the object's own signals and, for a controller, its
        /// configured signals are included.
        /// </summary>
        internal static void UpdateSignalCombo(ComboBox combo, object obj, List<IOSignalType> allowedTypes)
        {
            combo.Items.Clear();
            if (obj is IHasIOSignals)
            {
                foreach (IOSignal s in ((IHasIOSignals)obj).IOSignals)
                {
                    if (allowedTypes == null || allowedTypes.Contains(s.SignalType))
                        combo.Items.Add(s.Name);
                }
            }
            if (obj is RsIrc5Controller)
            {
                VcConfigurationData cfg = VcManager.GetConfigData((RsIrc5Controller)obj);

                if (cfg != null)
                {
                    foreach (RobotStudio.Services.RobApi.Retained.RobRetainedIOSignal sig in cfg.IOConfiguration.Signals)
                    {
                        // Uses the same type mapping as GetSignalType, so a configured signal is
                        // listed only if its mapped station type is allowed.
                        if (allowedTypes == null ||
                                (sig.Type == RobIOSignalType.DigitalOutput && allowedTypes.Contains(IOSignalType.DigitalOutput)) ||
                                (sig.Type == RobIOSignalType.DigitalInput && allowedTypes.Contains(IOSignalType.DigitalInput)) ||
                                (sig.Type == RobIOSignalType.AnalogOutput && allowedTypes.Contains(IOSignalType.AnalogOutput)) ||
                                (sig.Type == RobIOSignalType.AnalogInput && allowedTypes.Contains(IOSignalType.AnalogInput)) ||
                                (sig.Type == RobIOSignalType.GroupOutput && allowedTypes.Contains(IOSignalType.DigitalGroupOutput)) ||
                                (sig.Type == RobIOSignalType.GroupInput && allowedTypes.Contains(IOSignalType.DigitalGroupInput)))
                            combo.Items.Add(sig.Name);
                    }
                }
            }
            // Selects the first signal so a valid name is chosen whenever any signal matched.
            if (combo.Items.Count > 0)
            {
                combo.SelectedIndex = 0;
            }

        }

    }

}
