/*
 * Binds the selected SimScale project to a results viewer. On construction and on Refresh it
 * copies the project tree's setups and runs into a flat combobox list. Choosing a run fills the
 * solution-field results, and choosing a result goes through CheckandDownloadResult, which builds
 * an Ensight or VTK case and fills the part layers and variables. VisualiseResult then sends the
 * selected parts, gradient, value range and variable to the pipeline. The cases, the selected
 * project, its tree and the selected result live on IoC.Application, so other code sharing that
 * object sees the same state. The playback commands move the selected variable's CurrentTime and
 * redraw.
 */
using CORE.CFD.Kernel;
using CORE.CFD.Kernel.Colour;
using CORE.CFD.Kernel.EnsightGold;
using CORE.CFD.Kernel.VTK;
using CORE.CFD.Simscale.SimScale_Project;
using CORE.MVVM.Template.ViewModels;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CORE.CFD.Simscale;

namespace CORE.CFD.ViewModels {
    public class ProjectViewModel : BaseViewModel {
        private ICommand refreshCommand;
        private ICommand downloadCommand;
        private ICommand bakeCommand;
        private ICommand start;
        private ICommand end;
        private ICommand back;
        private ICommand next;
        private ICommand play;
        private ICommand pause;

        private Gradient _gradient;
        private ICFDContextPipeline _pipeline;
        private bool visualise;
        private ProjectTreeViewModel selectedProjectTree;
        private SimScaleProject project;
        private bool _showLegend = true;
        /// <summary>
        /// The range starts at the extremes of double. VisualiseResult passes it by ref to the
        /// pipeline and stores back whatever the pipeline leaves there, rounded to two places by
        /// the setters.
        /// </summary>
        private double _minValue = double.MinValue;
        private double _maxValue = double.MaxValue;
        /// <summary>
        /// Layers the user can toggle. Once CheckandDownloadResult attaches
        /// Parts_CollectionChanged, each layer added afterwards is watched, so flipping a layer
        /// redraws the view.
        /// </summary>
        private ObservableCollection<SelectableLayer> selectedParts = new ObservableCollection<SelectableLayer> ();
        private ObservableCollection<SimulationSetupViewModel> simSetups = new ObservableCollection<SimulationSetupViewModel> ();
        private ObservableCollection<ComboboxSimulationViewModel> simulations = new ObservableCollection<ComboboxSimulationViewModel> ();

        /// <summary>
        /// Each command property, like the other properties here, returns early on an equal value,
        /// so bindings are notified only on a real change.
        /// </summary>
        public ICommand RefreshCommand {
            get { return refreshCommand; }
            set {
                if (Equals(refreshCommand, value))
                    return;

                refreshCommand = value;
                RaisePropertyChanged("RefreshCommand");
            }
        }

        public ICommand DownloadCommand {
            get { return downloadCommand; }
            set {
                if (Equals(downloadCommand, value))
                    return;

                downloadCommand = value;
                RaisePropertyChanged("DownloadCommand");
            }
        }

        public ICommand BakeCommand {
            get { return bakeCommand; }
            set {
                if (Equals(bakeCommand, value))
                    return;

                bakeCommand = value;
                RaisePropertyChanged("BakeCommand");
            }
        }

        public ICommand Start {
            get { return start; }
            set {
                if (Equals(start, value))
                    return;

                start = value;
                RaisePropertyChanged("Start");
            }
        }

        public ICommand End {
            get { return end; }
            set {
                if (Equals(end, value))
                    return;

                end = value;
                RaisePropertyChanged("End");
            }
        }

        public ICommand Back {
            get { return back; }
            set {
                if (Equals(back, value))
                    return;

                back = value;
                RaisePropertyChanged("Back");
            }
        }

        public ICommand Next {
            get { return next; }
            set {
                if (Equals(next, value))
                    return;

                next = value;
                RaisePropertyChanged("Next");
            }
        }

        public ICommand Play {
            get { return play; }
            set {
                if (Equals(play, value))
                    return;

                play = value;
                RaisePropertyChanged("Play");
            }
        }

        public ICommand Pause {
            get { return pause; }
            set {
                if (Equals(pause, value))
                    return;

                pause = value;
                RaisePropertyChanged("Pause");
            }
        }

