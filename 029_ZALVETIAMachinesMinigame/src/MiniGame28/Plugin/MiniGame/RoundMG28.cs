using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Events;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using Evtero.Renderers;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Evtero.Content;
using Evtero.Xml;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Minigame.MiniGame28.Plugin.MiniGame
{
    /// <summary>
    /// Raund Minigame28
    /// </summary>
    class RoundMG28 : Round
    {
        /// <summary>
        /// BonusLevelResponse
        /// </summary>
        private BonusLevelResponse m_response;

        /// <summary>
        /// Count items in row
        /// </summary>
        private const int m_countItemsInRow = 5;

        /// <summary>
        /// Current Level
        /// </summary>
        private int m_currentLevel;

        /// <summary>
        /// Current row
        /// </summary>
        private int m_currentRow;

        /// <summary>
        /// User selected block
        /// </summary>
        private int m_selection;

        /// <summary>
        /// Count falls in tramplin
        /// </summary>
        private int m_countFalls;

        /// <summary>
        /// Is minigame finish
        /// </summary>
        private bool m_isMinigameFinished;

        /// <summary>
        /// Is win round
        /// </summary>
        private bool m_isWin;

        /// <summary>
        /// The _action move block.
        /// </summary>
        private AbstractAction m_actionMoveBlock;

        /// <summary>
        /// The _action helicopter fly.
        /// </summary>
        private AbstractAction m_actionHelicopterFly;

        /// <summary>
        /// The _action item selection play
        /// </summary>
        private AbstractAction m_actionItemSelectionPlay;

        /// <summary>
        /// The _action move block stop sound.
        /// </summary>
        private AbstractAction m_actionMoveBlockStopSound;

        /// <summary>
        /// VideoSceneObject big fall. 
        /// </summary>
        private VideoSceneObject m_videoBig;

        /// <summary>
        /// SceneObject fall down
        /// </summary>
        private SceneObject m_sceneFallDown;

        /// <summary>
        /// Video parant
        /// </summary>
        private SceneObject m_videoPlaceholder;

        /// <summary>
        /// SceneObject jackpot
        /// </summary>
        private SceneObject m_sceneJackPot;

        /// <summary>
        /// Jackpot Placeholder
        /// </summary>
        private SceneObject m_placeholder;

        /// <summary>
        /// State fall down
        /// </summary>
        private AbstractState m_stateFallDown;

        /// <summary>
        /// Constructor for minigame28
        /// </summary>
        /// <param name="game">SlotGame</param>
        /// <param name="path">path to resources</param>
        /// <param name="config">configuration</param>
        /// <param name="roundId">roundId</param>
        public RoundMG28(SlotsGame game, string path, XmlNode config, int roundId = 1)
            : base(game, path, config, roundId, ConfigReaderType.Default)
        {
        }

        /// <summary>
        /// Round restore
        /// </summary>
        /// <param name="mBonusStartGameMessage">BonusLevelResponse</param>
        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
        }

        /// <summary>
        /// Left as a no-op; on a fresh start Create shows the intro through PopupRound instead.
        /// </summary>
        protected override void ShowIntroScene(MinigameStartParams startParams, BonusLevelResponse response)
        {
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager,
            MinigameStartParams startParams)
        {
            // Runs first, because the steps below read Scene, m_items, m_configReader and
            // m_executorStates, which this class never assigns.
            base.Create(contentManager, response, soundManager, startParams);
            m_response = response;

            //Create correct numbers in down floors
            for (int i = 0; i < 8; i++)
            {
                // The floor labels are 1-based: for i = 0, "floor1_result" shows values[0], so
                // response.values must hold at least eight entries.
                int floorIndex = i + 1;
                var container = Scene.FindById("floor" + floorIndex + "_result");
                // Every bitmap text under one floor container gets the same formatted value and is
                // then rescaled to fit.
                foreach (BitmapTextSceneObject text in container.FindByType<BitmapTextSceneObject>())
                {
                    text.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(response.values[i]);
                    Utils.FixTextScale(text);
                }
            }

            // When the key is absent, the default of false sends the round down the fresh-start
            // branch.
            var isRequestRestore = response.GetAdditionalValue<bool>("IS_BONUS_GAME_RESTORED", false);

            #region Init All Actions
            // Each zero-length action is a named hook: it is passed to executor runs in an action
            // dictionary, and its Beginning event runs the sound code below.
            m_actionMoveBlock = new EmptyIntervalAction(0);
            m_actionMoveBlock.Beginning += ActionMoveBlockOnBeginning;

            m_actionMoveBlockStopSound = new EmptyIntervalAction(0);
            m_actionMoveBlockStopSound.Beginning += ActionMoveBlockStopSoundOnBeginning;

            m_actionHelicopterFly = new EmptyIntervalAction(0);
            m_actionHelicopterFly.Beginning += ActionHelicopterFlyOnBeginning;

            m_actionItemSelectionPlay = new EmptyIntervalAction(0);
            m_actionItemSelectionPlay.Beginning += ActionItemSelectionPlayOnBeginning;
            #endregion

            // Built once here; it is attached to the placeholder only when the jackpot plays.
            BuildJackpotAnimation();

            if (isRequestRestore) // restore minigame
            {
                var keyPositions = m_response.GetAdditionalValueList<object>("KEYPOSITION");
                var icons = m_response.GetAdditionalValueList<object>("RESTORE_ICONS");

                // One key position is stored per reached level, so for example five entries give
                // level 4.
                m_currentLevel = keyPositions.Count - 1;
                int level = m_currentLevel;
                int globalRound = 1;

                // Splits the level into a stage and a row, three rows per stage: level 4 gives
                // globalRound 2 and row 1, and level 7 gives globalRound 3 and row 1.
                while (level > 2)
                {
                    level -= 3;
                    globalRound++;
                }
                m_currentRow = level;

                // Switches the "rounds" object to the state named after the stage, such as
                // "round2".
                Scene.FindById<SceneObject>("rounds").StateMachine.SendEvent(new ParamEvent<string>("round" + globalRound));
                // Uses executor context 6 with no selection, so Value entries take a running
                // counter and the level text uses the current level without the +1.
                var restoreStartParams = CreateParametrs(-1, 6, false); // Restore default state
                // The replay's executions run on the game thread, where their actions end (Create runs on a pool thread).
                Game.Platform.GameThreadEnvironment.Marshal(() =>
                {
                    // Effects are reset before the restored item states are applied on top of
                    // them; running these in the other order would wipe the restored marks.
                    m_executorStates.Execute(Scene, "RecoveryInit", restoreStartParams); // Return effects to their original state

                    ShowUnSelectedItemsAfterRecovery(keyPositions, icons, globalRound);
                });
            }
            else
            {
                // A chained assignment that sets both the intro's background-music flag and
                // IsNeedBgMusicNotStart to true.
                m_configReader.IntroSceneDescription.IsBgMusicAvaible = IsNeedBgMusicNotStart = true;
                PopupRound.ShowIntroScene();
            }
        }

        /// <summary>
        /// Build jackpot animation.
        /// </summary>
        private void BuildJackpotAnimation()
        {
            // The jackpot scene is later attached under this placeholder at the origin.
            m_placeholder = Scene.FindById<SceneObject>("dollarsl_placeholder");
            SceneResource jackResource = m_contentManager.Load<SceneResource>("bonus/round/scene2.object");
            var builder = new SceneBuilder(Game, m_contentManager);
            m_sceneJackPot = builder.BuildSceneObject<SceneObject>("root", jackResource);
            m_sceneJackPot.TransformModel.Position = Evtero.Vector2D.Zero;
            m_sceneJackPot.DrawOrder = 10;
            // Initialized now, so attaching it at jackpot time needs no further setup.
            m_sceneJackPot.Initialize();
        }

        /// <summary>
        /// Action "Item selected" on beginning.
        /// </summary>
        private void ActionItemSelectionPlayOnBeginning()
        {
            // All sound and the explosion effect sit inside this check, so with no sound manager a
            // losing pick adds no explosion either.
            if (SoundManager != null)
            {
                SoundManager.Stop("block_move");
                if (m_isWin)
                    SoundManager.Play("item_win", false, false);
                else
                {
                    SoundManager.Play("item_lose", false, false);
                    // m_selection is row-relative, so the block is found inside the current line's
                    // object by ItemPattern; the explosion scene from scene3 becomes its child.
                    var parrentBlock = Scene.FindById("line" + m_currentRow).FindById(string.Format(m_configReader.ItemPattern, m_selection));
                    var explosion = m_contentManager.Load<SceneResource>("bonus/round/scene3.object");
                    var builder = new SceneBuilder(Game, m_contentManager);
                    SceneObject explosionScene = builder.BuildSceneObject<SceneObject>("root", explosion);
                    parrentBlock.AddChild(explosionScene);
                }
            }
        }

        /// <summary>
        /// Action helicopter action beginning.
        /// </summary>
        private void ActionHelicopterFlyOnBeginning()
        {
            if (SoundManager != null)
            {
                // Runs when an executor reaches its helicopterAction hook.
                SoundManager.Play("helicopter_fly", false, false);
            }
        }
        
        /// <summary>
        /// The action move block.
        /// </summary>
        private void ActionMoveBlockStopSoundOnBeginning()
        {
            if (SoundManager != null)
            {
                // Ends the loop started by ActionMoveBlockOnBeginning when the move animation
                // stops.
                SoundManager.Stop("block_move");
            }
        }

        private void ActionMoveBlockOnBeginning()
        {
            if (SoundManager != null)
            {
                // Started when the blockMoveAction hook begins; it is stopped by the stop-sound
                // hook or when the item result plays.
                SoundManager.Play("block_move", true, false);
            }
        }

        /// <summary>
        /// Show result and unselected block after restore.
        /// </summary>
        /// <param name="values">values</param>
        /// <param name="icons">icons</param>
        /// <param name="globalRound">global round</param>
        private void ShowUnSelectedItemsAfterRecovery(List<object> values, List<object> icons, int globalRound)
        {
            // j tracks the position in icons, so the last entry can be recognised.
            var j = 0;
            bool isUserSelectionIsLoser = m_response.GetAdditionalValue<bool>("USER_CHOISE_IN_NEW_LEWEL", false);
            //count already done tiks
            foreach (var icon in icons)
            {
                // Each icons entry lists the clicks made on one level; n clicks add n-1 falls. A
                // single-click entry adds one fall only when it is the last entry and
                // USER_CHOISE_IN_NEW_LEWEL is true. For example, [[2],[1,3]] with the flag false
                // gives 1.
                var valueAndIcons = GetList<int>(icon);

                if (valueAndIcons.Count > 1)
                    for (int i = 0; i < valueAndIcons.Count - 1; i++)
                        m_countFalls++;
                else if (icons.Count == j + 1 && isUserSelectionIsLoser)
                    m_countFalls++;
                j++;
            }

            // Drops the entries of finished stages, so index i in both lists matches line i of the
            // current stage: stage 2 drops 3 entries and stage 3 drops 6.
            switch (globalRound)
            {
                case 2:
                    RemoveExtendedValuesAndIcons(ref values, ref icons, 3);
                    break;
                case 3:
                    RemoveExtendedValuesAndIcons(ref values, ref icons, 6);
                    break;
            };

            // The last values entry is the row being replayed, and it becomes the response values
            // that later dim and win checks read.
            m_response.values = GetList<int>(values.Last()); //choosing last result

            //disable round numbers
            for (int i = 1; i < m_currentLevel + 1; i++)
                Scene.FindById<SceneObject>("number" + i).StateMachine.SendEvent(new ParamEvent<string>("win"));

            // The final number of the last icons entry is the click being replayed. It is taken
            // out of the list so the loop below does not mark it, and StartSelectedAnimation plays
            // it at the end.
            object userSelection = icons.Last();
            List<int> currentUserSelectionNumbers = GetList<int>(userSelection);
            int clickedItem = currentUserSelectionNumbers.Last();
            currentUserSelectionNumbers.Remove(clickedItem);
            icons[icons.Count - 1] = currentUserSelectionNumbers;


            // Converts to a global item index: row 1, column 3 gives 8.
            var globalClickedItem = clickedItem + m_currentRow * 5;
            m_items[globalClickedItem].Enable = false;
            m_items[globalClickedItem].IsTouchable = false;

            // Context 2, entry 0 holds the Win, ExtraLose, WinDim and LoseDim state names used for
            // item marks throughout the class.
            var winExecutorContextState = m_configReader.executorContexts[2][0];

            for (int i = 0; i < values.Count; i++)
            {
                // Restored rows are locked; the row the replay lands on is unlocked again later by
                // the fall or next-level handlers.
                SetItemsInRowToucheble(i, false);

                //show line
                Scene.FindById<SceneObject>("line" + i).StateMachine.SendEvent(new ParamEvent<string>("show"));

                // Each earlier click in line i is disabled and marked Win when its value is
                // nonzero, otherwise ExtraLose.
                var generalValues = GetList<int>(icons[i]);
                var currentValues = GetList<int>(values[i]);

                foreach (var generalValue in generalValues)
                {
                    int m_generalValues = generalValue + i * 5;
                    m_items[m_generalValues].Enable = false;
                    m_items[m_generalValues].SetState(currentValues[generalValue] != 0 ? winExecutorContextState.Win : winExecutorContextState.ExtraLose);
                }

                // Only completed rows get their unpicked items dimmed here; the last row's
                // remaining items are handled by the replayed selection.
                if (i + 1 != values.Count)
                    ShowUnSelectedResults(currentValues, i);
            }

            // A losing replay leads to ActionFallDownOnBeginning when levelAmount is also zero.
            // That handler dims a trampoline and counts one more fall, so one fall is taken back
            // here first.
            if (m_response.values[clickedItem] == 0)
                m_countFalls--;

            // Dims trampolines 0 to m_countFalls-1, one per fall counted so far.
            for (int i = 0; i < m_countFalls; i++)
                SetFallsTramplin(i);

            // Replayed as not finished, so a losing replay plays the fall sequence rather than
            // ending the game.
            StartSelectedAnimation(clickedItem, m_response, false);
        }

        /// <summary>
        /// Get from object, safe variant.
        /// </summary>
        /// <typeparam name="T">type generic</typeparam>
        /// <param name="source">source</param>
        /// <returns>source object</returns>
        private List<T> GetList<T>(object source)
        {
            // Cast unboxes each element, so for T = int the elements must already be boxed ints.
            // ToList returns a new list the caller may change without touching the source.
            return (source as IEnumerable).Cast<T>().ToList();
        }

        /// <summary>
        /// Remove current values and icons.
        /// </summary>
        /// <param name="values">values</param>
        /// <param name="icons">icons</param>
        /// <param name="count">count removible</param>
        private void RemoveExtendedValuesAndIcons(ref List<object> values, ref List<object> icons, int count)
        {
            // Take is copied to an array first, so the list is not changed while it is being
            // enumerated. Remove drops the first element equal to each copied entry.
            foreach (var value in values.Take(count).ToArray())
                values.Remove(value);
            foreach (var icon in icons.Take(count).ToArray())
                icons.Remove(icon);
        }

        /// <summary>
        /// Action after close "Start game popup".
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="eventArgs">event args</param>
        protected override void AfterCloseStartPopup(object sender, EventArgs eventArgs)
        {
            // The intro song gives way to the looping background music, and StartGame runs with
            // the helicopter sound hook.
            SoundManager.Stop("start_bonus_song");
            SoundManager.Play("bg_music", true, false);
            var actions = new Dictionary<string, AbstractAction>();
            actions.Add("helicopterAction", m_actionHelicopterFly);
            m_executorStates.Execute(Scene, "StartGame", null, actions);
        }

        /// <summary>
        /// Start animation selected item.
        /// </summary>
        /// <param name="selection">selection</param>
        /// <param name="response">BonusLevelResponse</param>
        /// <param name="isMinigameFinished">is minigame done</param>
        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            m_response = response;
            // A pick wins when its value is nonzero or levelAmount is nonzero. For example,
            // values[2] = 0 with levelAmount 500 still counts as a win, and null values leave the
            // result to levelAmount alone.
            m_isWin = (response.values != null && response.values[selection] != 0) || response.levelAmount != 0;
            m_selection = selection;
            m_isMinigameFinished = isMinigameFinished;
            // Context 0 feeds the win executor and context 1 the lose executor.
            var selectionParametrs = CreateParametrs(selection, m_isWin ? 0 : 1, true);
            var actions = new Dictionary<string, AbstractAction>();
            actions.Add("ItemSelectedAction", m_actionItemSelectionPlay);
            actions.Add("blockMoveAction", m_actionMoveBlock);
            // Subscribed once per selection and removed at the start of GoToItemFinished, so each
            // pick gets exactly one follow-up.
            m_executorStates.OnExecuteEnded += GoToItemFinished;
            m_executorStates.Execute(Scene, m_isWin ? "GotoItemWin" : "GotoItemLose", selectionParametrs, actions);
        }

        /// <summary>
        /// Builds executor arguments by formatting the strings of one context. ExtraWin with
        /// Selection takes the level and the selection. ExtraWin alone takes the level, plus one
        /// for a user pick. Selection alone takes the selection. Value takes the row and either the
        /// selection or a running counter. Undefined takes the floor, or the row when the floor is
        /// -1. Entries with none of these add nothing, so the array can be shorter than the
        /// context.
        /// </summary>
        private object[] CreateParametrs(int selection, int indexOfExecutorContext, bool isUserSelection, int floor = -1)
        {
            var executorContext = m_configReader.executorContexts[indexOfExecutorContext]; //State in exe file
            var executorStartArray = new List<object>(executorContext.Count);
            int counter = 0;
            // A user pick has not advanced m_currentLevel yet, so the next-level text adds one.
            int currentLevel = isUserSelection ? m_currentLevel + 1 : m_currentLevel; // for next level text

            for (int i = 0; i < executorContext.Count; i++)
            {
                var context = executorContext[i];
                if (!string.IsNullOrEmpty(context.ExtraWin) || !string.IsNullOrEmpty(context.Selection))
                {
                    if (!string.IsNullOrEmpty(context.ExtraWin) && !string.IsNullOrEmpty(context.Selection))
                        executorStartArray.Add(string.Format(context.ExtraWin, m_currentLevel, selection));
                    else if (!string.IsNullOrEmpty(context.ExtraWin))
                        executorStartArray.Add(string.Format(context.ExtraWin, currentLevel));
                    else
                        executorStartArray.Add(string.Format(context.Selection, selection));
                }
                else if (!string.IsNullOrEmpty(context.Value))
                {
                    // With row 1, no user pick and three Value entries, the arguments are (1,0),
                    // (1,1) and (1,2).
                    executorStartArray.Add(string.Format(context.Value, m_currentRow, isUserSelection ? selection : counter++));
                }
                else if (!string.IsNullOrEmpty(context.Undefined))
                {
                    executorStartArray.Add(string.Format(context.Undefined, floor != -1 ? floor : m_currentRow));
                }
            }
            return executorStartArray.ToArray();
        }

        /// <summary>
        /// Event after end of selected animation for item.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="executeArgs">execute args</param>
        private void GoToItemFinished(object sender, ExecuteArgs executeArgs)
        {
            // Removed first, so later executor runs do not re-enter this handler.
            m_executorStates.OnExecuteEnded -= GoToItemFinished;
            var executorActions = new Dictionary<string, AbstractAction>();
            // This is the exact negation of the m_isWin test, so a lose always goes to the fall
            // branch.
            if ((m_response.values == null || m_response.values[m_selection] == 0) && m_response.levelAmount == 0)
            {
                // A fresh fall hook is made for each loss and wired to ActionFallDownOnBeginning.
                var fallDownAction = new EmptyIntervalAction(0);
                fallDownAction.Beginning += ActionFallDownOnBeginning;
                executorActions.Add("FallDownAction", fallDownAction);
                m_executorStates.Execute(Scene, "FallDown", null, executorActions);
            }
            else
            {
                // The other items in the won row are dimmed before the row index moves on.
                ShowUnSelectedResults(m_response.values, m_currentRow);

                var playHelicopterExecutorContextIndex = 0;
                // Levels 3 and 6 start a new stage at row 0 with helicopter context 2 or 3; other
                // levels step to the next row. For example, level 2 becoming 3 resets the row, and
                // level 4 becoming 5 moves to row 2.
                m_currentLevel++;
                switch (m_currentLevel)
                {
                    case 3:
                        m_currentRow = 0;
                        playHelicopterExecutorContextIndex = 2;
                        break;
                    case 6:
                        playHelicopterExecutorContextIndex = 3;
                        m_currentRow = 0;
                        break;
                    default:
                        m_currentRow++;
                        break;
                };

                executorActions.Add("blockMoveAction", m_actionMoveBlock);

                // Level 7 follows the third row of the third stage and plays the jackpot instead
                // of another move.
                if (m_currentLevel != 7)
                {
                    executorActions.Add("helicopterAction", m_actionHelicopterFly);
                    executorActions.Add("blockMoveActionStopSound", m_actionMoveBlockStopSound);
                    if (playHelicopterExecutorContextIndex == 0) // play animation Goto next raw
                    {
                        // Context 3 supplies the arguments for moving up one row within the stage.
                        var gotoParametr = CreateParametrs(m_selection, 3, false);
                        m_executorStates.Execute(Scene, "GotoNextRow", gotoParametr, executorActions);
                    }
                    else // play animation Goto next level
                    {
                        // Context 4 is used, and the helicopter index 2 or 3 is passed as the
                        // floor for Undefined entries.
                        var gotoParametrs = CreateParametrs(m_selection, 4, false, playHelicopterExecutorContextIndex);
                        // After a stage change all items are unlocked again by
                        // ExcutorNextLevelFinished.
                        m_executorStates.OnExecuteEnded += ExcutorNextLevelFinished;
                        m_executorStates.Execute(Scene, "GotoNextLevel", gotoParametrs, executorActions);
                    }
                }
                else // play animation Jackpot
                {
                    var showJackPotAction = new EmptyIntervalAction(0);
                    showJackPotAction.Beginning += () =>
                    {
                        // Skipped once the round has no scene.
                        if (Scene != null)
                            m_placeholder.AddChild(m_sceneJackPot);
                    };
                    var jackPotSoundAction = new EmptyIntervalAction(0);
                    jackPotSoundAction.Beginning += () =>
                    {
                        if (SoundManager != null)
                            SoundManager.Play("jackpot_sound", false, false);
                    };
                    executorActions.Add("blockMoveActionStopSound", m_actionMoveBlockStopSound);
                    executorActions.Add("showJackPotScene", showJackPotAction);
                    executorActions.Add("JackpotAction", jackPotSoundAction);
                    var gotoParametrs = CreateParametrs(m_selection, 5, false);
                    // The jackpot executor's end reports the finished animation.
                    m_executorStates.OnExecuteEnded += ExecutorJackpotFinished;
                    m_executorStates.Execute(Scene, "GotoJackpot", gotoParametrs, executorActions);
                }
            }
        }

        /// <summary>
        /// On beginning action fall down.
        /// </summary>
        private void ActionFallDownOnBeginning()
        {
            // Returns once the round is destroyed, because this runs from an executor action that
            // can fire afterwards.
            if (IsDestroyed)
                return;

            // On a finished game the row's results are shown and the finish is reported, with no
            // fall sequence.
            if (m_isMinigameFinished)
            {
                ShowUnSelectedResults(m_response.values, m_currentRow);
                OnFinishAnimationCompleted();
            }
            else
            {
                // Dims the trampoline at the current count and then increments it, so the first
                // loss dims tramplin_0.
                SetFallsTramplin(m_countFalls);
                m_countFalls++;
                // The fall scene and video are built lazily on the first fall and reused
                // afterwards.
                if (m_videoPlaceholder == null)
                {
                    m_videoPlaceholder = Scene.FindById<SceneObject>("video_placeholder");
                    SceneResource fallDownResource = m_contentManager.Load<SceneResource>("bonus/round/scene1.object");
                    var builder = new SceneBuilder(Game, m_contentManager);
                    m_sceneFallDown = builder.BuildSceneObject<SceneObject>("root", fallDownResource);
                    m_videoPlaceholder.AddChild(m_sceneFallDown);
                    // The "anim" state drives the fall animation; its end hands over to the video.
                    m_stateFallDown = m_sceneFallDown.StateMachine.FindStateById<AbstractState>("anim");

                    if (m_videoBig == null)
                    {
                        m_videoBig = new VideoSceneObject(m_game, m_contentManager);
                        m_videoBig.VideoName = "bonus/round/video_bonus_Magoo_skip.bik";
                        m_videoBig.Initialize();
                        m_videoBig.VideoPlayer.Loop = false;
                        m_videoBig.TextureRenderer.StretchMode = StretchMode.Fill;
                        m_videoBig.Size = new Size(m_videoPlaceholder.Size.Width, m_videoPlaceholder.Size.Height);
                        m_videoPlaceholder.AddChild(m_videoBig);

                        // Touching the video finishes it early; both Stopped and Done lead to
                        // PrepareSceneAfterBigVideo.
                        Utils.BuildButton(m_videoBig);
                        m_videoBig.TouchEvent += (o, e) => m_videoBig.VideoPlayer.Finish();
                        m_videoBig.VideoPlayer.Stopped += PrepareSceneAfterBigVideo;
                        m_videoBig.VideoPlayer.Done += PrepareSceneAfterBigVideo;
                    }
                }

                // Fires once: when the fall animation's enter action is done, the scene is reset
                // and hidden and the video starts.
                EventUtils.SubscribeFireOnceEvent(a => m_stateFallDown.EnterAction.Done += a,
                    a => m_stateFallDown.EnterAction.Done -= a,
                    () =>
                    {
                        Utils.SetVisibility(m_videoBig, true);
                        m_sceneFallDown.StateMachine.SendEvent(new ParamEvent<string>("default"));
                        Utils.SetVisibility(m_sceneFallDown, false);
                        m_videoBig.VideoPlayer.Start();
                    }
                );

                // The scene is shown before it is sent into its own state id, so the animation is
                // visible.
                Utils.SetVisibility(m_sceneFallDown, true);
                m_sceneFallDown.StateMachine.SendEvent(new ParamEvent<string>(m_stateFallDown.Id));
                SoundManager.Play("fall", false, false);
            }
        }

        /// <summary>
        /// After play videos "fall".
        /// </summary>
        private void PrepareSceneAfterBigVideo()
        {
            // Returns once the round is destroyed, because this runs from a video player callback.
            if (IsDestroyed)
                return;

            // The lost item is marked ExtraLose and the same row is unlocked, so the player picks
            // again on that row.
            m_executorStates.Execute(Scene, "FromLoseItem");
            m_items[m_selection + m_currentRow * 5].SetState(m_configReader.executorContexts[2][0].ExtraLose);
            SetItemsInRowToucheble(m_currentRow, true);

            SoundManager.Stop("fall");
            Utils.SetVisibility(m_videoBig, false);
            // After the second fall the video and fall scene are removed and released.
            if (m_countFalls == 2)
            {
                RemoveFromMainScene(m_videoBig, true);
                m_videoBig = null;
                RemoveFromMainScene(m_sceneFallDown, true);
                m_sceneFallDown = null;
            }
        }

        /// <summary>
        /// Action after winning selection.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="executeArgs">execute args</param>
        private void ExecutorJackpotFinished(object sender, ExecuteArgs executeArgs)
        {
            // Removed first, so only this jackpot run reports completion.
            m_executorStates.OnExecuteEnded -= ExecutorJackpotFinished;
            OnFinishAnimationCompleted();
        }

        /// <summary>
        /// Acton after complete next level.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="executeArgs">ExecuteArgs</param>
        private void ExcutorNextLevelFinished(object sender, ExecuteArgs executeArgs)
        {
            // Unlocks every item in every row after the stage change.
            m_executorStates.OnExecuteEnded -= ExcutorNextLevelFinished;
            for (int i = 0; i < m_items.Count; i++)
            {
                m_items[i].Enable = true;
                m_items[i].IsTouchable = true;
            }
        }

        /// <summary>
        /// Set fall in tramplin,
        /// </summary>
        /// <param name="index">index-row in tramplin</param>
        private void SetFallsTramplin(int index)
        {
            if (Scene != null)
            {
                // A missing trampoline object is skipped without error.
                var falled = Scene.FindById<SceneObject>("tramplin_" + index);
                if (falled != null)
                    falled.StateMachine.SendEvent(new ParamEvent<string>("dim"));
            }
        }

        /// <summary>
        /// Set result values.
        /// </summary>
        /// <param name="values">values</param>
        /// <param name="currentRow">current row</param>
        private void ShowUnSelectedResults(List<int> values, int currentRow)
        {
            // Nothing is shown for a destroyed round or null values.
            if (IsDestroyed || values == null)
                return;

            var winDimExecutorContextState = m_configReader.executorContexts[2][0];
            for (int i = 0; i < m_countItemsInRow; i++)
            {
                // Only still-enabled items with a value other than -1 change. Values above 0 get
                // WinDim and the rest get LoseDim, so 0 gives LoseDim.
                var item = m_items[i + m_countItemsInRow * currentRow];
                if (item.Enable && values[i] != -1)
                {
                    item.SetState(values[i] > 0 ? winDimExecutorContextState.WinDim : winDimExecutorContextState.LoseDim);
                }
            }
        }

        /// <summary>
        /// Create round item.
        /// </summary>
        /// <param name="i">number item</param>
        /// <returns>round item</returns>
        protected override RoundItem CreateRoundItem(int i)
        {
            int currentRow = 0;
            if (i > 9)
                currentRow = 2;
            else if (i > 4)
                currentRow = 1;

            // A null PrizeTextPattern yields an empty prize text.
            return new RoundItem(Scene.FindById("line" + currentRow).FindById(string.Format(m_configReader.ItemPattern, i - currentRow * 5)),
                           string.Format(m_configReader.PrizeTextPattern ?? string.Empty, i));
        }

        /// <summary>
        /// Event callback after click on item.
        /// </summary>
        /// <param name="obj">GameComponent</param>
        /// <param name="e">event</param>
        protected override void ButtonOnUp(GameComponent obj, AbstractTouchEvent e)
        {
            var abstractButton = obj as Button;
            SoundManager.Play("item", false, false);
            // The clicked item is found by matching its container to the pressed button.
            var item = m_items.FirstOrDefault(i => i.Container.Equals(abstractButton));
            // The whole row is locked at once, so no second pick can arrive before the response.
            SetItemsInRowToucheble(m_currentRow, false);
            item.Enable = false;
            // With IgnoreUserSelection set, -1 is reported. Otherwise the index is made
            // row-relative: item 8 on row 1 gives 3.
            var itemInex = m_configReader.IgnoreUserSelection ? -1 : m_items.IndexOf(item);
            if (itemInex != -1)
                itemInex -= m_currentRow * 5;
            OnRoundItemSelected(itemInex);
        }

        /// <summary>
        /// Set item in current row enable or disable.
        /// </summary>
        /// <param name="currentRow">currentRow</param>
        /// <param name="isTouchable">touchable round</param>
        private void SetItemsInRowToucheble(int currentRow, bool isTouchable)
        {
            // Only enabled items change, so picked items stay untouchable.
            for (var i = currentRow * 5; i < currentRow * 5 + 5; i++)
                if (m_items[i].Enable)
                    m_items[i].IsTouchable = isTouchable;
        }

        /// <summary>
        /// Action for lose popup.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="scene">SceneObject</param>
        protected override void AfterAddFinishPopup(object sender, GameComponent scene)
        {
            // The lose popup animation plays only when there is no jackpot.
            if (m_response.jackpot == 0)
                m_executorStates.Execute(scene, "LosePopupAnim");
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public override void Dispose()
        {
            // The jackpot scene is deinitialized here whether or not it was ever attached.
            if (m_sceneJackPot != null)
            {
                m_sceneJackPot.Deinitialize();
                m_sceneJackPot = null;
            }

            // Detaches the four shared hook handlers.
            m_actionMoveBlock.Beginning -= ActionMoveBlockOnBeginning;
            m_actionMoveBlockStopSound.Beginning -= ActionMoveBlockStopSoundOnBeginning;
            m_actionHelicopterFly.Beginning -= ActionHelicopterFlyOnBeginning;
            m_actionItemSelectionPlay.Beginning -= ActionItemSelectionPlayOnBeginning;

            // The video exists only after at least one fall that has not yet reached the
            // second-fall cleanup.
            if (m_videoBig != null)
            {
                RemoveFromMainScene(m_videoBig, true);
                m_videoBig = null;
            }
            base.Dispose();
        }
    }
}
