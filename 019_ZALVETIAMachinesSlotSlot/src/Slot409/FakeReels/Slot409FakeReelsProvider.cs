/*
 * Builds the reel strips shown while reels spin. In free spins it copies the spun reels of the
 * free-spin config at the given index. Otherwise it copies the regular spun reels of config 0,
 * swaps both mystery icon ids for randomly picked regular icons, and runs the result through
 * Transpose; the free-spin lists skip that step. The Mystery1 pick comes from a list filtered once
 * at construction to exclude icon 1.
 */
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.FakeReels
{
    public class Slot409FakeReelsProvider : IMultiEngineFakeReelsProvider, IFakeReelsProvider
    {
        private readonly IMultiGameConfig _multiGameConfigs;
        private readonly Slot409IconsConfig _iconsConfig;
        private readonly ISlotStateProvider _slotStateProvider;

        private readonly IList<int> _mystery1Set;

        public Slot409FakeReelsProvider(IMultiGameConfig multiGameConfigs, Slot409IconsConfig iconsConfig,
            ISlotStateProvider slotStateProvider)
        {
            _multiGameConfigs = multiGameConfigs;
            _iconsConfig = iconsConfig;
            _slotStateProvider = slotStateProvider;
            // ToList copies here, so later changes to RegularIcons are not reflected in this set.
            _mystery1Set = iconsConfig.RegularIcons.Where(i => i != 1).ToList();
        }

        public List<List<int>> GetFakeReels()
        {
            return GetFakeReels(0);
        }

        public List<List<int>> GetFakeReels(int index)
        {
            // The base game ignores index and always reads config 0.
            if (!_slotStateProvider.IsFreespins)
            {
                return GetBgFakeReels();
            }

            return GetFakeReelsFreeSpins(index);
        }

        private List<List<int>> GetFakeReelsFreeSpins(int index)
        {
            return _multiGameConfigs
                .GameConfigs[index].FreeSpinConfig.SpinedReels
                .Select(l => l.ToList()).ToList();
        }

        private List<List<int>> GetBgFakeReels()
        {
            var spinModel = _multiGameConfigs
                .GameConfigs[0].RegularSpinConfig.SpinedReels
                .Select(a => a.ToArray()).ToArray();

            var iconMystery1 = _mystery1Set.RandomElement();
            // Each mystery id gets one random pick per call, applied everywhere: if Mystery1 were
            // 20 and the pick 5, every 20 on every reel becomes 5.
            ReplaceValues(spinModel, _iconsConfig.Mystery1, iconMystery1);

            var iconMystery2 = _iconsConfig.RegularIcons.RandomElement();
            ReplaceValues(spinModel, _iconsConfig.Mystery2, iconMystery2);

            return spinModel.Select(l => l.ToList()).ToList().Transpose();
        }

        private static void ReplaceValues(int[][] reels, int oldValue, int newValue)
        {
            var iLength = reels.Length;

            for (int i = 0; i < iLength; i++)
            {
                var jLength = reels[i].Length;

                for (int j = 0; j < jLength; j++)
                {
                    if (reels[i][j] == oldValue)
                    {
                        reels[i][j] = newValue;
                    }
                }
            }
        }
    }
}
