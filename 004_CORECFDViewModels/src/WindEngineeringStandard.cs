/*
 * Lists four wind engineering standards with fixed integers 0 to 3, each Description naming the
 * standard; because the values are explicit, reordering members keeps each member's integer, while
 * a new member needs an unused number.
 */
using System.ComponentModel;

namespace CORE.CFD.ViewModels
{
    /// <summary>
    /// Enum to represent the Wind Engineering Standards
    /// </summary>
    [Description("The Wind Engineering Standard to be used")]
    public enum WindEngineeringStandard
    {
        [Description("Eurocode EN 1991-1-4:2005")]
        Eurocode_EN1991_1_4 = 0, // Priority
        [Description("AS/NZS 1170.2:2011 Australian/New Zealand Standard")]
        Australian_NewZealand_AS_NZS1170_2 = 1,
        [Description("Dutch NEN 8100:2006")]
        Dutch_NEN8100 = 2,
        [Description("City of London Microclimate Standard")]
        CityOfLondon = 3,
    }
}
