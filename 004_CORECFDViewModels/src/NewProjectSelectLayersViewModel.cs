/*
 * Builds the layer-selection step of the new-project wizard from the layers of the Rhino model.
 * The constructor asks the pipeline for the layers and the unit system. It fills either the
 * general layer list or the vegetation list, depending on the application's selected layer group.
 * It then builds the footer as step 2 with any warning the load produced. Both lists are stored on
 * the shared CFDMainCase, so later wizard steps see what the user ticks here.
 */
using CORE.CFD.Kernel;
using CORE.MVVM.Template.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CORE.CFD.ViewModels
{
    public class NewProjectSelectLayersViewModel : BaseViewModel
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

        private ICFDContextPipeline _pipeline;
        public ObservableCollection<SelectableLayer> Layers
        {
            get
            {
                return IoC.Application.CFDMainCase.AllLayers;
            }
            set
            {
                IoC.Application.CFDMainCase.AllLayers = value;
                RaisePropertyChanged("Layers");
            }
        }

        public ObservableCollection<SelectableVegetationLayer> VegetationLayers
        {
            get
            {
                return IoC.Application.CFDMainCase.AllVegetationLayers;
            }
            set
            {
                if (Equals(VegetationLayers, value)) return;
                IoC.Application.CFDMainCase.AllVegetationLayers = value;
                RaisePropertyChanged("VegetationLayers");
            }
        }
        public bool ShowVegetationLayers
        {
            get
            {
                // Tells the view which of the two lists to show; it is worked out from the shared
                // layer group on each read.
                return IoC.Application.SelectedLayerGroup == LayerGroup.Vegetation;
            }
        }


        public string SelectedLayerDescription
        {
            get
            {
                return Enums.GetEnumDescription(IoC.Application.SelectedLayerGroup);
            }
        }

        private string warningMessage = string.Empty;
        Dictionary<Guid, string> layers = new Dictionary<Guid, string>();
        private string units = string.Empty;
        public NewProjectSelectLayersViewModel(ICFDContextPipeline pipeline)
        {
            _pipeline = pipeline;
            // Has to run before the footer is built, because it sets warningMessage, which the
            // footer only receives at construction.
            LoadLayersFromRhino();

            ProjectHeaderControl = new ProjectHeaderViewModel();
            ProjectFooterControl = new ProjectFooterViewModel(true, 2, warningMessage);
        }

        public void LoadLayersFromRhino()
        {
            layers = new Dictionary<Guid, string>();
            // The pipeline returns the layers as a Guid-keyed dictionary and reports the model's
            // unit system through units.
            layers = _pipeline.GetRhinoLayers(out units);

            // An empty unit string leaves the case's existing UnitSystem as it was.
            if (!string.IsNullOrEmpty(units))
                IoC.Application.CFDMainCase.UnitSystem = units;

            // Both lists are replaced on every load, so the list not used for the current layer
            // group ends up empty and earlier ticks are dropped.
            Layers = new ObservableCollection<SelectableLayer>();
            VegetationLayers = new ObservableCollection<SelectableVegetationLayer>();

            // Every layer starts unticked and carries the current layer group.
            foreach (var layer in layers)
            {
                if (IoC.Application.SelectedLayerGroup != LayerGroup.Vegetation)
                    Layers.Add(new SelectableLayer(layer.Value, layer.Key, false, IoC.Application.SelectedLayerGroup));
                else
                    VegetationLayers.Add(new SelectableVegetationLayer(layer.Value, layer.Key, false, IoC.Application.SelectedLayerGroup));
            }

            if (layers.Count == 0)
                warningMessage = "No layers found. Make sure you have layers in the Rhino model.";
        }
    }
}
