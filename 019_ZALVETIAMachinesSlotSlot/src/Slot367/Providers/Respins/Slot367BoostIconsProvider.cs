using Evtero;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Providers.Respins
{
    /// <summary>Whether a coin's side was boosted by the last re-spin (read by the sticky icons' processors).</summary>
    public interface ISlot367BoostIconsProvider
    {
        bool HasBoost(Point position, Slot367ScatPrizeSide side);
    }

    /// <summary>The boosts as the spin's answer tells them: the coin's cell and the side among the answer's upgrades.</summary>
    public class Slot367BoostIconsProvider : ISlot367BoostIconsProvider
    {
        private readonly IResponseProvider<Slot367MaasSpinModel> _responseProvider;

        public Slot367BoostIconsProvider(IResponseProvider<Slot367MaasSpinModel> responseProvider)
        {
            _responseProvider = responseProvider;
        }

        public bool HasBoost(Point position, Slot367ScatPrizeSide side)
        {
            var upgrades = _responseProvider.Current?.IconBoostUpgrades?.IconUpgrades;
            return upgrades != null
                   && upgrades.TryGetValue(Slot367BoostUpgradesProvider.ToKey(position), out var sides)
                   && sides.ContainsKey(side == Slot367ScatPrizeSide.LeftPrize ? Slot367BoostUpgradesProvider.Left : Slot367BoostUpgradesProvider.Right);
        }
    }
}
