/*
 * Popup for a crafting box inside the machine, built from a scene resource, which finds its nested
 * layout nodes by id and lets a caller put a box icon into the innermost holder.
 */
using ZALVETIA.Common.UI.UserInterface.Popups;
using Slots.Common.Scene.Resources;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;

namespace ZALVETIA.Common.UI.UserInterface.Crafting.Popups
{
    [SceneResource("Crafting/BoxPopup/inMachine.object", SceneAspect.Common)]
    public class CraftingBoxInsideMachinePopup : PopupV3Layout<CraftingBoxCloseAction>
    {
        protected ProjectionBoundsNode _screenBoundsNode1;
        protected LinearLayoutGroupNode _boxPlaceholder;
        protected ContainerNode _boxHolder;
        
        #region Constructor
        public CraftingBoxInsideMachinePopup (ContainerNode node) : base(node)
        {
        }
        #endregion

        #region Setters
        internal void SetBoxReward(AbstractNode boxIcon)
        {
            // _boxHolder is only set in InitializeComponents, so this must run after it.
            _boxHolder.AddChild(boxIcon);
        }
        #endregion
        protected override void InitializeComponents()
        {
            // Each lookup searches inside the node found by the previous step, so the ids must
            // keep this nesting in the scene object.
            _screenBoundsNode1 = _sceneObject.FindById<ProjectionBoundsNode>("screenBoundsNode1");
            _boxPlaceholder = _screenBoundsNode1.FindById<LinearLayoutGroupNode>("boxPlaceholder");
            _boxHolder = _boxPlaceholder.FindById<ContainerNode>("boxHolder");
            base.InitializeComponents();
        }
    }
}
