/*
 * Turns a scene animation resource into a tree of interval actions that drive properties of a
 * scene object, and reports which render effect those animations need. BuildActionAndEffectTypes
 * walks each named property animation, looks up its builder by name in a dictionary, and runs the
 * results side by side before applying the resource's loop time or repeat count. Most builders
 * pass their keyframes to the generic BuildAction, which splits them into delay, stepped or
 * interpolated segments played in sequence, each pushing its value into the object through a
 * callback. Relative tracks capture the property's value when the track begins and add each
 * keyframe value to it. The colour and colour-correction builders also fold an effect mask into
 * the shared _effect field, which is reset at the start of each build and returned with the
 * action.
 */
using System;
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Graphics.Effects;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V2;
using Evtero.Utils;

namespace Evtero.Scene.V1.Builders.V1
{
    /// <summary>
    /// Besides the name table, the only state is the effect gathered during the current build,
    /// which every colour-related builder reads and replaces.
    /// </summary>
    public class ActionBuilder
    {
        /// <summary>
        /// Keys are the property names found in Animation.Animations; lookups use the default
        /// case-sensitive string comparer, so a name such as "position" finds no builder and that
        /// animation is dropped.
        /// </summary>
        readonly Dictionary<string, Func<object, SceneObject, AbstractIntervalAction>> _dictionary;

        /// <summary>
        /// Effect accumulated while one resource is built: set to null at the start of
        /// BuildActionAndEffectTypes, then extended through ComposeEffect by BuildColor,
        /// BuildBrightness, BuildContrast, BuildSaturation and BuildHue.
        /// </summary>
        Effect _effect;

        public ActionBuilder()
        {
            // Each entry binds one property name to the builder that knows that property's value
            // type; a new animatable property needs both a builder method and an entry here,
            // unless a subclass handles it by overriding the name dispatch.
            _dictionary = new Dictionary<string, Func<object, SceneObject, AbstractIntervalAction>>
            {
                { "Position", BuildPosition },
                { "Scale", BuildScale},
                { "Origin", BuildOrigin },
                { "Angle", BuildAngle },
                { "Size", BuildSize },
                { "Color", BuildColor },
                { "Frame", BuildFrame },
                { "Brightness", BuildBrightness },
                { "Contrast", BuildContrast },
                { "Saturation", BuildSaturation },
                { "Hue", BuildHue },
                { "Particle", BuildParticle },
                { "EmitterPosition", BuildEmitterPosition},
                { "EmitterAngle", BuildEmitterAngle},
                { "Visible", BuildVisible},
                { "Skew", BuildSkew},
                { "MaskPosition", BuildMaskPosition },
                { "MaskAngle", BuildMaskAngle},
                { "MaskOrigin", BuildMaskOrigin },
                { "MaskSkew", BuildMaskSkew},
                { "MaskScale", BuildMaskScale},
                { "Video", BuildVideo }
            };
        }

        #region Common

        /// <summary>
        /// Wrapper that keeps only the action; the effect is still composed and remains in _effect
        /// until the next build.
        /// </summary>
        public AbstractIntervalAction BuildAction(SceneObject destObject, Animation resource)
        {
            return BuildActionAndEffectTypes(destObject, resource).Item1;
        }

        /// <summary>
        /// Item1 is the combined action, or null when no track could be built; Item2 is the effect
        /// composed from only this resource's colour-related tracks, or null if it has none.
        /// </summary>
        public Tuple<AbstractIntervalAction, Effect> BuildActionAndEffectTypes(SceneObject destObject, Animation resource)
        {
            // This reset has to come before the loop, because the colour builders compose onto the
            // current value; without it effects from the previous resource would carry into this
            // one.
            _effect = null;
            AbstractIntervalAction action = null;
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();
            // Every key is tried; a name with no builder, or a builder that rejects the scene
            // object's type (for example a mask track on an object that is not a
            // MaskTextureSceneObject), yields null and is skipped.
            foreach (string Name in resource.Animations.Keys)
            {
                // The value object is passed untyped; each builder casts it to the Interpolation
                // or animation type it expects for that property.
                var interAction = BuildAction(Name, resource.Animations[Name], destObject);
                if (interAction != null)
                    actions.Add(interAction);
            }
            // Two or more tracks run concurrently in a ParallelInterval; a single track is used as
            // is, avoiding an extra wrapper; with no tracks action stays null.
            if (actions.Count > 1)
                action = new ParallelInterval(actions);
            else if (actions.Count > 0)
                action = actions[0];
            // LoopTime wins over Iterations and is multiplied by 1000 before being passed on, so a
            // LoopTime of 2.5 becomes 2500. Only when LoopTime is zero or negative does an
            // Iterations other than 1 add a RepeatInterval; the cast truncates, so 2.9 is passed
            // as 2.
            if (resource.LoopTime > 0)
                action = new TimedIntervalAction(action, resource.LoopTime * 1000);
            else if (resource.Iterations != 1)
                action = new RepeatInterval(action, (int)resource.Iterations);
            return new Tuple<AbstractIntervalAction, Effect>(action, _effect);
        }
        #endregion

