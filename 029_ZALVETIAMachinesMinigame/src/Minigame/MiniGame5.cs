/*
 * Runs a four-round pick-a-prize bonus game on top of MiniGamePlugin. Each round's button, text
 * and sprite name patterns come from a RoundParams table indexed by round minus one. Create loads
 * the shared snow particles and global tweens. A server response reaches OnSelectionResponse,
 * which builds one showdown action per item through BuildShowdownAction, plays the user's pick
 * first and the others in parallel, and then either finishes or schedules GotoNextRound.
 * GotoNextRound builds the next scene on a worker task, posts it back to the game thread, animates
 * the transition and then disposes the old scene and its round content manager. _currRound,
 * _mainScene and the two video fields are shared across these steps: each showdown overwrites the
 * videos and the next transition hides them.
 */
namespace ZALVETIA.Machines.Minigame.MiniGame
{
    using Evtero;
    using Evtero.Actions;
    using Evtero.Components;
    using Evtero.Actions.Interval;
    using Evtero.Content;
    using Evtero.Resource.Scene.V1;
    using Evtero.Scene.V1;
    using Evtero.Scene.V1.Builders.V1;
    using Evtero.Scene.V2;
    using ReelsEngine.V2ToV3Migration;
    using Slots.Common;
    using Slots.Common.Screen;
    using Slots.Common.API.Model.Machine;
    using Slots.Common.Machines;
    using Slots.Common.Plugin;
    using System.Collections.Generic;
    using ZALVETIA.Machines.Shared;
    using System;
    using ParticleSceneObject = Evtero.Scene.V1.ParticleSceneObject;

    /// <summary>
    /// Monograph "Penguin Tales"
    /// </summary>
    public class MiniGame5 : MiniGamePlugin
    {
        /// <summary>
        /// Per-round settings, where index 0 is round 1. GetRoundsCount returns this array's
        /// length, so the number of entries is the number of rounds.
        /// </summary>
        private readonly RoundParams[] m_roundParams;

        //round specific properties
        private ActionBuilder m_actionBuilder;

        //actions
        private ActionActivator m_nextRoundActvtr;
        /// <summary>
        /// Activator for the reveal of one server response. It is recreated on every
        /// OnSelectionResponse and started through the dispatcher.
        /// </summary>
        private ActionActivator m_responseActvtr;
        /// <summary>
        /// Drives the snow particle system. It is created in Create but only started from Start on
        /// a restored game or from OnStartBtnPressed.
        /// </summary>
        private ActionActivator m_snowActvtr;
        /// <summary>
        /// Replaced on every ShowGlowSelectionsControl call by a new parallel glow over the current
        /// round's selection targets.
        /// </summary>
        private ActionActivator m_glowControlsActivator;

        //scene objects
        private ParticleSceneObject m_particle;

        //global animations
        private Animation m_bgAnimation;
        /// <summary>
        /// Loaded once in Create from the bonus path and reused by every GotoNextRound: the
        /// transition sprite tween, the background tween and the tween for the container of moved
        /// controls.
        /// </summary>
        private Animation m_bgTransitionAnimation;
        private Animation m_objectAnimation;
        private Animation m_animDesc;

        //videos
        private VideoSceneObject m_video;
        /// <summary>
        /// m_video holds the showdown video of the user's pick, and m_additionalVideo holds the
        /// looping follow-up video when a round has one. Both are overwritten by each user-selected
        /// BuildShowdownAction, and the next GotoNextRound hides them.
        /// </summary>
        private VideoSceneObject m_additionalVideo;

        /// <summary>
        /// Id pattern of the ice round's idle videos, numbered from 1, so control index 0 maps to
        /// "ice1.video".
        /// </summary>
        private const string PATTERN_VIDEO = "ice{0}.video";

        #region API

        /// <summary>
        /// Passes 1 and 5 to the base constructor and fills the round table: holes with 10 picks,
        /// ice with 6, penguins with 5 and homes with 4.
        /// </summary>
        public MiniGame5(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher,
            SlotsGame game,
            IContentManager commonContentManager)
            : base(1, 5, gameService, startParams, dispatcher, game, commonContentManager)
        {
            // Round 1 has no collect texts or collect sprite, and round 3 has no collect sprite.
            // The code that formats these patterns checks for null or skips the rounds that lack
            // them, since string.Format throws on a null format.
            this.m_roundParams = new RoundParams[]
            {
                 new RoundParams("hole{0}.button", 10,
                          "hole{0}selected.text", "hole{0}.text", null, null, null),

                          new RoundParams("ice{0}.button", 6,
                          "ice{0}selected.text", "ice{0}.text",
                          "ice{0}collectselected.textsprite", "ice{0}collect.textsprite", "cracked{0}.sprite"),

                          new RoundParams("penguin{0}.button", 5,
                          "penguin{0}selected.text", "penguin{0}.text",
                          "penguin{0}collectselected.textsprite", "penguin{0}collect.textsprite", null),

                          new RoundParams("home{0}.button", 4,
                          "home{0}selected.text", "home{0}.text",
                          "home{0}collectselected.textsprite", "home{0}collect.textsprite", "dark{0}.sprite"),
            };
        }

        /// <summary>
        /// Gets overall amount of rounds.
        /// </summary>
        private int GetRoundsCount()
        {
            // Four with the table built in the constructor. OnSelectionResponse compares the
            // current round against this value to decide whether to finish.
            return this.m_roundParams.Length;
        }

