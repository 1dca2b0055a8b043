using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.BonusGame
{
    /// <summary>
    /// A pick of the bonus game: the request's id only.
    /// </summary>
    public class Slot455PickBonusRequest : DefaultMaasSpinRequestBase
    {
    }
}
