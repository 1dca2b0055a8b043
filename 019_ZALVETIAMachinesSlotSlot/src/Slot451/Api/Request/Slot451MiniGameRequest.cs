/*
 * Mini-game request body extending the base spin request with a choice string.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api.Request
{
    public class Slot451MiniGameRequest : DefaultMaasSpinRequestBase
    {
        public string choice { get; set; }
    }
}