        #region Basic Actions
        /// <summary>
        /// Generic keyframe builder shared by every interpolated property. valueChangeFunc is
        /// subscribed to each segment so every segment writes its current value straight into the
        /// target, and beginFunc is attached once to the outer track action. interpolationFunc
        /// carries a linear function in Item1 and a cubic one in Item2 and is read only when the
        /// interpolation type is not None.
        /// </summary>
        protected static AbstractIntervalAction BuildAction<T>(Interpolation<T> interpolationDesc, Action beginFunc, Action<T> valueChangeFunc, Tuple<Func<T, T, float, T>, Func<T, T, T, T, float, T>> interpolationFunc)
        {
            AbstractIntervalAction action = null;
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();
            var frames = interpolationDesc.Frames;
            // frames[0] is read unconditionally, so the array must hold at least one keyframe.
            Transformation<T> trans = frames[0];
            // Keyframe times are absolute from the track start, so a first keyframe after zero
            // becomes a leading delay; a first frame at 0.5 s adds a 0.5 s EmptyIntervalAction
            // before any value is written.
            if (trans.Time > 0)
            {
                EmptyIntervalAction act = new EmptyIntervalAction();
                act.DurationInSeconds = trans.Time;
                actions.Add(act);
            }
            // Stepped mode holds each value until the next keyframe's time. Frames at 0.5, 1.0 and
            // 2.0 s with values A, B and C become: delay 0.5 s, A for 0.5 s, B for 1.0 s, then C
            // for 0 ms.
            if (interpolationDesc.InterpolationType == InterpolationType.None)
            {
                for (int i = 0; i < frames.Length - 1; i += 1)
                {
                    Transformation<T> trans1 = frames[i];
                    Transformation<T> trans2 = frames[i + 1];
                    DiscreteIntervalAction<T> act = new DiscreteIntervalAction<T>();
                    act.StartValue = trans1.value;
                    // Duration is the gap between neighbouring keyframe times, so frames must be
                    // in ascending time order for the durations to be positive.
                    act.DurationInSeconds = trans2.Time - trans1.Time;
                    act.ValueChange += valueChangeFunc;
                    actions.Add(act);
                }
                // The loop never emits the last keyframe's value, so a zero-length step is
                // appended to write it when the sequence reaches its end; with a single keyframe
                // this is the only stepped action.
                if (frames.Length > 0)
                {
                    trans = frames[frames.Length - 1];
                    DiscreteIntervalAction<T> act = new DiscreteIntervalAction<T>();
                    act.StartValue = trans.value;
                    act.DurationInMilliseconds = 0;
                    act.ValueChange += valueChangeFunc;
                    actions.Add(act);
                }
            }
            else
            {
                // Interpolated mode builds one action per pair of neighbouring keyframes, running
                // from the first value to the second over the time between them. A single keyframe
                // produces no segment here, leaving only the optional delay or nothing at all.
                for (int i = 0; i < frames.Length - 1; i += 1)
                {
                    Transformation<T> trans1 = frames[i];
                    Transformation<T> trans2 = frames[i + 1];
                    InterpolateIntervalAction<T> act = new InterpolateIntervalAction<T>();
                    act.StartValue = trans1.value;
                    act.EndValue = trans2.value;
                    act.DurationInSeconds = trans2.Time - trans1.Time;
                    act.ValueChange += valueChangeFunc;
                    // Cubic is used only when Cubic is requested and a cubic function was
                    // supplied; the Color, int and Size helpers return only a linear function, so
                    // those types blend linearly even when Cubic is requested.
                    if (interpolationDesc.InterpolationType == InterpolationType.Cubic && interpolationFunc.Item2 != null)
                    {
                        var func = interpolationFunc.Item2;
                        // trans1 is declared inside the loop body, so each closure captures its
                        // own segment's start frame; that frame's PreviousControlPoint and
                        // NextControlPoint are passed on either side of the two segment values.
                        act.InterpolateFunction = (v1, v2, amount) =>
                        {
                            return func(trans1.PreviousControlPoint, v1, v2, trans1.NextControlPoint, amount);
                        };
                    }
                    else
                    {
                        // Linear and any other type that is neither None nor Cubic land here with
                        // the helper's linear function.
                        act.InterpolateFunction = interpolationFunc.Item1;
                    }
                    actions.Add(act);
                }
            }
            // Segments play one after another. The Beginning handler goes on this outer action, so
            // a relative track captures its base value once when the whole track starts, not at
            // each segment; attaching a null beginFunc leaves the event unchanged, which is how
            // absolute tracks skip the capture.
            if (actions.Count > 1)
            {
                action = new SequenceInterval(actions);
                action.Beginning += beginFunc;
            }
            else if (actions.Count > 0)
            {
                // With no actions at all the handler is never attached and action stays null,
                // which may still be wrapped below.
                action = actions[0];
                action.Beginning += beginFunc;
            }
            // Per-track looping follows the same precedence as the resource level: a positive
            // LoopTime (times 1000) wins over Iterations, and the wrapper encloses the leading
            // delay as well as the segments.
            if (interpolationDesc.LoopTime > 0)
                action = new TimedIntervalAction(action, interpolationDesc.LoopTime * 1000);
            else if (interpolationDesc.Iterations != 1)
                action = new RepeatInterval(action, (int)interpolationDesc.Iterations);
            return action;
        }

