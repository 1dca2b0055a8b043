/*
 * Shows the progressive prize on a scatter pay panel and holds the bonus task open until the
 * player presses the back button. InitializeComponents creates the awaiter, the fade overlay and
 * the button subscription, so it must run before ProcessAsync. ProcessAsync stores the prize and
 * total win, fills the prize text, posts the show event and returns the awaiter's task. The click
 * handler then removes the fade, flies coins for the prize, finishes the bonus with the total win
 * and releases the awaiter whose task ProcessAsync returned.
 */
using System.Threading.Tasks;

using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.Slot.Slot134.Scatter;

using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;

using Evtero.Scene.V2.Widgets;
using Evtero.Scene.V2;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Ext.Scene;
using MinigameEngine.Infrastructure.Executor.Extensions;

using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot177.Scatter
{
    internal class Slot177CoinsComponent : Slot134CoinsComponent
    {
        private const string BackButton = "back_button";

        public Slot177CoinsComponent(MachineEnvironment environment)
            : base(environment)
        { }

        private Awaiter<bool> _awaiter;
        private FadeSceneObject _fade;
        private Button _button;
        /// <summary>
        /// Both values are set in ProcessAsync and read only in the click handler, so a click
        /// before ProcessAsync works with the default of zero.
        /// </summary>
        private long _totalWin;
        private long _prize;

        protected override void InitializeComponents()
        {
            _awaiter = new Awaiter<bool>();
            // The overlay is added as a child of this scene object at 0.8. The back button click
            // removes it, and Dispose removes it again.
            _fade = AddFadeToSceneObject(SceneObject as SceneObject, 0.8f);
            _button = SceneObject.FindById<Button>(BackButton);
            _button.Clicked += OnButtonClicked;

            base.InitializeComponents();
        }

        private FadeSceneObject AddFadeToSceneObject(SceneObject sceneObject, float fade = 0.8f)
        {
            var fadeSceneObject = new FadeSceneObject(sceneObject.Game, fade) {DrawOrder = 0};
            sceneObject.AddSceneAsChild(fadeSceneObject);
            return fadeSceneObject;
        }

        public override Task ProcessAsync(SlotBonusResult result, SpinResponse response,
            System.Threading.CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            _prize = (long)result.ProgressivePrize;
            // Example: a progressive prize of 5000 and a spin win of 1200 give a total win of
            // 6200. The panel shows only 5000, while FinishBonus later receives 6200.
            _totalWin = _prize + response.WinAmount;
            token.ThrowIfCancellationRequested();

            _scatterPayText.TextRenderer.Text = _prize.ToCommaSeparatedString();
            _scatterPay.PostStateMachineEvent("show");
            // AddRef pairs with the Release in OnButtonClicked, so the returned task is tied to
            // that click rather than finishing here.
            _awaiter.AddRef();
            return _awaiter.Task;
        }

        /// <summary>
        /// The awaiter is released only after the coin flight and FinishBonus have both finished,
        /// so anything awaiting ProcessAsync waits for both.
        /// </summary>
        private async void OnButtonClicked()
        {
            SceneObject.RemoveChild(_fade, Evtero.Components.ComponentRemoveMode.Destroy);
            await FlyCoinsAsync(_prize);
            FinishBonus(_totalWin);
            _awaiter.Release();
        }

        protected override Evtero.Actions.Interval.AbstractIntervalAction GetMoveAction(string state = "hide")
        {
            return _scatterPay.GetAnimation(state);
        }

        protected override long GetStartCountingValue(long prize)
        {
            // Counting starts from the full prize, which is passed through unchanged.
            return prize;
        }

        protected override void Dispose(bool disposing)
        {
            // The null check covers Dispose being called when InitializeComponents never ran and
            // no handler was attached.
            if (_button != null)
            {
                _button.Clicked -= OnButtonClicked;
            }
            SceneObject?.RemoveChild(_fade, Evtero.Components.ComponentRemoveMode.Destroy);
            _fade?.Dispose();
            base.Dispose(disposing);
        }
    }
}
