using MinigameEngine.Infrastructure.Messaging;

namespace ZALVETIA.Machines.Slot.Slot.Slot115
{
    /// <summary>The bonus's message results of its own.</summary>
    internal static class Constants
    {
        /// <summary>A restored bonus uncovers the picks made before.</summary>
        public const MessageResult MESSAGE_RESULT_BONUS_UNCOVER = MessageResult.RestoreSelected;
    }
}
