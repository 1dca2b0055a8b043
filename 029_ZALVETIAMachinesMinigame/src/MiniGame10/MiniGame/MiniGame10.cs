/*
 * Runs a pick game over 24 buttons, each paired with a fly and a chameleon head animation; a pick
 * reveals either a win amount or, for values of zero or below, extra picks. BuildMainScene loads
 * the round scene, and FillSelectionControls builds the per-index wrappers and wires button taps
 * to OnItemSelected. Each server response reaches ProcessResponse, which updates the pick count
 * and queues a reveal; ActivatorToQueue and NextActivator run these reveals one at a time. A
 * restored session is replayed: HandleRestore records past picks, Create builds their animations
 * and OnStartBtnPressed plays them. Once the base class marks the game finished, the remaining
 * values are revealed and a border animation and a full-screen video lead to Finish.
 */
namespace ZALVETIA.Machines.Minigame.MiniGame10.MiniGame
{
    using ZALVETIA.Machines;
    using ZALVETIA.Machines.Minigame.MiniGame;
    using ZALVETIA.Machines.Shared;
    using System;
    using System.Collections.Generic;

    public class MiniGame10 : SmartMiniGamePlugin
    {
        private const string BUTTONS_PATTERN = "btn_{0:d2}";
        private const string DIMMED_PATTERN = "result_dim_{0:d2}";
        private const int SELECTION_COUNT = 0x18;
        /// <summary>
        /// Holds the indices picked so far, from restore or from live responses. EnableControls and
        /// the random fly highlight both skip these indices.
        /// </summary>
        private readonly List<int> m_localSelectionsMade;
        /// <summary>
        /// Holds the picks left, shown in the picks text field. It loses one per pick and gains the
        /// magnitude of each result that is zero or below.
        /// </summary>
        private int m_totalSelectionsAvailable;
        private Evtero.Scene.V2.SceneObject m_staticHead;
        private Evtero.Scene.V2.BitmapTextSceneObject m_picks;
        private SelectedItem m_border;
        /// <summary>
        /// Holds the reveal activator now running. Null means ActivatorToQueue may start a new one
        /// at once instead of queueing it.
        /// </summary>
        private Evtero.Actions.ActionActivator m_currentActivator;
        private List<Fly> m_flies = new List<Fly>(0x18);
        private SelectedItem[] m_chameleon = new SelectedItem[0x18];
        private SelectedItem[] m_dimmedAnimations = new SelectedItem[0x18];
        /// <summary>
        /// Collects reveals for indices the player never picked. They are built on the finishing
        /// response and run together after the last pick's reveal.
        /// </summary>
        private List<Evtero.Actions.Interval.AbstractIntervalAction> m_notSelectedActions = new List<Evtero.Actions.Interval.AbstractIntervalAction>();
        /// <summary>
        /// Holds replay actions for picks made before a restore. Create builds them and
        /// OnStartBtnPressed runs them in sequence.
        /// </summary>
        private List<Evtero.Actions.Interval.AbstractIntervalAction> m_restoredActions = new List<Evtero.Actions.Interval.AbstractIntervalAction>();
        private readonly Queue<Evtero.Actions.ActionActivator> m_activatorsQueue = new Queue<Evtero.Actions.ActionActivator>();
        /// <summary>
        /// Lists the states every Fly loads. FillSelectionControls loops state1, the random
        /// highlight loops state2, picks use win1 for a positive result and win2 otherwise, and
        /// unpicked results of zero or below use dimmed2.
        /// </summary>
        private string[] m_flyStates = new string[] { "fly_state1", "fly_state2", "fly_state_dimmed1", "fly_state_dimmed2", "fly_state_win1", "fly_state_win2" };

