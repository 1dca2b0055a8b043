using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The icon enumerator over the game config's strips: the regular spins' reels and the free spins' (the
    /// regular ones, then the static ones, where the config has none), laid out by the machine's preparer, and
    /// the machine's initial reels laid as the reels game starts. The free spins' strips spin while free spins
    /// play.
    /// </summary>
    public class GameConfigIconEnumeratorComponent : IconEnumeratorComponent
    {
        private readonly IConfigReelsPreparer _reelsPreparer;

        protected ResponseWrapper _responseWrapper;

        protected List<List<int>> _regularSpinReels;

        protected List<List<int>> _freeSpinReels;

        public GameConfigIconEnumeratorComponent(IConfigReelsPreparer reelsPreparer = null)
        {
            _reelsPreparer = reelsPreparer ?? new DefaultConfigReelsPreparer();
        }

        /// <summary>The reels shown as the slot starts: the start response's.</summary>
        protected virtual List<List<int>> GetInitialReels => _responseWrapper.REStartGameResponse.InitialReels;

        protected virtual void PrepareReels()
        {
            var config = MachineEnvironment.GameConfig;
            _regularSpinReels = Prepare(config.RegularSpinConfig.SpinedReels ?? config.StaticConfig.SpinedReels);
            _freeSpinReels = Prepare(config.FreeSpinConfig.SpinedReels ?? config.RegularSpinConfig.SpinedReels
                ?? config.StaticConfig.SpinedReels);
        }

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            _responseWrapper = MachineEnvironment.ResponseWrapper;
            PrepareReels();
            var startGameResponse = _responseWrapper.REStartGameResponse;
            // The reels game lays the start response's initial reels on the enumerator as it starts.
            startGameResponse.InitialReels = GetInitialReels;
            MachineEnvironment.SlotState.StartGeneralFreeSpins += OnStartFreeSpins;
            MachineEnvironment.SlotState.StopGeneralFreeSpins += OnStopFreeSpins;
        }

        public override void OnSlotStarted()
        {
            base.OnSlotStarted();
            SetSpinedReels(MachineEnvironment.SlotState.IsFreespins
                           || _responseWrapper.REStartGameResponse.CurrentFreeSpins > 0);
        }

        private void OnStartFreeSpins(SpinResponse response) => SetSpinedReels(true);

        private void OnStopFreeSpins(SpinResponse response) => SetSpinedReels(false);

        private void SetSpinedReels(bool isFreeSpin)
        {
            MachineEnvironment.IconEnumerator.SetSpinedReels(isFreeSpin ? _freeSpinReels : _regularSpinReels);
        }

        /// <summary>Strips the config holds none of are the start response's.</summary>
        private List<List<int>> Prepare(int[][] reels)
        {
            return _reelsPreparer.PrepareReels(reels, MachineEnvironment.SlotParams)
                   ?? _responseWrapper.REStartGameResponse.SpinedReels;
        }
    }
}
