/*
 * On the free-spins End message, walks the current response's view reels and, for each symbol
 * whose id is in the custom free-spins icon list, writes that id into the drawable component of
 * the matching stopped entity. Load must run first to store the reels game, and Initialize second
 * to look up the drawable component index that Handle relies on.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using static ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;
using Evtero.Entities;

namespace ZALVETIA.Machines.Slot.Slot.Slot79
{
    class RhinoDynamicIconUpdateComponent : ListenerSlotComponent ,IListener<End>
    {
        private BaseReelsGame _reelsGame;
        private Index _drawableIndex;
        public override void Load(LoadContext context)
        {
            _reelsGame = context.ReelsGame;
        }

        public override void Initialize()
        {
            _drawableIndex = _reelsGame.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
        }

        public void Handle(End message)
        {
            ReplaceFreeSpinsIcons();
        }

        private void ReplaceFreeSpinsIcons()
        {
            // The reels game's spin (79 has no game state machine). ViewReels is indexed [reel][row]; the same pair addresses GetStopedEntity, so both
            // must share that layout.
            List<List<int>> currentReels = _reelsGame.CurrentResponse.ViewReels;
            for (var i = 0; i < currentReels.Count; i++)
            {
                for (int j = 0; j < currentReels[i].Count; j++)
                {
                    // Only listed ids are written, so every other cell keeps whatever its entity
                    // currently draws.
                    if(RhinoConstants.CUSTOM_ON_FS_ICONS.Contains(currentReels[i][j]))
                        _reelsGame.ReelEngine.GetStopedEntity(i, j).Set(_drawableIndex, currentReels[i][j]);
                }
            }
        }
    }
}
