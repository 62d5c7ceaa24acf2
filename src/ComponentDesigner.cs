/*
 * Displays one component in a zoomable canvas designer. Each child smart component or controller
 * appears as a ComponentControl, and each I/O connection or property binding appears as a
 * PathControl drawn between child controls or the designer itself, which stands for the edited
 * component. View-model changes only set flags; the idle handler then rebuilds the path lists,
 * reusing existing controls keyed by their model objects. Dragging from a signal or property draws
 * a temporary path and checks it against type rules and duplicates on every move. Releasing the
 * drag commits a new connection or binding inside an undo step. Selection is kept in step with the
 * global selection, and child positions are stored as attributes on save or when the view model
 * changes.
 */
using ABBInternal.GUISupport;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.Retained;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using static ABB.Robotics.RobotStudio.Selection;
using ABB.Robotics.RobotStudio.Stations;
using System.ComponentModel;
using Forms = System.Windows.Forms;

namespace RobotStudio.UI.SmartComponents
{
	internal partial class ComponentDesigner : UserControl, IHasSignalControls, IHasPropertyControls
	{
		/// <summary>
		/// Child controls keyed by the child project object; rebuilt by UpdateChildren and used to
		/// resolve path endpoints, hit-test results and selection.
		/// </summary>
		private Dictionary<ProjectObject, ComponentControl> _componentControls = new Dictionary<ProjectObject, ComponentControl>();
		/// <summary>
		/// Paths currently drawn for bindings; holds only bindings whose two endpoints both
		/// resolved to a control during the last UpdateBindings.
		/// </summary>
		private Dictionary<PropertyBinding, PathControl> _bindingControls = new Dictionary<PropertyBinding, PathControl>();
		private Dictionary<IOConnection, PathControl> _connectionControls = new Dictionary<IOConnection, PathControl>();
		/// <summary>
		/// Dirty flags set by view-model notifications and consumed by UIEnvironment_Idle, so a
		/// burst of changes causes one rebuild.
		/// </summary>
		private bool _needUpdateConnections;
		private bool _needUpdateBindings;
		private bool _needUpdateVisible;

		private Project _activeProject;
		/// <summary>
		/// Temporary path that follows the pointer; it is non-null only between a left-button press
		/// on a valid start item and the release.
		/// </summary>
		private PathControl _dragConnection;
		/// <summary>
		/// Path last highlighted under the pointer while no drag is active, kept so its highlight
		/// can be cleared on the next move.
		/// </summary>
		private PathControl _hoverConnection;
		private Control _selectedControl;

		public ComponentDesigner()
		{
			InitializeComponent();
			ProjectObject.ProjectObjectChanged += new ProjectObjectChangedEventHandler(ComponentDesigner_ProjectObjectChanged);
			Loaded += new RoutedEventHandler(ComponentDesigner_Loaded);
			DataContextChanged += new DependencyPropertyChangedEventHandler(ComponentDesigner_DataContextChanged);
			UIEnvironment.Idle += new EventHandler(UIEnvironment_Idle);
			SelectedObjects.ObjectAdded += new SelectionEventHandler(ProjectSelection_Changed);
			SelectedObjects.ObjectRemoved += new SelectionEventHandler(ProjectSelection_Changed);
			Project.ActiveProjectChanged += new EventHandler(Project_ActiveProjectChanged);
			// Called once by hand so the Saving handler is attached to a project that was already
			// active before this control existed.
			Project_ActiveProjectChanged(null, EventArgs.Empty);
		}

		private void ComponentDesigner_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			VmComponent viewModel = e.OldValue as VmComponent;
			if (viewModel != null)
			{
				viewModel.PropertyChanged -= new PropertyChangedEventHandler(ViewModel_PropertyChanged);
				viewModel.Dispose();
			}

			// Positions are saved while the canvas still holds the old children, then InitContents
			// rebuilds the contents for the new component.
			SavePositions();
			InitContents();

