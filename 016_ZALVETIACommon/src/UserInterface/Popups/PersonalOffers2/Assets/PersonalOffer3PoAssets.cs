/*
 * Exposes the asset values for one personal-offer popup variant, read through the
 * DynamicAssetsBase lookup helpers. Each image and text property looks up a key taken from the
 * AssetName enum. Two boolean flags are read asynchronously by literal key instead. The text
 * properties return an empty string whenever the lookup gives null, so callers never get null
 * text.
 */
using Evtero;
using Slots.Common;
using Slots.Common.API;
using Slots.Common.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Evtero.Ext;

namespace ZALVETIA.Common.UserInterface.Popups.PersonalOffers2.Assets
{
    public class PersonalOffer3PoAssets : Model.DynamicAssets.DynamicAssetsBase
    {
        #region Inner types
        /// <summary>
        /// The String() result of each member is both the key its property looks up and an entry in
        /// GetAllAssetNames, so adding a member here adds it to both.
        /// </summary>
        enum AssetName
        {
            [Value("backgroundImage")]
            Background,
            [Value("widgetIconUrl")]
            WidgetIcon,
            [Value("disclaimerText")]
            DisclaimerText,
            [Value("freeButtonText")]
            FreeButtonText,
            [Value("buyButtonText")]
            BuyButtonText,
            [Value("newsfeedBackgroundUrl")]
            NewsfeedBackground,
            [Value("newsfeedMenuText")]
            NewsfeedMenuText
        }
        #endregion

        public WebImageNode Background => GetAsset(AssetName.Background);
        public WebImageNode WidgetIcon => GetAsset(AssetName.WidgetIcon);
        public WebImageNode NewsfeedBackground => GetAsset(AssetName.NewsfeedBackground);
        public string DisclaimerText => GetTextAsset(AssetName.DisclaimerText.String()) ?? String.Empty;
        public string FreeButtonText => GetTextAsset(AssetName.FreeButtonText.String()) ?? String.Empty;
        public string BuyButtonText => GetTextAsset(AssetName.BuyButtonText.String()) ?? String.Empty;
        public string NewsfeedMenuText => GetTextAsset(AssetName.NewsfeedMenuText.String()) ?? String.Empty;

        private WebImageNode GetAsset(AssetName name)
        {
            return GetAssetV3(name.String());
        }

        /// <summary>
        /// The keys instantBuy and showTimer are not AssetName members, so they are absent from the
        /// array GetAllAssetNames returns.
        /// </summary>
        public async Task<bool> InstantBuyEnabledAsync()
        {
            return await GetObjectAssetAsync<bool>("instantBuy");
        }

        public async Task<bool> ShowTimerAsync()
        {
            return await GetObjectAssetAsync<bool>("showTimer");
        }

        /// <summary>
        /// Enum.GetValues orders members by value, which here matches declaration order, so the
        /// result has seven names starting with the Background key.
        /// </summary>
        protected override string[] GetAllAssetNames()
        {
            return Enum.GetValues(typeof(AssetName))
                .Cast<AssetName>()
                .Select(asset => asset.String())
                .ToArray();
        }

        public PersonalOffer3PoAssets(Evtero.Game game, IDynamicAssetsService assetsService)
            : base(game, assetsService)
        {
        }
    }
}
