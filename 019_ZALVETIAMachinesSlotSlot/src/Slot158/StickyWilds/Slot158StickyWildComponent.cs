/*
 * Keeps sticky wilds on one reel engine in line with the server's StickyIndexes during free spins.
 * Subscribe hooks three state-machine events. FreeSpinRecovery rebuilds every listed wild.
 * Entering MakeRequest adds wilds that are new and animates them with the wild's sound. Entering
 * EndOfFreeSpins removes all sticky entities from the engine. Each handler does nothing unless the
 * response has a non-empty StickyIndexes list.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot158.StickyWilds
{
    using Evtero.Ext;

    using ReelsEngine;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.GameStateMachine.States;
    using ReelsEngine.BaseGame.ReelNetAPI;

    using ZALVETIA.Machines.Slot.MultiEngine;
    using ZALVETIA.Machines.Slot.ReelEngineExtentions;

    internal class Slot158StickyWildComponent : MultiEngineStickyIconComponent
    {
        /// <summary>
        /// A flat sticky index is split into reel and line using this column count.
        /// </summary>
        private const int SlotColums = 10;

        private readonly int _engineIndex;
        private readonly int _stickyWildId;

        private MultiEngineMachineEnvironment _multiEnviroment;

        public Slot158StickyWildComponent(
            int stickyWildId,
            int engineIndex,
            params int[] staticEngineIndexes
        )
            : base(staticEngineIndexes)
        {
            _engineIndex = engineIndex;
            _stickyWildId = stickyWildId;
        }

        public override void Initialize()
        {
            // The environment is cast once and kept for reaching the engine at _engineIndex.
            _multiEnviroment = (MultiEngineMachineEnvironment)(object)MachineEnvironment;
        }

        public override void Subscribe()
        {
            base.Subscribe();

            GameStateMachine.MakeRequest.ParamedEntering += MakeRequestOnParamedEntering;
            GameStateMachine.FreeSpinRecovery.ParamedEntered += FreeSpinRecoveryParamedEntered;
            GameStateMachine.EndOfFreeSpins.ParamedEntering += EndFreeSpin;
        }

        private void FreeSpinRecoveryParamedEntered(
            SpinResponse current,
            SpinResponse previous
        )
        {
            if (!IsActive(current))
            {
                return;
            }

            // Recovery creates an entity for every index without checking for an existing one, and
            // it plays no animation.
            foreach (int stickyIndex in current.StickyIndexes)
            {
                int reelId = stickyIndex % SlotColums;
                int lineId = stickyIndex / SlotColums;

                _multiEnviroment.MultiReelEngines.ReelEngines[_engineIndex].CreateStickyWildIconEntity(reelId, lineId, _stickyWildId);
            }
        }

        public override void Unsubscribe()
        {
            // The null check allows Unsubscribe to run when there is no state machine.
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedEntering -= MakeRequestOnParamedEntering;
                GameStateMachine.FreeSpinRecovery.ParamedEntered -= FreeSpinRecoveryParamedEntered;
                GameStateMachine.EndOfFreeSpins.ParamedEntering -= EndFreeSpin;
            }
            base.Unsubscribe();
        }

        private void MakeRequestOnParamedEntering(
            SpinResponse current,
            SpinResponse previous
        )
        {
            // Adding is skipped on the first response, when there is no previous one, and when
            // CurrentFreeSpins is zero.
            if (!IsStickingActive(current, previous))
            {
                return;
            }

            var sound = ((GameEnvironment)MachineEnvironment).IconModel.GetIconSound(_stickyWildId);
            // The wild sound is stopped once before the loop, so a new wild starts it again.
            sound.Stop();
            foreach (var stickyIndex in current.StickyIndexes)
            {
                var reelId = stickyIndex % SlotColums;
                var lineId = stickyIndex / SlotColums;

                // Positions that already hold this wild are left alone. Only newly listed indexes
                // are created, animated and heard.
                if (_multiEnviroment.MultiReelEngines.ReelEngines[_engineIndex].GetStickyIconEntity(reelId, lineId, _stickyWildId) == null)
                {
                    var entity = _multiEnviroment.MultiReelEngines.ReelEngines[_engineIndex].CreateStickyWildIconEntity(
                        reelId,
                        lineId,
                        _stickyWildId
                    );
                    // An empty animation name and a null callback are passed for the new entity.
                    _multiEnviroment.MultiReelEngines.ReelEngines[_engineIndex].StartAnimation(entity, string.Empty, null);

                    sound.Play();
                }
            }
        }

        private void EndFreeSpin(SpinResponse current, SpinResponse previous)
        {
            if (IsActive(current))
            {
                // Every sticky icon entity on this engine is removed, not only the ones made from
                // StickyIndexes.
                _multiEnviroment.MultiReelEngines.ReelEngines[_engineIndex].EntitiesEngine.RemoveAllStickyIconEntities();
            }
        }

        private bool IsStickingActive(
            SpinResponse current,
            SpinResponse previous
        )
        {
            // A response with stickies counts only in a free spin that follows an earlier
            // response.
            return IsActive(current) && previous != null && current.CurrentFreeSpins != 0;
        }

        public bool IsActive(SpinResponse response)
        {
            // A null response or null StickyIndexes counts as inactive, the same as an empty list.
            var stickyIndexes = response?.StickyIndexes;
            return stickyIndexes != null && stickyIndexes.Count > 0;
        }
    }
}
