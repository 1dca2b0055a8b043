/*
 * Asset set for the basic personal-offer popup, holding a single background image looked up by the
 * string of its only AssetName member.
 */
using System;
using System.Linq;
using Evtero;
using Evtero.Ext;
using Slots.Common.API;
using Slots.Common.Models;

namespace ZALVETIA.Common.UserInterface.Popups.PersonalOffers2.Assets
{
    public class PersonalOfferBasicAssets : Model.DynamicAssets.DynamicAssetsBase
    {
        #region Inner types

        enum AssetName
        {
            [Value("backgroundImage")]
            Background
        }
        #endregion

        public WebImageNode Background => GetAssetV3(AssetName.Background.String());
        WebImageNode GetAsset(AssetName name) => GetAssetV3(name.String());

        /// <summary>
        /// Returns a one-element array, because AssetName has only the Background member.
        /// </summary>
        protected override string[] GetAllAssetNames()
        {
            return Enum.GetValues(typeof(AssetName)).Cast<AssetName>().Select(asset => asset.String()).ToArray();
        }

        public PersonalOfferBasicAssets(Evtero.Game game, IDynamicAssetsService assetsService) : base(game, assetsService) { }
    }
}
