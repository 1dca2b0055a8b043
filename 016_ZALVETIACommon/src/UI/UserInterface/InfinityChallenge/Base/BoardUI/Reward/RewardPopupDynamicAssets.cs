/*
 * Lists the dynamic web-image assets for the reward popup: one asset of its own, looked up by its
 * Value key through the base class, plus the keys the base class declares.
 */
using System;
using System.Linq;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.DynamicAssets;
using Evtero;
using Evtero.Ext;
using Slots.Common.API;
using Slots.Common.Models;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Reward
{
    public class RewardPopupDynamicAssets : InfinityCommonDynamicAssetsBase
    {
        private enum AssetName
        {
            [Value("activateReward")]ActivateReward,
        }
        
        public WebImageNode ActivateReward => GetAsset(AssetName.ActivateReward);

        public RewardPopupDynamicAssets(Game game, IDynamicAssetsService assetsService) : base(game, assetsService)
        {
        }

        private WebImageNode GetAsset(AssetName name) => GetAssetV3(name.String());
        

        protected override string[] GetAllAssetNames()
        {
            var allAssets = base.GetAllAssetNames();

            var ownAssets = ((AssetName[]) Enum.GetValues(typeof(AssetName)))
                .Select(asset => asset.String()).ToArray();
            
            // Own names come first and duplicates are dropped. For example, own {a} with base {b,
            // a} gives {a, b}.
            return ownAssets.Union(allAssets).ToArray();
        }
    }
}
