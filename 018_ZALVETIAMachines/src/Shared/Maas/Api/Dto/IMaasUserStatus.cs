using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;

namespace ZALVETIA.Machines.Shared.Maas.Api.Dto
{
    /// <summary>
    /// A start game's answer with the player's status.
    /// </summary>
    public interface IMaasUserStatus
    {
        MaasUserStatus UserStatus { get; }
    }
}