        public MiniGame10(Slots.Common.Plugin.IGameService gameService, Slots.Common.Machines.MinigameStartParams startParams, Slots.Common.Screen.IDispatcher dispatcher, Slots.Common.SlotsGame game, Evtero.Content.IContentManager commonContentManager) : base(1, 10, gameService, startParams, dispatcher, game, commonContentManager)
        {
            // Three picks at the start; ProcessResponse and the restore replay adjust this count.
            this.m_totalSelectionsAvailable = 3;
            this.m_localSelectionsMade = new List<int>();
        }

        protected override Evtero.Scene.V2.SceneObject CenterScene(Evtero.Scene.V2.SceneObject scene)
        {
            Utils.CenterScene(scene, this._game);
            Utils.FixSlotCoordinateSystemPosition(scene);
            return scene;
        }

        public override void Create()
        {
            // The round is reset before base.Create, so GetRoundPath yields bonusPath +
            // "/round0/".
            this._currRound = 0;
            base.Create();
            Utils.CenterScene(this._mainScene, this._game);
            Utils.FixSlotCoordinateSystemPosition(this._mainScene);
            this.EnableControls(false);
            // Nothing is built unless HandleRestore has already filled m_localSelectionsMade.
            if (this._startParams.IsRestored && (this.m_localSelectionsMade.Count > 0))
            {
                Slots.Common.API.Model.Machine.BonusLevelResponse restoreMsg = this._bonusStartGameMessage;
                int index = 0;
                while (index < this.m_localSelectionsMade.Count)
                {
                    // The i-th value of the start message pairs with the i-th restored pick. A
                    // positive value adds to the total win; otherwise its magnitude becomes extra
                    // picks.
                    int level = restoreMsg.values.ToArray()[index];
                    int selection = this.m_localSelectionsMade[index];
                    this._selectionControls[selection].IsTouchable = false;
                    Evtero.Actions.Interval.AbstractIntervalAction animation1 = this.m_flies[selection].GetAnimation((level > 0) ? "fly_state_win1" : "fly_state_win2");
                    Evtero.Actions.Interval.AbstractIntervalAction animation2 = this.m_chameleon[selection].GetAnimation(this.GetRoundPath() + $"head_{selection:d2}");
                    // If the round-specific head animation reports a duration of -1, the plain
                    // head_NN state, which every chameleon item also loaded, is used instead.
                    if (Math.Abs(animation2.DurationInMilliseconds - -1f) < float.Epsilon)
                    {
                        animation2 = this.m_chameleon[selection].GetAnimation($"head_{selection:d2}");
                    }
                    Evtero.Actions.Interval.AbstractIntervalAction item = new Evtero.Actions.Interval.ParallelInterval(new Evtero.Actions.Interval.AbstractIntervalAction[] { animation1, animation2 });
                    // Counters and texts change only when this step starts, so the display catches
                    // up pick by pick during the replay. For example, with 3 picks and a level of
                    // -2, the count becomes 3 - 1 + 2 = 4.
                    item.Beginning += delegate {
                        int nextSoundIndex = StaticRandom.Instance.Next(1, 3);
                        this._soundManager.Play($"fly{nextSoundIndex}", false, false);
                        this._soundManager.Play($"tongue{nextSoundIndex}", false, false);
                        this.m_flies[selection].SetItemText(ref this._mainScene, selection, Math.Abs(level));
                        this.m_flies[selection].StopAnimation();
                        this.m_totalSelectionsAvailable--;
                        if (level > 0)
                        {
                            this._totalWin2 += level;
                        }
                        else
                        {
                            this.m_totalSelectionsAvailable += Math.Abs(level);
                        }
                        this.UpdateTotalWinText();
                    };
                    this.m_restoredActions.Add(item);
                    index++;
                }
            }
        }

        protected override void OnStartBtnPressed()
        {
            base.OnStartBtnPressed();
            // Replays the restored picks one after another, with controls off until the whole
            // sequence is done.
            if (this._startParams.IsRestored && (this.m_restoredActions.Count > 0))
            {
                Evtero.Actions.Interval.SequenceInterval sequenceInterval = new Evtero.Actions.Interval.SequenceInterval(this.m_restoredActions);
                sequenceInterval.Beginning += () => this.EnableControls(false);
                sequenceInterval.Done += () => this.EnableControls(true);
                this.AddActivator(new Evtero.Actions.ActionActivator(this._game.FramePulse, sequenceInterval), true);
            }
        }

