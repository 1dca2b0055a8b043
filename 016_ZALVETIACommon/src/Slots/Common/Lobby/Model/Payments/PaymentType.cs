namespace Slots.Common.Lobby.Model.Payments
{
    /// <summary>
    /// The flow a payment goes through.
    /// </summary>
    public enum PaymentType
    {
        Legacy,
        TtbSpinsPurchase
    }
}
