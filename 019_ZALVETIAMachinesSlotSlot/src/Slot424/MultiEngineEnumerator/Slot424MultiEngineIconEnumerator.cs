/*
 * Wraps the default icon enumerator so that each mystery icon it produces is swapped for a random
 * icon from a configured list. The constructor picks the map once: it takes the first-reel mystery
 * map when the given reelIndex is among the engine ids at reel position 0, and the general map
 * otherwise. A failure in the base enumerator is logged and a SlotCanceled message is sent instead
 * of the exception propagating.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot424.Configs;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Ext.Utils;
using ReelsEngine;
using ZALVETIA.Machines.Shared.Slot.DynamicReelEngines;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;

using static ZALVETIA.Machines.Slot.Events.SlotEvents;
namespace ZALVETIA.Machines.Slot.Slot.Slot424.MultiEngineEnumerator
{
    public class Slot424MultiEngineIconEnumerator : DefaultIconEnumerator
    {
        private readonly Slot424IconsConfig _iconsConfig;
        private readonly Dictionary<int, List<int>> _mysteryByIcons;
        private readonly IEventAggregator _eventAggregator;
        private readonly IFeaturesErrorsEventStream _featuresErrorsEventStream;

        public Slot424MultiEngineIconEnumerator(int reelIndex, int reelCount, int lineCount, Slot424IconsConfig iconsConfig,
            DynamicReelEnginesConfigController dynamicReelEnginesConfigController, IFeaturesErrorsEventStream featuresErrorsEventStream, IEventAggregator eventAggregator) 
            : base(reelCount, lineCount)
        {
            _iconsConfig = iconsConfig;
            _featuresErrorsEventStream = featuresErrorsEventStream;
            _eventAggregator = eventAggregator;
            
            var engineIds = dynamicReelEnginesConfigController.GetEngineIdsByReelPosition(0);
            _mysteryByIcons = engineIds.Contains(reelIndex) ? _iconsConfig.FirstReelMysteryByIcons : _iconsConfig.MysteryByIcons;
        }

        public override int GetNext(int reelIndex, uint enumerationIndex)
        {
            var icon = 0;
            try
            {
                icon = base.GetNext(reelIndex, enumerationIndex);
            }
            catch (System.Exception e)
            {
                _featuresErrorsEventStream.LogFeatureError(GameErrorsEventType.BonusGameLogicError,e.Message, e);
                _eventAggregator.SendMessage<SlotCanceled>();
            }

            // Membership is tested against MysteryByIcons even when the first-reel map was
            // selected, so that map must hold every key of MysteryByIcons or the lookup below
            // throws. After a caught failure icon is still 0, and 0 goes through this same test.
            if (!_iconsConfig.MysteryByIcons.ContainsKey(icon))
            {
                return icon;
            }
            
            return _mysteryByIcons[icon].RandomElement();
        }
    }
}
