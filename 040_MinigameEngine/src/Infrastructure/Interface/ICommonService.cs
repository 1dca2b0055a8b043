using Evtero;
using Evtero.Scene.V3;

namespace MinigameEngine.Infrastructure.Interface
{
    /// <summary>
    /// Placement helpers for round scenes inside the Evtero game window.
    /// </summary>
    public interface ICommonService
    {
        void CenterSceneFullPosition(AbstractNode roundScene, Evtero.Game game);
        void CenterScene(AbstractNode roundScene, Evtero.Game game);
        int FooterDrawOrder { get; }
        /// <summary>Places a round scene in the slot's coordinates (the older engine's rounds, after centring).</summary>
        void FixSlotCoordinateSystemPosition(AbstractNode roundScene);
    }
}
