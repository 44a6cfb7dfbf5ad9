/*
 * Lists three alpha matrix options, with explicit values 0 to 2.
 */
namespace BRASATEC.Data.HB
{
    public enum AlphaMatrixTypes
    {
        Default = 0,
        CustomPrior = 1,
        Covariates = 2
    }
}
