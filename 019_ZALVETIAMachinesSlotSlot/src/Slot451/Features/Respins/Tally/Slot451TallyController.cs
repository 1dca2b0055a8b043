using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Tally
{
    /// <summary>
    /// The tally of a re-spins round (one per scope, kept by the re-spins' workers): the
    /// re-spins won by each mode (the answers' RespinsWon rewards) added up as the round begins and goes on, cleared as it
    /// ends.
    /// </summary>
    public class Slot451TallyController
    {
        private readonly Dictionary<int, int> _wonByMode = new Dictionary<int, int>();

        public int Total => _wonByMode.Values.Sum();

        public void Add(Slot451RespinsWonDto respinsWon)
        {
            foreach (var reward in respinsWon?.Rewards ?? Enumerable.Empty<Slot451ReSpinsReward>())
            {
                _wonByMode[reward.ModeId] = Count(reward.ModeId) + reward.Amount;
            }
        }

        public int Count(int modeId) => _wonByMode.TryGetValue(modeId, out var count) ? count : 0;

        public void Reset() => _wonByMode.Clear();
    }
}
