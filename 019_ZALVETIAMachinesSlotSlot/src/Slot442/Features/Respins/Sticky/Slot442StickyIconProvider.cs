/*
 * Reads respin sticky-icon data from the latest spin response, or from the start-game response
 * when a respin is being restored. It exposes that data as positions, icon indices and upgrade
 * checkpoints. View reels come from the spin response when one exists; otherwise the start-game
 * reels are transposed into the same shape, so lookups index them as [reel][line]. The position
 * and linking getters fall back to an empty sequence when their response section is null.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Slot.Components.MultiEngineHelper;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.IconEnumerator;
using Evtero;
using Newtonsoft.Json;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Sticky
{
    public class Slot442StickyIconProvider : ISlot442StickyIconProvider
    {
        private readonly IResponseProvider<Slot442MaasSpinModel> _spinResponseProvider;

        private readonly IResponseProvider<Slot442MaasStartGameModel> _startGameResponseProvider;

        private readonly IMultiReelEngineHelper _reelEngineHelper;

        private readonly Slot442MainConfig _mainConfig;

        public Slot442StickyIconProvider(IResponseProvider<Slot442MaasSpinModel> spinResponseProvider,
            IResponseProvider<Slot442MaasStartGameModel> startGameResponseProvider,
            IMultiReelEngineHelper reelEngineHelper,
            Slot442MainConfig mainConfig)
        {
            _spinResponseProvider = spinResponseProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _reelEngineHelper = reelEngineHelper;
            _mainConfig = mainConfig;
        }

        public void ReplaceViewReelsWithStickyIconIds()
        {
            // Applies a modifier built from the configured sticky icon replacement map and the
            // reel engine helper to the current view reels model.
            GetViewReelsModel().ApplyModifier(new Slot442RespinViewReelsModifier(_mainConfig.StickyConfig.StickyIconsReplacement,
				_reelEngineHelper));
        }

        /// <summary>
        /// Searches for credit and upgrade icon ids, where Union drops ids listed in both, and
        /// sorts the hits by line and then by reel, giving row-by-row order.
        /// </summary>
        public List<IconIndex> GetAllStickyIcons()
        {
            var searchList = _mainConfig.Icons.CreditIcons.Union(_mainConfig.Icons.UpgradeIcons).ToList();

            return GetViewReelsModel().Find(searchList)
                .OrderBy(x => x.Line)
                .ThenBy(x => x.Reel)
                .ToList();
        }

        public IconIndex GetStickyIcon(int reelIndex, int lineIndex)
        {
            return new IconIndex(reelIndex, lineIndex, GetViewReelsModel()[reelIndex][lineIndex], true);
        }

        /// <summary>
        /// Recovery reads the previous sticky positions from the start-game response; a live spin
        /// reads the spin's new sticky positions.
        /// </summary>
        public IEnumerable<Point> GetNewStickyIcons(bool isRespinRecovery)
        {
            return isRespinRecovery
                ? _startGameResponseProvider.Current.PreviousStickyIcons?.Positions ?? Enumerable.Empty<Point>()
                : _spinResponseProvider.Current.NewStickyIcons?.Positions ?? Enumerable.Empty<Point>();
        }

        public IEnumerable<IconIndex> GetNewLinkedStickyIcons(bool isRespinRecovery)
        {
            return isRespinRecovery
                ? _startGameResponseProvider.Current.LinkingFeature?.PreviousLinkedPositions ?? Enumerable.Empty<IconIndex>()
                : _spinResponseProvider.Current.LinkingFeature?.NewLinkedPositions ?? Enumerable.Empty<IconIndex>();
        }

        /// <summary>
        /// In recovery this returns the same start-game list as GetNewLinkedStickyIcons, so both
        /// sides of a union over them hold identical entries.
        /// </summary>
        public IEnumerable<IconIndex> GetPreviousLinkedStickyIcons(bool isRespinRecovery)
        {
            return isRespinRecovery
                ? _startGameResponseProvider.Current.LinkingFeature?.PreviousLinkedPositions ?? Enumerable.Empty<IconIndex>()
                : _spinResponseProvider.Current.LinkingFeature?.PreviousLinkedPositions ?? Enumerable.Empty<IconIndex>();
        }

        /// <summary>
        /// Unlinked positions come only from the spin response; there is no recovery variant.
        /// </summary>
        public IEnumerable<IconIndex> GetUpgradeableUnLinkedStickyIcons()
        {
            return _spinResponseProvider.Current.LinkingFeature?.PreviousUnlinkedPositions ?? Enumerable.Empty<IconIndex>();
        }

        /// <summary>
        /// Keeps only checkpoints whose plus flag matches, so plus and regular upgrades are played
        /// in separate passes.
        /// </summary>
        public IEnumerable<Slot442CreditUpgradeCheckpointModel> GetUpgradeCheckpoints(bool isPlusUpgrade)
        {
            return _spinResponseProvider.Current.CreditUpgrades?.CreditUpgradeCheckpoints
                .Where(x => x.IsPlusUpgrade == isPlusUpgrade)
                ?? new List<Slot442CreditUpgradeCheckpointModel>();
        }

        public IEnumerable<IconIndex> GetNewPlusStickyIcons()
        {
            // Scans the current view reels for the configured respin plus icon ids.
            return GetViewReelsModel().Find(_mainConfig.Icons.RespinPlusIcons).ToList();
        }

        /// <summary>
        /// With no spin response, the start-game reels are transposed so they match the spin
        /// layout.
        /// </summary>
        private List<List<int>> GetViewReelsModel()
        {
            return _spinResponseProvider.Current == null
                ? _startGameResponseProvider.Current.ViewReels.Transpose()
                : _spinResponseProvider.Current.ViewReels;
        }
    }
}
