/*
 * Rewrites placeholder icon ids in fake reel grids into concrete icon ids from the Slot417 mystery
 * icon provider, on top of the Slot355 fake reels controller. ReplaceMysteryIcon visits every cell
 * of the grid and swaps each of five placeholders (mystery, coin, scat, blank, extra respin) for
 * the matching icon the provider returns. ReplaceMysteryIconBeforeSpin does the same per inner
 * list, except that the mystery placeholder becomes a random pick from a pool that depends on
 * whether the shared data storage holds the "RespinFakeReels" tag. Both methods change the passed
 * lists in place, and ids that match no placeholder stay as they are.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using Evtero.Ext.Utils;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.FakeReels
{
    public class Slot417MultiEngineFakeReelsController : Slot355MultiEngineFakeReelsController
    {
        /// <summary>
        /// The same instance also goes to the base constructor; this typed reference is what every
        /// placeholder lookup and replacement below goes through.
        /// </summary>
        private readonly Slot417MultiEngineMysteryIconProvider _slot417MysteryIconProvider;
        /// <summary>
        /// Read only for the "RespinFakeReels" tag, which switches the pool that mystery
        /// placeholders are drawn from before a spin.
        /// </summary>
        private readonly ISlotSharedDataStorage _sharedDataStorage;

        public Slot417MultiEngineFakeReelsController(
            IMultiEngineIconEnumerators iconEnumerators,
            IMultiEngineFakeReelsProvider fakeReelsProvider,
            Slot417MultiEngineMysteryIconProvider mysteryIconProvider,
            ISlotSharedDataStorage sharedDataStorage) : base(iconEnumerators, fakeReelsProvider, mysteryIconProvider) 
        {
            _slot417MysteryIconProvider = mysteryIconProvider;
            _sharedDataStorage = sharedDataStorage;
        }
        
        /// <summary>
        /// The placeholder ids are read once, before the loop, and then each cell is compared
        /// against them in the order mystery, coin, scat, blank, extra respin, with the first match
        /// winning. For example, a cell holding the blank placeholder becomes whatever
        /// GetDimmedRegularIcon returns, and a regular icon id passes through untouched.
        /// </summary>
        protected override void ReplaceMysteryIcon(List<List<int>> fakeReels)
        {
            var mysteryIconToReplace = _slot417MysteryIconProvider.GetMysteryIconPlaceholder();
            var coinIconToReplace = _slot417MysteryIconProvider.GetCoinIconPlaceholder();
            var scatIconToReplace = _slot417MysteryIconProvider.GetScatIconPlaceholder();
            var blankIconToReplace = _slot417MysteryIconProvider.GetBlankIconPlaceholder();
            var extraRespinIconToReplace = _slot417MysteryIconProvider.GetExtraRespinIconPlaceholder();

            // The callback gets the whole grid plus the reel and line indexes, so the replacement
            // is written back through reels[reel][line] into the caller's list.
            fakeReels.For((reels, reel, line) =>
            {
                var icon = reels[reel][line];
                
                if (icon == mysteryIconToReplace)
                {
                    reels[reel][line] = _slot417MysteryIconProvider.GetMysteryIcon();
                }
                else if (icon == coinIconToReplace)
                {
                    reels[reel][line] = _slot417MysteryIconProvider.GetCoinIcon();
                }
                else if (icon == scatIconToReplace)
                {
                    reels[reel][line] = _slot417MysteryIconProvider.GetScatIcon();
                }
                else if (icon == blankIconToReplace)
                {
                    reels[reel][line] = _slot417MysteryIconProvider.GetDimmedRegularIcon();
                }
                else if (icon == extraRespinIconToReplace)
                {
                    reels[reel][line] = _slot417MysteryIconProvider.GetExtraRespinIcon();
                }
            });
        }
        
        /// <summary>
        /// Each inner list is handled as one reel, and its mystery pool is rebuilt for every reel,
        /// so the tag is checked once per reel. The branch order here puts blank before coin, which
        /// differs from ReplaceMysteryIcon; that only matters if two placeholder getters return the
        /// same id.
        /// </summary>
        protected override void ReplaceMysteryIconBeforeSpin(List<List<int>> fakeReels)
        {
            var mysteryIconToReplace = _slot417MysteryIconProvider.GetMysteryIconPlaceholder();
            var coinIconToReplace = _slot417MysteryIconProvider.GetCoinIconPlaceholder();
            var scatIconToReplace = _slot417MysteryIconProvider.GetScatIconPlaceholder();
            var blankIconToReplace = _slot417MysteryIconProvider.GetBlankIconPlaceholder();
            var extraRespinIconToReplace = _slot417MysteryIconProvider.GetExtraRespinIconPlaceholder();
            
            foreach (var reels in fakeReels)
            {
                // With the tag present the pool holds the coin icon and the extra respin icon;
                // without it, the pool holds the single regular icon, so the random pick can only
                // return that one.
                var possibleRandomIcons = new List<int>();
                if (_sharedDataStorage.ContainsTag("RespinFakeReels"))
                {
                    possibleRandomIcons.Add(_slot417MysteryIconProvider.GetCoinIcon());
                    possibleRandomIcons.Add(_slot417MysteryIconProvider.GetExtraRespinIcon());
                }
                else
                {
                    possibleRandomIcons.Add(_slot417MysteryIconProvider.GetRegularIcon());
                }

                // An index loop is used because a foreach over the list could not assign to its
                // elements.
                for (var i = 0; i < reels.Count; i++)
                {
                    var icon = reels[i];
                    if (icon == mysteryIconToReplace)
                    {
                        // Each mystery cell gets its own draw, so during respin fake reels one
                        // reel can show both coin and extra respin icons where placeholders were.
                        reels[i] = possibleRandomIcons.RandomElement();
                    }
                    else if (icon == blankIconToReplace)
                    {
                        reels[i] = _slot417MysteryIconProvider.GetDimmedRegularIcon();
                    }
                    else if (icon == coinIconToReplace)
                    {
                        reels[i] = _slot417MysteryIconProvider.GetCoinIcon();
                    }
                    else if (icon == scatIconToReplace)
                    {
                        reels[i] = _slot417MysteryIconProvider.GetScatIcon();
                    }
                    else if (icon == extraRespinIconToReplace)
                    {
                        reels[i] = _slot417MysteryIconProvider.GetExtraRespinIcon();
                    }
                }
            }
        }
    }
}
