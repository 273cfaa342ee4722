using NLog;
using NLog.Targets;
using NLog.Targets.Wrappers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;

namespace CORE.CFD.Kernel
{
    /// <summary>
    /// Wraps one NLog LogFactory and its logger. The constructor loads the embedded configuration,
    /// and the static helpers retarget the "logfile" target at run time.
    /// </summary>
    public class Log
    {
        private readonly Logger logger;
        /// <summary>
        /// Logger object
        /// </summary>
        public Logger Logger
        {
            get { return logger; }
        }

        private LogFactory manager;
        /// <summary>
        /// Logger manager object
        /// </summary>
        public LogFactory Manager
        {
            get { return manager; }
            set { manager = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Log()
        {
            //  Create default logger
            this.manager = new LogFactory();
            // The logger is taken before the configuration is loaded. Assigning the factory's
            // Configuration afterwards also applies to this logger.
            this.logger = this.manager.GetCurrentClassLogger();

            //  Add default configuration - replace this to define any configurations or targets (i.e. substitute own file/path for logfile target)
            Log.SetNLogConfig(this.manager);
        }

        /// <summary>
        /// Copies the current log file into the given log path under a case-specific file name and points the logger to it
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="manager"></param>
        /// <param name="logPath"></param>
        /// <param name="caseName"></param>
        /// <param name="message"></param>
        public static void UpdateLogConfig(
            Logger logger,
            LogFactory manager,
            string logPath,
            string caseName,
            out string message)
        {
            // Get the current configuration
            NLog.Config.LoggingConfiguration config = manager.Configuration;

            // Find the file target
            Target fileTarget = config.FindTargetByName("logfile");
            // Both path helpers need a target named "logfile" in the loaded configuration. Without
            // one, they fail here before touching any path.
            if (fileTarget == null)
            {
                throw new Exception("Could not find target named: logfile");
            }

            FileTarget file = null;
            // if fileTarget is a AsyncTargetWrapper it will have a WrappedTarget of FileTarget
            var targetWrapper = fileTarget as WrapperTargetBase;
            // Only one level of wrapping is unwrapped. A FileTarget nested inside two wrappers
            // ends up null and is rejected below.
            if (targetWrapper == null)
            {
                // not wrapped - just a FileTarget
                file = fileTarget as FileTarget;
            }
            else
            {
                // wrapped in an AsyncTargetWrapper - get the WrappedTarget
                file = targetWrapper.WrappedTarget as FileTarget;
            }
            if (file == null)
            {
                throw new Exception("Could not get a FileTarget from " + fileTarget.GetType().ToString());
            }

            // Clean path of default logFile, keeping the colon of its drive letter
            string logFile = Regex.Replace(file.FileName.Render(LogEventInfo.CreateNullEvent()).Replace(':', '_'), @"^([A-Za-z])_(?=[\\/])", "$1:");

            //  Add text to file name of log txt
            string defaultLogFileExtended = logPath + "\\" + "GarvelioCFD_Simulation_" + caseName + ".log";

            // A logger that already writes to this case log is left as it is: the file would be
            // copied onto itself, and reassigning the configuration would rerun the handlers that
            // call this method.
            if (logFile == defaultLogFileExtended)
            {
                message = $"Log path set to: {logPath}";
                return;
            }

            // Check if directory exists, otherwise create it
            if (!Directory.Exists(logPath))
            {
                // The directory has to exist before the copy that follows. A case log that exists
                // already (a new Log pointed at it later) is kept and written to, not copied over.
                Directory.CreateDirectory(logPath);
            }

            // Copy default log file to new location
            if (!File.Exists(defaultLogFileExtended))
            {
                File.Copy(logFile, defaultLogFileExtended);
            }

            // Point to that file.
            file.FileName = defaultLogFileExtended;

            // reconfigure existing loggers to use changed targets
            manager.Configuration = config;
            // The target object was changed in place. Reassigning the configuration and
            // reconfiguring is what makes loggers already handed out write to the new file.
            manager.ReconfigExistingLoggers();

            // Log updated configuration details
            message = "Simulation Configuration Updated";
            logger.Info(message);
            // The out parameter holds only this last message, not the earlier one.
            message = $"Log path set to: {logPath}";
            logger.Info(message);
        }

        /// <summary>
        /// Settting default path to logging file
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="manager"></param>
        /// <param name="message"></param>
        public static void SetDefaultLogPath(
            Logger logger,
            LogFactory manager,
            out string message)
        {
            // Get the current configuration
            NLog.Config.LoggingConfiguration config = manager.Configuration;

            // Find the file target
            Target fileTarget = config.FindTargetByName("logfile");
            if (fileTarget == null)
            {
                throw new Exception("Could not find target named: logfile");
            }

            FileTarget file = null;
            // if fileTarget is a AsyncTargetWrapper it will have a WrappedTarget of FileTarget
            var targetWrapper = fileTarget as WrapperTargetBase;
            if (targetWrapper == null)
            {
                // not wrapped - just a FileTarget
                file = fileTarget as FileTarget;
            }
            else
            {
                // wrapped in an AsyncTargetWrapper - get the WrappedTarget
                file = targetWrapper.WrappedTarget as FileTarget;
            }
            if (file == null)
            {
                throw new Exception("Could not get a FileTarget from " + fileTarget.GetType().ToString());
            }

            // Get default folder from local APP data
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"/GarvelioCFD";

            //  Add text to file name of log txt
            var pathLog = folder + "/" + "GarvelioCFD_Log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";

            // Check if directory exists, otherwise create it
            if (!Directory.Exists(folder))
            {
                // The file name is fixed from the date at call time, for example
                // GarvelioCFD_Log_2024-03-05.log. It does not change at midnight until this method
                // runs again.
                Directory.CreateDirectory(folder);
            }

            // Point to that file.
            file.FileName = pathLog;

            // reconfigure existing loggers to use changed targets
            manager.Configuration = config;
            // Same in-place retargeting as UpdateLogConfig. The date-stamped name takes effect for
            // existing loggers only after this call.
            manager.ReconfigExistingLoggers();

            // Log updated configuration details
            message = "Simulation Configuration Updated";
            logger.Info(message);
            // This reports the folder, while UpdateLogConfig reports logPath. Neither reports the
            // full file name.
            message = $"Log path set to: {folder}";
            logger.Info(message);
        }

        /// <summary>
        /// Sets logging configuration stream to NLOG.config file
        /// </summary>
        /// <param name="manager"></param>
        public static void SetNLogConfig(LogFactory manager)
        {
            // Get XML stream from embedded source
            Stream stream = GetEmbeddedResourceStream(Assembly.GetExecutingAssembly(), "NLog.config");

            // Check if stream was obtained
            if (stream != null)
            {
                // Create XML reader from stream
                XmlReader reader = XmlReader.Create(stream);

                // Create a logging configuration from xml reader
                NLog.Config.LoggingConfiguration config = new NLog.Config.XmlLoggingConfiguration(reader, null);

                // Save configuration to log factory
                manager.Configuration = config;
            }
        }

        #region Utility
        /// <summary>        
        /// Find filename of any file ending as resourceFileName
        /// https://github.com/nlog/NLog/wiki/Configuration-file     
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="resourceFileName"></param>
        /// <returns></returns>
        private static Stream GetEmbeddedResourceStream(Assembly assembly, string resourceFileName)
        {
            // Matching is by suffix and ignores case, so a resource named, for example,
            // "Other.NLog.config" also counts as a match.
            List<string> resourceNames = assembly.GetManifestResourceNames()
                .Where(x => x.EndsWith(resourceFileName, StringComparison.OrdinalIgnoreCase)).ToList();
            // Zero or several matches return null. SetNLogConfig then leaves the factory's
            // configuration unchanged, and the later "logfile" lookups throw.
            if (resourceNames.Count == 1) return assembly.GetManifestResourceStream(resourceNames.Single());
            return null;
        }
        #endregion Utility
    }
}
