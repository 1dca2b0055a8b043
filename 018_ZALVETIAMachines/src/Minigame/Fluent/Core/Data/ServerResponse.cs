/*
 * Pairs a server bonus-level reply with the local selection index it answered.
 */
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.Fluent.Core.Data
{
    public class ServerResponse
    {
        public int LocalSelection { get; set; }
        public BonusLevelResponse ServerMessage { get; set; }
    }
}
