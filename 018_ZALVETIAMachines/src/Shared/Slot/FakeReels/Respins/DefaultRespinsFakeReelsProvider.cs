using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Shared.Slot.FakeReels.Respins
{
    /// <summary>
    /// A re-spins machine's fake reels: its config's strips of the re-spins mode the last spin names (its
    /// ReSpinModeId), the first mode's where that mode has none.
    /// </summary>
    public class DefaultRespinsFakeReelsProvider : IFakeReelsProvider
    {
        private readonly IRespinsFakeReelsConfig _config;
        private readonly IResponseProvider<SpinResponse> _responseProvider;

        public DefaultRespinsFakeReelsProvider(IRespinsFakeReelsConfig config, IResponseProvider<SpinResponse> responseProvider)
        {
            _config = config;
            _responseProvider = responseProvider;
        }

        public List<List<int>> GetFakeReels()
        {
            var mode = _responseProvider.Current?.ReSpinModeId ?? 0;
            return _config.ReSpinsFakeReels.TryGetValue(mode, out var reels)
                ? reels
                : _config.ReSpinsFakeReels.OrderBy(pair => pair.Key).First().Value;
        }
    }
}
