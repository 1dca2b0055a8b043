/*
 * Extends the base video slot plugin for slot 35: it rotates the streamed reel-spin loop, overlays
 * a scene on any stopped reel that shows only icon id 2, and plays a random-wild flipping
 * animation before the reels stop. When a spin result has randomWilds set, StopSpin adds a smoke
 * scene, runs the state-machine executor loaded in Create with a sequence of FlippingWildAction
 * steps, and calls the base StopSpin only when the executor reports the end. Scene objects built
 * for these effects are kept in m_objectsToRemove and disposed on entering any state other than
 * Initialization and in Destroy. Free-spin start and finish add and remove a separate background
 * scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame;
using ZALVETIA.Machines.VideoSlot;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Evtero;
using Evtero.Events;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using MinigameEngine.Infrastructure.Executor;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Actions.Interval;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.API.Model.Machine;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using Evtero.Content;
using Slots.Common.Utils;
using Evtero.Models;
using Evtero.AudioPlayers;
using Evtero.Actions;


namespace ZALVETIA.Machines.VideoSlot.Slot35.VideoSlot {
  using Slot = ZALVETIA.Machines.VideoSlot.VideoSlot.Slot;


    public class VideoSlot35 : VideoSlotPlugin
    {
        #region Private Fields

        /// <summary>
        /// Spin-state entries counted since the loop was last switched; once it reaches
        /// SpinsSoundMax, the next entry switches loops and restarts the count.
        /// </summary>
        private int m_spinSoundsCounter;
        /// <summary>
        /// Index of the spin loop in use, cycling 0, 1, 2; it fills the {0} of SpinSoundPattern.
        /// </summary>
        private int m_currentSpinBatchSound;
        private const string SpinSoundPattern = "ReelSpin{0}";
        private const int SpinsSoundMax = 30;
        /// <summary>
        /// Current spin loop player, created on demand by PlaySpinSpund, paused when the slot
        /// stops, and disposed when the loop changes or the plugin is destroyed.
        /// </summary>
        private AbstractPlayer m_spinsSound;
        private SceneObject m_freeSpinsBgScene;
        /// <summary>
        /// Executor read from slot/stateMachineExecutor.xml in Create; StopSpin runs the flipping
        /// animation through it when random wilds arrive.
        /// </summary>
        protected MiniGameExecute m_executor;
        /// <summary>
        /// Smoke scene of a random-wild spin in progress; set in StopSpin and cleared in
        /// OnSlotStopped, and Pause checks it to decide whether to pause the free-spins song.
        /// </summary>
        private SceneObject m_fogScene;

        /// <summary>
        /// Every scene object added for reel overlays and wild animations; ClearWildFlippingObjects
        /// removes and disposes each one and then empties the list.
        /// </summary>
        private readonly List<SceneObject> m_objectsToRemove = new List<SceneObject>();

        #endregion

        #region Public Fields

        #endregion

        #region Constructors

        public VideoSlot35(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory)
            : base(game, 35, gameService, userSettings, gameSession, dispatcher, uiFactory, true)
        {

        }

        #endregion

        #region Public Methods


        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            m_executor = new MiniGameExecute(Evtero.Xml.Xml.Load(m_contentManager.OpenStream("slot/stateMachineExecutor.xml")).Root);
        }

        protected override void FixSlotPositionForIpad(Slot slot)
        {
            //нужно подвинуть игровое поле вниз, иначе оно перекрываются информационным табло
            if (slot.Scene != null)
            {
                slot.Scene.TransformModel.Position = new Vector2D(slot.Scene.TransformModel.Position.X, slot.Scene.TransformModel.Position.Y + 36.00f);
            }
        }

        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot35(game, commonContentManager, _dispatcher);
        }

        /// <summary>
        /// Keeps one player per loop: a paused player resumes where it stopped, otherwise playback
        /// starts, and a new player is created only after OnEnterState has disposed and nulled the
        /// previous one.
        /// </summary>
        protected override void PlaySpinSpund()
        {
            if (m_spinsSound == null)
            {
                m_spinsSound = m_soundManager.CreateStreamedSound(String.Format(SpinSoundPattern, m_currentSpinBatchSound));
            }
            if (m_spinsSound != null)
            {
                if (m_spinsSound.State == Evtero.AudioPlayers.PlayerState.Paused)
                {
                    m_spinsSound.Resume();
                }
                else
                {
                    m_spinsSound.Play();
                }
            }
        }

        #endregion

        #region Event Handlers

        protected override void OnSlotStopped()
        {
            // Pausing rather than stopping lets the next spin resume the loop at the same point.
            if (m_spinsSound != null)
                m_spinsSound.Pause();

            base.OnSlotStopped();
            // Only the stop after the 30th spin of a batch sees the counter equal to
            // SpinsSoundMax, so the station-change sound plays just before OnEnterState switches
            // to the next loop.
            if (m_spinSoundsCounter == SpinsSoundMax)
            {
                m_soundManager.PlayStreamedSound(String.Format("StationChange{0}", StaticRandom.Instance.Next(1,3)), false);
            }
            // After a random-wild spin the smoke scene returns to its default state, the
            // free-spins song paused in StopSpin resumes, and the reference is dropped; the scene
            // itself is disposed later through m_objectsToRemove.
            if (m_fogScene != null)
            {
                m_fogScene.StateMachine.SendEvent(new ParamEvent<string>("default"));
                if (_freeSpinsLoopingSong != null)
                    _freeSpinsLoopingSong.Resume();
                m_fogScene = null;
            }
        }

        public override void Pause(bool pause)
        {
            base.Pause(pause);
            if (m_fogScene != null && _freeSpinsLoopingSong != null)
            {
                _freeSpinsLoopingSong.Pause();
            }
            if (m_spinsSound != null)
            {
                m_spinsSound.Pause();
            }
        }

        protected override void OnFreeSpinsPopupClosed()
        {
            if (m_slot != null)
            {
                m_slot.ClearLines();
            }
            base.OnFreeSpinsPopupClosed();
        }

        /// <summary>
        /// Looks at the distinct icons left on the reel that just stopped; when all of them have id
        /// 2, for example [2, 2, 2] but not [2, 5, 2], the stackedwild scene is added to that reel,
        /// tracked for disposal and sent to its anim state.
        /// </summary>
        protected override void OnReelStopped(int reelIndex)
        {
            var reelSceneObject = m_slot.ReelsSceneObjects[reelIndex];
            var iconIds = reelSceneObject.DisplayedIcons.Distinct().ToList();
            if ((iconIds.Count == 1) && (iconIds.FirstOrDefault() == 2))
            {
                var wildScene = BuildAditionalScene("stackedwild");
                reelSceneObject.AddChild(wildScene);
                m_objectsToRemove.Add(wildScene);
                wildScene.StateMachine.SendEvent(new ParamEvent<string>("anim"));

            }

        }


        /// <summary>
        /// Without random wilds this goes straight to the base. With them, the base StopSpin waits
        /// until the executor finishes the flippingWildAnim run on the smoke scene, so the reels
        /// stop only after the wild animation.
        /// </summary>
        protected override void StopSpin(SpinGameResponse spinResult, bool force)
        {
            if ((spinResult != null) && (spinResult.spinResult.randomWilds))
            {
                var placeholder = m_scene.FindById<SceneObject>("smoke.placeholder");
                m_fogScene = BuildAditionalScene("smoke");
                placeholder.AddChild(m_fogScene);
                m_objectsToRemove.Add(m_fogScene);

                // The flipping actions reach the executor as a dynamic action named
                // WildFlippingAction wrapped in a sequence, so the black-square path plays before
                // the white one.
                var msg = new RoundMessage(MessageResult.OK);
                msg.DynamicActions.Add("WildFlippingAction",
                    new SequenceInterval(BuildFlippingAnimation(spinResult.spinResult)));
                // Declared before assignment so the lambda can unsubscribe itself; it runs once,
                // cleans up the executor and then lets the base stop the reels.
                EventHandler<ExecuteArgs> onExecuteEnded = null;
                onExecuteEnded = (sender, args) =>
                {
                    m_executor.OnExecuteEnded -= onExecuteEnded;
                    m_executor.CleanUp(false);
                    base.StopSpin(spinResult, force);
                };
                m_executor.OnExecuteEnded += onExecuteEnded;
                m_executor.Execute(new Evtero.Scene.V2ToV3Migration.Node2SceneObject(m_game, m_fogScene), "flippingWildAnim", msg);

                // The free-spins song stays silent during the animation; OnSlotStopped resumes it.
                if (_freeSpinsLoopingSong != null)
                    _freeSpinsLoopingSong.Pause();
            }
            else
            {
                base.StopSpin(spinResult, force);
            }

        }

        /// <summary>
        /// Collects every cell with id 2 from viewReels, read as [row][column], and splits them by
        /// checkerboard colour: (x + y) even goes to the black set, odd to the white set, so (0,0)
        /// and (1,1) are black and (1,0) is white. Each set gets its own path from
        /// FlippingPathFinder and, when that path is not empty, its own FlippingWildAction, black
        /// first.
        /// </summary>
        private List<AbstractIntervalAction> BuildFlippingAnimation(SpinResult spinResult)
        {
            var result = new List<AbstractIntervalAction>();
            var grid = spinResult.viewReels;

            var nodesFromBlackStamps = new List<Node>();
            var nodesFromWhiteStamps = new List<Node>();
            
            for (int y = 0; y < Slot.IconsCount; y++)
            {
                for (int x = 0; x < Slot.ReelsCount; x++)
                {
                    if (grid[y][x] == 2)
                    {
                        if ((x+y) %2 == 0)
                        {
                            nodesFromBlackStamps.Add(new Node(x,y, true));
                        }
                        else
                        {
                            nodesFromWhiteStamps.Add(new Node(x, y, true));
                        }
                    }
                }
            }

            
            var pathFinder = new FlippingPathFinder();
            var whitePath = pathFinder.CalculateFlippingPath(nodesFromWhiteStamps);
            var blackPath = pathFinder.CalculateFlippingPath(nodesFromBlackStamps);

            if (blackPath.Count > 0)
            {
                var movingScene = CreateFlippingWildAnimation(blackPath);
                result.Add(new FlippingWildAction(blackPath, movingScene));
            }
            if (whitePath.Count > 0)
            {
                var movingScene = CreateFlippingWildAnimation(whitePath);
                result.Add(new FlippingWildAction(whitePath, movingScene));
            }
            // Starting at index 1 attaches a random flipping sound only to the second action, so
            // when just one path exists no sound is attached here.
            for (int i = 1; i < result.Count; i++)
            {
                result[i].Beginning += () =>
                {
                    m_soundManager.PlayStreamedSound(String.Format("flipping_wild{0}", StaticRandom.Instance.Next(1, 4)), false);
                };
            }

            return result;
        }

        /// <summary>
        /// The background scene goes under freespins.placeholder before the base starts free spins;
        /// OnFreeSpinsFinished removes and disposes this same object, so it relies on this handler
        /// having run.
        /// </summary>
        protected override void OnFreeSpinsStarted()
        {
            var placeholder = m_scene.FindById<SceneObject>("freespins.placeholder");
            m_freeSpinsBgScene = BuildFreeSpinsBgScene();
            placeholder.AddChild(m_freeSpinsBgScene);
            base.OnFreeSpinsStarted();
        }

        protected override void OnFreeSpinsFinished()
        {
            var placeholder = m_scene.FindById<SceneObject>("freespins.placeholder");
            placeholder.RemoveChild(m_freeSpinsBgScene, Evtero.Components.ComponentRemoveMode.JustRemove);
            m_freeSpinsBgScene.Dispose();
            base.OnFreeSpinsFinished();
        }

        /// <summary>
        /// Any state change except Initialization first disposes the overlays and animations of the
        /// previous spin. On the 31st Spin entry of a batch the counter is at 30, so the loop index
        /// moves on (wrapping from 2 to 0), the old player is disposed and nulled, and
        /// PlaySpinSpund later creates the next loop.
        /// </summary>
        protected override void OnEnterState(VideoSlotPluginState videoSlotPluginState)
        {
            if (videoSlotPluginState != VideoSlotPluginState.Initialization)
            {
                ClearWildFlippingObjects();
            }

            if (videoSlotPluginState == VideoSlotPluginState.Spin)
            {
                if (m_spinSoundsCounter >= SpinsSoundMax)
                {
                    m_spinSoundsCounter = 0;
                    m_currentSpinBatchSound++;
                    if (m_currentSpinBatchSound >= 3)
                    {
                        m_currentSpinBatchSound = 0;
                    }
                    if (m_spinsSound != null)
                    {
                        m_spinsSound.Dispose();
                        m_spinsSound = null;
                    }
                }
                m_spinSoundsCounter++;
            }

            base.OnEnterState(videoSlotPluginState);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Unlike BuildAditionalScene, this loads the fixed scene2 resource, gives it its own id
        /// and does not call Initialize.
        /// </summary>
        private SceneObject BuildFreeSpinsBgScene()
        {
            var builder = new SceneBuilder(m_game, m_contentManager);
            var resource = m_contentManager.Load<SceneResource>("slot_addition/scene2.object");
            var result = builder.BuildSceneObject<SceneObject>("root", resource);
            result.TransformModel.Position = Vector2D.Zero;
            result.Id = "freeSpinsBgScene";
            return result;
        }

        /// <summary>
        /// Builds the moving wild for a path and places it over the cell of the path's second node,
        /// so a path needs at least two nodes. Placeholders are named slot{row}{column} counting
        /// from 1, so node X 2, Y 0 gives slot13.placeholder.
        /// </summary>
        private FlippingWildSceneObject CreateFlippingWildAnimation(List<Node> path)
        {
            var animationContainer = Scene.FindById<SceneObject>("container");
            var moveAnimationScene = BuildAditionalScene("flip");
            var stampAnimationScene = BuildAditionalScene("wild");
            var initNode = path[0];
            var nexIndex = 1;
            var movePlaceholder =
                m_scene.FindById<SceneObject>(String.Format("slot{0}{1}.placeholder", path[nexIndex].Y + 1,
                    path[nexIndex].X + 1));
            var movePlaceHolderTM = movePlaceholder.TransformModel;
            
            var movingScene = new FlippingWildSceneObject(
                m_game,
                m_contentManager,
                stampAnimationScene,
                moveAnimationScene, 
                path[0].InitState);
            movingScene.Offset = CalculateWildAnimationOffset();
            movePlaceHolderTM.Position =
                new Vector2D(movePlaceHolderTM.Position.X,movePlaceHolderTM.Position.Y);
            // Placeholder position minus origin plus half its size is its centre; the moving scene
            // takes the same size and is positioned so its own centre lies on that point.
            Vector2D placeholderPosition =movePlaceHolderTM.Position - new Vector2D (movePlaceHolderTM.Origin) +
                                          new Vector2D(movePlaceholder.Size.Width*0.5f, movePlaceholder.Size.Height*0.5f);
            movingScene.Size = movePlaceholder.Size;
            movingScene.TransformModel.Position =  new Vector2D(placeholderPosition.X - movingScene.Size.Width * 0.5f, 
                placeholderPosition.Y - movingScene.Size.Height *0.5f);
            

            // A first node outside the grid shifts the start one cell plus one gap further out on
            // that side, so the scene enters from off the board; a first node inside the grid
            // leaves it on the second node's cell.
            if (initNode.X >= Slot.ReelsCount)
            {
                movingScene.TransformModel.Position = new Vector2D(
                    movingScene.TransformModel.Position.X + movingScene.Size.Width + movingScene.Offset.X,
                    movingScene.TransformModel.Position.Y);

            }
            else if (initNode.X < 0)
            {
                movingScene.TransformModel.Position = new Vector2D(
                    movingScene.TransformModel.Position.X - movingScene.Size.Width - movingScene.Offset.X,
                    movingScene.TransformModel.Position.Y);
            }
            else if (initNode.Y >= Slot.IconsCount)
            {
                movingScene.TransformModel.Position = new Vector2D(
                    movingScene.TransformModel.Position.X,
                    movingScene.TransformModel.Position.Y + movingScene.Size.Height + movingScene.Offset.Y);
            }
            else if (initNode.Y < 0)
            {
                movingScene.TransformModel.Position = new Vector2D(
                    movingScene.TransformModel.Position.X,
                    movingScene.TransformModel.Position.Y - movingScene.Size.Height - movingScene.Offset.Y);
            }
            // Topmost draw order keeps it above the stamps left by FlippingMovementFinished, which
            // use one less.
            movingScene.DrawOrder = int.MaxValue;
            animationContainer.AddChild(movingScene);
            m_objectsToRemove.Add(movingScene);

            movingScene.MovementFinished += FlippingMovementFinished;
            return movingScene;
        }

       /// <summary>
       /// Gap between neighbouring cells: horizontal from slot11 to slot12, vertical from slot11 to
       /// slot21, each minus the first cell's size. Example: slot11 at x 100 with width 150 and
       /// slot12 at x 260 give an X gap of 10.
       /// </summary>
       Vector2D CalculateWildAnimationOffset()
        {
            var TopLeftTile = m_scene.FindById<SceneObject>(String.Format("slot{0}{1}.placeholder", 1, 1));
            var TopRightTile = m_scene.FindById<SceneObject>(String.Format("slot{0}{1}.placeholder", 1, 2));
            var BottomLeftTile = m_scene.FindById<SceneObject>(String.Format("slot{0}{1}.placeholder", 2, 1));
            return new Vector2D(TopRightTile.TransformModel.Position.X - TopLeftTile.TransformModel.Position.X - 
                                TopLeftTile.Size.Width,
                BottomLeftTile.TransformModel.Position.Y - TopLeftTile.TransformModel.Position.Y - 
                TopLeftTile.Size.Height);
        }

        /// <summary>
        /// For a node with a stamp, leaves a wild scene of the moving model's size at its current
        /// position, one draw order below the moving scene and tracked for disposal.
        /// </summary>
        private void FlippingMovementFinished(Node node, SceneObject model)
        {
            if (node.HasStamp)
            {
                var animationContainer = Scene.FindById<SceneObject>("container");
                var wildScene = BuildAditionalScene("wild");
                wildScene.Size = model.Size;
                wildScene.TransformModel.Position = model.TransformModel.Position;
                wildScene.DrawOrder = int.MaxValue - 1;
                animationContainer.AddChild(wildScene);
                m_objectsToRemove.Add(wildScene);
                wildScene.StateMachine.SendEvent(new ParamEvent<string>("default"));
            }
        }

        /// <summary>
        /// Loads slot_addition/{name}.object, builds its root at the origin with the name as id,
        /// and initialises it before returning; callers send state events to the result right
        /// after.
        /// </summary>
        private SceneObject BuildAditionalScene(string name)
        {
            var builder = new SceneBuilder(m_game, m_contentManager);
            var resource = m_contentManager.Load<SceneResource>(String.Format("slot_addition/{0}.object", name));
            var result = builder.BuildSceneObject<SceneObject>("root", resource);
            result.TransformModel.Position = Vector2D.Zero;
            result.Id = name;
            result.Initialize();
            return result;
        }

        /// <summary>
        /// Disposing each object and then clearing the list keeps a later call from touching the
        /// same objects again.
        /// </summary>
        private void ClearWildFlippingObjects()
        {
            if (m_objectsToRemove != null)
            {
                foreach (var sceneObject in m_objectsToRemove)
                {
                    sceneObject.RemoveFromParentAndDispose();
                }
                m_objectsToRemove.Clear();
            }
        }

        #endregion

        #region Overrides of BaseMinigame

        /// <summary>
        /// Releases the spin player and the executor, then clears the tracked scene objects before
        /// handing over to the base.
        /// </summary>
        public override void Destroy()
        {
            if (m_spinsSound != null)
            {
                m_spinsSound.Dispose();
            }
            if (m_executor != null)
            {
                m_executor.Dispose();

            }
            ClearWildFlippingObjects();
            base.Destroy();
        }

        #endregion


    }
}
