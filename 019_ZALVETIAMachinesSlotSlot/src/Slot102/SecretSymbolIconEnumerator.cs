/*
 * Wraps another icon enumerator and forwards every call to it, changing only the ids it returns.
 * Any id at or above SecretIconsEntry counts as secret. While the reels spin, GetNext shows every
 * secret id as the single SecretIconId, whereas GetInitial maps it straight to its real icon. All
 * reel, tape and win data pass to the wrapped enumerator unchanged.
 */
using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot102
{
    internal class SecretSymbolIconEnumerator : IIconEnumerator
    {
        private readonly IIconEnumerator _baseEnumerator;
        private readonly ISecretSymbolSlotParameters _parameters;
        
        public SecretSymbolIconEnumerator(IIconEnumerator baseEnumerator, ISecretSymbolSlotParameters parameters)
        {
            _baseEnumerator = baseEnumerator;
            _parameters = parameters;
        }
        
        public void SetInitialReels(List<List<int>> initialReels)
        {
            _baseEnumerator.SetInitialReels(initialReels);
        }

        public void SetSpinedReels(List<List<int>> spinedReels)
        {
            _baseEnumerator.SetSpinedReels(spinedReels);
        }

        public int GetNext(int reelIndex, uint entityEnumerationIndex)
        {
            var icon = _baseEnumerator.GetNext(reelIndex, entityEnumerationIndex);
            // During a spin, all secret ids collapse to the one placeholder, which the reveal
            // animation later replaces.
            return icon >= _parameters.SecretIconsEntry ? _parameters.SecretIconId : icon;
        }

        public int GetInitial(int reelIndex, uint entityEnumerationIndex)
        {
            var icon = _baseEnumerator.GetInitial(reelIndex, entityEnumerationIndex);
            // Initial icons are mapped directly through SecretToIcon, so the starting reels show
            // real icons with no reveal needed.
            return icon >= _parameters.SecretIconsEntry ? _parameters.SecretToIcon(icon) : icon;
        }

        public void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            _baseEnumerator.SetWinTapes(reel, tapes);
        }

        public void SetWinIndex(int reel, int line, int winIndex)
        {
            _baseEnumerator.SetWinIndex(reel, line, winIndex);
        }

        public void SetMappedWinIndex(int reel, int line, uint enumerationId)
        {
            _baseEnumerator.SetMappedWinIndex(reel, line, enumerationId);
        }
    }
}