        protected override int GetSelectionsAvailable(int forRound)
        {
            // Rounds are 1-based, so round 2 reads index 1 and returns 6. Round 0 or any round
            // above the table length falls outside the array.
            return this.m_roundParams[forRound - 1].selectionsNum;
        }

        protected override string GetSelectionsPattern(int forRound)
        {
            // Same 1-based lookup, returning the pattern used to find the round's selection
            // buttons.
            return this.m_roundParams[forRound - 1].selectionBtnPattern;
        }

        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            // A losing result uses one shared folder under the bonus path. A winning result uses
            // the "win/" folder of the current round's path.
            if (!isWinning)
            {
                return this._bonusPath + "/lose/";
            }
            return this.GetRoundPath() + "win/";
        }

        /// <summary>
        /// Performs actions needed to create this plugin.
        /// </summary>
        public override void Create()
        {
            base.Create();

            // One builder shared by every tween built in this plugin. It is passed down to
            // BuildShowdownAction and the disappear helpers.
            this.m_actionBuilder = new ActionBuilder();

            // The container's size and draw order are used to place the snow.
            SceneObject container = this._mainScene.FindById<SceneObject>("container");

            // Package content manager for the snow and the four global tweens. Per-round assets
            // are loaded through _roundContentManager instead.
            IContentManager pkgContentManager = CreateManagedContentManager(this._game.Platform, this._globalContentManager, this.GetPackageName());

            //create snow
            this.m_particle = new ParticleSceneObject(this._game, pkgContentManager, "snow.pex");
            this._rootScene.AddChild(this.m_particle);
            this.m_particle.Initialize();
            // The emitter sits at the particle object's origin, and that origin is placed at the
            // horizontal middle of the container's top edge. For example, a container 1024 wide
            // puts it at (512, 0).
            this.m_particle.ParticleSystem.EmitterPosition = Vector2D.Zero;
            this.m_particle.TransformModel.Position = new Vector2D(container.Size.Width / 2f, 0);
            // One above the container, so the snow is drawn over the game objects.
            this.m_particle.DrawOrder = container.DrawOrder + 1;

            // Built here but not started; Start or OnStartBtnPressed starts it.
            this.m_snowActvtr = new ActionActivator(this._game.FramePulse,
                new ParticlesAction(this.m_particle.ParticleSystem));

            //global graphics
            this.m_animDesc = pkgContentManager.Load<Animation[]>(this._bonusPath + "/animation/selection.tween")[0];
            this.m_bgAnimation = pkgContentManager.Load<Animation[]>(this._bonusPath + "/animation/bg.tween")[0];
            this.m_bgTransitionAnimation = pkgContentManager.Load<Animation[]>
                (this._bonusPath + "/animation/bgtransition.tween")[0];
            this.m_objectAnimation = pkgContentManager.Load<Animation[]>(this._bonusPath + "/animation/objects.tween")[0];

            // A start message with a nonzero level amount is replayed through OnSelectionResponse
            // with its stored user selection. The reveal and the following finish or round change
            // then run as they would for a live response.
            if (this._bonusStartGameMessage != null && this._bonusStartGameMessage.levelAmount != 0)
            {
                this.OnSelectionResponse(this._bonusStartGameMessage, this._bonusStartGameMessage.userSelection);
            }
        }

        public override void Destroy()
        {
            this.m_actionBuilder = null;

            base.Destroy();
        }

        protected override void ShowFinishScreen(FinishResult result)
        {
            base.ShowFinishScreen(result);

            // Once the finish screen is shown, the snow is moved to draw order -1, below objects
            // drawn with a higher order.
            this.m_particle.DrawOrder = -1;
        }

        protected override SceneObject CenterScene(SceneObject scene)
        {
            // On iPad the scene is centered and fixed with the Utils helpers instead of the base
            // centering.
            if (Utils.IsIPad)
            {
                Utils.CenterScene(scene, this._game);
                Utils.FixSlotCoordinateSystemPosition(scene);
                return scene;
            }

            return base.CenterScene(scene);
        }

        private void ShowGlowSelectionsControl()
        {
            // Starts one parallel glow tween (m_animDesc) over every selectable target. In round 2
            // the glow goes on the ice idle videos rather than on the buttons.
            var actions = new List<AbstractIntervalAction>();
            var sceneObjectsList = new List<SceneObject>();

            AbstractIntervalAction finalAction;

            //bear and penguin
            if (this._currRound != 2)
            {
                // Reuses the control list itself; nothing is added to it in this branch.
                sceneObjectsList = this._selectionControls;
            }
            //ice
            else
            {
                for (int i = 0; i < this._selectionControls.Count; i++)
                {
                    // Looks up one idle video per control, numbered from 1 as in PATTERN_VIDEO.
                    sceneObjectsList.Add(this.Scene.FindById<SceneObject>(string.Format(PATTERN_VIDEO, i + 1)));
                }
            }

            // The loop count comes from _selectionControls, so the target list must hold at least
            // that many entries.
            for (int i = 0; i < this._selectionControls.Count; i++)
            {
                actions.Add(sceneObjectsList[i].BuildAction(this.m_animDesc, this.m_actionBuilder, this._game));
            }

            finalAction = new ParallelInterval(actions);

            this.m_glowControlsActivator = new ActionActivator(this._game.FramePulse, finalAction);
            this.AddActivator(this.m_glowControlsActivator, false);
            // The activator is registered without starting, then started here, so the glow begins
            // at once.
            this.m_glowControlsActivator.Start();

        }

