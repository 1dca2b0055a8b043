using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.StPatrickChase
{
    /// <summary>
    /// The St Patrick chase's checkpoint on its progress bar; the factory adds it to the holder
    /// that it is given.
    /// </summary>
    [SceneResource("StPatrickChase/StPatrickChasePopup/progressBarCheckpoint.object")]
    public class StPatrickChaseProgressBarCheckpointUiControl : ChallengeChaseProgressBarCheckpointUiControlBase
    {
        public StPatrickChaseProgressBarCheckpointUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }
    }
}
