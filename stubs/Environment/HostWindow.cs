// Stand-in for the host program's main window (not the host's code): a command bar, the object
// browser, the document area with a placeholder view of the station, the tool area and a log.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations;

namespace ABB.Robotics.RobotStudio.Environment
{
    internal class HostWindow : Form
    {
        readonly ToolStrip _commandBar = new ToolStrip { Name = "commandBar", LayoutStyle = ToolStripLayoutStyle.Flow };
        readonly ToolStripButton _undo = new ToolStripButton("Undo") { Alignment = ToolStripItemAlignment.Right };
        readonly ToolStripButton _save = new ToolStripButton("Save") { Alignment = ToolStripItemAlignment.Right };
        readonly TabControl _documents = new TabControl { Name = "documents", Dock = DockStyle.Fill };
        readonly ListBox _log = new ListBox { Name = "log", Dock = DockStyle.Bottom, Height = 110, HorizontalScrollbar = true };
        readonly ObjectBrowser _browser = new ObjectBrowser { Dock = DockStyle.Fill };
        readonly Timer _idleTimer = new Timer { Interval = 250 };
        Window _stationView;

        internal HostWindow()
        {
            Text = "Station";
            Size = new Size(1200, 800);
            ToolArea toolArea = ToolControlManager.Area;
            toolArea.Dock = DockStyle.Right;
            toolArea.Width = 300;
            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill };
            Load += (s, e) => split.SplitterDistance = 220;
            split.Panel1.Controls.Add(_browser);
            split.Panel2.Controls.Add(_documents);
            split.Panel2.Controls.Add(toolArea);
            Controls.Add(split);
            Controls.Add(_log);
            Controls.Add(_commandBar);
            _commandBar.Items.Add(_save);
            _commandBar.Items.Add(_undo);
            _save.Click += (s, e) => Project.ActiveProject?.Save();
            _undo.Click += (s, e) => Project.UndoContext.Undo();

            UIEnvironment.Windows.Added += OnWindowAdded;
            UIEnvironment.Windows.Removed += OnWindowRemoved;
            UIEnvironment.Windows.Add(new Window("ObjectBrowser", _browser) { Caption = "Browser" });
            Window.ActiveWindowChanged += (s, e) => Select(s as Window);
            _documents.SelectedIndexChanged += (s, e) => DocumentWindow.ActiveDocumentWindow = _documents.SelectedTab?.Tag as DocumentWindow;
            Logger.MessageAdded += OnMessageAdded;
            Project.ActiveProjectChanged += (s, e) => ShowStation();
            Application.Idle += (s, e) => OnIdle();
            Application.ThreadException += (s, e) => ApplicationLogger.LogException(e.Exception);
            _idleTimer.Tick += (s, e) => OnIdle();
            _idleTimer.Start();
            ShowStation();
        }

        /// <summary>
        /// The active station gets its view: the host's 3D view, here a placeholder, a document
        /// window among the others whose Tag is the station.
        /// </summary>
        void ShowStation()
        {
            if (_stationView != null)
                UIEnvironment.Windows.Remove(_stationView);
            _stationView = null;
            if (Project.ActiveProject is Station station)
            {
                Label view = new Label { Text = "(3D view of " + station.Name + ")", TextAlign = ContentAlignment.MiddleCenter, BackColor = Color.White };
                _stationView = new DocumentWindow("StationView", view) { Tag = station, Caption = station.Name };
                UIEnvironment.Windows.Add(_stationView);
            }
        }

        void OnWindowAdded(Window window)
        {
            if (!(window is DocumentWindow))
                return;
            TabPage page = new TabPage(window.Caption) { Tag = window };
            window.Control.Dock = DockStyle.Fill;
            page.Controls.Add(window.Control);
            window.CaptionChanged += (s, e) => page.Text = window.Caption;
            _documents.TabPages.Add(page);
            Window.ActiveWindow = window;
        }

