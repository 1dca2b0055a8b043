/*
 * Turns scene action resources into runnable interval actions, plus the connector each one needs,
 * by table lookup rather than type tests. BuildActions walks the resources in the order the index
 * list gives, sets the shared ActionArray cursor, and dispatches on ActionType through BuildFuncs.
 * Each builder writes its action, and sometimes a connector, into the slot at that cursor. Typed
 * property actions are dispatched a second time on ValueType through per-type tables built at type
 * initialization, which create the generic action, pick its connector and install its
 * interpolation and easing delegates. Container actions reach earlier slots by backward offset, so
 * every child must be built before its parent.
 */
using System;
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Resource.Scene.V3;
using Evtero.Utils;

namespace Evtero.Scene.Builders.V3
{
    public static partial class ActionBuilder
    {
        /// <summary>
        /// Looks up the setter that installs the plain linear interpolation delegate for a property
        /// type. Types with no entry in the table, such as BOOL and STRING, yield null. A value
        /// outside 0..COUNT-1 throws IndexOutOfRangeException.
        /// </summary>
        public static Action<AbstractIntervalAction> GetInterpolateFuncSetter(int propertyTypeResource)
        {
            return LinearInterpolateFuncsSetters[propertyTypeResource];
        }

        #region Static Initialize
        /// <summary>
        /// Indexed by ActionTypeResources value. BuildActions invokes the entry for each resource's
        /// ActionType, so a type with no entry yields a null delegate and the Invoke throws
        /// NullReferenceException. Entries are method groups, so building this table before the
        /// others is harmless: the other tables are only read when a builder runs.
        /// </summary>
        public static readonly Action<ActionResource, ActionArray>[] BuildFuncs = CreateBuildFuncs();
        /// <summary>
        /// The per-type tables below are sized PropertyTypeResources.COUNT and indexed by the
        /// resource's ValueType. Unassigned slots stay null, so a property type missing from a
        /// delegate table fails at Invoke, while a missing connector-table entry just stores null
        /// as the connector.
        /// </summary>
        private static readonly Func<DiscreteActionResource, AbstractIntervalAction>[] DiscreteBuildFuncs = CreateDiscreteBuildFuncs();
        private static readonly Func<LinearInterpolateActionResource, AbstractIntervalAction>[] LinearInterpolateBuildFuncs = CreateLinearInterpolateBuildFuncs();
        /// <summary>
        /// Also handed out to callers through GetInterpolateFuncSetter. These entries install
        /// linear delegates only and take no resource input.
        /// </summary>
        private static readonly Action<AbstractIntervalAction>[] LinearInterpolateFuncsSetters = CreateLinearInterpolateFuncsSetters();
        /// <summary>
        /// Only the float entry reads the resource, through its InterpolateType and ControlPoints.
        /// The other entries install the linear delegate whatever the resource says.
        /// </summary>
        private static readonly Action<AbstractIntervalAction, InterpolateActionResource>[] InterpolateFuncsSetters = CreateInterpolateFuncsSetters();
        /// <summary>
        /// Every entry sets TimeFunction through GetTimeFunction, so the entries differ only in the
        /// InterpolateProperty&lt;T&gt; they cast to.
        /// </summary>
        private static readonly Action<AbstractIntervalAction, InterpolateActionResource>[] TimeFuncsSetters = CreateTimeFuncsSetters();

        /// <summary>
        /// Connector instances are shared: the same object is stored in every array slot whose
        /// action has that value type.
        /// </summary>
        private static readonly IConnector[] DiscreteConnectors = CreateDiscreteConnectors();
        private static readonly IConnector[] InterpolateConnectors = CreateInterpolateConnectors();
        /// <summary>
        /// One shared connector for every method action with no parameters.
        /// </summary>
        private static readonly IConnector FuncConnector = new FuncActionConnector();
        private static readonly IConnector[] FuncParamConnectors = CreateFuncParamConnectors();
        /// <summary>
        /// Key for the only two-parameter method signature handled. It must stay declared above
        /// FuncParam2Connectors, because static initializers in one file run in textual order. If
        /// this field were still null when CreateFuncParam2Connectors runs, using it as a
        /// dictionary key would throw ArgumentNullException and type initialization would fail.
        /// </summary>
        private static readonly Tuple<int, int> KeyStringString = new Tuple<int, int>(PropertyTypeResources.STRING, PropertyTypeResources.STRING);
        private static readonly Dictionary<Tuple<int, int>, IConnector> FuncParam2Connectors = CreateFuncParam2Connectors();


        /// <summary>
        /// Discrete actions cover ten property types, including BOOL and STRING, which the
        /// interpolate tables leave empty.
        /// </summary>
        private static IConnector[] CreateDiscreteConnectors()
        {
            var connectors = new IConnector[PropertyTypeResources.COUNT];
            connectors[PropertyTypeResources.BOOL] = new DiscreteActionConnector<bool>();
            connectors[PropertyTypeResources.INT] = new DiscreteActionConnector<int>();
            connectors[PropertyTypeResources.FLOAT] = new DiscreteActionConnector<float>();
            connectors[PropertyTypeResources.VECTOR2D] = new DiscreteActionConnector<Vector2D>();
            connectors[PropertyTypeResources.SIZE] = new DiscreteActionConnector<Size>();
            connectors[PropertyTypeResources.RECTANGLE] = new DiscreteActionConnector<Rectangle>();
            connectors[PropertyTypeResources.COLOR] = new DiscreteActionConnector<Color>();
            connectors[PropertyTypeResources.VECTOR3D] = new DiscreteActionConnector<Vector3D>();
            connectors[PropertyTypeResources.STRING] = new DiscreteActionConnector<string>();
            connectors[PropertyTypeResources.COLORF] = new DiscreteActionConnector<ColorF>();

            return connectors;
        }

