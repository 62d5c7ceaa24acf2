// Stand-in for the host program's API: its windows, tools and UI environment (not the host's
// code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace ABB.Robotics.RobotStudio.Environment
{
    /// <summary>
    /// Keeps a static list of host windows, the active window and one tool area that shows a single
    /// ToolControlBase at a time. WindowCollection.Add raises Added, and Window.Close raises
    /// Closing and, unless a handler cancels it, removes the window, with Removed raised only if
    /// the window was in the list. ShowTool creates one instance per type and hands it to
    /// ToolArea.Show, which closes the current tool, sets the caption and buttons with Apply
    /// disabled, then raises Activate and SelectionChanged. Apply opens an undo step named by the
    /// caption and closes it in a finally block; the tool's Apply event fires only when
    /// ValidateToolControl returns true. Selection and undo or redo events reach the current tool
    /// only when its NeedsSelection or SupportsUndoRedo flag is set, and ShowContextMenu ignores
    /// its types and lists every enabled command button.
    /// </summary>
    public enum ThemeColor { DockingCaptionBackColor }

    public class VisualStyleInfo
    {
        public event EventHandler ThemeChanged;

        public Color GetThemeColor(ThemeColor color) => SystemColors.InactiveCaption;
    }

    public static class UIEnvironment
    {
        static readonly WindowCollection _windows = new WindowCollection();
        static readonly HostWindow _mainWindow;

        static UIEnvironment() => _mainWindow = new HostWindow();

        /// <summary>Raised whenever the application's message loop is idle.</summary>
        public static event EventHandler Idle;

        public static WindowCollection Windows => _windows;
        public static VisualStyleInfo VisualStyle { get; } = new VisualStyleInfo();
        public static CultureInfo ClientCulture => CultureInfo.CurrentCulture;
        public static IWin32Window MainWindow => _mainWindow;

        /// <summary>The host's menu for objects of these types: its enabled commands.</summary>
        public static void ShowContextMenu(Type[] types, int x, int y)
        {
            new CommandBarPopup(() => CommandBarButton.All.Where(b => { b.UpdateUI(); return b.Enabled; })
                .Select(b => new ToolStripMenuItem(b.Caption, null, (s, e) => b.Execute()))).Show(x, y);
        }

        internal static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);
    }

    public class WindowCollection : IEnumerable<Window>
    {
        readonly List<Window> _windows = new List<Window>();

        internal event Action<Window> Added;
        internal event Action<Window> Removed;

        /// <summary>Null when no window has that id.</summary>
        public Window this[string id] => _windows.FirstOrDefault(w => w.Id == id);

        /// <summary>Shows the window.</summary>
        public void Add(Window window)
        {
            _windows.Add(window);
            Added?.Invoke(window);
        }

        public Window[] FindWindows(Predicate<Window> match) => _windows.Where(w => match(w)).ToArray();

        internal void Remove(Window window)
        {
            if (_windows.Remove(window))
                Removed?.Invoke(window);
        }

        public IEnumerator<Window> GetEnumerator() => _windows.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A window of the host showing a Windows Forms control.</summary>
    public class Window
    {
        static Window _activeWindow;
        string _caption;

        public Window(string id, Control control)
        {
            Id = id ?? Guid.NewGuid().ToString();
            Control = control;
        }

        public event CancelEventHandler Closing;
        internal event EventHandler CaptionChanged;
        internal static event EventHandler ActiveWindowChanged;

        public string Id { get; }
        public object Tag { get; set; }
        public Control Control { get; }
        public virtual string HelpId => null;

        public string Caption
        {
            get => _caption;
            set
            {
                _caption = value;
                CaptionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Setting it brings the window forward.</summary>
        public static Window ActiveWindow
        {
            get => _activeWindow;
            set
            {
                _activeWindow = value;
                ActiveWindowChanged?.Invoke(value, EventArgs.Empty);
            }
        }

        /// <summary>Raises Closing and, unless it is cancelled, removes the window.</summary>
        public void Close()
        {
            CancelEventArgs e = new CancelEventArgs();
            Closing?.Invoke(this, e);
            if (!e.Cancel)
                UIEnvironment.Windows.Remove(this);
        }
    }

    /// <summary>A window of the document area, one tab each.</summary>
    public class DocumentWindow : Window
    {
        readonly Dictionary<string, bool> _tabVisibility = new Dictionary<string, bool>();

        public DocumentWindow(string id, Control control) : base(id, control) { }

        /// <summary>The window of the selected document tab.</summary>
        public static DocumentWindow ActiveDocumentWindow { get; internal set; }

        /// <summary>Whether the host's ribbon tabs show while this window is active; the
        /// stand-in has no ribbon and keeps the settings only.</summary>
        public bool DefaultTabVisibility { get; set; } = true;

        public void SetTabVisibility(string tab, bool visible) => _tabVisibility[tab] = visible;
    }

    public interface IObjectBrowser
    {
        BrowserTreeView TreeView { get; }
    }

    public class BrowserTreeView : TreeView
    {
        /// <summary>When true, a choice in the tree becomes the selection only after a pause.</summary>
        public bool DelaySelection { get; set; }
    }

    /// <summary>A control the host shows in its tool area, with Apply and Close buttons.</summary>
    public class ToolControlBase : UserControl
    {
        public event EventHandler Apply;
        public event EventHandler SelectionChanged;
        public event EventHandler Activate;
        public event EventHandler Deactivate;

        /// <summary>When true, SelectionChanged is raised as the selection changes.</summary>
        public bool NeedsSelection { get; set; }
        public bool ShowApplyButton { get; set; }
        public bool ShowCloseButton { get; set; }
        /// <summary>When true, OnUndoRedo is called after an undo or redo.</summary>
        public bool SupportsUndoRedo { get; set; }

        public ToolSelection Selection { get; } = new ToolSelection();

        protected virtual void OnUndoRedo() { }

        protected virtual bool ValidateToolControl() => true;

        public void CloseTool() => ToolControlManager.Area.Close(this);

        public void EnableApplyButton(bool enable) => ToolControlManager.Area.EnableApply(this, enable);

        internal void RaiseActivate() => Activate?.Invoke(this, EventArgs.Empty);
        internal void RaiseDeactivate() => Deactivate?.Invoke(this, EventArgs.Empty);
        internal void RaiseSelectionChanged() => SelectionChanged?.Invoke(this, EventArgs.Empty);
        internal void RaiseUndoRedo() => OnUndoRedo();

        internal void RaiseApply()
        {
            if (ValidateToolControl())
                Apply?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ToolSelection
    {
        /// <summary>The selected object at that index, or null.</summary>
        public object this[int index] => Selection.SelectedObjects.ElementAtOrDefault(index);
    }

    public static class ToolControlManager
    {
        static readonly Dictionary<Type, ToolControlBase> _tools = new Dictionary<Type, ToolControlBase>();
        static readonly List<KeyValuePair<string, Window>> _toolCommands = new List<KeyValuePair<string, Window>>();

        internal static ToolArea Area { get; } = new ToolArea();

        public static Window FindToolHost(string id) => UIEnvironment.Windows[id];

        /// <summary>Lets the host window offer the command, as the object browser's menu does.</summary>
        public static void RegisterToolCommand(string commandId, Window host) => _toolCommands.Add(new KeyValuePair<string, Window>(commandId, host));

        internal static IEnumerable<string> CommandsOf(Window host) => _toolCommands.Where(c => c.Value == host).Select(c => c.Key);

        /// <summary>Creates the tool once and shows it in the tool area.</summary>
        public static void ShowTool(Type type, string commandId)
        {
            if (!_tools.TryGetValue(type, out ToolControlBase tool))
                _tools[type] = tool = (ToolControlBase)Activator.CreateInstance(type);
            Area.Show(tool, CommandBarButton.FromID(commandId).Caption);
        }
    }

    /// <summary>The host window's tool area: one tool at a time, above Apply and Close.</summary>
    internal class ToolArea : Panel
    {
        readonly Label _caption = new Label { Dock = DockStyle.Top, Height = 22, TextAlign = ContentAlignment.MiddleLeft, BackColor = SystemColors.InactiveCaption };
        readonly Panel _content = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
        readonly Button _apply = new Button { Name = "Apply", Text = "Apply" };
        readonly Button _close = new Button { Name = "Close", Text = "Close" };

        internal ToolArea()
        {
            Visible = false;
            _buttons.Controls.Add(_close);
            _buttons.Controls.Add(_apply);
            Controls.Add(_content);
            Controls.Add(_buttons);
            Controls.Add(_caption);
            _apply.Click += (s, e) =>
            {
                Project.UndoContext.BeginUndoStep(_caption.Text);
                try
                {
                    Tool?.RaiseApply();
                }
                finally
                {
                    Project.UndoContext.EndUndoStep();
                }
            };
            _close.Click += (s, e) => Close(Tool);
            Selection.SelectedObjects.ObjectAdded += (s, e) => OnSelectionChanged();
            Selection.SelectedObjects.ObjectRemoved += (s, e) => OnSelectionChanged();
            Project.UndoContext.Undone += (s, e) => OnUndoRedo();
            Project.UndoContext.Redone += (s, e) => OnUndoRedo();
        }

        internal ToolControlBase Tool { get; private set; }

        internal void Show(ToolControlBase tool, string caption)
        {
            if (tool == Tool)
                return;
            Close(Tool);
            Tool = tool;
            tool.Dock = DockStyle.Top;
            _content.Controls.Add(tool);
            _caption.Text = caption;
            _apply.Visible = tool.ShowApplyButton;
            _apply.Enabled = false;
            _close.Visible = tool.ShowCloseButton;
            Visible = true;
            tool.RaiseActivate();
            tool.RaiseSelectionChanged();
        }

        internal void Close(ToolControlBase tool)
        {
            if (tool == null || tool != Tool)
                return;
            Tool = null;
            _content.Controls.Remove(tool);
            Visible = false;
            tool.RaiseDeactivate();
        }

        internal void EnableApply(ToolControlBase tool, bool enable)
        {
            if (tool == Tool)
                _apply.Enabled = enable;
        }

        void OnSelectionChanged()
        {
            if (Tool != null && Tool.NeedsSelection)
                Tool.RaiseSelectionChanged();
        }

        void OnUndoRedo()
        {
            if (Tool != null && Tool.SupportsUndoRedo)
                Tool.RaiseUndoRedo();
        }
    }
}
