// Stand-in for the host program's API: its command bar's commands (not the host's code).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Stations;
using ABBInternal.GUISupport;

namespace ABB.Robotics.RobotStudio.Environment
{
    public class UpdateCommandUIEventArgs : EventArgs
    {
        internal UpdateCommandUIEventArgs(string id) => Id = id;

        public string Id { get; }
        public bool Enabled { get; set; }
        public bool Checked { get; set; }
    }

    public class ExecuteCommandEventArgs : EventArgs
    {
        internal ExecuteCommandEventArgs(string id) => Id = id;

        public string Id { get; }
    }

    /// <summary>A button of the command bar; the host window shows one per button.</summary>
    public class CommandBarButton
    {
        static readonly List<CommandBarButton> _all = new List<CommandBarButton>();

        CommandBarButton(string id)
        {
            Id = id;
            Caption = id;
        }

        public static CommandBarButton FromID(string id)
        {
            CommandBarButton button = _all.FirstOrDefault(b => b.Id == id);
            if (button == null)
                _all.Add(button = new CommandBarButton(id));
            return button;
        }

        internal static IEnumerable<CommandBarButton> All => _all;

        public event EventHandler<UpdateCommandUIEventArgs> UpdateCommandUI;
        public event EventHandler<ExecuteCommandEventArgs> ExecuteCommand;

        public string Id { get; }
        public string Caption { get; set; }
        public bool Enabled { get; private set; }
        public bool Checked { get; private set; }

        /// <summary>Asks the command's owner for its state; a command no one answers for is disabled.</summary>
        public void UpdateUI()
        {
            UpdateCommandUIEventArgs e = new UpdateCommandUIEventArgs(Id);
            UpdateCommandUI?.Invoke(this, e);
            Enabled = e.Enabled;
            Checked = e.Checked;
        }

        /// <summary>Runs the command when it is enabled, as one undo step.</summary>
        public void Execute()
        {
            UpdateUI();
            if (!Enabled)
                return;
            Project.UndoContext.BeginUndoStep(Caption);
            try
            {
                ExecuteCommand?.Invoke(this, new ExecuteCommandEventArgs(Id));
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }
    }

    public class DisplayCommandGroupEventArgs : EventArgs
    {
        internal DisplayCommandGroupEventArgs(string id) => Id = id;

        public string Id { get; }
        internal List<ToolStripMenuItem> Items { get; } = new List<ToolStripMenuItem>();

        public void AddItem(string text, object tag, Image image, bool isChecked, bool enabled, string toolTip)
        {
            Items.Add(new ToolStripMenuItem(text, image) { Tag = tag, Checked = isChecked, Enabled = enabled, ToolTipText = toolTip });
        }
    }

    public class CommandGroupExecuteCommandEventArgs : EventArgs
    {
        internal CommandGroupExecuteCommandEventArgs(string id, object tag)
        {
            Id = id;
            Tag = tag;
        }

        public string Id { get; }
        public object Tag { get; }
        /// <summary>The work the command started; the host waits for it.</summary>
        public Task CompletionTask { get; set; }
    }

    /// <summary>A drop-down of the command bar whose items the owner lists each time it opens.</summary>
    public class CommandBarButtonGroup
    {
        static readonly List<CommandBarButtonGroup> _all = new List<CommandBarButtonGroup>();

        CommandBarButtonGroup(string id) => Id = id;

        public static CommandBarButtonGroup FromID(string id)
        {
            CommandBarButtonGroup group = _all.FirstOrDefault(g => g.Id == id);
            if (group == null)
                _all.Add(group = new CommandBarButtonGroup(id));
            return group;
        }

        internal static IEnumerable<CommandBarButtonGroup> All => _all;

        public event EventHandler<DisplayCommandGroupEventArgs> DisplayCommandGroup;
        public event EventHandler<CommandGroupExecuteCommandEventArgs> ExecuteCommand;

        public string Id { get; }

        public IList<ToolStripMenuItem> GetItems()
        {
            DisplayCommandGroupEventArgs e = new DisplayCommandGroupEventArgs(Id);
            DisplayCommandGroup?.Invoke(this, e);
            return e.Items;
        }

        public Task Execute(object tag)
        {
            CommandGroupExecuteCommandEventArgs e = new CommandGroupExecuteCommandEventArgs(Id, tag);
            ExecuteCommand?.Invoke(this, e);
            return e.CompletionTask ?? Task.CompletedTask;
        }
    }

    /// <summary>A pop-up menu shown at a screen point.</summary>
    public class CommandBarPopup
    {
        readonly Func<IEnumerable<ToolStripItem>> _items;

        internal CommandBarPopup(Func<IEnumerable<ToolStripItem>> items) => _items = items;

        public void Show(int x, int y)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.AddRange(_items().ToArray());
            menu.Show(new Point(x, y));
        }
    }

    /// <summary>
    /// The gallery of library components: choosing one adds a copy to the object the active
    /// document window shows.
    /// </summary>
    public class CommandBarGalleryPopup : CommandBarPopup
    {
        CommandBarGalleryPopup() : base(ListComponents) { }

        public static CommandBarGalleryPopup FromID(string id) => new CommandBarGalleryPopup();

        static IEnumerable<ToolStripItem> ListComponents()
        {
            foreach (string file in Directory.GetFiles(Path.Combine(AppConfiguration.ABBLibraryDirectory, "Components"), "*.rslib"))
            {
                yield return new ToolStripMenuItem(Path.GetFileNameWithoutExtension(file), null, (s, e) =>
                {
                    if (DocumentWindow.ActiveDocumentWindow?.Tag is IHasGraphicComponents parent)
                        parent.GraphicComponents.Add(GraphicComponentLibrary.Load(file, true).RootComponent.CopyInstance());
                });
            }
        }
    }
}
