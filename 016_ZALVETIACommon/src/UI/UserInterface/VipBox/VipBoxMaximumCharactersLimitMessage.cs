/*
 * UI control over a chat blob scene whose only logic stores the "BlobMaxLimited" node during
 * InitializeComponents, before the base initialization runs; subclasses can reach that node
 * through the protected field.
 */
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.VipBox
{
    [SceneResource(rootResourceName: "Chat/VIPBox/sceneVIPBoxChatBlobMaxCharactersExcided.object", aspect: SceneAspect.Full)]
    public class VipBoxMaximumCharactersLimitMessage : UiControl
    {
        #region Fields

        protected ControlNode _blobMaxLimited;

        #endregion

        #region Ctor

        public VipBoxMaximumCharactersLimitMessage(ContainerNode node) : base(node)
        {
        }

        #endregion

        #region UI Control Implementation

        protected override void InitializeComponents()
        {
            _blobMaxLimited = _sceneObject.FindById<ControlNode>("BlobMaxLimited");

            base.InitializeComponents();
        }
        
        #endregion
    }

}
