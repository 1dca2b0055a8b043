/*
 * After a winning spin stops, finds every random-wild icon in the response's view reels and plays
 * a coin animation that swaps each one for its replacement icon. Run builds a single parallel
 * action holding the falling-coin sound, the frog animation and one sequence per wild icon. It
 * keeps an extra reference on the awaiter until that action reports Done. Each per-icon sequence
 * substitutes the drawn icon a third of the way into its bang animation, then removes
 * substitute-marked entities. When the make-request state exits, substitute entities are removed
 * again and every entity is made visible. Only the first reel engine is used.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.Slot.Slot142.RandomWild;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.Ext;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot142.RandomWild
{
    internal class Slot142RandomWildComponent : SlotComponent, IRunnerComponent
    {
        private readonly IIconReplaceRule _iconReplaceRule;
        private ReelEngine _reelEngine;
        private GameComponent _wildHolder;
        private Vector2D _symbolSize;
        private ActionActivator _actionActivator;
        protected Index _drawableIndex;
        private GameComponent _frogObject;
        private GameComponent _fallingCoinsSound;
        /// <summary>
        /// Pool of coin objects reused across spins; it only grows, one object per wild icon in the
        /// largest spin seen.
        /// </summary>
        private readonly List<GameComponent> _wildObjects = new List<GameComponent>();
        private readonly Random _random = new Random();

        public Slot142RandomWildComponent(IIconReplaceRule replaceRule)
        {
            _iconReplaceRule = replaceRule;
        }

        public override void Initialize()
        {
            base.Initialize();
            var engine = (MultiEngineMachineEnvironment) MachineEnvironment;
            // Only engine 0 is used for reading and substituting icons.
            _reelEngine = engine.MultiReelEngines.ReelEngines[0];

            _wildHolder = MachineEnvironment.SlotScene.FindById("coins_random_wild_icon_holder");
            _symbolSize = _reelEngine.ReelConfig.SymbolSize;
            _actionActivator = new ActionActivator(((GameEnvironment) MachineEnvironment).Game.FramePulse);
            _drawableIndex = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            _frogObject = MachineEnvironment.SlotScene.FindById("frog");
            _fallingCoinsSound = MachineEnvironment.SoundsScene.FindById("falling_coins_sound");
            // Fires when the make-request state is left, restoring the reels from substitutions
            // made during the previous animation.
            MakeRequestState.Exited += ShowAllEntities;
            MachineEnvironment.GameScene.ActiveChanged += OnActiveChanged;
        }

        public override void Unsubscribe()
        {
            // The Exited handler is only removed when a state machine exists.
            if (GameStateMachine!=null)
            {
                MakeRequestState.Exited -= ShowAllEntities;
            }
            MachineEnvironment.GameScene.ActiveChanged -= OnActiveChanged;
            base.Unsubscribe();
        }

        private void OnActiveChanged(GameComponent pulser)
        {
            // Pauses the coin animation while the game scene is inactive and resumes it when the
            // scene becomes active again.
            _actionActivator.Pause = !pulser.Active;
        }

        private void LoadWildObject()
        {
            // Each loaded object is parented under the holder and appended to the pool, so pool
            // index i maps to the i-th wild icon.
            var wildObject = Utils.Load(MachineEnvironment.ResourceFactory, "slot/wildCoins.object", MachineEnvironment.SlotParams.SceneVersion);
            _wildHolder.AddChild(wildObject);
            _wildObjects.Add(wildObject);
        }

        private void ShowAllEntities()
        {
            // Removes substitute entities before making all remaining entities visible.
            _reelEngine.EntitiesEngine.RemoveEntitiesByFilter(SubstituteSystem.SubstituteMarker);
            var entities = _reelEngine.EntitiesEngine.GetAllEntities().Array;
            foreach (var t in entities)
            {
                _reelEngine.SetVisible(t, true);
            }
        }

        private AbstractIntervalAction GetSubstituteAction(IconIndex icon)
        {
            // The stopped icon id is read when the action is built, not when it runs, so the
            // replacement is based on the spin's landed icon.
            var drawId = _reelEngine.GetStopedIconIndex(icon.Reel, icon.Line);

            var substitute = new FuncIntervalAction(() =>
                {
                    // Besides substituting the entity, the stopped entity's drawable index is set
                    // to the replacement so it renders as the new icon.
                    var replacedId = _iconReplaceRule.GetReplacedWildIcon(drawId);
                    _reelEngine.SubstituteEntity(icon.Reel, icon.Line, drawId, replacedId, false);
                    _reelEngine.GetStopedEntity(icon.Reel, icon.Line).Set(_drawableIndex, replacedId);
                });

            // Holds the substitution for 100 ms before removing substitute-marked entities.
            var returnAction = new SequenceInterval(
                substitute,
                new EmptyIntervalAction(0) {DurationInMilliseconds = 100},
                new FuncIntervalAction(() =>
                    {
                        _reelEngine.EntitiesEngine.RemoveEntitiesByFilter(
                            SubstituteSystem.SubstituteMarker);
                    }));
            return returnAction;
        }

        private AbstractIntervalAction CreateAnimationActions(List<IconIndex> icons)
        {
            var list = new List<AbstractIntervalAction>();
            // Grows the pool until there is one coin object per wild icon; for 3 icons and 1
            // pooled object, two more are loaded.
            while (icons.Count>_wildObjects.Count)
            {
                LoadWildObject();
            }
            list.Add(Utils.GetPlaySoundAnimation(_fallingCoinsSound.ToSoundWrapper()));
            list.Add(_frogObject.GetAnimation("anim"));
            for (var i = 0; i<icons.Count; i++)
            {
                var icon = icons[i];
                var wildObject = _wildObjects[i];
                // Random.Next(1, 4) yields 1, 2 or 3, picking one of three appear variants for the
                // icon's row, such as line2_3.
                var appearAnimation = wildObject.GetAnimation($"line{icon.Line}_{_random.Next(1, 4)}");
                var wildAnimation = wildObject.GetAnimation("bang"+icon.Line);
                var emptyAnimation = wildObject.GetAnimation("empty");
                var increaseSymbol = new SequenceInterval(
                    new DelayAction(wildAnimation.DurationInMilliseconds/3),
                    GetSubstituteAction(icon));
                var parallelAnimation = new ParallelInterval(wildAnimation, increaseSymbol);
                // Objects are placed by reel column only; the Y offset stays 0 and the row is
                // expressed through the row-specific animation names.
                wildObject.GetTransformModel().Position = new Vector2D(icon.Reel*_symbolSize.X, 0);
                list.Add(new SequenceInterval(appearAnimation, parallelAnimation, emptyAnimation));
            }
            return new ParallelInterval(list);
        }

        private List<IconIndex> GetWildIcons(SpinResponse response)
        {
            // Outer index is the reel and inner index the row, matching the IconIndex(reel, line,
            // ...) order.
            var wildIcons = new List<IconIndex>();
            var viewReels = response.ViewReels;
            for (var i = 0; i<viewReels.Count; i++)
            {
                for (var j = 0; j<viewReels[i].Count; j++)
                {
                    var icon = viewReels[i][j];
                    if (_iconReplaceRule.IsRandomWildIcon(icon))
                    {
                        wildIcons.Add(new IconIndex(i, j, icon, true));
                    }
                }
            }
            return wildIcons;
        }

        public void Run(Awaiter<bool> awaiter)
        {
            var response = ((ResponseState<SpinResponse>)GameStateMachine.Stop).CurrentResponse;
            // No animation is run for a missing response or a zero win, and the awaiter is left
            // untouched.
            if (response==null || response.WinAmount==0)
            {
                return;
            }
            var wildIcons = GetWildIcons(response);
            if (wildIcons.Count==0)
            {
                return;
            }

            var action = CreateAnimationActions(wildIcons);
            // Any action still running is stopped before the new one replaces it.
            _actionActivator.Stop();
            _actionActivator.Action = action;
            _actionActivator.Start();
            // The reference is added before subscribing, and the one-shot Done handler releases
            // it, so the awaiter waits for the whole animation.
            awaiter.AddRef();
            EventUtils.SubscribeFireOnceEvent(a => action.Done += a, a => action.Done -= a,
                () => awaiter.Release());
        }
    }
}
