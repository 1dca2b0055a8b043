namespace ZALVETIA.Common.UserInterface.Popups.PersonalOffers2.Benefits
{
    /// <summary>
    /// A benefit an offer gives; the benefits provider keeps one of each type.
    /// </summary>
    public interface IOfferBenefit
    {
    }
}
