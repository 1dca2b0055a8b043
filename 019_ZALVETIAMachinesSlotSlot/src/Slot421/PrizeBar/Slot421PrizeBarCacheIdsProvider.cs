/*
 * Keeps the ordered list of belt positions that the prize bar shows. The list is first filled from
 * the start-game model's belt, in that model's order. After a spin belt config update it is
 * replaced with the positions from the mode-dependent belt config. After each move it is rotated
 * one step to the left.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model.PrizeBar;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.PrizeBar;
using Evtero.Ext;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.PrizeBar
{
    public class Slot421PrizeBarCacheIdsProvider
    {
        /// <summary>
        /// Null until InitializePrizesIdsCache runs, and set to null if the mode provider returns
        /// no belt config.
        /// </summary>
        public List<int> PozitionIndexes { get; private set; }

        private readonly Slot421PrizeBarBeltConfigProvider _beltConfigProvider;
        private readonly IResponseProvider<Slot421MaasStartGameModel> _startGameModelProvider;
        private readonly Slot421BeltConfigByGameModeProvider _beltConfigByGameModeProvider;

        public Slot421PrizeBarCacheIdsProvider(Slot421PrizeBarBeltConfigProvider beltConfigProvider, IResponseProvider<Slot421MaasStartGameModel> startGameModelProvider, Slot421BeltConfigByGameModeProvider beltConfigByGameModeProvider)
        {
            _beltConfigProvider = beltConfigProvider;
            _startGameModelProvider = startGameModelProvider;
            _beltConfigByGameModeProvider = beltConfigByGameModeProvider;
        }

        public void InitializePrizesIdsCache()
        {
            // Current and its belt model are read without checks, so the start-game response must
            // already be present.
            PozitionIndexes = _startGameModelProvider.Current.BgBeltConfigModel.BgBelt.Select(p => p.Position).ToList();
        }

        public void UpdateCachedPrizesIds()
        {
            // The returned config only decides whether to refresh; when it is null, the previous
            // list is kept unchanged.
            var newConfig = _beltConfigProvider.UpdateSpinBeltConfigModel();
            if (newConfig == null)
            {
                return;
            }

            PozitionIndexes = _beltConfigByGameModeProvider.GetBeltConfigByMode()?.Select(p => p.Position).ToList();
        }

        public void MoveDataToLeft()
        {
            // A null or empty list is left as it is.
            if (PozitionIndexes.IsNullOrEmpty())
            {
                return;
            }

            // Moves the first position to the end: [3, 5, 7] becomes [5, 7, 3].
            var firstId = PozitionIndexes[0];
            PozitionIndexes.RemoveAt(0);
            PozitionIndexes.Add(firstId);
        }
    }
}
