using Evtero;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.UserCenter.UserProfile
{
    /// <summary>
    /// One page of the profile's badges: a node of the badges' strip, as wide as the strip's step.
    /// </summary>
    public class BadgesPage : ContainerNode
    {
        public BadgesPage(Game game) : base(game)
        {
        }
    }
}
