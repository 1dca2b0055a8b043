/*
 * Shows the Aztec Dig mission-complete popup. InitReward writes the coin amount and switches the
 * coins panel to the chest event mapped to the given chest type id. When the popup opens, the show
 * event is posted to squirrelDialog and awaited, and the popup then closes itself. A cancellation
 * source shared by the open and close handlers stops that automatic close once the popup has
 * already closed. OnInitialize builds the chest map and wires the x button; it relies on the nodes
 * that InitializeComponents found.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;
using ZALVETIA.Common.UserInterface.Popups;
using JetBrains.Annotations;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Utils;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.AztecDigChase
{
    [SceneResource(
        "AztecDig/AwesomePopup/sceneAutumnPopUp.object",
        SceneAspect.HeroProduction)]
    public class AztecDigChaseMissionCompletePopup :
        PopupV3<bool>, IChaseMissionCompletePopup
    {
        /// <summary>
        /// This maps chest type ids to the helper that switches CoinsBalans to that chest. It is
        /// built in OnInitialize, so InitReward before initialization would dereference null.
        /// </summary>
        private Dictionary<int, Action> _chestStates;
        protected ControlNode _squirrelDialog;
        protected RenderStatesNode _header;
        protected ButtonNode _closeBtn;
        protected RenderStatesNode _coins_txt;
        protected ButtonNode _xBtn;
        protected ContainerNode _coins;
        protected ControlNode _coinsBalans;
        protected BitmapTextNode _coinsNumber;
        /// <summary>
        /// This source is created once per popup and never reset, so after the first close the
        /// cancelled token suppresses any further automatic close.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public AztecDigChaseMissionCompletePopup(ContainerNode root) : base(root)
        {
            // Both handlers are attached in the constructor so they are in place before the popup
            // is first opened or closed.
            OnOpened += OnPopupShowed;
            OnClosed += OnPopupClosed;
        }

        public event Action ShowInfoClicked;
        
        /// <summary>
        /// The coins event is always sent first; the chest event follows only for a known id. For
        /// example, chestTypeId 22 sends chest_3, while an unmapped id such as 5 leaves CoinsBalans
        /// in the coins state.
        /// </summary>
        public void InitReward(int missionIndex, double coins, int chestTypeId)
        {
            CoinsBalans_Coins();
            _coinsNumber.TextRenderer.Text = coins.ToCommaSeparatedString();
            if (_chestStates.TryGetValue(chestTypeId, out var showChest))
            {
                showChest();
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            InitStateMaps();
            _xBtn.Clicked += Close;
        }

        /// <summary>
        /// The ids are not consecutive: 3, 4, 22 and 7 map to chest_1 through chest_4 in that
        /// order.
        /// </summary>
        private void InitStateMaps()
        {
            _chestStates = new Dictionary<int, Action>
            {
                [3] = CoinsBalans_Chest1,
                [4] = CoinsBalans_Chest2,
                [22] = CoinsBalans_Chest3,
                [7] = CoinsBalans_Chest4,
            };
        }

        /// <summary>
        /// This is async void because it is an event handler. After the awaited show posting
        /// finishes, the popup closes unless OnPopupClosed already cancelled the token. That check
        /// keeps a popup the user closed during the animation from being closed a second time.
        /// </summary>
        private async void OnPopupShowed()
        {
            try
            {
                await _squirrelDialog.PostStateMachineEventAsync(States.Show, _cts.Token);
                if (!_cts.IsCancellationRequested)
                {
                    Close();
                }
            }
            catch (OperationCanceledException) { }
        }

        private void OnPopupClosed(bool result)
        {
            // Cancelling ends any pending show wait in OnPopupShowed and blocks its automatic
            // Close.
            _cts.Cancel();
        }

        public void SquirrelDialog_Default()
        {
            _squirrelDialog.StateMachine.SendEvent(States.Default);
        }

        public void SquirrelDialog_Show()
        {
            _squirrelDialog.StateMachine.SendEvent(States.Show);
        }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent(States.Up);
        }

        public void CoinsBalans_Coins()
        {
            _coinsBalans.StateMachine.SendEvent(States.Coins);
        }

        public void CoinsBalans_Chest1()
        {
            _coinsBalans.StateMachine.SendEvent(States.Chest1);
        }

        public void CoinsBalans_Chest2()
        {
            _coinsBalans.StateMachine.SendEvent(States.Chest2);
        }

        public void CoinsBalans_Chest3()
        {
            _coinsBalans.StateMachine.SendEvent(States.Chest3);
        }

        public void CoinsBalans_Chest4()
        {
            _coinsBalans.StateMachine.SendEvent(States.Chest4);
        }

        public void XBtn_Up()
        {
            _xBtn.StateMachine.SendEvent(States.Up);
        }

        protected override void InitializeComponents()
        {
            // Every node sits under squirrelDialog. coins_txt holds coins, which holds CoinsBalans
            // and its CoinsNumber text, so each parent lookup must come before its children.
            _squirrelDialog = _sceneObject.FindById<ControlNode>("squirrelDialog");
            _header = _squirrelDialog.FindById<RenderStatesNode>("header");
            _closeBtn = _squirrelDialog.FindById<ButtonNode>("CloseBtn");
            _coins_txt = _squirrelDialog.FindById<RenderStatesNode>("coins_txt");
            _xBtn = _squirrelDialog.FindById<ButtonNode>("xBtn");
            _coins = _coins_txt.FindById<ContainerNode>("coins");
            _coinsBalans = _coins.FindById<ControlNode>("CoinsBalans");
            _coinsNumber = _coinsBalans.FindById<BitmapTextNode>("CoinsNumber");
            base.InitializeComponents();
        }

        public static class States
        {
            public const string Default = "default";
            public const string Show = "show";
            public const string Up = "up";
            public const string Coins = "coins";
            public const string Chest1 = "chest_1";
            public const string Chest2 = "chest_2";
            public const string Chest3 = "chest_3";
            public const string Chest4 = "chest_4";
        }
    }
}