        /// <summary>
        /// BOOL and STRING get no entry here. An interpolate resource with either value type fails
        /// at the null build delegate before this table is read.
        /// </summary>
        private static IConnector[] CreateInterpolateConnectors()
        {
            var connectors = new IConnector[PropertyTypeResources.COUNT];
            connectors[PropertyTypeResources.INT] = new InterpolateActionConnector<int>();
            connectors[PropertyTypeResources.FLOAT] = new InterpolateActionConnector<float>();
            connectors[PropertyTypeResources.VECTOR2D] = new InterpolateActionConnector<Vector2D>();
            connectors[PropertyTypeResources.SIZE] = new InterpolateActionConnector<Size>();
            connectors[PropertyTypeResources.RECTANGLE] = new InterpolateActionConnector<Rectangle>();
            connectors[PropertyTypeResources.COLOR] = new InterpolateActionConnector<Color>();
            connectors[PropertyTypeResources.VECTOR3D] = new InterpolateActionConnector<Vector3D>();
            connectors[PropertyTypeResources.COLORF] = new InterpolateActionConnector<ColorF>();

            return connectors;
        }

        /// <summary>
        /// Only STRING has a one-parameter method connector. BuildMethodAction checks the declared
        /// parameter type itself before reading this table.
        /// </summary>
        private static IConnector[] CreateFuncParamConnectors()
        {
            var connectors = new IConnector[PropertyTypeResources.COUNT];
            connectors[PropertyTypeResources.STRING] = new FuncParamActionConnector<string>();

            return connectors;
        }

        /// <summary>
        /// Tuple&lt;int, int&gt; compares by value, so a lookup with any tuple holding the same two
        /// ints finds this entry, not only KeyStringString itself.
        /// </summary>
        private static Dictionary<Tuple<int, int>, IConnector> CreateFuncParam2Connectors()
        {
            var connectors = new Dictionary<Tuple<int, int>, IConnector>();
            connectors[KeyStringString] = new FuncParamActionConnector<string, string>();

            return connectors;
        }

        /// <summary>
        /// Each setter casts to the matching InterpolateProperty&lt;T&gt;. The index used here must
        /// therefore agree with the T the action was built with, or the cast throws
        /// InvalidCastException.
        /// </summary>
        private static Action<AbstractIntervalAction>[] CreateLinearInterpolateFuncsSetters()
        {
            var setters = new Action<AbstractIntervalAction>[PropertyTypeResources.COUNT];
            setters[PropertyTypeResources.INT] = SetIntLinearInterpolateFunction;
            setters[PropertyTypeResources.FLOAT] = SetFloatLinearInterpolateFunction;
            setters[PropertyTypeResources.VECTOR2D] = SetVector2DLinearInterpolateFunction;
            setters[PropertyTypeResources.SIZE] = SetSizeLinearInterpolateFunction;
            setters[PropertyTypeResources.RECTANGLE] = SetRectangleLinearInterpolateFunction;
            setters[PropertyTypeResources.COLOR] = SetColorLinearInterpolateFunction;
            setters[PropertyTypeResources.VECTOR3D] = SetVector3DLinearInterpolateFunction;
            setters[PropertyTypeResources.COLORF] = SetColorFLinearInterpolateFunction;

            return setters;
        }

        /// <summary>
        /// Same eight property types as the linear setters. The extra resource parameter lets an
        /// entry choose its curve, which only the float entry does.
        /// </summary>
        private static Action<AbstractIntervalAction, InterpolateActionResource>[] CreateInterpolateFuncsSetters()
        {
            var setters = new Action<AbstractIntervalAction, InterpolateActionResource>[PropertyTypeResources.COUNT];
            setters[PropertyTypeResources.INT] = SetIntInterpolateFunction;
            setters[PropertyTypeResources.FLOAT] = SetFloatInterpolateFunction;
            setters[PropertyTypeResources.VECTOR2D] = SetVector2DInterpolateFunction;
            setters[PropertyTypeResources.SIZE] = SetSizeInterpolateFunction;
            setters[PropertyTypeResources.RECTANGLE] = SetRectangleInterpolateFunction;
            setters[PropertyTypeResources.COLOR] = SetColorInterpolateFunction;
            setters[PropertyTypeResources.VECTOR3D] = SetVector3DInterpolateFunction;
            setters[PropertyTypeResources.COLORF] = SetColorFInterpolateFunction;

            return setters;
        }

