/*
 * Overrides the base provider's random base-reel step so each stopped cell on every regular reel
 * engine shows an icon drawn from the configured regular icon ids. The constructor passes its
 * arguments straight to the base, which supplies the reel engines and random-reels config used
 * here.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot262.Config;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot262.StickyIcons.RandomReels;
using Evtero.Entities;
using Evtero.Ext.Utils;
using ReelsEngine.Components;


namespace ZALVETIA.Machines.Slot.Slot.Slot264.ResponseProvider
{
    /// <summary>
    /// Provider for sticky free games 264
    /// </summary>
    internal class Slot264RandomReelsProvider : Slot262RandomReelsProvider
    {
        /// <summary>
        /// Creates Slot264 random reels provider
        /// </summary>
        /// <param name="switcherConfig">Switcher config</param>
        /// <param name="randomReelsConfig">Random reels config</param>
        /// <param name="multiReelEngine">Multi reel engine</param>
        public Slot264RandomReelsProvider(ISlotSwitcherModesEngineConfig switcherConfig, 
            ISlot262RandomReelsConfig randomReelsConfig,
            IMultiReelEngine multiReelEngine)
            : base(switcherConfig, randomReelsConfig, multiReelEngine) { }

        /// <inheritdoc/>
        public override void SetRandomBaseReels()
        {
            // Only the regular reel engines are filled, each independently of the others.
            foreach (ReelEngine reelEngine in _regularReelEngines.Value)
            {
                // Looked up once per engine, since each engine has its own entities engine and
                // component layout.
                Index drawableIndex = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
                int reelsCount = reelEngine.ReelConfig.ReelCount;
                int linesCount = reelEngine.ReelConfig.LineCount;

                // Visits every reel and line cell, so 5 reels by 3 lines gives 15 writes per
                // engine.
                for (int reelIndex = 0; reelIndex < reelsCount; reelIndex++)
                {
                    for (int lineIndex = 0; lineIndex < linesCount; lineIndex++)
                    {
                        // Each cell draws its own id, so ids may repeat across cells; a null
                        // stopped entity is skipped by the null-conditional call.
                        reelEngine.GetStopedEntity(reelIndex, lineIndex)
                            ?.Set(drawableIndex, _randomReelsConfig.RegularIconsIds.RandomElement());
                    }
                }
            }
        }
    }
}
