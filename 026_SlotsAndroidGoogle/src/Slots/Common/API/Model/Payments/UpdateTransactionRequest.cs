namespace Slots.Common.API.Model.Payments
{
    /// <summary>
    /// The body of a purchase's transaction update; each store's request adds what the server checks it by.
    /// </summary>
    public abstract class UpdateTransactionRequest
    {
    }
}