        private static Action<AbstractIntervalAction, InterpolateActionResource>[] CreateTimeFuncsSetters()
        {
            var setters = new Action<AbstractIntervalAction, InterpolateActionResource>[PropertyTypeResources.COUNT];
            setters[PropertyTypeResources.INT] = SetTimeFunctionForIntInterpolate;
            setters[PropertyTypeResources.FLOAT] = SetTimeFunctionForFloatInterpolate;
            setters[PropertyTypeResources.VECTOR2D] = SetTimeFunctionForVectorInterpolate;
            setters[PropertyTypeResources.SIZE] = SetTimeFunctionForSizeInterpolate;
            setters[PropertyTypeResources.RECTANGLE] = SetTimeFunctionForRectangleInterpolate;
            setters[PropertyTypeResources.COLOR] = SetTimeFunctionForColorInterpolate;
            setters[PropertyTypeResources.VECTOR3D] = SetTimeFunctionForVector3Interpolate;
            setters[PropertyTypeResources.COLORF] = SetTimeFunctionForColorFInterpolate;

            return setters;
        }

        /// <summary>
        /// Each builder casts the resource to its own resource type. INTERPOLATE_ACTION runs
        /// BuildLinearInterpolateAction (LinearInterpolateActionResource), and
        /// LINEAR_INTERPOLATE_ACTION runs BuildInterpolateAction (InterpolateActionResource). The
        /// resource stored under each ActionType must be of the type its builder casts to.
        /// </summary>
        private static Action<ActionResource, ActionArray>[] CreateBuildFuncs()
        {
            var funcs = new Action<ActionResource, ActionArray>[ActionTypeResources.COUNT];
            funcs[ActionTypeResources.DISCRETE_ACTION]          = BuildDiscreteAction;
            funcs[ActionTypeResources.INTERPOLATE_ACTION]       = BuildLinearInterpolateAction;
            funcs[ActionTypeResources.LINEAR_INTERPOLATE_ACTION] = BuildInterpolateAction;
            funcs[ActionTypeResources.SEQUENCE_ACTION]          = BuildSequenceAction;
            funcs[ActionTypeResources.PARALLEL_ACTION]          = BuildParallelAction;
            funcs[ActionTypeResources.EMPTY_ACTION]             = BuildEmptyAction;
            funcs[ActionTypeResources.TIMED_ACTION]             = BuildTimedAction;
            funcs[ActionTypeResources.REPEAT_ACTION]            = BuildRepeatAction;
            funcs[ActionTypeResources.METHOD_ACTION]            = BuildMethodAction;
            funcs[ActionTypeResources.SEQUENCE_ACTION_EX]       = BuildSequenceActionEx;
            funcs[ActionTypeResources.HIT_TESTER_ACTION]        = BuildHitTesterAction;

            return funcs;
        }

        /// <summary>
        /// Closed generic methods stored as delegates, so the T used for the value cast is fixed by
        /// ValueType at lookup time.
        /// </summary>
        private static Func<DiscreteActionResource, AbstractIntervalAction>[] CreateDiscreteBuildFuncs()
        {
            var funcs = new Func<DiscreteActionResource, AbstractIntervalAction>[PropertyTypeResources.COUNT];
            funcs[PropertyTypeResources.BOOL] = BuildDiscreteAction<Boolean>;
            funcs[PropertyTypeResources.INT] = BuildDiscreteAction<Int32>;
            funcs[PropertyTypeResources.FLOAT] = BuildDiscreteAction<Single>;
            funcs[PropertyTypeResources.VECTOR2D] = BuildDiscreteAction<Vector2D>;
            funcs[PropertyTypeResources.SIZE] = BuildDiscreteAction<Size>;
            funcs[PropertyTypeResources.RECTANGLE] = BuildDiscreteAction<Rectangle>;
            funcs[PropertyTypeResources.COLOR] = BuildDiscreteAction<Color>;
            funcs[PropertyTypeResources.VECTOR3D] = BuildDiscreteAction<Vector3D>;
            funcs[PropertyTypeResources.STRING] = BuildDiscreteAction<String>;
            funcs[PropertyTypeResources.COLORF] = BuildDiscreteAction<ColorF>;

            return funcs;
        }

        /// <summary>
        /// Both interpolate builders share this table. Its entries only set duration and endpoints;
        /// the delegates come later from the setter tables.
        /// </summary>
        private static Func<LinearInterpolateActionResource, AbstractIntervalAction>[] CreateLinearInterpolateBuildFuncs()
        {
            var funcs = new Func<LinearInterpolateActionResource, AbstractIntervalAction>[PropertyTypeResources.COUNT];
            funcs[PropertyTypeResources.INT] = BuildInterpolateAction<Int32>;
            funcs[PropertyTypeResources.FLOAT] = BuildInterpolateAction<Single>;
            funcs[PropertyTypeResources.VECTOR2D] = BuildInterpolateAction<Vector2D>;
            funcs[PropertyTypeResources.SIZE] = BuildInterpolateAction<Size>;
            funcs[PropertyTypeResources.RECTANGLE] = BuildInterpolateAction<Rectangle>;
            funcs[PropertyTypeResources.COLOR] = BuildInterpolateAction<Color>;
            funcs[PropertyTypeResources.VECTOR3D] = BuildInterpolateAction<Vector3D>;
            funcs[PropertyTypeResources.COLORF] = BuildInterpolateAction<ColorF>;

            return funcs;
        }

        /// <summary>
        /// Casts the freshly built action back to InterpolateProperty&lt;int&gt; and assigns the
        /// shared linear delegate. The cast holds only because the same ValueType chose the
        /// builder; the other linear setters below follow the same pattern for their types.
        /// </summary>
        private static void SetIntLinearInterpolateFunction(AbstractIntervalAction action)
        {
            var intAction = (InterpolateProperty<int>)action;
            intAction.InterpolateFunction = MathHelper.LinearIntInterpolationDelegate;
        }

