/*
 * Sets icons on the regular reel engines whose indexes come from ISlot355ParamsConfig, always in
 * cell (0, 0). One method places a random regular icon on each engine. The other, for the start of
 * re-spins, reads each engine's icon from the current spin response and shows its dimmed version
 * by adding a configured id offset.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot417.ReelEngine
{
    using System;
    using System.Linq;
    using ZALVETIA.Machines.Core.ReelNetAPI;
    using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
    using ZALVETIA.Machines.Slot.Slot.Slot355.Configs;
    using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
    using Evtero.Ext.Utils;

    public class Slot417ReelStateController
    {
        private readonly IResponseProvider<SpinResponse> _spinResponse;
        private readonly ISlot355ParamsConfig _slotParams;
        private readonly IReelEngineHelper _reelEngineHelper;
        private readonly Slot417MainConfig _mainConfig;

        public Slot417ReelStateController(
            ISlot355ParamsConfig slotParams,
            IReelEngineHelper reelEngineHelper,
            Slot417MainConfig mainConfig,
            IResponseProvider<SpinResponse> spinResponse)
        {
            _slotParams = slotParams;
            _reelEngineHelper = reelEngineHelper;
            _mainConfig = mainConfig;
            _spinResponse = spinResponse;
        }

        public void FillMainEngineReelWithRandomRegularIcons()
        {
            try
            {
                foreach (var regularEnginesIndex in _slotParams.RegularEnginesIndexes)
                {
                    // RandomElement is called once per engine, so different engines can get
                    // different regular icons.
                    _reelEngineHelper.GetEngine(regularEnginesIndex).SetIconId(0, 0, _mainConfig.Icons.RegularIcons.RandomElement());
                }
            }
            catch (Exception)
            {
            }
        }

        public void PrepareBeginRespinsEngineReelWithDimmedIcons()
        {
            try
            {
                // Union drops duplicates and gives one list of all dimmed icon ids across the
                // cash, jackpot, scatter, regular and wild groups.
                var allDimmedIconsList = _mainConfig.Icons.DimmedCashIcons
                    .Union(_mainConfig.Icons.DimmedJackpotIcons)
                    .Union(_mainConfig.Icons.DimmedScatIcons)
                    .Union(_mainConfig.Icons.DimmedRegularIcons)
                    .Union(_mainConfig.Icons.DimmedWildIcons)
                    .ToList();

                foreach (var regularEnginesIndex in _slotParams.RegularEnginesIndexes)
                {
                    // The icon to dim comes from the current spin response for this engine index,
                    // not from what the engine shows now.
                    var newIconIndex = _spinResponse.Current.GetIconIndex(regularEnginesIndex);
                    // Jokers and ids already in the dimmed lists are not shifted. With an offset
                    // of 100, for example, icon 3 becomes 103, while an id that is already dimmed
                    // stays as it is.
                    if (newIconIndex.DrawableIndex != _mainConfig.Icons.Joker &&
                        allDimmedIconsList.Any(x => x == newIconIndex.DrawableIndex) == false)
                    {
                        // ForceSetIconId is used here, where the random fill uses SetIconId.
                        _reelEngineHelper.GetEngine(regularEnginesIndex).ForceSetIconId(
                            0, 0, newIconIndex.DrawableIndex + _mainConfig.ParamsConfig.IconIdColorToDimOffset);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