        public bool ShowLegend {
            get { return _showLegend; }
            set {
                if (_showLegend == value)
                    return;

                _showLegend = value;
                RaisePropertyChanged("ShowLegend");

                // The legend flag is passed into VisualiseSolutionField, so toggling it needs a
                // full redraw rather than a notification alone.
                VisualiseResult();
            }
        }

        public Gradient Gradient {
            get { return _gradient; }
            set {
                if (Equals(_gradient, value))
                    return;

                _gradient = value;
                RaisePropertyChanged("Gradient");

                // The legend bitmap is rebuilt at the current LegendWidth and LegendHeight
                // whenever the gradient changes, so the legend always matches the colours used for
                // drawing.
                Legend = BitmapToImageSource(Gradient.GenerateLegendBMP(LegendWidth, LegendHeight, true));
            }
        }

        public double MinValue {
            get { return _minValue; }
            set {
                if (_minValue == Math.Round(value, 2))
                    return;

                // Compared and stored rounded to two places (3.14159 is stored as 3.14). Because
                // VisualiseResult writes MinValue back, it only re-enters VisualiseResult when the
                // rounded value actually differs.
                _minValue = Math.Round(value, 2);
                RaisePropertyChanged("MinValue");

                VisualiseResult();
            }
        }

        public double MaxValue {
            get { return _maxValue; }
            set {
                // Rounded the same way as MinValue, so the pair written back by VisualiseResult
                // settles after one pass.
                if (_maxValue == Math.Round(value, 2))
                    return;

                _maxValue = Math.Round(value, 2);
                RaisePropertyChanged("MaxValue");

                VisualiseResult();
            }
        }

        public String ProjectName {
            get { return IoC.Application.SelectedProject.Name; }
        }

        public String ProjectNr {
            // Text before the first dash, so "1234-Tower" gives "1234". A name without a dash is
            // returned whole.
            get { return IoC.Application.SelectedProject.Name.Split('-')[0]; }
        }

        public String Description {
            get { return IoC.Application.SelectedProject.Description; }
        }

        public String Owner {
            // The "by: " prefix is part of the value, so bindings show it without a format string.
            get { return "by: " + IoC.Application.SelectedProject.Owner; }
        }

        public String SinceCreated {
            get {
                return IoC.Application.CalculateTimeSinceCreated(IoC.Application.SelectedProject);
            }
        }

        public bool Visualise {
            get { return visualise; }
            set {
                if (visualise == value)
                    return;

                visualise = value;
                RaisePropertyChanged("Visualise");
                // VisualiseLegendControl is computed from Visualise, so it is re-raised whenever
                // Visualise changes.
                RaisePropertyChanged("VisualiseLegendControl");

                VisualiseResult();
            }
        }

        public bool VisualiseLegendControl {
            get {
                // Legend controls are shown only while drawing is on and at least one layer
                // exists. Raised from the Visualise and Parts setters.
                return Visualise && Parts.Count > 0;
            }
        }

        public ProjectTreeViewModel SelectedProjectTree {
            get { return selectedProjectTree; }
            set {
                if (Equals(selectedProjectTree, value))
                    return;

                selectedProjectTree = value;
                RaisePropertyChanged("SelectedProjectTree");
            }
        }

        public ObservableCollection<SimulationSetupViewModel> SimulationSetups {
            get { return simSetups; }
        }

        public ObservableCollection<ComboboxSimulationViewModel> ComboboxSimulations {
            get { return simulations; }
        }

        /// <summary>
        /// The case is stored on IoC.Application rather than in a field. GeometryParts,
        /// CaseVariables and Variables are re-raised because bindings read them through this case.
        /// </summary>
        public EnsightGoldCase EnsightCase {
            get { return IoC.Application.EnsightCase; }
            set {
                if (Equals(EnsightCase, value))
                    return;

                IoC.Application.EnsightCase = value;
                RaisePropertyChanged("GeometryParts");
                RaisePropertyChanged("CaseVariables");
                RaisePropertyChanged("Variables");
                RaisePropertyChanged("EnsightCase");
            }
        }

        public VTKCase VTKCase {
            get { return IoC.Application.VTKCase; }
            set {
                if (Equals(VTKCase, value))
                    return;

                IoC.Application.VTKCase = value;
                RaisePropertyChanged("VTKCase");
            }
        }

        public List<Part> GeometryParts {
            // Requires the case's Geometry to be a UIGeometry; the explicit cast throws otherwise.
            get { return ((UIGeometry)EnsightCase.Geometry).GeometryParts; }
        }

