/*
 * Animates plus-one items that fly from given screen points to the centre of the footer's border
 * indicator. Load wraps the "plus_one" scene object in a ReferenceFlyObject placed under a
 * placeholder for that indicator. It also sets up an interpolation that lasts as long as the
 * item's "fly" state. The start, fly and stop builders are sequenced in that order, because the
 * fly step moves the points that the start step sets. Only one scene object exists, and the fly
 * object draws it once per point.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Graphics;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot102
{
    internal class PlusOneScatterAnimation
    {
        private readonly FooterComponent _footerComponent;
        private SceneObject _flyItem;
        private SceneObject _fsIndicator;
        private ReferenceFlyObject _referenceFlyObject;
        private InterpolateIntervalAction<float> _interpolateAction;
        private Vector2D[] _positions;

        private Vector2D[] _from;
        private Vector2D _to;
        
        public PlusOneScatterAnimation(FooterComponent footerComponent)
        {
            _footerComponent = footerComponent;
        }
        
        public void Load(LoadContext context)
        {
            _flyItem = context.GameScene.FindById<SceneObject>("plus_one");
            _referenceFlyObject = new ReferenceFlyObject(context.Game, _flyItem);

            
            // The fly object is attached to the indicator placeholder and takes its draw order, so
            // the flying items draw at the indicator's level.
            _fsIndicator = _footerComponent.Footer.SlotFooter.BorderIndicator.CreatePlaceholderBridge();
            _fsIndicator.AddChild(_referenceFlyObject);
            _referenceFlyObject.DrawOrder = _fsIndicator.DrawOrder;
            
            // The interpolation function ignores its two endpoints and returns t itself, so the
            // ValueChange handler receives the raw progress value.
            var flyDuration = _flyItem.FindStateDuration("fly");
            _interpolateAction = new InterpolateIntervalAction<float>
            {
                DurationInMilliseconds = flyDuration,
                InterpolateFunction = (a, b, t) => t
            };
        }

        public AbstractIntervalAction BuildStartAnimation(List<Vector2D> positions)
        {
            // Two separate copies are kept: _from holds the fixed start points, and _positions is
            // overwritten on every value change during the fly.
            _from = positions.ToArray();
            _positions = positions.ToArray();
            // The target is the centre of the indicator, found as its world position plus half its
            // width and half its height. For example, position (100, 50) with size 40 by 20 gives
            // (120, 60).
            _to = _fsIndicator.TransformModel.WorldTransform.Position + new Vector2D(0.5f * _fsIndicator.Size.Width, 0.5f * _fsIndicator.Size.Height);
            return new SequenceInterval(new List<AbstractIntervalAction>
            {
                new FuncIntervalAction(() =>
                {
                    // Places one copy at each start point before the "anim" state event plays.
                    _referenceFlyObject.UpdateReferences(_positions);
                }),
                _flyItem.PostStateMachineEventAndWait("anim")
            });
        }

        public AbstractIntervalAction BuildFlyAnimation()
        {
            return new SequenceInterval(new List<AbstractIntervalAction>
            {
                new FuncIntervalAction(() =>
                {
                    _flyItem.PostStateMachineEvent("fly");
                }),
                new FuncIntervalAction(() =>
                {
                    // The handler is attached only for the fly step and detached after it, so the
                    // points move only while the interpolation plays.
                    _interpolateAction.ValueChange += OnInterpolateValueChange;
                }),
                _interpolateAction,
                new FuncIntervalAction(() =>
                {
                    _interpolateAction.ValueChange -= OnInterpolateValueChange;
                })
            });
        }

        public AbstractIntervalAction BuildStopAnimation()
        {
            return new SequenceInterval(new List<AbstractIntervalAction>
            {
                _flyItem.PostStateMachineEventAndWait("particles"),
                new FuncIntervalAction(()=>
                {
                    _flyItem.PostStateMachineEvent("default");
                }),
                new FuncIntervalAction(() =>
                {
                    // With the references set to null, DrawSelf returns at once and no copy is
                    // drawn.
                    _referenceFlyObject.UpdateReferences(null);
                })
            });
        }

        /// <summary>
        /// Moves each copy along a curve, with x advancing linearly with the value and y with its
        /// square. For example, from (0, 0) to (100, 200) at 0.5 the offset factors are (0.5,
        /// 0.25), which gives (50, 50).
        /// </summary>
        protected virtual void OnInterpolateValueChange(float interval)
        {
            for (int i = 0; i < this._positions.Length; i++)
            {
                var full = Vector2D.Subtract(_to, _from[i]);
                var interpol = new Vector2D(interval, interval*interval);
                _positions[i] = _from[i] + Vector2D.Multiply(full, interpol);
            }
            _referenceFlyObject.UpdateReferences(_positions);
        }

        /// <summary>
        /// Draws one wrapped scene object repeatedly, once for each reference point.
        /// </summary>
        public class ReferenceFlyObject : SceneObject
        {
            private readonly SceneObject _origin;
            
            private Vector2D[] _references;

            public ReferenceFlyObject(Game game, SceneObject origin) : base(game)
            {
                _origin = Wrap(origin);
            }

            /// <summary>
            /// Inserts a wrapper into obj's parent and moves obj under that wrapper with its
            /// position reset to zero. The wrapper copies obj's draw order, so only the wrapper's
            /// position decides where obj is drawn.
            /// </summary>
            private ReferenceModelSceneObject Wrap(SceneObject obj)
            {
                var objWrap = new ReferenceModelSceneObject(Game);
                obj.Parent.AddChild(objWrap);
                obj.TransformModel.Position = Vector2D.Zero;
                objWrap.Parent.RemoveChild(obj);
                objWrap.DrawOrder = obj.DrawOrder;
                objWrap.AddChild(obj);
                return objWrap;
            }
            
            public void UpdateReferences(Vector2D[] references)
            {
                this._references = references;
            }
            
            protected override void DrawSelf(RenderContext renderContext)
            {
                if (_references == null)
                {
                    return;
                }

                var anyInterrupted = false;
                for (int i = 0; i < _references.Length; i++)
                {
                    var point = _references[i];
                    
                    var origin = _origin;
                    if (origin != null)
                    {
                        // The world point is made relative to the parent's world position. The
                        // origin is then updated with zero elapsed time and drawn at that spot.
                        origin.TransformModel.Position = point - Parent.TransformModel.WorldTransform.Position;
                        origin.Update(GameTime.Zero);
                        origin.Draw(renderContext);
                        anyInterrupted |= origin.IsInterruptBatch;
                    }
                }
            }
        }
    }
}