        private static void SetFloatLinearInterpolateFunction(AbstractIntervalAction action)
        {
            var floatAction = (InterpolateProperty<float>)action;
            floatAction.InterpolateFunction = MathHelper.LinearFloatInterpolationDelegate;
        }

        private static void SetVector2DLinearInterpolateFunction(AbstractIntervalAction action)
        {
            var vectorAction = (InterpolateProperty<Vector2D>)action;
            vectorAction.InterpolateFunction = Vector2D.LinearInterpolationDelegate;
        }

        private static void SetVector3DLinearInterpolateFunction(AbstractIntervalAction action)
        {
            var vectorAction = (InterpolateProperty<Vector3D>)action;
            vectorAction.InterpolateFunction = Vector3D.LinearInterpolationDelegate;
        }

        private static void SetColorLinearInterpolateFunction(AbstractIntervalAction action)
        {
            var colorAction = (InterpolateProperty<Color>)action;
            colorAction.InterpolateFunction = Color.LinearInterpolationDelegate;
        }

        private static void SetColorFLinearInterpolateFunction(AbstractIntervalAction action)
        {
            var colorAction = (InterpolateProperty<ColorF>)action;
            colorAction.InterpolateFunction = ColorF.LinearInterpolationDelegate;
        }

        private static void SetRectangleLinearInterpolateFunction(AbstractIntervalAction action)
        {
            var rectAction = (InterpolateProperty<Rectangle>)action;
            rectAction.InterpolateFunction = Rectangle.LinearInterpolationDelegate;
        }

        private static void SetSizeLinearInterpolateFunction(AbstractIntervalAction action)
        {
            var sizeAction = (InterpolateProperty<Size>)action;
            sizeAction.InterpolateFunction = Size.LinearInterpolationDelegate;
        }

        /// <summary>
        /// Ignores the resource, so int interpolation is linear whatever InterpolateType or
        /// ControlPoints hold.
        /// </summary>
        private static void SetIntInterpolateFunction(AbstractIntervalAction action, InterpolateActionResource resource)
        {
            var intAction = (InterpolateProperty<int>)action;
            intAction.InterpolateFunction = MathHelper.LinearIntInterpolationDelegate;
        }

        /// <summary>
        /// Chooses the float curve from InterpolateType. An unrecognised value returns without
        /// assigning, so InterpolateFunction stays as the freshly built action had it.
        /// </summary>
        private static void SetFloatInterpolateFunction(AbstractIntervalAction action, InterpolateActionResource resource)
        {
            var floatAction = (InterpolateProperty<float>)action;
            switch (resource.InterpolateType)
            {
                default:
                    return;
                case LinearInterpolateActionResource.INTERPOLATE_TYPE_LINEAR:
                    floatAction.InterpolateFunction = MathHelper.LinearFloatInterpolationDelegate;
                    break;
                // Bezier treats the start and end values as the curve's end points and
                // ControlPoints[0] and [1] as its inner points, so ControlPoints needs at least
                // two entries or the indexing throws. The points are copied into locals first, so
                // the lambda captures two floats and not the resource.
                case LinearInterpolateActionResource.INTERPOLATE_TYPE_BEZIER:
                    var controlPoint1 = (float)resource.ControlPoints[0];
                    var controlPoint2 = (float)resource.ControlPoints[1];
                    floatAction.InterpolateFunction = (s, e, a) => MathHelper.CubicBezierInterpolation(s, controlPoint1, controlPoint2, e, a);
                    return;
                // Spline needs four control points. BuildBezier receives them in the order [2],
                // [3], [0], [1], so the third and fourth control points become its first two
                // arguments.
                case LinearInterpolateActionResource.INTERPOLATE_TYPE_SPLINE:
                    var firstControlPoint1 = (float)resource.ControlPoints[0];
                    var secondControlPoint1 = (float)resource.ControlPoints[1];
                    var firstControlPoint2 = (float)resource.ControlPoints[2];
                    var secondControlPoint2 = (float)resource.ControlPoints[3];
                    floatAction.InterpolateFunction = TweenersBuilder.Cubic.BuildBezier(firstControlPoint2, secondControlPoint2, firstControlPoint1, secondControlPoint1);
                    return;
            }
        }

        /// <summary>
        /// Vector, color, rectangle and size interpolation is linear whatever InterpolateType the
        /// resource holds.
        /// </summary>
        private static void SetVector2DInterpolateFunction(AbstractIntervalAction action, InterpolateActionResource resource)
        {
            var vectorAction = (InterpolateProperty<Vector2D>)action;
            vectorAction.InterpolateFunction = Vector2D.LinearInterpolationDelegate;
        }

        private static void SetVector3DInterpolateFunction(AbstractIntervalAction action, InterpolateActionResource resource)
        {
            var vectorAction = (InterpolateProperty<Vector3D>)action;
            vectorAction.InterpolateFunction = Vector3D.LinearInterpolationDelegate;
        }

        private static void SetColorInterpolateFunction(AbstractIntervalAction action, InterpolateActionResource resource)
        {
            var colorAction = (InterpolateProperty<Color>)action;
            colorAction.InterpolateFunction = Color.LinearInterpolationDelegate;
        }

