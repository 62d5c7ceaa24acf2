using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.UI.SmartComponents;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartComponents.Tests
{
    /// <summary>Does the host's part for the tests: loads the add-in once and builds stations.</summary>
    static class TestHost
    {
        static readonly Lazy<bool> _loaded = new Lazy<bool>(() =>
        {
            SmartComponentCommands.Initialize();
            return true;
        });

        /// <summary>Loads the add-in and shows the host's main window.</summary>
        public static void LoadAddIn()
        {
            if (!_loaded.Value)
                return;
            if (!MainWindow.Visible)
                MainWindow.Show();
        }

        public static Form MainWindow => (Form)UIEnvironment.MainWindow;

        public static void Select(object obj)
        {
            Selection.SelectedObjects.Clear();
            Selection.SelectedObjects.Add(obj);
        }

        /// <summary>A new active station holding a smart component "Box" (Width, Height; di1, do1).</summary>
        public static Station NewStation(out SmartComponent box)
        {
            Station station = new Station { Name = "Station" };
            box = new SmartComponent { Name = "Box" };
            box.Properties.Add(new DynamicProperty("Width", "System.Double"));
            box.Properties.Add(new DynamicProperty("Height", "System.Double"));
            box.IOSignals.Add(new IOSignal("di1", IOSignalType.DigitalInput));
            box.IOSignals.Add(new IOSignal("do1", IOSignalType.DigitalOutput));
            station.GraphicComponents.Add(box);
            Project.ActiveProject = station;
            Selection.SelectedObjects.Clear();
            return station;
        }

        /// <summary>Shows the control in a window of its own, as the host shows it in its window.</summary>
        public static Form Show(Control control)
        {
            Form form = new Form { Size = new System.Drawing.Size(900, 700) };
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            return form;
        }

        public static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        public static IEnumerable<Control> Descendants(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        /// <summary>Clicks the button with that text or name in the form or control.</summary>
        public static void Click(Control parent, string text)
        {
            Descendants(parent).OfType<Button>().First(b => b.Text == text || b.Name == text).PerformClick();
        }

        /// <summary>
        /// Runs the action; each modal window it opens goes, in turn, to the next answer, which
        /// fills it in and closes it. Fails when fewer windows opened than answers were given.
        /// </summary>
        public static void Answer(Action action, params Action<Form>[] answers)
        {
            Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
            HashSet<Form> before = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            HashSet<Form> known = new HashSet<Form>(before);
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            string stuck = null;
            using (Timer timer = new Timer { Interval = 20 })
            {
                timer.Tick += (s, e) =>
                {
                    if (watch.Elapsed.TotalSeconds > 20)
                    {
                        // A window no answer closed: close it, so the test fails instead of hanging.
                        foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => !before.Contains(f)).ToList())
                        {
                            stuck = open.Text;
                            open.Close();
                        }
                        return;
                    }
                    Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !known.Contains(f));
                    if (form == null || queue.Count == 0)
                        return;
                    known.Add(form);
                    Action<Form> answer = queue.Dequeue();
                    form.BeginInvoke(new Action(() => answer(form)));
                };
                timer.Start();
                action();
            }
            Assert.Null(stuck);
            Assert.Empty(queue);
        }
    }
}
