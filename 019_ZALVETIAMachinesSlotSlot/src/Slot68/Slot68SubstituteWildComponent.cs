/*
 * After a winning spin, turns the cells whose symbol id is above 17 into icon WILD_GIFT_ICON_ID
 * through a santa animation, but only when SANTA_ID is in view. Run collects those cells and
 * starts the santa holder. When the holder finishes, a gift object flies from cell to cell,
 * substituting and hiding each entity, and finally the santa cell is replaced as well. The
 * runner's awaiter is referenced before the animation and released only after the whole sequence,
 * so the runner waits for it. When the reels next begin stopping, every entity is made visible
 * again.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Fsm;
using Evtero.Xml;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using Evtero.Actions;
using Evtero.Events;
using ZALVETIA.Machines.Slot.Components;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using XLog;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using Evtero.Components;
using System;
using Slots.Common.Utils.AnimatePropertyActions;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using Slots.Common.Machines;


namespace ZALVETIA.Machines.Slot.Slot.Slot68
{
    class Slot68SubstituteWildComponent : SubstituteWildComponent, IRunnerComponent
    {
        /// <summary>
        /// Cells collected by GetWildList. Position.Item1 is the outer viewReels index i and Item2
        /// the inner index j; placement uses Item2 along X and Item1 along Y.
        /// </summary>
        List<IconInfo> _wildIcons = new List<IconInfo>();

        IconInfo _santaIcon = new IconInfo();

        private class IconInfo
        {
            public Tuple<int, int> Position { get; set; }
            public int Id;
        }

        private Evtero.Scene.V2.SceneObject _iconRendererObject;
        private IReelsConfig _reelConfig;        
        private SceneObject _flyingScene;
        private SceneObject _giftContainer;
        private SceneObject _scene;
        private ActionActivator _actionActivator;
        private SlotFeatureHolder _featureHolder;
        private GraphicsSlotGame<BaseReelsGame> _gameScene;
        /// <summary>
        /// Index of the next icon to substitute. The move Done handlers read this counter instead
        /// of the loop variable, because a C# for loop shares one i across all iterations.
        /// </summary>
        private int _currentIconInfoId;
        private Awaiter<bool> _awaiter;
        private IResourceFactory _resourceFactory;

        private const string SANTA_OBJECT_NAME = "slot/santa.object";
        private const string GIFT_OBJECT_NAME = "slot/item.object";

        private const string WILD_STATE = "wild";
        private const string GIFT_GET_STATE = "get";
        private const string DEFAULT_STATE = "default";
        private const string GIFT_STATE = "gift";

        private const string SANTA_SOUND_STATE = "wild_snd";

        private const string GIFT_ITEM = "item_gift_star";

        private const string GIFT_HOLDER = "Gift_pos";

        private const int SANTA_ID = 16;
        private const int WILD_GIFT_ICON_ID = 29;
        private const int WILD_SANTA_ICON_ID = 30; 

        /// <summary>
        /// Duration of each gift flight in milliseconds.
        /// </summary>
        private const int FLY_DURATION = 500;


        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            _iconRendererObject = (Evtero.Scene.V2.SceneObject)MachineEnvironment.AnimIconRenderObject;
            _reelConfig = MachineEnvironment.ReelConfig; 
        }        

        public override void Load(LoadContext context)
        {
            base.Load(context);            
            _resourceFactory = context.ResourceFactory;
            _scene = context.Scene as Evtero.Scene.V2.SceneObject;
            _gameScene = context.GameScene as GraphicsSlotGame<BaseReelsGame>;

        }

        public override void Unload(LoadContext context)
        {
            _scene = null;
            _gameScene = null;
            base.Unload(context);
        }      

        /// <summary>
        /// Removing the handler before adding it keeps a single subscription if Initialize runs
        /// more than once.
        /// </summary>
        public override void Initialize()
        {
            _reelsGame.GameLogic.Stopping.Entering -= OnStoppingEntering;
            _reelsGame.GameLogic.Stopping.Entering += OnStoppingEntering;
        }

        public override void Deinitialize()
        {
            _reelsGame.GameLogic.Stopping.Entering -= OnStoppingEntering;
            base.Deinitialize();
        }

        /// <summary>
        /// Shows every entity as the reels start stopping, undoing the hides made by the previous
        /// substitution.
        /// </summary>
        private void OnStoppingEntering()
        {
            foreach (var ent in _reelsGame.ReelEngine.EntitiesEngine.GetAllEntities().Array)
                _reelsGame.ReelEngine.SetVisible(ent, true);
        }

        /// <summary>
        /// Toggles visibility for cells holding SANTA_ID or an id above 17; the entity lookup takes
        /// (j, i), matching how substitution is addressed.
        /// </summary>
        private void SetVisible(bool visible)
        {
            var viewReels = SpinResult.viewReels;

            for (int i = 0; i < viewReels.Count; i++)
            {
                for (int j = 0; j < viewReels[i].Count; j++)
                {
                    var symbolId = viewReels[i][j];

                    var entity = _reelsGame.ReelEngine.GetStopedEntity(j, i);

                    if (symbolId == SANTA_ID || symbolId > 17)
                        if (entity != null)
                            _reelsGame.ReelEngine.SetVisible(entity, visible);
                }
            }
        }

        /// <summary>
        /// Without win lines nothing is stored or referenced, and the runner is not held.
        /// _wildIcons is rebuilt on every winning run.
        /// </summary>
        public void Run(Awaiter<bool> awaiter)
        {
            if (SpinResult.winLines.Count == 0)
                return;

            _awaiter = awaiter;
                        
            var viewReels = SpinResult.viewReels;
            _wildIcons = GetWildList(viewReels);

            if (_wildIcons.Any())
                ProcessRandomWild(viewReels);
        }

        /// <summary>
        /// When santa is absent the method returns before AddRef, so the runner is not kept
        /// waiting. Any previous holder is disposed before a new one is created.
        /// </summary>
        private void ProcessRandomWild(List<List<int>> viewReels)
        {
            var santaPosition = SlotFeatureHolder.FindSpecialSymbol(viewReels, SANTA_ID);
            if (santaPosition.Item1 < 0)
                return;                

            _awaiter.AddRef();
            if (santaPosition != null)
                _santaIcon = new IconInfo() { Position = santaPosition, Id = SANTA_ID };
            if (_featureHolder != null)
                _featureHolder.Dispose();
            _featureHolder = new SlotFeatureHolder(SANTA_OBJECT_NAME, _scene, _resourceFactory, MachineEnvironment.SlotParams.SceneVersion);
            _featureHolder.OnAnimStart += OnSantaAppear;
            _featureHolder.OnAnimDone += OnSantaShowed;

            var pos = _iconRendererObject.TransformModel.Position + new Evtero.Vector2D(_reelConfig.SymbolSize.X * 2, 0);
            // Santa's Item1 becomes the state suffix, so santa at outer index 3 starts state
            // "wild3".
            _featureHolder.Start(pos, WILD_STATE + santaPosition.Item1);
        }

        /// <summary>
        /// Starts the object's state machine and makes it visible before it is attached, so the
        /// first state events can be handled.
        /// </summary>
        private SceneObject LoadGift(string name)
        {
            var sceneObject = _resourceFactory.Load<SceneObject>(name);
            sceneObject.StateMachine.Start();
            sceneObject.Visible = true;
            return sceneObject;
        }

        /// <summary>
        /// Builds a sequence with two steps per icon: a timed trigger of the "get" state that lasts
        /// as long as that state's enter action, then a linear flight to the cell. An optional
        /// collapse of the santa holder follows. startPos converts the icon renderer's world
        /// position into gift-container coordinates and adds half a symbol to reach the cell
        /// centre, for example +(50, 40) for a 100×80 symbol.
        /// </summary>
        private void LaunchActions()
        {
            _currentIconInfoId = 0;
            var actions = new List<AbstractIntervalAction>();
            var flyState = _flyingScene.StateMachine.FindStateById<AbstractState>(GIFT_GET_STATE);
            var startPos = _giftContainer.CalculateWorldToLocal(_iconRendererObject.TransformModel.WorldTransform.Position) + new Evtero.Vector2D(_reelConfig.SymbolSize.X * 0.5f, _reelConfig.SymbolSize.Y * 0.5f);
            _flyingScene.TransformModel.Position = new Evtero.Vector2D();
            _flyingScene.FindById<SceneObject>(GIFT_ITEM).StateMachine.SendEvent(new ParamEvent<string>(GIFT_STATE));

            for (var i = 0; i < _wildIcons.Count; i++)
            {
                actions.Add(new TimedIntervalAction(new FuncIntervalAction(() => _flyingScene.StateMachine.SendEvent(new ParamEvent<string>(GIFT_GET_STATE))), flyState.EnterAction.DurationInMilliseconds));
                // For an icon at (1, 3) with 100×80 symbols, the target is startPos + (300, 80).
                var pos = startPos + new Evtero.Vector2D(_reelConfig.SymbolSize.X * _wildIcons[i].Position.Item2, _reelConfig.SymbolSize.Y * _wildIcons[i].Position.Item1);
                var action = new MoveToPositionAction(_flyingScene, pos, 0);
                action.DurationInMilliseconds = FLY_DURATION;

                // Linear interpolation: at normTime 0.5 the gift is halfway between a and b.
                var intpMoveAction = action.WithInterpolateFunction((a, b, normTime) => a + (b - a) * normTime);
                // Runs after each flight in list order. It resets the gift to the default state at
                // the container origin, replaces that cell's symbol with WILD_GIFT_ICON_ID and
                // hides the stopped entity.
                intpMoveAction.Done += () =>
                {
                    _flyingScene.StateMachine.SendEvent(new ParamEvent<string>(DEFAULT_STATE));
                    _flyingScene.TransformModel.Position = new Evtero.Vector2D();
                    _reelsGame.ReelEngine.SubstituteEntity(_wildIcons[_currentIconInfoId].Position.Item2, _wildIcons[_currentIconInfoId].Position.Item1, _wildIcons[_currentIconInfoId].Id, WILD_GIFT_ICON_ID);
                    var ent = _reelsGame.ReelEngine.GetStopedEntity(_wildIcons[_currentIconInfoId].Position.Item2, _wildIcons[_currentIconInfoId].Position.Item1);
                    _reelsGame.ReelEngine.SetVisible(ent, false);
                    _currentIconInfoId++;

                };
                actions.Add(intpMoveAction);
            }

            // The "collaps" state's enter action is appended only when the holder, its state
            // machine and the state all exist, so it plays after every flight.
            if (_featureHolder != null && _featureHolder.Holder != null && _featureHolder.Holder.GetStateMachine() != null)
            {
                var collapseState = _featureHolder.Holder.GetStateMachine().FindStateById("collaps");
                if (collapseState != null)
                    actions.Add(collapseState.EnterAction);
            }

            var seq = new SequenceInterval(actions);
            // After the sequence, the santa cell is substituted and hidden, the holder is hidden,
            // and the awaiter is released to match the AddRef in ProcessRandomWild.
            seq.Done += () =>
            {
                _reelsGame.ReelEngine.SubstituteEntity(_santaIcon.Position.Item2, _santaIcon.Position.Item1, _santaIcon.Id, WILD_GIFT_ICON_ID);
                var ent = _reelsGame.ReelEngine.GetStopedEntity(_santaIcon.Position.Item2, _santaIcon.Position.Item1);
                _reelsGame.ReelEngine.SetVisible(ent, false);
                _featureHolder.Hide();

                _awaiter.Release();
                _awaiter = null;
                _currentIconInfoId = 0;
            };
            // The sequence advances on the scene game's frame pulse.
            _actionActivator = new ActionActivator(_scene.Game.FramePulse, seq);
            _actionActivator.Start();
        }
                

        /// <summary>
        /// Unsubscribes so the santa sound is posted only once for this holder.
        /// </summary>
        private void OnSantaAppear(GameComponent holder)
        {
            if (_featureHolder != null)
                _featureHolder.OnAnimStart -= OnSantaAppear;

            if (holder != null)
            {
                SceneObject playSound = holder.FindById<SceneObject>("santa_snd");
                if (playSound != null)
                    playSound.PostStateMachineEventAsync(SANTA_SOUND_STATE);
            }
        }

        /// <summary>
        /// Loads a new gift object into the holder's Gift_pos child and then starts the flight
        /// sequence, so the gifts begin only after the santa animation has finished.
        /// </summary>
        private void OnSantaShowed(GameComponent holder)
        {            
            _featureHolder.OnAnimDone -= OnSantaShowed;
            _giftContainer = holder.FindById<SceneObject>(GIFT_HOLDER);
            _flyingScene = LoadGift(GIFT_OBJECT_NAME);
            _giftContainer.AddChild(_flyingScene);            
            LaunchActions();
        }

        /// <summary>
        /// Scans every cell and keeps those with an id above 17. For viewReels [[3,18],[29,5]] it
        /// returns (0,1,id 18) and (1,0,id 29); SANTA_ID 16 is not included.
        /// </summary>
        List<IconInfo> GetWildList(List<List<int>> viewReels)
        {
            var icons = new List<IconInfo>();
            for (int i = 0; i < viewReels.Count; i++)
            {
                for (int j = 0; j < viewReels[i].Count; j++)
                {
                    var symbolId = viewReels[i][j];
                    if (symbolId > 17)
                        icons.Add(new IconInfo() { Position = new Tuple<int, int>(i, j), Id = symbolId });
                }
            }

            return icons;

        }

        /// <summary>
        /// Tears down in order: icon lists and references, the flying gift and its container, the
        /// action activator, then the feature holder, before base cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (_wildIcons != null)
            {
                _wildIcons.Clear();
                _wildIcons = null;
            }

            _santaIcon = null;
            _iconRendererObject = null;
            _reelConfig = null;

            if (_giftContainer != null)
            {
                _giftContainer.RemoveChild(_flyingScene, Evtero.Components.ComponentRemoveMode.Deffered);
                _flyingScene = null;
                _giftContainer.Dispose();
            }

            if (_actionActivator != null)
            {
                _actionActivator.Stop();
                _actionActivator = null;
            }

            if (_featureHolder != null)
            {
                _featureHolder.Dispose();
                _featureHolder = null;
            }

            base.Dispose();
        }
    }
}
