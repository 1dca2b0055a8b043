/*
 * Shows a landscape transition screen between boards that has a single logo holder.
 * InitializeComponents finds that holder by id. InitializeDynamicAssets then puts the shared popup
 * logo into it. A null asset set is skipped because of the null-conditional call.
 */
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.DynamicAssets;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.Ext;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.BoardTransitionPopup
{
    [DynamicSceneResourceAttribute("{InfinityCommon}/BoardTransitionPopup/scene.object")]
    public class BoardGameTransitionScreen : ZALVETIA.Common.UI.UserInterface.Popups.PopupV3Layout<Evtero.Unit>
    {
        protected ControlNode _logoHolder;
        
        public override OrientationInPortrait OrientationInPortrait
        {
            get { return OrientationInPortrait.Landscape; }
        }
        
        public BoardGameTransitionScreen(ContainerNode node) : base(node)
        {
        }

        
         public void InitializeDynamicAssets(InfinityCommonDynamicAssetsBase assets)
         {
            // The holder is found as a ControlNode but passed on as a ContainerNode, so this cast
            // fails if the scene node is not a ContainerNode.
            assets?.SetSingleChild(assets.PopupLogo, (ContainerNode)_logoHolder);
         }
         
        
        protected override void InitializeComponents()
        {
            _logoHolder = _sceneObject.FindById<ControlNode>("logoHolder");
        
            base.InitializeComponents();
        }
    }
}
