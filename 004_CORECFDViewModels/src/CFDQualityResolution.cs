/*
 * Lists four resolution levels, Low through VeryHigh, with fixed integers 0 to 3 and display text
 * in Description attributes.
 */
using System.ComponentModel;

namespace CORE.CFD.ViewModels
{
    public enum CFDQualityResolution
    {
        [Description("Low Resolution")]
        Low = 0,
        [Description("Medium Resolution")]
        Medium = 1,
        [Description("High Resolution")]
        High = 2,
        [Description("Very High Resolution")]
        VeryHigh = 3
    }
}
