/*
 * Tests the rules the add-in enforces: name checks in the signal and property dialogs, the answers
 * to the delete question, and value round trips under a comma-decimal culture. It also covers
 * refusing a wrong unlock password, the text of logged errors, and whole-name identifier
 * replacement. Each test builds a fresh station through the shared test host, and handlers passed
 * to Answer respond to the dialogs. Private error providers are read by reflection, so the pages'
 * field names matter to these tests.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABBInternal.GUISupport;
using RobotStudio.UI.SmartComponents;
using Xunit;
using static SmartComponents.Tests.TestHost;

namespace SmartComponents.Tests
{
    /// <summary>The rules, branches and error paths the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Reads the page's private errorProvider1 field by reflection, so renaming that field in a
        /// page breaks every test that calls this.
        /// </summary>
        static ErrorProvider Errors(Control page) =>
            (ErrorProvider)page.GetType().GetField("errorProvider1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(page);

        [Fact]
        public void NamesMustBeNewValidIdentifiers()
        {
            NewStation(out SmartComponent box);
            SignalControl signals = new SignalControl(box, null);
            TextBox signalName = Find<TextBox>(signals, "textBaseName");
            PropertyControl properties = new PropertyControl(box, null);
            TextBox propertyName = Find<TextBox>(properties, "_textBoxID");
            // Each row gives a name and the error text each dialog should show. An empty name
            // shows no error but still cannot be applied. The name di1 clashes only with existing
            // signals, and Width only with existing properties.
            foreach (var (name, signalError, propertyError) in new[]
            {
                ("", "", ""),
                ("1st", Resources.InvalidName, Resources.InvalidName),
                ("di1", Resources.SignalExists, ""),
                ("Width", "", Resources.PropertyExists),
            })
            {
                signalName.Text = name;
                propertyName.Text = name;
                // CanApply must be true only when the name is non-empty and its own dialog shows
                // no error; for example, Width passes in the signal dialog but fails in the
                // property dialog.
                Assert.Equal(signalError == "" && name != "", signals.CanApply);
                Assert.Equal(signalError, Errors(signals).GetError(signalName));
                Assert.Equal(propertyError == "" && name != "", properties.CanApply);
                Assert.Equal(propertyError, Errors(properties).GetError(propertyName));
            }
        }

        [Fact]
        public void DeletingKeepsTheLinksOnNoAndNothingOnCancel()
        {
            Station station = NewStation(out SmartComponent box);
            station.Connections.Add(new IOConnection(box, "do1", box, "di1"));
            // Cancel keeps the signal. Answering No deletes it but keeps the connection that used
            // it, so the station still holds exactly one.
            Answer(() => Helpers.DeleteSignalsAndConnections(box, new[] { "do1" }), question => Click(question, "Cancel"));
            Assert.NotNull(box.IOSignals["do1"]);
            Answer(() => Helpers.DeleteSignalsAndConnections(box, new[] { "do1" }), question => Click(question, "No"));
            Assert.Null(box.IOSignals["do1"]);
            Assert.Single(station.Connections);
        }

        [Fact]
        public void ValueControlsShowWhatTheyGiveBack()
        {
            NewStation(out SmartComponent box);
            Panel panel = new Panel();
            // Each case is a type, a value and the attributes that choose the control, such as a
            // slider with limits, an allowed-values list or an angle quantity.
            var values = new (System.Type type, object value, Dictionary<string, string> attributes)[]
            {
                (typeof(double), 2.5, new Dictionary<string, string>()),
                (typeof(double), 0.5, new Dictionary<string, string> { { "Slider", "True" }, { "MinValue", "0" }, { "MaxValue", "1" } }),
                (typeof(int), 7, new Dictionary<string, string>()),
                (typeof(int), 2, new Dictionary<string, string> { { "AllowedValues", "1;2;3" } }),
                (typeof(double), 1.5, new Dictionary<string, string> { { "AllowedValues", "0.5;1.5" } }),
                (typeof(bool), true, new Dictionary<string, string>()),
                (typeof(string), "text", new Dictionary<string, string>()),
                (typeof(Vector3), new Vector3(1, 2, 3), new Dictionary<string, string>()),
                (typeof(Vector3), new Vector3(4, 5, 6), new Dictionary<string, string> { { "Quantity", "Angle" } }),
                (typeof(Color), Color.Red, new Dictionary<string, string>()),
                (typeof(GraphicComponent), box, new Dictionary<string, string>()),
            };
            // Where the decimal separator is a comma, too.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE the round trip fails if any control formats or parses with a fixed
            // separator; the finally block restores the culture so later tests are unaffected.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                foreach (var (type, value, attributes) in values)
                {
                    int y = 0;
                    // Each control starts from its own y of zero. The value written by
                    // UpdateControlValue must come back equal from GetControlValue.
                    Control control = PropertyValueControl.CreateControl(panel, ref y, box.Parent, type, "P", false, attributes, null);
                    PropertyValueControl.UpdateControlValue(control, type, value);
                    Assert.Equal(value, PropertyValueControl.GetControlValue(control, type));
                }
                // Slider limits written with a comma, as the property dialog takes them.
                int top = 0;
                // Limits written as 0,5 and 2,5 must parse to 0.5 and 2.5 under the current
                // culture.
                SliderEx slider = (SliderEx)PropertyValueControl.CreateControl(panel, ref top, box.Parent, typeof(double), "P", false,
                    new Dictionary<string, string> { { "Slider", "True" }, { "MinValue", "0,5" }, { "MaxValue", "2,5" } }, null);
                Assert.Equal(new[] { 0.5, 2.5 }, new[] { slider.InnerMinLimit, slider.InnerMaxLimit });
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void UnlockingRefusesAWrongPassword()
        {
            LoadAddIn();
            NewStation(out SmartComponent box);
            box.IsProtected = true;
            box.Attributes.Add("PasswordHash", Services.ComputeHash("secret", false));
            Select(box);
            // The handler enters a wrong password and clicks OK, then Cancel closes the dialog, so
            // the component must stay protected and keep its hash.
            Answer(() => CommandBarButton.FromID("ProtectComponent").Execute(), dialog =>
            {
                Find<TextBox>(dialog, "password").Text = "guess";
                Click(dialog, "OK");
                Click(dialog, "Cancel");
            });
            Assert.True(box.IsProtected);
            Assert.True(box.Attributes.ContainsAttributeKey("PasswordHash"));
        }

        [Fact]
        public void ErrorsAreLoggedWithTheirCodesText()
        {
            LoadAddIn();
            Station station = NewStation(out SmartComponent box);
            box.IOSignals.Add(new IOSignal("aiLevel", IOSignalType.AnalogInput) { MinValue = 0, MaxValue = 10 });
            box.IOSignals.Add(new IOSignal("aoLevel", IOSignalType.AnalogOutput));
            box.Connections.Add(new IOConnection(box, "aoLevel", box, "aiLevel"));
            SmartComponent expression = null;
            // Loading the Expression library raises a certificate prompt, which is answered with
            // button2.
            Answer(() => expression = (SmartComponent)GraphicComponentLibrary.Load(Path.Combine(AppConfiguration.ABBLibraryDirectory, @"Components\Expression.rslib"), true).RootComponent,
                certificate => Click(certificate, "button2"));
            // There are four faults: an illegal connection, an analog value of 20 above aiLevel's
            // maximum of 10, and the same invalid expression twice. Only three errors are
            // expected, so the repeated expression must be logged once.
            List<LogMessage> log = CommandTests.Log(() =>
            {
                new IOConnection(box, "do1", box, "nothing").Update();
                box.IOSignals["aoLevel"].Value = 20.0;
                expression.Properties["Expression"].Value = "1 +";
                expression.Properties["Expression"].Value = "1 +";
            });
            Assert.Equal(3, log.Count);
            Assert.StartsWith("Attempt to create illegal connection", log[0].Text);
            Assert.Equal("Box: Connection Box.aoLevel -> Box.aiLevel failed: Value is above the maximum - 10", log[1].Text);
            Assert.StartsWith("Expression: Exception occurred in Expression", log[2].Text);
            Assert.All(log, m => Assert.Equal(LogMessageSeverity.Error, m.Severity));
        }

        [Fact]
        public void ReplaceIdentifierReplacesWholeNamesOnly()
        {
            // Only the standalone a becomes b. The a inside ab and the a after Box. are both kept,
            // so a member access counts as part of a name.
            Assert.Equal("ab + b * Box.a", "ab + a * Box.a".ReplaceIdentifier("a", "b"));
        }
    }
}
