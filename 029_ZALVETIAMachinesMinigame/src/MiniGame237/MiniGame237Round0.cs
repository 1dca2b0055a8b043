/*
 * Round 0 of minigame 237. It supplies three jackpots, mini, minor and major, each built from two
 * prize ids, and reads its round configuration from bonus/round0.xml.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using Slots.Common;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame.MiniGame237
{
    public class MiniGame237Round0 : MiniGame237Base
    {
        protected override IReadOnlyList<MiniGame237Jackpot> JackpotPrizes { get; } =
            new[]
            {
                new MiniGame237Jackpot("mini", 0, 6),
                new MiniGame237Jackpot("minor", 1, 7),
                new MiniGame237Jackpot("major", 2, 8)
            };

        public MiniGame237Round0(IGameService gameService, MinigameStartParams startParams, SlotsGame game) : base(gameService, startParams, game) { }

        protected override string RoundConfigName => "bonus/round0.xml";
    }
}
