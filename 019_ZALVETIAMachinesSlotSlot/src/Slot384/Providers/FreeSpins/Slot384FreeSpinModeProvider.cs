/*
 * Works out the current mode index, where 0 is the base game and free-spin modes are numbered from
 * 1. An explicit mode in the latest spin response wins. Otherwise, if any free-spin signal is
 * present, the mode is looked up from the configured reel-count map, falling back to the base mode
 * when the count is not mapped.
 */
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot384.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot384.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Providers.FreeSpins
{
    public class Slot384FreeSpinModeProvider : ISlot384FreeSpinModeProvider
    {
        private const int BaseGameMode = 0;
        /// <summary>
        /// Added to each free-spin mode so it never collides with BaseGameMode; a server mode of 0
        /// becomes 1.
        /// </summary>
        private const int IndexOffset = 1;

        private readonly Slot384BackgroundConfig _backgroundConfig;
        private readonly IResponseProvider<Slot384MaasStartGameModel> _startGameResponseProvider;
        private readonly IResponseProvider<Slot384MaasSpinModel> _responseProvider;
        private readonly ICondition _isFsEnd;
        private readonly ICondition _isFs;

        public Slot384FreeSpinModeProvider(
            IResponseProvider<Slot384MaasSpinModel> responseProvider,
            IResponseProvider<Slot384MaasStartGameModel> startGameResponseProvider,
            Slot384BackgroundConfig backgroundConfig,
            IConditionProvider conditionProvider)
        {
            _responseProvider = responseProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _backgroundConfig = backgroundConfig;

            _isFsEnd = conditionProvider.GetCondition<ICondition>("IsFreeSpinsEnd");
            _isFs = conditionProvider.GetCondition<ICondition>("IsFreeSpins");
        }
        
        public int GetCurrentMode()
        {
            var freeSpinMode = _responseProvider.Current?.FreeSpinMode;
            // The spin and free-spin route providers write -1 when no mode was selected. Example:
            // FreeSpinMode 2 returns 3.
            if (freeSpinMode is not null && freeSpinMode != -1)
            {
                return freeSpinMode.Value + IndexOffset;
            }

            // Any one signal is enough. The start-game total is checked only before the first spin
            // response exists. A null Current makes the count comparison false.
            var isFreeSpin = _isFsEnd.IsSatisfied()
                         || _isFs.IsSatisfied()
                         || _responseProvider.Current?.CurrentFreeSpinCount > 0
                         || (_responseProvider.Current is null && _startGameResponseProvider.Current?.TotalFreeSpinAmount > 0);

            if (isFreeSpin)
            {
                var viewReelSize = GetViewReelSize();
                // For example, 6 reels mapped to 1 returns 2, and an unmapped reel count returns
                // 0.
                if (!_backgroundConfig.ReelSizeToFreeSpinMode.TryGetValue(viewReelSize, out var mode))
                {
                    return BaseGameMode;
                }

                return mode + IndexOffset;
            }

            return BaseGameMode;
        }

        public int GetBaseMode()
        {
            return BaseGameMode;
        }

        private int GetViewReelSize()
        {
            // Uses the spin response's game field first and falls back to the start-game field.
            return (_responseProvider.Current?.GameField ?? _startGameResponseProvider.Current.GameField).Reels.Count;
        }
    }
}