        protected override void EnableControls(bool enable)
        {
            this._sceneControlsEnabled = enable;
            if (this._selectionControls != null)
            {
                for (int i = 0; i < this._selectionControls.Count; i++)
                {
                    // Indices already picked are never made touchable again.
                    if (!this.m_localSelectionsMade.Contains(i))
                    {
                        this._selectionControls[i].IsTouchable = enable;
                    }
                }
            }
        }

        protected override Evtero.Scene.V2.SceneObject BuildMainScene()
        {
            Evtero.Scene.V1.Builders.V1.SceneBuilder builder = new Evtero.Scene.V1.Builders.V1.SceneBuilder();
            Slots.Common.SlotsGame game = this._game;
            this._roundContentManager = this.CreateManagedContentManager(game.Platform, this._globalContentManager, this.GetPackageName());
            Evtero.Scene.V2.SceneObject scene = builder.BuildScene(game, this._roundContentManager, this._roundContentManager.Load<Evtero.Resource.Scene.V1.SceneResource>(this.GetRoundPath() + "scene.object"));
            // If the id with the bonus/round0 prefix is not found, the plain head_static id is
            // tried instead.
            this.m_staticHead = scene.FindById<Evtero.Scene.V2.SceneObject>("bonus/round0/head_static");
            if (this.m_staticHead == null)
            {
                this.m_staticHead = scene.FindById<Evtero.Scene.V2.SceneObject>("head_static");
            }
            this.m_staticHead.Visible = true;
            this._textTotalWin = scene.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("win_textField");
            this.m_picks = scene.FindById<Evtero.Scene.V2.BitmapTextSceneObject>("picks_left_textField");
            this.m_picks.TextRenderer.Text = this.m_totalSelectionsAvailable.ToString();
            this.FillSelectionControls(scene);
            return scene;
        }

        protected override void HandleRestore(Slots.Common.API.Model.Machine.BonusLevelResponse bonusStartGameMessage)
        {
            this._currRound = 0;
            if (bonusStartGameMessage.GetAdditionalValue<bool>("IS_BONUS_GAME_RESTORED", false))
            {
                foreach (long id in bonusStartGameMessage.icons)
                {
                    int index = (int) id;
                    this.m_localSelectionsMade.Add(index);
                }
            }
        }

        protected override void FillSelectionControls(Evtero.Scene.V2.SceneObject scene)
        {
            // The pattern "border" has no placeholder, so the item resolves to the id "border"
            // whatever the index.
            this.m_border = new SelectedItem(ref scene, "border", "border", 0);
            for (int i = 0; i < 0x18; i++)
            {
                // The chameleon pattern "chamilion" has no placeholder, so all 24 items wrap the
                // same scene object. They differ only by their head_NN state names, plain and
                // round-prefixed.
                string[] states = new string[] { $"head_{i:d2}", this.GetRoundPath() + $"head_{i:d2}" };
                string dimmedId = string.Format(DIMMED_PATTERN, i);
                this.m_flies.Add(new Fly(ref scene, this.m_flyStates, i));
                this.m_chameleon[i] = new SelectedItem(ref scene, states, "chamilion", i);
                // dimmedId is already formatted, for example result_dim_05, and is passed as the
                // pattern, so GetItem returns it unchanged.
                this.m_dimmedAnimations[i] = new SelectedItem(ref scene, dimmedId, dimmedId, 0);
                // Each fly loops state1 after its own random delay.
                this.m_flies[i].PlayAnimation(ref scene, "fly_state1", true, true);
            }
            for (int j = 0; j < 0x18; j++)
            {
                Evtero.Scene.V1.Widgets.StackedButton button = scene.FindById<Evtero.Scene.V1.Widgets.StackedButton>(this.GetButton(j));
                // A per-iteration copy, so each handler captures its own index rather than the
                // final loop value.
                int choose = j;
                this._selectionControls.Add(button);
                button.Up += delegate (Evtero.Scene.V1.Widgets.AbstractButton b, Evtero.Input.Touch t1, Evtero.Input.Touch t2) {
                    // The button is locked before the pick is reported, so a second tap cannot
                    // report it again.
                    button.IsTouchable = false;
                    this.OnItemSelected(choose);
                };
            }
        }

