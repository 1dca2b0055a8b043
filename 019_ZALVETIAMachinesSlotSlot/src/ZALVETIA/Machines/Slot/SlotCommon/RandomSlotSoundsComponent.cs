using System;
using System.Collections.Generic;
using Evtero.Components;
using Evtero.Scene.V2ToV3Migration;
using ReelsEngine.V2ToV3Migration;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The slot's random sounds: as the reels stop on a spin, one of the sounds scene's random sounds (the children
    /// of its "random_sounds" node; a machine without it has none) plays, picked at random; in free spins only
    /// when the machine asks for it.
    /// </summary>
    public class RandomSlotSoundsComponent : SlotComponent
    {
        /// <summary>The sounds scene's node whose children are the random sounds (the name is invented).</summary>
        public const string RandomSoundsId = "random_sounds";

        /// <summary>The state that plays a sound node.</summary>
        public const string PlayState = "play";

        private readonly bool _playInFreeSpins;
        private readonly Random _random = new Random();
        private readonly List<GameComponent> _sounds = new List<GameComponent>();

        public RandomSlotSoundsComponent(bool playInFreeSpins = false)
        {
            _playInFreeSpins = playInFreeSpins;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            var holder = context.SoundsScene?.FindById<GameComponent>(RandomSoundsId);
            if (holder != null)
            {
                _sounds.AddRange(holder.GetChildren());
            }
        }

        public override void Subscribe()
        {
            GameStateMachine.Stop.ParamedEntered += OnStopped;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.Stop.ParamedEntered -= OnStopped;
            }
        }

        public override void Unload(LoadContext context)
        {
            _sounds.Clear();
            base.Unload(context);
        }

        private void OnStopped(SpinResponse current, SpinResponse previous)
        {
            var inFreeSpins = current != null && current.CurrentFreeSpins > 0;
            if (_sounds.Count == 0 || (inFreeSpins && !_playInFreeSpins))
            {
                return;
            }
            _ = _sounds[_random.Next(_sounds.Count)].PostStateMachineEventAsync(PlayState);
        }
    }
}