        /// <summary>
        /// Name dispatch; it is virtual, so a derived builder can intercept or add names.
        /// destObject is converted with as, so anything that is not a SceneObject reaches the
        /// builder as null. Unknown names return null.
        /// </summary>
        protected virtual AbstractIntervalAction BuildAction(string Name, object value, object destObject)
        {
            AbstractIntervalAction action = null;
            Func<object, SceneObject, AbstractIntervalAction> actFunc;
            if (_dictionary.TryGetValue(Name, out actFunc))
            {
                action = actFunc(value, destObject as SceneObject);
            }
            return action;
        }

        /// <summary>
        /// Video builder: returns null unless the object is a VideoSceneObject and the value is a
        /// VideoAnimation. It uses no keyframes and bypasses the generic builder, so it gets no
        /// per-track loop or repeat.
        /// </summary>
        protected AbstractIntervalAction BuildVideo(object value, SceneObject sceneObject)
        {
            VideoSceneObject vso = sceneObject as VideoSceneObject;
            AbstractIntervalAction action = null;
            if (vso != null)
            {
                var video = value as VideoAnimation;
                if (video != null)
                {
                    // The action drives the object's own video player and lasts Duration seconds;
                    // a positive Time is turned into a delay placed before it in a sequence.
                    action = new VideoAction(vso.VideoPlayer);
                    action.DurationInSeconds = video.Duration;
                    if (video.Time > 0)
                    {
                        var act = new EmptyIntervalAction();
                        act.DurationInSeconds = video.Time;
                        action = new SequenceInterval(act, action);
                    }
                }
            }
            return action;
        }

        /// <summary>
        /// Particle emission window: returns null unless the object is a ParticleSceneObject and
        /// the value is a ParticleAnimation; otherwise one stepped bool action, optionally preceded
        /// by a Time-second delay.
        /// </summary>
        protected AbstractIntervalAction BuildParticle(object value, SceneObject sceneObject)
        {
            ParticleSceneObject pso = sceneObject as ParticleSceneObject;
            AbstractIntervalAction action = null;
            if (pso != null)
            {
                var particle = value as ParticleAnimation;
                if (particle != null)
                {
                    // StartValue true is the value handed to ValueChange, so Active is set to true
                    // when this step runs; the step itself lasts Duration seconds.
                    DiscreteIntervalAction<bool> act = new DiscreteIntervalAction<bool>() { DurationInSeconds = particle.Duration, StartValue = true };
                    act.ValueChange += (v) => { pso.Active = v; };
                    action = act;
                    if (particle.Time > 0)
                    {
                        var _act = new EmptyIntervalAction();
                        _act.DurationInSeconds = particle.Time;
                        action = new SequenceInterval(_act, action);
                    }
                }
            }
            return action;
        }

        /// <summary>
        /// Moves the particle system's emitter; returns null for objects that are not
        /// ParticleSceneObject.
        /// </summary>
        protected AbstractIntervalAction BuildEmitterPosition(object value, SceneObject sceneObject)
        {
            AbstractIntervalAction action = null;
            var pso = sceneObject as ParticleSceneObject;
            if (pso != null)
            {
                var interpValue = value as Interpolation<Vector2D>;
                // Relative tracks offset from wherever the emitter is when the track begins: an
                // emitter at (10, 20) with a keyframe value of (5, 0) ends up at (15, 20).
                if (interpValue.TransformationType == TransformationType.Relative)
                {
                    Vector2D initialV = Vector2D.Zero;
                    // initialV is shared by both closures: the Beginning handler writes it and
                    // every value change reads it, so the base must be captured before the first
                    // value is applied.
                    Action beginningAction = () =>
                    {
                        initialV = pso.ParticleSystem.EmitterPosition;
                    };
                    Action<Vector2D> valueChangeAction = (v) =>
                    {
                        pso.ParticleSystem.EmitterPosition = (v + initialV);
                    };
                    action = BuildAction<Vector2D>(interpValue, beginningAction, valueChangeAction, VectorInterpolationFunc(interpValue.InterpolationType));
                }
                else
                {
                    // Absolute tracks write keyframe values unchanged and pass no Beginning
                    // handler.
                    Action<Vector2D> valueChangeAction = (v) =>
                    {
                        pso.ParticleSystem.EmitterPosition = (v);
                    };
                    action = BuildAction<Vector2D>(interpValue, null, valueChangeAction, VectorInterpolationFunc(interpValue.InterpolationType));
                }
            }
            return action;
        }

        /// <summary>
        /// Same relative and absolute pattern as BuildEmitterPosition, applied to the particle
        /// system's Angle with float interpolation, Cubic included.
        /// </summary>
        protected AbstractIntervalAction BuildEmitterAngle(object value, SceneObject sceneObject)
        {
            AbstractIntervalAction action = null;
            var pso = sceneObject as ParticleSceneObject;
            if (pso != null)
            {
                var interpValue = value as Interpolation<float>;
                if (interpValue.TransformationType == TransformationType.Relative)
                {
                    float initialV = 0;
                    Action beginningAction = () =>
                    {
                        initialV = pso.ParticleSystem.Angle;
                    };
                    Action<float> valueChangeAction = (v) =>
                    {
                        pso.ParticleSystem.Angle = (v + initialV);
                    };
                    action = BuildAction<float>(interpValue, beginningAction, valueChangeAction, FloatInterpolationFunc(interpValue.InterpolationType));
                }
                else
                {
                    Action<float> valueChangeAction = (v) =>
                    {
                        pso.ParticleSystem.Angle = (v);
                    };
                    action = BuildAction<float>(interpValue, null, valueChangeAction, FloatInterpolationFunc(interpValue.InterpolationType));
                }
            }
            return action;
        }

