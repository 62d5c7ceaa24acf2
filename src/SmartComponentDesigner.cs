/*
 * Edits one project object in a tabbed user control with lists of its saved states, dynamic
 * properties, property bindings, I/O signals and I/O connections, plus a design view. Each list
 * has buttons that open an add or edit dialog or delete the selected items. Assigning Component
 * moves the Changed subscriptions from the old object's collections to the new one and refills
 * every list. After that, a list is refilled only when its collection raises Changed. Saved states
 * are the exception: they are refilled after a save and whenever the States tab is shown. Each row
 * keeps its item in Tag for the button handlers, and Shutdown must be called before the control is
 * dropped so the object's collections let go of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABBInternal.GUISupport;

namespace RobotStudio.UI.SmartComponents
{
    /// <summary>
    /// The editor of one project object, in four tabs: its saved states, its properties and
    /// bindings, its signals and connections, and the design view.
    /// </summary>
    class SmartComponentDesigner : UserControl
    {
        readonly TabControl _tabs = new TabControl { Dock = DockStyle.Fill };
        /// <summary>
        /// Kept as a field so OnTabSelected can recognise this tab and CreateDesigner can fill it
        /// the first time it is shown.
        /// </summary>
        readonly TabPage _designTab = new TabPage("Design");
        readonly ListView _states = CreateList("Name", "Time", "Description");
        readonly ListView _properties = CreateList("Name", "Type");
        readonly ListView _bindings = CreateList("Source", "Target");
        readonly ListView _signals = CreateList("Name", "Type");
        readonly ListView _connections = CreateList("Source", "Target");
        /// <summary>
        /// Button texts double as dialog titles: handlers strip "..." from them, so "Save State..."
        /// gives the title "Save State".
        /// </summary>
        readonly Button _saveState = new Button { Text = "Save State..." };
        readonly Button _restoreState = new Button { Text = "Restore" };
        readonly Button _addProperty = new Button { Text = "Add..." };
        readonly Button _editProperty = new Button { Text = "Edit..." };
        readonly Button _deleteProperty = new Button { Text = "Delete" };
        readonly Button _exposeProperty = new Button { Text = "Expose Child Property..." };
        readonly Button _addBinding = new Button { Text = "Add..." };
        readonly Button _addExpression = new Button { Text = "Add Expression Binding..." };
        readonly Button _editBinding = new Button { Text = "Edit..." };
        readonly Button _deleteBinding = new Button { Text = "Delete" };
        readonly Button _addSignal = new Button { Text = "Add..." };
        readonly Button _editSignal = new Button { Text = "Edit..." };
        readonly Button _deleteSignal = new Button { Text = "Delete" };
        readonly Button _exposeSignal = new Button { Text = "Expose Child Signal..." };
        readonly Button _addConnection = new Button { Text = "Add..." };
        readonly Button _editConnection = new Button { Text = "Edit..." };
        readonly Button _deleteConnection = new Button { Text = "Delete" };
        /// <summary>
        /// May be null; every update method reads it through as and ?., so a null object gives
        /// empty lists and disabled buttons.
        /// </summary>
        ProjectObject _component;
        /// <summary>
        /// Null until the Design tab is first shown; every call that passes an object to the design
        /// view checks it first.
        /// </summary>
        Control _designer;

        public SmartComponentDesigner()
        {
            // The order of these Add calls fixes the tab indexes: 0 States, 1 Properties and
            // Bindings, 2 Signals and Connections, 3 Design; OnTabSelected and callers of
            // SetActiveTab rely on it.
            _tabs.TabPages.Add(CreateTab("States", CreateSection("Saved states", _states, _saveState, _restoreState)));
            _tabs.TabPages.Add(CreateTab("Properties and Bindings",
                CreateSection(Resources.DynamicProperties, _properties, _addProperty, _editProperty, _deleteProperty, _exposeProperty),
                CreateSection(Resources.PropertyBinding, _bindings, _addBinding, _editBinding, _deleteBinding, _addExpression)));
            _tabs.TabPages.Add(CreateTab("Signals and Connections",
                CreateSection(Resources.IOSignals, _signals, _addSignal, _editSignal, _deleteSignal, _exposeSignal),
                CreateSection(Resources.IOConnection, _connections, _addConnection, _editConnection, _deleteConnection)));
            _tabs.TabPages.Add(_designTab);
            _tabs.SelectedIndexChanged += (s, e) => OnTabSelected();
            Controls.Add(_tabs);

            // Any selection change in any list re-evaluates all buttons, since Edit, Delete and
            // Restore depend on how many rows are selected.
            foreach (ListView list in new[] { _states, _properties, _bindings, _signals, _connections })
                list.SelectedIndexChanged += (s, e) => UpdateButtons();
            _saveState.Click += (s, e) =>
            {
                // Saved states have no Changed subscription, so the list is refilled here once
                // Show returns.
                DialogBox.Show(new SaveStateControl(_component), _saveState.Text.Replace("...", ""));
                UpdateStates();
            };
            // Uses the first selected row; the button is enabled only while exactly one state is
            // selected.
            _restoreState.Click += async (s, e) => await ((SavedState)_states.SelectedItems[0].Tag).RestoreAsync();
            // A null item opens the dialog for adding, and the Edit handlers pass the selected
            // item instead; bindings, signals and connections follow the same pattern.
            _addProperty.Click += (s, e) => DialogBox.Show(new PropertyControl(_component, null), Resources.AddProperty);
            _editProperty.Click += (s, e) =>
            {
                DynamicProperty property = (DynamicProperty)_properties.SelectedItems[0].Tag;
                DialogBox.Show(new PropertyControl(_component, property), string.Format(Resources.EditItem, property.Name));
            };
            // Properties and signals go to Helpers by name, bindings and connections as the
            // objects themselves.
            _deleteProperty.Click += (s, e) => Helpers.DeletePropertiesAndBindings(_component, Selected<DynamicProperty>(_properties).Select(p => p.Name).ToArray());
            _exposeProperty.Click += (s, e) => DialogBox.Show(new ExposePropertyControl(_component), _exposeProperty.Text.Replace("...", ""));
            _addBinding.Click += (s, e) => DialogBox.Show(new BindingControl(_component, null), Resources.CreateBinding);
            _addExpression.Click += (s, e) => DialogBox.Show(new ExpressionBindingControl(_component, null), _addExpression.Text.Replace("...", ""));
            _editBinding.Click += (s, e) =>
            {
                PropertyBinding binding = (PropertyBinding)_bindings.SelectedItems[0].Tag;
                // A binding whose source object Helpers.IsExpressionBinding accepts opens the
                // expression editor; the cast gives both branches of the conditional the common
                // type Control.
                Control page = Helpers.IsExpressionBinding(binding.SourceObject) ? new ExpressionBindingControl(_component, binding) : (Control)new BindingControl(_component, binding);
                DialogBox.Show(page, string.Format(Resources.EditItem, Resources.PropertyBinding));
            };
            _deleteBinding.Click += (s, e) => Helpers.DeleteBindings(Selected<PropertyBinding>(_bindings));
            _addSignal.Click += (s, e) => DialogBox.Show(new SignalControl(_component, null), Resources.AddSignals);
            _editSignal.Click += (s, e) =>
            {
                IOSignal signal = (IOSignal)_signals.SelectedItems[0].Tag;
                DialogBox.Show(new SignalControl(_component, signal), string.Format(Resources.EditItem, signal.Name));
            };
            _deleteSignal.Click += (s, e) => Helpers.DeleteSignalsAndConnections(_component, Selected<IOSignal>(_signals).Select(sig => sig.Name).ToArray());
            _exposeSignal.Click += (s, e) => DialogBox.Show(new ExposeSignalControl(_component), _exposeSignal.Text.Replace("...", ""));
            _addConnection.Click += (s, e) => DialogBox.Show(new ConnectionControl(_component, null), Resources.CreateConnection);
            _editConnection.Click += (s, e) => DialogBox.Show(new ConnectionControl(_component, (IOConnection)_connections.SelectedItems[0].Tag), string.Format(Resources.EditItem, Resources.IOConnection));
            _deleteConnection.Click += (s, e) => Helpers.DeleteConnections(Selected<IOConnection>(_connections));
        }

        /// <summary>
        /// Raised last in the Component setter, after every list and the design view show the new
        /// object.
        /// </summary>
        public event EventHandler ComponentChanged;

        public string HelpId => "SmartComponentEditor";

        public ProjectObject Component
        {
            get => _component;
            set
            {
                // Unsubscribing while _component still holds the old object is what removes the
                // handlers from its collections; assigning first would leave them on the old
                // object, whose changes would keep refilling these lists. Setting the same object
                // again unsubscribes and resubscribes, so it ends up subscribed once.
                Unsubscribe();
                _component = value;
                Subscribe();
                UpdateStates();
                // The update methods ignore their arguments, so null sender and event data are
                // passed.
                UpdateProperties(null, null);
                UpdateBindings(null, null);
                UpdateSignals(null, null);
                UpdateConnections(null, null);
                // If the design view does not exist yet, CreateDesigner hands it the object when
                // its tab is first shown.
                if (_designer != null)
                    ShowInDesigner(value);
                ComponentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SetActiveTab(int tab)
        {
            // Changing the index raises SelectedIndexChanged, so 0 refreshes the saved states and
            // 3, the first time, creates the design view.
            _tabs.SelectedIndex = tab;
        }

        /// <summary>Lets go of the object and of the events of its collections.</summary>
        public void Shutdown()
        {
            // The lists keep their last rows; only the subscriptions, the object and the design
            // view's object are cleared.
            Unsubscribe();
            _component = null;
            if (_designer != null)
                ShowInDesigner(null);
        }

        void Subscribe()
        {
            // Subscribes only to the collections the object's type offers, each interface checked
            // on its own; Unsubscribe checks the same four so that every += is matched by a -=.
            if (_component is IHasDynamicProperties hasProperties)
                hasProperties.Properties.Changed += UpdateProperties;
            if (_component is IHasPropertyBindings hasBindings)
                hasBindings.Bindings.Changed += UpdateBindings;
            if (_component is IHasIOSignals hasSignals)
                hasSignals.IOSignals.Changed += UpdateSignals;
            if (_component is IHasIOConnections hasConnections)
                hasConnections.Connections.Changed += UpdateConnections;
        }

        void Unsubscribe()
        {
            if (_component is IHasDynamicProperties hasProperties)
                hasProperties.Properties.Changed -= UpdateProperties;
            if (_component is IHasPropertyBindings hasBindings)
                hasBindings.Bindings.Changed -= UpdateBindings;
            if (_component is IHasIOSignals hasSignals)
                hasSignals.IOSignals.Changed -= UpdateSignals;
            if (_component is IHasIOConnections hasConnections)
                hasConnections.Connections.Changed -= UpdateConnections;
        }

        void UpdateStates()
        {
            // A Project's saved states are taken first, then a SmartComponent's; any other object,
            // or null, gives null and so an empty list.
            IEnumerable<SavedState> states = (_component as Project)?.SavedStates ?? (_component as SmartComponent)?.SavedStates;
            Fill(_states, states, s => new[] { s.Name, s.Time.ToString(), s.Description });
        }

        void UpdateProperties(object sender, CollectionChangedEventArgs e)
        {
            // Has the Changed handler's signature so it can be subscribed directly, and re-reads
            // the whole collection from _component instead of using the event data.
            Fill(_properties, (_component as IHasDynamicProperties)?.Properties, p => new[] { p.Name, p.ValueType.Name });
        }

        void UpdateBindings(object sender, CollectionChangedEventArgs e)
        {
            // Rows read object.property, such as "Conveyor.Length" and "Sensor.Range"; a null
            // object leaves just ".Length", since concatenating null adds an empty string.
            Fill(_bindings, (_component as IHasPropertyBindings)?.Bindings, b => new[] { b.SourceObject?.Name + "." + b.SourceProperty, b.TargetObject?.Name + "." + b.TargetProperty });
        }

        void UpdateSignals(object sender, CollectionChangedEventArgs e)
        {
            Fill(_signals, (_component as IHasIOSignals)?.IOSignals, s => new[] { s.Name, s.SignalType.ToString() });
        }

        void UpdateConnections(object sender, CollectionChangedEventArgs e)
        {
            // Rows read object.signal, such as "Sensor.doDetected" and "Conveyor.diStart".
            Fill(_connections, (_component as IHasIOConnections)?.Connections, c => new[] { c.SourceObject?.Name + "." + c.SourceSignal, c.TargetObject?.Name + "." + c.TargetSignal });
        }

        void Fill<T>(ListView list, IEnumerable<T> items, Func<T, string[]> texts)
        {
            // Refilling drops the selection, so the buttons are re-evaluated at the end; a null
            // collection yields no rows.
            list.Items.Clear();
            foreach (T item in items ?? Enumerable.Empty<T>())
                list.Items.Add(new ListViewItem(texts(item)) { Tag = item });
            UpdateButtons();
        }

        /// <summary>
        /// A button works only where the object holds that kind of item and, for a smart
        /// component, only while it is editable; Edit, Delete and Restore need a selected item.
        /// </summary>
        void UpdateButtons()
        {
            // Any object that is not a smart component counts as editable, null included; with
            // null the interface checks below are false, so the buttons still end up disabled.
            bool editable = !(_component is SmartComponent sc) || sc.IsEditable;
            bool properties = editable && _component is IHasDynamicProperties;
            bool bindings = editable && _component is IHasPropertyBindings;
            bool signals = editable && _component is IHasIOSignals;
            bool connections = editable && _component is IHasIOConnections;
            // Not gated by editable, but used only together with flags that are.
            bool children = _component is IHasGraphicComponents;
            // Save and Restore ignore editability: Save needs a Project or SmartComponent, and
            // Restore needs exactly one selected state.
            _saveState.Enabled = _component is Project || _component is SmartComponent;
            _restoreState.Enabled = _states.SelectedItems.Count == 1;
            _addProperty.Enabled = properties;
            _editProperty.Enabled = properties && _properties.SelectedItems.Count == 1;
            _deleteProperty.Enabled = properties && _properties.SelectedItems.Count > 0;
            // Needs properties, bindings and child components together: an editable smart
            // component with children enables it, and the same component without children does
            // not.
            _exposeProperty.Enabled = properties && bindings && children;
            _addBinding.Enabled = bindings;
            _addExpression.Enabled = bindings && children;
            _editBinding.Enabled = bindings && _bindings.SelectedItems.Count == 1;
            _deleteBinding.Enabled = bindings && _bindings.SelectedItems.Count > 0;
            _addSignal.Enabled = signals;
            _editSignal.Enabled = signals && _signals.SelectedItems.Count == 1;
            _deleteSignal.Enabled = signals && _signals.SelectedItems.Count > 0;
            _exposeSignal.Enabled = signals && connections && children;
            _addConnection.Enabled = connections;
            _editConnection.Enabled = connections && _connections.SelectedItems.Count == 1;
            _deleteConnection.Enabled = connections && _connections.SelectedItems.Count > 0;
        }

        void OnTabSelected()
        {
            // States is refreshed on every visit because it has no Changed subscription; the
            // design view is created only on the first visit to its tab.
            if (_tabs.SelectedIndex == 0)
                UpdateStates();
            else if (_tabs.SelectedTab == _designTab && _designer == null)
                CreateDesigner();
        }

        /// <summary>
        /// The WPF design view is created when its tab is first shown, and only these two
        /// methods name it, so the other tabs work where WPF can't load.
        /// </summary>
        void CreateDesigner()
        {
            // The new view gets the current object at once, which may be null.
            _designer = new ComponentDesignerAdapter { Dock = DockStyle.Fill };
            _designTab.Controls.Add(_designer);
            ShowInDesigner(_component);
        }

        void ShowInDesigner(ProjectObject obj)
        {
            ((ComponentDesignerAdapter)_designer).Context = obj;
        }

        /// <summary>
        /// Copies the tags into an array before a delete starts, because deleting raises Changed
        /// and its refill clears the list while the deletion is still running.
        /// </summary>
        static IEnumerable<T> Selected<T>(ListView list)
        {
            return list.SelectedItems.Cast<ListViewItem>().Select(i => (T)i.Tag).ToArray();
        }

        static ListView CreateList(params string[] columns)
        {
            // HideSelection = false keeps rows visibly selected while focus is on a button; each
            // column is 180 pixels wide.
            ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
            foreach (string column in columns)
                list.Columns.Add(column, 180);
            return list;
        }

        static GroupBox CreateSection(string title, ListView list, params Button[] buttons)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            foreach (Button button in buttons)
                button.AutoSize = true;
            panel.Controls.AddRange(buttons);
            GroupBox box = new GroupBox { Text = title, Dock = DockStyle.Fill };
            // The list is added before the bottom-docked panel: Windows Forms docks the last-added
            // control first, so the panel takes its strip at the bottom and the list fills the
            // rest.
            box.Controls.Add(list);
            box.Controls.Add(panel);
            return box;
        }

        static TabPage CreateTab(string text, params GroupBox[] sections)
        {
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = sections.Length, ColumnCount = 1 };
            foreach (GroupBox section in sections)
            {
                // Rows share the height equally, so two sections get 50 percent each and one gets
                // 100.
                table.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / sections.Length));
                table.Controls.Add(section);
            }
            TabPage page = new TabPage(text);
            page.Controls.Add(table);
            return page;
        }
    }
}
