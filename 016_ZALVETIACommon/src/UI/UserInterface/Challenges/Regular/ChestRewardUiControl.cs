using System;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using ZALVETIA.Common.UserInterface.LotteryTickets.Models;
using Evtero.Ext;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Regular
{
    /// <summary>
    /// The reward row's chest of album cards: its rarity, its button that opens the chest's tooltip, and the special item's indicator.
    /// </summary>
    [SceneResource("Challenges/ChallengesCenter/Rewards/chestReward.object")]
    public class ChestRewardUiControl : LayoutElementUiControl
    {
        private ControlNode _rarityStates;
        private ButtonNode _chestBtn;

        public event Action ChestBtnClicked;

        /// <summary>
        /// The holder of the chest's benefit icon.
        /// </summary>
        public ContainerNode Chest { get; private set; }

        /// <summary>
        /// Where the chest's tooltip points.
        /// </summary>
        public ContainerNode ChestPlaceholder { get; private set; }

        public ContainerNode SpecialItemIndicator { get; private set; }

        public ContainerNode PegasusIconTooltip { get; private set; }

        /// <summary>
        /// The chest takes the state of its rareness ("rareness2" for 2).
        /// </summary>
        public void SetRarityStates(int rareness)
        {
            _rarityStates.PostStateMachineEvent("rareness" + rareness);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            _chestBtn.Clicked += () => ChestBtnClicked?.Invoke();
        }

        public ChestRewardUiControl(AbstractNode root)
            : base(root)
        {
        }

        protected override void InitializeComponents()
        {
            _rarityStates = _sceneObject.FindById<ControlNode>("RarityStates");
            _chestBtn = _sceneObject.FindById<ButtonNode>("ChestBtn");
            Chest = _sceneObject.FindById<ContainerNode>("Chest");
            ChestPlaceholder = _sceneObject.FindById<ContainerNode>("ChestPlaceholder");
            SpecialItemIndicator = _sceneObject.FindById<ContainerNode>("SpecialItemIndicator");
            PegasusIconTooltip = _sceneObject.FindById<ContainerNode>("PegasusIconTooltip");
        }
    }
}
