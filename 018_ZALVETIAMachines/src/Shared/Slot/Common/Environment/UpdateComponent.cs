using System;
using System.Collections.Generic;
using Evtero;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.Common.Environment
{
    /// <summary>
    /// Updates the slot's updatables (IUpdatable, as the machine's module registers them: its reels engine) on each
    /// frame of the game while the slot is initialized.
    /// </summary>
    public class UpdateComponent : SlotComponent
    {
        private readonly IEnumerable<IUpdatable> _updatables;

        public UpdateComponent(IEnumerable<IUpdatable> updatables)
        {
            _updatables = updatables;
        }

        public override void Initialize()
        {
            base.Initialize();
            Game.FramePulse.FramePulsate += OnPulsate;
        }

        public override void Deinitialize()
        {
            Game.FramePulse.FramePulsate -= OnPulsate;
            base.Deinitialize();
        }

        private void OnPulsate(float dt)
        {
            var time = new GameTime(Game.GameTime.FrameId, Game.TotalTime, TimeSpan.FromMilliseconds(dt));
            foreach (var updatable in _updatables)
            {
                updatable.Update(time);
            }
        }
    }
}
