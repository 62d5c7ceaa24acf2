/*
 * Prepares the host side of an example run and starts it: gives nine add-in command IDs their
 * captions, builds a sample station and makes it the active project, initializes
 * SmartComponentCommands, and then runs the main window's message loop. BuildStation assembles the
 * station from the inside out, creating each property through Property, and ends by saving a named
 * state of the cell with the station. Application.Run comes last because it returns only when the
 * window closes.
 */
using System;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABBInternal.StationLogic;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.Retained;
using RobotStudio.UI.SmartComponents;

namespace HostExample
{
    /// <summary>
    /// Does the host's part: builds a station as the host would load one, loads the add-in and
    /// shows the host's main window.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms needs its UI thread in a single-threaded apartment, and STAThread puts the
        /// entry thread there before any control is made.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The captions the host's command definitions give the add-in's commands.
            string[,] captions =
            {
                { "ToolProperties", "Properties" }, { "SmartComponentEditor", "Edit Component" },
                { "StationEditor", "Station Logic" }, { "ManageProjectStates", "Manage States" },
                { "CreateSmartComponent", "Smart Component" }, { "EmptySmartComponent", "Empty Smart Component" },
                { "SaveProjectState", "Save State..." }, { "SimulateObject", "Simulate" }, { "ProtectComponent", "Protect" },
            };
            // GetLength(0) is the number of rows, 9 here; each row pairs a command ID in column 0
            // with its caption in column 1, so "SaveProjectState" gets "Save State...".
            for (int i = 0; i < captions.GetLength(0); i++)
                CommandBarButton.FromID(captions[i, 0]).Caption = captions[i, 1];

            Project.ActiveProject = BuildStation();
            SmartComponentCommands.Initialize();
            // Application.Run blocks until this window closes; the cast gives Run the Form it
            // takes.
            Application.Run((Form)UIEnvironment.MainWindow);
        }

        /// <summary>
        /// A controller and a cell whose conveyor and sensor are joined by a connection and a
        /// binding; the controller's output drives the cell's input.
        /// </summary>
        static Station BuildStation()
        {
            Station station = new Station { Name = "Station1" };

            SmartComponent conveyor = new SmartComponent { Name = "Conveyor" };
            // Property reads its trailing arguments as key then value, so this gives one
            // attribute, MaxValue "1000", on a double that starts at 250.0.
            conveyor.Properties.Add(Property("Speed", typeof(double), 250.0, KnownAttributeKey.MaxValue, "1000"));
            conveyor.Properties.Add(Property("Length", typeof(double), 2000.0, KnownAttributeKey.Quantity, "Length"));
            conveyor.Properties.Add(Property("Parts", typeof(int), 0, KnownAttributeKey.MinValue, "0"));
            // With no attributes the params array is empty and Property adds none.
            conveyor.Properties.Add(Property("Running", typeof(bool), false));
            conveyor.IOSignals.Add(new IOSignal("diStart", IOSignalType.DigitalInput));
            conveyor.IOSignals.Add(new IOSignal("doAtEnd", IOSignalType.DigitalOutput));
            conveyor.IOSignals.Add(new IOSignal("aiLoad", IOSignalType.AnalogInput) { MinValue = 0, MaxValue = 50 });

            SmartComponent sensor = new SmartComponent { Name = "Sensor" };
            sensor.Properties.Add(Property("Range", typeof(double), 100.0, KnownAttributeKey.MaxValue, "5000"));
            // AllowedValues holds every choice in one string, split by a semicolon, and the
            // starting value "Auto" is one of them.
            sensor.Properties.Add(Property("Mode", typeof(string), "Auto", KnownAttributeKey.AllowedValues, "Auto;Manual"));
            sensor.IOSignals.Add(new IOSignal("diActive", IOSignalType.DigitalInput));
            sensor.IOSignals.Add(new IOSignal("doDetected", IOSignalType.DigitalOutput));

            SmartComponent cell = new SmartComponent { Name = "Cell" };
            cell.Properties.Add(Property("Label", typeof(string), "Infeed"));
            cell.IOSignals.Add(new IOSignal("diGrip", IOSignalType.DigitalInput));
            cell.IOSignals.Add(new IOSignal("goBatch", IOSignalType.DigitalGroupOutput));
            cell.GraphicComponents.Add(conveyor);
            cell.GraphicComponents.Add(sensor);
            cell.Connections.Add(new IOConnection(sensor, "doDetected", conveyor, "diStart"));
            // The binding runs from the conveyor's Length (2000.0) to the sensor's Range (100.0,
            // with a MaxValue of 5000); it is updated further down, once the station is complete.
            cell.Bindings.Add(new PropertyBinding(conveyor, "Length", sensor, "Range"));
            station.GraphicComponents.Add(cell);

            station.Irc5Controllers.Add(new RsIrc5Controller("Controller1", new[]
            {
                new RobRetainedIOSignal("doGripClose", RobIOSignalType.DigitalOutput),
                new RobRetainedIOSignal("diPartPresent", RobIOSignalType.DigitalInput),
                new RobRetainedIOSignal("aoSpeed", RobIOSignalType.AnalogOutput),
                new RobRetainedIOSignal("goProgram", RobIOSignalType.GroupOutput),
            }, new RsTask("T_ROB1")));
            station.IOSignals.Add(new IOSignal("diEmergencyStop", IOSignalType.DigitalInput));
            // Irc5Controllers is indexed through ToArray(), so [0] is the only controller, the one
            // added just above; the connection lives on the station because it joins two of the
            // station's children.
            station.Connections.Add(new IOConnection(station.Irc5Controllers.ToArray()[0], "doGripClose", cell, "diGrip"));
            foreach (PropertyBinding binding in cell.Bindings)
                binding.Update();

            // A state saved with the station: every property and signal value of the cell.
            StateTreeNode state = new StateTreeNode(cell, cell.Name, null, true);
            foreach (DynamicProperty p in cell.Properties)
                state.Children.Add(new StateTreeNode(ObjectStates.DynamicProperty, p.Name, null, true));
            foreach (IOSignal s in cell.IOSignals)
                state.Children.Add(new StateTreeNode(ObjectStates.IOSignal, s.Name, null, true));
            SavedStateHelper.SaveStates(station, state, "Initial", "The cell as loaded");
            return station;
        }

        /// <summary>
        /// Stores the type by full name, such as "System.Double"; attributes come as key, value,
        /// key, value, so an odd count makes attributes[i + 1] throw IndexOutOfRangeException.
        /// </summary>
        static DynamicProperty Property(string name, Type type, object value, params string[] attributes)
        {
            DynamicProperty property = new DynamicProperty(name, type.FullName);
            for (int i = 0; i < attributes.Length; i += 2)
                property.Attributes.Add(attributes[i], attributes[i + 1]);
            property.Value = value;
            return property;
        }
    }
}
