using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using Evtero.Utils;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.Scatter
{
    /// <summary>
    /// The coins a wheel of fortune's sector pays: its scene (over the game) shows the prize on its "scatter_pay"
    /// panel, the panel flies off as the footer counts the prize, and the bonus ends with the prize paid beside the
    /// spin's win (the scatter ends and the game state machine goes on). The scene's path and its panel's text
    /// ("scatter_pay_text") are invented, as no file names them.
    /// </summary>
    public class Slot134CoinsComponent : IDisposable
    {
        private const string ScenePath = "slot/popups/coins/scene.object";
        private const int CountingTime = 1000;

        protected readonly MachineEnvironment _environment;
        protected SceneObject _scatterPay;
        protected BitmapTextSceneObject _scatterPayText;
        private ActionLauncher _actionLauncher;
        private bool _isDisposed;

        public Slot134CoinsComponent(MachineEnvironment environment)
        {
            _environment = environment;
        }

        protected GameComponent SceneObject { get; private set; }

        /// <summary>The coins' scene is loaded and put over the game.</summary>
        public Task LoadAsync()
        {
            SceneObject = _environment.ResourceFactory.Load<SceneObject>(ScenePath);
            _environment.GameScene.AddChild(SceneObject);
            SceneObject.Initialize();
            _actionLauncher = new ActionLauncher(_environment.Game.FramePulse, _environment.CancellationTokenSource);
            InitializeComponents();
            return Task.CompletedTask;
        }

        protected virtual void InitializeComponents()
        {
            _scatterPay = SceneObject.FindById<SceneObject>("scatter_pay");
            _scatterPayText = SceneObject.FindById<BitmapTextSceneObject>("scatter_pay_text");
        }

        /// <summary>The prize shows, flies to the footer, and the bonus ends with it and the spin's win.</summary>
        public virtual async Task ProcessAsync(SlotBonusResult result, SpinResponse response, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            var prize = (long)result.ProgressivePrize;
            _scatterPayText.TextRenderer.Text = prize.ToCommaSeparatedString();
            await _scatterPay.PostStateMachineEventAsync("show");
            token.ThrowIfCancellationRequested();
            await FlyCoinsAsync(prize);
            FinishBonus(prize + response.WinAmount);
        }

        /// <summary>The panel's move plays while the footer's win counts up to the prize.</summary>
        protected async Task FlyCoinsAsync(long prize)
        {
            var counting = new InterpolateIntervalAction<double>()
                .WithParameters(CountingTime, GetStartCountingValue(prize), prize, MathHelper.LinearInterpolation);
            counting.ValueChange += value => _environment.Footer?.SetWin((long)Math.Round(value));
            await Task.WhenAll(_actionLauncher.StartActionAsync(GetMoveAction()), _actionLauncher.StartActionAsync(counting));
        }

        /// <summary>The panel's move off (its state's animation).</summary>
        protected virtual AbstractIntervalAction GetMoveAction(string state = "hide")
        {
            return _scatterPay.GetAnimation(state);
        }

        /// <summary>Where the footer's counting starts.</summary>
        protected virtual long GetStartCountingValue(long prize)
        {
            return 0;
        }

        /// <summary>The scatter ends: the win is told, the popup closes and the game state machine goes on.</summary>
        protected void FinishBonus(long totalWin)
        {
            var stateMachine = _environment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            var response = stateMachine.Scatter.CurrentResponse;
            response.IsScatter = false;
            response.ScatterType = null;
            // (The spin's win was told as its reels stopped, by the footer's sender: the slot is told the rest, the footer
            // shows the whole.)
            _environment.EventAggregator.SendMessageAsync(new SlotEvents.Win(totalWin - response.WinAmount, 0));
            _environment.Footer?.SetWin(totalWin);
            _environment.EventAggregator.SendMessage<SlotEvents.BonusFinished>();
            _environment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>();
            stateMachine.Resume();
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            _actionLauncher?.Dispose();
            if (SceneObject != null)
            {
                _environment.GameScene.RemoveChild(SceneObject);
            }
        }
    }
}
