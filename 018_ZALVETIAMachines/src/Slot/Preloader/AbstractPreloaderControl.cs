using System;
using Evtero;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.Preloader
{
    /// <summary>The scene shown while a slot loads; it shows the loading progress in percent it is told.</summary>
    public abstract class AbstractPreloaderControl : SceneObject, IProgress<int>
    {
        protected AbstractPreloaderControl(Game game) : base(game)
        {
        }

        public abstract void Report(int percent);
    }
}