        /// <summary>
        /// Drives TransformModel.Position; unlike the particle and mask builders there is no type
        /// check, so any SceneObject is accepted.
        /// </summary>
        protected AbstractIntervalAction BuildPosition(object value, SceneObject sceneObject)
        {
            var interpValue = value as Interpolation<Vector2D>;
            if (interpValue.TransformationType == TransformationType.Relative)
            {
                Vector2D initialV = Vector2D.Zero;
                Action beginningAction = () =>
                {
                    initialV = sceneObject.TransformModel.Position;
                };
                // Relative example: an object at (100, 50) with keyframes (0, 0) then (30, 0)
                // moves from (100, 50) to (130, 50).
                Action<Vector2D> valueChangeAction = (v) =>
                {
                    sceneObject.TransformModel.Position = (v + initialV);
                };
                return BuildAction<Vector2D>(interpValue, beginningAction, valueChangeAction, VectorInterpolationFunc(interpValue.InterpolationType));
            }
            else
            {
                Action<Vector2D> valueChangeAction = (v) =>
                {
                    sceneObject.TransformModel.Position = (v);
                };
                return BuildAction<Vector2D>(interpValue, null, valueChangeAction, VectorInterpolationFunc(interpValue.InterpolationType));
            }
        }

        /// <summary>
        /// Relative size tracks add to the size captured at start; SizeInterpolationFunc supplies
        /// only linear interpolation, so Cubic keyframes blend linearly.
        /// </summary>
        protected AbstractIntervalAction BuildSize(object value, SceneObject sceneObject)
        {
            var interpValue = value as Interpolation<Size>;
            if (interpValue.TransformationType == TransformationType.Relative)
            {
                Size initialV = Size.Empty;
                Action beginningAction = () =>
                {
                    initialV = sceneObject.Size;
                };
                Action<Size> valueChangeAction = (v) =>
                {
                    sceneObject.Size = (v + initialV);
                };
                return BuildAction<Size>(interpValue, beginningAction, valueChangeAction, SizeInterpolationFunc(interpValue.InterpolationType));
            }
            else
            {
                Action<Size> valueChangeAction = (v) =>
                {
                    sceneObject.Size = (v);
                };
                return BuildAction<Size>(interpValue, null, valueChangeAction, SizeInterpolationFunc(interpValue.InterpolationType));
            }
        }

        /// <summary>
        /// Mask builders act on MaskModel rather than TransformModel and return null up front for
        /// objects that are not MaskTextureSceneObject, so BuildActionAndEffectTypes drops such
        /// tracks without error.
        /// </summary>
        protected AbstractIntervalAction BuildMaskPosition(object value, SceneObject sceneObject)
        {
            var mso = sceneObject as MaskTextureSceneObject;
            if (mso == null)
                return null;
            var interpValue = value as Interpolation<Vector2D>;
            if (interpValue.TransformationType == TransformationType.Relative)
            {
                Vector2D initialV = Vector2D.Zero;
                Action beginningAction = () =>
                {
                    initialV = mso.MaskModel.Position;
                };
                Action<Vector2D> valueChangeAction = (v) =>
                {
                    mso.MaskModel.Position = (v + initialV);
                };
                return BuildAction<Vector2D>(interpValue, beginningAction, valueChangeAction, VectorInterpolationFunc(interpValue.InterpolationType));
            }
            else
            {
                Action<Vector2D> valueChangeAction = (v) =>
                {
                    mso.MaskModel.Position = v;
                };
                return BuildAction<Vector2D>(interpValue, null, valueChangeAction, VectorInterpolationFunc(interpValue.InterpolationType));
            }
        }

        /// <summary>
        /// Visibility can only be stepped: any interpolation type other than None throws
        /// NotSupportedException, which is also why null interpolation functions can be passed
        /// below without ever being read.
        /// </summary>
        protected AbstractIntervalAction BuildVisible(object value, SceneObject sceneObject)
        {
            var interpValue = value as Interpolation<bool>;
            if (interpValue.InterpolationType != InterpolationType.None)
                throw new NotSupportedException("Unsupported interpolation type " + interpValue.InterpolationType);
            if (interpValue.TransformationType == TransformationType.Relative)
            {
                bool initialV = false;
                Action beginningAction = () =>
                {
                    initialV = sceneObject.Visible;
                };
                Action<bool> valueChangeAction = (v) =>
                {
                    // Relative visibility uses XOR, so a keyframe of true flips the visibility
                    // captured at start and false keeps it: an object visible at start with
                    // keyframes false then true stays shown, then hides.
                    sceneObject.Visible = (v ^ initialV);
                };
                return BuildAction<bool>(interpValue, beginningAction, valueChangeAction, null);
            }
            else
            {
                Action<bool> valueChangeAction = (v) =>
                {
                    sceneObject.Visible = (v);
                };
                return BuildAction<bool>(interpValue, null, valueChangeAction, null);
            }
        }

