/*
 * Specializes the album big-view group popup for one scene object: it fills the group name and
 * description text, supplies the holder node for big views, and picks one of four group
 * backgrounds by id. Backgrounds and the character overlay are switched by sending string events
 * to two separate state machines, backgroundStates and bgStates. OnInitialize builds the
 * id-to-background table that SetupGroupBackground reads, so that method relies on initialization
 * having run.
 */
using System;
using System.Collections.Generic;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.BigView
{
    [DynamicSceneResource("{FourKingdoms}/BigView/bigViewGroup.object")]
    public class FourKingdomsBigViewGroupPopup : BaseAlbumBigViewGroupPopup
    {
        /// <summary>
        /// Event names for the background, character and close button machines; the N prefixes
        /// stand before values that begin with a digit, which a C# identifier cannot start with.
        /// </summary>
        public static class States
        {
            public const string ItemBg = "ItemBg";
            public const string N1StateBg = "1StateBg";
            public const string N2StateBg = "2StateBg";
            public const string N3StateBg = "3StateBg";
            public const string N4StateBg = "4StateBg";
            public const string ShowCharacter = "showCharacter";
            public const string HidenCharacter = "hidenCharacter";
            public const string Up = "up";
        }

        /// <summary>
        /// Maps group ids 1 to 4 to the background method that sends the matching event; filled in
        /// OnInitialize.
        /// </summary>
        private Dictionary<int, Action> _setGroupBackgrounds;

        protected ControlNode _backgroundStates;
        protected ControlNode _bgStates;
        protected ControlNode _groupIconsHolder;
        protected ButtonNode _closeBtn;

        protected MultilineBitmapTextNode _groupDescription;
        protected BitmapTextNode _groupName;

        protected ControlNode _bigViewHolder;

        public FourKingdomsBigViewGroupPopup(ContainerNode node) : base(node)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            _setGroupBackgrounds = new Dictionary<int, Action>
            {
                [1] = BackgroundStates_1StateBg,
                [2] = BackgroundStates_2StateBg,
                [3] = BackgroundStates_3StateBg,
                [4] = BackgroundStates_4StateBg,
            };
        }

        /// <summary>
        /// Hands back bigViewHolder, a ControlNode found under groupIconsHolder, as the container
        /// for big views.
        /// </summary>
        protected override ContainerNode GetBigViewHolder()
        {
            return _bigViewHolder;
        }

        public override void SetGroupName(string name)
        {
            _groupName.TextRenderer.Text = name;
        }

        public override void SetGroupDescription(string description)
        {
            _groupDescription.TextRenderer.Text = description;
        }

        /// <summary>
        /// Id 0 leaves the background unchanged; ids 1 to 4 send 1StateBg to 4StateBg, so for
        /// example id 3 calls BackgroundStates_3StateBg; any other id makes the dictionary indexer
        /// throw KeyNotFoundException.
        /// </summary>
        public override void SetupGroupBackground(int setGroupId)
        {
            if (setGroupId == 0)
            {
                return;
            }
            _setGroupBackgrounds[setGroupId]();
        }

        /// <summary>
        /// Sends hidenCharacter to bgStates only, without touching backgroundStates.
        /// </summary>
        public override void SetHiddenCharacterState()
        {
            BgStates_HidenCharacter();
        }

        /// <summary>
        /// ItemBg is not in the id table, so SetupGroupBackground never selects it; it can only be
        /// sent by calling this method directly.
        /// </summary>
        public void BackgroundStates_ItemBg()
        {
            _backgroundStates.StateMachine.SendEvent(States.ItemBg);
        }

        public void BackgroundStates_1StateBg()
        {
            _backgroundStates.StateMachine.SendEvent(States.N1StateBg);
        }

        public void BackgroundStates_2StateBg()
        {
            _backgroundStates.StateMachine.SendEvent(States.N2StateBg);
        }

        public void BackgroundStates_3StateBg()
        {
            _backgroundStates.StateMachine.SendEvent(States.N3StateBg);
        }

        public void BackgroundStates_4StateBg()
        {
            _backgroundStates.StateMachine.SendEvent(States.N4StateBg);
        }

        public void BgStates_ShowCharacter()
        {
            _bgStates.StateMachine.SendEvent(States.ShowCharacter);
        }

        public void BgStates_HidenCharacter()
        {
            _bgStates.StateMachine.SendEvent(States.HidenCharacter);
        }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent(States.Up);
        }

        protected override void InitializeComponents()
        {
            // The close button id is capitalised as CloseBtn; the name and description text are
            // searched under bgStates and the holder under groupIconsHolder, so those parents are
            // resolved first.
            _backgroundStates = _sceneObject.FindById<ControlNode>("backgroundStates");
            _bgStates = _sceneObject.FindById<ControlNode>("bgStates");
            _groupIconsHolder = _sceneObject.FindById<ControlNode>("groupIconsHolder");
            _closeBtn = _sceneObject.FindById<ButtonNode>("CloseBtn");

            _groupDescription = _bgStates.FindById<MultilineBitmapTextNode>("groupDescription");
            _groupName = _bgStates.FindById<BitmapTextNode>("groupName");

            _bigViewHolder = _groupIconsHolder.FindById<ControlNode>("bigViewHolder");

            base.InitializeComponents();
        }
    }
}
