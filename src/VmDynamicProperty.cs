/*
 * A view model for one dynamic property, held by name and parent. It listens to the parent's
 * PropertyValueChanged from construction until Dispose, so Dispose must be called to detach it.
 * The value is read from the parent again on every access. A highlight counter drives BorderBrush.
 */
using System;
using System.ComponentModel;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio;
using System.Windows.Media;

namespace RobotStudio.UI.SmartComponents
{
    class VmDynamicProperty : INotifyPropertyChanged, IHighlight, IDisposable
    {
        private string _name;
        private IHasDynamicProperties _parent;
        private int _highlight;

        public VmDynamicProperty(DynamicProperty prop) {
            _name = prop.Name;

            _parent = prop.Parent as IHasDynamicProperties;

            if(_parent != null) {
                // Only a parent implementing IHasDynamicProperties is kept; otherwise no handler
                // is attached.
                _parent.PropertyValueChanged += parent_PropertyValueChanged;
            }
        }

        public void Dispose() {

            if (_parent != null) {
                _parent.PropertyValueChanged -= parent_PropertyValueChanged;
            }
        }

        public ProjectObject Parent {
            get {
                return (ProjectObject)_parent;
            }
        }

        public string Name {
            get { return _name; }
        }

        public string Value {
            get {
                // This looks up the property by name on the parent each time, so it requires such
                // a parent.
                DynamicProperty prop = _parent.Properties[Name];

                return prop != null ? prop.DisplayValue : string.Empty;
            }
        }

        public string DisplayName {
            get {
                string val = Value;
                // Values longer than 20 characters are cut to their first 20 characters followed
                // by "...".
                if (val.Length > 20) {
                    val = val.Substring(0, 20) + "...";
                }
                return Name + " (" + val + ")";
            }
        }

        public void IncHighlight(int val) {
            // The change is judged before adding. Going from 0 to 1 or from 1 to 0 raises
            // BorderBrush, while 1 to 2 or 2 to 1 does not.
            bool changed = (_highlight == 0) || ((_highlight + val) == 0);
            _highlight += val;
            if (changed) {
                OnPropertyChanged("BorderBrush");
            }
        }

        public Brush BorderBrush {
            get { return (_highlight > 0) ? Brushes.DarkGray : null; }
        }

        void parent_PropertyValueChanged(object sender, DynamicPropertyChangedEventArgs e) {
            // Any value change on the parent re-announces DisplayName, whichever property changed.
            OnPropertyChanged("DisplayName");
        }

        private void OnPropertyChanged(string name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public bool CanEdit {
            get { return _parent is SmartComponent && ((SmartComponent)_parent).IsEditable; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
