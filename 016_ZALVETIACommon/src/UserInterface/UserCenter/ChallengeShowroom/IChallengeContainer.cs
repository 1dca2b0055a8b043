using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.UserCenter.ChallengeShowroom
{
    /// <summary>
    /// A panel of the challenge showroom: the node the showroom places.
    /// </summary>
    public interface IChallengeContainer
    {
        AbstractNode Root { get; }
    }
}