        /// <summary>
        /// Origin uses the same relative and absolute scheme as Position, with vector interpolation
        /// that supports Cubic.
        /// </summary>
        protected AbstractIntervalAction BuildOrigin(object value, SceneObject sceneObject)
        {
            var interpValue = value as Interpolation<Vector2D>;
            if (interpValue.TransformationType == TransformationType.Relative)
            {
                Vector2D initialV = Vector2D.Zero;
                Action beginningAction = () =>
                {
                    initialV = sceneObject.TransformModel.Origin;
                };
                Action<Vector2D> valueChangeAction = (v) =>
                {
                    sceneObject.TransformModel.Origin = (v + initialV);
                };
                return BuildAction<Vector2D>(interpValue, beginningAction, valueChangeAction, VectorInterpolationFunc(interpValue.InterpolationType));
            }
            else
            {
                Action<Vector2D> valueChangeAction = (v) =>
                {
                    sceneObject.TransformModel.Origin = (v);
                };
                return BuildAction<Vector2D>(interpValue, null, valueChangeAction, VectorInterpolationFunc(interpValue.InterpolationType));
            }
        }

        /// <summary>
        /// Mask counterpart of BuildOrigin, writing MaskModel.Origin.
        /// </summary>
        protected AbstractIntervalAction BuildMaskOrigin(object value, SceneObject sceneObject)
        {
            var mso = sceneObject as MaskTextureSceneObject;
            if (mso == null)
                return null;
            var interpValue = value as Interpolation<Vector2D>;
            if (interpValue.TransformationType == TransformationType.Relative)
            {
                Vector2D initialV = Vector2D.Zero;
                Action beginningAction = () =>
                {
                    initialV = mso.MaskModel.Origin;
                };
                Action<Vector2D> valueChangeAction = (v) =>
                {
                    mso.MaskModel.Origin = (v + initialV);
                };
                return BuildAction<Vector2D>(interpValue, beginningAction, valueChangeAction, VectorInterpolationFunc(interpValue.InterpolationType));
            }
            else
            {
                Action<Vector2D> valueChangeAction = (v) =>
                {
                    mso.MaskModel.Origin = (v);
                };
                return BuildAction<Vector2D>(interpValue, null, valueChangeAction, VectorInterpolationFunc(interpValue.InterpolationType));
            }
        }

        /// <summary>
        /// Relative scale is additive, not multiplicative: a captured scale of (1, 1) with a
        /// keyframe of (0.5, 0.5) gives (1.5, 1.5).
        /// </summary>
        protected AbstractIntervalAction BuildScale(object value, SceneObject sceneObject)
        {
            var interpValue = value as Interpolation<Vector2D>;
            if (interpValue.TransformationType == TransformationType.Relative)
            {
                Vector2D initialV = Vector2D.Zero;
                Action beginningAction = () =>
                {
                    initialV = sceneObject.TransformModel.Scale;
                };
                Action<Vector2D> valueChangeAction = (v) =>
                {
                    sceneObject.TransformModel.Scale = (v + initialV);
                };
                return BuildAction<Vector2D>(interpValue, beginningAction, valueChangeAction, VectorInterpolationFunc(interpValue.InterpolationType));
            }
            else
            {
                Action<Vector2D> valueChangeAction = (v) =>
                {
                    sceneObject.TransformModel.Scale = (v);
                };
                return BuildAction<Vector2D>(interpValue, null, valueChangeAction, VectorInterpolationFunc(interpValue.InterpolationType));
            }
        }

        /// <summary>
        /// Mask counterpart of BuildScale, also additive in relative mode.
        /// </summary>
        protected AbstractIntervalAction BuildMaskScale(object value, SceneObject sceneObject)
        {
            var mso = sceneObject as MaskTextureSceneObject;
            if (mso == null)
                return null;
            var interpValue = value as Interpolation<Vector2D>;
            if (interpValue.TransformationType == TransformationType.Relative)
            {
                Vector2D initialV = Vector2D.Zero;
                Action beginningAction = () =>
                  {
                      initialV = mso.MaskModel.Scale;
                  };
                Action<Vector2D> valueChangeAction = (v) =>
                  {
                      mso.MaskModel.Scale = (v + initialV);
                  };
                return BuildAction<Vector2D>(interpValue, beginningAction, valueChangeAction, VectorInterpolationFunc(interpValue.InterpolationType));
            }
            else
            {
                Action<Vector2D> valueChangeAction = (v) =>
                  {
                      mso.MaskModel.Scale = v;
                  };
                return BuildAction<Vector2D>(interpValue, null, valueChangeAction, VectorInterpolationFunc(interpValue.InterpolationType));
            }
        }

        /// <summary>
        /// Rotation on TransformModel.Angle; relative keyframes are added to the angle read when
        /// the track begins, e.g. 30 at start plus a keyframe of 15 gives 45.
        /// </summary>
        protected AbstractIntervalAction BuildAngle(object value, SceneObject sceneObject)
        {
            Interpolation<float> interpValue = value as Interpolation<float>;
            if (interpValue.TransformationType == TransformationType.Relative)
            {
                float initialV = 0;
                Action beginningAction = () =>
                {
                    initialV = sceneObject.TransformModel.Angle;
                };
                Action<float> valueChangeAction = (v) =>
                {
                    sceneObject.TransformModel.Angle = (v + initialV);
                };
                return BuildAction<float>(interpValue, beginningAction, valueChangeAction, FloatInterpolationFunc(interpValue.InterpolationType));
            }
            else
            {
                Action<float> valueChangeAction = (v) =>
                {
                    sceneObject.TransformModel.Angle = (v);
                };
                return BuildAction<float>(interpValue, null, valueChangeAction, FloatInterpolationFunc(interpValue.InterpolationType));
            }
        }

