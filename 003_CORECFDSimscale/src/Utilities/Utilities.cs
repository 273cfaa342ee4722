using System;
using System.Collections.Generic;
using System.Linq;
using SimScale.Sdk.Api;
using SimScale.Sdk.Client;
using SimScale.Sdk.Model;
using RestSharp;
using System.Net.Sockets;

using static CORE.CFD.Kernel.Utilities;

using CORE.CFD.Simscale.SimScale_Project;
using NLog;

namespace CORE.CFD.Simscale.Utilities
{
    public class Utilities
    {
        public static bool TestAuthentication(out string message, bool quickTest, Logger centralLogger)
        {
          bool authentication = false;
          // The message is always left empty here; failure detail is only reported through the
          // logger inside ListProjects.
          message = "";

          // Access counts as confirmed whenever a project list comes back, even an empty one; only
          // a null list means failure.
          List<SimScaleProject> projects = Simscale_Projects.ListProjects(centralLogger: centralLogger, filterName: null, quickTest: quickTest);
          
          if (projects != null)
          {
            authentication = true;
          }

          return authentication;
        }

    /// <summary>
        /// Checks and returns authentication for Simscale API. 
        /// Returns null if Simscale API Key or URL not available.
        /// </summary>
        public static SimScale.Sdk.Client.Configuration CheckAuthAndGetConfig(out string message, NLog.Logger logger)
        {
            string apiKeyHeader = "X-API-KEY";
            string key = System.Environment.GetEnvironmentVariable("SIMSCALE_API_KEY");
            string url = System.Environment.GetEnvironmentVariable("SIMSCALE_API_URL");


            // The two placeholder strings are treated like a missing variable so that an unedited
            // settings template never reaches the service.
            if (key == null || url == null || key == "Your API Key goes here..." || key == "Please provide your input...")
            {
              message = "No API Key or URL available - Ensure you have access to run simulations on Simscale!";
              logger.Error(message);
              return null;
            }

            // The version segment is appended to the given URL, so the URL must not end in a slash
            // or already carry "/v0".
            Configuration config = new Configuration
            {
                BasePath = url + "/v0",
                ApiKey = { { apiKeyHeader, key } }            //Create API key
            };

            if (config != null)
            {
                message = "Successfully created API Configuration";
            }
            else
            {
                message = "Configuration not succesful!";
            }
            logger.Info(message);
            return config;
        }

        /// <summary>
        /// Formats error message from Simscale API specifically so that the message is readable for non-technical professionals
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static string FormatSimscaleError(string message)
        {
            string[] lines = message.Split('\n');

            // Single-line text or text without a "message" field is returned unchanged.
            if (lines.Length > 1 && message.Contains("message"))
            {
                //Whilst we shouldn't really dissect the actual message (unless we're using it for debugging purposes as it's a clear way of telling us where the issue is)
                //Focus instead on the error code so that we don't have to deal with the incredibly varied error message text outputs
                //Also, this is more of a user experience type thing

                List<string> messages = lines.Where(s => s.Contains("message")).ToList();
                // A text without a "severity" or "code" line gives an empty severity or code.
                string severity = lines.FirstOrDefault(s => s.Contains("severity")) ?? "";
                string code = lines.FirstOrDefault(s => s.Contains("code")) ?? "";

                // The heading is the first line up to its first colon, for example "Error calling
                // X: {" becomes "Error calling X".
                message = lines[0];
                lines = message.Split(':');
                message = lines[0];

                for (int i = 0; i < messages.Count; i++)
                {
                    string temp = messages[i];
                    lines = temp.Split(':');
                    // Only the text after the last colon is kept, stripped of quotes and commas,
                    // so "message": "Bad input", yields "Bad input".
                    temp = lines[lines.Length - 1];
                    temp = temp.Trim().Replace("\"", "").Replace(",", "");
                    message += " : " + temp;
                }

                lines = severity.Split(':');
                severity = lines[lines.Length - 1];
                severity = severity.Trim().Replace("\"", "").Replace(",", "");

                message = "Simscale " + severity + " : " + message;

                lines = code.Split(':');
                code = lines[lines.Length - 1];
                code = code.Trim().Replace("\"", "").Replace(",", "");

                // A not-authorized code replaces all the parsed detail with fixed guidance text.
                if (code.Equals("not-authorized"))
                {
                    message = "It appears you don't have the correct API access on your account which restricts you from starting new simulations or reading an existing project. Please get in touch with sales@simscale.com to make sure your account settings are correct";

                }


            }
            return message;
        }
    }
}
