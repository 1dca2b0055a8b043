namespace Slots.Common.Controllers
{
    /// <summary>A message a controller listens for (a screen's closing, as Slot455's bonus game's).</summary>
    public interface IEvent
    {
    }
}
