/*
 * Checks that the property dialog and the delete question take their texts and layout from
 * resources. The dialog must offer the double type, give every label a text and have nonzero
 * widths. The delete prompt's title must name the signal.
 */
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.UI.SmartComponents;
using Xunit;
using static SmartComponents.Tests.TestHost;

namespace SmartComponents.Tests
{
    /// <summary>The texts and layouts the add-in reads from its resources.</summary>
    public class ResourceTests
    {
        [Fact]
        public void PropertyDialogShowsItsLabelsAndTypeList()
        {
            NewStation(out SmartComponent box);
            PropertyControl dialog = new PropertyControl(box, null);
            Assert.Contains(typeof(double), Find<ComboBox>(dialog, "_comboBoxType").Items.Cast<object>());
            Assert.All(dialog.Controls.OfType<Label>(), label => Assert.NotEmpty(label.Text));
            Assert.True(dialog.Width > 0 && Find<TextBox>(dialog, "_textBoxID").Width > 0);
        }

        [Fact]
        public void DeleteQuestionNamesTheItem()
        {
            Station station = NewStation(out SmartComponent box);
            station.Connections.Add(new IOConnection(box, "do1", box, "di1"));
            string title = null;
            // The handler records the question's title and then cancels, so nothing is deleted and
            // only the title is checked.
            Answer(() => Helpers.DeleteSignalsAndConnections(box, new[] { "do1" }), question =>
            {
                title = question.Text;
                Click(question, "Cancel");
            });
            Assert.Equal("Delete do1", title);
        }
    }
}
