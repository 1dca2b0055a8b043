using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot163
{
    /// <summary>
    /// Slot 163's custom configuration, which its mini game 200 is made with too (it reads none of it): the jackpot panel's
    /// keys (125's), then its sections as its slot's folder reads them, each under its name in camel case (the keys are
    /// invented, as no file gives them; an absent section reads as its defaults).
    /// </summary>
    public class Slot163Config : Slot125JackpotConfig
    {
        public IconsSection Icons { get; private set; } = new IconsSection();

        public RandomWildSection RandomWild { get; private set; } = new RandomWildSection();

        public MonsterBookSection MonsterBook { get; private set; } = new MonsterBookSection();

        public ProgressiveSection Progressive { get; private set; } = new ProgressiveSection();

        public override void Load(JObject json)
        {
            base.Load(json);
            Icons = json["icons"]?.ToObject<IconsSection>() ?? Icons;
            RandomWild = json["randomWild"]?.ToObject<RandomWildSection>() ?? RandomWild;
            MonsterBook = json["monsterBook"]?.ToObject<MonsterBookSection>() ?? MonsterBook;
            Progressive = json["progressive"]?.ToObject<ProgressiveSection>() ?? Progressive;
        }

        /// <summary>The icons its landings, parameters and draw order name.</summary>
        public class IconsSection
        {
            public int ScatterIconId { get; set; }

            public int FreeSpinsScatterIconId { get; set; }

            public int ProgressiveIconId { get; set; }
        }

        /// <summary>The coffin's random wilds: the icons it turns (an inclusive range) and into what, and its timings (ms).</summary>
        public class RandomWildSection
        {
            public int ReplaceFromStartId { get; set; }

            public int ReplaceFromEndId { get; set; }

            public int ReplaceToId { get; set; }

            public int WildReelIconId { get; set; }

            public int DelayBeforeReplaceIcons { get; set; }

            public int SubstituteRemoveDelay { get; set; }

            public int CoffinHideDelayPerReel { get; set; }
        }

        /// <summary>The monster book's timings (ms).</summary>
        public class MonsterBookSection
        {
            public int DelayBeforeWinFly { get; set; }

            public int DelayAfterAllCardsOpened { get; set; }

            public int DelayForFinishAnimations { get; set; }

            /// <summary>Per page, the state of a bought card's side by the item it revealed.</summary>
            public List<Dictionary<int, string>> CardStates { get; set; } = new List<Dictionary<int, string>>();
        }

        /// <summary>The progressives of its jackpots and of its chests.</summary>
        public class ProgressiveSection
        {
            public int[] JackpotProgressiveIds { get; set; } = new int[0];

            public int[] ChestProgressiveIds { get; set; } = new int[0];
        }
    }
}
