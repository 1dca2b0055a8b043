using System.Collections.Generic;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot129
{
    /// <summary>
    /// The free spins' sticky wilds: as a free spin is asked, each cell its answer holds sticky (its sticky indexes,
    /// row by row) is covered by a sticky wild entity that stays over the spin; a recovered game's cells are covered at
    /// once, and the sticky wilds go once the free spins end. Nothing while the helper holds the answer inactive.
    /// </summary>
    internal class Slot129StickyWildComponent : EnvironmentComponent
    {
        protected readonly BaseStickyWildHelper _helper;
        private BaseReelsGame _reelsGame;
        private IGraphicsSlotParams _slotParams;

        public Slot129StickyWildComponent(BaseStickyWildHelper helper)
        {
            _helper = helper;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
            _slotParams = context.SlotParams;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.FreeSpin.ParamedEntering += MakeRequestOnParamedEntering;
            GameStateMachine.FreeSpinRecovery.ParamedEntered += FreeSpinRecoveryParamedEntered;
            GameStateMachine.EndOfFreeSpins.ParamedEntering += EndFreeSpin;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.FreeSpin.ParamedEntering -= MakeRequestOnParamedEntering;
                GameStateMachine.FreeSpinRecovery.ParamedEntered -= FreeSpinRecoveryParamedEntered;
                GameStateMachine.EndOfFreeSpins.ParamedEntering -= EndFreeSpin;
            }
            base.Unsubscribe();
        }

        protected bool IsStickingActive(SpinResponse current, SpinResponse previous) => _helper.IsActive(current);

        /// <summary>The answer's sticky cells are covered before the next free spin is asked.</summary>
        protected void MakeRequestOnParamedEntering(SpinResponse current, SpinResponse previous)
        {
            if (IsStickingActive(current, previous))
                StickIcons(current.StickyIndexes);
        }

        protected virtual void FreeSpinRecoveryParamedEntered(SpinResponse current, SpinResponse previous)
        {
            if (IsStickingActive(current, previous))
                StickIcons(current.StickyIndexes);
        }

        protected virtual void EndFreeSpin(SpinResponse current, SpinResponse previous)
        {
            _reelsGame.ReelEngine.EntitiesEngine.RemoveAllStickyIconEntities();
        }

        /// <summary>Covers each cell (its index row by row) that holds no sticky wild yet.</summary>
        private void StickIcons(IEnumerable<int> indexes)
        {
            var engine = _reelsGame.ReelEngine;
            foreach (var index in indexes)
            {
                var reel = index % _slotParams.SlotColumns;
                var line = index / _slotParams.SlotColumns;
                if (engine.GetStickyIconEntity(reel, line) == null)
                    engine.CreateStickyWildEntity(reel, line, _helper.StickyIconIndex, engine.IconModel);
            }
        }
    }
}
