using System.Linq;
using Evtero;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot367.Providers.Respins;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins.Sticky
{
    /// <summary>The coin on a cell of the re-spins' board (read by the sticky icons' processor and Slot414's flows).</summary>
    public interface ISlot367ChipsValueProvider
    {
        /// <param name="fromCurrentSpin">Only the last spin's answer's coins; else the board as last told (the start's
        /// answer where no spin gave one).</param>
        /// <param name="initialValue">The coin's prizes before the spin's boosts.</param>
        Slot367ScatValue GetChipValue(Point position, bool fromCurrentSpin, bool initialValue = true);
    }

    /// <summary>The coins as the answers tell them, before the boosts as the boosts' provider rebuilds them.</summary>
    public class Slot367ChipsValueProvider : ISlot367ChipsValueProvider
    {
        private readonly IResponseProvider<Slot367MaasSpinModel> _responseProvider;
        private readonly IResponseProvider<Slot367MaasStartGameModel> _startGameResponseProvider;
        private readonly Slot367BoostUpgradesProvider _boostUpgradesProvider;

        public Slot367ChipsValueProvider(IResponseProvider<Slot367MaasSpinModel> responseProvider,
            IResponseProvider<Slot367MaasStartGameModel> startGameResponseProvider,
            Slot367BoostUpgradesProvider boostUpgradesProvider)
        {
            _responseProvider = responseProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _boostUpgradesProvider = boostUpgradesProvider;
        }

        public Slot367ScatValue GetChipValue(Point position, bool fromCurrentSpin, bool initialValue = true)
        {
            var spin = _responseProvider.Current;
            var values = fromCurrentSpin ? spin?.ScatValues : spin?.ScatValues ?? _startGameResponseProvider.Current?.ScatValues;
            if (values?.ScatIconsValues == null)
            {
                return null;
            }

            if (initialValue && spin?.IconBoostUpgrades?.IconUpgrades != null)
            {
                var initial = _boostUpgradesProvider.UpdateToInitialValues(spin.IconBoostUpgrades, values);
                var boosted = initial.ScatIconsValues.FirstOrDefault(v => v.Position.X == position.X && v.Position.Y == position.Y);
                if (boosted != null)
                {
                    return boosted;
                }
            }

            return values.ScatIconsValues.FirstOrDefault(v => v.Position.X == position.X && v.Position.Y == position.Y);
        }
    }
}
