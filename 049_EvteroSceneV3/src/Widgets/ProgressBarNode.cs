/*
 * Progress bar whose range and value live in a Numeric instance. Every change to that value
 * positions a named interval action at the matching point and raises ValueChange. The action is
 * looked up by ActionId when the node initializes, and the property map lets ActionId, Min, Value
 * and Max be set by name.
 */
using System;
using System.Threading.Tasks;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Scene.V3.Widgets
{
    public partial class ProgressBarNode : ControlNode
    {
        public static readonly PropertyMap PropertyMap;

        static ProgressBarNode()
        {
            // Built once per type, so all instances share this map.
            PropertyMap = RegisterProperties(new PropertyMap());
        }

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // The keys come from nameof, so they are ActionId, Min, Value and Max. The defaults 0,
            // 0 and 1 match the range the constructor sets.
            map.Register<ProgressBarNode, string>(nameof(ActionId),
                (o, v) => o.ActionId = v,
                o => o.ActionId, default(string));
            map.Register<ProgressBarNode, float>(nameof(Numeric.Min), (o, v) => o.Numeric.Min = v,
                o => o.Numeric.Min, 0f);
            map.Register<ProgressBarNode, float>(nameof(Numeric.Value), (o, v) => o.Numeric.Value = v,
                o => o.Numeric.Value, 0f);
            map.Register<ProgressBarNode, float>(nameof(Numeric.Max), (o, v) => o.Numeric.Max = v,
                o => o.Numeric.Max, 1f);

            return AbstractNode.RegisterProperties(map);
        }
    }

    public partial class ProgressBarNode : ControlNode
    {
        private AbstractIntervalAction _action;
        public readonly Numeric Numeric;
        public string ActionId;

        public event Action<float> ValueChange;

        public ProgressBarNode(Game game, int capacity = 0) : base(game, capacity)
        {
            Numeric = new Numeric();
            Numeric.Max = 1;
            // After this subscription, any change to Numeric goes through OnValueChange, which
            // updates the action and then raises ValueChange with the new value.
            Numeric.ValueChange += OnValueChange;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            if (!string.IsNullOrEmpty(ActionId))
            {
                // If no action has this id, TryGetValue leaves it null and _action stays null, so
                // SetActionState does nothing from then on.
                Actions.TryGetValue(ActionId, out var action);
                _action = action as AbstractIntervalAction;
                SetActionState(Numeric.Min, Numeric.Value, Numeric.Max);
            }
        }

        /// <summary>
        /// Unlike OnInitialize, this binds the action before the base step runs.
        /// </summary>
        protected override Task OnInitializeAsync()
        {
            if (!string.IsNullOrEmpty(ActionId))
            {
                Actions.TryGetValue(ActionId, out var action);
                _action = action as AbstractIntervalAction;
                SetActionState(Numeric.Min, Numeric.Value, Numeric.Max);
            }
            return base.OnInitializeAsync();
        }

        protected void OnValueChange(float min, float value, float max)
        {
            SetActionState(min, value, max);
            ValueChange?.Invoke(value);
        }

        /// <summary>
        /// The step position comes from Numeric's current state, through Scale over 0 to the
        /// action's duration in milliseconds. Begin is called before every Step, on each value
        /// change, not only once.
        /// </summary>
        protected void SetActionState(float min, float value, float max)
        {
            if (_action != null)
            {
                float scale = Numeric.Scale(0, _action.DurationInMilliseconds);
                _action.Begin();
                _action.Step(scale);
            }
        }
    }
}