        /// <summary>
        /// Transits to the next round.
        /// </summary>
        private void GotoNextRound()
        {
            // Reached through a delayed action, so the plugin may already be disposed by then.
            if (this.IsDisposed)
            {
                return;
            }
            ++this._currRound;
            Log.Debug("GotoNextRound: curr round = " + this._currRound);

            // After the last round the counter exceeds the table length. For example, after round
            // 4 it becomes 5, and the game finishes after a 2000 delay with a null result.
            if (this._currRound > this.GetRoundsCount())
            {
                Log.Debug("   oops.. all rounds played");
                this.Finish(null, 2000);
                return;
            }

            // Captured now so the transition's Done handler unloads the content manager that
            // belonged to the round being left.
            IContentManager prevContentMngr = this._roundContentManager;


            SceneObject prevScene = this._mainScene;
            SceneObject prevContainer = prevScene.FindById<SceneObject>("container");
            Size containerSize = prevContainer.Size;
            // The root scene takes the old container's size before the new scene is attached.
            this._rootScene.Size = containerSize;

            var controlsCount = this._selectionControls.Count;

            // The controls of the round being left are reparented into this new container, so
            // objectsAction can animate them as one object.
            var container = new SceneObject(this._game);
            prevContainer.AddChild(container);
            container.TransformModel.Position = new Vector2D(0f, 0f);
            container.Size = containerSize;

            //move controls to the new container :(
            for (int i = 0; i < controlsCount; i++)
            {
                //penguins like text and sprite are here
                if (this._currRound == 3)
                {
                    var video = prevScene.FindById<SceneObject>(string.Format(PATTERN_VIDEO, i + 1));
                    if (video.Parent != null)
                    {
                        video.Parent.RemoveChild(video);
                    }
                    container.AddChild(video);

                    //move collect text and sprite to parent
                    SceneObject collectSprite = prevScene.FindById<SceneObject>
                        (string.Format(this.m_roundParams[this._currRound - 2].spriteCollectPattern, i + 1));

                    if (collectSprite.Parent != null)
                    {
                        collectSprite.Parent.RemoveChild(collectSprite);
                    }

                    if (collectSprite.Visible)
                    {
                        container.AddChild(collectSprite);
                    }

                }
                else
                {
                    // In every other round the selection buttons themselves are moved.
                    if (this._selectionControls[i].Parent != null)
                    {
                        this._selectionControls[i].Parent.RemoveChild(this._selectionControls[i]);
                    }
                    container.AddChild(this._selectionControls[i]);
                }
            }

            SceneObject pBgScene = prevScene.FindById<SceneObject>("bgtransition.sprite");

            // Controls stay disabled until the transition's Done handler enables them.
            this.EnableControls(false);
            // Settings of the round being left, one index below the new round's index.
            var prevRoundParams = this.m_roundParams[this._currRound - 2];
            var objectsToHide = new List<SceneObject>(controlsCount * 4 + 4);

            objectsToHide.Add(this.m_video);
            objectsToHide.Add(prevScene.FindById<SceneObject>("frame.sprite"));
            objectsToHide.Add(prevScene.FindById<SceneObject>("infotext.textsprite"));
            objectsToHide.Add(prevScene.FindById<SceneObject>("totalwin.textsprite"));
            objectsToHide.Add(prevScene.FindById<SceneObject>("totalwin.text"));

            //hide previous video
            if (this._currRound == 3)
            {
                // Leaving the ice round also hides the looping follow-up video created by its
                // winning pick.
                objectsToHide.Add(this.m_additionalVideo);
            }


            for (int j = 1; j <= controlsCount; j++)
            {
                //first round has no collect texts
                if (this._currRound != 2)
                {
                    objectsToHide.Add(prevScene.FindById<SceneObject>(string.Format
                        (prevRoundParams.textCollectNotselectedPattern, j)));

                    objectsToHide.Add(prevScene.FindById<SceneObject>(string.Format
                       (prevRoundParams.textCollectSelectedPattern, j)));
                }

                objectsToHide.Add(prevScene.FindById<SceneObject>(string.Format
                    (prevRoundParams.textNotselectedPattern, j)));

                objectsToHide.Add(prevScene.FindById<SceneObject>(string.Format
                    (prevRoundParams.textSelectedPattern, j)));

            }

            // Three tweens run together: the transition sprite, the old background sprite, and the
            // container holding the moved controls.
            var transitionBgAction = pBgScene.BuildAction(this.m_bgTransitionAnimation, this.m_actionBuilder, this.Scene.Game);
            var bgAction = prevScene.FindById<SceneObject>("bg.sprite").BuildAction(this.m_bgAnimation, this.m_actionBuilder, this.Scene.Game);
            var objectsAction = container.BuildAction(this.m_objectAnimation, this.m_actionBuilder, this.Scene.Game);

            var transtion = new ParallelInterval(transitionBgAction, bgAction, objectsAction);

            // Everything collected above is hidden as soon as the transition begins.
            transtion.Beginning += () =>
            {
                foreach (var sceneObject in objectsToHide)
                {
                    MiniGamePlugin.SetVisibility(sceneObject, false);
                }
            };

            // When the transition ends, the old scene and its content manager are disposed and
            // controls are re-enabled. The glow follows 300 later, but only if the plugin has not
            // been disposed by then.
            transtion.Done += () =>
            {
                this._rootScene.RemoveChild(prevScene, ComponentRemoveMode.Dispose);
                prevScene.Dispose();
                prevContentMngr.UnLoad();
                prevContentMngr.Dispose();

                this.EnableControls(true);

                //avoid glow at first round
                if (this._currRound > 1)
                {
                    //glow action
                    this.BuildDelayedAction(() =>
                    {
                        if (!this.IsDisposed)
                        {
                            ShowGlowSelectionsControl();
                        }

                    }, 300);
                }
            };

            // The next scene is built for the already incremented _currRound on a thread-pool
            // task. It is given one draw order below the old scene, so the old scene stays on top
            // during the transition.
            SceneObject newScene = null;
            var buildTask = System.Threading.Tasks.Task.Run(() =>
            {
                newScene = this.BuildMainScene();
                newScene.DrawOrder = prevScene.DrawOrder - 1;
            });

            // Once the build task ends, the work moves to the game thread. There the new scene
            // becomes _mainScene and is attached, and the transition starts. If the plugin was
            // disposed in the meantime, none of this happens.
            buildTask.ContinueWith((t) =>
            {
                var typeName = this.GetType().FullName;
                var debugName = nameof(MiniGame5) + "." + nameof(GotoNextRound) + "()";
                MiniGamePlugin.Log.Debug("Lock debug: type = " + typeName + ". Method name = " + debugName + ". Entering SynchronizationContext.Post(), going to UI thread. Current thread ID = " + Environment.CurrentManagedThreadId);
                this._dispatcher.ToGameThreadAsync(() =>
                {
                    MiniGamePlugin.Log.Debug("Lock debug: type = " + typeName + ". Method name = " + debugName + ". SynchronizationContext.Post() started. Current thread ID = " + Environment.CurrentManagedThreadId);
                    if (!this.IsDisposed)
                    {
                        this._mainScene = newScene;

                        this.EnableControls(false);
                        // Refreshes the total win text for the scene that has just been built.
                        this.UpdateTotalWinText();

                        this._rootScene.AddChild(newScene);

                        this.m_nextRoundActvtr = new ActionActivator(this._game.FramePulse, transtion);
                        this.AddActivator(this.m_nextRoundActvtr, false);
                        this.m_nextRoundActvtr.Start();
                    }
                    MiniGamePlugin.Log.Debug("Lock debug: type = " + typeName + ". Method name = " + debugName + ". SynchronizationContext.Post() finished. Current thread ID = " + Environment.CurrentManagedThreadId);
                });
                MiniGamePlugin.Log.Debug("Lock debug: type = " + typeName + ". Method name = " + debugName + ". Exited SynchronizationContext.Post(). Current thread ID = " + Environment.CurrentManagedThreadId);
            });
        }

