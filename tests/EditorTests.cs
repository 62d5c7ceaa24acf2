/*
 * Drives the editor's tabs through a SmartComponentDesigner opened on a station or component: each
 * test switches to a tab, clicks its buttons, fills in the dialogs those buttons open and then
 * checks the model. In these tests tab 0 lists saved states, tab 1 holds properties and bindings,
 * and tab 2 holds signals and connections. Edit keeps the designer shown only while the action
 * runs, Section finds a titled group anywhere in the window, and NewGripper builds the parent and
 * child components that the binding and expose tests need. The station from NewStation gives Box
 * the signals di1 and do1 and the double properties Width and Height.
 */
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABBInternal.StationLogic;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.Retained;
using RobotStudio.UI.SmartComponents;
using Xunit;
using static SmartComponents.Tests.TestHost;

namespace SmartComponents.Tests
{
    /// <summary>The editor's tabs (jobs 13 to 21), through SmartComponentDesigner and its dialogs.</summary>
    public class EditorTests
    {
        /// <summary>Opens the editor on the object at the tab, and runs the action with its window.</summary>
        static void Edit(ProjectObject obj, int tab, System.Action<SmartComponentDesigner> action)
        {
            SmartComponentDesigner editor = new SmartComponentDesigner { Component = obj };
            // Whatever Show returns is disposed when the action ends, also when an assertion
            // inside it throws, so a failing test does not leave the window open.
            using (Show(editor))
            {
                // The tab is chosen only once the window is shown, inside the using.
                editor.SetActiveTab(tab);
                action(editor);
            }
        }

