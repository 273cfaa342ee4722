/*
 * Builds the read-only summary of a new project's simulation settings for the tenth wizard page.
 * The constructor creates the header and footer view models, then reads the shared main case from
 * IoC.Application.CFDMainCase and turns each group of settings into a SummaryTextItem: a heading
 * plus a list of lines. The first five headings are always added, even with an empty list.
 * Optional groups are added only when they produce at least one line. The finished list is also
 * written to the case logger, and because it is built once at construction it reflects the main
 * case only as it stood then.
 */
using CORE.CFD.Simscale;
using CORE.MVVM.Template.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CORE.CFD.ViewModels
{
    public class NewProjectSettings10ViewModel : BaseViewModel
    {
        #region Variables

        private ProjectHeaderViewModel projectHeaderControl;
        private ProjectFooterViewModel projectFooterControl;
        /// <summary>
        /// Filled in a fixed heading order by PopulateSummaryText; the view shows items in this
        /// list order.
        /// </summary>
        private List<SummaryTextItem> summaryText;

        #endregion
        #region Properties

        /// <summary>
        /// Project overview project header text under breadcrumbs.
        /// </summary>
        public ProjectHeaderViewModel ProjectHeaderControl
        {
            get { return projectHeaderControl; }
            set
            {
                if (Equals(projectHeaderControl, value))
                    return;
                projectHeaderControl = value;
                RaisePropertyChanged("ProjectHeaderControl");
            }
        }

        /// <summary>
        /// Overview of last page - content header text at left.
        /// </summary>
        public ProjectFooterViewModel ProjectFooterControl
        {
            get { return projectFooterControl; }
            set
            {
                if (Equals(projectFooterControl, value))
                    return;
                projectFooterControl = value;
                RaisePropertyChanged("ProjectFooterControl");
            }
        }

        /// <summary>
        /// List of final settings from previous pages to check and continue to launch estimate case.
        /// </summary>
        public List<SummaryTextItem> SummaryText
        {
            get { return summaryText; }
            set
            {
                // Equals on a List compares references, so assigning the same instance raises
                // nothing, and later Add calls on the list raise no notification either.
                if (Equals(summaryText, value))
                    return;
                summaryText = value;
                RaisePropertyChanged("SummaryText");
            }
        }

        /// <summary>
        /// Never reassigned in this class, so the footer always receives an empty warning message
        /// from here.
        /// </summary>
        private string warningMessage = string.Empty;
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="NewProjectSettings10ViewModel"/> class.
        /// </summary>
        public NewProjectSettings10ViewModel()
        {
            ProjectHeaderControl = new ProjectHeaderViewModel();
            // Runs before PopulateSummaryText, so header and footer exist even if reading the main
            // case below throws.
            ProjectFooterControl = new ProjectFooterViewModel(true, 10, warningMessage);
            PopulateSummaryText();
        }

        /// <summary>
        /// Populates the text for each heading required on the page.
        /// </summary>
        private void PopulateSummaryText()
        {
            // A fresh list is assigned first so the change is raised once. The Add calls that
            // follow happen inside the constructor, before any binding can observe this instance.
            this.SummaryText = new List<SummaryTextItem>();
            // Every section below reads from this one shared case object, which must be set before
            // the page is created.
            var cfdMainCaseViewModel = IoC.Application.CFDMainCase;

            var content = new List<string>
                {
                    Enums.GetEnumDescription(cfdMainCaseViewModel.SelectedExiProp)
                };
            SummaryText.Add(new SummaryTextItem( "Scenario:", content));

            content = new List<string>
                {
                    Enums.GetEnumDescription(cfdMainCaseViewModel.SelectedSimulationType)
                };
            SummaryText.Add(new SummaryTextItem( "Simulation Type:", content));

            content = new List<string>
                {
                    Enums.GetEnumDescription(cfdMainCaseViewModel.SelectedCFDQuality)
                };
            SummaryText.Add(new SummaryTextItem( "Simulation Fineness:", content));

            // Pedestrian wind comfort shows only a count, such as "8 directions". Other types list
            // each selected direction's name with a degree sign, so selected names "0" and "90"
            // give "0°" and "90°". With no directions selected, the heading is still added with no
            // lines.
            content = new List<string>();
            if (cfdMainCaseViewModel.SelectedSimulationType.Equals(SimulationType.PedestrianWindComfort))
            {
                content.Add(string.Format("{0} directions", cfdMainCaseViewModel.SelectedNumberOfDirections.ToString()));
            }
            else
            {
                foreach (var selecteddir in cfdMainCaseViewModel.Directions.Where(d => d.IsSelected).ToList())
                {
                    content.Add(selecteddir.Name + "°");
                }
            }
            SummaryText.Add(new SummaryTextItem( "Directions to run:", content));

            content = new List<string>();
            // One terrain condition applies to all directions unless directional terrain is on. In
            // that case there is one description per selected direction, in the same order as the
            // directions list above.
            if (!cfdMainCaseViewModel.DirectionalTerrainConditions)
            {
                content.Add(Enums.GetEnumDescription(cfdMainCaseViewModel.SelectedTerrainCondition));
            }
            else
            {
                foreach (var selecteddir in cfdMainCaseViewModel.Directions.Where(d => d.IsSelected).ToList())
                {
                    content.Add(Enums.GetEnumDescription(selecteddir.SelectedTerrainCondition));
                }
            }
            SummaryText.Add(new SummaryTextItem( "Terrain Conditions:", content));

            content = new List<string>();
            // Layers whose name contains "Vegetation" (case-sensitive) are left out here because
            // the vegetation collection gets its own heading below.
            foreach (var selectedGeomLayer in cfdMainCaseViewModel.SelectedLayers.Where(l => !l.Name.Contains("Vegetation")).Where(l => l.IsSelected).ToList())
            {
                content.Add(selectedGeomLayer.Name);
            }
            if(content.Count > 0)
                SummaryText.Add(new SummaryTextItem( "Selected Geometry Layers:", content));

            content = new List<string>();
            if (cfdMainCaseViewModel.SelectedLayersVegetation != null)
            {
                foreach (var selectedVegLayer in cfdMainCaseViewModel.SelectedLayersVegetation.Where(l => l.IsSelected).ToList())
                {
                    content.Add(selectedVegLayer.Name);
                }
                if (content.Count > 0)
                    SummaryText.Add(new SummaryTextItem("Selected Vegetation Layers:", content));
            }

            content = new List<string>();
            // Comfort results are only reported for pedestrian wind comfort cases.
            if (cfdMainCaseViewModel.SelectedSimulationType.Equals(SimulationType.PedestrianWindComfort))
            {
                foreach (var selectedComfLayer in cfdMainCaseViewModel.ComfortLayers.Where(l => l.IsSelected).ToList())
                {
                    content.Add(selectedComfLayer.Name);
                }

                // Region and height lines are indented four spaces to read as sub-lines, and
                // appear only when at least one comfort layer is selected.
                if (content.Count > 0)
                {
                    content.Add(string.Format("    Region of interest: {0} m.", cfdMainCaseViewModel.RegionOfInterest.ToString()));
                    content.Add(string.Format("    Relative Height: {0} m.", cfdMainCaseViewModel.RelativeHeight.ToString()));

                }

                // Counted independently of the layers. With no comfort layers but 3 roof IDs, the
                // section is just "3 Comfort Roof Surfaces selected" plus the standard line.
                if (cfdMainCaseViewModel.SelectedRoofComfortIDs != null && cfdMainCaseViewModel.SelectedRoofComfortIDs.Count > 0)
                {
                    content.Add(string.Format("{0} Comfort Roof Surfaces selected", cfdMainCaseViewModel.SelectedRoofComfortIDs.Count.ToString()));
                }
                // The standard line is added last and only when something above was listed, so an
                // empty comfort section is dropped entirely.
                if(content.Count > 0)
                {
                    content.Add(string.Format("    Wind Engineering Standard: {0}", cfdMainCaseViewModel.SelectedWindEngineeringStandard));
                    SummaryText.Add(new SummaryTextItem("Comfort Results:", content));
                }
            
            }

            content = new List<string>();
            if (cfdMainCaseViewModel.ForcesMomentsLayers != null)
            {
                foreach (var selectedFMLayer in cfdMainCaseViewModel.ForcesMomentsLayers.Where(l => l.IsSelected).ToList())
                {
                    content.Add(selectedFMLayer.Name);
                }
                if (content.Count > 0)
                { 
                    if (cfdMainCaseViewModel.ForcesMomentsOrigin != null)
                    {
                        // An origin of exactly (0, 0, 0) prints no origin line. Otherwise each
                        // coordinate is rounded to three decimals, so X = 1.23456 prints as 1.235.
                        if(cfdMainCaseViewModel.ForcesMomentsOrigin.X != 0 || cfdMainCaseViewModel.ForcesMomentsOrigin.Y != 0 || cfdMainCaseViewModel.ForcesMomentsOrigin.Z != 0)
                        {
                            content.Add(string.Format("    Origin: {0}, {1}, {2}",
                            Math.Round(cfdMainCaseViewModel.ForcesMomentsOrigin.X,3).ToString(),
                            Math.Round(cfdMainCaseViewModel.ForcesMomentsOrigin.Y, 3).ToString(),
                            Math.Round(cfdMainCaseViewModel.ForcesMomentsOrigin.Z, 3).ToString()));
                        }          

                    }
                    SummaryText.Add(new SummaryTextItem("Forces and Moments:", content));
                }
            }

            content = new List<string>();
            if (cfdMainCaseViewModel.SurfaceResultLayers != null)
            {
                foreach (var selectedSurLayer in cfdMainCaseViewModel.SurfaceResultLayers.Where(l => l.IsSelected).ToList())
                {
                    content.Add(selectedSurLayer.Name);
                }
                if (content.Count > 0)
                {
                    // Transient and averaged flags are only reported when at least one surface
                    // layer is selected; with no layers the whole heading is omitted.
                    if (cfdMainCaseViewModel.SurfaceResultsTransient)
                    {
                        content.Add("    Transient Results");
                    }
                    if (cfdMainCaseViewModel.SurfaceResultsAveraged)
                    {
                        content.Add("    Averaged Results");
                    }
                    SummaryText.Add(new SummaryTextItem("Surface results:", content));
                }
            }

            content = new List<string>();
            if (cfdMainCaseViewModel.ProbeLocations != null && cfdMainCaseViewModel.ProbeLocations.Count > 0)
            {
                // Each probe location is a comma-separated string whose fourth field names its
                // set, and the distinct fourth fields are counted. For example, "1,2,3,A",
                // "4,5,6,A" and "7,8,9,B" give "2 Probe sets selected". A location with fewer than
                // four fields throws IndexOutOfRangeException.
                content.Add(string.Format("{0} Probe sets selected", cfdMainCaseViewModel.ProbeLocations.Select(location => location.Split(',')[3]).Distinct().Count().ToString()));
                SummaryText.Add(new SummaryTextItem("Probe sets:", content));
            }

            content = new List<string>();
            if (cfdMainCaseViewModel.AlongPlaneResults)
            {
                content.Add("Vertical planes along wind");
            }
            if(cfdMainCaseViewModel.AcrossPlaneResults)
            {
                content.Add("Vertical planes across wind");
            }
            // Plane origins are listed only when along-wind or across-wind planes were requested,
            // because content is still empty at this point otherwise.
            if (content.Count > 0 && cfdMainCaseViewModel.PlanesOrigin != null && cfdMainCaseViewModel.PlanesOrigin.Count > 0)
            {
                content.Add(string.Format("{0} Planes origin at:", cfdMainCaseViewModel.PlanesOrigin.Count.ToString()));
                foreach (var porigin in cfdMainCaseViewModel.PlanesOrigin)
                {
                    content.Add(string.Format("    {0}, {1}, {2}",
                             Math.Round(porigin.X, 3).ToString(),
                             Math.Round(porigin.Y, 3).ToString(),
                             Math.Round(porigin.Z, 3).ToString()));
                }
            }
            // Horizontal planes are independent of the vertical ones. They show a count line
            // followed by one indented height per entry, in collection order.
            if (cfdMainCaseViewModel.HorizontalPlaneResults)
            {
                content.Add(string.Format("{0} Horizontal planes at height:", cfdMainCaseViewModel.HorizontalPlaneHeights.Count));
                foreach(var planeheight in cfdMainCaseViewModel.HorizontalPlaneHeights)
                {
                    content.Add(string.Format("    {0} m.", planeheight.ToString()));
                }
            }
            // The transient and averaged lines apply to all plane types together, so they are
            // appended once after both vertical and horizontal entries.
            if (content.Count > 0)
            {
                if (cfdMainCaseViewModel.PlaneResultsTransient)
                {
                    content.Add("    Transient Results");
                }
                if (cfdMainCaseViewModel.PlaneResultsAveraged)
                {
                    content.Add("    Averaged Results");
                }
                SummaryText.Add(new SummaryTextItem("Slicing Planes:", content));
            }

            // Logs each heading followed by its ContentString, giving a text record of exactly
            // what the page displays.
            var logger = IoC.Application.CFDMainCase.Logs.Logger;
            logger.Info("Summary of simulation settings:");
            foreach (var line in SummaryText)
            {
                logger.Info($"{line.Name} {line.ContentString}");
            }
        }
    }
}
