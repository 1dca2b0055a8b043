/*
 * Lists the two spot images this board loads through the dynamic assets service and exposes each
 * one as a WebImageNode. GetAsset and GetAllAssetNames turn an enum member into its name through
 * the same String() call, so single lookups and the full name list handed to the base class stay
 * in step.
 */
using System;
using System.Linq;
using ZALVETIA.Common.Model.DynamicAssets;
using Evtero;
using Slots.Common.API;
using Slots.Common.Models;
using Evtero.Ext;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board.SpotItem
{
    public class SpotItemDynamicAssets : DynamicAssetsBase
    {
        private enum AssetName
        {
            [Value("rewardSpot")]
            RewardSpot,
            
            [Value("missionSpot")]
            MissionSpot
        }
        
        public WebImageNode RewardSpot => GetAsset(AssetName.RewardSpot);
        public WebImageNode MissionSpot => GetAsset(AssetName.MissionSpot);
        
        private WebImageNode GetAsset(AssetName name) => GetAssetV3(name.String());

        protected override string[] GetAllAssetNames()
        {
            // Every AssetName member is included, so a new member is requested without further
            // changes here.
            return Enum.GetValues(typeof(AssetName)).Cast<AssetName>().Select(asset => asset.String()).ToArray();
        }

        public SpotItemDynamicAssets(Game game, IDynamicAssetsService assetsService)
            : base(game, assetsService) { }
    }
}
