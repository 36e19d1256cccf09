using JalbeZo;

namespace JalbeZo
{
    /// <summary>
    /// Export flags.
    /// </summary>
    public sealed class ExportOptions
    {
        /// <summary>
        /// When true, eccentric reducers are exported as concentric ones.
        /// </summary>
        public bool ForceConcentricForEccentricReducers { get; set; }

        /// <summary>Note text used when ForceConcentricForEccentricReducers is true.</summary>
        public string EccAsConcNote { get; set; }

        /// <summary>Returns the hardcoded default values.</summary>
        public static ExportOptions Hardcoded() => new ExportOptions
        {
            ForceConcentricForEccentricReducers = true,
            EccAsConcNote = "NOTE: eccentric reducer exported as concentric"
        };
    }
}
