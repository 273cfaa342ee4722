/*
 * Runs the login page: it tracks the EULA checkbox, stores acceptance in a small JSON file under
 * the user's application-data folder, and on login authenticates and loads the projects page. The
 * constructor builds the file path and reads any stored acceptance through CheckCookie before the
 * commands are wired, so a returning user's acceptance is already set. HasUserAcceptedEULA lives
 * in IoC.Application rather than here, so other pages read the same flag. LogIn writes the file
 * only when the checkbox is ticked, then needs both that shared flag and a successful
 * authentication before it marks the user logged in.
 */
using CORE.CFD.Kernel;
using CORE.MVVM.Template.ViewModels;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;

namespace CORE.CFD.ViewModels
{
    public class LoginPageViewModel : BaseViewModel
    {
        private ICommand logInCommand;
        private bool eulaAgreed;
        /// <summary>
        /// Taken once from the application's central logs and passed into the cookie methods as an
        /// argument.
        /// </summary>
        private Logger logger = IoC.Application.CentralAppLogs.Logger;

        /// <summary>
        /// Both paths are empty until the constructor combines them, so the cookie methods only
        /// work after construction.
        /// </summary>
        private protected string folder = "";
        private protected string fileName = "";

        // Pipeline variable
        private ICFDContextPipeline _pipeline;

        // OBSERVABLE PROPERTIES
        public ICommand LogInCommand
        {
            get => logInCommand;
            set
            {
                if (Equals(logInCommand, value)) return;
                logInCommand = value;
                RaisePropertyChanged("LogInCommand");
            }
        }

        // URL GO TO EULA_TT
        public ICommand EULA_TT_RequestNavigate { get; }

        // URL GO TO EULA_SimScale
        public ICommand EULA_SimScale_RequestNavigate { get; }
        public string EULA_TT_URL => IoC.Application.EULA_TT_URL;
        public string EULA_SimScale_URL => IoC.Application.EULA_SimScale_URL;

        /// <summary>
        /// Reads and writes the application-wide flag, so setting it here also changes what
        /// ProjectsCentralViewModel sees; an unchanged value raises no notification.
        /// </summary>
        public bool HasUserAcceptedEULA
        {
            get => IoC.Application.HasUserAcceptedEULA;
            set
            {
                if (HasUserAcceptedEULA == value) return;
                IoC.Application.HasUserAcceptedEULA = value;
                RaisePropertyChanged("HasUserAcceptedEULA");
            }
        }

        /// <summary>
        /// Local checkbox state only; it reaches the shared flag and the file only when LogIn runs.
        /// </summary>
        public bool EULA_Agreed
        {
            get => eulaAgreed;
            set
            {
                if (eulaAgreed == value) return;
                eulaAgreed = value;
                RaisePropertyChanged("EULA_Agreed");
            }
        }

        // METHODS

        /// CONSTRUCTOR

        public LoginPageViewModel(ICFDContextPipeline pipeline)
        {
            _pipeline = pipeline;
            folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuadalorZennovan");
            fileName = Path.Combine(folder, "Nuada.CFD");
            // Needs fileName, so it comes after the path lines; a file that cannot be read is
            // logged and rethrown, which fails the constructor.
            CheckCookie(logger);
            LogInCommand = new RelayCommand(LogIn);
            EULA_TT_RequestNavigate = new RelayCommand(GoToEULA_TT);
            EULA_SimScale_RequestNavigate = new RelayCommand(GoToEULA_SimScale);
        }

        /// METHODS

        // Log in
        public void LogIn()
        {
            // An unticked box does not clear an earlier acceptance, so a stored acceptance alone
            // is enough to proceed.
            if (EULA_Agreed)
            {
                HasUserAcceptedEULA = true;
                AddCookie(logger);
            }

            // Because of short-circuit evaluation, Authenticate is not called at all while the
            // EULA is unaccepted.
            if (HasUserAcceptedEULA && Authenticate())
            {
                IoC.Application.IsUserLoggedIn = true;
                IoC.Application.LoadingContent(LoadingID.ProjectsCentral);
            }
        }

        // URL GO TO EULA_TT
        private void GoToEULA_TT()
        {
            IoC.Application.GoToEULA_TT();
        }

        // URL GO TO EULA_SimScale
        private void GoToEULA_SimScale()
        {
            IoC.Application.GoToEULA_SimScale();
        }

        // AUTHENTICATE
        private bool Authenticate()
        {
            // The call returns nothing; the outcome is read afterwards from AuthSuccess.
            IoC.Application.Authenticate();
            return IoC.Application.AuthSuccess;
        }

        // COOKIE
        /// <summary>
        /// Add cookie file
        /// </summary>
        private void AddCookie(Logger logger)
        {
            // One entry whose key must match the key CheckCookie looks up.
            var properties = new Dictionary<string, bool>
            {
                { "EULA Accepted", HasUserAcceptedEULA}
            };

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            var serializer = new JsonSerializer();

            // This StreamWriter constructor overwrites any existing file rather than appending.
            using (StreamWriter file = new StreamWriter(fileName))
            using (JsonWriter writer = new JsonTextWriter(file))
            {
                serializer.Serialize(writer, properties);
            }

            logger.Info("EULA Accepted"); // Log Event
        }

        /// <summary>
        /// Check cookie file
        /// </summary>
        private void CheckCookie(Logger logger)
        {
            var key = "EULA Accepted";

            if (File.Exists(fileName))
            {
                try
                {
                    var serializer = new JsonSerializer();

                    using (StreamReader file = File.OpenText(fileName))
                    {
                        var sessionValues = (Dictionary<string, bool>)serializer
                            .Deserialize(file, typeof(Dictionary<string, bool>));
                        // A file without the key leaves the shared flag unchanged.
                        if (sessionValues.ContainsKey(key))
                        {
                            HasUserAcceptedEULA = sessionValues[key];
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Message);
                    // Rethrows after logging, so the caller still sees the original exception.
                    throw;
                }
            }
        }
    }
}
