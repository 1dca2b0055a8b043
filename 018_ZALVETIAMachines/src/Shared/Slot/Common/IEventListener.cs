using System;

namespace ZALVETIA.Machines.Shared.Slot.Common
{
    /// <summary>An event of a source heard through a listener (machine 212's reel stops: the stopped reel's index).</summary>
    public interface IEventListener<T>
    {
        event Action<T> OnEvent;
    }
}