        protected override void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            // This acts only when the indices differ. The locally tapped button becomes touchable
            // again and the button for userSelection is locked.
            if ((userSelection != localSelection) && (this._mainScene != null))
            {
                Evtero.Scene.V1.Widgets.StackedButton localButton = this._mainScene.FindById<Evtero.Scene.V1.Widgets.StackedButton>(this.GetButton(localSelection));
                Evtero.Scene.V1.Widgets.StackedButton userButton = this._mainScene.FindById<Evtero.Scene.V1.Widgets.StackedButton>(this.GetButton(userSelection));
                localButton.IsTouchable = true;
                userButton.IsTouchable = false;
            }
        }

        protected override void ProcessResponse(Slots.Common.API.Model.Machine.BonusLevelResponse response, int localSelection)
        {
            this.m_localSelectionsMade.Add(localSelection);
            // For example, with 3 picks and levelWin -1, the count drops to 2 and then 2 - (-1)
            // gives 3. A result of 0 adds no picks.
            this.m_totalSelectionsAvailable--;
            int levelWin = (int) response.levelAmount;
            Evtero.Actions.Interval.AbstractIntervalAction queuedAction;
            Evtero.Actions.Interval.AbstractIntervalAction animation;
            if (levelWin > 0)
            {
                animation = this.m_flies[localSelection].GetAnimation("fly_state_win1");
            }
            else
            {
                this.m_totalSelectionsAvailable -= levelWin;
                animation = this.m_flies[localSelection].GetAnimation("fly_state_win2");
            }
            Evtero.Actions.Interval.AbstractIntervalAction headAnimation = this.m_chameleon[localSelection].GetAnimation(this.GetRoundPath() + $"head_{localSelection:d2}");
            if (Math.Abs(headAnimation.DurationInMilliseconds - -1f) < float.Epsilon)
            {
                headAnimation = this.m_chameleon[localSelection].GetAnimation($"head_{localSelection:d2}");
            }
            Evtero.Actions.Interval.AbstractIntervalAction action = new Evtero.Actions.Interval.ParallelInterval(new Evtero.Actions.Interval.AbstractIntervalAction[] { animation, headAnimation });
            // Text, counters, sound and stopping the idle loop wait until this reveal actually
            // starts. That can be later than this call, because the queue runs reveals one at a
            // time.
            action.Beginning += delegate {
                this.m_flies[localSelection].SetItemText(ref this._mainScene, localSelection, Math.Abs(levelWin));
                this.UpdateTotalWinText();
                this.m_flies[localSelection].StopAnimation();
                int nextSoundIndex = StaticRandom.Instance.Next(1, 3);
                this._soundManager.Play($"fly{nextSoundIndex}", false, false);
                this._soundManager.Play($"tongue{nextSoundIndex}", false, false);
            };
            Action finishHandler = delegate {
                this.NextActivator();
            };
            if (base.m_isMinigameFinished)
            {
                for (int i = 0; i < response.icons.Count; i++)
                {
                    Evtero.Actions.Interval.AbstractIntervalAction dimmedAnimation = null;
                    string animationDimmed = string.Format(DIMMED_PATTERN, i);
                    // response.icons carries one result per index. Its magnitude is written to
                    // both the dimmed item and the fly.
                    int levelResult = (int) response.icons[i];
                    this.m_dimmedAnimations[i].SetItemText(ref this._mainScene, i, Math.Abs(levelResult));
                    this.m_flies[i].SetItemText(ref this._mainScene, i, Math.Abs(levelResult));
                    // A positive result plays the result_dim_NN item. Otherwise the fly's dimmed2
                    // state plays and stops the fly's idle loop when it begins.
                    if (levelResult > 0)
                    {
                        dimmedAnimation = this.m_dimmedAnimations[i].GetAnimation(animationDimmed);
                    }
                    else
                    {
                        dimmedAnimation = this.m_flies[i].GetAnimation("fly_state_dimmed2");
                        int localIndex = i;
                        dimmedAnimation.Beginning += delegate {
                            this.m_flies[localIndex].StopAnimation();
                        };
                    }
                    // Picked indices already show their result, so only the others get a reveal.
                    if (!this.m_localSelectionsMade.Contains(i))
                    {
                        this.m_notSelectedActions.Add(dimmedAnimation);
                    }
                }
                // The last pick's reveal plays first, then every unpicked reveal runs in parallel.
                queuedAction = new Evtero.Actions.Interval.SequenceInterval(new Evtero.Actions.Interval.AbstractIntervalAction[] { action, new Evtero.Actions.Interval.ParallelInterval(this.m_notSelectedActions) });
                Evtero.Scene.V1.VideoSceneObject finalVideo = MiniGamePlugin.CreateFullScreenVideo(this.GetRoundPath() + "bonus_video.bik", this._game, this._roundContentManager);
                if (Utils.IsIPad)
                {
                    // On iPad the video is shifted right by the coordinate system's left edge; Y
                    // is unchanged.
                    finalVideo.TransformModel.Position = new Evtero.Vector2D(finalVideo.TransformModel.Position.X + Utils.CoordinateSystem.Left, finalVideo.TransformModel.Position.Y);
                }
                this.AddStartVideoHandlers(finalVideo);
                finalVideo.IsTouchable = false;
                // When the video ends, all 24 buttons are hidden and Finish gets the response
                // totals with a 2000 ms delay value.
                finalVideo.VideoPlayer.Done += delegate {
                    for (int index = 0; index < 0x18; index++)
                    {
                        this._mainScene.FindById<Evtero.Scene.V1.Widgets.StackedButton>(this.GetButton(index)).Visible = false;
                    }
                    this.Finish(new FinishResult(response.totalWin, response.totalbet, false, true), 2000.0);
                };
                this.AddFinalVideo(finalVideo);
                Evtero.Actions.Interval.AbstractIntervalAction borderAction = this.m_border.GetAnimation("border");
                // The border runs on its own activator, started when the queued reveal begins.
                // When it ends, the video start is scheduled 1000 ms later.
                queuedAction.Beginning += () => this.AddActivator(new Evtero.Actions.ActionActivator(this._game.FramePulse, borderAction), true);
                borderAction.Beginning += () => this._soundManager.Play("LastPickLeadingToBonusEnd", false, false);
                borderAction.Done += () => this.BuildDelayedAction(new MiniGamePlugin.DelayedAction(() => finalVideo.VideoPlayer.Start(0)), 1000.0);
            }
            else
            {
                queuedAction = action;
                int indexToAdd = -1;
                do
                {
                    // This redraws until it hits an index not yet picked, so at least one of the
                    // 24 must remain unpicked here. The drawn fly switches to a looped state2
                    // without a lead-in delay.
                    indexToAdd = StaticRandom.Instance.Next(0, this.GetSelectionsAvailable(this._currRound));
                }
                while (this.m_localSelectionsMade.Contains(indexToAdd));
                this.m_flies[indexToAdd].StopAnimation();
                this.m_flies[indexToAdd].PlayAnimation(ref this._mainScene, "fly_state2", true, false);
            }
            // Only the whole queued action releases the queue. On the last pick, the next
            // activator therefore waits for the unpicked reveals as well.
            queuedAction.Done += finishHandler;
            this.ActivatorToQueue(new Evtero.Actions.ActionActivator(this._game.FramePulse, queuedAction));
        }

