using CORE.CFD.Kernel;
using CORE.CFD.Simscale.SimScale_Project;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace CORE.CFD.ViewModels
{
    public class BackgroundTaskModel
    {
        /// <summary>
        /// Builds a tile for every project found, publishes the list to the main view model, then
        /// signals completion. Being async void, exceptions escape to the synchronization context
        /// instead of the caller, and onProgressChanged is never invoked.
        /// </summary>
        public async void FetchProjectsRunningTask(Action onProgressChanged, Action onComplete, Log logs, bool quickTest, ICFDContextPipeline pipeline)
        {
            ObservableCollection<ProjectTileViewModel> projects = new ObservableCollection<ProjectTileViewModel>();
            /*
             * Waits until the Task is completed
             * Run() method execute code from MainWindow UI
             * Each await waits for a running task to complete
             * until the Thread is complete
             */
            await Task.Run(() =>
            {
                //get the projects below parent
                List<SimScaleProject> foundParents = Simscale.Simscale_Projects.ListProjects(logs.Logger, null, quickTest);
                // A null list from ListProjects leaves the collection empty, so the tile list is
                // cleared instead of failing.
                if (foundParents != null)
                    foreach (SimScaleProject ssp in foundParents)
                    {
                        ProjectTileViewModel vm = new ProjectTileViewModel(pipeline, ssp);
                        projects.Add(vm);
                    }

                // Setters and onComplete run on the thread-pool thread inside Task.Run, so
                // anything bound to them or done in onComplete must tolerate a non-UI thread.
                IoC.Application.Projects = new ObservableCollection<ProjectTileViewModel>();
                IoC.Application.Projects = projects;
                // A listing that came back, even an empty one, means the service took the key.
                if (foundParents != null)
                    IoC.Application.AuthSuccess = true;

                //Will only trigger if the Thread is over
                //with actual data being passed
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Fetches a project's setups and runs, builds the setup, run and result tree, and stores
        /// everything on the main view model. As with the project fetch, this runs off the UI
        /// thread and onProgressChanged is never called.
        /// </summary>
        public async void DeconstructProjectRunningTask(Action onProgressChanged, Action onComplete, SimScaleProject project, Log logs)
        {
            /*
             * Waits until the Task is completed
             * Run() method execute code from MainWindow UI
             * Each await waits for a running task to complete
             * until the Thread is complete
             */
            await Task.Run(() =>
            {
                var parentId = "";
                var parentName = "";
                var location = "";
                // These start empty and are passed as out, so DeconstructProject replaces them.
                List<SimScaleSimulationSetup> currentSimulationSetups = new List<SimScaleSimulationSetup>();
                List<SimScaleSimulationRun> currentSimulationRuns = new List<SimScaleSimulationRun>();
                List<SimScaleSimulationGeometry> currentSimulationGeometries = new List<SimScaleSimulationGeometry>();
                Dictionary<Guid?, List<SimScaleResult>> currentSimulationRunResults = new Dictionary<Guid?, List<SimScaleResult>>();

                //get simulations
                Simscale.Simscale_Projects.DeconstructProject(project, logs.Logger, out parentId, out parentName, out currentSimulationSetups, out currentSimulationGeometries, out currentSimulationRuns, out location);

                // Setups go in first because runs are only attached to setups already in the tree.
                ProjectTreeViewModel projectTree = new ProjectTreeViewModel(project);

                foreach (SimScaleSimulationSetup setup in currentSimulationSetups)
                {
                    SimulationSetupViewModel simulationSetup = new SimulationSetupViewModel();
                    simulationSetup.SetupName = setup.Name;
                    simulationSetup.SetupId = setup.Id;

                    projectTree.SimulationSetups.Add(simulationSetup);
                }

                foreach (SimScaleSimulationRun run in currentSimulationRuns)
                {
                    SimulationRunViewModel simulationRun = new SimulationRunViewModel();
                    simulationRun.RunName = run.Name;
                    simulationRun.RunId = run.Id;
                    var runSetupName = run.SetupName;
                    var runSetupId = run.SetupId;

                    string messagesLocation = "";
                    var results = new List<SimScaleResult>();
                    string solverStatus = null;
                    // One call per run, so a project with N runs costs N sequential fetches inside
                    // this task.
                    Simscale.Simscale_Projects.DeconstructRun(run, logs.Logger, out messagesLocation, out results, out solverStatus, out location);
                    foreach (SimScaleResult result in results)
                    {
                        RunResultViewModel vm = new RunResultViewModel();
                        vm.ResultName = result.Name;
                        vm.ResultId = result.Id;
                        vm.Result = result;
                        simulationRun.Results.Add(vm);
                    }

                    // A run is attached only when both setup name and setup id match; if nothing
                    // matches, the run stays out of the tree yet its results still get stored.
                    // Every duplicate setup that matches receives the same run instance.
                    foreach (SimulationSetupViewModel setup in projectTree.SimulationSetups)
                    {
                        // Throws when a setup has a null name.
                        if (setup.SetupName.Equals(runSetupName))
                        {
                            if (setup.SetupId.Equals(runSetupId))
                            {
                                setup.SimulationRuns.Add(simulationRun);
                            }
                        }
                    }
                    // Keyed by run id; a repeated id overwrites the earlier results.
                    currentSimulationRunResults[run.Id] = results;
                }

                // The tree is assigned last, after the lists and results it depends on.
                IoC.Application.SelectedProjectSetups = currentSimulationSetups;
                IoC.Application.SelectedProjectRuns = currentSimulationRuns;
                IoC.Application.SelectedProjectResults = currentSimulationRunResults;
                IoC.Application.SelectedProjectTree = projectTree;

                /*Will only trigger if the Thread is over
                * with actual data being passed
                */
                onComplete?.Invoke();
            });
        }
    }
}
