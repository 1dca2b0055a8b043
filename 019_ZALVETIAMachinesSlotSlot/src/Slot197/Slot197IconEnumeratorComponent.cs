/*
 * Writes the icon ids shown on this slot's reel engines through each entity's drawable index
 * component. In normal play engine 0 holds the whole grid. During respins each grid row has its
 * own engine, reached as row plus ReelEngineOffset. On the first entry into game init it restores
 * the grid once from the current response. Respin start and respin end refill every row engine.
 * Replaced-icons messages store fallen icons, and respin start uses them to override matching
 * positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon.Slot134;
using ZALVETIA.Machines.Slot.Slot.Slot197.Scoops;
using Evtero.Entities;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using Slots.Common;
using Events = ZALVETIA.Machines.Slot.Events;

namespace ZALVETIA.Machines.Slot.Slot.Slot197
{
    internal class Slot197IconEnumeratorComponent : MultiEngineIconEnumeratorComponent,
        IListener<Slot197Events.IconsReplaced>,
        IListener<Events.RespinEvents.Start>,
        IListener<Events.RespinEvents.End>
    {
        /// <summary>
        /// Engine 0 serves the full grid, so row engines begin at index 1: row 0 uses engine 1 and
        /// row 3 uses engine 4.
        /// </summary>
        private readonly int ReelEngineOffset = 1;

        private readonly RandomIconHelper _randomCommonIconHelper =
            new RandomIconHelper(Slot197Constants.NormalIconIds);

        private readonly RandomIconHelper _randomIcecreamIconHelper =
            new RandomIconHelper(Slot197Constants.IcecreamIconIds);
        
        /// <summary>
        /// Holds the last icons received from an IconsReplaced message. It stays null until one
        /// arrives, which SetLineIcon tolerates.
        /// </summary>
        private IList<Slot197FallenIcon> _fallenIcons;

        private int ReelCount => ((GameEnvironment)MachineEnvironment).ReelConfig.ReelCount;
        /// <summary>
        /// A response with a nonzero respin count means the game is in respin mode.
        /// </summary>
        private bool IsRespinMode => CurrentResponse.ReSpinCount != 0;

        public override void Subscribe()
        {
            base.Subscribe();

            GameStateMachine.InitGame.Entered += ConditionalRecovery;
            ((IEventSubscriptionManager)MachineEnvironment.EventAggregator).AddListener(this);
        }

        public override void Unsubscribe()
        {
            ((IEventSubscriptionManager)MachineEnvironment.EventAggregator).RemoveListener(this);

            if (GameStateMachine != null)
                GameStateMachine.InitGame.Entered -= ConditionalRecovery;

            base.Unsubscribe();
        }

        private void ConditionalRecovery()
        {
            // Unhooks itself first, so the recovery runs only on the first entry into game init.
            GameStateMachine.InitGame.Entered -= ConditionalRecovery;

            if (IsRespinMode)
            {
                // In respin mode each view cell is written to the first stopped entity of its reel
                // on that row's engine.
                CurrentResponse.ViewReels.For((viewReels, reel, line) =>
                {
                    var reelEngine = _multiEnvironment.MultiReelEngines.ReelEngines[line + ReelEngineOffset];
                    var mainIndex = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
                    var entity = reelEngine.GetStopedEntity(reel, 0);

                    entity.Set(mainIndex, GetInitIcon(viewReels[reel][line]));
                });
            }
            else
            {
                // Outside respins every cell goes to engine 0 at its own reel and line, and unused
                // icon ids are swapped for random normal ones.
                CurrentResponse.ViewReels.For((viewReels, reel, line) =>
                {
                    var reelEngine = _multiEnvironment.MultiReelEngines.ReelEngines[0];
                    var mainIndex = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
                    var entity = reelEngine.GetStopedEntity(reel, line);

                    entity.Set(mainIndex, GetNormalIcon(viewReels[reel][line]));
                });
            }
        }

        private bool IsSpecialIcon(int icon)
        {
            return Slot197Constants.SpecialIconIds.Contains(icon);
        }

        /// <summary>
        /// Special icons become a random ice cream icon, and every other id maps to the fixed id
        /// 14.
        /// </summary>
        private int GetInitIcon(int sourceIconId)
        {
            if (IsSpecialIcon(sourceIconId))
                return _randomIcecreamIconHelper.GetRandomIcon();

            return 14;
        }

        private int GetNormalIcon(int sourceIconId)
        {
            if (Slot197Constants.NotUsedIconIds.Contains(sourceIconId))
                return _randomCommonIconHelper.GetRandomIcon();

            return sourceIconId;
        }

        /// <summary>
        /// Filler icons for every engine index come from the normal icon pool, and the index is
        /// ignored.
        /// </summary>
        protected override Func<int, int> GetIconsRandomFunc(int index)
        {
            return i => _randomCommonIconHelper.GetRandomIcon();
        }

        public void Handle(Events.RespinEvents.Start message)
        {
            // With no previous response, special icons get random ice cream icons and the rest get
            // 14; otherwise every cell starts as 14.
            CurrentResponse.ViewReels.For((reels, reel, line) => SetLineIcon(reel, line,
                PreviousResponse == null ? GetInitIcon(reels[reel][line]) : 14,
                true));
        }
        
        public void Handle(Events.RespinEvents.End message)
        {
            // Leaving respins fills every row engine cell with a random normal icon.
            CurrentResponse.ViewReels.For((reels, reel, line) =>
                SetLineIcon(reel, line, _randomCommonIconHelper.GetRandomIcon()));
        }

        private void SetLineIcon(int reel, int line, int iconId, bool isStart = false)
        {
            // A fallen icon's PostionFrom is a row-major index: with a reel count of 5, reel 3 on
            // row 2 is 2 * 5 + 3 = 13. At respin start, positions that match are forced to 14.
            if (isStart && !_fallenIcons.IsNullOrEmpty() && _fallenIcons.Any(x => x.PostionFrom == line * ReelCount + reel))
                iconId = 14;

            var reelEngine = _multiEnvironment.MultiReelEngines.ReelEngines[line + ReelEngineOffset];
            var index = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            var i = 0;
            Entity entity;

            // Every stopped entity of that reel on the row engine gets the same icon, walking
            // indexes up from 0 until GetStopedEntity returns null.
            while ((entity = reelEngine.GetStopedEntity(reel, i++)) != null)
                entity.Set(index, iconId);
        }

        public void Handle(Slot197Events.IconsReplaced message)
        {
            _fallenIcons = message.Icons;
        }
    }
}