        private void AddFinalVideo(Evtero.Scene.V1.VideoSceneObject finalVideo)
        {
            Utils.FixSlotCoordinateSystemPosition(finalVideo);
            // The origin is shifted by the root scene's position minus the video's own position
            // before the video becomes a child of _rootScene. The maximum DrawOrder puts it after
            // every other value.
            finalVideo.TransformModel.Origin = finalVideo.TransformModel.Origin + this._rootScene.TransformModel.Position - finalVideo.TransformModel.Position;
            finalVideo.DrawOrder = int.MaxValue;
            this._rootScene.AddChild(finalVideo);
        }

        private void ActivatorToQueue(Evtero.Actions.ActionActivator activator)
        {
            // An activator starts at once only when the queue is empty and none is running;
            // otherwise it waits for NextActivator.
            if ((this.m_activatorsQueue.Count <= 0) && (this.m_currentActivator == null))
            {
                this.m_currentActivator = activator;
                activator.Start();
            }
            else
            {
                this.m_activatorsQueue.Enqueue(activator);
            }
        }

        private void NextActivator()
        {
            // Called from each reveal's Done. The current slot is cleared first, so with an empty
            // queue the next ActivatorToQueue call starts immediately.
            this.m_currentActivator = null;
            if (this.m_activatorsQueue.Count > 0)
            {
                Evtero.Actions.ActionActivator activator = this.m_activatorsQueue.Dequeue();
                this.m_currentActivator = activator;
                activator.Start();
            }
        }

