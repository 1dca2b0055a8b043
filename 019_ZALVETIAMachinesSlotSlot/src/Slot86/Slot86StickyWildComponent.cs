/*
 * Adds machine-specific handling to re-spin sticky wilds. Subscribe replaces the base
 * end-of-re-spin handler with OnEndReSpins, which hooks OnSpin onto the next MakeRequest entry.
 * OnSpin waits for a response with no re-spins, then unhooks itself, makes every reel entity
 * visible again and removes the sticky wild entities. During re-spins, OnSlotStop puts the footer
 * into busy spin. Sticky wilds use icon 14 on reel 2 and icon 31 on other reels, with draw ids
 * multiplied by 100.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Fsm;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.EventArgs.ReSpins;
using Slots.Common.API;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot86
{
    class Slot86StickyWildComponent : ReSpinStickyWildComponent
    {
        private Evtero.Game _game;
        private FooterComponent _footerComponent;
       
        /// <summary>
        /// True only when a spin result exists and its re-spin count is non-zero; OnSlotStop and
        /// CreateStickyWild do nothing otherwise.
        /// </summary>
        private bool IsRespins => SpinResult != null && SpinResult.reSpinCount != 0;

        public Slot86StickyWildComponent(List<int> stickyWildIndexes, FooterComponent footerComponent) : base(stickyWildIndexes)
        {
            _footerComponent = footerComponent;
        }

        public override void Subscribe()
        {
            base.Subscribe();

            _reelsGame.EndReSpin -= ReelsGameOnEndReSpins;
            _reelsGame.EndReSpin += OnEndReSpins;
            _reelsGame.OnSlotStop += OnSlotStop;
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            if (_reelsGame != null && _reelsGame.GameLogic != null)
            {
                // OnSpin can still be hooked if the component is torn down before a request
                // without re-spins arrives, so it is removed here as well.
                _reelsGame.GameLogic.MakeRequest.Entering -= OnSpin;
                _reelsGame.OnSlotStop -= OnSlotStop;
                _reelsGame.EndReSpin -= OnEndReSpins;
            }
        }                      

        void OnSpin()
        {
            // While re-spins remain, this returns without unhooking, so the handler runs again on
            // the next request.
            if (_responseWrapper.SpinResult == null ||
                _responseWrapper.SpinResult.reSpinCount != 0 ||
                _reelsGame == null ||
                _reelsGame.ReelEngine == null ||
                _reelsGame.ReelEngine.EntitiesEngine == null)
                return;

            _reelsGame.GameLogic.MakeRequest.Entering -= OnSpin;
            var entities = _reelsGame.ReelEngine.EntitiesEngine.GetAllEntities().Array;
            foreach (var entity in entities)
                _reelsGame.ReelEngine.SetVisible(entity, true);

            _reelEngine.EntitiesEngine.RemoveEntitiesByFilter(StickyWildSystem.StickyWildMarker);
        }

        protected void OnSlotStop()
        {
            if (!IsRespins) return;

            ((BaseFooterComponent)_footerComponent).Footer.ToBusySpin();            
        }

        protected void OnEndReSpins(End end)
        {
            _reelsGame.GameLogic.MakeRequest.Entering += OnSpin;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _game = context.Game;
        }

        public void CreateStickyWild(int reelNum)
        {
            if (!IsRespins)
                return;

            int iconDraw = reelNum == 2 ? 14 : 31;
            _reelsGame.ReelEngine.CreateStickyWildEntity(reelNum, 0, iconDraw * 100, _reelsGame.ReelEngine.IconModel);

            // The stopped entity at row 0 is hidden, so the sticky wild entity created above is
            // what shows on that reel.
            var e = _reelsGame.ReelEngine.GetStopedEntity(reelNum, 0);
            _reelsGame.ReelEngine.SetVisible(e, false);
        }

        protected override EmptyIntervalAction InitStickyWildAction(List<int> restoredIconsIndexes, List<List<int>> viewReels, EmptyIntervalAction action)
        {
            var reelsList = new List<int>();
            foreach (var icon in restoredIconsIndexes)
            {
                // Indexes are flat and row-major: with 5 columns, index 7 gives reel 2 and row 1.
                // Only the first index seen for each reel is used.
                var reelIndex = icon % _slotParams.SlotColumns;
                
                if (!reelsList.Contains(reelIndex))
                {
                    reelsList.Add(reelIndex);

                    var row = icon / _slotParams.SlotColumns;
                    var iconDraw = viewReels[row][reelIndex];

                    if (iconDraw == 28)
                        iconDraw = reelIndex == 2 ? 14 : 31;

                    if (_stickyWildIndexes.Contains(iconDraw))
                    {
                        action.Beginning += () =>
                        {
                            _reelsGame.ReelEngine.CreateStickyWildEntity(reelIndex, 0, iconDraw * 100, _reelsGame.ReelEngine.IconModel);
                        };

                        // Each matching reel overwrites the duration, so the action lasts as long
                        // as the icon animation of the last matching reel.
                        action.DurationInMilliseconds =
                            _reelsGame.ReelEngine.IconModel.Icon(iconDraw * 100, true, 0).CollectParallelAction().DurationInMilliseconds;
                    }
                }
            }
            return action;     
        }
    }
}
