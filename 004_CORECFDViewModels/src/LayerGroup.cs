/*
 * Lists six layer groups for selection, each with Description display text; with no explicit
 * values the integers follow declaration order, so Proposed is 0 and AdditionalScenario is 5.
 */
using System.ComponentModel;

namespace CORE.CFD.ViewModels
{
    /// <summary>
    /// Layer Groups for selection
    /// </summary>
    [Description("Layer Groups to be selected")]
    public enum LayerGroup
    {
        [Description("Building(s) of interest")]
        Proposed,
        [Description("Existing Building")]
        Existing,
        [Description("Surrounding Context")]
        Context,
        [Description("Ground Surfaces")]
        Ground,
        [Description("Vegetation Surfaces")]
        Vegetation,
        [Description("Additional Scenario")]
        AdditionalScenario
    };
}
