/*
 * Turns scene action resources into interval actions bound to a scene object. The public
 * BuildAction overloads pick a builder by the exact runtime type of the resource, using a
 * per-instance table that callers can extend or override. Composite builders (parallel, sequence,
 * repeat, timed) call back into BuildAction, so their children use the same table, and a string
 * child is resolved by name through the ActionsResource. Property actions find a property holder
 * by name, then pick a typed builder from static arrays indexed by the property's type id. Each
 * typed builder hooks the action's Beginning and ValueChange events, either writing values
 * directly or combining them with the value read when the action begins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Events;
using Evtero.Graphics.Effects;
using Evtero.Platform;
using Evtero.Renderers;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.Builders.V2;
using Evtero.Threading;
using Evtero.Utils;
using static Evtero.Utils.Tweeners;
using static Evtero.Utils.TweenersBulder;

namespace Evtero.Scene.V2.Builders.V2
{
	/// <summary>
	/// Provides methods to build action from either <see cref="ActionResource"/> or <see cref="ActionFrameResource"/>.
	/// </summary>
	public class ActionBuilder
	{
		/// <summary>
		/// Shared by every call to BuildMethodAction, where it is handed to Type2Generic.Process
		/// together with the per-call context.
		/// </summary>
		private static readonly FuncActionCreator FuncActionCreator = new FuncActionCreator();
		/// <summary>
		/// Indexed by the type id of a property holder; a slot left null means discrete actions are
		/// not supported for that property type.
		/// </summary>
		private static readonly Func<DiscreteActionResource, IPropertyHolder, SceneObject, AbstractIntervalAction>[]
			DiscreteActionFunctions = BuildDiscreteActionsFunctions();
		/// <summary>
		/// Same indexing as the discrete table, but the string and enum slots are explicitly null,
		/// so interpolation on those property types yields null.
		/// </summary>
		private static readonly Func<InterpolateActionResource, IPropertyHolder, SceneObject, AbstractIntervalAction>[]
			InterpolateActionFunctions = BuildInterpolateActionsFunctions();
		/// <summary>
		/// Indexed by the integer value of a frame's time function; each entry builds the easing
		/// curve that maps elapsed fraction to progress.
		/// </summary>
		private static readonly Func<ActionFrameResource, Func<float, float>>[] TimeFunctions = BuildTimeFunctions();
		/// <summary>
		/// Per-instance map from the exact runtime type of a resource to its builder; it is not
		/// static so that RegisterFunction on one builder does not affect others.
		/// </summary>
		private readonly Dictionary<Type, Func<object, SceneObject, ActionsResource, AbstractIntervalAction>> _actionFunctions;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ActionBuilder"/> class
		/// </summary>
		public ActionBuilder()
		{
			// Several of the registered builders are instance methods that recurse through this
			// dictionary, so overrides added later also apply to nested children.
			_actionFunctions = new Dictionary<Type, Func<object, SceneObject, ActionsResource, AbstractIntervalAction>>();
			// A plain string registered here lets composite resources refer to another named
			// action in the same ActionsResource instead of embedding it.
			_actionFunctions.Add(typeof (string), BuildActionByName);
			_actionFunctions.Add(typeof (MethodActionResource), BuildMethodAction);
			_actionFunctions.Add(typeof (DiscreteActionResource), BuildDiscreteAction);
			_actionFunctions.Add(typeof(EmptyActionResource), BuildEmptyAction);
			_actionFunctions.Add(typeof(InterpolateActionResource), BuildInterpolateAction);
			_actionFunctions.Add(typeof(ParallelActionResource), BuildParallerAction);
			_actionFunctions.Add(typeof(RepeatActionResource), BuildRepeatAction);
			_actionFunctions.Add(typeof(SequenceActionResource), BuildSequenceAction);
			_actionFunctions.Add(typeof(TimedActionResource), BuildTimedAction);
			_actionFunctions.Add(typeof (PostStateMachineEventResource), BuildPostSmEventAction);
		}

		/// <summary>
		/// Registers new function to build action.
		/// </summary>
		/// <param name="type">Type of action resource function constructs.</param>
		/// <param name="func">Function to build action.</param>
		public void RegisterFunction(Type type, Func<object, SceneObject, ActionsResource, AbstractIntervalAction> func)
		{
			// The indexer adds a new type or silently replaces an existing builder, including any
			// of the built-in ones registered in the constructor.
			_actionFunctions[type] = func;
		}

		#region Build actions

		private AbstractIntervalAction BuildActionByName(object actionName, SceneObject destObject, ActionsResource actionsResource)
		{
			// Adapts the string entry of the dispatch table to the name-based overload.
			return BuildAction((string) actionName, destObject, actionsResource);
		}

		/// <summary>
		/// Builds action from <see cref="ActionsResource"/> and names of action with specified destination object.
		/// </summary>
		/// <param name="name">Name of action.</param>
		/// <param name="destObject">Destination object.</param>
		/// <param name="actionsResource">Actions resource which contains name of action.</param>
		/// <returns>Built action.</returns>
		public AbstractIntervalAction BuildAction(string name, SceneObject destObject, ActionsResource actionsResource)
		{
			// TryGetValue leaves resource null when the name is absent, so an unknown name falls
			// through and returns null rather than throwing.
			object resource;
			AbstractIntervalAction ret = null;
			actionsResource.Actions.TryGetValue(name, out resource);
			if (resource != null)
			{
				// The looked-up value is dispatched again by its runtime type, so a named entry
				// may itself be a string alias or any registered resource type.
				ret = BuildAction(resource, destObject, actionsResource);
			}
			return ret;
		}

		/// <summary>
		/// Builds action from concrete resource with specified destination object.
		/// </summary>
		/// <param name="resource">Action resource.</param>
		/// <param name="destObject">Destination object.</param>
		/// <param name="actionsResource">Actions resource</param>
		/// <returns></returns>
		public AbstractIntervalAction BuildAction(object resource, SceneObject destObject, ActionsResource actionsResource)
		{
			Func<object, SceneObject, ActionsResource, AbstractIntervalAction> func;
			// Lookup uses the exact runtime type, so a subclass of a registered resource type
			// finds no builder; a null resource throws here because GetType is called on it.
			_actionFunctions.TryGetValue(resource.GetType(), out func);
			if (func != null)
			{
				return func(resource, destObject, actionsResource);
			}
			// Unregistered resource types produce null instead of an exception, and composite
			// builders store that null as a child.
			return null;
		}

		#endregion

		#region Internal methods

		#region Build specific actions

		protected static AbstractIntervalAction BuildMethodAction(object resource, SceneObject sceneObject, ActionsResource actionsResource)
		{
			var res = (MethodActionResource) resource;
			// The method is looked up by name on the destination object's method map; an unknown
			// name makes the whole build return null.
			var methodHolder = sceneObject.GetMethodMap().GetMethodHolder(res.MethodName);
			if (methodHolder != null)
			{
				// Copies the holder's parameter types, one per parameter, into an array that
				// Type2Generic.Process receives along with a context holding the object, holder,
				// resource parameters and end flag.
				var methodParamTypes = new Type[methodHolder.ParametersCount];
				for (int i = 0; i < methodHolder.ParametersCount; i++)
					methodParamTypes[i] = methodHolder[i];
				return Type2Generic.Process<FuncActionContext, AbstractIntervalAction>(methodParamTypes,
					new FuncActionContext(sceneObject, methodHolder, res.Parameters, res.DoMethodOnEnd),
					FuncActionCreator);
			}
			return null;
		}

		protected static AbstractIntervalAction BuildDiscreteVector2DAction(DiscreteActionResource res, IPropertyHolder funcHolder,
			SceneObject sceneObject)
		{
			// Every discrete builder creates the typed action first and then passes it to
			// BuildTypedDiscreteAction to set duration, start value and event handlers.
			var ret = new DiscreteIntervalAction<Vector2D>();
			Func<Vector2D, Vector2D, Vector2D> operationFunc = null;
			// Add and Mult select how the resource value is combined with the property value
			// captured at Beginning; Set leaves the function null because the Set path never calls
			// it.
			switch (res.Operation)
			{
				case Operation.Add:
					operationFunc = (initV, v) => ((initV + v));
					break;
				case Operation.Mult:
					operationFunc = (initV, v) => ((initV*v));
					break;
			}
			BuildTypedDiscreteAction(ret, res.Duration, res.Value, res.Operation, funcHolder, sceneObject, operationFunc);
			return ret;
		}

		protected static AbstractIntervalAction BuildDiscreteFloatAction(DiscreteActionResource res, IPropertyHolder funcHolder,
			SceneObject sceneObject)
		{
			var ret = new DiscreteIntervalAction<float>();
			Func<float, float, float> operationFunc = null;
			switch (res.Operation)
			{
				case Operation.Add:
					operationFunc = (initV, v) => ((initV + v));
					break;
				case Operation.Mult:
					operationFunc = (initV, v) => ((initV * v));
					break;
			}
			BuildTypedDiscreteAction(ret, res.Duration, res.Value, res.Operation, funcHolder, sceneObject, operationFunc);
			return ret;
		}

		protected static AbstractIntervalAction BuildDiscreteIntAction(DiscreteActionResource res, IPropertyHolder funcHolder, SceneObject sceneObject)
		{
			var ret = new DiscreteIntervalAction<int>();
			Func<int, int, int> operationFunc = null;
			switch (res.Operation)
			{
				case Operation.Add:
					operationFunc = (initV, v) => ((initV + v));
					break;
				case Operation.Mult:
					operationFunc = (initV, v) => ((initV * v));
					break;
			}
			BuildTypedDiscreteAction(ret, res.Duration, res.Value, res.Operation, funcHolder, sceneObject, operationFunc);
			return ret;
		}

		protected static AbstractIntervalAction BuildDiscreteColorAction(DiscreteActionResource res, IPropertyHolder funcHolder,
			SceneObject sceneObject)
		{
			var ret = new DiscreteIntervalAction<Color>();
			Func<Color, Color, Color> operationFunc = null;
			switch (res.Operation)
			{
				case Operation.Add:
					operationFunc = (initV, v) => ((initV + v));
					break;
				case Operation.Mult:
					operationFunc = (initV, v) => ((initV * v));
					break;
			}
			BuildTypedDiscreteAction(ret, res.Duration, res.Value, res.Operation, funcHolder, sceneObject, operationFunc);
			return ret;
		}

		protected static AbstractIntervalAction BuildDiscreteColorFAction(DiscreteActionResource res, IPropertyHolder funcHolder,
			SceneObject sceneObject)
		{
			var ret = new DiscreteIntervalAction<ColorF>();
			Func<ColorF, ColorF, ColorF> operationFunc = null;
			switch (res.Operation)
			{
				case Operation.Add:
					operationFunc = (initV, v) => ((initV + v));
					break;
				case Operation.Mult:
					operationFunc = (initV, v) => ((initV * v));
					break;
			}
			BuildTypedDiscreteAction(ret, res.Duration, res.Value, res.Operation, funcHolder, sceneObject, operationFunc);
			return ret;
		}

		/// <summary>
		/// Only Add has a combining function for sizes; Set is handled in BuildTypedDiscreteAction
		/// without one.
		/// </summary>
		protected static AbstractIntervalAction BuildDiscreteSizeAction(DiscreteActionResource res, IPropertyHolder funcHolder, SceneObject sceneObject)
		{
			var ret = new DiscreteIntervalAction<Size>();
			Func<Size, Size, Size> operationFunc = null;
			switch (res.Operation)
			{
				case Operation.Add:
					operationFunc = (initV, v) => ((initV + v));
					break;
			}
			BuildTypedDiscreteAction(ret, res.Duration, res.Value, res.Operation, funcHolder, sceneObject, operationFunc);
			return ret;
		}

		protected static AbstractIntervalAction BuildDiscreteBoolAction(DiscreteActionResource res, IPropertyHolder funcHolder, SceneObject sceneObject)
		{
			var ret = new DiscreteIntervalAction<bool>();
			Func<bool, bool, bool> operationFunc = null;
			// Booleans map Add to exclusive or and Mult to logical and: with a captured true, Add
			// of true gives false and Mult of false gives false.
			switch (res.Operation)
			{
				case Operation.Add:
					operationFunc = (initV, v) => ((initV ^ v));
					break;
				case Operation.Mult:
					operationFunc = (initV, v) => ((initV & v));
					break;
			}
			BuildTypedDiscreteAction(ret, res.Duration, res.Value, res.Operation, funcHolder, sceneObject, operationFunc);
			return ret;
		}

		/// <summary>
		/// Used for types with no arithmetic (strings, rectangles): only Operation.Set is accepted
		/// and any other operation throws InvalidOperationException before the action is
		/// configured.
		/// </summary>
		protected static AbstractIntervalAction BuildDiscreteSetAction<T>(DiscreteActionResource res, IPropertyHolder funcHolder, SceneObject sceneObject)
		{
			var ret = new DiscreteIntervalAction<T>();
			Func<T, T, T> operationFunc = null;
			switch (res.Operation)
			{
				case Operation.Set:
					break;
				default:
					throw new InvalidOperationException();
			}
			BuildTypedDiscreteAction(ret, res.Duration, res.Value, res.Operation, funcHolder, sceneObject, operationFunc);
			return ret;
		}

		/// <summary>
		/// Enum-like properties are carried through the action wrapped in ComparableEquality, and
		/// only Set is accepted; other operations throw NotSupportedException.
		/// </summary>
		protected static AbstractIntervalAction BuildDiscreteComparableEqualityAction<T>(DiscreteActionResource res, IPropertyHolder fh,
			SceneObject sceneObject) where T : IComparable
		{
			var ret = new DiscreteIntervalAction<ComparableEquality<T>>();
			switch (res.Operation)
			{
				case Operation.Set:
					break;
				default:
					throw new NotSupportedException();
			}
			// The cast requires the holder to be typed for T; the DiscreteActionFunctions table
			// only routes here when the holder's type id matches T.
			var funcHolder = (IPropertyHolder<T>) fh;
			var defaultValue = funcHolder.DefaultValue;
			ret.DurationInSeconds = res.Duration;
			// The raw resource value is converted using the holder's default value and then
			// wrapped, because the action is typed on the wrapper, not on T.
			ret.StartValue = new ComparableEquality<T> {Value = ResourceConverter.Convert(res.Value, defaultValue)};
			// The handler unwraps the value before writing it, so the property receives a plain T.
			ret.ValueChange += v => funcHolder.Set(sceneObject, v.Value);
			return ret;
		}

		/// <summary>
		/// Each failure on the way (wrong resource type, unknown property name, type id outside the
		/// table, empty slot) returns null rather than throwing.
		/// </summary>
		protected static AbstractIntervalAction BuildDiscreteAction(object resource, SceneObject sceneObject, ActionsResource actionsResource)
		{
			var res = resource as DiscreteActionResource;
			if (res != null)
			{
				var funcHolder = sceneObject.GetPropertyMap().GetPropertyHolder(res.PropertyName);
				if (funcHolder != null)
				{
					// The bound check guards against type ids registered after the table was sized
					// from LastFreeId.
					if (funcHolder.PropertyType.TypeId < DiscreteActionFunctions.Length)
					{
						Func<DiscreteActionResource, IPropertyHolder, SceneObject, AbstractIntervalAction> function =
							DiscreteActionFunctions[funcHolder.PropertyType.TypeId];
						if (function != null)
							return function.Invoke(res, funcHolder, sceneObject);
					}
				}
			}
			return null;
		}

		protected static void BuildTypedDiscreteAction<T>(DiscreteIntervalAction<T> action, float duration,
			object startValue, Operation operation, IPropertyHolder fh,
			SceneObject sceneObject, Func<T, T, T> operationFunc)
		{
			// A holder of a different element type makes this cast throw InvalidCastException; the
			// callers pick T from the holder's type id.
			var funcHolder = (IPropertyHolder<T>) fh;
			var defaultValue = funcHolder.DefaultValue;
			action.DurationInSeconds = duration;
			action.StartValue = ResourceConverter.Convert(startValue, defaultValue);
			// Set writes each produced value straight to the property; Add and Mult instead
			// combine it with the value read when the action starts.
			if (operation == Operation.Set)
				action.ValueChange += v => funcHolder.Set(sceneObject, v);
			else
			{
				// Captured by both handlers below, so the relative result depends on Beginning
				// firing before ValueChange: a property of 10 with Add and value 5 is written as
				// 15.
				T initialValue = default(T);
				action.Beginning += () => initialValue = funcHolder.Get(sceneObject);
				action.ValueChange += v => funcHolder.Set(sceneObject, operationFunc.Invoke(initialValue, v));
			}
		}

		protected static AbstractIntervalAction BuildInterpolateVector2DAction(InterpolateActionResource res,
			IPropertyHolder funcHolder, SceneObject sceneObject)
		{
			// The interpolate builders choose the combining function the same way as the discrete
			// ones, then pass a type-specific linear interpolation delegate to
			// BuildTypedInterpolateAction.
			Func<Vector2D, Vector2D, Vector2D> operationFunc = null;
			switch (res.Operation)
			{
				case Operation.Add:
					operationFunc = (initV, v) => ((initV + v));
					break;
				case Operation.Mult:
					operationFunc = (initV, v) => ((initV*v));
					break;
			}
			// This value only seeds the captured parameter of BuildTypedInterpolateAction; with
			// Add or Mult it is replaced by the property value at each segment's Beginning.
			Vector2D initialValue = Vector2D.Zero;
			return BuildTypedInterpolateAction(res, initialValue, Vector2D.LinearInterpolationDelegate,
				operationFunc, funcHolder, sceneObject);
		}

		protected static AbstractIntervalAction BuildInterpolateRectangleAction(InterpolateActionResource res,
			IPropertyHolder funcHolder, SceneObject sceneObject)
		{
			// No combining function is supplied for rectangles; the Set path is the one that does
			// not use it.
			Func<Rectangle, Rectangle, Rectangle> operationFunc = null;
			Rectangle initialValue = Rectangle.Empty;
			return BuildTypedInterpolateAction(res, initialValue, Rectangle.LinearInterpolationDelegate,
				operationFunc, funcHolder, sceneObject);
		}

		protected static AbstractIntervalAction BuildInterpolateIntAction(InterpolateActionResource res,
			IPropertyHolder funcHolder, SceneObject sceneObject)
		{
			Func<int, int, int> operationFunc = null;
			switch (res.Operation)
			{
				case Operation.Add:
					operationFunc = (initV, v) => ((initV + v));
					break;
				case Operation.Mult:
					operationFunc = (initV, v) => ((initV * v));
					break;
			}
			int initialValue = 0;
			return BuildTypedInterpolateAction(res, initialValue, MathHelper.LinearIntInterpolationDelegate,
				operationFunc, funcHolder, sceneObject);
		}

		protected static AbstractIntervalAction BuildInterpolateFloatAction(InterpolateActionResource res,
			IPropertyHolder funcHolder, SceneObject sceneObject)
		{
			Func<float, float, float> operationFunc = null;
			switch (res.Operation)
			{
				case Operation.Add:
					operationFunc = (initV, v) => ((initV + v));
					break;
				case Operation.Mult:
					operationFunc = (initV, v) => ((initV * v));
					break;
			}
			float initialValue = 0;
			return BuildTypedInterpolateAction(res, initialValue, MathHelper.LinearFloatInterpolationDelegate,
				operationFunc, funcHolder, sceneObject);
		}

		protected static AbstractIntervalAction BuildInterpolateColorAction(InterpolateActionResource res, IPropertyHolder funcHolder,
			SceneObject sceneObject)
		{
			Func<Color, Color, Color> operationFunc = null;
			switch (res.Operation)
			{
				case Operation.Add:
					operationFunc = (initV, v) => ((initV + v));
					break;
				case Operation.Mult:
					operationFunc = (initV, v) => ((initV * v));
					break;
			}
			Color initialValue = Color.Transparent;
			return BuildTypedInterpolateAction(res, initialValue, Color.LinearInterpolationDelegate,
				operationFunc, funcHolder, sceneObject);
		}

		protected static AbstractIntervalAction BuildInterpolateColorFAction(InterpolateActionResource res,
			IPropertyHolder funcHolder, SceneObject sceneObject)
		{
			Func<ColorF, ColorF, ColorF> operationFunc = null;
			switch (res.Operation)
			{
				case Operation.Add:
					operationFunc = (initV, v) => ((initV + v));
					break;
				case Operation.Mult:
					operationFunc = (initV, v) => ((initV * v));
					break;
			}
			ColorF initialValue = ColorF.Transparent;
			return BuildTypedInterpolateAction(res, initialValue, ColorF.LinearInterpolationDelegate,
				operationFunc, funcHolder, sceneObject);
		}

		protected static AbstractIntervalAction BuildInterpolateSizeAction(InterpolateActionResource res, IPropertyHolder funcHolder,
			SceneObject sceneObject)
		{
			Func<Size, Size, Size> operationFunc = null;
			switch (res.Operation)
			{
				case Operation.Add:
					operationFunc = (initV, v) => ((initV + v));
					break;
			}
			Size initialValue = Size.Empty;
			return BuildTypedInterpolateAction(res, initialValue, Size.LinearInterpolationDelegate,
				operationFunc, funcHolder, sceneObject);
		}

		protected static AbstractIntervalAction BuildInterpolateBoolAction(InterpolateActionResource res, IPropertyHolder funcHolder,
			SceneObject sceneObject)
		{
			Func<bool, bool, bool> operationFunc = null;
			switch (res.Operation)
			{
				case Operation.Add:
					operationFunc = (initV, v) => ((initV ^ v));
					break;
				case Operation.Mult:
					operationFunc = (initV, v) => ((initV & v));
					break;
			}
			// The literal false plays the role of the initial value that the other builders hold
			// in a local.
			return BuildTypedInterpolateAction(res, false, MathHelper.LinearBoolInterpolationDelegate,
				operationFunc, funcHolder, sceneObject);
		}

		/// <summary>
		/// Mirrors BuildDiscreteAction, but dispatches through the interpolate table, whose null
		/// slots make string and enum properties return null.
		/// </summary>
		protected static AbstractIntervalAction BuildInterpolateAction(object resource, SceneObject sceneObject, ActionsResource actionsResource)
		{
			var res = resource as InterpolateActionResource;
			if (res != null)
			{
				var funcHolder = sceneObject.GetPropertyMap().GetPropertyHolder(res.PropertyName);
				if (funcHolder != null)
				{
					if (funcHolder.PropertyType.TypeId < InterpolateActionFunctions.Length)
					{
						Func<InterpolateActionResource, IPropertyHolder, SceneObject, AbstractIntervalAction> function =
							InterpolateActionFunctions[funcHolder.PropertyType.TypeId];
						if (function != null)
						{
							AbstractIntervalAction ret = function.Invoke(res, funcHolder, sceneObject);
							return ret;
						}
					}
				}
			}
			return null;
		}

		protected static AbstractIntervalAction BuildTypedInterpolateAction<S>(InterpolateActionResource res,
			S initialValue, Func<S, S, float, S> interpolationFunc, Func<S, S, S> operationFunc,
			IPropertyHolder fh, SceneObject sceneObject)
		{
			// The as cast turns a holder of a different element type into null, so the method
			// returns null instead of throwing.
			var funcHolder = fh as IPropertyHolder<S>;
			if (funcHolder != null)
			{
                ActionFrameResource[] frames = res.Frames;
				// An empty frame list yields null.
				if (frames.Length > 0)
				{
					int counter = 0;
					AbstractIntervalAction[] actions;
					var frame = frames[0];
					// When the first keyframe starts after zero, a leading empty action of that
					// length delays the animation: frames at 0.5, 1 and 2 seconds give a 0.5 s
					// wait plus segments of 0.5 s and 1 s, three actions in all.
					if (frame.Time > 0)
 					{
						AbstractIntervalAction emptyAction = new EmptyIntervalAction(0) {DurationInSeconds = frame.Time};
						actions = new AbstractIntervalAction[frames.Length];
						actions[counter++] = emptyAction;
					}
					else
					{
						// With the first keyframe at zero, n frames give n minus one segments, so
						// a single frame at time zero produces an empty array.
						actions = new AbstractIntervalAction[frames.Length - 1];
					}
				    var defaultValue = funcHolder.DefaultValue;
					// Each adjacent pair of frames becomes one segment whose duration is the
					// difference of their times; the last frame only supplies an end value.
					for (int i = 0; i < frames.Length - 1; i++)
					{
						var start = frames[i];
						var end = frames[i + 1];
						// A frame with InterpolationMethod.None holds its own value for the whole
						// segment, reusing the discrete path, and the next frame's value is not
						// used for it.
						if (start.Method == InterpolationMethod.None)
						{
							var discreteAction = new DiscreteIntervalAction<S>();
							BuildTypedDiscreteAction(discreteAction, end.Time - start.Time, start.Value,
								res.Operation, funcHolder, sceneObject, operationFunc);
							actions[counter++] = discreteAction;
						}
						else
						{
							var interpolateAction = new InterpolateIntervalAction<S>();
							interpolateAction.StartValue = ResourceConverter.Convert(start.Value, defaultValue);
							interpolateAction.EndValue = ResourceConverter.Convert(end.Value, defaultValue);
							interpolateAction.DurationInSeconds = end.Time - start.Time;
							// The easing curve is picked by the starting frame's time function and
							// built from that frame, so parametric curves read their parameters
							// from the start frame.
							interpolateAction.TimeFunction = TimeFunctions[(int) start.TimeFunction].Invoke(start);
						    if (res.Operation == Operation.Set)
						    {
						        interpolateAction.ValueChange += v => funcHolder.Set(sceneObject, v);
						    }
						    else
						    {
						        // All segments share the one captured initialValue parameter, and
						        // each segment's Beginning overwrites it, so with Add the second
						        // segment combines with the property value written by the first.
						        interpolateAction.Beginning += () => initialValue = funcHolder.Get(sceneObject);
						        interpolateAction.ValueChange
						            += v => funcHolder.Set(sceneObject, operationFunc.Invoke(initialValue, v));
						    }
						    interpolateAction.InterpolateFunction = interpolationFunc;
							actions[counter++] = interpolateAction;
						}
					}

					// Several segments are chained in a sequence; a single action is returned on
					// its own, and an empty array falls through to null.
					if (actions.Length > 1)
					{
						return new SequenceInterval(actions);
					}
					else if (actions.Length > 0)
					{
						return actions[0];
					}
				}
			}
			return null;
		}

		#endregion

		#region Build composite actions

		protected static AbstractIntervalAction BuildEmptyAction(object resource, SceneObject sceneObject, ActionsResource actionsResource)
		{
			var res = (EmptyActionResource)resource;
			// The empty action only waits; its length comes from the resource's Duration.
			return new EmptyIntervalAction(0) {DurationInSeconds = res.Duration};
		}

        protected static AbstractIntervalAction BuildPostSmEventAction(object resource, SceneObject sceneObject, ActionsResource actionsResource)
        {
            AbstractIntervalAction ret = null;
            if (sceneObject != null)
            {
                var res = (PostStateMachineEventResource)resource;
                var target = sceneObject;
                // A null TargetObjectId targets the destination object itself; otherwise the id is
                // looked up from it, and an id that is not found yields a null action.
                if (res.TargetObjectId != null)
                {
                    target = sceneObject.FindById<SceneObject>(res.TargetObjectId);
                }
                if (target != null)
                {
                    // The thread environment and event are resolved once at build time, so every
                    // run of the action posts the same event object.
                    var threadEnv = target.Game.Platform.GameThreadEnvironment;
                    var ev = new ParamEvent<string>(res.EventId);
                    // Sending is marshalled asynchronously to the game thread environment, and the
                    // state machine is checked for null only when the marshalled delegate runs,
                    // not at build time.
                    ret = new FuncAction(() => threadEnv.MarshalAsync(() =>
                    {
                        if (target.StateMachine != null)
                        {
                            target.StateMachine.SendEvent(ev);
                        }
                    }), res.DoOnEnd).AsInterval();
                }  
            }
            return ret;
        }

		protected AbstractIntervalAction BuildParallerAction(object resource, SceneObject sceneObject, ActionsResource actionsResource)
		{
			var res = (ParallelActionResource)resource;
			// Children are built in resource order through the instance BuildAction, so a child
			// that cannot be built leaves a null entry in the array.
			var actions = new AbstractIntervalAction[res.Actions.Length];
			for (int i = 0; i < res.Actions.Length; i++)
			{
				var childRes = res.Actions[i];
				var childAction = BuildAction(childRes, sceneObject, actionsResource);
				actions[i] = childAction;
            }
            return new ParallelInterval(actions);
		}

		protected AbstractIntervalAction BuildRepeatAction(object resource, SceneObject sceneObject, ActionsResource actionsResource)
		{
			var res = (RepeatActionResource)resource;
			// The child is built through the same dispatch table and repeated res.Iterations times
			// by RepeatInterval.
			return new RepeatInterval(BuildAction(res.Action, sceneObject, actionsResource), res.Iterations);
		}

		protected AbstractIntervalAction BuildSequenceAction(object resource, SceneObject sceneObject, ActionsResource actionsResource)
		{
			var res = (SequenceActionResource)resource;
			// Same construction as the parallel builder, but the children are chained in order
			// instead of run together.
			var actions = new AbstractIntervalAction[res.Actions.Length];
			for (int i = 0; i < res.Actions.Length; i++)
			{
				var childRes = res.Actions[i];
				var childAction = BuildAction(childRes, sceneObject, actionsResource);
				actions[i] = childAction;
			}
			return new SequenceInterval(actions);
		}

		protected AbstractIntervalAction BuildTimedAction(object resource, SceneObject sceneObject, ActionsResource actionsResource)
		{
			var res = (TimedActionResource)resource;
			// The child action is wrapped with an explicit duration taken from the resource.
			return new TimedIntervalAction(BuildAction(res.Action, sceneObject, actionsResource), 0) { DurationInSeconds = res.Duration };
		}

		#endregion

		#region Build Frames

		private static Func<float, float> BuildLinearTf(ActionFrameResource res)
		{
			// Every frame time function takes the frame resource; the non-parametric ones ignore
			// it and return shared delegates.
			return Linear.LinearOnUnitIntervalDelegate;
		}

		private static Func<float, float> BuildQuadInTf(ActionFrameResource res)
		{
			return Tweeners.Quad.EaseInOnUnitIntervalDelegate;
		}

		private static Func<float, float> BuildQuadOutTf(ActionFrameResource res)
		{
			return Tweeners.Quad.EaseOutOnUnitIntervalDelegate;
		}

		private static Func<float, float> BuildParametricQuadInTf(ActionFrameResource res)
		{
			// Exactly one parameter is required; any other count throws ArgumentException while
			// the action is being built.
			if (res.TimeFunctionParameters.Length != 1)
			{
				throw new ArgumentException("Expecting 1 parameter for parametric quad in time function");
			}
			var a = (float) res.TimeFunctionParameters[0];
			// The curve a·t² − a·t + t keeps 0 at t = 0 and 1 at t = 1; with a = 0.5 and t = 0.5
			// it gives 0.375, lagging behind linear.
			return t => (a*t*t - a*t + t);
		}

		private static Func<float, float> BuildParametricQuadOutTf(ActionFrameResource res)
		{
			if (res.TimeFunctionParameters.Length != 1)
			{
				throw new ArgumentException("Expecting 1 parameter for parametric quad out time function");
			}
			var a = (float)res.TimeFunctionParameters[0];
			// The mirrored curve −a·t² + a·t + t also runs from 0 to 1; with a = 0.5 and t = 0.5
			// it gives 0.625, running ahead of linear.
			return t => (-a * t * t + a * t + t);
		}

		private static Func<float, float> BuildCubicBezierTf(ActionFrameResource res)
		{
			// The four parameters are passed in order to the cubic Bezier builder and must all be
			// convertible by the float cast.
			if (res.TimeFunctionParameters.Length != 4)
			{
				throw new ArgumentException("Expecting 4 parameters for cubic bezier time function");
			}
			return TweenersBuilder.Cubic.BuildBezierOnUnitInterval(
				(float)res.TimeFunctionParameters[0], (float)res.TimeFunctionParameters[1],
				(float)res.TimeFunctionParameters[2], (float)res.TimeFunctionParameters[3]);
		}
		
		#endregion

		#region Actions initialization

		private static Func<DiscreteActionResource, IPropertyHolder, SceneObject, AbstractIntervalAction>[]
			BuildDiscreteActionsFunctions()
		{
			// The id returned for each type becomes that type's slot in the table; lookups in
			// BuildDiscreteAction only succeed when a holder's PropertyType.TypeId equals this id.
			int boolType = Type2Int.Default.RegisterType<bool>();
			int floatType = Type2Int.Default.RegisterType<float>();
			int stringType = Type2Int.Default.RegisterType<string>();
			int intType = Type2Int.Default.RegisterType<int>();
			int colorType = Type2Int.Default.RegisterType<Color>();
			int colorfType = Type2Int.Default.RegisterType<ColorF>();
			int sizeType = Type2Int.Default.RegisterType<Size>();
			int rectType = Type2Int.Default.RegisterType<Rectangle>();
			int point2Type = Type2Int.Default.RegisterType<Vector2D>();
			int hAlignType = Type2Int.Default.RegisterType<HAlignment>();
			int vAlignType = Type2Int.Default.RegisterType<VAlignment>();
			int stretchModeType = Type2Int.Default.RegisterType<StretchMode>();
			int streatchDirType = Type2Int.Default.RegisterType<StretchDirection>();
			int blurType = Type2Int.Default.RegisterType<BlurMode>();
			// The array is sized from LastFreeId after all the registrations above, so every id
			// returned by them is a valid index.
			var functions = new Func<DiscreteActionResource, IPropertyHolder, SceneObject, AbstractIntervalAction>[Type2Int.Default.LastFreeId];
			functions[boolType] = BuildDiscreteBoolAction;
			functions[floatType] = BuildDiscreteFloatAction;
			functions[stringType] = BuildDiscreteSetAction<string>;
			functions[intType] = BuildDiscreteIntAction;
			functions[colorType] = BuildDiscreteColorAction;
			functions[colorfType] = BuildDiscreteColorFAction;
			functions[sizeType] = BuildDiscreteSizeAction;
			functions[rectType] = BuildDiscreteSetAction<Rectangle>;
			functions[point2Type] = BuildDiscreteVector2DAction;
			functions[hAlignType] = BuildDiscreteComparableEqualityAction<HAlignment>;
			functions[vAlignType] = BuildDiscreteComparableEqualityAction<VAlignment>;
			functions[stretchModeType] = BuildDiscreteComparableEqualityAction<StretchMode>;
			functions[streatchDirType] = BuildDiscreteComparableEqualityAction<StretchDirection>;
			functions[blurType] = BuildDiscreteComparableEqualityAction<BlurMode>;
			return functions;
		}

		private static Func<InterpolateActionResource, IPropertyHolder, SceneObject, AbstractIntervalAction>[]
			BuildInterpolateActionsFunctions()
		{
			int boolType = Type2Int.Default.RegisterType<bool>();
			int floatType = Type2Int.Default.RegisterType<float>();
			int stringType = Type2Int.Default.RegisterType<string>();
			int intType = Type2Int.Default.RegisterType<int>();
			int colorType = Type2Int.Default.RegisterType<Color>();
			int colorfType = Type2Int.Default.RegisterType<ColorF>();
			int sizeType = Type2Int.Default.RegisterType<Size>();
			int rectType = Type2Int.Default.RegisterType<Rectangle>();
			int point2Type = Type2Int.Default.RegisterType<Vector2D>();
			int hAlignType = Type2Int.Default.RegisterType<HAlignment>();
			int vAlignType = Type2Int.Default.RegisterType<VAlignment>();
			int stretchModeType = Type2Int.Default.RegisterType<StretchMode>();
			int streatchDirType = Type2Int.Default.RegisterType<StretchDirection>();
			int blurType = Type2Int.Default.RegisterType<BlurMode>();
			var functions = new Func<InterpolateActionResource, IPropertyHolder, SceneObject, AbstractIntervalAction>[Type2Int.Default.LastFreeId];
			functions[boolType] = BuildInterpolateBoolAction;
			functions[floatType] = BuildInterpolateFloatAction;
			// The null entries make the unsupported types explicit; these slots would be null in a
			// fresh array anyway.
			functions[stringType] = null;
			functions[intType] = BuildInterpolateIntAction;
			functions[colorType] = BuildInterpolateColorAction;
			functions[colorfType] = BuildInterpolateColorFAction;
			functions[sizeType] = BuildInterpolateSizeAction;
			functions[rectType] = BuildInterpolateRectangleAction;
			functions[point2Type] = BuildInterpolateVector2DAction;
			functions[hAlignType] = null;
			functions[vAlignType] = null;
			functions[stretchModeType] = null;
			functions[streatchDirType] = null;
			functions[blurType] = null;
			return functions;
		}

		private static Func<ActionFrameResource, Func<float, float>>[] BuildTimeFunctions()
		{
			// The table has one slot per TimeFunctionType name and the first six are filled here;
			// the integer value of a frame's time function indexes it directly.
			var functions = new Func<ActionFrameResource, Func<float, float>>[Enum.GetNames(typeof(TimeFunctionType)).Length];
			functions[0] = BuildLinearTf;
			functions[1] = BuildCubicBezierTf;
			functions[2] = BuildQuadInTf;
			functions[3] = BuildQuadOutTf;
			functions[4] = BuildParametricQuadInTf;
			functions[5] = BuildParametricQuadOutTf;
			return functions;
		}
		#endregion

		#endregion
	}
}
