// Stand-in for the host program's API: a controller's configuration and robot API types (not the
// host's code). The controller is a device: only its configured signals are known.
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.Retained;

namespace RobotStudio.Services.RobApi
{
    public enum RobIOSignalType { DigitalInput, DigitalOutput, AnalogInput, AnalogOutput, GroupInput, GroupOutput }

    public class RobApiException : Exception
    {
        public RobApiException(string message) : base(message) { }
    }
}

namespace RobotStudio.Services.RobApi.Retained
{
    public class RobRetainedIOSignal
    {
        public RobRetainedIOSignal(string name, RobIOSignalType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public RobIOSignalType Type { get; }

        public override string ToString() => Name;
    }
}

namespace RobotStudio.Services.Controller
{
    public static class VcManager
    {
        public static VcConfigurationData GetConfigData(RsIrc5Controller controller)
        {
            return controller == null ? null : new VcConfigurationData(new IOConfigurationData(controller.ConfiguredSignals));
        }
    }

    public class VcConfigurationData
    {
        internal VcConfigurationData(IOConfigurationData ioConfiguration) => IOConfiguration = ioConfiguration;

        public IOConfigurationData IOConfiguration { get; }
    }

    public class IOConfigurationData
    {
        internal IOConfigurationData(IEnumerable<RobRetainedIOSignal> signals) => Signals = signals;

        public IEnumerable<RobRetainedIOSignal> Signals { get; }

        public RobRetainedIOSignal GetSignal(string name) => Signals.FirstOrDefault(s => s.Name == name);
    }
}