        /// <summary>
        /// Resumes the plugin operation.
        /// Actually is being called only after user confirmation about awarding.
        /// </summary>
        public override void Start()
        {
            base.Start();

            //resume in the middle of bonus game
            if (this._startParams.IsRestored && this.m_snowActvtr != null)
            {
                this.m_snowActvtr.Start();

                this.ShowGlowSelectionsControl();
            }

        }

        protected override void OnStartBtnPressed()
        {
            base.OnStartBtnPressed();

            this.BuildDelayedAction(() =>
            {
            }, 500);

            // Snow may be missing if Create has not built it yet, so it is started only when
            // present. The glow starts either way.
            if (this.m_snowActvtr != null)
            {
                this.m_snowActvtr.Start();
            }

            ShowGlowSelectionsControl();

        }

        #endregion

        #region Implementation of abstract MiniGamePlugin

        /// <summary>
        /// Builds a first game screen (only bonus game scene).
        /// </summary>
        /// <returns></returns>
        protected override SceneObject BuildMainScene()
        {
            // The base scene is built for _currRound, so callers must set the round before
            // calling.
            var scene = base.BuildMainScene();
            var roundParams = this.m_roundParams[this._currRound - 1];
            int itemsCount = roundParams.selectionsNum;

            // The transition sprite starts hidden, and the transition tween in GotoNextRound
            // animates it.
            var fOutBg = scene.FindById<SceneObject>("bgtransition.sprite");
            if (fOutBg != null)
            {
                MiniGamePlugin.SetVisibility(fOutBg, false);
            }

            switch (this._currRound)
            {
                // Ice round: hides the collect texts and collect sprites, initializes every idle
                // video, and posts each player start to the game thread. GotoNextRound calls this
                // method from a worker task.
                case 2:
                    for (int i = 1; i <= itemsCount; i++)
                    {
                        MiniGamePlugin.SetVisibility(scene.FindById<SceneObject>
                            (string.Format(roundParams.textCollectSelectedPattern, i)), false);
                        MiniGamePlugin.SetVisibility(scene.FindById<SceneObject>
                            (string.Format(roundParams.textCollectNotselectedPattern, i)), false);

                        MiniGamePlugin.SetVisibility(scene.FindById<SceneObject>
                            (string.Format(roundParams.spriteCollectPattern, i)), false);

                        //start idle video for the ice
                        var video = scene.FindById<VideoSceneObject>(string.Format(PATTERN_VIDEO, i));
                        video.Initialize();

                        // Items 3 and 6 get a skew of -180 on X plus a shift by their width.
                        // BuildShowdownAction applies the same treatment to the picked video for
                        // these items.
                        if (i == 3 || i == 6)
                        {
                            video.TransformModel.Skew = new Vector2D(-180, 0);
                            video.TransformModel.Position += new Vector2D(video.Size.Width, 0);
                        }

                        var typeName = this.GetType().FullName;
                        var debugName = nameof(MiniGame5) + "." + nameof(BuildMainScene) + "()";
                        MiniGamePlugin.Log.Debug("Lock debug: type = " + typeName + ". Method name = " + debugName + ". Entering SynchronizationContext.Post(), going to UI thread. Current thread ID = " + Environment.CurrentManagedThreadId);
                        this._dispatcher.ToGameThreadAsync(() =>
                        {
                            MiniGamePlugin.Log.Debug("Lock debug: type = " + typeName + ". Method name = " + debugName + ". SynchronizationContext.Post() started. Current thread ID = " + Environment.CurrentManagedThreadId);
                            video.VideoPlayer.Start();
                            MiniGamePlugin.Log.Debug("Lock debug: type = " + typeName + ". Method name = " + debugName + ". SynchronizationContext.Post() finished. Current thread ID = " + Environment.CurrentManagedThreadId);
                        });
                        MiniGamePlugin.Log.Debug("Lock debug: type = " + typeName + ". Method name = " + debugName + ". Exited SynchronizationContext.Post(). Current thread ID = " + Environment.CurrentManagedThreadId);
                    }


                    break;

                // The penguin round has no collect sprite, so only its collect texts are hidden.
                case 3:
                    for (int i = 1; i <= itemsCount; i++)
                    {
                        MiniGamePlugin.SetVisibility(scene.FindById<SceneObject>
                            (string.Format(roundParams.textCollectSelectedPattern, i)), false);
                        MiniGamePlugin.SetVisibility(scene.FindById<SceneObject>
                            (string.Format(roundParams.textCollectNotselectedPattern, i)), false);
                    }

                    break;
                // The home round hides both collect texts and the collect sprite of every item.
                // Round 1 hides nothing here.
                case 4:
                    for (int i = 1; i <= itemsCount; i++)
                    {
                        MiniGamePlugin.SetVisibility(scene.FindById<SceneObject>
                              (string.Format(roundParams.textCollectSelectedPattern, i)), false);
                        MiniGamePlugin.SetVisibility(scene.FindById<SceneObject>
                             (string.Format(roundParams.textCollectNotselectedPattern, i)), false);
                        MiniGamePlugin.SetVisibility(scene.FindById<SceneObject>
                           (string.Format(roundParams.spriteCollectPattern, i)), false);
                    }
                    break;

            }

            return scene;
        }

