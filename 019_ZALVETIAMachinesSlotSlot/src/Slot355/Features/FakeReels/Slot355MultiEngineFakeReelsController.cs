using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels
{
    /// <summary>
    /// Gives each engine's icon enumerator its spinning icons (its provider's rows, turned into reels), the
    /// mystery icon's placeholder shown as the mystery icon (as a spin starts and as its answer comes).
    /// </summary>
    public class Slot355MultiEngineFakeReelsController : IFakeReelsController
    {
        private readonly IMultiEngineIconEnumerators _iconEnumerators;
        private readonly IMultiEngineFakeReelsProvider _fakeReelsProvider;
        private readonly ISlot355MultiEngineMysteryIconProvider _mysteryIconProvider;

        public Slot355MultiEngineFakeReelsController(IMultiEngineIconEnumerators iconEnumerators,
            IMultiEngineFakeReelsProvider fakeReelsProvider, ISlot355MultiEngineMysteryIconProvider mysteryIconProvider)
        {
            _iconEnumerators = iconEnumerators;
            _fakeReelsProvider = fakeReelsProvider;
            _mysteryIconProvider = mysteryIconProvider;
        }

        public virtual void UpdateFakeReels()
        {
            for (var i = 0; i < _iconEnumerators.IconEnumerators.Count; i++)
            {
                var fakeReels = _fakeReelsProvider.GetFakeReels(i);
                ReplaceMysteryIcon(fakeReels);
                _iconEnumerators.IconEnumerators[i].SetSpinedReels(fakeReels.Transpose());
            }
        }

        public virtual void UpdateFakeReelsBeforeSpin()
        {
            for (var i = 0; i < _iconEnumerators.IconEnumerators.Count; i++)
            {
                var fakeReels = _fakeReelsProvider.GetFakeReels(i);
                ReplaceMysteryIconBeforeSpin(fakeReels);
                _iconEnumerators.IconEnumerators[i].SetSpinedReels(fakeReels.Transpose());
            }
        }

        /// <summary>Each placeholder becomes the mystery icon now (the answer's, where it names one).</summary>
        protected virtual void ReplaceMysteryIcon(List<List<int>> fakeReels)
        {
            Replace(fakeReels, _mysteryIconProvider.GetMysteryIcon());
        }

        /// <summary>As <see cref="ReplaceMysteryIcon"/>, as the spin starts (a machine may show another icon then).</summary>
        protected virtual void ReplaceMysteryIconBeforeSpin(List<List<int>> fakeReels)
        {
            ReplaceMysteryIcon(fakeReels);
        }

        private void Replace(List<List<int>> fakeReels, int icon)
        {
            var placeholder = _mysteryIconProvider.GetMysteryIconPlaceholder();
            foreach (var reel in fakeReels)
            {
                for (var i = 0; i < reel.Count; i++)
                {
                    if (reel[i] == placeholder)
                    {
                        reel[i] = icon;
                    }
                }
            }
        }
    }
}
