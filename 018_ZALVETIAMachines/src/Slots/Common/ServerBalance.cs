namespace Slots.Common
{
    /// <summary>
    /// The coins balance the server last reported, which a feature paid outside a spin raises.
    /// </summary>
    public class ServerBalance
    {
        public long Balance { get; private set; }

        public void Update(long balance)
        {
            Balance = balance;
        }
    }
}