        private static void SetColorFInterpolateFunction(AbstractIntervalAction action, InterpolateActionResource resource)
        {
            var colorAction = (InterpolateProperty<ColorF>)action;
            colorAction.InterpolateFunction = ColorF.LinearInterpolationDelegate;
        }

        private static void SetRectangleInterpolateFunction(AbstractIntervalAction action, InterpolateActionResource resource)
        {
            var rectAction = (InterpolateProperty<Rectangle>)action;
            rectAction.InterpolateFunction = Rectangle.LinearInterpolationDelegate;
        }

        private static void SetSizeInterpolateFunction(AbstractIntervalAction action, InterpolateActionResource resource)
        {
            var sizeAction = (InterpolateProperty<Size>)action;
            sizeAction.InterpolateFunction = Size.LinearInterpolationDelegate;
        }

        /// <summary>
        /// Each time-function setter casts to its InterpolateProperty&lt;T&gt;, and GetTimeFunction
        /// reads the easing type and parameters. An unrecognised type stores null in TimeFunction.
        /// </summary>
        private static void SetTimeFunctionForSizeInterpolate(AbstractIntervalAction action, InterpolateActionResource resource)
        {
            var sizeAction = (InterpolateProperty<Size>)action;
            sizeAction.TimeFunction = GetTimeFunction(resource.TimeFunctionType, resource.TimeFunctionParameters);
        }

        private static void SetTimeFunctionForIntInterpolate(AbstractIntervalAction action, InterpolateActionResource resource)
        {
            var intAction = (InterpolateProperty<int>)action;
            intAction.TimeFunction = GetTimeFunction(resource.TimeFunctionType, resource.TimeFunctionParameters);
        }

        private static void SetTimeFunctionForFloatInterpolate(AbstractIntervalAction action, InterpolateActionResource resource)
        {
            var floatAction = (InterpolateProperty<float>)action;
            floatAction.TimeFunction = GetTimeFunction(resource.TimeFunctionType, resource.TimeFunctionParameters);
        }

        private static void SetTimeFunctionForVectorInterpolate(AbstractIntervalAction action, InterpolateActionResource resource)
        {
            var vectorAction = (InterpolateProperty<Vector2D>)action;
            vectorAction.TimeFunction = GetTimeFunction(resource.TimeFunctionType, resource.TimeFunctionParameters);
        }

        private static void SetTimeFunctionForVector3Interpolate(AbstractIntervalAction action, InterpolateActionResource resource)
        {
            var vectorAction = (InterpolateProperty<Vector3D>)action;
            vectorAction.TimeFunction = GetTimeFunction(resource.TimeFunctionType, resource.TimeFunctionParameters);
        }

        private static void SetTimeFunctionForColorInterpolate(AbstractIntervalAction action, InterpolateActionResource resource)
        {
            var colorAction = (InterpolateProperty<Color>)action;
            colorAction.TimeFunction = GetTimeFunction(resource.TimeFunctionType, resource.TimeFunctionParameters);
        }

        private static void SetTimeFunctionForColorFInterpolate(AbstractIntervalAction action, InterpolateActionResource resource)
        {
            var colorAction = (InterpolateProperty<ColorF>)action;
            colorAction.TimeFunction = GetTimeFunction(resource.TimeFunctionType, resource.TimeFunctionParameters);
        }

        private static void SetTimeFunctionForRectangleInterpolate(AbstractIntervalAction action, InterpolateActionResource resource)
        {
            var rectAction = (InterpolateProperty<Rectangle>)action;
            rectAction.TimeFunction = GetTimeFunction(resource.TimeFunctionType, resource.TimeFunctionParameters);
        }

