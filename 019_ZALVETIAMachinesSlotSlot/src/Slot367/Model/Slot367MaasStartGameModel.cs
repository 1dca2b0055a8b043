using ZALVETIA.Machines.Shared.Maas.Model.Progress;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Model
{
    /// <summary>
    /// The machine's start-game answer as its readers take it (no file holds the machine's API: the fields are those
    /// they read).
    /// </summary>
    public class Slot367MaasStartGameModel
    {
        /// <summary>The re-spins the last spin left going.</summary>
        public Slot367RespinMode RespinMode { get; set; }

        /// <summary>The re-spins left.</summary>
        public int ReSpinCount { get; set; }

        /// <summary>The coins on the re-spins' board the last spin left.</summary>
        public Slot367ScatValues ScatValues { get; set; }

        /// <summary>The free spins in all and the feature's win so far.</summary>
        public int TotalFreeSpinAmount { get; set; }

        public long AccumulatedWin { get; set; }

        /// <summary>The bowls' progress at the start.</summary>
        public MaasProgressStateModel ProgressState { get; set; }
    }
}
