/*
 * Animates the alpha channel of a TransformModel's color between two float values over a duration
 * in milliseconds. It fills in the value hooks of AnimatePropertyAction<float>: GetNewValue turns
 * elapsed time into a progress fraction and passes it to an interpolation function, Compare orders
 * floats, and SetValue writes the result as the color's alpha.
 */
using System;
using System.Collections.Generic;
using Evtero.Actions.Interval;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;

namespace Evtero.Ext.Actions
{
    public class AnimateAlphaChannelAction : AnimatePropertyAction<float>
    {
        private readonly TransformModel _model;

        private readonly Func<float, float, float, float> _func;

        public AnimateAlphaChannelAction(
            TransformModel model,
            float from,
            float to,
            int duration,
            Func<float, float, float, float> func = null)
        {
            _model = model;

            StartValue = from;
            EndValue = to;
            DurationInMilliseconds = duration;

            Delta = EndValue - StartValue;
            IsDecrementing = Delta < 0;

            // When no function is given, linear interpolation between StartValue and EndValue is
            // used.
            _func = func ?? MathHelper.LinearInterpolation;
        }

        protected override float GetNewValue(float elapsedtime)
        {
            // The third argument is the progress fraction, for example 250 ms of a 1000 ms action
            // gives 0.25.
            return _func(StartValue, EndValue, elapsedtime / DurationInMilliseconds);
        }

        protected override int Compare(float v1, float v2)
        {
            return Comparer<float>.Default.Compare(v1, v2);
        }

        protected override void SetValue(float value)
        {
            var curColor = _model.Color;
            // Values are expected in 0..1. Convert.ToByte rounds to the nearest byte, so 0.5 gives
            // 127.5, which rounds to 128, and a result above 255.5 throws OverflowException.
            var alpha = Convert.ToByte(255 * value);

            // Red, green and blue are copied from the current color, so only the alpha changes.
            _model.Color = new Color(curColor.R, curColor.G, curColor.B, alpha);
        }
    }
}
