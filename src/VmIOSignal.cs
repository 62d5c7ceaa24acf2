/*
 * A view model for one I/O signal, held by name and parent. It is built either from a station
 * IOSignal, whose type decides the direction, or from a controller with an explicit name and
 * direction. A highlight counter drives BorderBrush, which is gray while the count is positive.
 * Nothing is subscribed, so no cleanup is needed.
 */
using System.ComponentModel;
using System.Windows.Media;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio;

namespace RobotStudio.UI.SmartComponents
{
    class VmIOSignal : INotifyPropertyChanged, IHighlight
    {
        private ProjectObject _parent;
        private string _name;
        private int _highlight;
        private bool _isInput;

        public VmIOSignal(IOSignal signal) {
            _name = signal.Name;

            _parent = signal.Parent;

            // Only DigitalInput, AnalogInput and DigitalGroupInput count as inputs; every other
            // signal type is treated as an output.
            _isInput = (signal.SignalType == IOSignalType.DigitalInput) 
                || (signal.SignalType == IOSignalType.AnalogInput)
                || (signal.SignalType == IOSignalType.DigitalGroupInput);
        }

        public VmIOSignal(RsIrc5Controller ctrl, string name, bool isInput) {
            _parent = ctrl;
            _name = name;
            _isInput = isInput;
        }

        public ProjectObject Parent {
            get { return _parent; }
        }

        public string Name {
            get { return _name; }
        }

        public bool IsInput {
            get { return _isInput; }
        }

        public string DisplayName {
            get {
                return _name;
            }
        }

        public void IncHighlight(int val) {
            // The change is judged before adding. Leaving zero or returning to zero raises
            // BorderBrush, while other steps do not.
            bool changed = (_highlight == 0) || ((_highlight + val) == 0);
            _highlight += val;
            if (changed) {
                OnPropertyChanged("BorderBrush");
            }
        }

        public Brush BorderBrush {
            get { return (_highlight > 0) ? Brushes.DarkGray : null; }
        }

        private void OnPropertyChanged(string name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public bool CanEdit {
            // Signals on a Station are always editable, and signals on a SmartComponent are
            // editable only when that component is. A controller parent gives false.
            get { return _parent is Station || ((_parent is SmartComponent) && ((SmartComponent) _parent).IsEditable); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
