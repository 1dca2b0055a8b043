using System;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.API.Model.Collectibles;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Collectibles.DuplicatePage
{
    /// <summary>
    /// One chest of the duplicate page: its button (chestBtn, an invented node id), while enabled, tells the chest's
    /// option and the chest's node when clicked.
    /// </summary>
    public class CollectiblesDuplicatePageChestUiControl : UiControl, ICollectiblesDuplicatePageChestUiControl
    {
        private ChestInfoOption _chestOption;
        private ButtonNode _chestBtn;

        public event Action<ChestInfoOption, ContainerNode> ChestClicked;

        public CollectiblesDuplicatePageChestUiControl(ContainerNode root) : base(root)
        {
        }

        protected override void InitializeComponents()
        {
            _chestBtn = _sceneObject.FindById<ButtonNode>("chestBtn");
            _chestBtn.Clicked += () => ChestClicked?.Invoke(_chestOption, this);
            base.InitializeComponents();
        }

        public void InitializeData(ChestInfoOption chestOption)
        {
            _chestOption = chestOption;
        }

        public void Enable()
        {
            _chestBtn.AcceptTouch = true;
        }

        public void Disable()
        {
            _chestBtn.AcceptTouch = false;
        }
    }
}
