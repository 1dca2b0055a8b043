using System;
using Evtero.Scene.V3;
using Slots.Common;

namespace ZALVETIA.Common.UserInterface.Contests
{
    /// <summary>
    /// A part of the contest panel with a scene of its own; its buttons click through the sound manager.
    /// </summary>
    abstract class ContestSubPanel : IDisposable
    {
        protected readonly SoundManager SoundManager;

        public abstract ContainerNode Container { get; }

        protected ContestSubPanel(SoundManager soundManager)
        {
            SoundManager = soundManager;
        }

        public virtual void Dispose()
        {
        }
    }
}
