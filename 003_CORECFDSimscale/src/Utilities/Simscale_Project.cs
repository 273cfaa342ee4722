/*
 * Creates the SimScale project that later uploads, setup and runs need, and reads an existing
 * project back by ID. Both methods catch only ApiException, log the outcome and report it through
 * a bool and an out message.
 */
using System.IO;
using NLog;

using SimScale.Sdk.Api;
using SimScale.Sdk.Client;
using SimScale.Sdk.Model;

using CORE.CFD.Kernel;

namespace CORE.CFD.Simscale.Utilities
{
    class Simscale_Project
    {
        /// <summary>
        /// Create a simulation project.  Required for all uploading, setup, and running of simulations.
        /// </summary>
        /// <param name="caseCompiled"></param>
        /// <param name="projectApi"></param>
        /// <param name="project"></param>
        /// <returns></returns>
        public static bool CreateProject(CaseCompiled caseCompiled, ProjectsApi projectApi, Logger logger, out string message, out Project project)
        {
            var projectName = caseCompiled.CaseName;
            DirectoryInfo di = new DirectoryInfo(caseCompiled.ExportPath);
            // With an ExportPath of C:\runs\caseA the description becomes "caseA - Incompressible
            // LBM via CSharp SDK", while the project name is CaseName.
            var projectDescription = di.Name + " - Incompressible LBM via CSharp SDK";

            project = new Project(null, null, projectName, projectDescription);
            try
            {
                // The local object is replaced by the one the API returns, and that object carries
                // the ProjectId.
                project = projectApi.CreateProject(project);
            }
            catch (ApiException e)
            {
                message = Utilities.FormatSimscaleError(e.Message);
                logger.Error(message);
                return false;
            }
            if( project != null)
            {
                var projectId = project.ProjectId;
                message = "Successfully created the project";
                logger.Info(message);
                logger.Info("projectId: {id}", projectId);

                return true;
            }
            else
            {
                message = "Project creation unsuccessful, please try again...";
                logger.Warn(message);
                return false;
            }
            
        }

        public static bool ReadProject(ProjectsApi projectApi, string projectId, Logger logger, out string message, out Project project)
        {
            try
            {
                // Read project
                project = projectApi.GetProject(projectId);
                // The fetched project is written back unchanged. If either call throws, project is
                // set to null.
                projectApi.UpdateProject(projectId, project);
            }
            catch (ApiException e)
            {
                message = Utilities.FormatSimscaleError(e.Message);
                logger.Error(message);
                project = null;
                return false;
            }
            
            message = "Successfully read and updated the project";
            logger.Info(message);

            return true;
        }
    }
}
