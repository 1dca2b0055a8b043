/*
 * Hosts minigame 27. An intro lobby round is followed by rounds 1 and 2 as FishRound and round 3
 * as LastFishRound. When the lobby or a round finishes, GoToRoundAsync waits 250 ms on a pool
 * task, then advances _currRound, builds the next round, disposes the old one and attaches the new
 * one. _currRound and m_currentRound are shared between event handlers and that task. A
 * cancellation source lets a newer switch or Dispose stop a pending one. Create picks the starting
 * round from the restored bonus level.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Minigame.MiniGame;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Shared;
using ContentSystem;
using Evtero.Content;
using Evtero.Scene.V2;
using Evtero.Xml;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using System.Linq;

namespace ZALVETIA.Machines.Minigame.MiniGame27
{
    public class MiniGame27 : SmartMiniGamePluginV2
    {
        public MiniGame27(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher,
                                    SlotsGame game, IContentManager commonContentManager)
            : base(1, 27, gameService, startParams, dispatcher, game, commonContentManager)
        {
        }

        public override void CreateLoadingScreen()
        {
            // The loading screen takes its content from the "game27" provider.
            var clientContentProvider = Utils.GetContentProvider(_game, "game27");
            _loadingScreen = new LoadingScreenV2(_game, clientContentProvider);
        }

        private CancellationTokenSource m_tokenGoToRoundSource;
        private Task m_goToRoundTask;
        /// <summary>
        /// Set by RollbackSelectionChanges when the server's selection differs from the local one;
        /// ProcessResponse then uses the server's selection.
        /// </summary>
        private bool m_ischeat = false;

        /// <summary>
        /// Background track now looping; it is stopped before the next one starts.
        /// </summary>
        private string m_currBgMusic = "";

        /// <summary>
        /// The index is raised first, because CreateRound reads _currRound. If the switch was
        /// cancelled beforehand, only the old round is torn down. Otherwise the new round is built,
        /// the old one removed, the new one attached and made touchable, and Restore runs when a
        /// restored game has values.
        /// </summary>
        private void GoToRound()
        {
            _currRound++;
            var oldRound = m_currentRound;

            if (m_goToRoundCancellationSource != null && m_goToRoundCancellationSource.Token.IsCancellationRequested)
            {
                if (oldRound != null)
                {
                    RemoveFromMainScene(oldRound.Scene, true);
                    oldRound.RoundItemSelected -= RoundItemSelected;
                    oldRound.Dispose();
                }
                return;
            }
            
            CreateRound();

            if (oldRound != null)
            {
                RemoveFromMainScene(oldRound.Scene, true);
                oldRound.RoundItemSelected -= RoundItemSelected;
                oldRound.Dispose();
                
            }

            // Second check after creation: a cancellation here leaves the new round built but not
            // attached.
            if (m_goToRoundCancellationSource != null && m_goToRoundCancellationSource.Token.IsCancellationRequested)
                return;

            if (!_rootScene.Children.Contains(m_currentRound.Scene))
                _rootScene.AddChild(m_currentRound.Scene as SceneObject);


            m_currentRound.SetRoundTouchable(true);
            if (m_isMinigameRestored && m_response.values != null)
                m_currentRound.Restore(m_response);
        }

        /// <summary>
        /// For the lobby, this hooks LobbyRoundFinished so the lobby's end advances the game. For a
        /// fish round, touch is turned off and pending requests are cleared once icons cover all
        /// items, e.g. 9 icons for 9 items.
        /// </summary>
        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            if (m_currentRound is LobbyRound27)
                m_currentRound.FinishAnimationCompleted += LobbyRoundFinished;
            if (m_currentRound is FishRound)
            {
                if (m_ischeat)
                {
                    localSelection = m_response.userSelection;
                }
                if (response.icons.Count >= m_currentRound.Items.Count())
                {
                    m_currentRound.SetRoundTouchable(false);
                    requests.Clear();
                }
            }
            m_currentRound.StartSelectedAnimation(localSelection, response, m_isMinigameFinished);
        }

        private void LobbyRoundFinished(object sender, EventArgs eventArgs)
        {
            m_currentRound.FinishAnimationCompleted -= LobbyRoundFinished;
            GoToRoundAsync();
        }

        private CancellationTokenSource m_goToRoundCancellationSource;
        /// <summary>
        /// Cancels and disposes any earlier source, so only the latest switch can run. Any
        /// exception inside the task, cancellation included, is swallowed.
        /// </summary>
        private void GoToRoundAsync()
        {
            if (m_goToRoundCancellationSource != null)
            {
                m_goToRoundCancellationSource.Cancel();
                m_goToRoundCancellationSource.Dispose();
                m_goToRoundCancellationSource = null;
            }


            m_goToRoundCancellationSource = new CancellationTokenSource();
            var token = m_goToRoundCancellationSource.Token;

            m_goToRoundTask = Task.Run(() =>
          {
              try
              {
                  Task.Delay(250).Wait();
                  token.ThrowIfCancellationRequested();
                  GoToRound();

                  token.ThrowIfCancellationRequested();
              }
              catch (Exception)
              {

              }

          }, m_goToRoundCancellationSource.Token
           );
        }


        /// <summary>
        /// Pending round switches are stopped before the base teardown.
        /// </summary>
        public override void Destroy()
        {
            Dispose();
            base.Destroy();
        }


        /// <summary>
        /// The token is cancelled first, then the pending switch is awaited to its end. A task
        /// cancelled before it started ends with AggregateException, which is caught here.
        /// </summary>
        private void Dispose()
        {
            if (m_goToRoundCancellationSource != null)
                m_goToRoundCancellationSource.Cancel();

            if (m_goToRoundTask != null)
            {
                try
                {
                    m_goToRoundTask.Wait();

                    m_goToRoundTask = null;
                }
                catch (OperationCanceledException)
                {
                }
                catch (AggregateException)
                {
                }
            }

            if (m_goToRoundCancellationSource != null)
            {
                m_goToRoundCancellationSource.Dispose();
                m_goToRoundCancellationSource = null;
            }

        }

        /// <summary>
        /// On restore, the level comes from bonusLevel and drops by one when
        /// USER_CHOISE_IN_NEW_LEWEL is false, so the round holding the last choice is rebuilt.
        /// Example: bonusLevel 2 with the flag false gives level 1. Level 0 restores the lobby.
        /// Levels 1 to 3 attach a fish round that is touchable only if no choice is pending.
        /// Without restore, the lobby opens at index 0.
        /// </summary>
        public override void Create()
        {
            base.Create();
            if (m_isMinigameRestored)
            {
                var isSelectionDone = !m_response.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", false);
                var level = (int)m_response.bonusLevel;
                if (isSelectionDone)
                {
                    level--;
                }
                _currRound = level;
                switch (level)
                {
                    case 0:
                    {
                        CreateLobbyRound();
                        m_currentRound.FinishAnimationCompleted += LobbyRoundFinished;
                        break;
                    }
                    case 1:
                    case 2:
                    case 3:
                    {
                        CreateRound();
                        if (!_rootScene.Children.Contains(m_currentRound.Scene))
                            _rootScene.AddChild(m_currentRound.Scene as SceneObject);
                        m_currentRound.SetRoundTouchable(!isSelectionDone);
                        break;
                    }
                }

                m_currentRound.Restore(m_response);
            }
            else
            {
                CreateLobbyRound();
                _currRound = 0;
            }

        }

        /// <summary>
        /// Config comes from the element "round{N}". Round 3 gets failsCount as n, and every
        /// round's picks counter starts at failsCount. The round starts untouchable; GoToRound or
        /// Create enables it. Music switches to a looping "round{N}_bg_music", e.g.
        /// "round2_bg_music" for round 2.
        /// </summary>
        private void CreateRound()
        {
            XmlNode config = null;
            if (m_configFile != null)
            {
                config = m_configFile.Root.Element($"round{_currRound}");
            }

            if (_currRound == 3)
            {
                m_currentRound = new LastFishRound(_game, GetRoundPath() + "scene.object", config, m_response.failsCount, _currRound);
            }
            else
            {
                m_currentRound = new FishRound(_game, GetRoundPath() + "scene.object", config, _currRound);
            }
            m_currentRound.SetPicksCounter(m_response.failsCount);
            m_currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
            m_currentRound.Create(_roundContentManager, m_response, _soundManager,_startParams);
            m_currentRound.SetRoundTouchable(false);
            m_currentRound.RoundItemSelected += RoundItemSelected;

            _soundManager.Stop(m_currBgMusic);

            m_currBgMusic = "round" + _currRound + "_bg_music";
            _soundManager.Play(m_currBgMusic, true);
        }

        /// <summary>
        /// One-shot handler. A finished minigame calls Finish with the total win and bet, passing
        /// 2000 as the second argument; otherwise the next round is scheduled.
        /// </summary>
        protected override void CurrentRoundOnFinishAnimationCompleted(object sender, EventArgs e)
        {
            m_currentRound.FinishAnimationCompleted -= CurrentRoundOnFinishAnimationCompleted;
            if (m_isMinigameFinished)
            {
                Finish(new FinishResult(m_response.totalWin, m_response.totalbet, true), 2000);
                return;
            }


            GoToRoundAsync();
        }

        protected override string PathForFinishSoundManager(bool isWin)
        {
            return base.PathForFinishSoundManager(isWin);
        }

        /// <summary>
        /// Fish rounds only. When the server's selection differs from the local one, the local item
        /// becomes touchable again, the server's item is disabled and m_ischeat is set; a match
        /// clears it.
        /// </summary>
        protected override void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            if (m_currentRound is FishRound)
            {
                if (userSelection != localSelection && m_currentRound != null)
                {
                    m_ischeat = true;
                    m_currentRound.GetItemByIndex(localSelection).IsTouchable = true;
                    m_currentRound.GetItemByIndex(userSelection).IsTouchable = false;
                }
                else
                {
                    m_ischeat = false;
                }
            }
        }

        /// <summary>
        /// Replaces the current track with a looping outro chosen by whether the result is a win.
        /// </summary>
        protected override void PlayFinishSound(FinishResult result)
        {
            _soundManager.Stop(m_currBgMusic);
            m_currBgMusic = result.isWinning ? "outro_bg_music_win" : "outro_bg_music_lose";
            _soundManager.Play(m_currBgMusic, true);
        }

        /// <summary>
        /// The lobby uses the "intro" config element and a fixed scene path. It is attached at once
        /// without being made untouchable, and starts the looping intro music.
        /// </summary>
        private void CreateLobbyRound()
        {
            XmlNode config = null;

            if (m_configFile != null)
            {
                config = m_configFile.Root.Element("intro");
            }

            m_currentRound = new LobbyRound27(_game, "bonus/round0/scene.object", config);
            
            m_currentRound.Create(_roundContentManager, m_response, _soundManager, _startParams);
            m_currentRound.RoundItemSelected += RoundItemSelected;

            if (!_rootScene.Children.Contains(m_currentRound.Scene))
                _rootScene.AddChild(m_currentRound.Scene as SceneObject);

            m_currBgMusic = "intro_bg_music";
            _soundManager.Play(m_currBgMusic, true);
        }
    }
}
