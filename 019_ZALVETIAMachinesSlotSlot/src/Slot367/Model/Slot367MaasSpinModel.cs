using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Model.Progress;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.ReSpin.Boost;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot414.Models;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Model
{
    /// <summary>
    /// The machine's spin answer as its readers take it (the fields are those they read), with what its route's spin
    /// response provider hands the engine: the route, the field, the wins, the balance, the bet and the free spins won.
    /// </summary>
    public class Slot367MaasSpinModel : IBaseMaasResponse, IExtraWinResponse, IUserBalanceResponse
    {
        public string NextRoute { get; set; }

        public GameField GameField { get; set; }

        public List<Line> WinLines { get; set; }

        public long WinAmount { get; set; }

        public ExtraWinType WinType { get; set; }

        public long BalanceInCoins { get; set; }

        public long Bet { get; set; }

        public int NewFreeSpinCount { get; set; }

        public int TotalReSpinCount { get; set; }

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

        /// <summary>The coins on the re-spins' board with their prizes by side.</summary>
        public Slot367ScatValues ScatValues { get; set; }

        /// <summary>The boosts the spin gave the coins.</summary>
        public Slot367IconBoostUpgradesDto IconBoostUpgrades { get; set; }

        /// <summary>The boosts' steps of the spin, side by side.</summary>
        public List<Slot367StickyIconsUpgradeStepModel> StickyIconsUpgradeSteps { get; set; }

        /// <summary>The spin's booster coins.</summary>
        public List<Slot367BoostIconModel> BoostIconsModels { get; set; }

        /// <summary>The social jackpot the re-spins won.</summary>
        public Slot367SocialJackpotDto SocialJackpot { get; set; }

        /// <summary>The free spins played and in all.</summary>
        public int CurrentFreeSpinCount { get; set; }

        public int TotalFreeSpinCount { get; set; }

        /// <summary>The win of the feature so far (the free spins' with the re-spins').</summary>
        public long AccumulatedWin { get; set; }

        /// <summary>The collectors of the spin and what each gathers.</summary>
        public List<Slot414CollectIconModel> CollectIcons { get; set; }

        /// <summary>The bowls' progress the spin made.</summary>
        public MaasProgressUpdateModel ProgressUpdate { get; set; }
    }
}