        /// <summary>
        /// Mask counterpart of BuildAngle, writing MaskModel.Angle.
        /// </summary>
        protected AbstractIntervalAction BuildMaskAngle(object value, SceneObject sceneObject)
        {
            var mso = sceneObject as MaskTextureSceneObject;
            if (mso == null)
                return null;
            var interpValue = value as Interpolation<float>;
            if (interpValue.TransformationType == TransformationType.Relative)
            {
                float initialV = 0;
                Action beginningAction = () =>
                  {
                      initialV = mso.MaskModel.Angle;
                  };
                Action<float> valueChangeAction = (v) =>
                  {
                      mso.MaskModel.Angle = (v + initialV);
                  };
                return BuildAction<float>(interpValue, beginningAction, valueChangeAction, FloatInterpolationFunc(interpValue.InterpolationType));
            }
            else
            {
                Action<float> valueChangeAction = (v) =>
                  {
                      mso.MaskModel.Angle = (v);
                  };
                return BuildAction<float>(interpValue, null, valueChangeAction, FloatInterpolationFunc(interpValue.InterpolationType));
            }
        }

        /// <summary>
        /// Colour tracks write TransformModel.Color; relative mode adds the keyframe colour to the
        /// colour captured at start with Color's + operator, and Cubic falls back to linear.
        /// </summary>
        protected AbstractIntervalAction BuildColor(object value, SceneObject sceneObject)
        {
            var interpValue = value as Interpolation<Color>;
            if (interpValue.TransformationType == TransformationType.Relative)
            {
                Color initialV = Color.Transparent;
                Action beginningAction = () =>
                {
                    initialV = sceneObject.TransformModel.Color;
                };
                Action<Color> valueChangeAction = (v) =>
                {
                    sceneObject.TransformModel.Color = (v + initialV);
                };
                // Composition happens while building, not when the action runs, so the
                // vertex-colour mask is recorded for the resource even if the track never plays;
                // the same call appears in both branches.
                _effect = sceneObject.RenderSupport.EffectFactory.ComposeEffect(_effect, VertexColor.InterfaceMask);
                return BuildAction<Color>(interpValue, beginningAction, valueChangeAction, ColorInterpolationFunc(interpValue.InterpolationType));
            }
            else
            {
                Action<Color> valueChangeAction = (v) =>
                {
                    sceneObject.TransformModel.Color = (v);
                };
                _effect = sceneObject.RenderSupport.EffectFactory.ComposeEffect(_effect, VertexColor.InterfaceMask);
                return BuildAction<Color>(interpValue, null, valueChangeAction, ColorInterpolationFunc(interpValue.InterpolationType));
            }
        }

        /// <summary>
        /// The frame index is set through the object's property map rather than a typed member, so
        /// any object whose map has an int "Frame" holder can be animated; a null object or a
        /// missing holder returns null.
        /// </summary>
        protected AbstractIntervalAction BuildFrame(object value, SceneObject sceneObject)
        {
            AbstractIntervalAction action = null;
            if (sceneObject != null)
            {
                var property = sceneObject.GetPropertyMap().GetPropertyHolder<int>("Frame");
                if (property != null)
                {
                    var interpValue = value as Interpolation<int>;
                    if (interpValue.TransformationType == TransformationType.Relative)
                    {
                        int initialV = 0;
                        // Get and Set take the object as an argument, so the holder reads and
                        // writes this object's frame.
                        Action beginningAction = () =>
                        {
                            initialV = property.Get(sceneObject);
                        };
                        Action<int> valueChangeAction = (v) =>
                        {
                            // Relative frames offset the starting frame: starting at frame 3 with
                            // keyframes 0 and 4 writes values from 3 up to 7. int interpolation is
                            // linear only.
                            property.Set(sceneObject, (v + initialV));
                        };
                        action = BuildAction<int>(interpValue, beginningAction, valueChangeAction, IntInterpolationFunc(interpValue.InterpolationType));
                    }
                    else
                    {
                        Action<int> valueChangeAction = (v) =>
                        {
                            property.Set(sceneObject, (v));
                        };
                        action = BuildAction<int>(interpValue, null, valueChangeAction, IntInterpolationFunc(interpValue.InterpolationType));
                    }
                }
            }
            return action;
        }

        /// <summary>
        /// Brightness on ColorCorrectionModel; both modes compose Brightness.InterfaceMask into
        /// _effect before the action is built.
        /// </summary>
        protected AbstractIntervalAction BuildBrightness(object value, SceneObject sceneObject)
        {
            var interpValue = value as Interpolation<float>;
            if (interpValue.TransformationType == TransformationType.Relative)
            {
                float initialV = 0;
                Action beginningAction = () =>
                {
                    initialV = sceneObject.ColorCorrectionModel.Brightness;
                };
                Action<float> valueChangeAction = (v) =>
                {
                    sceneObject.ColorCorrectionModel.Brightness = (v + initialV);
                };
                _effect = sceneObject.RenderSupport.EffectFactory.ComposeEffect(_effect, Brightness.InterfaceMask);
                return BuildAction<float>(interpValue, beginningAction, valueChangeAction, FloatInterpolationFunc(interpValue.InterpolationType));
            }
            else
            {
                Action<float> valueChangeAction = (v) =>
                {
                    sceneObject.ColorCorrectionModel.Brightness = (v);
                };
                _effect = sceneObject.RenderSupport.EffectFactory.ComposeEffect(_effect, Brightness.InterfaceMask);
                return BuildAction<float>(interpValue, null, valueChangeAction, FloatInterpolationFunc(interpValue.InterpolationType));
            }
        }