        /// <summary>
        /// Maps a TimeFunctionTypeResources value to an easing delegate on the unit interval. Fixed
        /// variants return shared delegates, while the _P variants build a new delegate from
        /// parameters[0]. BEZIER builds one from parameters[0] through [3], so parameters must hold
        /// that many values or indexing throws IndexOutOfRangeException, or NullReferenceException
        /// when the array is null. Unknown types match no case and return null.
        /// </summary>
        private static Func<float, float> GetTimeFunction(int timeFunctionType, float[] parameters)
        {
            Func<float, float> timeFunction = null;
            switch (timeFunctionType)
            {
                case TimeFunctionTypeResources.LINEAR:
                    timeFunction = Utils.Tweeners.Linear.LinearOnUnitIntervalDelegate;
                    break;
                case TimeFunctionTypeResources.BEZIER:
                    timeFunction = TweenersBuilder.Cubic.BuildBezierOnUnitInterval(parameters[0], parameters[1], parameters[2], parameters[3]);
                    break;
                case TimeFunctionTypeResources.QUAD_EASE_IN:
                    timeFunction = Utils.Tweeners.Quad.EaseInOnUnitIntervalDelegate;
                    break;
                case TimeFunctionTypeResources.QUAD_EASE_OUT:
                    timeFunction = Utils.Tweeners.Quad.EaseOutOnUnitIntervalDelegate;
                    break;
                case TimeFunctionTypeResources.QUAD_EASE_IN_P:
                    timeFunction = TweenersBuilder.Quad.BuildEaseInOnUnitInterval(parameters[0]);
                    break;
                case TimeFunctionTypeResources.QUAD_EASE_OUT_P:
                    timeFunction = TweenersBuilder.Quad.BuildEaseOutOnUnitInterval(parameters[0]);
                    break;
                case TimeFunctionTypeResources.CUBIC_EASE_IN:
                    timeFunction = Utils.Tweeners.Cubic.EaseInOnUnitIntervalDelegate;
                    break;
                case TimeFunctionTypeResources.CUBIC_EASE_OUT:
                    timeFunction = Utils.Tweeners.Cubic.EaseOutOnUnitIntervalDelegate;
                    break;
                case TimeFunctionTypeResources.CUBIC_EASE_IN_P:
                    timeFunction = TweenersBuilder.Cubic.BuildEaseInOnUnitInterval(parameters[0]);
                    break;
                case TimeFunctionTypeResources.CUBIC_EASE_OUT_P:
                    timeFunction = TweenersBuilder.Cubic.BuildEaseOutOnUnitInterval(parameters[0]);
                    break;
                case TimeFunctionTypeResources.QUART_EASE_IN:
                    timeFunction = Utils.Tweeners.Quart.EaseInOnUnitIntervalDelegate;
                    break;
                case TimeFunctionTypeResources.QUART_EASE_OUT:
                    timeFunction = Utils.Tweeners.Quart.EaseOutOnUnitIntervalDelegate;
                    break;
                case TimeFunctionTypeResources.QUART_EASE_IN_P:
                    timeFunction = TweenersBuilder.Quart.BuildEaseInOnUnitInterval(parameters[0]);
                    break;
                case TimeFunctionTypeResources.QUART_EASE_OUT_P:
                    timeFunction = TweenersBuilder.Quart.BuildEaseOutOnUnitInterval(parameters[0]);
                    break;
                case TimeFunctionTypeResources.QUINT_EASE_IN:
                    timeFunction = Utils.Tweeners.Quint.EaseInOnUnitIntervalDelegate;
                    break;
                case TimeFunctionTypeResources.QUINT_EASE_OUT:
                    timeFunction = Utils.Tweeners.Quint.EaseOutOnUnitIntervalDelegate;
                    break;
                case TimeFunctionTypeResources.QUINT_EASE_IN_P:
                    timeFunction = TweenersBuilder.Quint.BuildEaseInOnUnitInterval(parameters[0]);
                    break;
                case TimeFunctionTypeResources.QUINT_EASE_OUT_P:
                    timeFunction = TweenersBuilder.Quint.BuildEaseOutOnUnitInterval(parameters[0]);
                    break;
                case TimeFunctionTypeResources.QUAD_EASE_IN_OUT_P:
                    timeFunction = TweenersBuilder.Quad.BuildEaseInOutOnUnitInterval(parameters[0]);
                    break;
                case TimeFunctionTypeResources.QUAD_EASE_OUT_IN_P:
                    timeFunction = TweenersBuilder.Quad.BuildEaseOutInOnUnitInterval(parameters[0]);
                    break;
                case TimeFunctionTypeResources.CUBIC_EASE_IN_OUT_P:
                    timeFunction = TweenersBuilder.Cubic.BuildEaseInOutOnUnitInterval(parameters[0]);
                    break;
                case TimeFunctionTypeResources.CUBIC_EASE_OUT_IN_P:
                    timeFunction = TweenersBuilder.Cubic.BuildEaseOutInOnUnitInterval(parameters[0]);
                    break;
                case TimeFunctionTypeResources.QUART_EASE_IN_OUT_P:
                    timeFunction = TweenersBuilder.Quart.BuildEaseInOutOnUnitInterval(parameters[0]);
                    break;
                case TimeFunctionTypeResources.QUART_EASE_OUT_IN_P:
                    timeFunction = TweenersBuilder.Quart.BuildEaseOutInOnUnitInterval(parameters[0]);
                    break;
                case TimeFunctionTypeResources.QUINT_EASE_IN_OUT_P:
                    timeFunction = TweenersBuilder.Quint.BuildEaseInOutOnUnitInterval(parameters[0]);
                    break;
                case TimeFunctionTypeResources.QUINT_EASE_OUT_IN_P:
                    timeFunction = TweenersBuilder.Quint.BuildEaseOutInOnUnitInterval(parameters[0]);
                    break;
            }
            // Null when no case matched. Both callers store this value as it is.
            return timeFunction;
        }
        #endregion

        /// <summary>
        /// Builds one action per entry of actionIndices: entry i names the resource built into slot
        /// i, so one resource index may appear several times and each occurrence gets a new action
        /// object. With null or empty resources the result comes back without Actions or Connectors
        /// being assigned. With resources present but an empty index list, the result holds two
        /// empty arrays.
        /// </summary>
        public static ActionBuilderResult BuildActions(UnsafeArray<int> actionIndices, ActionResource[] actionResources)
        {
            var actionBuilderResult = new ActionBuilderResult();
            if (actionResources == null || actionResources.Length == 0) return actionBuilderResult;

            // Connectors runs parallel to Actions slot for slot. Only the discrete, interpolate
            // and method builders write to it, so the other slots stay null.
            var actionArray = new ActionArray {Actions = new AbstractIntervalAction[actionIndices.Length], Connectors = new IConnector[actionIndices.Length]};

            for (var i = 0; i < actionIndices.Length; i++)
            {
                // Builders read CurrentIndex to find their own slot and, for containers, their
                // children's slots. It must therefore be set before each dispatch.
                actionArray.CurrentIndex = i;

                // Example: actionIndices {4, 0, 2} builds resources 4, 0 and 2 into slots 0, 1 and
                // 2. A container in slot 2 with child offset 1 then takes the action built from
                // resource 0.
                var index = actionIndices[i];
                var actionResource = actionResources[index];
                // An ActionType outside the table throws IndexOutOfRangeException, and an in-range
                // type with no builder throws NullReferenceException.
                BuildFuncs[actionResource.ActionType].Invoke(actionResource, actionArray);
            }

            actionBuilderResult.Actions = actionArray.Actions;
            actionBuilderResult.Connectors = actionArray.Connectors;

            return actionBuilderResult;
        }