        /// <summary>
        /// Handles server response.
        /// </summary>
        /// <param name="response">Server response.</param>
        protected override void OnSelectionResponse(BonusLevelResponse response, int localSelection)
        {
            //disable controls
            this.EnableControls(false);

            // Current state is copied into locals, and the handlers below capture these copies
            // rather than the fields.
            int roundNum = this._currRound;
            RoundParams roundParams = this.m_roundParams[roundNum - 1];

            SceneObject scene = this._mainScene;
            IContentManager cManager = this._roundContentManager;
            ActionBuilder builder = this.m_actionBuilder;
            var game = this._game;
            var roundPath = this.GetRoundPath();

            //load animations
            var textDisappear = cManager.Load<Animation[]>(roundPath + "text_not_selected.tween")[0];
            var textAppear = cManager.Load<Animation[]>(roundPath + "text_selected.tween")[0];
            var objDisappear = cManager.Load<Animation[]>(roundPath + "obj_not_selected.tween")[0];

            AbstractIntervalAction userSelectedItem = null;

            var ritems = new List<AbstractIntervalAction>(this.GetSelectionsAvailable(roundNum) - 1);

            double currAmount = response.levelAmount;

            // Items come from the response's icon list, not from the round's selection count.
            int itemsCount = response.icons.Count;

            for (int i = 0; i < itemsCount; i++)
            {
                // The icon value is the item's amount; zero marks a losing item. It is passed on
                // as both amount and isWinning.
                int icon = (int)response.icons[i];
                // userSelection is compared against the 0-based icon index.
                bool isUserSelection = response.userSelection == i;
                bool isWinning = icon != 0;
                if (isUserSelection)
                {
                    userSelectedItem = this.BuildShowdownAction(i, isUserSelection, icon, isWinning, itemsCount, roundParams,
                  scene, textAppear, textDisappear, objDisappear,
                  cManager, builder, game);
                }
                else
                {
                    ritems.Add(this.BuildShowdownAction(i, isUserSelection, icon, isWinning, itemsCount, roundParams,
                        scene, textAppear, textDisappear, objDisappear,
                        cManager, builder, game));

                }
            }

            // Set before the reveal, so the total win text refreshed when the user's item finishes
            // already shows it.
            this._totalWin2 = response.amount;

            // A zero level amount means the user's pick lost this round.
            bool isLosing = currAmount == 0.0;

            // For example, round 2 of 4 with a nonzero amount gives false, and the next round
            // follows; round 4 always exits, and so does any losing round.
            bool exit = isLosing || !(roundNum < this.GetRoundsCount());

            AbstractIntervalAction sequence;

            //user selected item flip action first, after that all another
            if (userSelectedItem != null)
            {
                // The user's item plays through fully, then all other items reveal in parallel.
                // The total win text updates right after the user's item.
                sequence = new SequenceInterval(userSelectedItem, new ParallelInterval(ritems));
                userSelectedItem.Done += UpdateTotalWinText;
            }
            else
            {
                // With no icon matching the user selection, all items reveal at once.
                sequence = new ParallelInterval(ritems);
            }

            //common to all rounds handlers
            sequence.Done += () =>
            {
                //we are done!
                if (exit)
                {
                    this._soundManager.Stop("bg_music");
                    // Stops the background music and finishes after 2000 with the response's total
                    // win and bet, flagged as a win unless this pick lost.
                    this.Finish(new FinishResult(response.totalWin, (double)response.totalbet, !isLosing, false), 2000);
                }
                else
                {
                    //wait a little to avoid lags at last frame
                    this.BuildDelayedAction(this.GotoNextRound, 1000);
                }
            };

            // The reveal is registered but not started here.
            this.m_responseActvtr = new ActionActivator(game.FramePulse,
                new SequenceInterval(sequence));
            this.AddActivator(this.m_responseActvtr, false);

            var typeName = this.GetType().FullName;
            var debugName = nameof(MiniGame5) + "." + nameof(OnSelectionResponse) + "()";

            MiniGamePlugin.Log.Debug("Lock debug: type = " + typeName + ". Method name = " + debugName + ". Entering SynchronizationContext.Send(), going to UI thread. Current thread ID = " + Environment.CurrentManagedThreadId);
            // The reveal activator is started through the dispatcher on the game thread.
            this._dispatcher.ToGameThreadAsync(() =>
            {
                MiniGamePlugin.Log.Debug("Lock debug: type = " + typeName + ". Method name = " + debugName + ". SynchronizationContext.Send() started. Current thread ID = " + Environment.CurrentManagedThreadId);
                this.m_responseActvtr.Start();
                MiniGamePlugin.Log.Debug("Lock debug: type = " + typeName + ". Method name = " + debugName + ". SynchronizationContext.Send() finished. Current thread ID = " + Environment.CurrentManagedThreadId);
            });
            MiniGamePlugin.Log.Debug("Lock debug: type = " + typeName + ". Method name = " + debugName + ". Exited SynchronizationContext.Send(). Current thread ID = " + Environment.CurrentManagedThreadId);
        }

