/*
 * Checks parts of the component designer that run without a window: how VmIOSignal sorts signal
 * types into inputs and outputs, how VmDynamicProperty shortens a long value in its display name,
 * how PathFinder2 routes a connector line around a box, and where ConnectorInfo.GetOffsetPoint
 * places a point beside the item. Each test builds its inputs directly and checks the computed
 * result.
 */
using System.Collections.Generic;
using System.Windows;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.UI.SmartComponents;
using Xunit;

namespace SmartComponents.Tests
{
    public class DesignViewTests
    {
        /// <summary>
        /// VmComponent itself can't load under Mono (its ImageSource field needs PresentationCore),
        /// so this checks the direction rule its AddSignal sorts by.
        /// </summary>
        [Fact]
        public void SignalDirectionSortsInputsFromOutputs()
        {
            // Group types are included on both sides, so the split must go by direction alone, not
            // by whether a signal is digital, analog or a group.
            var inputs = new[] { IOSignalType.DigitalInput, IOSignalType.AnalogInput, IOSignalType.DigitalGroupInput };
            var outputs = new[] { IOSignalType.DigitalOutput, IOSignalType.AnalogOutput, IOSignalType.DigitalGroupOutput };

            Assert.All(inputs, t => Assert.True(new VmIOSignal(new IOSignal("s", t)).IsInput));
            Assert.All(outputs, t => Assert.False(new VmIOSignal(new IOSignal("s", t)).IsInput));
        }

        [Fact]
        public void PropertyDisplayNameShortensALongValue()
        {
            var sc = new SmartComponent { Name = "A" };
            var prop = new DynamicProperty("P", "System.String");
            sc.Properties.Add(prop);
            // The value is 25 characters long, and the expected name keeps only its first 20,
            // "abcdefghijklmnopqrst", followed by "...".
            prop.Value = "abcdefghijklmnopqrstuvwxy";

            var vm = new VmDynamicProperty(prop);

            Assert.Equal("P (abcdefghijklmnopqrst...)", vm.DisplayName);
            vm.Dispose();
        }

        [Fact]
        public void PathGoesAroundABoxTheShorterWay()
        {
            // The line at y 100 meets the box inflated to y 60..130: over the top is 40 away,
            // under the bottom 30.
            var from = new ConnectorInfo { Position = new Point(0, 100), Orientation = ConnectorOrientation.Right };
            var to = new ConnectorInfo { Position = new Point(300, 100), DesignerItemLeft = 300, Orientation = ConnectorOrientation.Left };

            // The box spans y 70 to 120, so the straight line at y 100 crosses it and the path
            // must go round it.
            List<Point> path = PathFinder2.FindPath(from, to, new[] { new Rect(100, 70, 100, 50) }, 0);

            // The path is expected to pass at y 130, the inflated bottom, and never above y 100,
            // so it takes the lower side, 30 away instead of 40.
            Assert.Contains(path, p => p.Y == 130);
            Assert.DoesNotContain(path, p => p.Y < 100);
        }

        [Fact]
        public void OffsetPointStepsOutFromTheItemSide()
        {
            // The item spans x 100 to 140 and y 50 to 70, and the connector sits at (130, 65) on
            // it.
            var info = new ConnectorInfo { DesignerItemLeft = 100, DesignerItemTop = 50, DesignerItemSize = new Size(40, 20), Position = new Point(130, 65) };
            // Every call changes the orientation of the same info, so each assertion below sees
            // only the side it sets.
            Point At(ConnectorOrientation side) { info.Orientation = side; return info.GetOffsetPoint(5); }

            // With an offset of 5, Left gives 100 - 5 = 95 and Right 140 + 5 = 145, keeping y 65;
            // Top gives 50 - 5 = 45 and Bottom 70 + 5 = 75, keeping x 130.
            Assert.Equal(new Point(95, 65), At(ConnectorOrientation.Left));
            Assert.Equal(new Point(145, 65), At(ConnectorOrientation.Right));
            Assert.Equal(new Point(130, 45), At(ConnectorOrientation.Top));
            Assert.Equal(new Point(130, 75), At(ConnectorOrientation.Bottom));
        }
    }
}
