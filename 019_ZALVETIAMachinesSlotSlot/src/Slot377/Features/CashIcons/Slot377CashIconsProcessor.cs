using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Scene.V3;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot377.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot377.Features.CashIcons
{
    /// <summary>
    /// A spin's cash icons (411's cash icons' worker creates them after the spin, has them revealed and removes them):
    /// each cell of the answer's view holding one of the config's cash icons, reel by reel, at its pay table's price,
    /// its amount at the spin's bet not shown until it is revealed.
    /// </summary>
    public class Slot377CashIconsProcessor
    {
        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        private readonly Slot417IconsConfig _iconsConfig;
        private readonly ISlot377MaasPayTableProvider _payTableProvider;
        private readonly List<CashIconItem> _icons = new List<CashIconItem>();

        public Slot377CashIconsProcessor(IResponseProvider<SpinResponse> spinResponseProvider, Slot417IconsConfig iconsConfig,
            ISlot377MaasPayTableProvider payTableProvider)
        {
            _spinResponseProvider = spinResponseProvider;
            _iconsConfig = iconsConfig;
            _payTableProvider = payTableProvider;
        }

        /// <summary>The spin's cash icons, in the order they are revealed.</summary>
        public IReadOnlyList<CashIconItem> Icons => _icons;

        /// <summary>The spin's bet, at which the icons' amounts are shown.</summary>
        public double Bet { get; private set; }

        public Task CreateIcons(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            _icons.Clear();
            var spin = _spinResponseProvider.Current;
            Bet = spin?.Bet.Value ?? 0;
            foreach (var reel in spin?.ViewReels ?? new List<List<int>>())
            {
                foreach (var icon in reel)
                {
                    if (_iconsConfig.CashIcons.Contains(icon))
                    {
                        _icons.Add(new CashIconItem(icon, new List<AbstractTextRendererNode>(), _payTableProvider.GetPrice(icon), string.Empty));
                    }
                }
            }
            return Task.CompletedTask;
        }

        public void RemoveIcons()
        {
            _icons.Clear();
        }
    }
}
