// Plain stand-in for Rhino (RhinoCommon): only the members the plug-in calls, written from its callers; geometry that feeds the project's data is computed for real.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Commands;
using Rhino.DocObjects.Tables;

namespace Rhino
{
    /// <summary>Units of a model.</summary>
    public enum UnitSystem
    {
        Millimeters,
        Centimeters,
        Meters,
        Kilometers,
        Inches,
        Feet
    }

    /// <summary>
    /// A Rhino document: layers, objects and a view. An example or a test fills it (Layers.Add,
    /// Objects.AddMesh/AddBrep/AddExtrusion/AddPoint with ObjectAttributes.LayerIndex); a new one
    /// made active with <c>RhinoDoc.ActiveDoc = RhinoDoc.Create(null)</c> starts empty.
    /// </summary>
    public class RhinoDoc
    {
        private static RhinoDoc activeDoc;
        private static uint lastSerialNumber;

        private RhinoDoc()
        {
            RuntimeSerialNumber = ++lastSerialNumber;
            Objects = new ObjectTable(this);
            Layers = new LayerTable(this);
            Views = new ViewTable(this);
        }

        /// <summary>The document the user works in; an empty one is made on first use.</summary>
        public static RhinoDoc ActiveDoc
        {
            get { return activeDoc ?? (activeDoc = new RhinoDoc()); }
            set { activeDoc = value; }
        }

        /// <summary>A new empty document in metres (the template is not read); it is not made active.</summary>
        public static RhinoDoc Create(string modelTemplateFileName)
        {
            return new RhinoDoc();
        }

        /// <summary>The number that panels are given to know their document.</summary>
        public uint RuntimeSerialNumber { get; }

        public ObjectTable Objects { get; }
        public LayerTable Layers { get; }
        public ViewTable Views { get; }

        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Meters;

        /// <summary>The name of the model's units, e.g. "m" abbreviated, "Meters" capitalised in full.</summary>
        public string GetUnitSystemName(bool modelUnits, bool capitalize, bool singular, bool abbreviate)
        {
            string[] abbreviations = { "mm", "cm", "m", "km", "in", "ft" };
            string[] names = { "millimeter", "centimeter", "meter", "kilometer", "inch", "foot" };
            string[] plurals = { "millimeters", "centimeters", "meters", "kilometers", "inches", "feet" };
            int i = (int)ModelUnitSystem;
            if (abbreviate)
            {
                return abbreviations[i];
            }
            string name = singular ? names[i] : plurals[i];
            return capitalize ? char.ToUpperInvariant(name[0]) + name.Substring(1) : name;
        }
    }

    /// <summary>The application: its command line, scripts, and a record of plug-in, command, panel and pick calls.</summary>
    public static class RhinoApp
    {
        /// <summary>
        /// The calls made on the stand-in's application side, in order, one line each, e.g.
        /// <c>PlugIn.LoadPlugIn CORE.CFD.Rhinoceros.CoreCFDRhinoPlugin</c>,
        /// <c>Command.RunCommand NuadaCFD</c>, <c>Panels.OpenPanel 1afec794-...</c>,
        /// <c>RhinoGet.GetPoint "Select a point..." Cancel</c>.
        /// </summary>
        public static List<string> Calls { get; } = new List<string>();

        internal static void Record(string call)
        {
            Calls.Add(call);
        }

        /// <summary>Writes the line to the console.</summary>
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Runs the registered command whose English name is the script (a leading "_" or "!" is
        /// ignored) on the active document; true when it returns Success.
        /// </summary>
        public static bool RunScript(string script, bool echo)
        {
            string name = (script ?? "").Trim().TrimStart('!', ' ', '_');
            Command command = Command.registered.LastOrDefault(c => c.EnglishName == name);
            Record("Command.RunCommand " + name + (command == null ? " (unknown command)" : ""));
            return command != null && command.Run(RhinoDoc.ActiveDoc) == Result.Success;
        }
    }
}
