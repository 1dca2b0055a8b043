using ZALVETIA.Machines.Shared.SharedServices;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Logic
{
    /// <summary>
    /// The social jackpot's bet: while the machine's free spins or wheel keep their average bet (the shared data's
    /// "AverageBetSocialJackpot", as the machines' workers set and clear it) that bet, else the current one.
    /// </summary>
    public class SocialJackpotAverageBetLogicProvider : ISocialJackpotMaxBetLogicProvider
    {
        private const string AverageBetTag = "AverageBetSocialJackpot";
        private readonly ISlotSharedDataStorage _sharedDataStorage;

        public SocialJackpotAverageBetLogicProvider(ISlotSharedDataStorage sharedDataStorage)
        {
            _sharedDataStorage = sharedDataStorage;
        }

        public long GetBet(long currentBet) =>
            _sharedDataStorage.ContainsTag(AverageBetTag) ? _sharedDataStorage.Get<long>(AverageBetTag) : currentBet;
    }
}
