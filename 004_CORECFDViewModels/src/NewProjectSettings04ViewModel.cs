/*
 * Drives the wind-data step of the new-project wizard. When the case hides the direction control,
 * the user picks a wind file through the pipeline and its paths are stored on
 * CFDMainCase.WindDataPaths. CheckWindData then parses the file's wind frequency table into speed
 * buckets, each keyed by a (lower, upper) speed range and holding one fraction per wind direction,
 * and stores them in CFDMainCase.WindspeedBuckets. WindUpload mirrors the outcome into the
 * footer's button, and each failed check puts a warning into the footer instead. The number of
 * directions chosen here rebuilds the direction picker and the case's direction list, and it is
 * also the count the wind file has to match. Most properties read and write CFDMainCase, so
 * choices carry over to other wizard steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CORE.CFD.Kernel;
using CORE.CFD.Simscale.Utilities;
using CORE.MVVM.Template.ViewModels;

namespace CORE.CFD.ViewModels
{
    public class NewProjectSettings04ViewModel : BaseViewModel
    {
        private ProjectHeaderViewModel projectHeaderControl;
        public ProjectHeaderViewModel ProjectHeaderControl
        {
            get
            {
                return projectHeaderControl;
            }
            set
            {
                if (Equals(projectHeaderControl, value)) return;
                projectHeaderControl = value;
                RaisePropertyChanged("ProjectHeaderControl");
            }
        }

        private ProjectFooterViewModel projectFooterControl;
        public ProjectFooterViewModel ProjectFooterControl
        {
            get
            {
                return projectFooterControl;
            }
            set
            {
                if (Equals(projectFooterControl, value)) return;
                projectFooterControl = value;
                RaisePropertyChanged("ProjectFooterControl");
            }
        }

        private bool windUpload; // necessary to enable other buttons on page when useloaded the data
        private ICommand loadWindDataCommand;
        public ICommand LoadWindDataCommand
        {
            get
            {
                return loadWindDataCommand;
            }
            set
            {
                if (Equals(loadWindDataCommand, value)) return;
                loadWindDataCommand = value;
                RaisePropertyChanged("LoadWindDataCommand");
            }
        }
        private ICommand ePWMapCommand;
        public ICommand EPWMapCommand
        {
            get
            {
                return ePWMapCommand;
            }
            set
            {
                if (Equals(ePWMapCommand, value)) return;
                ePWMapCommand = value;
                RaisePropertyChanged("EPWMapCommand");
            }
        }

        private WindDirectionPickerViewModel _directionPickerControl;
        private ICFDContextPipeline _pipeline;

        public bool ShowDirectionControl
        {
            get
            {
                return IoC.Application.CFDMainCase.ShowDirectionControl;
            }
            set
            {
                if (ShowDirectionControl == value) return;
                IoC.Application.CFDMainCase.ShowDirectionControl = value;
                RaisePropertyChanged("ShowDirectionControl");
            }
        }

        public bool WindUpload
        {
            get
            {
                return windUpload;
            }
            set
            {
                if (windUpload == value) return;
                windUpload = value;
                RaisePropertyChanged("WindUpload");
                // Needs ProjectFooterControl to exist; the flag is copied to the footer's
                // ButtonEnabled, so loading data is what enables the footer's button.
                ProjectFooterControl.ButtonEnabled = value;
            }
        }

        //Feedback message if upload was successful
        //default is empty
        private string windUploadSuccess = "";
        public string WindUploadString
        {
            get
            {
                return windUploadSuccess;
            }
            set
            {
                if (string.Equals(windUploadSuccess, value, StringComparison.Ordinal)) return;
                windUploadSuccess = value;
                RaisePropertyChanged("WindUploadString");
                // Any new, different message also marks the upload as done, which in turn enables
                // the footer button.
                WindUpload = true;
            }
        }

        public ObservableCollection<SelectableDirection> Directions
        {
            get
            {
                return IoC.Application.CFDMainCase.Directions;
            }
            set
            {
                if (Equals(Directions, value)) return;
                IoC.Application.CFDMainCase.Directions = value;
                RaisePropertyChanged("Directions");
            }
        }

        public WindDirectionPickerViewModel DirectionPickerControl
        {
            get
            {
                return _directionPickerControl;
            }
            set
            {
                if (Equals(_directionPickerControl, value)) return;
                _directionPickerControl = value;
                RaisePropertyChanged("DirectionPickerControl");
            }
        }

        public ObservableCollection<int> NumberOfDirections
        {
            get
            {
                return IoC.Application.CFDMainCase.NumberOfDirections;
            }
            set
            {
                if (Equals(NumberOfDirections, value)) return;
                IoC.Application.CFDMainCase.NumberOfDirections = value;
                RaisePropertyChanged("NumberOfDirections");
            }
        }

        public int SelectedNumberOfDirections
        {
            get
            {
                return IoC.Application.CFDMainCase.SelectedNumberOfDirections;
            }
            set
            {
                if (SelectedNumberOfDirections == value) return;

                IoC.Application.CFDMainCase.SelectedNumberOfDirections = value;

                // also reset the values for the directions
                IoC.Application.CFDMainCase.Directions = new WindDirectionPickerViewModel(
                    IoC.Application.CFDMainCase.SelectedNumberOfDirections).Directions;

                RaisePropertyChanged("SelectedNumberOfDirections");
                RaisePropertyChanged("Directions");
                // A second picker is built for the view, and its Directions are then written back
                // to the case, so the picker control and CFDMainCase end up sharing one
                // collection.
                DirectionPickerControl = new WindDirectionPickerViewModel(SelectedNumberOfDirections);
                Directions = DirectionPickerControl.Directions;
                RaisePropertyChanged("DirectionPickerControl");
            }
        }

        public ObservableCollection<WindEngineeringStandard> WindEngineeringStandards
        {
            get
            {
                return IoC.Application.CFDMainCase.WindEngineeringStandards;
            }
            set
            {
                if (Equals(WindEngineeringStandards, value)) return;
                IoC.Application.CFDMainCase.WindEngineeringStandards = value;
                RaisePropertyChanged("WindEngineeringStandards");
            }
        }

        public WindEngineeringStandard SelectedWindEngineeringStandard
        {
            get
            {
                return IoC.Application.CFDMainCase.SelectedWindEngineeringStandard;
            }
            set
            {
                if (SelectedWindEngineeringStandard == value) return;
                IoC.Application.CFDMainCase.SelectedWindEngineeringStandard = value;
                RaisePropertyChanged("SelectedWindEngineeringStandard");
            }
        }



        #region Setup and Constructors

        private string warningMessage = string.Empty;
        public NewProjectSettings04ViewModel(ICFDContextPipeline pipeline)
        {
            _pipeline = pipeline;
            EPWMapCommand = new RelayCommand(GoToDownloadEPWMap);
            ProjectHeaderControl = new ProjectHeaderViewModel();
            ProjectFooterControl = new ProjectFooterViewModel(true, 4, warningMessage);
            // The footer starts disabled; it is enabled later by a successful wind check or,
            // below, when the direction control is shown.
            ProjectFooterControl.ButtonEnabled = false;

            WindUpload = false;
            LoadWindDataCommand = new RelayCommand(LoadWindDataFromFile);

            // For structural loading, the first entry of the offered direction counts is forced;
            // when it equals the current count, the setter returns early and the direction list is
            // kept.
            if (IoC.Application.CFDMainCase.SelectedSimulationType.Equals(SimulationType.StructuralLoading))
            {
                SelectedNumberOfDirections = NumberOfDirections.FirstOrDefault();
            }

            // The picker is rebuilt from the current count in every case, and its Directions
            // replace the case's list.
            DirectionPickerControl = new WindDirectionPickerViewModel(SelectedNumberOfDirections);
            Directions = DirectionPickerControl.Directions;

            // With no stored paths, this puts the prompt to select a file into the footer. With
            // stored paths, such as when the user returns to this page, the file is parsed again
            // and a success enables the footer through WindUpload.
            if (!ShowDirectionControl)
                CheckWindData(IoC.Application.CFDMainCase.WindDataPaths);

            // With the direction control shown, no wind file is needed, so the footer is enabled
            // at once.
            if (ShowDirectionControl)
                ProjectFooterControl.ButtonEnabled = true;
        }

        #endregion Setup and Constructors

        #region Public Methods

        public void LoadWindDataFromFile()
        {
            // The paths are stored on the case before they are checked, so a rejected file stays
            // in WindDataPaths and is checked again the next time this page is built.
            IoC.Application.CFDMainCase.WindDataPaths = _pipeline.GetWindDataFromFile();

            // A failed check sets WindUpload to false, which disables the footer button again.
            WindUpload = CheckWindData(IoC.Application.CFDMainCase.WindDataPaths);
        }

        #endregion Public Methods

        public void GoToDownloadEPWMap()
        {
            IoC.Application.GoToEPWMap();
        }

        /// <summary>
        /// Validates the selected wind file and builds the speed buckets. It returns false at the
        /// first problem, leaving a warning in the footer and CFDMainCase.WindspeedBuckets
        /// unchanged. Only when every bucket fits the selected number of directions does it replace
        /// the buckets, clear the warning and mark the upload done.
        /// </summary>
        private bool CheckWindData(List<string> windData)
        {
            if (windData == null || windData.Count == 0)
            {
                warningMessage = "Please select your wind data (csv, stat or txt files)";
                // Only this branch checks for a missing footer; the later branches assume the
                // footer exists.
                if (ProjectFooterControl != null)
                {
                    ProjectFooterControl.WarningMessage = warningMessage;
                    ProjectFooterControl.ShowWarning = true;
                }
                return false;
            }

            // Only a single file gets past this check, so the loop below runs once.
            if (windData.Count > 1)
            {
                warningMessage = "Please select only one wind data file! (csv, stat or txt files)";
                ProjectFooterControl.WarningMessage = warningMessage;
                ProjectFooterControl.ShowWarning = true;
                return false;
            }

            // Use a dictionary with key of Tuple<double,double> for windspeed buckets and values of text files
            Dictionary<Tuple<double, double>, List<double>> destWindData = new Dictionary<Tuple<double, double>, List<double>>();

            for (int k = 0; k < windData.Count; k++)
            {
                var filename = windData[k];
                // The extension check is case-sensitive, so a name ending in .CSV is rejected.
                if (!filename.EndsWith(".csv") && !filename.EndsWith(".stat")
                    && !filename.EndsWith(".txt"))
                {
                    warningMessage = ("Make sure to select a valid wind data file (only csv, stat or txt files supported)");
                    ProjectFooterControl.WarningMessage = warningMessage;
                    ProjectFooterControl.ShowWarning = true;
                    return false;
                }

                if (!File.Exists(filename))
                {
                    warningMessage = string.Format("File {0} not found.", filename);
                    ProjectFooterControl.WarningMessage = warningMessage;
                    ProjectFooterControl.ShowWarning = true;
                    return false;
                }

                var text = File.ReadAllLines(filename);

                var textListWindData = new List<string>();

                // An empty file has no first line; it reads as an empty one and fails the line count
                // check below.
                var line = text.Length > 0 ? text[0] : string.Empty;

                // we have to filter the file we actually have to read
                // some wind-data files contain more than one line
                // read all lines with the wind-data we actually need
                bool foundFrequencyDistribution = false;
                var i = 0;

                // At the start of each pass, line holds text[j] until the frequency header is met.
                // From the header on, the header and each non-empty line after it are collected,
                // up to the next line starting with " - " or the end of the file. After that,
                // foundFrequencyDistribution stops line from advancing. A file without this header
                // yields no lines and fails the count check below, whatever its extension.
                for (int j = 0; j < text.Length - 1; j++)
                {
                    i = j + 1;

                    if (line.StartsWith(" - Wind Frequency (m/s)"))
                    {
                        foundFrequencyDistribution = true;
                        textListWindData.Add(line);
                        line = text[i];

                        while (i <= text.Length - 1)
                        {
                            if (line.StartsWith(" - "))
                                break;

                            line = text[i];

                            if (!string.IsNullOrEmpty(line) && !line.StartsWith(" - "))
                            {
                                textListWindData.Add(line);
                            }

                            i++;
                        }
                    }

                    if (!foundFrequencyDistribution)
                        line = text[i];
                }

                var textFile = textListWindData.ToArray();
                // Tab is the default split character and only .csv files switch to commas, so
                // .stat and .txt files must be tab separated.
                var delimiter = '\t';

                var keys = new List<string>();
                // for each wind direction, we have a list of doubles which hold all the values
                var values = new List<List<double>>();
                var sectorData = new List<double>();

                if (filename.EndsWith(".csv"))
                    delimiter = ',';

                // The count includes the header line. For example, with 16 directions selected, 16
                // to 21 collected lines pass, while 15 or 22 fail.
                if (textFile.Length < SelectedNumberOfDirections || textFile.Length > SelectedNumberOfDirections + 5)
                {
                    warningMessage = String.Format("Make sure the wind data file matches the number of wind directions selected!");
                    ProjectFooterControl.WarningMessage = warningMessage;
                    ProjectFooterControl.ShowWarning = true;

                    return false;
                }

                for (int j = 0; j < textFile.Length; j++)
                {
                    var text0 = textFile[j];
                    // skip the first title
                    if (j == 0 && text0.StartsWith(" - Wind"))
                        continue;

                    // From the third collected line on, any line containing Total is skipped.
                    if (j > 1 && text0.Contains("Total"))
                        continue;

                    // we have to split on "tab" for txt-files
                    var windDataItem = text0.Trim().Split(delimiter);

                    // the 1st item goes into an extra list, this is the key
                    // all the other values for each wind direction will be added to a new list, and the whole added to the values
                    if (keys.Count == 0)
                    {
                        // The first line that is not skipped becomes the list of bucket keys, so
                        // its tokens are not parsed as numbers.
                        keys.AddRange(windDataItem);
                        continue;
                    }

                    // Each remaining line gives one row of values; a row with no number that
                    // parses is left out of values, so each entry of values stands for one
                    // direction.
                    sectorData = new List<double>();

                    // start at 0 since we have removed the wind speedbucket from this list
                    for (int t = 0; t < windDataItem.Length; t++)
                    {
                        // Tokens that do not parse are dropped, and each number is divided by 100,
                        // so 12.5 becomes 0.125. With the invariant culture, a dot is the decimal
                        // separator and a comma is read as a thousands separator, so 1,5 parses as
                        // 15.
                        double val;
                        // change string to double and add to dataParts
                        if (Double.TryParse(windDataItem[t], System.Globalization.NumberStyles.Any,
                            System.Globalization.CultureInfo.InvariantCulture, out val))
                        {
                            sectorData.Add(val / 100);
                        }
                    }

                    // we no longer need the first part, so we will fill the rest into a list
                    // you get a list for each line
                    if (sectorData.Count > 0)
                        values.Add(sectorData);
                }

                double lowerBound = 0.0;
                double upperBound = 0;

                string key = "";
                var sectorRow = new List<double>();

                // Each key except those containing Total becomes one bucket, and column j of every
                // data row is gathered into that bucket's per-direction list. For example, keys
                // <=2, <=4 and >35 give the buckets (0, 2), (2.001, 4) and (4.001, 50).
                for (int j = 0; j < keys.Count; j++)
                {
                    key = keys[j].Trim();
                    if (key.Contains("Total"))
                        continue;

                    if (key.StartsWith("<="))
                    {
                        // If the number fails to parse, TryParse sets upperBound to 0.
                        double.TryParse(key.Replace("<=", ""), System.Globalization.NumberStyles.Any,
                            System.Globalization.CultureInfo.InvariantCulture, out upperBound);
                    }

                    if (key.StartsWith(">"))
                    {
                        double.TryParse(key.Replace(">", ""), System.Globalization.NumberStyles.Any,
                            System.Globalization.CultureInfo.InvariantCulture, out upperBound);
                        upperBound += 15; // this last windspeedbucket is > 35 wind m/s, so we add 15 to the upper bucket as a substitute; this will be converted to 50
                    }

                    // A key starting with neither <= nor > keeps the previous upper bound.
                    var tupleWindspeedBucket = new Tuple<double, double>(lowerBound, upperBound);

                    sectorRow = new List<double>();

                    for (int g = 0; g < values.Count; g++)
                    {
                        // A data row with no value at index j stops the check; the message reports
                        // the key index j and the row's length.
                        sectorData = values[g];
                        // j is the nr of the key, so if j=0, we start building a new list with each first item of the multiple datalists
                        if (j >= sectorData.Count)
                        {
                            warningMessage = String.Format("Mismatch between the nr of bins and wind data! {0} nr bins expected, but found {1}", j, sectorData.Count);
                            ProjectFooterControl.WarningMessage = warningMessage;
                            ProjectFooterControl.ShowWarning = true;

                            return false;
                        }

                        sectorRow.Add(sectorData[j]);
                    }

                    // The number of data rows, not the number of keys, must equal the selected
                    // number of directions, since each row supplies one direction's value for this
                    // bucket.
                    if (sectorRow.Count != SelectedNumberOfDirections)
                    {
                        warningMessage = String.Format("Mismatch between the nr directions and wind data! {0} nr directions expected, but found {1}", SelectedNumberOfDirections, sectorRow.Count);
                        ProjectFooterControl.WarningMessage = warningMessage;
                        ProjectFooterControl.ShowWarning = true;

                        return false;
                    }

                    // Dictionary.Add throws when two keys produce the same range, such as two keys
                    // with the same <= bound.
                    destWindData.Add(tupleWindspeedBucket, sectorRow);
                    // The next bucket starts just above this one's upper bound, so the ranges do
                    // not overlap.
                    lowerBound = upperBound + 0.001;
                }


            }

            // Reached only when every check passed; the buckets on the case are replaced as a
            // whole.
            IoC.Application.CFDMainCase.WindspeedBuckets = destWindData;
            warningMessage = string.Empty;
            ProjectFooterControl.WarningMessage = warningMessage;
            ProjectFooterControl.ShowWarning = false;
            WindUpload = true;
            // Setting the message also sets WindUpload, which is already true here.
            WindUploadString = "Successfully completed importing the wind data!";

            return true;
        }
    }
}
