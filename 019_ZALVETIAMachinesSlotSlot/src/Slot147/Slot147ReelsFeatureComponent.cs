using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;

namespace ZALVETIA.Machines.Slot.Slot.Slot147
{
    /// <summary>
    /// A feature of machine 147's stopped reels: as its engine's reels stop, it acts on the view they show (the
    /// answer's); what it drew over the reels goes as the next spin is asked.
    /// </summary>
    internal abstract class Slot147ReelsFeatureComponent : EnvironmentComponent
    {
        protected ReelEngine _reelEngine;

        public override void Initialize()
        {
            base.Initialize();
            _reelEngine = ((MultiEngineMachineEnvironment)MachineEnvironment).MultiReelEngines.ReelEngines[0];
            _reelEngine.SlotsStoped += OnSlotsStopped;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.MakeRequest.ParamedEntering += OnRequest;
        }

        public override void Unsubscribe()
        {
            if (_reelEngine != null)
            {
                _reelEngine.SlotsStoped -= OnSlotsStopped;
            }
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedEntering -= OnRequest;
            }
            base.Unsubscribe();
        }

        private void OnRequest(SpinResponse current, SpinResponse previous)
        {
            _reelEngine.EntitiesEngine.RemoveEntitiesByFilter(SubstituteSystem.SubstituteMarker);
        }

        private void OnSlotsStopped()
        {
            var viewReels = MachineEnvironment.ResponseWrapper.SpinResult?.viewReels;
            if (viewReels != null)
            {
                OnReelsStopped(viewReels);
            }
        }

        protected abstract void OnReelsStopped(List<List<int>> viewReels);
    }

    /// <summary>The mystery symbol: each stopped mystery icon plays its reveal (`reveal`, an invented name).</summary>
    internal class Slot147MysterySymbolComponent : Slot147ReelsFeatureComponent
    {
        private const string RevealAnimation = "reveal";

        protected override void OnReelsStopped(List<List<int>> viewReels)
        {
            for (var reel = 0; reel < viewReels.Count; reel++)
            {
                for (var line = 0; line < viewReels[reel].Count; line++)
                {
                    if (viewReels[reel][line] == Slot147Constants.MysteryIconIndex)
                    {
                        var entity = _reelEngine.GetStopedEntity(reel, line);
                        if (entity != null)
                        {
                            _reelEngine.StartAnimation(entity, RevealAnimation);
                        }
                    }
                }
            }
        }
    }

    /// <summary>The expanded wild: a stopped reel that shows the wild gets the wild drawn over its every cell, playing the wild reel's animation.</summary>
    internal class Slot147ExpandedWildComponent : Slot147ReelsFeatureComponent
    {
        protected override void OnReelsStopped(List<List<int>> viewReels)
        {
            for (var reel = 0; reel < viewReels.Count; reel++)
            {
                if (!viewReels[reel].Contains(Slot147Constants.WildIconIndex))
                {
                    continue;
                }

                for (var line = 0; line < viewReels[reel].Count; line++)
                {
                    _reelEngine.SubstituteEntity(reel, line, viewReels[reel][line], Slot147Constants.WildIconIndex, true, Slot147Constants.WildReel);
                }
            }
        }
    }
}
