/*
 * Replaces icons on the stopped reels when a SwapIconsEvent arrives. Each cell of the current
 * response's view reels gets a randomly chosen replacement drawable, and the choice is made
 * separately for each cell. A non-empty icon list limits the swap to cells showing one of those
 * icons.
 */
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot213.Events;
using Evtero.Entities;
using System;
using System.Collections.Generic;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;
using Slots.Common;
using ReelsEngine.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Components
{
    internal class Slot213IconEnumeratorComponent : MultiEngineIconEnumeratorComponent,
         IListener<SwapIconsEvent>
    {
        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
            base.Unsubscribe();
        }

        private void SwapIcon(int reel, int line, int sourceIconId, int defaultIconsToSwap, IList<int> iconsToSwap = null)
        {
            // When iconsToSwap is null or empty, the filter below is skipped and every cell is
            // swapped.
            var defaultIcons = defaultIconsToSwap;
            // if iconsToSwap were setted, invoke SwapIcon only if reel already has icon
            if (iconsToSwap != null &&
                iconsToSwap.Count > 0 &&
                !iconsToSwap.Contains(sourceIconId))
            {
                return;
            }
            // The drawable component index is taken from the first reel engine and then written to
            // the entity stopped at this cell. Cells with no stopped entity are skipped by the
            // null-conditional.
            var componentIndex = _multiEnvironment.MultiReelEngines.ReelEngines[0].EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            var stopedEntity = ((GameEnvironment)MachineEnvironment).ReelEngine.GetStopedEntity(reel, line);
            stopedEntity?.Set(componentIndex, defaultIcons);
        }

        private void SwapIcons(IList<int> icons, IList<int> replacableIcons)
        {
            var endIndex = replacableIcons.Count;
            // Passes message.Icons as the filter, so a cell is replaced only when its icon from
            // the response is in that list.
            base.CurrentResponse.ViewReels.For((reels, reel, line) =>
            {
                // The upper bound of Random.Next is exclusive, so every replaceable icon can be
                // picked. With a single entry, Next(0,1) returns 0.
                SwapIcon(reel, line, reels[reel][line], replacableIcons[Random.Next(0, endIndex)], icons);
            });
        }

        public void Handle(SwapIconsEvent message)
        {
            SwapIcons(message.Icons, message.ReplacableIcons);
        }
    }
}
