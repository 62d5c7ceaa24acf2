/*
 * Runs the add-in's commands by their IDs, the way a click on the command bar would, and checks
 * what each one does to the station, the selection, the open editor windows and the log. xUnit
 * makes a new instance of the class for every test, so the constructor loads the add-in before
 * each one. Most tests then build a station holding a component named Box with the TestHost
 * helpers, select Box and run one or more commands. Dialogs a command opens are filled in by the
 * callbacks given to Answer. Log captures the messages an action writes, so a test can check
 * exactly those messages.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABBInternal.GUISupport;
using ABBInternal.StationLogic;
using RobotStudio.Services.Modeling;
using RobotStudio.UI.SmartComponents;
using Xunit;
using static SmartComponents.Tests.TestHost;

namespace SmartComponents.Tests
{
    /// <summary>The commands (jobs 1 to 12) as Initialize registers them on the command bar.</summary>
    public class CommandTests
    {
        public CommandTests() => LoadAddIn();

        /// <summary>
        /// FromID finds the button registered under that ID, and Execute runs its handler as a
        /// click would.
        /// </summary>
        static void Run(string id) => CommandBarButton.FromID(id).Execute();

        /// <summary>
        /// The editor windows open right now; tests use Single on it both to get the one editor and
        /// to check that no second editor was opened.
        /// </summary>
        static SmartComponentEditorWindow[] Editors => UIEnvironment.Windows.OfType<SmartComponentEditorWindow>().ToArray();

        /// <summary>
        /// Single throws unless the editor's top control holds exactly one TabControl directly, so
        /// a change to that layout makes these tests fail here.
        /// </summary>
        static TabControl Tabs(Window editor) => editor.Control.Controls.OfType<TabControl>().Single();

        /// <summary>Collects the log's lines while the action runs.</summary>
        internal static List<LogMessage> Log(System.Action action)
        {
            List<LogMessage> log = new List<LogMessage>();
            // Subscribing log.Add collects every message raised during the action; a new delegate
            // built from the same list and method equals this one, so the later removal detaches
            // it.
            Logger.MessageAdded += log.Add;
            try
            {
                action();
            }
            finally
            {
                // Removing the handler in finally keeps it from staying attached when the action
                // throws, which would let later tests add messages to a list nobody reads.
                Logger.MessageAdded -= log.Add;
            }
            return log;
        }

        [Fact]
        public void PropertyToolAppliesAnEditedValue()
        {
            NewStation(out SmartComponent box);
            box.Properties.Add(new DynamicProperty("Note", "System.String"));
            Select(box);
            Run("ToolProperties");
            DynamicPropertyEditor tool = Descendants(MainWindow).OfType<DynamicPropertyEditor>().Single();
            // The Width editor is a container, so its TextBox is found inside it; the Note editor
            // takes its text directly.
            Descendants(tool).Single(c => c.Name == "Width").Controls.OfType<TextBox>().Single().Text = "4";
            // Applying Width changes the box, which must not undo the edit of Note.
            Descendants(tool).Single(c => c.Name == "Note").Text = "belt";
            // Apply is looked up from the main window rather than from the tool, so the test does
            // not depend on which container holds the button.
            Click(MainWindow, "Apply");
            // The text "4" must arrive as the double 4.0, so Width is a double property and the
            // tool converts the entered text to that type.
            Assert.Equal(4.0, box.Properties["Width"].Value);
            Assert.Equal("belt", box.Properties["Note"].Value);
        }

        [Fact]
        public void EditorOpensOnceAndFollowsItsComponent()
        {
            Station station = NewStation(out SmartComponent box);
            Select(box);
            Run("SmartComponentEditor");
            // The second run must reuse the open editor; if it opened another one, Editors.Single
            // below would throw.
            Run("SmartComponentEditor");
            SmartComponentEditorWindow editor = Editors.Single();
            // The editor keeps the object it edits in Tag, and the later tests read it from there.
            Assert.Same(box, editor.Tag);
            // Renaming the component must update the caption of its open editor.
            box.Name = "Crate";
            Assert.Equal("Crate", editor.Caption);
            // Taking the component out of the station must close its editor.
            station.GraphicComponents.Remove(box);
            Assert.Empty(Editors);
        }

        [Fact]
        public void StationEditorTakesTheCommandsCaption()
        {
            Station station = NewStation(out _);
            Run("StationEditor");
            Assert.Same(station, Editors.Single().Tag);
            // The station editor's caption is expected to equal the command's caption rather than
            // the station's name.
            Assert.Equal(CommandBarButton.FromID("StationEditor").Caption, Editors.Single().Caption);
        }

        [Fact]
        public void ManageStatesBringsTheStationEditorForwardOnItsFirstTab()
        {
            NewStation(out _);
            Run("StationEditor");
            // Moving away to the third tab first shows that the next command switches back to tab
            // 0, instead of finding it there already.
            Tabs(Editors.Single()).SelectedIndex = 2;
            Run("ManageProjectStates");
            Assert.Same(Editors.Single(), Window.ActiveWindow);
            Assert.Equal(0, Tabs(Editors.Single()).SelectedIndex);
        }

        [Fact]
        public void CreatesASelectedComponentOpenInTheEditor()
        {
            Station station = NewStation(out _);
            Run("CreateSmartComponent");
            // The new component is taken to be the last graphic component of the station; the cast
            // throws if that one is not a SmartComponent.
            SmartComponent created = (SmartComponent)station.GraphicComponents.ToArray().Last();
            Assert.Equal("SmartComponent_1", created.Name);
            Assert.Same(created, Selection.SelectedObjects.SingleSelectedObject);
            Assert.Same(created, Editors.Single().Tag);
            // Exactly one property tool must be open after creating, so the command shows it and
            // does not open it twice.
            Assert.Single(Descendants(MainWindow).OfType<DynamicPropertyEditor>());
        }

        [Fact]
        public void EmptyComponentGoesIntoTheObjectOfTheActiveDocument()
        {
            NewStation(out SmartComponent box);
            Select(box);
            Run("SmartComponentEditor");
            // With Box's editor the active document, the new empty component goes inside Box, not
            // into the station.
            Run("EmptySmartComponent");
            Assert.Equal("SmartComponent_1", box.GraphicComponents.Single().Name);
        }

        [Fact]
        public void StateListRestoresTheChosenState()
        {
            Station station = NewStation(out SmartComponent box);
            // The tree picks what is saved: Box, and below it only its signal do1.
            StateTreeNode root = new StateTreeNode(box, "Box", null, true);
            root.Children.Add(new StateTreeNode(ObjectStates.IOSignal, "do1", null, true));
            SavedStateHelper.SaveStates(station, root, "Start", "");
            // Changing do1 after saving gives the restore something to undo; the assertion expects
            // 0 back, the value do1 had when it was saved.
            box.IOSignals["do1"].Value = 1;
            CommandBarButtonGroup states = CommandBarButtonGroup.FromID("ProjectStateList");
            // The list holds one item per saved state; its Text is the state's name and its Tag is
            // what Execute needs to restore that state.
            ToolStripMenuItem item = states.GetItems().Single();
            Assert.Equal("Start", item.Text);
            // Execute returns something to wait on, and the test waits for it so that the restore
            // has finished before the value is checked.
            states.Execute(item.Tag).Wait();
            Assert.Equal(0, box.IOSignals["do1"].Value);
        }

        [Fact]
        public void SimulateTogglesTheComponentAndShowsIt()
        {
            NewStation(out SmartComponent box);
            Select(box);
            CommandBarButton simulate = CommandBarButton.FromID("SimulateObject");
            simulate.Execute();
            // Checked is read only after UpdateUI, so the button's state is refreshed after the
            // first Execute before it is asserted.
            simulate.UpdateUI();
            Assert.True(simulate.Checked);
            // The second Execute turns simulation off again, so Box must leave the active
            // configuration's simulated objects.
            simulate.Execute();
            Assert.DoesNotContain(box, Simulator.ActiveConfiguration.SimulatedObjects);
        }

        [Fact]
        public void ProtectLocksWithAPasswordAndUnlocksWithIt()
        {
            NewStation(out SmartComponent box);
            Select(box);
            Run("SmartComponentEditor");
            // Locking asks for the password twice; the callback fills in both boxes and confirms.
            Answer(() => Run("ProtectComponent"), dialog =>
            {
                Find<TextBox>(dialog, "password").Text = "secret";
                Find<TextBox>(dialog, "confirm").Text = "secret";
                Click(dialog, "OK");
            });
            Assert.True(box.IsProtected);
            // Locking also closes the open editor of the component.
            Assert.Empty(Editors);
            // Unlocking asks for the password once, without a confirmation box.
            Answer(() => Run("ProtectComponent"), dialog =>
            {
                Find<TextBox>(dialog, "password").Text = "secret";
                Click(dialog, "OK");
            });
            Assert.False(box.IsProtected);
            // Unlocking must remove the stored PasswordHash attribute, not just clear IsProtected.
            Assert.False(box.Attributes.ContainsAttributeKey("PasswordHash"));
        }

        [Fact]
        public void ComponentErrorsBecomeLogMessages()
        {
            NewStation(out SmartComponent box);
            // Box has no property named Depth, so Update reports an IllegalPropertyBinding error
            // with the text "Box.Depth not found" and passes nothing; the test checks that the
            // add-in turns that error into one log message.
            List<LogMessage> log = Log(() => new PropertyBinding(box, "Depth", box, "Width").Update());
            Assert.Equal(LogMessageSeverity.Error, log.Single().Severity);
            Assert.StartsWith("Attempt to create illegal binding", log.Single().Text);
            Assert.Contains("Box.Depth not found", log.Single().Text);
        }

        [Fact]
        public void CodeBehindTrustedForGoodIsNotAskedAgain()
        {
            // The LogicGate library from the ABB library folder carries code-behind, so loading it
            // asks whether to trust its certificate.
            string gate = Path.Combine(AppConfiguration.ABBLibraryDirectory, @"Components\LogicGate.rslib");
            GraphicComponent first = null;
            Answer(() => first = GraphicComponentLibrary.Load(gate, true).RootComponent, certificate =>
            {
                // Ticking _checkBoxAlways and clicking button2 is what the test treats as trusting
                // that code-behind for good.
                Find<CheckBox>(certificate, "_checkBoxAlways").Checked = true;
                Click(certificate, "button2");
            });
            Assert.NotNull(CodeBehindManager.GetCodeBehind((SmartComponent)first));
            GraphicComponent second = null;
            // The second load runs without Answer, so it must not ask again; it still loads the
            // code-behind and writes exactly one message, a warning.
            List<LogMessage> log = Log(() => second = GraphicComponentLibrary.Load(gate, true).RootComponent);
            Assert.NotNull(CodeBehindManager.GetCodeBehind((SmartComponent)second));
            Assert.Equal(LogMessageSeverity.Warning, log.Single().Severity);
        }
    }
}