        static Control Section(Control parent, string title)
        {
            foreach (Control c in parent.Controls)
            {
                // Searches depth first in the order of Controls: a GroupBox with the wanted title
                // is returned, and any other control, a GroupBox with another title included, is
                // searched inside; null means no such group exists.
                Control found = c is GroupBox && c.Text == title ? c : Section(c, title);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Single throws unless the section holds exactly one ListView directly.
        /// </summary>
        static ListView List(Control section) => section.Controls.OfType<ListView>().Single();

        /// <summary>
        /// Items are matched by their ToString text; Single throws when no item, or more than one,
        /// shows that text.
        /// </summary>
        static void Choose(ComboBox combo, string text) => combo.SelectedItem = combo.Items.Cast<object>().Single(i => i.ToString() == text);

        /// <summary>A station holding "Gripper", which holds "Box".</summary>
        static SmartComponent NewGripper(out SmartComponent box)
        {
            Station station = NewStation(out box);
            SmartComponent gripper = new SmartComponent { Name = "Gripper" };
            // Box is moved out of the station into Gripper, so Gripper becomes its parent, which
            // AddsABindingThatPassesTheValueOn reads back through box.Parent.
            station.GraphicComponents.Remove(box);
            gripper.GraphicComponents.Add(box);
            station.GraphicComponents.Add(gripper);
            return gripper;
        }

        [Fact]
        public void StatesTabRestoresASavedState()
        {
            Station station = NewStation(out SmartComponent box);
            // Width is 5 when the state is saved and 9 afterwards, so only a real restore can
            // bring back 5.
            box.Properties["Width"].Value = 5.0;
            StateTreeNode root = new StateTreeNode(box, "Box", null, false);
            // This group node only gathers Box's properties; the leaf below it picks Width as the
            // one value saved.
            StateTreeNode group = new StateTreeNode(ObjectStates.None, "Properties", null, false);
            group.Children.Add(new StateTreeNode(ObjectStates.DynamicProperty, "Width", null, true));
            root.Children.Add(group);
            SavedStateHelper.SaveStates(station, root, "Start", "before the run");
            box.Properties["Width"].Value = 9.0;
            Edit(station, 0, editor =>
            {
                Control states = Section(editor, "Saved states");
                Assert.Equal("Start", List(states).Items.Cast<ListViewItem>().Single().Text);
                // An item must be selected before Restore, which acts on the selected state.
                List(states).Items[0].Selected = true;
                Click(states, "Restore");
            });
            Assert.Equal(5.0, box.Properties["Width"].Value);
        }

        [Fact]
        public void AddsANumberedSeriesOfSignals()
        {
            NewStation(out SmartComponent box);
            Edit(box, 2, editor =>
            {
                Control signals = Section(editor, Resources.IOSignals);
                // It starts true, so the assertion fails if the dialog callback never ran.
                bool clashAllowed = true;
                Answer(() => Click(signals, "Add..."), dialog =>
                {
                    // A start index that moves the series onto di1 blocks OK.
                    Find<TextBox>(dialog, "textBaseName").Text = "di";
                    Find<NumericUpDown>(dialog, "numericStartIndex").Value = 5;
                    Find<NumericUpDown>(dialog, "numericNumSignals").Value = 2;
                    Find<NumericUpDown>(dialog, "numericStartIndex").Value = 0;
                    clashAllowed = Descendants(dialog).OfType<Button>().Single(b => b.Text == "OK").Enabled;
                    Find<TextBox>(dialog, "textBaseName").Text = "sensor";
                    // Three signals from 3 in steps of 2 give sensor3, sensor5 and sensor7, which
                    // follow Box's di1 and do1 in the assertion below.
                    Find<NumericUpDown>(dialog, "numericNumSignals").Value = 3;
                    Find<NumericUpDown>(dialog, "numericStartIndex").Value = 3;
                    Find<NumericUpDown>(dialog, "numericStep").Value = 2;
                    Click(dialog, "OK");
                });
                Assert.False(clashAllowed);
                Assert.Equal(new[] { "di1", "do1", "sensor3", "sensor5", "sensor7" }, box.IOSignals.Select(s => s.Name));
                // The list must show the new signals as well, not only the model.
                Assert.Equal(5, List(signals).Items.Count);
            });
        }

        [Fact]
        public void EditingAnAnalogSignalKeepsItsMinimumAndMaximum()
        {
            NewStation(out SmartComponent box);
            // The signal is added after di1 and do1, so it is the third row, Items[2], in the
            // list.
            box.IOSignals.Add(new IOSignal("aiLevel", IOSignalType.AnalogInput) { MaxValue = 50, MinValue = 10, Value = 20.0 });
            decimal shownMin = 0, shownMax = 0;
            Edit(box, 2, editor =>
            {
                Control signals = Section(editor, Resources.IOSignals);
                List(signals).Items[2].Selected = true;
                Answer(() => Click(signals, "Edit..."), dialog =>
                {
                    shownMin = Find<NumericUpDown>(dialog, "numMinValue").Value;
                    shownMax = Find<NumericUpDown>(dialog, "numMaxValue").Value;
                    Click(dialog, "OK");
                });
            });
            // The dialog must show the stored limits 10 and 50, and pressing OK without changes
            // must keep them on the signal.
            Assert.Equal(10m, shownMin);
            Assert.Equal(50m, shownMax);
            Assert.Equal(10.0, box.IOSignals["aiLevel"].MinValue);
            Assert.Equal(50.0, box.IOSignals["aiLevel"].MaxValue);
        }

        [Fact]
        public void AddsAPropertyWithValueAttributeAndDescription()
        {
            NewStation(out SmartComponent box);
            Edit(box, 1, editor => Answer(() => Click(Section(editor, Resources.DynamicProperties), "Add..."), dialog =>
            {
                Find<TextBox>(dialog, "_textBoxID").Text = "Speed";
                // The MaxValue attribute with the value 10 is typed in and added with _buttonAdd
                // before the value is entered.
                Find<ComboBox>(dialog, "_comboAttribName").Text = "MaxValue";
                Find<ComboBox>(dialog, "_comboAttribValue").Text = "10";
                Click(dialog, "_buttonAdd");
                Find<Panel>(dialog, "_panelValue").Controls.OfType<NumericTextBox>().Single().Value = 2.5;
                Find<TextBox>(dialog, "_textBoxDescription").Text = "Belt speed";
                Click(dialog, "OK");
            }));
            DynamicProperty speed = box.Properties["Speed"];
            // No type is chosen in the dialog, and the test expects the property to come out as a
            // double holding the typed 2.5.
            Assert.Equal(typeof(double), speed.ValueType);
            Assert.Equal(2.5, speed.Value);
            // Attributes are kept as strings, so the value typed as "10" comes back as the text
            // "10".
            Assert.Equal("10", speed.Attributes[KnownAttributeKey.MaxValue]);
            Assert.Equal("Belt speed", speed.Description);
        }

        [Fact]
        public void AddsABindingThatPassesTheValueOn()
        {
            NewGripper(out SmartComponent box);
            SmartComponent gripper = (SmartComponent)box.Parent;
            Edit(gripper, 1, editor => Answer(() => Click(Section(editor, Resources.PropertyBinding), "Add..."), dialog =>
            {
                Choose(Find<ComboBox>(dialog, "_comboSourceObj"), "Box");
                Choose(Find<ComboBox>(dialog, "_comboSourceProp"), "Width");
                Choose(Find<ComboBox>(dialog, "_comboTargetObj"), "Box");
                Choose(Find<ComboBox>(dialog, "_comboTargetProp"), "Height");
                Click(dialog, "OK");
            }));
            PropertyBinding binding = gripper.Bindings.Single();
            Assert.Equal("Box.Width -> Box.Height", binding.ToString());
            // Gripper holds the binding and so listens to Box's changes, which is why setting
            // Width passes 7.0 to Height at once, without a call to Update.
            box.Properties["Width"].Value = 7.0;
            Assert.Equal(7.0, box.Properties["Height"].Value);
        }

        [Fact]
        public void ConnectsAControllerSignalInTheStation()
        {
            Station station = NewStation(out SmartComponent box);
            // The controller has a single configured signal, the digital output doGrip, and no
            // tasks.
            station.Irc5Controllers.Add(new RsIrc5Controller("Controller1", new[] { new RobRetainedIOSignal("doGrip", RobIOSignalType.DigitalOutput) }));
            Edit(station, 2, editor => Answer(() => Click(Section(editor, Resources.IOConnection), "Add..."), dialog =>
            {
                Choose(Find<ComboBox>(dialog, "_comboSourceObj"), "Controller1");
                Choose(Find<ComboBox>(dialog, "_comboTargetObj"), "Box");
                // Of Box's signals only di1 is offered as a target; do1 is not listed.
                Assert.Equal(new object[] { "di1" }, Find<ComboBox>(dialog, "_comboTargetSignal").Items.Cast<object>());
                Click(dialog, "OK");
            }));
            // The source signal is never chosen in the dialog; doGrip, the controller's only
            // signal, ends up as the source.
            Assert.Equal("Controller1.doGrip -> Box.di1", station.Connections.Single().ToString());
        }

        [Fact]
        public void ExposesAChildSignalWithItsConnection()
        {
            SmartComponent gripper = NewGripper(out SmartComponent box);
            Edit(gripper, 2, editor => Answer(() => Click(editor, "Expose Child Signal..."), dialog =>
            {
                Choose(Find<ComboBox>(dialog, "_comboSourceSignal"), "do1");
                Find<TextBox>(dialog, "_textBoxName").Text = "gripped";
                Click(dialog, "OK");
            }));
            // The exposed signal takes its type from the child's do1.
            Assert.Equal(IOSignalType.DigitalOutput, gripper.IOSignals["gripped"].SignalType);
            // The connection made along with the signal passes do1's new value to gripped at once.
            box.IOSignals["do1"].Value = 1;
            Assert.Equal(1, gripper.IOSignals["gripped"].Value);

            // A component without children has no signal to expose: a valid name alone allows no OK.
            bool canApply = true;
            Edit(box, 2, editor => Answer(() => Click(editor, "Expose Child Signal..."), dialog =>
            {
                Find<TextBox>(dialog, "_textBoxName").Text = "exposed";
                // The OK state is read before Cancel closes the dialog without making anything.
                canApply = Descendants(dialog).OfType<Button>().Single(b => b.Text == "OK").Enabled;
                Click(dialog, "Cancel");
            }));
            Assert.False(canApply);
        }

        [Fact]
        public void ExposesAChildPropertyWithItsBinding()
        {
            SmartComponent gripper = NewGripper(out SmartComponent box);
            Edit(gripper, 1, editor => Answer(() => Click(editor, "Expose Child Property..."), dialog =>
            {
                // With _radioTarget checked, Gripper's new property is the source and Box's Height
                // the target, which is the direction the assertion below tests.
                Find<RadioButton>(dialog, "_radioTarget").Checked = true;
                Choose(Find<ComboBox>(dialog, "_comboSourceProp"), "Height");
                Click(dialog, "OK");
            }));
            // No name is typed, so the exposed property takes the child's name, Height.
            gripper.Properties["Height"].Value = 3.0;
            Assert.Equal(3.0, box.Properties["Height"].Value);
        }

        [Fact]
        public void AddsAnExpressionBinding()
        {
            LoadAddIn();
            SmartComponent gripper = NewGripper(out SmartComponent box);
            gripper.Properties.Add(new DynamicProperty("Offset", "System.Double"));
            Edit(gripper, 1, editor => Answer(() => Click(editor, "Add Expression Binding..."), dialog =>
            {
                Choose(Find<ComboBox>(dialog, "_comboTargetObj"), "Box");
                Choose(Find<ComboBox>(dialog, "_comboTargetProp"), "Height");
                Find<TextBox>(dialog, "_intelliTextBox").Text = "Box.Width * 2 + Offset";
                Click(dialog, "OK");
            }, certificate => Click(certificate, "button2")));
            box.Properties["Width"].Value = 3.0;
            gripper.Properties["Offset"].Value = 1.0;
            // With Width at 3 and Offset at 1, the expression gives 3 * 2 + 1 = 7.
            Assert.Equal(7.0, box.Properties["Height"].Value);
        }

        [Fact]
        public void DeletesASignalWithItsConnectionInOneUndoStep()
        {
            Station station = NewStation(out SmartComponent box);
            // The station holds a connection from Box's do1 to its di1, so deleting do1 must also
            // delete this connection.
            station.Connections.Add(new IOConnection(box, "do1", box, "di1"));
            Edit(box, 2, editor =>
            {
                // Items[1] is do1, the row after di1.
                List(Section(editor, Resources.IOSignals)).Items[1].Selected = true;
                Answer(() => Click(Section(editor, Resources.IOSignals), "Delete"), question => Click(question, "Yes"));
            });
            Assert.Null(box.IOSignals["do1"]);
            Assert.Empty(station.Connections);
            // One Undo must bring back both the signal and the connection, which shows that the
            // delete was recorded as a single step.
            Project.UndoContext.Undo();
            Assert.NotNull(box.IOSignals["do1"]);
            Assert.Single(station.Connections);
        }
    }
}
