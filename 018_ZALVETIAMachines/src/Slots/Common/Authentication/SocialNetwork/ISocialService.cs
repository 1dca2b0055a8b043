namespace Slots.Common.Authentication.SocialNetwork
{
    /// <summary>The player's social network link, handed to the machines by the host.</summary>
    public interface ISocialService
    {
    }
}
