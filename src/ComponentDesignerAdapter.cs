/*
 * Hosts the WPF ComponentDesigner view inside a Windows Forms panel through an ElementHost docked
 * to fill the panel, and passes data to the view only through the write-only Context property.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ABB.Robotics.RobotStudio.Stations;
using PathCollection = System.Collections.Generic.IEnumerable<System.Windows.DependencyObject>;
using System.Collections;

namespace RobotStudio.UI.SmartComponents {
    public class ComponentDesignerAdapter : System.Windows.Forms.Panel {

        private ComponentDesigner _view;

        private System.Windows.Forms.Integration.ElementHost _host;

        public ComponentDesignerAdapter() : base() {
            _host = new System.Windows.Forms.Integration.ElementHost();
            _host.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Controls.Add(_host);
            _view = new ComponentDesigner();
            _host.Child = _view;
        }

        public ABB.Robotics.RobotStudio.ProjectObject Context {
            set {
                // Each assignment builds a new VmComponent around the project object, and null
                // clears the view's DataContext.
                _view.DataContext = value != null ? new VmComponent(value) : null;
            }
        }
    }
}
