using Slots.Common.Entities.Inbox;

namespace ZALVETIA.Common.UI.Model.Inbox
{
    /// <summary>
    /// Makes the handling strategy for one inbox entity, which the list hands on with its item's clicks.
    /// </summary>
    public interface IListItemHandlingStrategiesFactory
    {
        IInboxItemHandlingStrategy Create(IInboxEntity entity);
    }
}
