namespace ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory
{
    /// <summary>
    /// The size a benefit icon is built in.
    /// </summary>
    public enum BenefitIconUiControlSize
    {
        Default,
        Large,
        XLarge
    }
}
