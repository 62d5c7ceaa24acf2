// Stand-in for the host program's API: component libraries, naming and the simulated objects
// (not the host's code).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using RobotStudio.Services.Modeling;

namespace ABB.Robotics.RobotStudio.Stations
{
    /// <summary>
    /// A library file here is XML: a SmartComponent element (Name, CodeBehind) holding
    /// DynamicProperty (Name, Type, Value, ReadOnly, Description; Attribute children with Key and
    /// Value), IOSignal (Name, Type) and child SmartComponent elements.
    /// </summary>
    public class GraphicComponentLibrary
    {
        GraphicComponentLibrary(GraphicComponent root)
        {
            RootComponent = root;
            root.Library = this;
        }

        public GraphicComponent RootComponent { get; }

        public static GraphicComponentLibrary Load(string path, bool readOnly)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            return new GraphicComponentLibrary(ReadComponent(doc.DocumentElement));
        }

        static SmartComponent ReadComponent(XmlElement e)
        {
            SmartComponent sc = new SmartComponent { Name = e.GetAttribute("Name"), CodeBehindLocation = e.GetAttribute("CodeBehind") };
            foreach (XmlElement p in e.SelectNodes("DynamicProperty"))
            {
                DynamicProperty prop = new DynamicProperty(p.GetAttribute("Name"), p.GetAttribute("Type"))
                {
                    ReadOnly = p.GetAttribute("ReadOnly") == "true",
                    Description = p.GetAttribute("Description"),
                };
                foreach (XmlElement a in p.SelectNodes("Attribute"))
                    prop.Attributes.Add(a.GetAttribute("Key"), a.GetAttribute("Value"));
                if (p.HasAttribute("Value"))
                    prop.Value = p.GetAttribute("Value");
                sc.Properties.Add(prop);
            }
            foreach (XmlElement s in e.SelectNodes("IOSignal"))
                sc.IOSignals.Add(new IOSignal(s.GetAttribute("Name"), (IOSignalType)Enum.Parse(typeof(IOSignalType), s.GetAttribute("Type"))));
            foreach (XmlElement c in e.SelectNodes("SmartComponent"))
                sc.GraphicComponents.Add(ReadComponent(c));
            CodeBehindManager.Load(sc);
            return sc;
        }
    }

    public static class NamingManager
    {
        /// <summary>The type's name and the first number no sibling's name has, such as SmartComponent_2.</summary>
        public static string GetUniqueNameForType(Type type, IHasGraphicComponents parent)
        {
            for (int i = 1; ; i++)
            {
                string name = type.Name + "_" + i;
                if (!parent.GraphicComponents.Any(c => c.Name == name))
                    return name;
            }
        }
    }

    public static class Simulator
    {
        public static SimulationConfiguration ActiveConfiguration { get; } = new SimulationConfiguration();
    }

    public class SimulationConfiguration
    {
        public List<ProjectObject> SimulatedObjects { get; } = new List<ProjectObject>();
    }
}
