// Stand-in for the host program's API: projects, undo steps, selection, log and saved states
// (not the host's code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ABB.Robotics.RobotStudio
{
    public class SavingProjectEventArgs : EventArgs { }

    public delegate void SavingProjectEventHandler(object sender, SavingProjectEventArgs e);

    public class Project : ProjectObject
    {
        static Project _activeProject;

        public static event EventHandler ActiveProjectChanged;

        public static Project ActiveProject
        {
            get => _activeProject;
            set
            {
                _activeProject = value;
                ActiveProjectChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public static UndoStepContext UndoContext { get; } = new UndoStepContext();

        public event SavingProjectEventHandler Saving;

        public SavedStateCollection SavedStates { get; } = new SavedStateCollection();

        /// <summary>The host writes the project to disk; the stand-in only raises Saving.</summary>
        public void Save() => Saving?.Invoke(this, new SavingProjectEventArgs());
    }

    public enum CancelUndoStepType { Rollback }

    /// <summary>
    /// Undo steps: the changes the stand-in's collections and values record while a step is open
    /// can be rolled back, and Undo takes back the last finished step. Nested steps join the
    /// outer one.
    /// </summary>
    public class UndoStepContext
    {
        class Step
        {
            public string Name;
            public List<Action> Undo = new List<Action>();
        }

        readonly Stack<Step> _done = new Stack<Step>();
        Step _current;
        int _depth;

        public event EventHandler Undone;
        public event EventHandler Redone;

        /// <summary>The name of the step Undo takes back, or null.</summary>
        public string UndoStepName => _done.Count > 0 ? _done.Peek().Name : null;

        public void BeginUndoStep(string name)
        {
            if (_depth++ == 0)
                _current = new Step { Name = name };
        }

        /// <summary>Reopens the last step so what follows joins it.</summary>
        public void AppendToUndoStep(string name)
        {
            if (_depth++ == 0)
                _current = _done.Count > 0 ? _done.Pop() : new Step { Name = name };
        }

        public void EndUndoStep()
        {
            if (_depth == 0 || --_depth > 0)
                return;
            if (_current.Undo.Count > 0)
                _done.Push(_current);
            _current = null;
        }

        public void CancelUndoStep(CancelUndoStepType type)
        {
            if (_current == null)
                return;
            List<Action> undo = _current.Undo;
            _current.Undo = new List<Action>();
            Run(undo);
        }

        public void Undo()
        {
            if (_depth > 0 || _done.Count == 0)
                return;
            Run(_done.Pop().Undo);
            Undone?.Invoke(this, EventArgs.Empty);
        }

        internal void Record(Action undo) => _current?.Undo.Add(undo);

        void Run(List<Action> undo)
        {
            Step open = _current;
            _current = null;
            for (int i = undo.Count - 1; i >= 0; i--)
                undo[i]();
            _current = open;
        }
    }

    public class SelectionEventArgs : EventArgs { }

    public delegate void SelectionEventHandler(object sender, SelectionEventArgs e);

    public static class Selection
    {
        public static SelectionCollection SelectedObjects { get; } = new SelectionCollection();
    }

    public class SelectionCollection : IEnumerable<object>
    {
        readonly List<object> _items = new List<object>();

        public event SelectionEventHandler ObjectAdded;
        public event SelectionEventHandler ObjectRemoved;

        /// <summary>An object leaves the selection when it, or an object above it, leaves the project.</summary>
        public SelectionCollection()
        {
            ProjectObject.ProjectObjectChanged += (s, e) =>
            {
                if (e.ChangeType != ProjectObjectChangeType.ParentChanged || e.ChangedObject.ContainingProject != null)
                    return;
                foreach (ProjectObject obj in _items.OfType<ProjectObject>().Where(o => o.GetAllParents(true).Contains(e.ChangedObject)).ToList())
                {
                    _items.Remove(obj);
                    ObjectRemoved?.Invoke(this, new SelectionEventArgs());
                }
            };
        }

        public object SingleSelectedObject => _items.Count == 1 ? _items[0] : null;

        public void Add(object obj)
        {
            if (_items.Contains(obj))
                return;
            _items.Add(obj);
            ObjectAdded?.Invoke(this, new SelectionEventArgs());
        }

        public void Clear()
        {
            while (_items.Count > 0)
            {
                _items.RemoveAt(_items.Count - 1);
                ObjectRemoved?.Invoke(this, new SelectionEventArgs());
            }
        }

        public IEnumerator<object> GetEnumerator() => _items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum LogMessageSeverity { Information, Warning, Error }

    public class LogMessage
    {
        public LogMessage(string text, LogMessageSeverity severity)
        {
            Text = text;
            Severity = severity;
        }

        public string Text { get; }
        public LogMessageSeverity Severity { get; }
    }

    public static class Logger
    {
        /// <summary>The host window's log pane listens here.</summary>
        public static event Action<LogMessage> MessageAdded;

        public static void AddMessage(LogMessage message)
        {
            // Besides raising MessageAdded, this stub also prints each message to the console; in
            // RobotStudio the message appears in the Output window.
            Console.WriteLine(message.Severity + ": " + message.Text);
            MessageAdded?.Invoke(message);
        }
    }

    public class SavedStateCollection : IEnumerable<SavedState>
    {
        readonly List<SavedState> _states = new List<SavedState>();

        public SavedState this[string name] => _states.FirstOrDefault(s => s.Name == name);

        /// <summary>A state of the same name is replaced.</summary>
        internal void Set(SavedState state)
        {
            _states.RemoveAll(s => s.Name == state.Name);
            _states.Add(state);
        }

        public IEnumerator<SavedState> GetEnumerator() => _states.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SavedState
    {
        readonly IList<Action> _restore;

        internal SavedState(string name, string description, IList<Action> restore)
        {
            Name = name;
            Description = description;
            Time = DateTime.Now;
            _restore = restore;
        }

        public string Name { get; }
        public string Description { get; }
        public DateTime Time { get; }

        public Task RestoreAsync()
        {
            foreach (Action restore in _restore)
                restore();
            return Task.CompletedTask;
        }
    }

    public enum BuiltinQuantity { None, Length, Angle, Position, Vector }

    public class Quantity
    {
        Quantity(BuiltinQuantity builtin) => Builtin = builtin;

        public BuiltinQuantity Builtin { get; }

        public static Quantity GetBuiltinQuantity(BuiltinQuantity builtin) => new Quantity(builtin);
    }
}
