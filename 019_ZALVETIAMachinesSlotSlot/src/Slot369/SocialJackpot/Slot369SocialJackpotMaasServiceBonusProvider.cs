/*
 * Gives the social jackpot module its bonus model, read from whatever start response the provider
 * currently holds.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.SocialJackpot
{
    /// <summary>The social jackpots' bonus from the machine's MAAS start (none before the start).</summary>
    public class Slot369SocialJackpotMaasServiceBonusProvider : ISocialJackpotBonusProvider
    {
        private readonly IResponseProvider<ICommunalJackpotBonusProvider> _startGame;

        public Slot369SocialJackpotMaasServiceBonusProvider(IResponseProvider<ICommunalJackpotBonusProvider> startGame)
        {
            _startGame = startGame;
        }

        /// <summary>
        /// The null-conditional makes Bonus null until a start response exists, instead of
        /// throwing.
        /// </summary>
        public CommunalJackpotsBonusModel Bonus => _startGame.Current?.CommunalJackpotsBonusModel;
    }
}
