namespace Slots.Common.API.Model.Machine
{
    /// <summary>
    /// The player's status as the machines tell it outside a spin: the aggregator its messages (UserStatusMessage)
    /// go through.
    /// </summary>
    public static class UserStausEventModel
    {
        public static IEventAggregator Aggregator { get; } = new EventAggregator();
    }

    /// <summary>The player's balance to show.</summary>
    public class UserStatusMessage
    {
        public UserStatusMessage(double balance)
        {
            Balance = balance;
        }

        public double Balance { get; }
    }
}
