/*
 * Runs a video slot's free-spins feature. When a scatter triggers free spins, a popup scene loads
 * off the game thread and is shown above the slot, and the player picks one of three items. The
 * pick is sent to the server, whose response holds the free-spin count and multiplier for every
 * item; after the reveal animations, a safe-open animation hands control to the base free-spin
 * loop. While spins run, the popup's info panel shows balance, total win and per-spin win through
 * a multiplier animation, and base win and point updates are held back. When free spins end, a
 * result view appears and its back button closes the popup, restoring draw order, lines and
 * controls.
 */
#region using

using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Content;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.VideoSlot;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Evtero;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Ext.Utils;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Scene.V2.Widgets;
using Evtero.Tools;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.DeviceInfo;
using Slots.Common.Helpers;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.Screen;
using Fsm = Evtero.Fsm;

#endregion

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
    public class VideoSlot18 : VideoSlotPlugin
    {
        #region bean

        /// <summary>
        /// Descriptor that also reports free spins while a scatter choice is still pending, so
        /// free-spin mode is entered before any spin has been granted.
        /// </summary>
        private class FreeSpinsArgs18 : FreeSpinsDescr
        {
            /// <summary>
            /// Set from spinResult.scatter in GetFreeSpinsDescr and set to true again in
            /// OnFreeSpinsFinished; OnFreeSpinsStarted reads false as resuming free spins that were
            /// already chosen.
            /// </summary>
            public bool choosing;

            public override bool HasFreeSpins()
            {
                return choosing || base.HasFreeSpins();
            }
        }

        #endregion

        #region field
        /// <summary>
        /// Number of selectable items, found in the scene as "item_0" to "item_2".
        /// </summary>
        private const int FREESPINS_ITEMS_COUNT = 3;

        /// <summary>
        /// Set when the popup is requested and cleared once the intro ends; while set, OnFreeSpin
        /// and UpdateFreeSpinText do nothing, so the base can't spin or update text under the
        /// popup.
        /// </summary>
        private bool m_awaitingFreeSpinsIntro;
        /// <summary>
        /// Makes only the first selection per session send a request; it is rearmed in
        /// OnFreeSpinsFinished.
        /// </summary>
        private bool m_madeFreeSpinsSelection;
        /// <summary>
        /// True only from the end of AddFreeSpinsScene until RemoveFreeSpinsScene; delayed
        /// callbacks check it so they don't use scene fields after those have been nulled.
        /// </summary>
        private bool m_isFreeSpinsSceneValid;
        /// <summary>
        /// Contest object's draw order saved before it is raised above the popup, restored in
        /// RemoveFreeSpinsScene.
        /// </summary>
        private int m_contestsDrawOrder;

        /// <summary>
        /// Owns the popup's loaded content; non-null means a popup is loaded and must be disposed
        /// on removal or in Destroy.
        /// </summary>
        private IContentManager m_freeSpinsContentManager;
        private SceneObject m_freeSpinsScene;
        /// <summary>
        /// State machine of the "safe_states" object; its states safe_down, safe_open,
        /// safe_open_static, safe_close and safe_up drive the popup intro and outro.
        /// </summary>
        private Fsm.BaseState m_freeSpinsStateMachine;

        private SceneObject m_freeSpinsInfoPanel;
        private BitmapTextSceneObject m_freeSpinsBalance;
        private BitmapTextSceneObject m_freeSpinsTotalWinText;
        private BitmapTextSceneObject m_freeSpinsWin;

        /// <summary>
        /// State machine of the "field" object and its "anim" state, whose completed enter action
        /// triggers the win and balance refresh.
        /// </summary>
        private Fsm.BaseState m_freeSpinsMultiplierStMachine;
        private Fsm.AbstractState m_freeSpinsMultiplierState;
        /// <summary>
        /// Active state id captured in Unload and re-sent in Start, so the popup resumes in that
        /// state.
        /// </summary>
        private string m_lastFreeSpinsStateId;

        #endregion

        #region ctor

        public VideoSlot18(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession,
                          IDispatcher dispatcher, IUiControlFactory uiFactory)
            : base(game, 18, gameService, userSettings, gameSession, dispatcher, uiFactory, false)
        {
            // The casts in OnFreeSpinsStarted and OnFreeSpinsFinished rely on this field holding a
            // FreeSpinsArgs18.
            m_freeSpinsDescrReusable = new FreeSpinsArgs18();
        }

        #endregion

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            // The footer starts outside free-spin mode.
            m_footer.SetFreeSpinMode(false);
        }

        protected override void FixSlotPositionForIpad(ZALVETIA.Machines.VideoSlot.VideoSlot.Slot slot)
        {
            // Shifts the slot scene 3 units along Y, only when the slot has a scene.
            if (slot.Scene != null)
                slot.Scene.TransformModel.Position =
                    new Vector2D(slot.Scene.TransformModel.Position.X,
                                 slot.Scene.TransformModel.Position.Y + 3);
        }

        protected override FreeSpinsDescr GetFreeSpinsDescr(SpinResult spinResult)
        {
            // The cast requires the base to hand back a FreeSpinsArgs18.
            var descr = (FreeSpinsArgs18) base.GetFreeSpinsDescr(spinResult);
            // A scatter on this spin means the player still has to choose, so HasFreeSpins is true
            // even if the base descriptor reports none.
            descr.choosing = spinResult.scatter;
            return descr;
        }

        protected override void OnFreeSpinsStarted()
        {
            // With choosing false, free spins started without a fresh scatter, so the popup skips
            // selection and opens straight into the spin view. The popup is requested before
            // base.OnFreeSpinsStarted, so m_awaitingFreeSpinsIntro is already set by then.
            var recovering = !((FreeSpinsArgs18) m_freeSpinsDescrReusable).choosing;
            ShowFreespinsSelectionScreen(recovering);
            base.OnFreeSpinsStarted();
        }

        private void ShowFreespinsSelectionScreen(bool recovering)
        {
            // Any earlier popup is torn down first, so only one content manager and scene are
            // held.
            if (m_freeSpinsContentManager != null)
                RemoveFreeSpinsScene();

            // Set before the asynchronous load, so spins stay blocked for the whole loading time.
            m_awaitingFreeSpinsIntro = true;

            // Built on the calling thread; ownership passes to m_freeSpinsContentManager only if
            // the load isn't cancelled.
            var freeSpinsContentManager = CompositeContentManager.Build(m_game, m_contentManager, this.GetPackageName(), true);
            // Loading and building the scene run on a thread-pool task; the continuation goes back
            // to the game thread through the dispatcher before the scene graph is touched.
            Task.Run(() =>
            {
                var sceneBuilder = new SceneBuilder(m_game, freeSpinsContentManager);
                var resource = freeSpinsContentManager.Load<Evtero.Resource.Scene.V2.SceneResource>(
                    "slot/popups/freespins/scene.object");
                return sceneBuilder.BuildSceneObject<SceneObject>("root", resource);
            }).ContinueWith(t => _dispatcher.ToGameThreadAsync(() =>
            {
                var scene = t.Result;
                // If the plugin's token was cancelled during the load, the new scene and its
                // content are disposed instead of shown.
                if (!CancellationToken.IsCancellationRequested)
                {
                    m_freeSpinsContentManager = freeSpinsContentManager;
                    AddFreeSpinsScene(scene, recovering);
                }
                else
                {
                    freeSpinsContentManager.Dispose();
                    scene.Dispose();
                }
            }));
        }

        protected override void OnFreeSpin()
        {
            // Ignored while the intro is pending; ProceedToFreeSpins calls base.OnFreeSpin itself
            // once the intro is done.
            if (!m_awaitingFreeSpinsIntro)
                base.OnFreeSpin();
        }

        private void AddFreeSpinsScene(SceneObject freeSpinsScene, bool recovering)
        {
            // The plugin may have been disposed while the scene was loading.
            if (IsDisposed)
                return;

            m_freeSpinsScene = freeSpinsScene;
            // Scene objects are looked up once and cached here; RemoveFreeSpinsScene clears them.
            m_freeSpinsStateMachine = freeSpinsScene.FindById<SceneObject>("safe_states").StateMachine;
            m_freeSpinsInfoPanel = freeSpinsScene.FindById<SceneObject>("slot_area");
            m_freeSpinsBalance = m_freeSpinsInfoPanel.FindById<BitmapTextSceneObject>("balance_text");
            m_freeSpinsTotalWinText = m_freeSpinsInfoPanel.FindById<BitmapTextSceneObject>("totalwin_text");
            m_freeSpinsWin = m_freeSpinsInfoPanel.FindById<BitmapTextSceneObject>("win_text");

            m_freeSpinsMultiplierStMachine = m_freeSpinsInfoPanel.FindById<SceneObject>("field").StateMachine;
            m_freeSpinsMultiplierState = m_freeSpinsMultiplierStMachine.FindStateById<Fsm.AbstractState>("anim");

            Utils.CenterScene(freeSpinsScene, m_game);
            Utils.FixSlotCoordinateSystemPosition(freeSpinsScene);
            // After centering, Y is set to (coordinate height − scene height) × 0.5 + top; for
            // example a height of 768, scene height 600 and top 0 give 84.
            freeSpinsScene.TransformModel.Position = new Vector2D(freeSpinsScene.TransformModel.Position.X,
                                                                  (Utils.CoordinateSystem.Height -
                                                                   freeSpinsScene.Size.Height) * 0.5f +
                                                                  Utils.CoordinateSystem.Top);
            Scene.AddChild(freeSpinsScene);

            // Contest is drawn one level above the popup so it stays visible.
            var contest = ContestSceneObject;
            m_contestsDrawOrder = contest.DrawOrder;
            contest.DrawOrder = freeSpinsScene.DrawOrder + 1;

            SetFreespinsBalance();
            // The per-spin win starts at "0".
            m_freeSpinsWin.TextRenderer.Text = "0";
            SetFreepinsTotalWinText();

            // Recovery opens the safe at once; otherwise the item buttons are armed and a start
            // sound plays when the safe_down state's enter action completes.
            if (recovering)
                ProceedToFreeSpins(true);
            else
            {
                SubscribeForSelectionBtns(freeSpinsScene);

                var enterState = m_freeSpinsStateMachine.Root.FindStateById<Fsm.AbstractState>("safe_down");
                EventUtils.SubscribeFireOnceEvent(
                    a => enterState.EnterAction.Done += a,
                    a => enterState.EnterAction.Done -= a,
                    () =>
                    {
                        if (IsDisposed)
                            return;

                        m_soundManager.PlaySound("free_spin_start", false);
                    });
            }


            // Set last, after every field is assigned, so callbacks that check it find a complete
            // scene.
            m_isFreeSpinsSceneValid = true;
        }

        private void SubscribeForSelectionBtns(SceneObject freeSpinsScene)
        {
            // Parallel arrays of buttons and handlers let any click detach all three handlers, so
            // only the first touched item counts.
            var btnArray = new Action<SceneObject, AbstractTouchEvent>[FREESPINS_ITEMS_COUNT];
            var btns = new SceneObject[3];
            for (var i = 0; i < FREESPINS_ITEMS_COUNT; i++)
            {
                SceneObject btn = freeSpinsScene.FindById<SceneObject>("item_" + i);
                // Copy of the loop index, so each closure keeps its own item number (0, 1, 2)
                // rather than the shared loop variable.
                int item = i;
                Action<SceneObject, AbstractTouchEvent> btnClickDelegate = (a, b) =>
                {
                    for (var ci = 0; ci < FREESPINS_ITEMS_COUNT; ci++)
                        btns[ci].TouchEvent -= btnArray[ci];

                    m_soundManager.PlaySound("free_spin_click", false);
                    OnFreeSpinsItemSelected(item);
                };

                btns[i] = btn;
                btnArray[i] = btnClickDelegate;
                btn.TouchEvent += btnClickDelegate;
            }
        }

        private void RemoveFreeSpinsScene()
        {
            // Flags are cleared first, so pending callbacks that check them stop before the fields
            // become null.
            m_awaitingFreeSpinsIntro = false;
            m_isFreeSpinsSceneValid = false;

            // Content is disposed even when the plugin is already disposed; the scene-graph work
            // below is skipped in that case.
            if (m_freeSpinsContentManager != null)
            {
                m_freeSpinsContentManager.Dispose();
                m_freeSpinsContentManager = null;
            }

            if (IsDisposed)
                return;

            // Popup is removed with unloading, and the contest returns to its saved draw order.
            m_scene.RemoveChild(m_freeSpinsScene, ComponentRemoveMode.Unload);
            ContestSceneObject.DrawOrder = m_contestsDrawOrder;

            m_freeSpinsScene = null;
            m_freeSpinsStateMachine = null;
            m_freeSpinsInfoPanel = null;
            m_freeSpinsBalance = null;
            m_freeSpinsTotalWinText = null;
            m_freeSpinsWin = null;
            m_freeSpinsMultiplierStMachine = null;
            m_freeSpinsMultiplierState = null;
            // Called after the fields are cleared; the override returns early if disposed.
            OnFreeSpinsPopupClosed();
        }

        /// <summary>
        /// Started from the touch handler without being awaited; a cancellation ends it silently.
        /// </summary>
        private async void OnFreeSpinsItemSelected(int item)
        {
            if (m_madeFreeSpinsSelection)
                return;

            m_madeFreeSpinsSelection = true;

            Log.Debug("CreateScatterRequest: " + item);
            var fc = GameFeatureManager;
            try
            {
                // The bonus request is repeated while it fails, until it succeeds or
                // CancellationToken is cancelled; the chosen item index is sent as the bonus
                // argument.
                var scatterResp = await _requestFacade.CallAndRepeatWhileFails(() =>
                    _gameService.BonusAsync<ScatterMiniGameMessage>(item, m_subGameId,
                        Slots.Common.Plugin.Model.BonusAction.Bonus, ApiRequest.Cheat.FALSE), CancellationToken);

                OnFreeSpinsSelectionResult(item, scatterResp);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Reveals every item's spins and multiplier, then chains animations: "win" on the chosen
        /// item, "dim" on the others 1200 ms after that ends, and ProceedToFreeSpins(false) 2000 ms
        /// after the first dim ends. fatures is indexed 0 to 2, so it must hold one entry per item.
        /// </summary>
        private void OnFreeSpinsSelectionResult(int selection, ScatterMiniGameMessage scatterResp)
        {
            SceneObject freeSpinsScene = m_freeSpinsScene;
            var btns = new SceneObject[3];
            var features = scatterResp.fatures;
            for (int i = 0; i < FREESPINS_ITEMS_COUNT; i++)
            {
                SceneObject btn = freeSpinsScene.FindById<SceneObject>("item_" + i);
                var freespins = btn.FindById<BitmapTextSceneObject>("freespins");
                var multiplier = btn.FindById<BitmapTextSceneObject>("multiplier");

                // For example a multiplier of 3 and 10 free spins show "X3" and "10".
                var mul = "X" + features[i].freeSpinsMultiplier;
                int fp = features[i].freeSpins;
                freespins.TextRenderer.Text = fp + "";
                multiplier.TextRenderer.Text = mul;

                btns[i] = btn;

                if (i == selection)
                {
                    // Integer addition happens before the string append, so 10 chosen spins plus 2
                    // in m_spinResult show "12".
                    m_footer.SetFreeSpinsCounter(fp + m_spinResult.freeSpins + "");
                    SetFreespinsInfoPanelMultiplier(mul);
                }
            }

            SetFreespinsSelection(selection);

            SceneObject selBtn = btns[selection];
            var selState = selBtn.StateMachine.FindStateById<Fsm.AbstractState>("win");
            // The handler is subscribed before "win" is sent at the end, so the state's completion
            // can't be missed.
            EventUtils.SubscribeFireOnceEvent(
                a => selState.EnterAction.Done += a,
                a => selState.EnterAction.Done -= a,
                () =>
                {
                    Utils.BuildDelayedAction(() =>
                    {
                        // Only the first non-selected button gets the dim-done handler, so
                        // ProceedToFreeSpins runs once even though two buttons dim.
                        bool dimSent = false;
                        for (int i = 0; i < FREESPINS_ITEMS_COUNT; i++)
                        {
                            if (i == selection)
                                continue;

                            SceneObject btn = btns[i];

                            if (!dimSent)
                            {
                                var dimState = btn.StateMachine.FindStateById<Fsm.AbstractState>("dim");
                                EventUtils.SubscribeFireOnceEvent(
                                    a => dimState.EnterAction.Done += a,
                                    a => dimState.EnterAction.Done -= a,
                                    () =>
                                    {
                                        Utils.BuildDelayedAction(() =>
                                            {
                                                ProceedToFreeSpins(false);
                                            }, 2000, m_game.Platform.GameThreadEnvironment.SynchronizationContext,
                                            this);
                                    }
                                );

                                dimSent = true;
                            }
                            btn.StateMachine.SendEvent(new ParamEvent<string>("dim"));
                        }
                    }, 1200, m_game.Platform.GameThreadEnvironment.SynchronizationContext, this);
                });

            selBtn.StateMachine.SendEvent(new ParamEvent<string>("win"));
        }

        /// <summary>
        /// Recovery restores the earlier choice and multiplier from m_spinResult and jumps the safe
        /// to its static open state, starting spins at once; a fresh choice plays safe_open and
        /// starts spins when that ends.
        /// </summary>
        private void ProceedToFreeSpins(bool recovering)
        {
            if (IsDisposed)
                return;
            if (recovering)
            {
                SetFreespinsSelection(m_spinResult.lastScatterChoose);
                FixFreespinsMultiplier(m_spinResult);
                SetFreespinsInfoPanelMultiplier("X" + m_spinResult.freeSpinsMultiplier);
                m_freeSpinsStateMachine.SendEvent(new ParamEvent<string>("safe_open_static"));
                // Cleared here so later OnFreeSpin and UpdateFreeSpinText calls reach the base.
                m_awaitingFreeSpinsIntro = false;
                base.OnFreeSpin();
            }
            else
            {
                var state = m_freeSpinsStateMachine.Root.FindStateById<Fsm.AbstractState>("safe_open");
                EventUtils.SubscribeFireOnceEvent(
                    a => state.EnterAction.Done += a,
                    a => state.EnterAction.Done -= a,
                    () =>
                    {
                        base.OnFreeSpin();
                        m_awaitingFreeSpinsIntro = false;
                    });

                m_freeSpinsStateMachine.SendEvent(new ParamEvent<string>("safe_open"));
            }
        }

        public override void Start()
        {
            base.Start();

            // State captured by Unload is replayed once and then cleared, so later starts don't
            // repeat it.
            if (m_lastFreeSpinsStateId != null && m_freeSpinsStateMachine != null)
            {
                m_freeSpinsStateMachine.SendEvent(new ParamEvent<string>(m_lastFreeSpinsStateId));
                m_lastFreeSpinsStateId = null;
            }
        }

        public override void Unload()
        {
            // Only the first active state's id is kept.
            if (m_freeSpinsStateMachine != null && m_freeSpinsStateMachine.GetActiveStates() != null &&
                m_freeSpinsStateMachine.GetActiveStates().Count > 0)
                m_lastFreeSpinsStateId = m_freeSpinsStateMachine.GetActiveStates()[0].Id;

            base.Unload();
        }

        protected override void UpdateFreeSpinText(FreeSpinsDescr descr)
        {
            // Free-spin text stays untouched during the intro.
            if (!m_awaitingFreeSpinsIntro)
                base.UpdateFreeSpinText(descr);
        }

        private void SetFreespinsSelection(int selection)
        {
            // Both character views switch to "item_N"; for example selection 2 sends "item_2".
            m_freeSpinsInfoPanel.FindById<SceneObject>("characters").StateMachine.SendEvent(
                new ParamEvent<string>("item_" + selection));
            m_freeSpinsScene.FindById<SceneObject>("characters_final").StateMachine.SendEvent(
                new ParamEvent<string>("item_" + selection));
        }

        /// <summary>
        /// During free spins with a valid popup, each lines animation plays the multiplier "anim".
        /// When that ends, the win field resets to "0", points are fired with the spin win, balance
        /// and total refresh, and the animation returns to "default". Separately, the win field
        /// shows the full winAmount 1400 ms in.
        /// </summary>
        protected override void OnLinesAnimationsStarted()
        {
            base.OnLinesAnimationsStarted();
            if (AreFreeSpinsRunning() && m_isFreeSpinsSceneValid)
            {
                EventUtils.SubscribeFireOnceEvent(
                    a => m_freeSpinsMultiplierState.EnterAction.Done += a,
                    a => m_freeSpinsMultiplierState.EnterAction.Done -= a,
                    () =>
                    {
                        if (IsDisposed || !m_isFreeSpinsSceneValid)
                            return;

                        SetFreespinsWin("0");
                        // Calls the base directly, because this class's override drops the call
                        // while free spins run.
                        base.FirePointsChanged((int)m_spinResult.winAmount);

                        SetFreespinsBalance();
                        SetFreepinsTotalWinText();
                        m_freeSpinsMultiplierStMachine.SendEvent(
                            new ParamEvent<string>("default"));
                    });

                m_freeSpinsMultiplierStMachine.SendEvent(new ParamEvent<string>("anim"));

                Utils.BuildDelayedAction(() =>
                {
                    if (!m_isFreeSpinsSceneValid)
                        return;

                    SetFreespinsWin(StringFormater.StringSeparatedByCommaFromNumber(m_spinResult.winAmount));
                }, 1400, m_game.Platform.GameThreadEnvironment.SynchronizationContext, this);
            }
        }

        protected override void OnFreeSpinsFinished()
        {
            ((FreeSpinsArgs18) m_freeSpinsDescrReusable).choosing = true;
            m_madeFreeSpinsSelection = false;

            // Without a valid popup, only lines and controls are re-enabled.
            if (!m_isFreeSpinsSceneValid)
            {
                if (IsDisposed)
                    return;

                m_slot.ActivateLinesAction(true);
                EnableContrlsAfterClosePopup();
                return;
            }

            m_freeSpinsStateMachine.SendEvent(new ParamEvent<string>("safe_close"));

            StopSoundManager();
            m_soundManager.PlaySound("free_spins_result_bg", false);

            if (m_slot != null)
                m_slot.ActivateLinesAction(false);

            // hasWin chooses the "win" or "lose" result state and which text ids are filled below.
            long winAmount = GetFreeSpinsWinAmount();
            bool hasWin = winAmount > 0;

            SceneObject result = m_scene.FindById<SceneObject>("result");
            result.StateMachine.SendEvent(new ParamEvent<string>(hasWin ? "win" : "lose"));
            m_scene.FindById<AbstractButton>("checkbox_button").Hidden = true;


            BitmapTextSceneObject totalWin = result.FindById<BitmapTextSceneObject>(hasWin
                ? "totalwin_text_popup"
                : "freespinsLose_text_popup");
            totalWin.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(winAmount);
            Utils.FixTextScale(totalWin);

            BitmapTextSceneObject winFreeSpins = result.FindById<BitmapTextSceneObject>(hasWin
                ? "freespinsWin_text_popup"
                : "freespinsLose_text_popup");
            winFreeSpins.TextRenderer.Text = m_spinResult.totalFreeSpins + "";
            Utils.FixTextScale(winFreeSpins);

            FixFreespinsMultiplier(m_spinResult);
            // The multiplier is forced to at least 1 before display, so 0 shows "1!".
            m_scene.FindById<BitmapTextSceneObject>("all_wins").TextRenderer.Text = m_spinResult.freeSpinsMultiplier + "!";

            // The back button closes through safe_up: when that state's enter ends, the closed
            // event carries the session win, the scene is removed and, if not disposed, lines and
            // controls come back.
            SceneObject backBtn = m_freeSpinsScene.FindById<SceneObject>("backtogame_button");
            EventUtils.SubscribeFireOnceEvent<SceneObject, AbstractTouchEvent>(
                (a) => backBtn.TouchEvent += a,
                (a) => backBtn.TouchEvent -= a,
                () =>
                {
                    var state = m_freeSpinsStateMachine.Root.FindStateById<Fsm.AbstractState>("safe_up");
                    EventUtils.SubscribeFireOnceEvent(
                        a => state.EnterAction.Done += a,
                        a => state.EnterAction.Done -= a,
                        () =>
                        {
                            FireFreeSpinsPopupClosed(new FreeSpinsEventArgs(m_subGameId, winAmount,
                                                                            m_currentRateStatus));
                            RemoveFreeSpinsScene();

                            if (!IsDisposed)
                            {
                                m_slot.ActivateLinesAction(true);
                                EnableContrlsAfterClosePopup();
                            }
                        });
                    m_freeSpinsStateMachine.SendEvent(new ParamEvent<string>("safe_up"));
                });
        }

        public override bool OnNavigateBack()
        {
            // Back navigation closes the popup only when it exists and free spins are no longer
            // running, and reports it as handled; otherwise the base decides.
            if (!IsDisposed && m_freeSpinsScene != null && !AreFreeSpinsRunning())
            {
                RemoveFreeSpinsScene();
                m_slot.ActivateLinesAction(true);
                EnableContrlsAfterClosePopup();
                return true;
            }

            return base.OnNavigateBack();
        }

        protected override void OnFreeSpinsPopupClosed()
        {
            if (IsDisposed)
                return;
            base.OnFreeSpinsPopupClosed();
        }

        protected override void FirePointsChanged(long totalWin)
        {
            // Dropped during free spins; OnLinesAnimationsStarted calls the base directly once the
            // multiplier animation ends.
            if (!AreFreeSpinsRunning())
                base.FirePointsChanged(totalWin);
        }

        private void SetFreespinsBalance()
        {
            long coins = _gameSession.CurrentCoins;
            m_freeSpinsBalance.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(coins);
            Utils.FixTextScale(m_freeSpinsBalance);
        }

        private void SetFreespinsInfoPanelMultiplier(string multiplier)
        {
            m_freeSpinsInfoPanel.FindById<BitmapTextSceneObject>("multiplier_text").TextRenderer.Text = multiplier;
        }

        private void SetFreepinsTotalWinText()
        {
            // Shows m_spinResult.freeSpinsAmount with comma grouping.
            m_freeSpinsTotalWinText.TextRenderer.Text =
                StringFormater.StringSeparatedByCommaFromNumber(m_spinResult.freeSpinsAmount);
            Utils.FixTextScale(m_freeSpinsTotalWinText);
        }

        protected override void OnSlotStopped()
        {
            base.OnSlotStopped();
            // After the reels stop during free spins, the win field first shows the win divided by
            // the multiplier, rounded: 300 at X3 shows "100", and the delayed action in
            // OnLinesAnimationsStarted later shows the full 300. Controls are then disabled.
            if (AreFreeSpinsRunning() && m_isFreeSpinsSceneValid)
            {
                FixFreespinsMultiplier(m_spinResult);
                if (Math.Abs(m_spinResult.freeSpinsMultiplier) > 0)
                    SetFreespinsWin(
                        StringFormater.StringSeparatedByCommaFromNumber(
                            Math.Round((double)m_spinResult.winAmount/m_spinResult.freeSpinsMultiplier)));
                else
                    SetFreespinsWin(StringFormater.StringSeparatedByCommaFromNumber(m_spinResult.winAmount));
                EnableControls(false);
            }
        }

        private void SetFreespinsWin(string win)
        {
            m_freeSpinsWin.TextRenderer.Text = win;
            Utils.FixTextScale(m_freeSpinsWin);
        }

        protected override void OnUpdate(GameTime time)
        {
            base.OnUpdate(time);
            // The footer's stop button is hidden on every update while free spins run with the
            // popup shown.
            if (AreFreeSpinsRunning() && m_isFreeSpinsSceneValid)
                m_footer.ShowStop(false, false);
        }

        /// <summary>
        /// Multipliers of 0 or below become 1, so the division and "X" texts never use 0; a null
        /// result is ignored.
        /// </summary>
        private void FixFreespinsMultiplier(SpinResult res)
        {
            if (res == null) return;

            if (res.freeSpinsMultiplier <= 0)
                res.freeSpinsMultiplier = 1;
        }

        public override void Destroy()
        {
            base.Destroy();

            // Popup content still loaded at destroy time is disposed after the base cleanup.
            if (m_freeSpinsContentManager != null)
            {
                m_freeSpinsContentManager.Dispose();
                m_freeSpinsContentManager = null;
            }
        }
    }
}