        /// <summary>
        /// Builds showdown action for the single item.
        /// </summary>
        AbstractIntervalAction BuildShowdownAction(int itemIndex,
            bool isUserSelection, int amount, bool isWinning,
            int totalItems, RoundParams roundParams, SceneObject scene,
            Animation animTextSelected, Animation animTextNotSelected, Animation animObjNotSelected,
            IContentManager cm, ActionBuilder actionBuilder, SlotsGame game)
        {
            // For the picked item, builds a sequence: the video step (paired with the boy sprite
            // fading when updatePos is set), an optional move tween, then the text. Any other item
            // gets its text tween in parallel with its control's exit. Names use itemNum, one
            // above the 0-based itemIndex.
            SceneObject text;
            int itemNum = itemIndex + 1;
            SceneObject currControl = this._selectionControls[itemIndex];
            var roundPath = this.GetRoundPath();
            AbstractIntervalAction action;


            if (isUserSelection)
            {
                var animList = new List<AbstractIntervalAction>(2);

                //1. update and animate text
                if (!isWinning && roundParams.textCollectSelectedPattern != null)
                {
                    text = scene.FindById(string.Format(roundParams.textCollectSelectedPattern, itemNum));
                }
                else
                {

                    text = (BitmapTextSceneObject)scene.FindById(string.Format(roundParams.textSelectedPattern, itemNum));
                    ((BitmapTextSceneObject)text).TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(amount);
                    text.TransformModel.Scale = GetScale(amount);
                }

                AbstractIntervalAction textAction = text.BuildAction(animTextSelected, actionBuilder, game);
                // The text is made visible only when its tween starts, because the end of this
                // method hides it.
                textAction.Beginning += () => { SetVisibility(text, true); };
                animList.Add(textAction);

                //2. animate winning
                string animVideoPath, animContainer;
                bool moveBoyToBack = false;
                bool updatePos = true;
                string nextVisualPath = null;
                string nextAnimPath = null;

                switch (this._currRound)
                {
                    //it's hole
                    default:
                        animVideoPath = roundPath + "win.bik";
                        animContainer = string.Format("hole{0}.placeholder", itemNum);
                        break;
                    //it's ice
                    case 2:
                        animContainer = string.Format("ice{0}.placeholder", itemNum);
                        if (itemNum == 3 || itemNum == 6)
                        {
                            moveBoyToBack = true;
                        }

                        animVideoPath = roundPath + (isWinning ? "win.bik" : "lose.bik");

                        if (!isWinning)
                        {
                            updatePos = false;

                        }
                        else
                        {
                            nextAnimPath = roundPath + string.Format("win{0}.tween", itemNum);
                            nextVisualPath = roundPath + "win_move.bik";
                        }
                        break;
                    //it's penguins
                    case 3:
                        // Penguins: items 1 to 3 use their own number and the skew; higher items
                        // count back from the end. With 5 items, item 4 uses 2 and item 5 uses 1.
                        // A loss also queues the looping lose video of that same number.
                        animContainer = string.Format("penguinwin{0}.placeholder", itemNum);
                        if (itemNum <= 3)
                        {
                            animVideoPath = roundPath + string.Format(isWinning ? "win{0}.bik" : "lose{0}.bik", itemNum);
                            moveBoyToBack = true;
                        }
                        else
                        {
                            animVideoPath = roundPath + string.Format(isWinning ? "win{0}.bik" : "lose{0}.bik", totalItems - itemNum + 1);
                        }

                        if (!isWinning)
                        {
                            if (itemNum <= 3)
                            {
                                nextVisualPath = roundPath + string.Format("lose{0}loop.bik", itemNum);
                            }
                            else
                            {
                                nextVisualPath = roundPath + string.Format("lose{0}loop.bik", totalItems - itemNum + 1);
                            }
                        }

                        break;
                    //its is bear
                    case 4:
                        // Home round: the placeholder depends on the result, and a loss leaves the
                        // boy sprite in place.
                        animContainer = string.Format(isWinning ? "home{0}.placeholder" : "bear{0}.placeholder", itemNum);
                        animVideoPath = roundPath + (isWinning ? "win.bik" : "lose.bik");
                        if (!isWinning)
                        {
                            updatePos = false;
                        }
                        break;
                }

                var soundPath = isWinning ? "item_win" : "item_lose";
                // The sound name joins the result and the round, for example "item_lose3" for a
                // loss in round 3, played without looping.
                this._soundManager.Play(soundPath + this._currRound, false);

                // A new video is created on every call, set not to loop, hidden, and attached to
                // the chosen placeholder until its action begins.
                this.m_video = new VideoSceneObject(game, cm, null);
                this.m_video.VideoName = animVideoPath;
                this.m_video.Initialize();

                if (moveBoyToBack)
                {
                    this.m_video.TransformModel.Skew = new Vector2D(-180, 0);
                    // Shifted by the video's frame width after the skew, as the idle ice videos
                    // are in BuildMainScene.
                    this.m_video.TransformModel.Position += new Vector2D(this.m_video.VideoPlayer.VideoDescription.FrameWidth, 0);
                }

                this.m_video.VideoPlayer.Loop = false;
                MiniGamePlugin.SetVisibility(this.m_video, false);

                scene.FindById<SceneObject>(animContainer).AddChild(this.m_video);

                var videoAction = new VideoAction(this.m_video.VideoPlayer);
                // When the video step begins, the video is shown, its player is started on the
                // game thread, and the idle object fades out. In round 2 that object is the ice
                // idle video; in round 3 it is the picked penguin control, faded by its own
                // activator.
                videoAction.Beginning += () =>
                {
                    MiniGamePlugin.SetVisibility(this.m_video, true);

                    var typeName = this.GetType().FullName;
                    var debugName = nameof(MiniGame5) + "." + nameof(BuildShowdownAction) + "()";
                    MiniGamePlugin.Log.Debug("Lock debug: type = " + typeName + ". Method name = " + debugName + ". Entering SynchronizationContext.Post(), going to UI thread. Current thread ID = " + Environment.CurrentManagedThreadId);
                    this._dispatcher.ToGameThreadAsync(() =>
                    {
                        MiniGamePlugin.Log.Debug("Lock debug: type = " + typeName + ". Method name = " + debugName + ". SynchronizationContext.Post() started. Current thread ID = " + Environment.CurrentManagedThreadId);
                        this.m_video.VideoPlayer.Start();
                        MiniGamePlugin.Log.Debug("Lock debug: type = " + typeName + ". Method name = " + debugName + ". SynchronizationContext.Post() finished. Current thread ID = " + Environment.CurrentManagedThreadId);
                    });
                    MiniGamePlugin.Log.Debug("Lock debug: type = " + typeName + ". Method name = " + debugName + ". Exited SynchronizationContext.Post(). Current thread ID = " + Environment.CurrentManagedThreadId);

                    //hide idle video
                    switch (this._currRound)
                    {
                        case 2:
                            this.MakeDisappear(scene.FindById<SceneObject>(string.Format(PATTERN_VIDEO, itemNum)),
                               cm, roundPath, actionBuilder, game);
                            break;
                        case 3:
                            this.MakeDisappear(currControl, cm, roundPath, actionBuilder, game);
                            break;
                    }
                };

                //move animation
                if (nextVisualPath != null)
                {
                    // The follow-up video loops and stays hidden until the main video ends. It is
                    // then shown and started, and the main video is hidden, in a later game-thread
                    // dispatch.
                    this.m_additionalVideo = new VideoSceneObject(game, cm, null);
                    this.m_additionalVideo.VideoName = nextVisualPath;
                    this.m_additionalVideo.Initialize();

                    if (moveBoyToBack)
                    {
                        this.m_additionalVideo.TransformModel.Skew = new Vector2D(-180, 0);
                        this.m_additionalVideo.TransformModel.Position += new Vector2D
                            (this.m_additionalVideo.VideoPlayer.VideoDescription.FrameWidth, 0);
                    }

                    this.m_additionalVideo.VideoPlayer.Loop = true;

                    MiniGamePlugin.SetVisibility(this.m_additionalVideo, false);
                    scene.FindById<SceneObject>(animContainer).AddChild(this.m_additionalVideo);

                    videoAction.Done += () =>
                    {
                        //start in next window frame
                        this._dispatcher.ToGameThreadAsync
                         (() =>
                          {
                              MiniGamePlugin.SetVisibility(this.m_additionalVideo, true);
                              this.m_additionalVideo.VideoPlayer.Start();

                              MiniGamePlugin.SetVisibility(this.m_video, false);

                          });
                    };

                    // Only ice wins set a move tween, and it runs on the follow-up video.
                    if (nextAnimPath != null)
                    {
                        Animation animMove = cm.Load<Animation[]>(nextAnimPath)[0];
                        var moveAction = this.m_additionalVideo.BuildAction(animMove, actionBuilder, game);

                        // Both inserts go to index 0, so the final order is the video step, then
                        // the move, then the text.
                        animList.Insert(0, moveAction);
                    }
                }

                if (updatePos)
                {
                    // The boy sprite fades in parallel with the video. It stays visible in rounds
                    // that set updatePos to false.
                    var disapperaAction = this.BuildDisappearAction(scene.FindById<SceneObject>("boy.sprite"), cm, roundPath, actionBuilder);

                    animList.Insert(0, new ParallelInterval(disapperaAction, videoAction));
                }
                else
                {
                    animList.Insert(0, videoAction);
                }

                action = new SequenceInterval(animList);
            }
            else
            {
                //if not selected amount == 0 we should use another control
                if (amount == 0 && roundParams.textCollectNotselectedPattern != null)
                {
                    text = scene.FindById(string.Format(roundParams.textCollectNotselectedPattern, itemNum));
                }
                else
                {
                    text = (BitmapTextSceneObject)scene.FindById
                    (string.Format(roundParams.textNotselectedPattern, itemNum));

                    ((BitmapTextSceneObject)text).TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(amount);
                    text.TransformModel.Scale = GetScale(amount);
                }

                AbstractIntervalAction textAction = text.BuildAction(animTextNotSelected, actionBuilder, game);
                textAction.Beginning += () => { SetVisibility(text, true); };

                AbstractIntervalAction controlAction;

                //disappear based on amount
                if (roundParams.spriteCollectPattern != null && (amount == 0 || this._currRound == 4))
                {
                    SceneObject notSelectedObj = scene.FindById(string.Format(roundParams.spriteCollectPattern, itemNum));

                    controlAction = this.BuildFastDisappearAction(this._currRound == 2 ?
                        scene.FindById<SceneObject>(string.Format(PATTERN_VIDEO, itemNum)) : currControl, cm, roundPath, actionBuilder);

                    controlAction.Beginning += () => { SetVisibility(notSelectedObj, true); };

                }
                else
                {
                    controlAction = currControl.BuildAction(animObjNotSelected, actionBuilder, game);
                }

                action = new ParallelInterval(textAction, controlAction);
            }

            // Every chosen text is made fully transparent and hidden here, so it only shows
            // through its tween's Beginning handler.
            var color = text.TransformModel.Color;
            color.A = 0;
            text.TransformModel.Color = color;
            SetVisibility(text, false);

            return action;
        }