        /// <summary>
        /// Contrast follows the same pattern, composing Contrast.InterfaceMask into _effect in both
        /// modes.
        /// </summary>
        protected AbstractIntervalAction BuildContrast(object value, SceneObject sceneObject)
        {
            var interpValue = value as Interpolation<float>;
            if (interpValue.TransformationType == TransformationType.Relative)
            {
                float initialV = 0;
                Action beginningAction = () =>
                {
                    initialV = sceneObject.ColorCorrectionModel.Contrast;
                };
                Action<float> valueChangeAction = (v) =>
                {
                    sceneObject.ColorCorrectionModel.Contrast = (v + initialV);
                };
                _effect = sceneObject.RenderSupport.EffectFactory.ComposeEffect(_effect, Contrast.InterfaceMask);
                return BuildAction<float>(interpValue, beginningAction, valueChangeAction, FloatInterpolationFunc(interpValue.InterpolationType));
            }
            else
            {
                Action<float> valueChangeAction = (v) =>
                {
                    sceneObject.ColorCorrectionModel.Contrast = (v);
                };
                _effect = sceneObject.RenderSupport.EffectFactory.ComposeEffect(_effect, Contrast.InterfaceMask);
                return BuildAction<float>(interpValue, null, valueChangeAction, FloatInterpolationFunc(interpValue.InterpolationType));
            }
        }

        /// <summary>
        /// Saturation follows the same pattern, composing Saturation.InterfaceMask into _effect in
        /// both modes.
        /// </summary>
        protected AbstractIntervalAction BuildSaturation(object value, SceneObject sceneObject)
        {
            var interpValue = value as Interpolation<float>;
            if (interpValue.TransformationType == TransformationType.Relative)
            {
                float initialV = 0;
                Action beginningAction = () =>
                {
                    initialV = sceneObject.ColorCorrectionModel.Saturation;
                };
                Action<float> valueChangeAction = (v) =>
                {
                    sceneObject.ColorCorrectionModel.Saturation = (v + initialV);
                };
                _effect = sceneObject.RenderSupport.EffectFactory.ComposeEffect(_effect, Saturation.InterfaceMask);
                return BuildAction<float>(interpValue, beginningAction, valueChangeAction, FloatInterpolationFunc(interpValue.InterpolationType));
            }
            else
            {
                Action<float> valueChangeAction = (v) =>
                {
                    sceneObject.ColorCorrectionModel.Saturation = (v);
                };
                _effect = sceneObject.RenderSupport.EffectFactory.ComposeEffect(_effect, Saturation.InterfaceMask);
                return BuildAction<float>(interpValue, null, valueChangeAction, FloatInterpolationFunc(interpValue.InterpolationType));
            }
        }

        /// <summary>
        /// Hue follows the same pattern; relative keyframes are added to the hue read at start, and
        /// Hue.InterfaceMask is composed into _effect.
        /// </summary>
        protected AbstractIntervalAction BuildHue(object value, SceneObject sceneObject)
        {
            var interpValue = value as Interpolation<float>;
            if (interpValue.TransformationType == TransformationType.Relative)
            {
                float initialV = 0;
                Action beginningAction = () =>
                {
                    initialV = sceneObject.ColorCorrectionModel.Hue;
                };
                Action<float> valueChangeAction = (v) =>
                {
                    sceneObject.ColorCorrectionModel.Hue = (v + initialV);
                };
                _effect = sceneObject.RenderSupport.EffectFactory.ComposeEffect(_effect, Hue.InterfaceMask);
                return BuildAction<float>(interpValue, beginningAction, valueChangeAction, FloatInterpolationFunc(interpValue.InterpolationType));
            }
            else
            {
                Action<float> valueChangeAction = (v) =>
                {
                    sceneObject.ColorCorrectionModel.Hue = (v);
                };
                _effect = sceneObject.RenderSupport.EffectFactory.ComposeEffect(_effect, Hue.InterfaceMask);
                return BuildAction<float>(interpValue, null, valueChangeAction, FloatInterpolationFunc(interpValue.InterpolationType));
            }
        }

        /// <summary>
        /// Skew on TransformModel with additive relative mode and vector interpolation, Cubic
        /// included.
        /// </summary>
        protected AbstractIntervalAction BuildSkew(object value, SceneObject sceneObject)
        {
            var interpValue = value as Interpolation<Vector2D>;
            if (interpValue.TransformationType == TransformationType.Relative)
            {
                Vector2D initialV = Vector2D.Zero;
                Action beginningAction = () =>
                {
                    initialV = sceneObject.TransformModel.Skew;
                };
                Action<Vector2D> valueChangeAction = (v) =>
                {
                    sceneObject.TransformModel.Skew = (v + initialV);
                };
                return BuildAction<Vector2D>(interpValue, beginningAction, valueChangeAction, VectorInterpolationFunc(interpValue.InterpolationType));
            }
            else
            {
                Action<Vector2D> valueChangeAction = (v) =>
                {
                    sceneObject.TransformModel.Skew = (v);
                };
                return BuildAction<Vector2D>(interpValue, null, valueChangeAction, VectorInterpolationFunc(interpValue.InterpolationType));
            }
        }

