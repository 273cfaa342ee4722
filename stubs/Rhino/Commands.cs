// Plain stand-in for Rhino (RhinoCommon): only the members the plug-in calls, written from its callers; geometry that feeds the project's data is computed for real.
using System.Collections.Generic;

namespace Rhino.Commands
{
    /// <summary>What a command or a pick ended with.</summary>
    public enum Result
    {
        Success,
        Cancel,
        Nothing,
        Failure
    }

    /// <summary>How a command is run.</summary>
    public enum RunMode
    {
        Interactive,
        Scripted
    }

    /// <summary>
    /// A command. Each command registers itself when constructed (the plug-in loader constructs
    /// them); <see cref="RhinoApp.RunScript"/> runs one by its English name.
    /// </summary>
    public abstract class Command
    {
        internal static readonly List<Command> registered = new List<Command>();

        protected Command()
        {
            registered.Add(this);
        }

        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal Result Run(RhinoDoc doc)
        {
            return RunCommand(doc, RunMode.Interactive);
        }
    }
}
