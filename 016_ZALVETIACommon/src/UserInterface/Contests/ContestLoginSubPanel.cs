/*
 * Wraps a login UI control as a contest sub-panel: the control serves as the container, and its
 * login button is registered with the sound manager when the panel is built.
 */
using ZALVETIA.Common.UserInterface.Contests.Panels;
using Evtero;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;

namespace ZALVETIA.Common.UserInterface.Contests
{
    class ContestLoginSubPanel : ContestSubPanel
    {
        private readonly ContestLoginUiControl _uiControl;

        public override ContainerNode Container { get { return _uiControl; } }

        public ContestLoginSubPanel(ContestLoginUiControl item, SoundManager soundManager) : base(soundManager)
        {
            _uiControl = item;
            SoundManager.Subscribe(_uiControl.LoginButton);
        }

        public override void Dispose()
        {
            // Base disposal runs first. The control's root is then detached from its parent, if it
            // has one, before the control itself is disposed.
            base.Dispose();
            var root = _uiControl.Root;
            var parent = root.Parent;
            parent?.RemoveChild(root);
            _uiControl.Dispose();
        }
    }
}
