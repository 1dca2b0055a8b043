/*
 * Holds Slot184's machine settings read from JSON. Load lets Json.NET's ToObject build a temporary
 * instance from the whole object, then copies each value into this one, wrapping every collection
 * in a new outer list or dictionary. The inner lists of the nested collections are not copied, so
 * they remain the objects Json.NET created. A collection absent from the JSON stays null on the
 * temporary instance, and these collection constructors throw ArgumentNullException on null, so
 * Load fails.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot184
{
    using Config;

    using Newtonsoft.Json.Linq;

    using System.Collections.Generic;

    public class Slot184CustomGameConfig : ICustomGameConfig
    {
        public int FatherAnimationProbability { get; set; }

        public List<int> JackpotIcons { get; set; }

        public List<int> GongIcons { get; set; }

        public List<int> GrandJackpotIds { get; set; }

        public List<List<int>> ProgressiveJackpots { get; set; }

        public List<List<int>> ProgressiveIcons { get; set; }

        public List<List<int>> CollectiblesIcons { get; set; }

        public List<List<int>> SubstitueCollectiblesIcons { get; set; }

        public List<List<int>> ProgressAmountMap { get; set; }

        public List<List<int>> FakeReelsIcons { get; set; }

        public Dictionary<int, int> PrizeMultipliersIcons { get; set; }

        public void Load(JObject json)
        {
            Slot184CustomGameConfig config = json.ToObject<Slot184CustomGameConfig>();

            // Copied by value; a missing key leaves it 0, and with 0 the good-fortune draw can
            // never pass.
            FatherAnimationProbability = config.FatherAnimationProbability;
            JackpotIcons = new List<int>(config.JackpotIcons);
            GongIcons = new List<int>(config.GongIcons);
            GrandJackpotIds = new List<int>(config.GrandJackpotIds);
            ProgressiveJackpots = new List<List<int>>(config.ProgressiveJackpots);
            ProgressiveIcons = new List<List<int>>(config.ProgressiveIcons);
            CollectiblesIcons = new List<List<int>>(config.CollectiblesIcons);
            SubstitueCollectiblesIcons = new List<List<int>>(config.SubstitueCollectiblesIcons);
            ProgressAmountMap = new List<List<int>>(config.ProgressAmountMap);
            FakeReelsIcons = new List<List<int>>(config.FakeReelsIcons);
            PrizeMultipliersIcons = new Dictionary<int, int>(config.PrizeMultipliersIcons);
        }
    }
}
