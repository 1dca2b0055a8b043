/*
 * Runs machine 14 on the shared video slot plugin with its own Slot14. It restores the chosen
 * mini-game room and passes it, the bonus lobby info and the user level into the mini-game start
 * parameters. The free-spins results popup gets two extra scenes whose actions loop together until
 * the popup closes. OnEnterState takes over the FreeSpin state. The first entry flashes the
 * free-spin frames and then starts the spin, and later entries spin at once. The flag is cleared
 * on the last free spin, so the next round flashes again.
 */
using ZALVETIA.Machines.Minigame.MiniGame14;
using ZALVETIA.Machines.VideoSlot;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V2;
using Slots;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.DeviceInfo;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
    /// <summary>
    /// Custom implementation of video slot 14.
    /// </summary>
    public class VideoSlot14 : VideoSlotPlugin
    {
        #region Constants
        /// <summary>
        /// On restore, room ids of 3 or more are treated as invalid.
        /// </summary>
        private const int MINI_GAMES_AVAILABLE = 3;
        #endregion
        /// <summary>
        /// A null value means no restore. A set value, including -1, is passed to the mini-game.
        /// </summary>
        private int? m_restoreMiniSubGame = null;

        #region Addition
        /// <summary>
        /// Drives the looping popup animations; it is replaced for each new popup.
        /// </summary>
        ActionActivator m_actvtrPopup = null;
        /// <summary>
        /// Drives the frame flashing; UpdateFreeSpins stops it.
        /// </summary>
        ActionActivator m_actvtrFreeSpins = null;
        /// <summary>
        /// True from the first FreeSpin entry until a spin whose count is 1.
        /// </summary>
        bool m_freeSpinsRunning = false;
        #endregion

        #region [  .ctor  ]

        public VideoSlot14(
            SlotsGame game,
            IGameService gameService,
            UserSettings userSettings,
            GameSession gameSession,
            IDispatcher dispatcher,
            IUiControlFactory uiFactory)
            : base(
              game,
              14,
              gameService,
              userSettings,
              gameSession,
              dispatcher,
              uiFactory)
        { }

        #endregion


        #region VideoSlotPlugin implementation
        /// <summary>
        /// Empty, so this machine gets no iPad position offset.
        /// </summary>
        protected override void FixSlotPositionForIpad(Machines.VideoSlot.VideoSlot.Slot slot)
        {
        }

        protected override void HandleRestore(StartGameResponse startGameResponse)
        {
            // The base restore is not called. A null room stays null because null >= 3 is false,
            // while a room of 4 becomes -1 and also clears m_restoreMiniGameFromRound.
            m_restoreMiniSubGame = startGameResponse.lastSpinResult.bonusChoosenRoom;
            if (m_restoreMiniSubGame >= MINI_GAMES_AVAILABLE)
            {
                m_restoreMiniSubGame = -1;
                m_restoreMiniGameFromRound = null;
            }
        }

        protected override MinigameStartParams GetMiniGameStartParams()
        {
            var result = new Minigame.MiniGame14.MiniGame.StartParams14();

            // Lobby info is copied only when both the spin result and its lobby info exist.
            if (m_spinResult != null && m_spinResult.bonusLobbyInfo != null)
            {
                result.bonusLobbyInfo = m_spinResult.bonusLobbyInfo.bonusGameInfo;
            }

            result.userLevel = _gameSession.CurrentLevel;

            if (m_restoreMiniSubGame.HasValue)
            {
                result.restoreSubGameId = m_restoreMiniSubGame.Value;
            }

            return result;
        }

        protected override Machines.VideoSlot.VideoSlot.Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot14(game, commonContentManager, _dispatcher);
        }

        protected override void UpdateFreeSpins()
        {
            // After the base update, both frame sprites are hidden whatever state the flashing
            // left them in.
            base.UpdateFreeSpins();

            // hiding double frame
            m_scene.FindById<SceneObject>("framefree1.sprite").Visible = false;
            m_scene.FindById<SceneObject>("framefree2.sprite").Visible = false;

            // Stops the flashing if it was ever started.
            if(m_actvtrFreeSpins != null)
            {
                m_actvtrFreeSpins.Stop();
            }
        }

        protected override FreeSpinsResultsPopup CreateFreeSpinsResultsPopup()
        {
            // The popup shows the free-spins win amount and the total number of free spins from
            // the current spin result.
            var result = new FreeSpinsResultsPopup(
                   m_game,
                   m_contentManager,
                   this.GetPackageName(),
                   GetFreeSpinsWinAmount(),
                   m_spinResult.totalFreeSpins,
                   m_container,
                   m_slot.Configuration);

            #region Popup animations

            // This collects the actions of every object in both popup scenes. They are run
            // together in parallel, wrapped in a repeat, until the popup closes.
            var toAction = new List<KeyValuePair<string, AbstractIntervalAction>>();

            // Each of the two popup scenes is built and added as a child of the popup scene before
            // its actions are collected.
            var sceneBilder = new SceneBuilder();
            var allActions = new List<AbstractIntervalAction>();
            var sceneResources = new List<Evtero.Resource.Scene.V1.SceneResource>(2);
            sceneResources.Add(m_contentManager.Load<Evtero.Resource.Scene.V1.SceneResource>("slot/popups/WhiteMan/Scene.object"));
            sceneResources.Add(m_contentManager.Load<Evtero.Resource.Scene.V1.SceneResource>("slot/popups/Panther/Scene.object"));
            foreach (var sceneResource in sceneResources)
            {
                var scene = sceneBilder.BuildScene(m_game, m_contentManager, sceneResource);
                result.Scene.AddChild(scene);

                // Every action on every scene object is cast to AbstractIntervalAction, so any
                // other action type would throw InvalidCastException.
                foreach (var minigameSceneObject in scene.FindByType<SceneObject>())
                {
                    foreach (var action in minigameSceneObject.Actions)
                    {
                        toAction.Add(new KeyValuePair<string, AbstractIntervalAction>(action.Key, (AbstractIntervalAction)action.Value));
                    }
                }
            }

            // Only the actions are kept; their keys are dropped.
            allActions.AddRange(toAction.Select(av_pair => av_pair.Value));

            var allActionsParallel = new ParallelInterval(allActions);

            // A loop left over from an earlier popup is stopped before its activator is replaced.
            if (m_actvtrPopup != null)
            {
                m_actvtrPopup.Stop();
            }

            m_actvtrPopup = new ActionActivator(
                m_game.FramePulse,
                new RepeatInterval(allActionsParallel));

            m_actvtrPopup.Start();
            // (its actions go with it)
            result.Close += reason => m_actvtrPopup.Stop();

            #endregion

            return result;
        }

        protected override void OnEnterState(VideoSlotPluginState videoSlotPluginState)
        {
            // Any state other than FreeSpin goes straight to the base.
            if (videoSlotPluginState == VideoSlotPluginState.FreeSpin)
            {
                if (!m_freeSpinsRunning)
                {
                    m_freeSpinsRunning = true;
                    // Run sparking 5 times => after that run base code.
                    RunSparingScreen();
                }
                else
                {
                    RunFreeSpins();
                }
            }
            else
                base.OnEnterState(videoSlotPluginState);
        }

        void RunFreeSpins()
        {
            base.OnEnterState(VideoSlotPluginState.FreeSpin);

            // stop loop after last free spins
            var frespins = GetFreeSpinsDescr(m_spinResult);
            // A count of 1 marks the last free spin; clearing the flag makes the next free-spins
            // round flash again.
            if (frespins.count == 1)
                m_freeSpinsRunning = false;
        }

        void RunSparingScreen()
        {
            SceneObject frame1 = m_slot.Scene.FindById<SceneObject>("framefree1.sprite");
            SceneObject frame2 = m_slot.Scene.FindById<SceneObject>("framefree2.sprite");
            SceneObject machinefree = m_slot.Scene.FindById<SceneObject>("machinefree.sprite");
            // The free machine sprite stays hidden while the frames flash and is shown again when
            // the flashing ends.
            Utils.SetVisibility(machinefree, false);

            // w8 step

            EmptyIntervalAction w8_1 = new EmptyIntervalAction();
            // Each cycle hides frame1 and shows frame2, shows frame1 after 75 ms, then waits
            // another 75 ms; 5 cycles take about 750 ms before the first free spin.
            w8_1.DurationInMilliseconds = 75;
            w8_1.Beginning += () =>
            {
                Utils.SetVisibility(frame1, false);
                Utils.SetVisibility(frame2, true);
            };
            w8_1.Done += () =>
            {
                Utils.SetVisibility(frame1, true);
            };

            EmptyIntervalAction w8_2 = new EmptyIntervalAction();
            w8_2.DurationInMilliseconds = 75;

            var repeat = new RepeatInterval(
                 new SequenceInterval(w8_1, w8_2),
                 5);

            // done action
            repeat.Done += () =>
            {
                // Nothing runs if the slot has been cleared by the time the flashing ends.
                if (m_slot == null)
                    return;
                Utils.SetVisibility(machinefree, true);
                RunFreeSpins();
            };

            // Steps the sequence on the game's frame pulse and overwrites any earlier activator.
            m_actvtrFreeSpins = new ActionActivator(m_game.FramePulse, repeat);
            m_actvtrFreeSpins.Start();
        }
        protected override void OnWinLineAnimationStarted(int[] icons, List<int> resultWinLineIcons, List<List<int>> viewReels, bool isExpandingWild)
        {
            // Skipped completely when only free spins are in play.
            if (IsFreeSpinsOnly())
                return;

            for (var i = 0; i < resultWinLineIcons.Count; ++i)
            {
                bool found = false;
                var slotIconIndex = resultWinLineIcons[i];
                var slotReelIndex = slotIconIndex % Machines.VideoSlot.VideoSlot.Slot.ReelsCount;
                var slotIconIndexInReel = slotIconIndex / Machines.VideoSlot.VideoSlot.Slot.ReelsCount;

                // The symbol at each winning position picks its sound by number, so symbol 7 plays
                // "_i_07".
                var wichMinigame = viewReels[slotIconIndexInReel][slotReelIndex];
                // If any row of that reel holds symbol 2, this position plays no sound.
                for (int j = 0; j < viewReels.Count; j++)
                {
                    if (viewReels[j][slotReelIndex] == 2)
                    {
                        found = true;
                        break;
                    }
                }

                // Stops after the first sound that PlayStreamedSound returns as non-null, so at
                // most one sound plays per line.
                if (!found && m_soundManager.PlayStreamedSound("_i_" + String.Format("{0:00}", wichMinigame), false) != null)
                {
                    return;
                }
            }
        }

        #endregion

    }
}
