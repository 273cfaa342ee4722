using System.ComponentModel;


namespace CORE.CFD.ViewModels
{
    // Wind Tunnel Terrain Categories

    /// <summary>
    /// Enum to represent the Terrain Conditions for the approaching flow
    /// </summary>
    [Description("Terrain Conditions for the approaching flow")]
    public enum TerrainCondition
    {
        /// <summary>
        /// Categories 0 to IV map to values 0 to 4, so the numeric value matches the category
        /// number; CityCentre at 5 carries no category label.
        /// </summary>
        [Description("Coastal Terrain (Category 0)")]
        CoastalArea = 0, //Fetch x500 upwind from change in roughness
        [Description("Flat Terrain (Category I)")]
        FlatTerrain = 1, //Fetch x500 upwind from change in roughness
        [Description("Open Terrain (Category II)")]
        OpenTerrain = 2, //Fetch x500 upwind from change in roughness
        [Description("Suburban Area (Category III)")]
        SuburbanArea = 3, //Fetch x500 upwind from change in roughness
        [Description("Urban Area (Category IV)")]
        UrbanArea = 4, //Fetch x500 upwind from change in roughness
        [Description("Dense City Centre")]
        CityCentre = 5
    }
}