			viewModel = e.NewValue as VmComponent;
			if (viewModel != null)
			{
				viewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);
			}
		}

		private VmComponent ViewModel
		{
			get { return DataContext as VmComponent; }
		}

		/// <summary>
		/// Only records what needs refreshing; the work itself is deferred to the idle handler.
		/// </summary>
		private void ViewModel_PropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Properties":
				case "Bindings":
				case "ShowBindings":
					_needUpdateBindings = true;
					break;
				case "Inputs":
				case "Outputs":
				case "Connections":
				case "ShowConnections":
					_needUpdateConnections = true;
					break;
				case "ShowUnused":
					_needUpdateVisible = true;
					break;
			}
		}

		private void ComponentDesigner_Loaded(object sender, RoutedEventArgs e)
		{
			InitContents();
		}

		/// <summary>
		/// The slider value is a percentage, so 150 gives a scale of 1.5; the canvas size is then
		/// recomputed for the new zoom.
		/// </summary>
		private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (canvas != null)
			{
				canvas.LayoutTransform = new ScaleTransform(e.NewValue * 0.01, e.NewValue * 0.01);
				UpdateCanvasSize();
			}
		}

		private void scrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			UpdateCanvasSize();
		}

		/// <summary>
		/// MinSize changes resize the canvas; Selection changes are copied from the canvas to the
		/// global selection or to SelectedControl.
		/// </summary>
		private void canvas_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "MinSize":
					UpdateCanvasSize();
					break;
				case "Selection":
					if (SelectedControl != canvas.Selection)
					{
						// The global selection is cleared only when a component control is
						// involved on either side, so switching between paths leaves it alone.
						if ((SelectedControl is ComponentControl) || (canvas.Selection is ComponentControl))
						{
							SelectedObjects.Clear();
						}

						if (canvas.Selection is ComponentControl)
						{
							VmComponent viewModel = canvas.Selection.DataContext as VmComponent;
							if (viewModel != null)
							{
								// Component selection goes through SelectedObjects; its
								// ObjectAdded event then reaches ProjectSelection_Changed, which
								// sets SelectedControl.
								SelectedObjects.Add(viewModel.Component);
							}
						}
						else if (canvas.Selection is PathControl)
						{
							SelectedControl = canvas.Selection as Control;
						}
						else
						{
							SelectedControl = null;
						}
					}
					break;
			}
		}

		private void canvas_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
		{
			// With a wheel notch of 120 the zoom moves by 6 percentage points, clamped to the
			// slider's range.
			slider.Value = Math.Max(slider.Minimum, Math.Min(slider.Maximum, this.slider.Value + e.Delta * 0.05));
		}
			
		/// <summary>
		/// Hit-tests at p and stops at the first visual whose DataContext is a signal or dynamic
		/// property; if nothing matches, null is passed on and the overload below returns null.
		/// </summary>
		private FrameworkElement FindPropertyOrSignalItem(Point p, bool start, out String name, out ConnectionType type)
		{
			DependencyObject res = null;
			VisualTreeHelper.HitTest(this, null, delegate(HitTestResult result)
			{
				object res2 = (result.VisualHit as FrameworkElement)?.DataContext;
				if (res2 is VmIOSignal || res2 is VmDynamicProperty)
				{
					res = result.VisualHit;
					return HitTestResultBehavior.Stop;
				}
				else
				{
					return HitTestResultBehavior.Continue;
				}
			}, new PointHitTestParameters(p));

			return FindPropertyOrSignalItem(res, start, out name, out type);
		}

		/// <summary>
		/// Walks up the visual tree from obj to the first element bound to a signal or property,
		/// then maps that item to the control that owns it: a child's ComponentControl, or this
		/// designer for the edited component's own items.
		/// </summary>
		private FrameworkElement FindPropertyOrSignalItem(DependencyObject obj, bool start, out string name, out ConnectionType type)
		{
			object o = null;
			while (obj != null)
			{
				o = (obj as FrameworkElement)?.DataContext;
				if (o is VmIOSignal || o is VmDynamicProperty)
				{
					break;
				}
				obj = VisualTreeHelper.GetParent(obj);
			}

			type = ConnectionType.Unknown;
			name = String.Empty;
			ProjectObject parent = null;
			if (o is VmIOSignal)
			{
				VmIOSignal signal = (VmIOSignal)o;
				// Signals are directional: a valid start is an input of the edited component or an
				// output of a child, and a valid end is the reverse. For example, a child's input
				// fails when start is true and passes when start is false.
				if (((signal.Parent == Component && signal.IsInput) || (signal.Parent != Component && !signal.IsInput)) != start)
				{
					return null;
				}
				type = ConnectionType.Connection;
				name = signal.Name;
				parent = signal.Parent;
			}
			else if (o is VmDynamicProperty)
			{
				// Properties carry no direction, so any property qualifies as either start or end.
				type = ConnectionType.Binding;
				name = ((VmDynamicProperty)o).Name;
				parent = ((VmDynamicProperty)o).Parent;
			}

			if (parent == null)
			{
				return null;
			}
			else if (parent != Component)
			{
				// The owning child must have an entry in _componentControls here.
				return _componentControls[parent];
			}
			else
			{
				return this;
			}
		}

		protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonDown(e);

			String name;
			ConnectionType type;
			FrameworkElement elem = FindPropertyOrSignalItem(e.OriginalSource as DependencyObject, true, out name, out type);
			if (elem != null)
			{
				// The drag path is anchored to the source control and item name; the pointer is
				// captured so move and release still arrive when it leaves the control.
				_dragConnection = new PathControl(type, elem, name);
				canvas.Children.Add(_dragConnection);
				this.CaptureMouse();
				this.Cursor = System.Windows.Input.Cursors.Pen;
			}
		}

		protected override void OnPreviewMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonUp(e);

			if (_dragConnection != null)
			{
				// A commit needs both ends, a Pen cursor (the last move judged the link possible),
				// and not the same item on both ends of one object.
				if (_dragConnection.SourceObject != null &&
					_dragConnection.TargetObject != null &&
					this.Cursor == System.Windows.Input.Cursors.Pen &&
					((_dragConnection.SourceObject == _dragConnection.TargetObject && _dragConnection.SourceItem != _dragConnection.TargetItem) ||
					_dragConnection.SourceObject != _dragConnection.TargetObject))
				{
					if (_dragConnection.ConnectionType == ConnectionType.Binding)
					{
						// The finally block closes the undo step even if adding or updating the
						// binding throws.
						Project.UndoContext.BeginUndoStep(global::RobotStudio.UI.SmartComponents.Resources.CreateBinding);
						try
						{
							PropertyBinding binding = new PropertyBinding(_dragConnection.SourceObject, _dragConnection.SourceItem, _dragConnection.TargetObject, _dragConnection.TargetItem);
							((IHasPropertyBindings)Component).Bindings.Add(binding);
							binding.Update();
						}
						finally
						{
							Project.UndoContext.EndUndoStep();
						}
					}
					else if (_dragConnection.ConnectionType == ConnectionType.Connection)
					{
						Project.UndoContext.BeginUndoStep(global::RobotStudio.UI.SmartComponents.Resources.CreateConnection);
						try
						{
							IOConnection connection = new IOConnection(_dragConnection.SourceObject, _dragConnection.SourceItem, _dragConnection.TargetObject, _dragConnection.TargetItem);
							((IHasIOConnections)Component).Connections.Add(connection);
							connection.Update();
						}
						finally
						{
							Project.UndoContext.EndUndoStep();
						}
					}
				}

				// Runs for both committed and abandoned drags; the endpoint controls are cleared
				// before the path is dropped.
				canvas.Children.Remove(_dragConnection);
				_dragConnection.SourceControl = null;
				_dragConnection.TargetControl = null;
				_dragConnection = null;
				this.ReleaseMouseCapture();
				this.Cursor = System.Windows.Input.Cursors.Arrow;
			}
		}

		protected override void OnPreviewMouseMove(System.Windows.Input.MouseEventArgs e)
		{
			base.OnPreviewMouseMove(e);

			if (_dragConnection != null)
			{
				String name;
				ConnectionType type;
				FrameworkElement elem = FindPropertyOrSignalItem(e.GetPosition(this), false, out name, out type);
				Point canvasPoint = e.GetPosition(canvas);
				// A target is accepted only if it is the same kind as the drag and is not the
				// exact source item; otherwise the path end just follows the pointer with no
				// target.
				if (type == _dragConnection.ConnectionType && (elem != _dragConnection.SourceControl || name != _dragConnection.SourceItem))
				{
					_dragConnection.UpdateConnection(canvasPoint, elem, name);
				}
				else
				{
					_dragConnection.UpdateConnection(canvasPoint, null, String.Empty);
				}

				// With no target yet, the cursor stays Pen.
				bool possible = true;
				if (_dragConnection.SourceObject != null &&
					_dragConnection.TargetObject != null)
				{
					if (_dragConnection.ConnectionType == ConnectionType.Binding)
					{
						// Possible only if the source value validates against the target property
						// and no binding with these four ends already exists.
						possible = CheckBinding(_dragConnection.SourceObject, _dragConnection.SourceItem, _dragConnection.TargetObject, _dragConnection.TargetItem)
							&& ((IHasPropertyBindings)Component).Bindings.FirstOrDefault(b => b.SourceObject == _dragConnection.SourceObject && b.SourceProperty == _dragConnection.SourceItem && b.TargetObject == _dragConnection.TargetObject && b.TargetProperty == _dragConnection.TargetItem) == null;
					}
					else if (_dragConnection.ConnectionType == ConnectionType.Connection)
					{
						possible = CheckConnection(_dragConnection.SourceObject, _dragConnection.SourceItem, _dragConnection.TargetObject, _dragConnection.TargetItem)
							&& ((IHasIOConnections)Component).Connections.FirstOrDefault(c => c.SourceObject == _dragConnection.SourceObject && c.SourceSignal == _dragConnection.SourceItem && c.TargetObject == _dragConnection.TargetObject && c.TargetSignal == _dragConnection.TargetItem) == null;
					}
				}
				this.Cursor = possible ? System.Windows.Input.Cursors.Pen : System.Windows.Input.Cursors.No;
			}
			else
			{
				// Without a drag, the path under the pointer is highlighted and the previous one
				// is unhighlighted.
				PathControl pathCtrl = this.canvas.FindPathControl(e.GetPosition(canvas));
				if (_hoverConnection != null)
				{
					_hoverConnection.Highlighted = false;
				}
				_hoverConnection = pathCtrl;
				if (pathCtrl != null)
				{
					_hoverConnection.Highlighted = true;
				}
			}
		}

		/// <summary>
		/// Moves the Saving subscription from the old active project to the new one, so positions
		/// are saved only for the current project.
		/// </summary>
		void Project_ActiveProjectChanged(object sender, EventArgs e)
		{
			if (_activeProject != null)
			{
				_activeProject.Saving -= new SavingProjectEventHandler(activeProject_Saving);
			}

			_activeProject = Project.ActiveProject;
			if (_activeProject != null)
			{
				_activeProject.Saving += new SavingProjectEventHandler(activeProject_Saving);
			}
		}

		void activeProject_Saving(object sender, SavingProjectEventArgs e)
		{
			SavePositions();
		}

		void ComponentDesigner_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
		{
			// Reparenting or renaming the edited component rebuilds the whole view.
			if (e.ChangedObject == Component && (e.ChangeType == ProjectObjectChangeType.ParentChanged || e.ChangeType == ProjectObjectChangeType.Rename))
			{
				InitContents();
			}
		}

		void ProjectSelection_Changed(object sender, SelectionEventArgs e)
		{
			// Maps the global selection back to a child control; an object with no control here
			// clears SelectedControl.
			object selectedObj = SelectedObjects.SingleSelectedObject;
			Control selectedCtrl = null;
			if (selectedObj is ProjectObject)
			{
				ComponentControl componentCtrl = null;
				_componentControls.TryGetValue((ProjectObject)selectedObj, out componentCtrl);
				selectedCtrl = componentCtrl;
			}
			SelectedControl = selectedCtrl;
		}

		/// <summary>
		/// Bindings and connections are rebuilt first because visibility depends on which child
		/// controls end up as path endpoints.
		/// </summary>
		private void UIEnvironment_Idle(object sender, EventArgs e)
		{
			if (_needUpdateBindings)
			{
				UpdateBindings();
				_needUpdateBindings = false;
				_needUpdateVisible = true;
			}

			if (_needUpdateConnections)
			{
				UpdateConnections();
				_needUpdateConnections = false;
				_needUpdateVisible = true;
			}

			if (_needUpdateVisible)
			{
				UpdateVisible();
				_needUpdateVisible = false;
			}
		}

		private ProjectObject Component
		{
			get
			{
				VmComponent vm = this.DataContext as VmComponent;
				return vm == null ? null : vm.Component;
			}
		}

		/// <summary>
		/// The setter deselects the old control, then marks every path touching the selected
		/// component, then selects the new control.
		/// </summary>
		private Control SelectedControl
		{
			get
			{
				return _selectedControl;
			}

			set
			{
				if (_selectedControl != value)
				{
					if (_selectedControl is ComponentControl)
					{
						((VmComponent)_selectedControl.DataContext).Selected = false;
					}
					else if (_selectedControl is PathControl)
					{
						((PathControl)_selectedControl).Selected = false;
					}
					
					_selectedControl = value;
					
					// When the new selection is a path or null, curObject is null and the loops
					// deselect every path; the order matters because a selected path is only
					// re-marked after the loops.
					ProjectObject curObject = _selectedControl is ComponentControl ? ((VmComponent)_selectedControl.DataContext).Component : null;
					foreach (KeyValuePair<IOConnection, PathControl> kvp in _connectionControls)
					{
						kvp.Value.Selected = kvp.Key.SourceObject == curObject || kvp.Key.TargetObject == curObject;
					}

					foreach (KeyValuePair<PropertyBinding, PathControl> kvp in _bindingControls)
					{
						kvp.Value.Selected = kvp.Key.SourceObject == curObject || kvp.Key.TargetObject == curObject;
					}

					if (_selectedControl is ComponentControl)
					{
						((VmComponent)_selectedControl.DataContext).Selected = true;
					}
					else if (_selectedControl is PathControl)
					{
						((PathControl)_selectedControl).Selected = true;
					}
				}
			}
		}

		#region Update

		private void InitContents()
		{
			// Before the control is loaded, the work is deferred to the Loaded handler, which
			// calls this again.
			if (IsLoaded)
			{
				UpdateCanvasSize();
				UpdateChildren();
				UpdateBindings();
				UpdateConnections();
				// Called again after children and paths exist, so the canvas size reflects the
				// rebuilt contents.
				UpdateCanvasSize();
			}
		}

		/// <summary>
		/// Reconciles the child controls with the model: controls for objects still present are
		/// reused, new objects get controls, and leftover controls are removed and their view
		/// models disposed.
		/// </summary>
		private void UpdateChildren()
		{
			Dictionary<ProjectObject, ComponentControl> oldChildItems = _componentControls;
			_componentControls = new Dictionary<ProjectObject, ComponentControl>();

			ArrayList allChildObjs = new ArrayList();
			if (Component is IHasGraphicComponents)
			{
				allChildObjs.AddRange(((IHasGraphicComponents)Component).GraphicComponents);
			}
			// A station also shows its controllers next to its graphic components.
			if (Component is Station)
			{
				allChildObjs.AddRange(((Station)Component).Irc5Controllers);
			}

			foreach (ProjectObject obj in allChildObjs)
			{
				ComponentControl ctrl;
				if (oldChildItems.TryGetValue(obj, out ctrl))
				{
					oldChildItems.Remove(obj);
				}
				else
				{
					ctrl = AddControl(obj);
				}

				// AddControl returns null for object types it does not show, and those objects get
				// no entry.
				if (ctrl != null)
				{
					_componentControls.Add(obj, ctrl);
				}
			}

			foreach (ComponentControl ctrl in oldChildItems.Values)
			{
				canvas.Children.Remove(ctrl);
				((VmComponent)ctrl.DataContext).Dispose();
			}
		}

		/// <summary>
		/// When ShowUnused is off, only children that are endpoints of a displayed path stay
		/// visible. Hidden keeps their layout space, so positions are preserved.
		/// </summary>
		private void UpdateVisible()
		{
			List<FrameworkElement> visibleCtrls = new List<FrameworkElement>();
			if (!ViewModel.ShowUnused)
			{
				if (ViewModel.ShowConnections)
				{
					foreach (PathControl pathCtrl in _connectionControls.Values)
					{
						if (pathCtrl.SourceControl is ComponentControl)
						{
							visibleCtrls.Add(pathCtrl.SourceControl);
						}
						if (pathCtrl.TargetControl is ComponentControl)
						{
							visibleCtrls.Add(pathCtrl.TargetControl);
						}
					}
				}

				if (ViewModel.ShowBindings)
				{
					foreach (PathControl pathCtrl in _bindingControls.Values)
					{
						if (pathCtrl.SourceControl is ComponentControl)
						{
							visibleCtrls.Add(pathCtrl.SourceControl);
						}
						if (pathCtrl.TargetControl is ComponentControl)
						{
							visibleCtrls.Add(pathCtrl.TargetControl);
						}
					}
				}
			}

			foreach (ComponentControl ctrl in _componentControls.Values)
			{
				// With ShowUnused on, each child shows both kinds of items regardless of the
				// designer's own flags.
				ctrl.Visibility = (ViewModel.ShowUnused || visibleCtrls.Contains(ctrl)) ? Visibility.Visible : Visibility.Hidden;
				((VmComponent)ctrl.DataContext).ShowBindings = ViewModel.ShowUnused || ViewModel.ShowBindings;
				((VmComponent)ctrl.DataContext).ShowConnections = ViewModel.ShowUnused || ViewModel.ShowConnections;
			}
		}

		/// <summary>
		/// Rebuilds the binding paths using the same reuse pattern as UpdateChildren. With
		/// ShowBindings off the loop is skipped, so every old path is removed.
		/// </summary>
		private void UpdateBindings()
		{
			Dictionary<PropertyBinding, PathControl> oldBindingItems = _bindingControls;
			_bindingControls = new Dictionary<PropertyBinding, PathControl>();

			IHasPropertyBindings propBindings = Component as IHasPropertyBindings;
			if (propBindings != null && ViewModel.ShowBindings)
			{
				foreach (PropertyBinding binding in propBindings.Bindings)
				{
					FrameworkElement srcCtrl = null;
					FrameworkElement tgtCtrl = null;
					// An endpoint resolves to this designer for the edited component, to a child
					// control if one exists, or otherwise stays null and the binding is not drawn.
					if (binding.SourceObject != null)
					{
						if (binding.SourceObject == Component)
						{
							srcCtrl = this;
						}
						else if (_componentControls.ContainsKey(binding.SourceObject))
						{
							srcCtrl = _componentControls[binding.SourceObject];
						}
					}
					if (binding.TargetObject != null)
					{
						if (binding.TargetObject == Component)
						{
							tgtCtrl = this;
						}
						else if (_componentControls.ContainsKey(binding.TargetObject))
						{
							tgtCtrl = _componentControls[binding.TargetObject];
						}
					}

					PathControl pathCtrl = null;
					if (oldBindingItems.TryGetValue(binding, out pathCtrl))
					{
						// A reused path is pointed at the current controls, because UpdateChildren
						// may have replaced them; a binding with an unresolved end leaves its old
						// path in the removal list.
						if (srcCtrl != null && tgtCtrl != null)
						{
							oldBindingItems.Remove(binding);
							pathCtrl.SourceControl = srcCtrl;
							pathCtrl.TargetControl = tgtCtrl;
						}
						else
						{
							pathCtrl = null;
						}
					}
					else if (srcCtrl != null && tgtCtrl != null)
					{
						pathCtrl = new PathControl(binding, srcCtrl, tgtCtrl, PathFinder2.CalcOffset(binding));
						canvas.Children.Add(pathCtrl);
					}

					if (pathCtrl != null)
					{
						_bindingControls.Add(binding, pathCtrl);
					}
				}
			}

			// Paths for bindings that vanished or lost an endpoint are detached from their
			// controls and removed from the canvas.
			foreach (PathControl pathCtrl in oldBindingItems.Values)
			{
				pathCtrl.SourceControl = null;
				pathCtrl.TargetControl = null;
				canvas.Children.Remove(pathCtrl);
			}
		}

		/// <summary>
		/// Same reconciliation as UpdateBindings, for I/O connections and ShowConnections.
		/// </summary>
		private void UpdateConnections()
		{
			Dictionary<IOConnection, PathControl> oldConnectionItems = _connectionControls;
			_connectionControls = new Dictionary<IOConnection, PathControl>();

			IHasIOConnections ioConnections = Component as IHasIOConnections;
			if (ioConnections != null && ViewModel.ShowConnections)
			{
				foreach (IOConnection conn in ioConnections.Connections)
				{
					FrameworkElement srcCtrl = null;
					FrameworkElement tgtCtrl = null;
					if (conn.SourceObject != null)
					{
						if (conn.SourceObject == Component)
						{
							srcCtrl = this;
						}
						else if (_componentControls.ContainsKey(conn.SourceObject))
						{
							srcCtrl = _componentControls[conn.SourceObject];
							// A controller child may not list the signal yet, so it is created
							// here; the source side is an output, and the target side below is an
							// input.
							EnsureSignalControl(_componentControls[conn.SourceObject], conn.SourceSignal, false);
						}
					}
					if (conn.TargetObject != null)
					{
						if (conn.TargetObject == Component)
						{
							tgtCtrl = this;
						}
						else if (_componentControls.ContainsKey(conn.TargetObject))
						{
							tgtCtrl = _componentControls[conn.TargetObject];
							EnsureSignalControl(_componentControls[conn.TargetObject], conn.TargetSignal, true);
						}
					}

					PathControl pathCtrl = null;
					if (oldConnectionItems.TryGetValue(conn, out pathCtrl))
					{
						if (srcCtrl != null && tgtCtrl != null)
						{
							oldConnectionItems.Remove(conn);
							pathCtrl.SourceControl = srcCtrl;
							pathCtrl.TargetControl = tgtCtrl;
						}
						else
						{
							pathCtrl = null;
						}
					}
					else if (srcCtrl != null && tgtCtrl != null)
					{
						pathCtrl = new PathControl(conn, srcCtrl, tgtCtrl, PathFinder2.CalcOffset(conn));
						canvas.Children.Add(pathCtrl);
					}

					if (pathCtrl != null)
					{
						_connectionControls.Add(conn, pathCtrl);
					}
				}
			}

			foreach (PathControl pathCtrl in oldConnectionItems.Values)
			{
				pathCtrl.SourceControl = null;
				pathCtrl.TargetControl = null;
				canvas.Children.Remove(pathCtrl);
			}
		}

		/// <summary>
		/// Creates a control only for smart components and controllers. It restores the stored
		/// DesignerX and DesignerY if both exist, otherwise it auto-places the control.
		/// </summary>
		private ComponentControl AddControl(ProjectObject obj)
		{
			if (!(obj is SmartComponent || obj is RsIrc5Controller))
			{
				return null;
			}

			ComponentControl ctrl = new ComponentControl();
			ctrl.DataContext = new VmComponent(obj);
			canvas.Children.Add(ctrl);

			// Forces layout so ActualWidth and the actual rectangles used in placement are valid.
			ctrl.UpdateLayout();
			if (obj.Attributes.ContainsAttributeKey("DesignerX") && obj.Attributes.ContainsAttributeKey("DesignerY"))
			{
				Canvas.SetLeft(ctrl, (double)obj.Attributes["DesignerX"]);
				Canvas.SetTop(ctrl, (double)obj.Attributes["DesignerY"]);
			}
			else
			{
				// Viewport width in unscaled canvas units; for example 800 pixels at 200% gives
				// 400.
				double canvasWidth = scrollViewer.ViewportWidth / (slider.Value * 0.01);

				double margin = 2d * canvas.DragMargin;
				double[] y = { margin, margin, margin };
				// Three candidate columns: left, centred and right, each starting one margin from
				// the top.
				double[] x = { margin, (canvasWidth - ctrl.ActualWidth) / 2d, canvasWidth - ctrl.ActualWidth - margin };
				for (int i = 0; i < 3; i++)
				{
					Canvas.SetLeft(ctrl, x[i]);
					Rect rect;
					bool found;
					// Pushes the control down below every child it overlaps until it overlaps
					// none, giving the first free y in each column.
					do
					{
						Canvas.SetTop(ctrl, y[i]);
						rect = DesignerCanvas.GetActualRect(ctrl);

						found = false;
						foreach (FrameworkElement child in canvas.Children)
						{
							if (child != ctrl)
							{
								Rect childRect = DesignerCanvas.GetActualRect(child);
								if (rect.IntersectsWith(childRect))
								{
									found = true;
									double newY = childRect.Bottom + margin;
									if (newY > y[i])
									{
										y[i] = newY;
									}
								}
							}
						}
					}
					while (found);
				}

				// Called from UpdateChildren, the path dictionaries still reference only earlier
				// controls, so a fresh control scores 0.5 and takes the shortest column.
				double weight = CalcWeight(ctrl);

				int column;
				if (weight == 0)
				{
					column = 0;
				}
				else if (weight == 1)
				{
					column = 2;
				}
				else
				{
					// Weight 0 (links only leave) goes left, 1 (links only arrive) goes right,
					// anything else goes to the column with the smallest free y.
					column = new int[] { 0, 1, 2 }.OrderBy(i => y[i]).First();
				}

				Canvas.SetLeft(ctrl, x[column]);
				Canvas.SetTop(ctrl, y[column]);
			}
			return ctrl;
		}

		/// <summary>
		/// Lays children out in three columns ordered by CalcWeight, so sources go left and sinks
		/// go right, then zooms out if the tallest column does not fit.
		/// </summary>
		private void autoArrange_Click(object sender, RoutedEventArgs e)
		{
			double width = scrollViewer.ViewportWidth / (slider.Value * 0.01);
			double height = scrollViewer.ViewportHeight / (slider.Value * 0.01);
			double margin = 2d * canvas.DragMargin;

			// Three 100-high controls with margin 10 give 30 + 330 = 360, a third of which is 120.
			double totalHeight = 3d * margin + _componentControls.Values.Sum(cc => cc.ActualHeight + margin);

			ComponentControl[] sorted = _componentControls.Values.OrderBy(cc => CalcWeight(cc)).ToArray();

			int cur = 0;
			double columnHeight = 0;

			for (int i = 0; i < 3; i++)
			{
				double y = margin;
				while (cur < sorted.Length)
				{
					ComponentControl ctrl = sorted[cur];
					// The first two columns stop once a control's top third would pass a third of
					// totalHeight; the last column takes all the rest. In the example above, the
					// second control starts at 120, and 120 + 33.3 > 120, so it moves to the next
					// column.
					if (i != 2 && y + ctrl.ActualHeight / 3 > totalHeight / 3)
					{
						break;
					}

					double x = (i == 2) ? width - ctrl.ActualWidth - margin : ((i == 0) ? margin : (width - ctrl.ActualWidth) / 2);

					Canvas.SetLeft(ctrl, x);
					Canvas.SetTop(ctrl, y);

					y += ctrl.ActualHeight;
					if (y > columnHeight)
					{
						columnHeight = y;
					}

					y += margin;
					cur++;
				}
			}

			if (columnHeight > height)
			{
				// Fits the tallest column into the viewport; a 400 height with an 800 column sets
				// the zoom to 50.
				slider.Value = 100 * height / columnHeight;
			}
			UpdateCanvasSize();
		}

		/// <summary>
		/// Returns a value from 0 to 1 based on the counts of this control's drawn paths, split by
		/// direction and by whether the far end is the designer itself.
		/// </summary>
		private double CalcWeight(ComponentControl cc)
		{
			int incoming = _connectionControls.Values.Count(c => c.TargetControl == cc && c.SourceControl != this) + _bindingControls.Values.Count(b => b.TargetControl == cc && b.SourceControl != this);
			int sameLeft = _connectionControls.Values.Count(c => c.TargetControl == cc && c.SourceControl == this) + _bindingControls.Values.Count(b => b.TargetControl == cc && b.SourceControl == this);

			int outgoing = _connectionControls.Values.Count(c => c.SourceControl == cc && c.TargetControl != this) + _bindingControls.Values.Count(b => b.SourceControl == cc && b.TargetControl != this);
			int sameRight = _connectionControls.Values.Count(c => c.SourceControl == cc && c.TargetControl == this) + _bindingControls.Values.Count(b => b.SourceControl == cc && b.TargetControl == this);

			// linksIn counts links flowing into the box: links from other children plus links back
			// out to the edited component. linksOut is the opposite direction. The weight is near 0
			// when links mostly leave the box and near 1 when they mostly arrive. For example, 1
			// in and 3 out gives 1/3.
			int linksIn = incoming + sameRight;
			int linksOut = outgoing + sameLeft;
			double weight = 0.5;
			if (linksIn < linksOut)
			{
				weight = ((double)linksIn) / linksOut;
			}
			else if (linksIn > linksOut)
			{
				// For example, 3 in and 1 out gives 1 - 1/3, about 0.67.
				weight = 1d - ((double)linksOut) / linksIn;
			}
			else if (linksIn == 0 && linksOut == 0)
			{
				weight = 0.5;
			}
			else if (linksIn == 0)
			{
				weight = 0;
			}
			else if (linksOut == 0)
			{
				weight = 1;
			}
			return weight;
		}

		/// <summary>
		/// Returns the element for a signal on a child control. Only controllers get a missing
		/// signal added on demand; for other children the result can be null.
		/// </summary>
		private FrameworkElement EnsureSignalControl(ComponentControl componentCtrl, String signal, bool input)
		{
			var ret = componentCtrl.FindSignalControl(signal);
			if (ret == null)
			{
				var vm = (VmComponent)componentCtrl.DataContext;
				var ioComponent = vm.Component as RsIrc5Controller;
				if (ioComponent != null)
				{
					vm.AddSignal(new VmIOSignal(ioComponent, signal, input));
					// Forces layout so the new signal's container is generated before the second
					// search.
					componentCtrl.UpdateLayout();
					ret = componentCtrl.FindSignalControl(signal);
				}
			}

			return ret;
		}

		/// <summary>
		/// Stores each child's canvas position as DesignerX and DesignerY attributes, which
		/// AddControl reads back. Coordinates that were never set are NaN and are skipped.
		/// </summary>
		private void SavePositions()
		{
			Project.UndoContext.AppendToUndoStep(null);
			try
			{
				foreach (FrameworkElement ctrl in canvas.Children)
				{
					VmComponent viewModel = ctrl.DataContext as VmComponent;
					if (viewModel != null)
					{
						var obj = viewModel.Component;
						double position = Canvas.GetLeft(ctrl);
						if (!Double.IsNaN(position))
						{
							obj.Attributes.Add("DesignerX", position);
						}

						position = Canvas.GetTop(ctrl);
						if (!Double.IsNaN(position))
						{
							obj.Attributes.Add("DesignerY", position);
						}
					}
				}
			}
			finally
			{
				Project.UndoContext.EndUndoStep();
			}
		}

		/// <summary>
		/// The canvas fills the viewport in unscaled units but never shrinks below its MinSize.
		/// </summary>
		private void UpdateCanvasSize()
		{
			Size min = canvas.MinSize;
			canvas.Width = Math.Max(min.Width, scrollViewer.ViewportWidth / (slider.Value * 0.01));
			canvas.Height = Math.Max(min.Height, scrollViewer.ViewportHeight / (slider.Value * 0.01));
		}

		#endregion

		#region IHasPropertyAndSignalControls

		/// <summary>
		/// Finds the UI container of a property on the edited component by name; ContainerFromItem
		/// yields null if that container has not been generated.
		/// </summary>
		public FrameworkElement FindPropertyControl(String name)
		{
			foreach (VmDynamicProperty vm in properties.Items)
			{
				if (vm.Name == name)
				{
					return properties.ItemContainerGenerator.ContainerFromItem(vm) as FrameworkElement;
				}
			}
			return null;
		}

		/// <summary>
		/// Inputs are searched before outputs, and the first name match wins.
		/// </summary>
		public FrameworkElement FindSignalControl(String name)
		{
			foreach (VmIOSignal vm in inputs.Items)
			{
				if (vm.Name == name)
				{
					return inputs.ItemContainerGenerator.ContainerFromItem(vm) as FrameworkElement;
				}
			}
			foreach (VmIOSignal vm in outputs.Items)
			{
				if (vm.Name == name)
				{
					return outputs.ItemContainerGenerator.ContainerFromItem(vm) as FrameworkElement;
				}
			}
			return null;
		}
		#endregion

		#region Menu and Commands

		/// <summary>
		/// Chooses the menu by what was clicked: the empty canvas opens the base components
		/// gallery, a component uses the environment's menu for the selected types, and a path
		/// opens ItemContextMenu.
		/// </summary>
		private void canvas_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			System.Drawing.Point cursorPos = Forms.Control.MousePosition;
			if (e.Source == canvas)
			{
				CommandBarPopup popup = (CommandBarPopup)CommandBarGalleryPopup.FromID("LibGalleryBaseComponents");
				popup.Show(cursorPos.X, cursorPos.Y);
			}
			else if (e.Source is ComponentControl)
			{
				UIEnvironment.ShowContextMenu(SelectedObjects.Select(obj => obj.GetType()).ToArray(), cursorPos.X, cursorPos.Y);
			}
			else if (e.Source is PathControl)
			{
				ContextMenu menu = FindResource("ItemContextMenu") as ContextMenu;
				// The menu's Tag carries the clicked connection or binding for the menu's command
				// handlers.
				menu.Tag = ((PathControl)e.Source).ConnectionOrBinding;
				menu.IsOpen = true;
			}
		}

		private void AddInput_Click(object sender, RoutedEventArgs e)
		{
			// The dialog offers only input signal types; AddOutput_Click below offers only the
			// matching output types.
			SignalControl dlg = new SignalControl(((VmComponent)DataContext).Component, null, new IOSignalType[] { IOSignalType.DigitalInput, IOSignalType.DigitalGroupInput, IOSignalType.AnalogInput });
			DialogBox.Show(dlg, global::RobotStudio.UI.SmartComponents.Resources.AddSignals);
		}

		private void AddOutput_Click(object sender, RoutedEventArgs e)
		{
			SignalControl dlg = new SignalControl(((VmComponent)DataContext).Component, null, new IOSignalType[] { IOSignalType.DigitalOutput, IOSignalType.DigitalGroupOutput, IOSignalType.AnalogOutput });
			DialogBox.Show(dlg, global::RobotStudio.UI.SmartComponents.Resources.AddSignals);
		}

		private void AddProperty_Click(object sender, RoutedEventArgs e)
		{
			PropertyControl dlg = new PropertyControl(((VmComponent)DataContext).Component, null);
			DialogBox.Show(dlg, global::RobotStudio.UI.SmartComponents.Resources.AddProperty);
		}
		#endregion

		#region Check IOConnections and PropertyBindings

		/// <summary>
		/// Resolves both signals, first from the object's own signal list and then, for
		/// controllers, from the configuration data returned by VcManager. The link is valid when
		/// both exist, share a value category, and the target accepts the source's current value.
		/// </summary>
		private bool CheckConnection(ProjectObject srcObj, String srcSignal, ProjectObject tgtObj, String tgtSignal)
		{
			IHasIOSignals ioSrc = srcObj as IHasIOSignals;
			Object src = ioSrc == null ? null : ioSrc.IOSignals[srcSignal];

			if (src == null)
			{
				if (srcObj is RsIrc5Controller)
				{
					var ci = VcManager.GetConfigData((RsIrc5Controller)srcObj);
					if (ci != null)
					{
						var ioc = ci.IOConfiguration;
						if (ioc != null)
						{
							src = ioc.GetSignal(srcSignal);
						}
					}
				}
			}
			
			IHasIOSignals ioTgt = tgtObj as IHasIOSignals;
			Object tgt = ioTgt == null ? null : ioTgt.IOSignals[tgtSignal];
			if (tgt == null)
			{
				if (tgtObj is RsIrc5Controller)
				{
					var ci = VcManager.GetConfigData((RsIrc5Controller)tgtObj);
					if (ci != null)
					{
						var ioc = ci.IOConfiguration;
						if (ioc != null)
						{
							tgt = ioc.GetSignal(tgtSignal);
						}
					}
				}
			}

			// Category mismatches are rejected, for example a digital source with an analog
			// target.
			if (src == null || tgt == null || GetValueType(src) != GetValueType(tgt))
			{
				return false;
			}
			// Value validation runs only when both sides are IOSignal objects; controller signals
			// from the configuration skip it.
			if (src is IOSignal && tgt is IOSignal)
			{
				if (!((IOSignal)tgt).ValidateValue(((IOSignal)src).Value).Success)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Category codes: 0 for digital input or output, 1 for analog input or output, 2 for any
		/// other signal type. Any other object throws ArgumentException.
		/// </summary>
		private int GetValueType(Object signalObj)
		{
			IOSignal ioSignal = signalObj as IOSignal;
			if (ioSignal != null)
			{
				return ioSignal.SignalType == IOSignalType.DigitalInput || ioSignal.SignalType == IOSignalType.DigitalOutput ? 0 : (ioSignal.SignalType == IOSignalType.AnalogInput || ioSignal.SignalType == IOSignalType.AnalogOutput ? 1 : 2);
			}
			else
			{
				RobRetainedIOSignal robSignal = signalObj as RobRetainedIOSignal;
				if (robSignal != null)
				{
					return robSignal.Type == RobIOSignalType.DigitalInput || robSignal.Type == RobIOSignalType.DigitalOutput ? 0 : (robSignal.Type == RobIOSignalType.AnalogInput || robSignal.Type == RobIOSignalType.AnalogOutput ? 1 : 2);
				}
				else
				{
					throw new ArgumentException();
				}
			}
		}

		/// <summary>
		/// Both objects must have dynamic properties and both named properties must exist; the
		/// target then has to accept the source's current value.
		/// </summary>
		private bool CheckBinding(ProjectObject srcObj, String srcProp, ProjectObject tgtObj, String tgtProp)
		{
			if (!(srcObj is IHasDynamicProperties) || !(tgtObj is IHasDynamicProperties))
			{
				return false;
			}

			DynamicProperty srcProperty = ((IHasDynamicProperties)srcObj).Properties[srcProp];
			DynamicProperty tgtProperty = ((IHasDynamicProperties)tgtObj).Properties[tgtProp];

			if (srcProperty == null || tgtProperty == null)
			{
				return false;
			}
			return tgtProperty.ValidateValue(srcProperty.Value).Success;
		}
		#endregion
	}
}
