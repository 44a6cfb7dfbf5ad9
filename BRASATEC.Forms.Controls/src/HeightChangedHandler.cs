namespace BRASATEC.Forms.Controls
{
    /// <summary>
    /// Raised by the folding panels with the signed change in height, negative when folding.
    /// </summary>
    public delegate void HeightChangedHandler(object sender, int iHeightChange);
}
