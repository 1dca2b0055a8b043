using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Model.Progress;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Model
{
    /// <summary>
    /// The machine's spin answer as its readers take it (no file holds the machine's API: the fields are those they
    /// read).
    /// </summary>
    public class Slot367MaasSpinModel
    {
        /// <summary>The board, reel by reel.</summary>
        public List<List<int>> ViewReels { get; set; }

        /// <summary>The re-spins the spin began or plays.</summary>
        public Slot367RespinMode RespinMode { get; set; }

        /// <summary>The re-spins left.</summary>
        public int ReSpinCount { get; set; }

        /// <summary>Whether the re-spins were begun by a free spin.</summary>
        public bool IsReSpinFromFreeSpin { get; set; }

        /// <summary>The free spins' win so far.</summary>
        public long FreeSpinAccumulatedWin { get; set; }

        /// <summary>The bowls' progress the spin made.</summary>
        public MaasProgressUpdateModel ProgressUpdate { get; set; }
    }
}