        public List<Variable> CaseVariables {
            get { return EnsightCase.Variables; }
        }

        private bool isResultDownloaded;
        public bool IsResultDownloaded {
            get { return isResultDownloaded; }
            set {
                if (isResultDownloaded == value)
                    return;

                isResultDownloaded = value;
                RaisePropertyChanged("ShowDownloadText");
                RaisePropertyChanged("IsResultDownloaded");
            }
        }

        public bool ShowDownloadText {
            get {
                // With no result selected there is nothing to download, so the hint stays hidden
                // whatever IsResultDownloaded holds.
                if (SelectedResult == null) {
                    return false;
                } else {
                    return IsResultDownloaded == false;
                }
            }
        }

        public bool IsTransientResult {
            get {
                if (SelectedResult == null)
                    return false;

                // Transient results are recognised only by this substring in the result name. The
                // playback buttons depend on it through ShowPauseButton.
                return SelectedResult.Name.Contains("TRANSIENT_SOLUTION");
            }
        }

        private bool isPlaying;
        public bool ShowPauseButton {
            // isPlaying is a plain field, so every place that changes it raises ShowPauseButton by
            // hand.
            get { return IsTransientResult && isPlaying; }
        }

        private ImageSource _legend;
        public ImageSource Legend {
            get { return _legend; }
            set {
                if (Equals(_legend, value))
                    return;

                _legend = value;
                RaisePropertyChanged("Legend");
            }
        }

        /// <summary>
        /// Default legend size is 200 by 20. Changing either dimension rebuilds the bitmap from the
        /// current gradient.
        /// </summary>
        private int _legendWidth = 200;
        public int LegendWidth {
            get { return _legendWidth; }
            set {
                if (_legendWidth == value)
                    return;

                _legendWidth = value;
                RaisePropertyChanged("LegendWidth");
                Legend = BitmapToImageSource(Gradient.GenerateLegendBMP(LegendWidth, LegendHeight, true));
            }
        }

        private int _legendHeight = 20;
        public int LegendHeight {
            get { return _legendHeight; }
            set {
                if (_legendHeight == value)
                    return;

                _legendHeight = value;
                RaisePropertyChanged("LegendHeight");
                Legend = BitmapToImageSource(Gradient.GenerateLegendBMP(LegendWidth, LegendHeight, true));
            }
        }

        private Variable selectedVariable;
        private ComboboxSimulationViewModel selectedSimulation;
        public ComboboxSimulationViewModel SelectedSimulation {
            get { return selectedSimulation; }
            set {
                if (Equals(selectedSimulation, value))
                    return;

                selectedSimulation = value;

                // A new simulation stops any running playback, because the worker loop checks
                // isPlaying before each frame.
                isPlaying = false;
                RaisePropertyChanged("SelectedSimulation");
                RaisePropertyChanged("ShowPauseButton");
                // Rebuilds the result list for the new run and clears SelectedResult, which in
                // turn clears parts and variables.
                UpdateSelectedSimulation(value);
            }
        }

        private ObservableCollection<ComboboxSimulationViewModel> solutionResults = new ObservableCollection<ComboboxSimulationViewModel> ();
        public ObservableCollection<ComboboxSimulationViewModel> ComboboxSolutionResults {
            get { return solutionResults; }
        }

        public ComboboxSimulationViewModel SelectedResult {
            // Read through the shared project tree, so a result set elsewhere on that tree shows
            // here. Only setting it through this property triggers loading and notifications.
            get { return IoC.Application.SelectedProjectTree.SelectedResult; }
            set {
                if (Equals(SelectedResult, value)) {
                    return;
                }

                IoC.Application.SelectedProjectTree.SelectedResult = value;
                RaisePropertyChanged("SelectedResult");

                isPlaying = false;
                // Loads the case with the download flag false. The Download command calls the same
                // method with true. The notifications below come after it, so bindings read the
                // refilled Parts and Variables.
                CheckandDownloadResult(false);

                RaisePropertyChanged("ShowPauseButton");
                RaisePropertyChanged("Parts");
                RaisePropertyChanged("Variables");
                RaisePropertyChanged("SelectedVariable");
                RaisePropertyChanged("ShowDownloadText");
                RaisePropertyChanged("IsTransientResult");
            }
        }

