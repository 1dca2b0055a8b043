using Evtero;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.ReSpin.Boost;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Providers.Respins
{
    /// <summary>
    /// The coins' values before a re-spin's boosts (as Slot414's provider, which gives the machine's own
    /// rule): the boosts' sides are keyed "left" and "right" and their cells "reel_X_Y" (the keys invented, the cells'
    /// form as the collectors' answers give theirs).
    /// </summary>
    public abstract class Slot367BoostUpgradesProvider
    {
        public const string Left = "left";
        public const string Right = "right";

        public abstract Slot367ScatValues UpdateToInitialValues(Slot367IconBoostUpgradesDto sourceBoostUpgrades, Slot367ScatValues targetScatValuesModel);

        protected Point ConvertToPosition(string position)
        {
            var parts = position.Split('_');
            return new Point(int.Parse(parts[1]), int.Parse(parts[2]));
        }

        /// <summary>A cell's key in the boosts' answer.</summary>
        public static string ToKey(Point position) => $"reel_{position.X}_{position.Y}";
    }
}
