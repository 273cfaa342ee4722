/*
 * Handles the first setup page, where the user enters an API key. AppSetupCommand runs AppSetup,
 * which needs the application's EULA flag to be set before it calls Authenticate. Authenticate
 * writes the key and URL into environment variables and runs the shared authentication test. The
 * test's result is stored on IoC.Application.AuthSuccess and decides whether the app moves on to
 * the projects page. GetAPICommand hands off to the application's own GetAPIKey.
 */
using CORE.CFD.Kernel;
using CORE.CFD.Simscale.Utilities;
using CORE.MVVM.Template.ViewModels;
using System;
using System.Windows.Input;

namespace CORE.CFD.ViewModels
{
    public class AppSetupViewModel : BaseViewModel
    {
        #region Private Fields

        private ICommand appSetupCommand;
        private ICommand getAPICommand;

        #endregion Private Fields

        #region Web Commands

        private string _APIKey;
        private readonly ICFDContextPipeline _pipeline;
        public ICommand AppSetupCommand
        {
            get
            {
                return appSetupCommand;
            }
            set
            {
                if (Equals(appSetupCommand, value)) return;
                appSetupCommand = value;
                RaisePropertyChanged("AppSetupCommand");
            }
        }

        public ICommand GetAPICommand
        {
            get
            {
                return getAPICommand;
            }
            set
            {
                if (Equals(getAPICommand, value)) return;
                getAPICommand = value;
                RaisePropertyChanged("GetAPICommand");
            }
        }
        public string APIKey
        {
            get
            {
                return _APIKey;
            }
            set
            {
                if (string.Equals(_APIKey, value, StringComparison.Ordinal)) return;
                _APIKey = value;
                RaisePropertyChanged("APIKey");
            }
        }

        public string APIUrl
        {
            get;
        }

        #endregion Web Commands

        private NLog.Logger centralLogger = IoC.Application.CentralAppLogs.Logger;

        public AppSetupViewModel(ICFDContextPipeline pipeline)
        {
            // The key starts as a placeholder text that Authenticate treats like an empty key, so
            // nothing is written to the environment until the user replaces it.
            APIKey = "Your API Key goes here...";
            APIUrl = "https://api.simscale.com";

            _pipeline = pipeline;
            AppSetupCommand = new RelayCommand(AppSetup);
            GetAPICommand = new RelayCommand(GetAPIKey);
        }

        /// <summary>
        /// The &amp;&amp; stops early: when the EULA has not been accepted, Authenticate is not
        /// called and no environment variables are written.
        /// </summary>
        public void AppSetup()
        {
            // Go to your Projects View if the authentication succeeds.
            if (IoC.Application.HasUserAcceptedEULA && Authenticate(APIKey, APIUrl))
                IoC.Application.GoToPage<ProjectsCentralViewModel>();
        }

        public void GetAPIKey()
        {
            IoC.Application.GetAPIKey();
        }

        private bool Authenticate(string APIKey, string APIUrl)
        {
            bool success = true;
            var errorMessage = "";
            // A null or empty key or URL, or either placeholder text, keeps the values out of the
            // environment.
            if (string.IsNullOrEmpty(APIKey) || string.IsNullOrEmpty(APIUrl)
                || APIKey == "Your API Key goes here..." || APIKey == "Please provide your input...")
                success = false;

            if (success)
            {
                // The User target keeps the values for later sessions, while the Process target
                // makes them visible to the running process, which does not pick up the user-level
                // change by itself.
                Environment.SetEnvironmentVariable("SIMSCALE_API_KEY", APIKey, EnvironmentVariableTarget.User);
                Environment.SetEnvironmentVariable("SIMSCALE_API_URL", APIUrl, EnvironmentVariableTarget.User);
                Environment.SetEnvironmentVariable("SIMSCALE_API_KEY", APIKey, EnvironmentVariableTarget.Process);
                Environment.SetEnvironmentVariable("SIMSCALE_API_URL", APIUrl, EnvironmentVariableTarget.Process);
            }

            // The test's result replaces the earlier check and is stored on the application as
            // AuthSuccess before it is returned to AppSetup.
            success = Simscale.Utilities.Utilities.TestAuthentication(out errorMessage, true, centralLogger);

            IoC.Application.AuthSuccess = success;
            return success;
        }
    }
}