        private bool isPartsChanged;
        public bool IsPartsChanged {
            get { return isPartsChanged; }
            set {
                if (isPartsChanged != value) {
                    isPartsChanged = value;
                    RaisePropertyChanged("IsPartsChanged");
                }
            }
        }

        public ObservableCollection<SelectableLayer> Parts {
            get { return selectedParts; }
            set {
                if (!Equals(selectedParts, value)) {
                    selectedParts = value;
                    RaisePropertyChanged("Parts");
                    RaisePropertyChanged("VisualiseLegendControl");
                }
            }
        }

        private ObservableCollection<Variable> caseVariables = new ObservableCollection<Variable> ();
        public ObservableCollection<Variable> Variables {
            get { return caseVariables; }
        }

        public Variable SelectedVariable {
            get { return selectedVariable; }
            set {
                if (Equals(selectedVariable, value)) {
                    return;
                }

                selectedVariable = value;
                RaisePropertyChanged("SelectedVariable");

                isPlaying = false;
                RaisePropertyChanged("ShowPauseButton");

                // The Lawson distress variable gets its own colour scale. Every other variable,
                // and null, falls back to the default gradient. Either way the Gradient setter
                // rebuilds the legend.
                if (value != null && value.Name.Contains("Lawson_LDDC_Distress")) {
                    Gradient = Gradient.Distress();
                } else {
                    Gradient = Gradient.Default();
                }

                // The variable just chosen is drawn at once. A null variable makes VisualiseResult
                // skip drawing, but it still runs the purge paths.
                VisualiseResult();
            }
        }

        /// <summary>
        /// Passed to Simscale_Projects.DownloadResults so download messages go to the application's
        /// central log.
        /// </summary>
        private NLog.Logger centralLogger = IoC.Application.CentralAppLogs.Logger;

        /// <summary>
        /// The project is deconstructed before the commands are created, so the lists and
        /// selections are already reset when the view binds the commands.
        /// </summary>
        public ProjectViewModel(ICFDContextPipeline pipeline) {
            _pipeline = pipeline;
            project = IoC.Application.SelectedProject;

            RefreshAndDeconstructProject();

            RefreshCommand = new RelayCommand(RefreshProject);
            DownloadCommand = new RelayCommand(DownloadResult);
            IsResultDownloaded = false;
            BakeCommand = new RelayCommand(BakeMeshes);
            Play = new RelayCommand(PlayResults);
            Next = new RelayCommand(GoNext);
            Back = new RelayCommand(GoBack);
            Start = new RelayCommand(GoToStart);
            End = new RelayCommand(GoToEnd);
            Pause = new RelayCommand(PausePlaying);
            isPlaying = false;

            Gradient = Gradient.Default();
            Legend = BitmapToImageSource(Gradient.GenerateLegendBMP(LegendWidth, LegendHeight, true));
        }

        /// <summary>
        /// Encodes the GDI bitmap as BMP into memory. OnLoad makes WPF decode everything during
        /// EndInit, so the stream can be disposed when the using block ends. Freeze makes the image
        /// usable from other threads.
        /// </summary>
        private BitmapImage BitmapToImageSource(Bitmap bitmap) {
            using(MemoryStream memory = new MemoryStream()) {
                bitmap.Save(memory, ImageFormat.Bmp);
                memory.Position = 0;
                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();
                bitmapimage.Freeze();

                return bitmapimage;
            }
        }

        /// <summary>
        /// Playback restarts from time zero when already at the last step. For MaxTime 3 and
        /// CurrentTime 3 the loop draws steps 1, 2 and 3, and step 0 itself is not redrawn. Each
        /// step waits 250 ms after its frame.
        /// </summary>
        private async void PlayResults() {
            // The worker plays the variable chosen now; each frame is drawn on the calling (UI)
            // thread, where the selection, result and parts change.
            Variable variable = selectedVariable;
            if (variable == null)
                return;
            // Off a UI context, Current is null. The plain SynchronizationContext's Send then runs
            // VisualiseResult directly on the worker thread.
            SynchronizationContext ui = SynchronizationContext.Current ?? new SynchronizationContext();
            int currentTime = variable.CurrentTime;
            if (currentTime == variable.MaxTime) {
                currentTime = 0;
            }

            await System.Threading.Tasks.Task.Run(() => {
                int newTime;
                isPlaying = true;
                RaisePropertyChanged("ShowPauseButton");

                // Ends at the last step or when isPlaying is cleared by Pause or by a change of
                // simulation, result or variable. The check runs only between frames, so one frame
                // and sleep may still finish.
                while(isPlaying && currentTime < variable.MaxTime) {
                    newTime = Math.Min(variable.MaxTime, ++currentTime);
                    variable.CurrentTime = newTime;
                    // Send blocks until the frame is drawn, so frames never overlap and the sleep
                    // measures time between finished frames.
                    ui.Send(state => VisualiseResult(), null);
                    currentTime = newTime;
                    Thread.Sleep(250);
                }

                // Cleared here as well, so after a natural end the pause button hides and Play can
                // start again.
                isPlaying = false;
                RaisePropertyChanged("ShowPauseButton");
            });
        }