        protected override void UpdateTotalWinText()
        {
            this.m_picks.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(this.m_totalSelectionsAvailable);
            // The win is shown as a magnitude with comma separators, so a negative _totalWin2
            // would display without its sign.
            this._textTotalWin.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(Math.Abs(this._totalWin2));
        }

        protected override void PlayFinishSound(FinishResult result)
        {
            this._soundManager.Play("moveToWinScreen", false, false);
        }

        public override void Destroy()
        {
            // Fly activators, queued activators and the running activator are all stopped before
            // base.Destroy.
            using (List<Fly>.Enumerator flyEnumerator = this.m_flies.GetEnumerator())
            {
                while (flyEnumerator.MoveNext())
                {
                    flyEnumerator.Current.Dispose();
                }
            }
            this.m_flies.Clear();
            using (Queue<Evtero.Actions.ActionActivator>.Enumerator activatorEnumerator = this.m_activatorsQueue.GetEnumerator())
            {
                while (activatorEnumerator.MoveNext())
                {
                    activatorEnumerator.Current.Stop();
                }
            }
            this.m_activatorsQueue.Clear();
            if (this.m_currentActivator != null)
            {
                this.m_currentActivator.Stop();
                this.m_currentActivator = null;
            }
            base.Destroy();
        }

        private string GetButton(int index) => 
            string.Format(BUTTONS_PATTERN, index);

        protected override bool ShowStartUpScreen() => 
            true;

        protected override string GetSelectionsPattern(int forRound) => 
            "";

        /// <summary>
        /// This is always 24; it is the upper bound for the random highlight index in
        /// ProcessResponse.
        /// </summary>
        protected override int GetSelectionsAvailable(int forRound) => 
            0x18;

        /// <summary>
        /// For example, with _currRound 0 this gives bonusPath + "/round0/", the prefix for the
        /// scene file, head states and bonus video.
        /// </summary>
        protected override string GetRoundPath() => 
            (this._bonusPath + $"/round{this._currRound}/");

        protected override string GetFinishPath(int forRound, bool isWinning) => 
            (this._bonusPath + (isWinning ? "/win/" : "/lose/"));

        protected override bool AreSelectionsButtons() => 
            true;
    }
}
