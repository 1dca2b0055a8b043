/*
 * Builds the surprise-wilds feature animation for game 105. It loads a feature scene and plays its
 * tower and oil show states together. Partway through the tower show, every wild position that is
 * not a scatter turns into a wild. Sticky icon entities are then removed and the scene unloaded.
 * Calls must go constructor, then Initialize, which reads the icon model, drawable component index
 * and feature holder, then BuildAnimation for each spin. The oil node is moved out of the feature
 * scene into the feature holder, and unloading disposes both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Graphics;
using Evtero.Entities;
using ReelsEngine.BaseGame.Config;
using Evtero.Tools;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;

namespace ZALVETIA.Machines.Slot.Slot.Slot105
{
    internal class TexasOilSurpriseWildsAmimationBuilder
    {
        /// <summary>
        /// Fraction of the tower show after which wilds start turning; a 2000 ms show gives 1400
        /// ms.
        /// </summary>
        private const float TIME_PERCENT = 0.7f;

        private const string SHOW_STATE = "show";
        private const string SCENE_PATH = "slot/feature/scene.object";

        private const string FEATURE_HOLDER = "feature_holder";
        private readonly LoadContext _context;
        private readonly ContainerNode _gameScene;
        /// <summary>
        /// Half the length of the wild icon's default animation, in milliseconds; the reel icon is
        /// swapped at this midpoint.
        /// </summary>
        private float _halfWildIconAnimDuration;
        private IIconModel _iconModel;
        private ReelEngine _reelEngine;
        private BaseReelsGame _reelsGame;
        private Evtero.Entities.Index _drawableIndex;
        private ControlNode _featureHolder;

        private AbstractNode _videoScene;
        
        private const string OIL = "oil";
        private const string TOWER = "tower";

        public TexasOilSurpriseWildsAmimationBuilder(LoadContext context)
        {
            _context = context;
            _gameScene = V3MigrationUtils.CreatePlaceholderBridge(context.Scene as SceneObject);
        }

        public void Initialize(BaseReelsGame reelsGame)
        {
            _reelsGame = reelsGame;
            _reelEngine = reelsGame.ReelEngine;
            _iconModel = _context.GameEnvironment.IconModel;
            _drawableIndex = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            // Reads the action stored under the empty name and halves its duration.
            _halfWildIconAnimDuration = _iconModel.Icon(19, true, 0).GetActions()[String.Empty].DurationInMilliseconds/2;
            _featureHolder = _context.Scene.BfSearch<ControlNode>(FEATURE_HOLDER);
        }


        protected AbstractIntervalAction ShowFeatureActions(SpinResponse response)
        {
            // Loads only if no feature scene is held yet, so a scene left from an earlier call is
            // reused.
            LoadVideoScene(SCENE_PATH);

            if (_videoScene == null)
            {
                return new EmptyIntervalAction();
            }

            var tower = _videoScene.BfSearch<ControlNode>(TOWER);
            var oil = _videoScene.BfSearch<ControlNode>(OIL);
            // Done before the actions are built, so the oil plays inside the feature holder at its
            // origin.
            CorrectOilPosition(oil);

            // The parallel group lasts as long as its longest part; sticky entities are removed
            // and the scene unloaded only after it.
            return new SequenceInterval(
                new ParallelInterval(
                    tower.PostStateMachineEventAndWait(SHOW_STATE),
                    oil.PostStateMachineEventAndWait(SHOW_STATE),
                    new SequenceInterval(
                        new EmptyIntervalAction((int)Math.Round(tower.FindStateDuration(SHOW_STATE)*TIME_PERCENT)),
                        GetTransformIconAnimation(response)
                        )),
                new FuncIntervalAction(() => 
                {
                    _reelsGame.ReelEngine.EntitiesEngine.RemoveAllStickyIconEntities();
                }),
                new FuncIntervalAction(UnLoadVideoScene));
        }

        private void CorrectOilPosition(ControlNode oil)
        {
            // Detached without disposal, so it lives on under the feature holder until
            // UnLoadVideoScene disposes the holder's children.
            _videoScene.RemoveChild(oil, ComponentRemoveMode.RemoveFromParent);
            _featureHolder.AddChild(oil);
            oil.TransformModel.Position = Vector2D.Zero;
        }

        private AbstractIntervalAction GetTransformIconAnimation(SpinResponse response)
        {
            var reelLength = response.ViewReels.Count;
            var items = new List<AbstractIntervalAction>(response.WildPositions.Count);
            foreach (var wildIndex in response.WildPositions)
            {
                var reelIndex = wildIndex % reelLength;
                var lineIndex = wildIndex / reelLength;
                if (response.ViewReels[reelIndex][lineIndex] != (int) Icons.scatter)
                {
                    // The stopped entity is fetched while the action is built, not when it runs.
                    var iconEntity = _reelEngine.GetStopedEntity(reelIndex, lineIndex);
                    items.Add(new ParallelInterval(
                        new FuncIntervalAction(() =>
                        {
                            // A sticky wild shows at once, and the stopped icon beneath becomes a
                            // wild only after half the wild animation.
                            _reelsGame.ReelEngine.CreateStickyWildEntity(reelIndex, lineIndex, (int)Icons.wild, _iconModel);
                        }),
                        new SequenceInterval(
                            new EmptyIntervalAction((int)Math.Round(_halfWildIconAnimDuration)),
                            new FuncIntervalAction(() =>
                            {
                                iconEntity.Set(_drawableIndex, (int)Icons.wild);
                            }))
                        ));
                }
            }

            return new ParallelInterval(items);
        }

        public AbstractIntervalAction BuildAnimation(SpinResponse response)
        {
            return ShowFeatureActions(response);
        }

        protected void LoadVideoScene(string scenePath)
        {
            if (_videoScene != null) return;
            _videoScene = _context.ResourceFactory.Load<AbstractNode>(scenePath);
            _gameScene.AddChild(_videoScene);
            // Drawn above everything else and placed at the feature holder's world position.
            _videoScene.DrawOrder = int.MaxValue;
            _videoScene.TransformModel.Position = _featureHolder.TransformModel.WorldTransform.Position;
        }

        public void UnLoadVideoScene()
        {
            // Both containers are null-checked, and the field is cleared afterwards so the next
            // build loads a fresh scene.
            if (_featureHolder != null)
            {
                _featureHolder.RemoveAllChildren(ComponentRemoveMode.Dispose);
            }

            if (_gameScene != null)
            {
                _gameScene.RemoveChild(_videoScene, ComponentRemoveMode.Dispose);
            }

            _videoScene = null;
        }
    }
}
