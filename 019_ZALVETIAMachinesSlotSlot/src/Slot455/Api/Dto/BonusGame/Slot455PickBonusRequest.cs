using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.BonusGame
{
    /// <summary>
    /// A pick of the bonus game: the item picked and the request's id.
    /// </summary>
    public class Slot455PickBonusRequest : DefaultMaasSpinRequestBase
    {
        public int choice { get; set; }
    }
}
