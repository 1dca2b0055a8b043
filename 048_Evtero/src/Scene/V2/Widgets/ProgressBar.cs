/*
 * Progress bar whose Numeric holds a min, value and max, with max defaulting to 1. Its look is
 * driven by the interval actions found under ActionId at initialization. Each value change
 * re-applies those actions and then raises ValueChange with the new value.
 */
using System;
using System.Collections.Generic;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Utils;

namespace Evtero.Scene.V2.Widgets
{
    public class ProgressBar : SceneObject
    {
        private readonly List<AbstractIntervalAction> _actions;

        public readonly Numeric Numeric;

        public String ActionId;

        public event Action<Single> ValueChange;

        public static readonly PropertyMap PropertyMap
            = RegisterProperties(new PropertyMap());

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<ProgressBar, String>("ActionId",
                (o, v) => o.ActionId = v,
                o => o.ActionId);
            // Min, Value and Max go straight to Numeric, with defaults 0, 0 and 1.
            map.Register<ProgressBar, Single>("Min",
                (o, v) => o.Numeric.Min = v,
                o => o.Numeric.Min, 0);
            map.Register<ProgressBar, Single>("Value",
                (o, v) => o.Numeric.Value = v,
                o => o.Numeric.Value, 0);
            map.Register<ProgressBar, Single>("Max",
                (o, v) => o.Numeric.Max = v,
                o => o.Numeric.Max, 1);
            return SceneObject.RegisterProperties(map);
        }


        public ProgressBar(Game game) : base(game)
        {
            _actions = new List<AbstractIntervalAction>();
            Numeric = new Numeric();
            Numeric.Max = 1.0f;
            Numeric.ValueChange += OnValueChange;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // With no ActionId no actions are collected, and value changes only raise ValueChange.
            if (!String.IsNullOrEmpty(ActionId))
            {
                BuildersHelper.CollectSingleAction(this, ActionId, _actions);
                // Applies the current state once here, because value changes made before
                // initialization had no actions to drive.
                SetActionState(Numeric.Min, Numeric.Value, Numeric.Max);
            }
        }

        protected void OnValueChange(Single min, Single value, Single max)
        {
            SetActionState(min, value, max);
            ValueChange?.Invoke(value);
        }

        protected void SetActionState(Single min, Single value, Single max)
        {
            // Each action is restarted with Begin and then stepped once by a time that
            // Numeric.Scale computes over 0 to the action's duration.
            for (Int32 n = _actions.Count, i = 0; i < n; i++)
            {
                Single time = Numeric.Scale(0, _actions[i].DurationInMilliseconds);
                _actions[i].Begin();
                _actions[i].Step(time);
            }
        }
    }
}