        /// <summary>
        /// Builds fast disappear animation
        /// </summary>
        private AbstractIntervalAction BuildFastDisappearAction(SceneObject sceneObject, IContentManager cm, string roundPath, ActionBuilder actionBuilder)
        {
            // Loads the round's fast fade tween and hides the object once it completes, so it does
            // not stay at the tween's final state while visible.
            Animation animDisappear = cm.Load<Animation[]>(roundPath + "disappear_fast.tween")[0];

            var disappearAction = sceneObject.BuildAction(animDisappear, actionBuilder, this._game);
            disappearAction.Done += () => { SetVisibility(sceneObject, false); };

            return disappearAction;
        }

        /// <summary>
        /// Builds disappear animation
        /// </summary>
        private AbstractIntervalAction BuildDisappearAction(SceneObject sceneObject, IContentManager cm, string roundPath, ActionBuilder actionBuilder)
        {
            // Same as the fast version but with the round's regular disappear tween.
            Animation animDisappear = cm.Load<Animation[]>(roundPath + "disappear.tween")[0];

            var disappearAction = sceneObject.BuildAction(animDisappear, actionBuilder, this._game);
            disappearAction.Done += () => { SetVisibility(sceneObject, false); };

            return disappearAction;
        }

        /// <summary>
        /// Runs the disappear tween immediately on its own activator, outside the sequence
        /// currently being built.
        /// </summary>
        private void MakeDisappear(SceneObject sceneObject, IContentManager cm, string roundPath, ActionBuilder actionBuilder, SlotsGame game)
        {
            var activator = new ActionActivator(game.FramePulse, this.BuildDisappearAction(sceneObject, cm, roundPath, actionBuilder));
            this.AddActivator(activator, false);
            activator.Start();
        }

