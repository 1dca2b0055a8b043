/*
 * Holds dance-board settings read from a JSON object: two board name conventions, a
 * point-to-feature map, a reference-point map and the featured feature-type list. Every property
 * stays null until Load runs, and each read supplies its own fallback value.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components.BoardGame;
using ZALVETIA.Machines.Slot.Config;
using Newtonsoft.Json.Linq;
using NreConfig = ZALVETIA.Machines.VideoSlot.NRE.Config.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    public class Slot212Config : IDanceBoardConfig, ICustomGameConfig
    {
        public IDictionary<int, DanceBoardFeatureType> PointFeatures { get; private set; }
        
        public IDanceBoardNameConvention PreviewNameConvention { get; private set; }
        
        public IDanceBoardNameConvention NameConvention { get; private set; }

        public IDictionary<int, int> ReferencePoints { get; private set; }

        public IList<int> FeaturedFeatureTypes { get; private set; }

        public void Load(JObject json)
        {
            // The preview and in-game conventions share identical fallbacks, so they differ only
            // when the JSON sets them apart.
            PreviewNameConvention = NreConfig.JsonUtils.ReadObject(json, "PreviewBoardNameConvention", 
                () => new DanceBoardNameConvention("point_{0}_pivot", "point_{0}_tile", "char_{0}", "board_preview", "_upgraded"));

            NameConvention = NreConfig.JsonUtils.ReadObject(json, "BoardNameConvention", 
                () => new DanceBoardNameConvention("point_{0}_pivot", "point_{0}_tile", "char_{0}", "board_preview", "_upgraded"));

            PointFeatures = NreConfig.JsonUtils.ReadDictionary<int, DanceBoardFeatureType>(json, "PointFeatures", 
                new Dictionary<int, DanceBoardFeatureType>());

            ReferencePoints = NreConfig.JsonUtils.ReadDictionary<int, int>(json, "ReferencePoints", 
                new Dictionary<int, int>());

            // This list is read by position: Slot212PopupDanceBoardBuilder pairs entry i with
            // jackpot id i, so the order here decides which prize point shows which jackpot
            // amount.
            FeaturedFeatureTypes = NreConfig.JsonUtils.ReadArray<int>(json, "FeaturedFeatureTypes", new int[]{});
        }
    }
}
