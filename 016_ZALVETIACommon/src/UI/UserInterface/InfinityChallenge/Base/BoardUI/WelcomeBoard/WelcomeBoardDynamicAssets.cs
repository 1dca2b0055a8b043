/*
 * Supplies the welcome popup's text assets by looking up string keys taken from the private
 * AssetName enum through its String() form, and extends the base asset-name list with those keys.
 */
namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.WelcomeBoard
{
    using Evtero.Ext;
    using Evtero.Scene.V3;
    using Slots.Common.API;
    using Slots.Common.Models;
    using System;
    using System.Linq;
    using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.DynamicAssets;

    public class WelcomeBoardDynamicAssets :
        InfinityCommonDynamicAssetsBase
    {
        public string WelcomeButtonText => GetTextAsset(AssetName.WelcomeButtonText);

        public string WelcomeText => GetTextAsset(AssetName.WelcomeText);

        private WebImageNode GetAsset(AssetName name)
        {
            return GetAssetV3(name.String());
        }

        private string GetTextAsset(AssetName name)
        {
            return GetTextAsset(name.String());
        }

        protected override string[] GetAllAssetNames()
        {
            string[] assets = base.GetAllAssetNames();
            // Union keeps the enum keys first and drops duplicates: if the enum yields A and C and
            // the base returns A and B, the result is A, C, B.
            return Enum.GetValues(typeof(AssetName)).Cast<AssetName>().Select(asset => asset.String()).ToArray().Union(assets).ToArray();
        }

        public WelcomeBoardDynamicAssets(Evtero.Game game, IDynamicAssetsService assetsService) : base(game, assetsService)
        {
        }

        enum AssetName
        {
            [Value("WelcomeButtonText")]
            WelcomeButtonText,

            /// <summary>
            /// The two Value strings differ in first-letter casing and are used as written.
            /// </summary>
            [Value("welcomeText")]
            WelcomeText
        }
    }
}