        void OnWindowRemoved(Window window)
        {
            TabPage page = _documents.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Tag == window);
            if (page != null)
            {
                page.Controls.Clear();
                _documents.TabPages.Remove(page);
            }
            DocumentWindow.ActiveDocumentWindow = _documents.SelectedTab?.Tag as DocumentWindow;
        }

        void Select(Window window)
        {
            TabPage page = _documents.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Tag == window);
            if (page != null)
            {
                _documents.SelectedTab = page;
                DocumentWindow.ActiveDocumentWindow = (DocumentWindow)window;
            }
        }

        void OnMessageAdded(LogMessage message)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<LogMessage>(OnMessageAdded), message);
                return;
            }
            _log.Items.Add(message.Severity + ": " + message.Text.Replace(System.Environment.NewLine, " ").Replace("\n", " "));
            _log.TopIndex = _log.Items.Count - 1;
        }

        /// <summary>Raises the environment's Idle, then brings the command bar up to date.</summary>
        void OnIdle()
        {
            UIEnvironment.RaiseIdle();
            foreach (CommandBarButton button in CommandBarButton.All.Where(b => !_commandBar.Items.ContainsKey("cmd:" + b.Id)).ToList())
            {
                ToolStripButton item = new ToolStripButton(button.Caption) { Name = "cmd:" + button.Id };
                item.Click += (s, e) => button.Execute();
                _commandBar.Items.Insert(_commandBar.Items.IndexOf(_save), item);
            }
            foreach (CommandBarButtonGroup group in CommandBarButtonGroup.All.Where(g => !_commandBar.Items.ContainsKey("grp:" + g.Id)).ToList())
            {
                ToolStripDropDownButton item = new ToolStripDropDownButton(group.Id) { Name = "grp:" + group.Id };
                item.DropDownOpening += (s, e) =>
                {
                    item.DropDownItems.Clear();
                    foreach (ToolStripMenuItem entry in group.GetItems())
                    {
                        entry.Click += async (s2, e2) => await group.Execute(entry.Tag);
                        item.DropDownItems.Add(entry);
                    }
                };
                _commandBar.Items.Insert(_commandBar.Items.IndexOf(_save), item);
            }
            foreach (CommandBarButton button in CommandBarButton.All)
            {
                ToolStripButton item = (ToolStripButton)_commandBar.Items["cmd:" + button.Id];
                button.UpdateUI();
                item.Text = button.Caption;
                item.Enabled = button.Enabled;
                item.Checked = button.Checked;
            }
            string undo = Project.UndoContext.UndoStepName;
            _undo.Enabled = undo != null;
            _undo.Text = undo == null ? "Undo" : "Undo " + undo;
            _browser.OnIdle();
        }
    }

    /// <summary>The station's objects as a tree; choosing one selects it.</summary>
    internal class ObjectBrowser : UserControl, IObjectBrowser
    {
        readonly Timer _delay = new Timer { Interval = 300 };
        bool _dirty = true;
        bool _selecting;

        internal ObjectBrowser()
        {
            TreeView = new BrowserTreeView { Dock = DockStyle.Fill, HideSelection = false, ContextMenuStrip = new ContextMenuStrip() };
            Controls.Add(TreeView);
            TreeView.AfterSelect += (s, e) =>
            {
                if (_selecting)
                    return;
                _delay.Stop();
                if (TreeView.DelaySelection)
                    _delay.Start();
                else
                    SelectObject();
            };
            _delay.Tick += (s, e) =>
            {
                _delay.Stop();
                SelectObject();
            };
            TreeView.ContextMenuStrip.Opening += (s, e) =>
            {
                TreeView.ContextMenuStrip.Items.Clear();
                foreach (string id in ToolControlManager.CommandsOf(UIEnvironment.Windows["ObjectBrowser"]))
                {
                    CommandBarButton button = CommandBarButton.FromID(id);
                    TreeView.ContextMenuStrip.Items.Add(button.Caption, null, (s2, e2) => button.Execute());
                }
                e.Cancel = TreeView.ContextMenuStrip.Items.Count == 0;
            };
            ProjectObject.ProjectObjectChanged += (s, e) => _dirty |= e.ChangeType == ProjectObjectChangeType.ParentChanged || e.ChangeType == ProjectObjectChangeType.Rename;
            Project.ActiveProjectChanged += (s, e) => _dirty = true;
            Selection.SelectedObjects.ObjectAdded += (s, e) => ShowSelection();
            Selection.SelectedObjects.ObjectRemoved += (s, e) => ShowSelection();
        }

        public BrowserTreeView TreeView { get; }

        internal void OnIdle()
        {
            if (!_dirty)
                return;
            _dirty = false;
            TreeView.BeginUpdate();
            TreeView.Nodes.Clear();
            if (Project.ActiveProject != null)
                TreeView.Nodes.Add(CreateNode(Project.ActiveProject));
            TreeView.ExpandAll();
            TreeView.EndUpdate();
            ShowSelection();
        }

        static TreeNode CreateNode(ProjectObject obj)
        {
            TreeNode node = new TreeNode(obj.Name) { Tag = obj };
            if (obj is IHasGraphicComponents parent)
                node.Nodes.AddRange(parent.GraphicComponents.Where(c => (c as SmartComponent)?.UIVisible != false).Select(CreateNode).ToArray());
            if (obj is Station station)
                node.Nodes.AddRange(station.Irc5Controllers.Select(CreateNode).ToArray());
            return node;
        }

        void SelectObject()
        {
            TreeNode node = TreeView.SelectedNode;
            _selecting = true;
            Selection.SelectedObjects.Clear();
            if (node != null)
                Selection.SelectedObjects.Add(node.Tag);
            _selecting = false;
        }

        void ShowSelection()
        {
            TreeNode node = Find(TreeView.Nodes, Selection.SelectedObjects.SingleSelectedObject);
            if (_selecting || node == TreeView.SelectedNode)
                return;
            _selecting = true;
            TreeView.SelectedNode = node;
            _selecting = false;
        }

        static TreeNode Find(TreeNodeCollection nodes, object tag)
        {
            foreach (TreeNode node in nodes)
            {
                TreeNode found = node.Tag == tag ? node : Find(node.Nodes, tag);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
