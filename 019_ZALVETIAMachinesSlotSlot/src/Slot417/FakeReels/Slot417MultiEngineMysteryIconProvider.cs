/*
 * Picks icon ids for mystery icons. GetMysteryIcon takes the mystery icon from the current spin
 * model, or from the start game model when there is none, and maps each placeholder id to a random
 * id from its matching pool in the icons config. The other getters return those pools' random
 * picks or the raw placeholder ids. The RespinFakeReels tag in shared data storage switches the
 * case with no mystery icon over to dimmed icons.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.FakeReels
{
    public class Slot417MultiEngineMysteryIconProvider : ISlot417MultiEngineMysteryIconProvider
    {
        private readonly IResponseProvider<Slot417MaasStartGameModel> _maasStartGameResponseProvider;
        private readonly IResponseProvider<Slot417MaasSpinModel> _maasSpinResponseProvider;
        private readonly ISlotSharedDataStorage _sharedDataStorage;

        private readonly Slot417IconsConfig _iconsConfig;

        public Slot417MultiEngineMysteryIconProvider(
            IResponseProvider<Slot417MaasSpinModel> maasSpinResponseProvider,
            IResponseProvider<Slot417MaasStartGameModel> maasStartGameResponseProvider,
            Slot417IconsConfig iconsConfig,
            ISlotSharedDataStorage sharedDataStorage)
        {
            _maasSpinResponseProvider = maasSpinResponseProvider;
            _maasStartGameResponseProvider = maasStartGameResponseProvider;
            _iconsConfig = iconsConfig;
            _sharedDataStorage = sharedDataStorage;
        }

        public int GetMysteryIcon()
        {
            // The spin model wins whenever its Current exists; otherwise the start game model's
            // Current is read without a null check, so it must be non-null then.
            var mysteryIcon = _maasSpinResponseProvider.Current?.MysteryIcon ?? _maasStartGameResponseProvider.Current.MysteryIcon;

            if (mysteryIcon == null)
            {
                // The respin recovery handler sets this tag; only whether it is present is
                // checked, not its stored value.
                if (_sharedDataStorage.ContainsTag("RespinFakeReels"))
                {
                    return GetDimmedRegularIcon();
                }

                return GetRegularIcon();
            }
            
            // Placeholders are checked in the order extra respin, coin, scatter, so if two of them
            // share an id the earlier match wins.
            if(mysteryIcon.IconId == GetExtraRespinIconPlaceholder())
                return _iconsConfig.ExtraRespinIcons.RandomElement();
            
            if(mysteryIcon.IconId == GetCoinIconPlaceholder())
                return _iconsConfig.CoinIcons.RandomElement();
            
            if(mysteryIcon.IconId == GetScatIconPlaceholder())
                return _iconsConfig.ScatIcons.RandomElement();

            // An id of 0 counts as no icon and is replaced by a random regular icon; any other id
            // that is not a placeholder is returned as it is, so 7 stays 7.
            return mysteryIcon.IconId == 0 ? GetRegularIcon() : mysteryIcon.IconId;
        }

        public int GetRegularIcon()
        {
            return _iconsConfig.RegularIcons.RandomElement();
        }

        public int GetCoinIcon()
        {
            return _iconsConfig.CoinIcons.RandomElement();
        }
        
        public int GetScatIcon()
        {
            return _iconsConfig.ScatIcons.RandomElement();
        }
        
        public int GetDimmedRegularIcon()
        {
            // Union drops duplicates, so {1,2} and {2,3} give {1,2,3}, and an id found in both
            // lists is not picked twice as often; the merged list is rebuilt on every call.
            return _iconsConfig.DimmedRegularIcons.Union(_iconsConfig.DimmedWildIcons).ToList().RandomElement();
        }
        
        public int GetExtraRespinIcon()
        {
            return _iconsConfig.ExtraRespinIcons.RandomElement();
        }

        /// <summary>
        /// The placeholder getters return the config ids directly, not random picks.
        /// </summary>
        public int GetMysteryIconPlaceholder()
        {
            return _iconsConfig.MysteryIcon;
        }
        
        public int GetCoinIconPlaceholder()
        {
            return _iconsConfig.CoinIcon;
        }
        
        public int GetScatIconPlaceholder()
        {
            return _iconsConfig.ScatIcon;
        }
        
        public int GetExtraRespinIconPlaceholder()
        {
            return _iconsConfig.ExtraRespinIcon;
        }
        
        public int GetBlankIconPlaceholder()
        {
            return _iconsConfig.BlankIcon;
        }
    }
}
