using System;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Shared.Slot.Footer
{
    /// <summary>
    /// The splash over the footer's win (the slot scene's "footer_splash" control, as 414's trails name it), played
    /// as a win is counted into the footer: its "win" state, waited on to its end.
    /// </summary>
    public class FooterSplashController
    {
        private const string FooterSplashId = "footer_splash";
        private const string WinAnimationName = "win";

        private readonly Lazy<ControlNode> _footerSplash;

        public FooterSplashController(ISlotSceneProvider slotSceneProvider)
        {
            _footerSplash = new Lazy<ControlNode>(() => slotSceneProvider.SlotScene.FindById<ControlNode>(FooterSplashId));
        }

        public AbstractIntervalAction PlayFooterSplashAction() => _footerSplash.Value.PostStateMachineEventAndWait(WinAnimationName);
    }
}
