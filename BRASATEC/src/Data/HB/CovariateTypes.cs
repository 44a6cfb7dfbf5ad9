/*
 * Two covariate kinds, each tagged with a DescriptionAttribute text.
 */
using System.ComponentModel;

namespace BRASATEC.Data.HB
{
    /// <summary>
    /// Values are implicit: Categorical is 0 and Continuous is 1.
    /// </summary>
    public enum CovariateTypes
    {
        [Description("Categorical")]
        Categorical,
        [Description("Continuous")]
        Continuous
    }
}
