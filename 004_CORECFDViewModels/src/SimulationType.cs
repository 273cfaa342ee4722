/*
 * Two simulation types with fixed integers 0 and 1; StructuralLoading's Description reads
 * Individual Directional Studies.
 */
using System.ComponentModel;

namespace CORE.CFD.ViewModels
{
    public enum SimulationType
    {
        [Description("Pedestrian Wind Comfort Study")]
        PedestrianWindComfort = 0, // RANS
        [Description("Individual Directional Studies")]
        StructuralLoading = 1
    }
}
