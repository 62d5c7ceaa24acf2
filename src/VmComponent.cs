/*
 * Presents one project object as a view model: its visible dynamic properties and its input and
 * output signals as observable collections, plus display flags and selection styling. The
 * constructor fills the collections and subscribes to the object's collection events and to the
 * static ProjectObjectChanged event, so Dispose must be called to release the instance. Property
 * and signal changes only set a flag and restart a 100 ms dispatcher timer, so a burst of changes
 * leads to one rebuild on the UI thread. Connection and binding changes raise PropertyChanged
 * named "Connections" or "Bindings" without rebuilding any list here.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ABBInternal.GUISupport;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.Retained;

namespace RobotStudio.UI.SmartComponents {
    internal class VmComponent : INotifyPropertyChanged, IDisposable {
        /// <summary>
        /// Set once in the constructor; the interfaces it implements decide which collections are
        /// filled and which events are watched.
        /// </summary>
        private ProjectObject                    _obj;
        /// <summary>
        /// The three collections keep their instances for the object's lifetime; rebuilds sync into
        /// them so bound views and existing item view models survive.
        /// </summary>
        private ObservableCollection<VmDynamicProperty> _properties = new ObservableCollection<VmDynamicProperty>();
        private ObservableCollection<VmIOSignal>        _inputs     = new ObservableCollection<VmIOSignal>();
        private ObservableCollection<VmIOSignal>        _outputs    = new ObservableCollection<VmIOSignal>();
        private ImageSource                      _image;
        private bool                             _showBindings = true;
        private bool                             _showConnections = true;
        private bool                             _showUnused = true;
        private bool                             _selected = false;
        /// <summary>
        /// Created on the first StartTimer call and reused afterwards.
        /// </summary>
        private DispatcherTimer                  _updateTimer;
        /// <summary>
        /// Dirty flags set by the event handlers and cleared by the timer tick after the matching
        /// rebuild.
        /// </summary>
        private bool                             _needUpdateProperties;
        private bool                             _needUpdateSignals;

        public VmComponent(ProjectObject obj) {
            _obj = obj;

            // Monitor events on the object in order to update the view when
            // signals, properties, bindings or connections change
            if (_obj is IHasDynamicProperties) {
                // Filled at once here rather than through the timer, so the view has content as
                // soon as it is shown.
                UpdateProperties();
                ((IHasDynamicProperties) _obj).Properties.Changed += Properties_Changed;
            }

            if (_obj is IHasIOSignals) {
                UpdateSignals();
                ((IHasIOSignals) _obj).IOSignals.Changed += IOSignals_Changed;
            }

            if (_obj is IHasPropertyBindings) {
                ((IHasPropertyBindings) _obj).Bindings.Changed += Bindings_Changed;
            }

            if (_obj is IHasIOConnections) {
                ((IHasIOConnections) _obj).Connections.Changed += Connections_Changed;
            }

            // Ask for notification when the object changes
            ProjectObject.ProjectObjectChanged += ProjectObject_ProjectObjectChanged;
        }

        /// <summary>
        /// Stopping the timer first keeps a pending tick from rebuilding after the handlers are
        /// gone; the static event must be detached or it keeps this instance reachable.
        /// </summary>
        public void Dispose() {
            if (_updateTimer != null) {
                _updateTimer.Stop();
            }

            if (_obj is IHasDynamicProperties) {
                ((IHasDynamicProperties) _obj).Properties.Changed -= Properties_Changed;
            }

            if (_obj is IHasIOSignals) {
                ((IHasIOSignals) _obj).IOSignals.Changed -= IOSignals_Changed;
            }

            if (_obj is IHasPropertyBindings) {
                ((IHasPropertyBindings) _obj).Bindings.Changed -= Bindings_Changed;
            }

            if (_obj is IHasIOConnections) {
                ((IHasIOConnections) _obj).Connections.Changed -= Connections_Changed;
            }

            // Only the property view models are disposed here.
            foreach (VmDynamicProperty vmProperty in _properties) {
                vmProperty.Dispose();
            }

            ProjectObject.ProjectObjectChanged -= ProjectObject_ProjectObjectChanged;
        }

        public ProjectObject Component => _obj;

        public string DisplayName => Convert.ToString(_obj);

        /// <summary>
        /// False while bindings are hidden, even when the object has properties.
        /// </summary>
        public bool HasProperties => _showBindings && _obj is IHasDynamicProperties;

        /// <summary>
        /// A controller counts even without IHasIOSignals, since its signals are added through
        /// SignalToAdd.
        /// </summary>
        public bool HasSignals => _showConnections && (_obj is IHasIOSignals || _obj is RsIrc5Controller);

        public bool IsController => _obj is RsIrc5Controller;

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so a Station can always add signals, while a
        /// SmartComponent can only when editable.
        /// </summary>
        public bool CanAddSignal => _obj is SmartComponent && ((SmartComponent) _obj).IsEditable || _obj is Station;

        public bool CanAddProperty => _obj is SmartComponent && ((SmartComponent) _obj).IsEditable;

        public bool ShowBindings {
            get => _showBindings;
            set {
                if (value != _showBindings) {
                    _showBindings = value;
                    OnPropertyChanged(nameof(ShowBindings));
                    OnPropertyChanged(nameof(HasProperties));
                }
            }
        }

        public bool ShowConnections {
            get => _showConnections;
            set {
                if (value != _showConnections) {
                    _showConnections = value;
                    OnPropertyChanged(nameof(ShowConnections));
                    OnPropertyChanged(nameof(HasSignals));
                }
            }
        }

        public bool ShowUnused {
            get => _showUnused;
            set {
                if (value != _showUnused) {
                    _showUnused = value;
                    OnPropertyChanged(nameof(ShowUnused));
                }
            }
        }

        /// <summary>
        /// Only the styling properties are announced, since those are what a selection change
        /// alters.
        /// </summary>
        public bool Selected {
            get => _selected;
            set {
                if (value != _selected) {
                    _selected = value;
                    OnPropertyChanged(nameof(BorderBrush));
                    OnPropertyChanged(nameof(BorderThickness));
                    OnPropertyChanged(nameof(Padding));
                }
            }
        }

        /// <summary>
        /// Selected gives Black, thickness 3, padding 0; unselected gives Gray, 2 and 1, so
        /// thickness plus padding stays 3 and the content does not shift.
        /// </summary>
        public Brush BorderBrush => Selected ? Brushes.Black : Brushes.Gray;

        public double BorderThickness => Selected? 3: 2;

        public double Padding => Selected ? 0 : 1;

        public ObservableCollection<VmDynamicProperty> Properties => _properties;

        public ObservableCollection<VmIOSignal> Inputs => _inputs;

        public ObservableCollection<VmIOSignal> Outputs => _outputs;

        /// <summary>
        /// The getter always returns null; the setter turns a controller signal into a view model,
        /// as input for digital, analog or group input types and as output otherwise. For a
        /// non-controller object the parent passed is null.
        /// </summary>
        public RobRetainedIOSignal SignalToAdd {
            get => null;
            set {
                if (value != null) {
                    AddSignal(new VmIOSignal(_obj as RsIrc5Controller, value.Name, value.Type == RobIOSignalType.DigitalInput || value.Type == RobIOSignalType.AnalogInput || value.Type == RobIOSignalType.GroupInput));
                }
            }
        }

        /// <summary>
        /// Picks the list by IsInput; a signal with the same Parent and Name already present is
        /// silently ignored, so repeated adds are harmless.
        /// </summary>
        public void AddSignal(VmIOSignal vm) {
            ObservableCollection<VmIOSignal> list = vm.IsInput ? _inputs : _outputs;

            // Make sure that there's not already a signal with the same name
            if (list.Any(s => s.Parent == vm.Parent && s.Name == vm.Name)) {
                return;
            }

            list.Add(vm);
            OnPropertyChanged(nameof(HasSignals));
        }

        /// <summary>
        /// Releases the GDI handle returned by Bitmap.GetHbitmap, which the garbage collector does
        /// not free.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Built once and cached; objects that are neither smart components nor controllers yield
        /// null, and since _image stays null the lookup repeats on every get.
        /// </summary>
        public ImageSource Image {
            get {
                if (_image == null) {
                    System.Drawing.Bitmap image = null;

                    // Set the image
                    if (_obj is SmartComponent) {
                        image = ((SmartComponent) _obj).Icon as System.Drawing.Bitmap;
                        if (image == null) {
                            image = Images.SmartComponent_Large;
                        }
                    }
                    else if (_obj is RsIrc5Controller) {
                        image = Images.Controller_Large;
                    }

                    if (image != null) {
                        // The bitmap source copies the pixels, so the GDI bitmap is deleted at once.
                        IntPtr hBitmap = image.GetHbitmap();
                        _image = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                        DeleteObject(hBitmap);
                    }
                }

                return _image;
            }
        }

        /// <summary>
        /// Events for other objects are ignored; Localized only renames, while Relocated also
        /// schedules rebuilds of signals and properties.
        /// </summary>
        private void ProjectObject_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e) {
            if (e.ChangedObject == _obj) {
                if (e.ChangeType == ProjectObjectChangeType.Localized) {
                    OnPropertyChanged(nameof(DisplayName));
                }
                else if (e.ChangeType == ProjectObjectChangeType.Relocated) {
                    OnPropertyChanged(nameof(DisplayName));

                    // Hack: We probably need to update our signals and connections lists
                    if (_obj is IHasIOSignals) {
                        _needUpdateSignals = true;
                    }
                    if (_obj is IHasDynamicProperties) {
                        _needUpdateProperties = true;
                    }
                    // Called even when neither flag was set; the tick then does nothing.
                    StartTimer();

                    if (_obj is IHasIOConnections) {
                        OnPropertyChanged("Connections");
                    }

                    if (_obj is IHasPropertyBindings) {
                        OnPropertyChanged("Bindings");
                    }
                }
            }
        }

        private void Properties_Changed(object sender, CollectionChangedEventArgs e) {
            _needUpdateProperties = true;
            StartTimer();
        }

        private void IOSignals_Changed(object sender, CollectionChangedEventArgs e) {
            _needUpdateSignals = true;
            StartTimer();
        }

        private void Connections_Changed(object sender, CollectionChangedEventArgs e) {
            OnPropertyChanged("Connections");
        }

        private void Bindings_Changed(object sender, CollectionChangedEventArgs e) {
            OnPropertyChanged("Bindings");
        }

        /// <summary>
        /// Stopping first makes each burst of changes produce a single tick rather than one every
        /// 100 ms.
        /// </summary>
        private void _updateTimer_Tick(object sender, EventArgs e) {
            _updateTimer.Stop();

            if (_needUpdateProperties) {
                UpdateProperties();
                _needUpdateProperties = false;
            }
            if (_needUpdateSignals) {
                UpdateSignals();
                _needUpdateSignals = false;
            }
        }

        /// <summary>
        /// Internal so other code can push notifications for names this class does not define, such
        /// as "Connections".
        /// </summary>
        internal void OnPropertyChanged(string name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Keeps properties that are visible in the UI or have bindings, and reuses the existing
        /// view model matched by Parent and Name, so a property keeps its view model across
        /// rebuilds; only unmatched ones get a new instance.
        /// </summary>
        private void UpdateProperties() {
            IEnumerable<VmDynamicProperty> properties = ((IHasDynamicProperties) _obj).Properties
                .Where(p => p.UIVisible || p.GetBindings().Length > 0)
                .Select(p => _properties.FirstOrDefault(vm => vm.Parent == p.Parent && vm.Name == p.Name) ?? new VmDynamicProperty(p));
            _properties.SyncFrom(properties, true);
        }

        /// <summary>
        /// Digital, analog and group inputs go to _inputs and the matching outputs to _outputs; a
        /// signal of any other type appears in neither list.
        /// </summary>
        private void UpdateSignals() {
            IEnumerable<VmIOSignal> signals = ((IHasIOSignals) _obj).IOSignals
                .Where(s => s.SignalType == IOSignalType.DigitalInput || s.SignalType == IOSignalType.AnalogInput || s.SignalType == IOSignalType.DigitalGroupInput)
                .Select(s => _inputs.FirstOrDefault(vm => vm.Parent == s.Parent && vm.Name == s.Name) ?? new VmIOSignal(s));
            _inputs.SyncFrom(signals, true);

            signals = ((IHasIOSignals) _obj).IOSignals
                .Where(s => s.SignalType == IOSignalType.DigitalOutput || s.SignalType == IOSignalType.AnalogOutput || s.SignalType == IOSignalType.DigitalGroupOutput)
                .Select(s => _outputs.FirstOrDefault(vm => vm.Parent == s.Parent && vm.Name == s.Name) ?? new VmIOSignal(s));
            _outputs.SyncFrom(signals, true);
        }

        /// <summary>
        /// Restarting the timer on every call delays the rebuild: changes at 0, 50 and 120 ms lead
        /// to a single tick near 220 ms.
        /// </summary>
        private void StartTimer() {
            if (_updateTimer == null) {
                _updateTimer = new DispatcherTimer();
                _updateTimer.Interval = TimeSpan.FromMilliseconds(100);
                _updateTimer.Tick += _updateTimer_Tick;
            }
            else {
                _updateTimer.Stop();
            }
            _updateTimer.Start();
        }
    }
}
