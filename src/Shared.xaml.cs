using ABB.Robotics.RobotStudio.Stations;

using System;
using System.Windows;
using System.Windows.Controls;
using ABBInternal.GUISupport;
using RobotStudio.Services.RobApi;

namespace RobotStudio.UI.SmartComponents {
    internal partial class Shared : ResourceDictionary {
        /// <summary>
        /// The generated part has no constructor, so a dictionary merged as &lt;local:Shared /&gt;
        /// loads its menu and wires its handlers only through this call.
        /// </summary>
        public Shared() {
            InitializeComponent();
        }

        /// <summary>
        /// Signals and properties are found through the clicked item's DataContext, but connections
        /// and bindings through the menu's Tag. Each kind is checked on its own and nothing returns
        /// early.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e) {
            var        dataContext = (sender as FrameworkElement)?.DataContext;
            VmIOSignal vmSignal    = dataContext as VmIOSignal;

            if (vmSignal != null) {
                // The helpers take lists of names, so the single name is wrapped in a one-element
                // array.
                Helpers.DeleteSignalsAndConnections(vmSignal.Parent, new[] { vmSignal.Name });
            }

            VmDynamicProperty vmProperty = dataContext as VmDynamicProperty;

            if (vmProperty != null) {
                Helpers.DeletePropertiesAndBindings(vmProperty.Parent, new[] { vmProperty.Name });
            }

            // Get the context menu that we're in
            // Get the target of the context menu (its placement target)
            var tag = ((sender as MenuItem)?.Parent as FrameworkElement)?.Tag;

            // Does the target correspond to a connection?
            IOConnection conn = tag as IOConnection;

            if (conn != null) {
                Helpers.DeleteConnections(new[] { conn });
            }

            // Does the target correspond to a binding?
            PropertyBinding binding = tag as PropertyBinding;

            if (binding != null) {
                Helpers.DeleteBindings(new[] { binding });
            }
        }

        private void Properties_Click(object sender, RoutedEventArgs e) {
            var dataContext = (sender as FrameworkElement)?.DataContext;

            // Is it a signal that we clicked on?
            VmIOSignal vmSignal = dataContext as VmIOSignal;

            if (vmSignal != null) {
                IHasIOSignals        holder = vmSignal.Parent as IHasIOSignals;
                // If the parent does not implement IHasIOSignals, or no signal of that name exists
                // any more, no dialog is shown.
                ABB.Robotics.RobotStudio.Stations.IOSignal signal = holder?.IOSignals[vmSignal.Name];

                if (signal != null) {
                    DialogBox.Show(new SignalControl(vmSignal.Parent, signal, null), string.Format(Resources.EditItem, signal.Name));
                }
            }

            // Is it a property that we clicked on?
            VmDynamicProperty vmProperty = dataContext as VmDynamicProperty;

            if (vmProperty != null) {
                IHasDynamicProperties         holder   = vmProperty.Parent as IHasDynamicProperties;
                // As with signals, a missing holder or a property removed since the menu opened
                // shows no dialog.
                ABB.Robotics.RobotStudio.Stations.DynamicProperty property = holder?.Properties[vmProperty.Name];

                if (property != null) {
                    DialogBox.Show(new PropertyControl(vmProperty.Parent, property), string.Format(Resources.EditItem, property.Name));
                }
            }

            // Get the context menu that we're in
            // Get the target of the context menu (its placement target)
            var tag = ((sender as MenuItem)?.Parent as FrameworkElement)?.Tag;

            // Does the target correspond to a connection?
            IOConnection conn = tag as IOConnection;

            if (conn != null) {
                DialogBox.Show(new ConnectionControl(conn.Parent, conn), string.Format(Resources.EditItem, Resources.IOConnection));
            }

            // Does the target correspond to a binding?
            PropertyBinding binding = tag as PropertyBinding;

            if (binding != null) {
                DialogBox.Show(new BindingControl(binding.Parent, binding), string.Format(Resources.EditItem, Resources.PropertyBinding));
            }
        }

        /// <summary>
        /// The menu is a shared resource, so a stale Tag would keep the last connection or binding
        /// reachable until the menu opened again.
        /// </summary>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e) {
            ((ContextMenu) sender).Tag = null; // To make sure we don't keep references to objects
        }

        /// <summary>
        /// Headers are set from resources here, not in XAML, so they follow the localized strings.
        /// Item 0 must stay the Properties entry and item 1 the Delete entry, matching the order in
        /// Shared.xaml.
        /// </summary>
        private void ContextMenu_Initialized(object sender, EventArgs e) {
            var contextMenu = (ContextMenu) sender;
            (contextMenu.Items[0] as MenuItem).Header = Resources.Properties1;
            (contextMenu.Items[1] as MenuItem).Header = Resources.Delete;
        }
    }
}