        /// <summary>
        /// Handles restore action for own properties.
        /// </summary>
        /// <param name="bonusStartGameMessage"></param>
        protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
        {
            // A bonus level of 0 is treated as round 1; any other value is used as the round
            // number directly.
            if ((int)bonusStartGameMessage.bonusLevel == 0)
            {
                this._currRound = 1;
            }
            else
            {
                this._currRound = (int)bonusStartGameMessage.bonusLevel;
            }

            // Restores the running total that UpdateTotalWinText displays.
            this._totalWin2 = bonusStartGameMessage.amount;
        }

        #endregion

        #region Utility

        /// <summary>
        /// Name patterns take the 1-based item number as {0}. A null pattern means the round has no
        /// such element.
        /// </summary>
        private class RoundParams
        {
            public readonly string selectionBtnPattern;
            public readonly string textSelectedPattern;
            public readonly string textNotselectedPattern;

            public readonly string textCollectSelectedPattern;

            public readonly string textCollectNotselectedPattern;
            public readonly string spriteCollectPattern;

            public readonly int selectionsNum;

            #region API

            public RoundParams(string selectionBtnPattern,
                int selectionsNum,
                string textSelectedPattern,
                string textNotselectedPattern,
                string textCollectSelectedPattern,
                string textCollectNotselectedPattern,
                string spriteCollectPattern)
            {
                this.selectionBtnPattern = selectionBtnPattern;
                this.selectionsNum = selectionsNum;
                this.textSelectedPattern = textSelectedPattern;
                this.textNotselectedPattern = textNotselectedPattern;

                this.textCollectSelectedPattern = textCollectSelectedPattern;
                this.textCollectNotselectedPattern = textCollectNotselectedPattern;
                this.spriteCollectPattern = spriteCollectPattern;
            }

            #endregion
        }

        #endregion
    }
}