        /// <summary>
        /// Mask counterpart of BuildSkew, writing MaskModel.Skew.
        /// </summary>
        protected AbstractIntervalAction BuildMaskSkew(object value, SceneObject sceneObject)
        {
            var mso = sceneObject as MaskTextureSceneObject;
            if (mso == null)
                return null;
            var interpValue = value as Interpolation<Vector2D>;
            if (interpValue.TransformationType == TransformationType.Relative)
            {
                Vector2D initialV = Vector2D.Zero;
                Action beginningAction = () =>
                  {
                      initialV = mso.MaskModel.Skew;
                  };
                Action<Vector2D> valueChangeAction = (v) =>
                  {
                      mso.MaskModel.Skew = (v + initialV);
                  };
                return BuildAction<Vector2D>(interpValue, beginningAction, valueChangeAction, VectorInterpolationFunc(interpValue.InterpolationType));
            }
            else
            {
                Action<Vector2D> valueChangeAction = (v) =>
                  {
                      mso.MaskModel.Skew = v;
                  };
                return BuildAction<Vector2D>(interpValue, null, valueChangeAction, VectorInterpolationFunc(interpValue.InterpolationType));
            }
        }
        #endregion

        #region Interpolate Functions
        /// <summary>
        /// Returns the (linear, cubic) pair for Vector2D: null for None, (null, cubic) for Cubic
        /// and (linear, null) for any other type, so at most one item is set and BuildAction picks
        /// whichever is present.
        /// </summary>
        protected static Tuple<Func<Vector2D, Vector2D, float, Vector2D>, Func<Vector2D, Vector2D, Vector2D, Vector2D, float, Vector2D>> VectorInterpolationFunc(InterpolationType interType)
        {
            Tuple<Func<Vector2D, Vector2D, float, Vector2D>, Func<Vector2D, Vector2D, Vector2D, Vector2D, float, Vector2D>> result = null;
            switch (interType)
            {
                case InterpolationType.None:
                    break;
                default:
                    result = new Tuple<Func<Vector2D, Vector2D, float, Vector2D>, Func<Vector2D, Vector2D, Vector2D, Vector2D, float, Vector2D>>(Vector2D.LinearInterpolation, null);
                    break;
                // The default label sits above this case, but C# matches case labels regardless of
                // their position, so Cubic still reaches this branch.
                case InterpolationType.Cubic:
                    result = new Tuple<Func<Vector2D, Vector2D, float, Vector2D>, Func<Vector2D, Vector2D, Vector2D, Vector2D, float, Vector2D>>(null, Vector2D.CubicInterpolation);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Colour has no cubic function: every type except None gets linear, Cubic included, so
        /// BuildAction falls back to Item1.
        /// </summary>
        protected static Tuple<Func<Color, Color, float, Color>, Func<Color, Color, Color, Color, float, Color>> ColorInterpolationFunc(InterpolationType interType)
        {
            Tuple<Func<Color, Color, float, Color>, Func<Color, Color, Color, Color, float, Color>> result = null;
            switch (interType)
            {
                case InterpolationType.None:
                    break;
                default:
                    result = new Tuple<Func<Color, Color, float, Color>, Func<Color, Color, Color, Color, float, Color>>(Color.LinearInterpolation, null);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Float mirrors the vector helper: null for None, cubic only for Cubic, linear otherwise.
        /// </summary>
        protected static Tuple<Func<float, float, float, float>, Func<float, float, float, float, float, float>> FloatInterpolationFunc(InterpolationType interType)
        {
            Tuple<Func<float, float, float, float>, Func<float, float, float, float, float, float>> result = null;
            switch (interType)
            {
                case InterpolationType.None:
                    break;
                default:
                    result = new Tuple<Func<float, float, float, float>, Func<float, float, float, float, float, float>>(MathHelper.LinearInterpolation, null);
                    break;
                case InterpolationType.Cubic:
                    result = new Tuple<Func<float, float, float, float>, Func<float, float, float, float, float, float>>(null, MathHelper.CubicInterpolation);
                    break;
            }

            return result;
        }

        /// <summary>
        /// int tracks get linear interpolation for every type except None.
        /// </summary>
        protected static Tuple<Func<int, int, float, int>, Func<int, int, int, int, float, int>> IntInterpolationFunc(InterpolationType interType)
        {
            Tuple<Func<int, int, float, int>, Func<int, int, int, int, float, int>> result = null;
            switch (interType)
            {
                case InterpolationType.None:
                    break;
                default:
                    result = new Tuple<Func<int, int, float, int>, Func<int, int, int, int, float, int>>(MathHelper.LinearInterpolation, null);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Size tracks get linear interpolation for every type except None.
        /// </summary>
        protected static Tuple<Func<Size, Size, float, Size>, Func<Size, Size, Size, Size, float, Size>> SizeInterpolationFunc(InterpolationType interType)
        {
            Tuple<Func<Size, Size, float, Size>, Func<Size, Size, Size, Size, float, Size>> result = null;
            switch (interType)
            {
                case InterpolationType.None:
                    break;
                default:
                    result = new Tuple<Func<Size, Size, float, Size>, Func<Size, Size, Size, Size, float, Size>>(Size.LinearInterpolation, null);
                    break;
            }
            return result;
        }
        #endregion
    }
}