        /// <summary>
        /// Makes two lookups on the same ValueType: one builds the DiscreteProperty&lt;T&gt;, the
        /// other picks the matching connector. Both tables must agree at each index.
        /// </summary>
        private static void BuildDiscreteAction(ActionResource resource, ActionArray array)
        {
            var discreteActionResource = (DiscreteActionResource)resource;
            array.Actions[array.CurrentIndex] = DiscreteBuildFuncs[discreteActionResource.ValueType].Invoke(discreteActionResource);
            array.Connectors[array.CurrentIndex] = DiscreteConnectors[discreteActionResource.ValueType];
        }

        /// <summary>
        /// Builds the typed action, stores it with its connector, then installs the plain linear
        /// delegate. No time function is set here, unlike BuildInterpolateAction. The setter
        /// changes the same object already stored, so storing first has no effect on the result.
        /// </summary>
        private static void BuildLinearInterpolateAction(ActionResource resource, ActionArray array)
        {
            var interpolateActionResource = (LinearInterpolateActionResource)resource;
            var action = LinearInterpolateBuildFuncs[interpolateActionResource.ValueType].Invoke(interpolateActionResource);
            array.Actions[array.CurrentIndex] = action;
            array.Connectors[array.CurrentIndex] = InterpolateConnectors[interpolateActionResource.ValueType];
            LinearInterpolateFuncsSetters[interpolateActionResource.ValueType].Invoke(action);
        }

        /// <summary>
        /// The resource is passed to LinearInterpolateBuildFuncs, which takes a
        /// LinearInterpolateActionResource; this compiles because InterpolateActionResource
        /// converts implicitly to that type. After the shared build step it installs both the curve
        /// chosen from the resource and the time function. The time setter reads the action back
        /// from the slot, which holds the same object just stored.
        /// </summary>
        private static void BuildInterpolateAction(ActionResource resource, ActionArray array)
        {
            var interpolateActionResource = (InterpolateActionResource)resource;
            var action = LinearInterpolateBuildFuncs[interpolateActionResource.ValueType].Invoke(interpolateActionResource);
            array.Actions[array.CurrentIndex] = action;
            array.Connectors[array.CurrentIndex] = InterpolateConnectors[interpolateActionResource.ValueType];
            InterpolateFuncsSetters[interpolateActionResource.ValueType].Invoke(action, interpolateActionResource);
            TimeFuncsSetters[interpolateActionResource.ValueType].Invoke(array.Actions[array.CurrentIndex], interpolateActionResource);
        }

        /// <summary>
        /// Gets no connector. DurationInMilliseconds is taken from the resource after construction.
        /// </summary>
        private static void BuildEmptyAction(ActionResource resource, ActionArray array)
        {
            var emptyActionResource = (EmptyActionResource)resource;
            array.Actions[array.CurrentIndex] = new EmptyIntervalAction(0) {DurationInMilliseconds = emptyActionResource.Duration};
        }

        /// <summary>
        /// Copies Active, Duration and Edge straight from the resource. No connector is assigned.
        /// </summary>
        private static void BuildHitTesterAction(ActionResource resource, ActionArray array)
        {
            var hitTesterActionResource = (HitTesterActionResource)resource;
            
            array.Actions[array.CurrentIndex] = new HitTesterAction{
                Active = hitTesterActionResource.Active,
                DurationInMilliseconds = hitTesterActionResource.Duration,
                Edge = hitTesterActionResource.Edge};
        }

