/*
 * Two model types; implicit values give Proposed 0 and Existing 1, matching the same-named
 * LayerGroup members.
 */
using System.ComponentModel;

namespace CORE.CFD.ViewModels
{
    /// <summary>
    /// Model Types for selection
    /// </summary>
    [Description("The model Type")]
    public enum ModelType
    {
        [Description("Building(s) of Interest")]
        Proposed,
        [Description("Existing Building")]
        Existing
    };
}