        private void PausePlaying() {
            isPlaying = false;
            RaisePropertyChanged("ShowPauseButton");
        }

        private void GoNext() {
            if (selectedVariable == null)
                return;
            int currentTime = selectedVariable.CurrentTime;
            // Clamped to MaxTime, so Next on the last step redraws the same step.
            int newTime = Math.Min(selectedVariable.MaxTime, ++currentTime);
            selectedVariable.CurrentTime = newTime;
            VisualiseResult();
        }

        private void GoBack() {
            if (selectedVariable == null)
                return;
            int currentTime = selectedVariable.CurrentTime;
            // Clamped at zero, so Back on the first step redraws step 0.
            int newTime = Math.Max(0, --currentTime);
            selectedVariable.CurrentTime = newTime;
            VisualiseResult();
        }

        private void GoToStart() {
            if (selectedVariable == null)
                return;
            int time = 0;
            selectedVariable.CurrentTime = time;
            VisualiseResult();
        }

        private void GoToEnd() {
            if (selectedVariable == null)
                return;
            int time = selectedVariable.MaxTime;
            selectedVariable.CurrentTime = time;
            VisualiseResult();
        }

        private void RefreshProject() {

            // Shows the loading state for the project view before the lists are rebuilt.
            IoC.Application.LoadingContent(LoadingID.ProjectView);

            RefreshAndDeconstructProject();
        }

        private void RefreshAndDeconstructProject() {
            // The old preview is cleared first because the case it came from is about to be
            // replaced.
            _pipeline.PurgePreview();

            SelectedProjectTree = IoC.Application.SelectedProjectTree;

            SimulationSetups.Clear();
            IoC.Application.SelectedProjectTree.SimulationSetups.ForEach(SimulationSetups.Add);

            ComboboxSimulations.Clear();
            // Flattens the tree for the combobox. Setup S with runs R1 and R2 gives S, R1, R2. The
            // setup entry has an empty parent and flag false; each run entry has the setup id as
            // parent and flag true.
            foreach(SimulationSetupViewModel sim in IoC.Application.SelectedProjectTree.SimulationSetups) {
                ComboboxSimulations.Add(new ComboboxSimulationViewModel(sim.SetupName, sim.SetupId, Guid.Empty, false));
                foreach(SimulationRunViewModel run in sim.SimulationRuns) {
                    ComboboxSimulations.Add(new ComboboxSimulationViewModel(run.RunName, run.RunId, sim.SetupId, true));
                }
            }

            // A fresh empty case replaces the shared one, so GeometryParts and the variable lists
            // bind to an empty model.
            EnsightCase = new EnsightGoldCase();

            ComboboxSolutionResults.Clear();

            Parts.Clear();
            Variables.Clear();

            // These setters return early when a value is already null. Only a real change triggers
            // UpdateSelectedSimulation or CheckandDownloadResult.
            SelectedSimulation = null;
            SelectedResult = null;
            SelectedVariable = null;
        }

        private void DownloadResult() {
            CheckandDownloadResult(true);
        }

        private void BakeMeshes() {
            // Baking is ignored while drawing is off, since the geometry to bake comes from the
            // live preview.
            if (visualise) {
                _pipeline.BakeGeometry(true);
            }
        }

