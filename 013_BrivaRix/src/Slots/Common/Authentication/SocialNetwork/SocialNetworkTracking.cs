namespace Slots.Common.Authentication.SocialNetwork
{
    /// <summary>
    /// The tracking of the player's social network account, which a platform's Facebook module
    /// registers; nothing asks it anything yet.
    /// </summary>
    public interface ISocialNetworkTrackingController
    {
    }

    /// <summary>
    /// Checks the tracking of the player's social network account; nothing asks it anything yet.
    /// </summary>
    public interface ISocialNetworkTrackingVerifier
    {
    }

    public class DefaultSocialNetworkTrackingController : ISocialNetworkTrackingController
    {
    }

    public class DefaultSocialNetworkTrackingVerifier : ISocialNetworkTrackingVerifier
    {
    }
}
