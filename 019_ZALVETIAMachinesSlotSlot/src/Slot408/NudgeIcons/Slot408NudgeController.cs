using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Slot.Slot408.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot408.Providers;
using Evtero.Actions;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.NudgeIcons
{
    /// <summary>
    /// The machine's expanding wilds: the wild of a mystery reel nudges over every row of
    /// its reel once the reels have stopped, and the expanded wilds of the field shown are laid again as the game
    /// initialises.
    /// </summary>
    public class Slot408NudgeController
    {
        private readonly ISlot408EngineProvider _engineProvider;
        private readonly ISlot408NudgeDataProvider _nudgeDataProvider;
        private readonly Slot408IconsConfig _iconsConfig;

        public Slot408NudgeController(ISlot408EngineProvider engineProvider, ISlot408NudgeDataProvider nudgeDataProvider,
            Slot408IconsConfig iconsConfig)
        {
            _engineProvider = engineProvider;
            _nudgeDataProvider = nudgeDataProvider;
            _iconsConfig = iconsConfig;
        }

        /// <summary>The wild spreads over the rows of the reels given, as the action runs.</summary>
        public AbstractIntervalAction ExpandWilds(IEnumerable<int> reels, int wildIcon)
        {
            return new FuncIntervalAction(() => SetWilds(reels, wildIcon), true);
        }

        /// <summary>The mystery reels of the field shown get their expanded wilds again.</summary>
        public void RestoreExpandedWilds()
        {
            SetWilds(_nudgeDataProvider.GetMysteryReels(), _iconsConfig.WildIcons.First());
        }

        private void SetWilds(IEnumerable<int> reels, int wildIcon)
        {
            var engine = _engineProvider.GetEngine();
            foreach (var reel in reels)
            {
                for (var line = 0; line < engine.ReelConfig.LineCount; line++)
                {
                    engine.SetIconId(reel, line, wildIcon);
                }
            }
        }
    }
}