        private void CheckandDownloadResult(bool Download) {
            _pipeline.PurgePreview();

            bool foundRegion = false;
            String errorLabel = "";
            List<string> faceVarOut = new List<string>();
            List<string> cellVarOut = new List<string>();

            // Everything from the previous result is cleared before looking up the new one.
            // Setting SelectedVariable to null also resets the gradient and redraws.
            EnsightCase.Reset();
            Parts.Clear();
            Variables.Clear();
            SelectedVariable = null;

            if (SelectedResult != null) {
                Guid? simulationId = SelectedResult.ParentId;
                Guid? resId = SelectedResult.Id;

                // Results are grouped on IoC.Application by the simulation's id. A result whose
                // ParentId is null or has no group leaves the view empty and marks it not
                // downloaded.
                if (simulationId != null && IoC.Application.SelectedProjectResults.ContainsKey(simulationId)) {
                    SimScaleResult res = IoC.Application.SelectedProjectResults[simulationId].Find(a => a.Id == resId);

                    // Download picks between fetching and using what is already there. The result
                    // is passed by ref together with its own fields, and the error text comes back
                    // through errorLabel.
                    foundRegion = Simscale_Projects.DownloadResults(ref res, centralLogger, Download, res.Type, res.Name, res.Category,
                        res.Quantity, res.Direction, out errorLabel, faceVarOut, cellVarOut);

                    if (foundRegion) {
                        EnsightGoldCase ensight = EnsightCase;
                        VTKCase vtkCase = VTKCase;
                        // Both cases are out arguments, so the values read just above are
                        // replaced. Either case, or both, can come back non-null.
                        foundRegion = Simscale_Projects.DeconstructSolutionField(res, out ensight, out vtkCase, out errorLabel);

                        if (foundRegion && ensight != null) {
                            EnsightCase = ensight;
                            // Detaching before attaching keeps exactly one handler, even when both
                            // case branches run or a result is loaded again.
                            Parts.CollectionChanged -= Parts_CollectionChanged;
                            Parts.CollectionChanged += Parts_CollectionChanged;
                            foreach(Part part in ((UIGeometry)ensight.Geometry).GeometryParts) {
                                bool isSelected = false;
                                // Ensight parts start selected only when their description
                                // contains "data". The VTK branch below does the reverse and
                                // selects every part whose description lacks "input".
                                if (part.Description.Contains("data")) {
                                    isSelected = true;
                                }
                                Parts.Add(new SelectableLayer(part.ToString(), Guid.Empty, isSelected));
                            }
                            ensight.Variables.ForEach(caseVariables.Add);
                            // Picks the first variable whose name contains "Velocity", or null if
                            // none does. Through the setter this sets the gradient and draws.
                            SelectedVariable = ensight.Variables.FirstOrDefault(a => a.Name.Contains("Velocity"));
                        }

                        if (foundRegion && vtkCase != null) {
                            VTKCase = vtkCase;
                            Parts.CollectionChanged -= Parts_CollectionChanged;
                            Parts.CollectionChanged += Parts_CollectionChanged;
                            foreach(Part part in ((UIGeometry)vtkCase.Geometry).GeometryParts) {
                                bool isSelected = true;
                                if (part.Description.Contains("input")) {
                                    isSelected = false;
                                }
                                Parts.Add(new SelectableLayer(part.ToString(), Guid.Empty, isSelected));
                            }
                            vtkCase.Variables.ForEach(caseVariables.Add);
                            // When both cases were built, this later pick replaces the Ensight
                            // one, even with null if no Lawson comfort variable exists. The layers
                            // of both cases stay in Parts.
                            SelectedVariable = vtkCase.Variables.FirstOrDefault(a => a.Name.Contains("LAWSON_LDDC_comfort"));
                        }
                    }
                }
                // Only set when a result is selected. Clearing the result leaves the previous
                // flag, and ShowDownloadText hides the hint anyway.
                IsResultDownloaded = foundRegion;
            }

            VisualiseResult();
        }

        private void UpdateSelectedSimulation(ComboboxSimulationViewModel sim) {
            _pipeline.PurgePreview();

            ComboboxSolutionResults.Clear();

            if (sim != null) {
                // The setup is found by the entry's ParentId and the run by its Id, matching how
                // the flattened list was built.
                SimulationSetupViewModel simSetup = IoC.Application.SelectedProjectTree.SimulationSetups.Find(a => a.SetupId == sim.ParentId);
                SimulationRunViewModel simRun = simSetup.SimulationRuns.Find(a => a.RunId == sim.Id);

                // Only "Solution Field" results are listed, in order of their description, each
                // carrying both the run id and the setup id.
                foreach(RunResultViewModel res in simRun.Results.OrderBy(a => a.ResultDescription)) {
                    if (res.ResultName.Equals("Solution Field")) {
                        ComboboxSolutionResults.Add(new ComboboxSimulationViewModel(res.ResultDescription, res.ResultId, simRun.RunId, simSetup.SetupId, true));
                    }
                }
                if (ComboboxSolutionResults.Count == 0) {
                    // A placeholder with null ids keeps the combobox from appearing empty.
                    // Choosing it finds no group, so nothing loads.
                    ComboboxSolutionResults.Add(new ComboboxSimulationViewModel("No results available for this Run", null, null, false));
                }
            }

            // The old result belongs to the previous run, so it is cleared, which also empties
            // parts and variables when one was set.
            SelectedResult = null;
            VisualiseResult();
        }

