namespace Slots.Common.API.Model.PersonalOffer
{
    /// <summary>
    /// The additional data the server sends with an offer; mgapEnabled: a mini-game follows its purchase.
    /// </summary>
    public class OfferAdditionalDataDto
    {
        public bool mgapEnabled;
    }
}
