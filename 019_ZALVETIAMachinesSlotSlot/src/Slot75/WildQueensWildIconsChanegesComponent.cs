/*
 * When free spins end, every stopped cell showing icon index 3 or 4 gets a DrawableIndex component
 * of 2 on its entity. The lifecycle order matters. Load stores the game environment, reels game
 * and slot parameters. Initialize then reads the reel engine from that environment, and Subscribe
 * attaches the free spin end handler.
 */
using System;
using System.Linq;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using static ReelsEngine.EventArgs.FreeSpins;

namespace ZALVETIA.Machines.Slot.Slot.Slot75
{
    internal class WildQueensWildIconsChanegesComponent : SlotComponent
    {
        private readonly int[] _freeSpinsWilds = { 3, 4 };

        private BaseReelsGame _baseReelsGame;
        private GameEnvironment _gameEnvironment;
        private IGraphicsSlotParams _slotParams;
        private ReelEngine _reelEngine;

        public override void Load(LoadContext context)
        {
            _gameEnvironment = context.GameEnvironment;
            _baseReelsGame = context.ReelsGame;
            _slotParams = context.SlotParams;
        }

        public override void Initialize()
        {
            _reelEngine = _gameEnvironment.ReelEngine;
        }

        public override void Subscribe()
        {
            _baseReelsGame.EndFreeSpins += OnEndFreeSpins;
        }

        public override void Unsubscribe()
        {
            // The null check lets Unsubscribe run even if Load never did.
            if (_baseReelsGame != null)
            {
                _baseReelsGame.EndFreeSpins -= OnEndFreeSpins;
            }
        }

        private void OnEndFreeSpins(End end)
        {
            // Walks all SlotRows × SlotColumns stopped positions and leaves cells with any other
            // icon alone.
            for (var row = 0; row < _slotParams.SlotRows; row++)
            {
                for (var reel = 0; reel < _slotParams.SlotColumns; reel++)
                {
                    if (!_freeSpinsWilds.Contains(_reelEngine.GetStopedIconIndex(reel, row)))
                    {
                        continue;
                    }
                    _reelEngine.GetStopedEntity(reel, row).AddComponent(ComponentNames.DrawableIndex, (int)2);
                }
            }
        }
    }
}