        /// <summary>
        /// Draws only while Visualise is on; otherwise the preview is cleared. An Ensight case is
        /// preferred whenever it is valid, and the VTK case is used when it is not or when the
        /// selected variable is a VTK one.
        /// </summary>
        private void VisualiseResult() {
            if (visualise) {
                EnsightGoldCase ensight = EnsightCase;
                VTKCase vtkCase = VTKCase;
                // A VTK variable cannot be drawn on Ensight geometry, so the Ensight case is
                // dropped for this draw.
                if (SelectedVariable is VTKVariable)
                    ensight = null;

                List<Part> selectedEnsightParts = new List<Part>();
                foreach(SelectableLayer part in Parts) {
                    if (part.IsSelected) {
                        if (ensight != null && ensight.IsValid) {
                            // Each selected layer is matched to the first part whose description
                            // contains the layer name. Layers were built from part.ToString(), so
                            // this relies on that text appearing in the description.
                            selectedEnsightParts.Add(((UIGeometry)ensight.Geometry).GeometryParts.FirstOrDefault(p => p.Description.Contains(part.Name)));
                        } else if (vtkCase != null && vtkCase.IsValid) {
                            selectedEnsightParts.Add(((UIGeometry)vtkCase.Geometry).GeometryParts.FirstOrDefault(p => p.Description.Contains(part.Name)));
                        }
                    }
                }
                // Layers of the other case find no part in the one drawn and are left out.
                selectedEnsightParts.RemoveAll(p => p == null);

                // Copies are needed because properties cannot be passed by ref. The pipeline may
                // change them while drawing.
                double tempMinValue = MinValue;
                double tempMaxValue = MaxValue;

                if (ensight != null && ensight.IsValid && SelectedVariable != null && selectedEnsightParts != null &&
                    selectedEnsightParts.Count > 0) {
                    // The old preview is purged only when there is something new to draw.
                    // Otherwise the previous drawing stays visible.
                    _pipeline.PurgePreview();
                    _pipeline.VisualiseSolutionField((UIGeometry)ensight.Geometry, selectedEnsightParts, Gradient,
                        ref tempMinValue, ref tempMaxValue, SelectedVariable, ShowLegend);
                } else if (vtkCase != null && vtkCase.IsValid && SelectedVariable != null && selectedEnsightParts != null &&
                    selectedEnsightParts.Count > 0) {
                    _pipeline.PurgePreview();
                    _pipeline.VisualiseSolutionField((UIGeometry)vtkCase.Geometry, selectedEnsightParts, Gradient,
                        ref tempMinValue, ref tempMaxValue, SelectedVariable, ShowLegend);
                }

                // If neither branch drew, the copies still equal the stored rounded values, so
                // both setters return early and nothing is drawn again.
                MinValue = tempMinValue;
                MaxValue = tempMaxValue;
            } else {
                // Turning Visualise off clears the preview without touching the loaded case or the
                // layers.
                _pipeline.PurgePreview();
            }
        }

        /// <summary>
        /// Subscribes each added layer and unsubscribes each removed one. Each layer then reports
        /// its own property changes to item_PropertyChanged.
        /// </summary>
        private void Parts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.NewItems != null) {
                foreach(var item in e.NewItems) {
                    (item as System.ComponentModel.INotifyPropertyChanged).PropertyChanged += item_PropertyChanged;
                }
            }

            if (e.OldItems != null) {
                foreach(var item in e.OldItems) {
                    (item as System.ComponentModel.INotifyPropertyChanged).PropertyChanged -= item_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Any property change on a layer, such as IsSelected, re-raises Parts and redraws with the
        /// new layer selection.
        /// </summary>
        void item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            RaisePropertyChanged("Parts");
            VisualiseResult();
        }
    } // end of ProjectViewModel
}
