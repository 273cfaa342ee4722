// Plain stand-in for Rhino (RhinoCommon): only the members the plug-in calls, written from its callers; geometry that feeds the project's data is computed for real.
using System;
using System.Linq;
using System.Reflection;
using Rhino.Commands;

namespace Rhino.PlugIns
{
    /// <summary>When Rhino loads a plug-in.</summary>
    public enum PlugInLoadTime
    {
        Disabled,
        AtStartup,
        WhenNeeded
    }

    /// <summary>The outcome of a plug-in's OnLoad.</summary>
    public enum LoadReturnCode
    {
        Success,
        ErrorShowDialog,
        ErrorNoDialog
    }

    /// <summary>A plug-in: Rhino constructs it, calls OnLoad, then constructs its commands.</summary>
    public abstract class PlugIn
    {
        public virtual PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;

        protected virtual LoadReturnCode OnLoad(ref string errorMessage)
        {
            return LoadReturnCode.Success;
        }

        /// <summary>
        /// Loads the plug-in of an assembly as Rhino does: constructs its PlugIn class, calls
        /// OnLoad, and when that succeeds constructs each of its commands. Returns the plug-in.
        /// </summary>
        public static PlugIn LoadPlugIn(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types that cannot load here (those built on WPF under Mono) are left out.
                types = e.Types.Where(t => t != null).ToArray();
            }
            Type type = types.First(t => Is<PlugIn>(t));
            PlugIn plugIn = (PlugIn)Activator.CreateInstance(type);
            RhinoApp.Record("PlugIn.LoadPlugIn " + type.FullName + " " + plugIn.LoadTime);
            string message = string.Empty;
            LoadReturnCode code = plugIn.OnLoad(ref message);
            RhinoApp.Record("PlugIn.OnLoad " + code);
            if (code == LoadReturnCode.Success)
            {
                foreach (Type command in types.Where(t => Is<Command>(t)))
                {
                    Activator.CreateInstance(command);
                }
            }
            return plugIn;
        }

        /// <summary>Whether the type is a concrete T; false for a type that cannot load here.</summary>
        private static bool Is<T>(Type type)
        {
            try
            {
                return typeof(T).IsAssignableFrom(type) && !type.IsAbstract;
            }
            catch (TypeLoadException)
            {
                return false;
            }
            catch (System.IO.FileNotFoundException)
            {
                return false;
            }
        }
    }
}
