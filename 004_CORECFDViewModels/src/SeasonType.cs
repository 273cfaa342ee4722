using System;
using System.ComponentModel;
using System.Security.Cryptography;

namespace CORE.CFD.ViewModels
{
    /// <summary>
    /// Enum to represent the Season Types
    /// </summary>
    [Description("The Season Type")]
    public enum SeasonType
    {
        /// <summary>
        /// Season is described by crown density: Summer means dense crowns and Winter sparse ones.
        /// </summary>
        [Description("Dense Tree Crowns (Summer Season)")]
        Summer = 0,
        [Description("Sparse Tree Crowns (Winter Season)")]
        Winter = 1
    }
}
