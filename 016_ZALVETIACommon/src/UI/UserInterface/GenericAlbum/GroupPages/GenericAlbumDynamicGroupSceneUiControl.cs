/*
 * Wraps a resident group scene, exposing its content holder and swipe area nodes and passing the
 * background control's left and right button clicks on as previous and next group actions. The
 * background control is attached later through SetGroupBackgroundControl, which must run before
 * UpdateItemsAmount, since that method calls the stored control without a null check. Dispose
 * removes the button handlers only if a background control was attached.
 */
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.GroupPages;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.GenericAlbum.GroupPages
{
    [SceneResource("GenericAlbum/GroupPages/groupScene.object", AsyncStates.Resident)]
    public class GenericAlbumDynamicGroupSceneUiControl : LayoutUiControl, IAlbumGroupSceneUiControl
    {
        private GenericAlbumDynamicGroupPageBackgroundUiControl _groupBackgroundControl;

        protected Evtero.Scene.V3.ControlNode _groupContentHolder;
        protected Evtero.Scene.V3.Widgets.WidgetNode _swipeArea;

        public Evtero.Scene.V3.ContainerNode ContentHolder => _groupContentHolder;

        public Evtero.Scene.V3.Widgets.WidgetNode SwipeArea => _swipeArea;
        /// <summary>
        /// Both actions are invoked with a null-conditional call, so clicks do nothing while they
        /// are unset.
        /// </summary>
        public System.Action NextGroupClicked { get; set; }
        public System.Action PrevGroupClicked { get; set; }

        public GenericAlbumDynamicGroupSceneUiControl(Evtero.Scene.V3.AbstractNode rootNode) : base(rootNode)
        { }

        /// <summary>
        /// Each call adds handlers to the given control's buttons, but Dispose removes them only
        /// from the control stored last.
        /// </summary>
        public void SetGroupBackgroundControl(GenericAlbumDynamicGroupPageBackgroundUiControl backgroundControl)
        {
            _groupBackgroundControl = backgroundControl;

            _groupBackgroundControl.LeftBtn.Clicked += OnPrevGroupClicked;
            _groupBackgroundControl.RightBtn.Clicked += OnNextGroupClicked;
        }

        public void UpdateItemsAmount(string positionState, int itemsAmount, int collectedItemsAmount)
        {
            _groupBackgroundControl.UpdateItemsAmount(positionState, itemsAmount, collectedItemsAmount);
        }

        void OnPrevGroupClicked()
        {
            PrevGroupClicked?.Invoke();
        }

        void OnNextGroupClicked()
        {
            NextGroupClicked?.Invoke();
        }

        protected override void Dispose(bool disposing)
        {
            // When disposing is false, unsubscribing from the buttons is skipped.
            if (disposing && _groupBackgroundControl != null)
            {
                _groupBackgroundControl.LeftBtn.Clicked -= OnPrevGroupClicked;
                _groupBackgroundControl.RightBtn.Clicked -= OnNextGroupClicked;
            }

            base.Dispose(disposing);
        }

        protected override void InitializeComponents()
        {
            // Both nodes are looked up before the base initialization runs, so these fields are
            // already set when it does.
            _groupContentHolder = _sceneObject.FindById<Evtero.Scene.V3.ControlNode>("groupContentHolder");
            _swipeArea = _sceneObject.FindById<Evtero.Scene.V3.Widgets.WidgetNode>("swipeArea");

            base.InitializeComponents();
        }
    }
}