        /// <summary>
        /// Dispatches on the number of stored parameters. Zero gives a MethodAction with the shared
        /// FuncConnector, one STRING parameter gives MethodParamAction&lt;string&gt;, and two
        /// STRING parameters give MethodParamAction&lt;string, string&gt;. A one- or two-parameter
        /// resource of other types leaves both slots null, and three or more parameters throw
        /// NotSupportedException. Every method action is wrapped by AsInterval before it is stored.
        /// </summary>
        private static void BuildMethodAction(ActionResource resource, ActionArray array)
        {
            var methodActionResource = (MethodActionResource)resource;
            switch (methodActionResource.Parameters.Length)
            {
                case 0:
                    array.Connectors[array.CurrentIndex] = FuncConnector;
                    array.Actions[array.CurrentIndex] = new MethodAction(methodActionResource.DoOnInterrupt).AsInterval();
                    break;
                case 1:
                    if (methodActionResource.ParameterTypes[0] == PropertyTypeResources.STRING)
                    {
                        array.Connectors[array.CurrentIndex] = FuncParamConnectors[PropertyTypeResources.STRING];
                        array.Actions[array.CurrentIndex] = new MethodParamAction<string>(methodActionResource.DoOnInterrupt) {Param = (string)methodActionResource.Parameters[0]}.AsInterval();
                    }
                    break;
                case 2:
                    // Compares both declared types against the KeyStringString pair. Another
                    // two-parameter signature would need a new key, a new entry in
                    // FuncParam2Connectors and a new branch here.
                    if (methodActionResource.ParameterTypes[0] == KeyStringString.Item1 && methodActionResource.ParameterTypes[1] == KeyStringString.Item2)
                    {
                        array.Connectors[array.CurrentIndex] = FuncParam2Connectors[KeyStringString];
                        array.Actions[array.CurrentIndex] = new MethodParamAction<string, string>(methodActionResource.DoOnInterrupt) { Param1 = (string)methodActionResource.Parameters[0], Param2 = (string)methodActionResource.Parameters[1] }.AsInterval();
                    }
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// ChildIndex is a backward offset from the current slot: at slot 6 with ChildIndex 2, the
        /// repeated action is the one in slot 4. The offset must be at least 1 and no larger than
        /// CurrentIndex. An offset of 0 reads this slot, still null at this point, and a larger one
        /// indexes below zero and throws. The child also stays in its own slot, so the same object
        /// is reachable directly and through the repeat.
        /// </summary>
        private static void BuildRepeatAction(ActionResource resource, ActionArray array)
        {
            var repeatActionResource = (RepeatActionResource)resource;
            var targetAction = array.Actions[array.CurrentIndex - repeatActionResource.ChildIndex];
            array.Actions[array.CurrentIndex] = new RepeatInterval(targetAction, repeatActionResource.Iterations);
        }

        /// <summary>
        /// ChildIndex is a backward offset like the repeat action's. The child is run again and
        /// again until the duration (in milliseconds) ends, at most Iterations times (0: no cap).
        /// </summary>
        private static void BuildTimedAction(ActionResource resource, ActionArray array)
        {
            var timedActionResource = (TimedActionResource)resource;
            var targetAction = array.Actions[array.CurrentIndex - (int)timedActionResource.ChildIndex];
            array.Actions[array.CurrentIndex] = new TimedIntervalAction(targetAction, timedActionResource.Duration)
            {
                Iterations = timedActionResource.Iterations
            };
        }

        /// <summary>
        /// Resolves each backward offset in Children against the current slot. At slot 5 with
        /// Children {3, 1}, the result is the actions in slots 2 and 4, in that order. The order of
        /// offsets in the resource, not slot order, fixes the order of the returned array. An
        /// offset of 0 yields this container's own slot, which is still null.
        /// </summary>
        private static AbstractIntervalAction[] BuildChildren(ActionContainerResource containerResource, ActionArray array)
        {
            var childIndices = containerResource.Children;
            var children = new AbstractIntervalAction[childIndices.Length];
            for (var i = 0; i < children.Length; i++)
            {
                children[i] = array.Actions[array.CurrentIndex - childIndices[i]];
            }

            return children;
        }

        /// <summary>
        /// Sequence and parallel containers differ only in the interval type that wraps the same
        /// child array. Neither gets a connector.
        /// </summary>
        private static void BuildSequenceAction(ActionResource resource, ActionArray array)
        {
            var childrenAction = BuildChildren((ActionContainerResource)resource, array);
            array.Actions[array.CurrentIndex] = new SequenceInterval(childrenAction);
        }

        private static void BuildParallelAction(ActionResource resource, ActionArray array)
        {
            var childrenAction = BuildChildren((ActionContainerResource)resource, array);
            array.Actions[array.CurrentIndex] = new ParallelInterval(childrenAction);
        }

        /// <summary>
        /// Takes the same children as a plain sequence, plus a time function from the resource. An
        /// unrecognised TimeFunctionType leaves TimeFunction null.
        /// </summary>
        private static void BuildSequenceActionEx(ActionResource resource, ActionArray array)
        {
            var seActionResource = (SequenceExActionResource)resource;
            var action = new SequenceIntervalEx(BuildChildren(seActionResource, array));
            action.TimeFunction = GetTimeFunction(seActionResource.TimeFunctionType, seActionResource.TimeFunctionParameters);
            array.Actions[array.CurrentIndex] = action;
        }

        /// <summary>
        /// Value is cast to T, so for value types it must already hold exactly that type; a stored
        /// int will not cast to float. Otherwise the cast throws InvalidCastException. Only
        /// duration and StartValue are set.
        /// </summary>
        private static AbstractIntervalAction BuildDiscreteAction<T>(DiscreteActionResource resource)
        {
            var action = new DiscreteProperty<T>();
            action.DurationInMilliseconds = resource.Duration;
            action.StartValue = (T)resource.Value;

            return action;
        }

        /// <summary>
        /// Sets duration and both endpoints, with the same exact-type rule for the casts as the
        /// discrete builder. The interpolation and time delegates are left to the setter tables,
        /// which the callers run afterwards.
        /// </summary>
        private static AbstractIntervalAction BuildInterpolateAction<T>(LinearInterpolateActionResource resource)
        {
            var action = new InterpolateProperty<T>();
            action.DurationInMilliseconds = resource.Duration;
            action.StartValue = (T)resource.StartValue;
            action.EndValue = (T)resource.EndValue;

            return action;
        }
    }
}
