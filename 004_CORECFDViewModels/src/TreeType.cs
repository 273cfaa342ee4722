/*
 * Lists five named tree species plus Custom, with fixed integers 0 to 5 and Description text;
 * inserting a member between them would not renumber the others.
 */
using System.ComponentModel;


namespace CORE.CFD.ViewModels
{
    /// <summary>
    /// Enum to represent the Tree Types
    /// </summary>
    [Description("Tree types to select")]
    public enum TreeType
    {
        [Description("Plane Tree")]
        PlaneTree = 0,
        [Description("Oak Tree")]
        Oak = 1,
        [Description("Sycamore Tree")]
        Sycamore = 2,
        [Description("Silver Birch")]
        SilverBirch = 3,
        [Description("Chestnut Tree")]
        Chestnut= 4,
        [Description("Custom Tree")]
        Custom = 5
    }
}
