/*
 * Fades a scroll bar out by animating its model color from its current value to fully transparent
 * white over 330 ms on the frame pulse, then hides the component. Show stops any running fade,
 * restores opaque white and makes the component visible.
 */
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Models;

using Evtero.Scene;
using Evtero.Utils;
using System;

namespace Evtero.Scene
{
    public class ColorAlphaScrollBarHideBehavior : ScrollBarHideBehavior
    {
        private const int DefaultScrollDuration = 330;

        private readonly GameComponent _component;
        private readonly TransformModel _model;
        private readonly IFramePulse _framePulse;
        private readonly Action<float> _onUpdateDelegate;
        public readonly InterpolateIntervalAction<Color> Action;

        public ColorAlphaScrollBarHideBehavior(GameComponent component, TransformModel model, IFramePulse framePulse)
        {
            _component = component;
            _model = model;
            _framePulse = framePulse;
            _onUpdateDelegate = OnUpdate;
            Action = new InterpolateIntervalAction<Color>();
            Action.InterpolateFunction = Color.LinearInterpolationDelegate;
            Action.DurationInMilliseconds = DefaultScrollDuration;
            Action.StartValue = Color.White;
            Action.EndValue = new Color((byte)255, (byte)255, (byte)255, (byte)0);
            Action.ValueChange += delegate (Color color) { _model.Color = color; };
            component.Visible = false;
        }

        public override void Hide()
        {
            // Detaching first keeps a second Hide from subscribing the handler twice; the fade
            // restarts from the model's current color, so a half-finished fade does not jump back
            // to opaque.
            _framePulse.FramePulsate -= _onUpdateDelegate;
            Action.StartValue = _model.color;
            Action.Begin();
            _framePulse.FramePulsate += _onUpdateDelegate;
        }

        public override void Show()
        {
            _framePulse.FramePulsate -= _onUpdateDelegate;
            _model.Color = Color.White;
            _component.Visible = true;
        }

        private void OnUpdate(float time)
        {
            // A true result from Step ends the fade, so the component is hidden and the handler
            // detached.
            if (Action.Step(time))
            {
                _component.Visible = false;
                _framePulse.FramePulsate -= _onUpdateDelegate;
            }
        }
    }
}
