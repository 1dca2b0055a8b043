/*
 * Asset set for the infinity common feature. The private enum lists the popup background and logo,
 * and its Value attribute strings serve as the asset names. GetAllAssetNames hands the base class
 * the string of every enum member. Each property fetches its image by that name.
 */
using System;
using System.Linq;
using ZALVETIA.Common.Model.DynamicAssets;
using Evtero.Ext;
using Slots.Common.API;
using Slots.Common.Models;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.DynamicAssets
{
    public class InfinityCommonDynamicAssetsBase : DynamicAssetsBase
    {
        private enum AssetName
        {
            [Value("popupBg")] PopupBackground,
            [Value("popupLogo")] PopupLogo
        }

        public WebImageNode PopupBackground => GetAsset(AssetName.PopupBackground);

        public WebImageNode PopupLogo => GetAsset(AssetName.PopupLogo);

        private WebImageNode GetAsset(AssetName name)
        {
            return GetAssetV3(name.String());
        }

        protected override string[] GetAllAssetNames()
        {
            // Adding an enum member with a Value attribute is enough to add its name to this list.
            return ((AssetName[]) Enum.GetValues(typeof(AssetName))).Select(asset => asset.String()).ToArray();
        }

        public InfinityCommonDynamicAssetsBase(Evtero.Game game, IDynamicAssetsService assetsService) : base(game, assetsService)
        {
        }
    }
}
