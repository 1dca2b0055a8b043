using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase
{
    /// <summary>
    /// The indicator of a chase, the challenge that runs over several seasonal missions; the chase
    /// factory makes the screen of the chase that runs now.
    /// </summary>
    public abstract class ChallengeChaseIndicatorScreenBase : ChallengeIndicatorScreenBase
    {
        protected ChallengeChaseIndicatorScreenBase(ContainerNode node) : base(node)
        {
        }
    }
}
