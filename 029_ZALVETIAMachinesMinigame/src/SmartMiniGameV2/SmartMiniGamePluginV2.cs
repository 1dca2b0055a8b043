using System;
using ZALVETIA.Machines.Minigame.MiniGame;
using ZALVETIA.Machines.Sound;
using ReelsEngine.V2ToV3Migration;
using Evtero;
using Evtero.Scene;
using Evtero.Scene.V2;
using Evtero.V1;
using Evtero.Components;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using ZALVETIA.Machines.Minigame.MiniGame;
using ZALVETIA.Machines.Shared;
using Evtero.Content;
using System.Diagnostics;
#if EvteroRenderProject
using DrawType = Evtero.Render.DrawEventType;
using RenderState = Evtero.Render.RenderState;
using PixelFormat = Evtero.Render.PixelFormat;
#else
#endif

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public abstract class SmartMiniGamePluginV2 : SmartMiniGamePlugin
    {
        private FinishResult m_result;
        protected bool m_needsSceneReposition = true;

        protected SmartMiniGamePluginV2(
            int gameId,
            int subGameId,
            IGameService gameService,
            MinigameStartParams startParams,
            IDispatcher dispatcher,
            SlotsGame game,
            IContentManager commonContentManager)
            : base(gameId, subGameId, gameService, startParams, dispatcher, game, commonContentManager) { }
        protected virtual bool NeedCenterStartScreen => true;
        protected virtual bool NeedCenterRound => true;
        protected virtual void RoundItemSelected(
           object sender,
           RoundItemSelectedEventArgs e)
        {
            OnItemSelected(e.SelectedIndex);
        }

        public override void Create()
        {
            InitializeConfig(_game);
            _loadingScreen.Advance(30);
            if (_startParams.IsRestored)
            {
                HandleRestore(_bonusStartGameMessage);
            }
            Log.Debug($"MiniGame.Create: gameId={_gameId}, subGameId={_subGameId}" + (_startParams.IsRestored ? ", is restored" : ""));
            _loadingScreen.Advance(50);
            _rootScene = new SceneObject(_game);
            Utils.AddIpadScale(_rootScene.TransformModel);
            AddFooterBorder();
            _soundManager = BaseSoundManager.Manager(_game, StateType.StateGame, new PackageInfo(GetGameCommonPacakgeName() + ".zip", "bonus"));
            Utils.AddColorModulateEffect(_rootScene, _game);
            Scene.GetRenderStates().BlendState = _game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;
            UpdateTotalWinText();
            _mainScene = _rootScene;
            m_response = _bonusStartGameMessage;
            _game.FramePulse.FramePulsate += OnBeforeUpdateFrame;
        }

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            m_currentRound.StartSelectedAnimation(localSelection, response, m_isMinigameFinished);
        }
        protected virtual void GoToRound(BonusLevelResponse response, int localSelection) { }

        protected void CurrentRoundOnCloseRequest(
            object sender,
            CloseRequestEventArgs closeRequestEventArgs)
        {
            FireCloseRequest(closeRequestEventArgs);
            _popupOpened = PopupOpened.Closed;
        }

        public override void Start()
        {
            if (m_currentRound != null && m_currentRound.IsNeedBgMusicNotStart)
            {
                if (m_isMinigameRestored)
                {
                    base.Start();
                }
            }
            else
            {
                base.Start();
            }
        }

        override protected void Finish(FinishResult result, double delay = 2000)
        {
            Finish(result, null, delay);
        }

        protected virtual void Finish(FinishResult result, int? finishStateIndex, double delay = 2000)
        {
            EnableControls(false);
            if (result != null)
            {
                m_result = result;
                _totalWin2 = result.totalWin;
                OnGameFinished(result.totalWin);
                m_currentRound.PopupRound.CloseRequestPopup += CurrentRoundOnCloseRequest;
                m_currentRound.PopupRound.OnPlayFinishSound += PopupRoundOnOnPlayFinishSound;
                BuildDelayedAction(new DelayedAction(() =>
                {
                    if (IsDisposed)
                    {
                        return;
                    }
                    ResultingWin = result.totalWin;
                    m_currentRound.PopupRound.ShowFinishScreen(result, finishStateIndex);
                       
                    _popupOpened = PopupOpened.Finish;
                }), delay);
                
            }
            else
            {
                FireCloseRequest(new CloseRequestEventArgs(null));
            }
        }

        private void PopupRoundOnOnPlayFinishSound(object sender, FinishResult finishResult)
        {
            if (m_currentRound.IsSoundManagerFromRound())
            {
                _soundManager.StopAll();
                _soundManager.Play(finishResult.isWinning ? "bg_music_popup_win" : "bg_music_popup_lose");
            }
            else
            {
                if (SubGameId == 27)
                {
                    PlayFinishSound(finishResult);
                }
                else
                {
                    PlayFinishSound(finishResult);
                }
            }
               
        }

        protected virtual void CurrentRoundOnFinishAnimationCompleted(
           object sender,
           EventArgs e)
        {
            m_currentRound.FinishAnimationCompleted -= CurrentRoundOnFinishAnimationCompleted;
            Finish(new FinishResult(m_response.totalWin, Convert.ToDouble(m_response.totalbet), m_currentRound.IsWon, true), 2000d);
        }

        public override void Destroy()
        {
            if (m_currentRound != null)
            {
                m_currentRound.IsDestroyed = true;
                if (m_currentRound.PopupRound != null)
                {
                    m_currentRound.PopupRound.CloseRequestPopup -= CurrentRoundOnCloseRequest;
                    m_currentRound.PopupRound.OnPlayFinishSound -= PopupRoundOnOnPlayFinishSound;

                }
                m_currentRound.RoundItemSelected -= RoundItemSelected;
                m_currentRound.Dispose();
                m_currentRound = null;
            }
            base.Destroy();
        }
    }
}
