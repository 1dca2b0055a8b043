/*
 * Runs scatter fly sequences on the frame pulse and follows each with a bowl update. Every variant
 * first builds its fly action from the scatter controller, then updates bowls if needed; the
 * multiplier variants then set the free-spins multiplier and call WinIfNeeded, in that order. The
 * fire-and-forget method starts the sequence and returns at once, while the async methods return a
 * task tied to the cancellation token.
 */
using ZALVETIA.Machines.Slot.Slot.Slot451.Multiplier;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Slots.Common.Helpers;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.ScatLogic
{
    public class Slot451ScatExecutionController
    {
        private readonly IFramePulse _framePulse;
        private readonly Slot451ScatController _scatController;
        private readonly Shared.Slot.BowlProgression.BowlsController _bowlsController;
        private readonly Slot451FreeSpinsMultiplierProcessor _spinsMultiplierProcessor;

        public Slot451ScatExecutionController(
            IFramePulse framePulse,
            Slot451ScatController scatController,
            Shared.Slot.BowlProgression.BowlsController bowlsController, 
            Slot451FreeSpinsMultiplierProcessor spinsMultiplierProcessor)
        {
            _framePulse = framePulse;
            _scatController = scatController;
            _bowlsController = bowlsController;
            _spinsMultiplierProcessor = spinsMultiplierProcessor;
        }

        public void ExecuteScatProcess()
        {
            // Started without a token and not awaited, so the caller cannot wait for or cancel
            // this sequence.
            new ActionActivator(_framePulse, CreateSingleFlyAction()).Start();
        }

        public Task ExecuteSingleScatProcessAsync(CancellationToken token)
        {
            // The action is built here, so the scatters that fly are those of the spin model
            // current at this call.
            return _framePulse.StartActionAsync(CreateSingleFlyAction(), token).WithCancellation(token);
        }

        public Task ExecuteDoubleScatProcessAsync(CancellationToken token)
        {
            return _framePulse.StartActionAsync(CreateDoubleFlyAction(), token).WithCancellation(token);
        }

        private AbstractIntervalAction CreateSingleFlyAction()
        {
            // The bowl update runs only after the whole fly action, including every bowl hit it
            // contains, has completed.
            var action = new SequenceInterval(
                _scatController.GetSingleFlyAction(),
                new FuncIntervalAction(() =>
                {
                    _bowlsController.UpdateIfNeeded();
                }, true)
            );

            return action;
        }

        private AbstractIntervalAction CreateDoubleFlyAction()
        {
            var action = new SequenceInterval(
                _scatController.GetDoubleFlyAction(),
                new FuncIntervalAction(() =>
                {
                    _bowlsController.UpdateIfNeeded();
                }, true)
            );

            return action;
        }

        public Task ExecuteSingleScatProcessWithMultiplierAsync(CancellationToken token)
        {
            // The controller method is passed uncalled and invoked inside
            // CreateFlyActionWithMultiplier, so the blue scatter swap happens when this method
            // runs, not when the animation plays.
            return _framePulse.StartActionAsync(CreateFlyActionWithMultiplier(_scatController.GetSingleFlyActionWithMultiplier), token).WithCancellation(token);
        }

        public Task ExecuteDoubleScatProcessWithMultiplierAsync(CancellationToken token) 
        {
            return _framePulse.StartActionAsync(CreateFlyActionWithMultiplier(_scatController.GetDoubleFlyActionWithMultiplier), token).WithCancellation(token);
        }

        private AbstractIntervalAction CreateFlyActionWithMultiplier(System.Func<AbstractIntervalAction> flyAction)
        {
            // WinIfNeeded comes last, after SetMultiplier, so it runs with the multiplier already
            // set.
            var action = new SequenceInterval(
                flyAction.Invoke(),
                new FuncIntervalAction(
                    () => { _bowlsController.UpdateIfNeeded(); }, 
                    true),
                new FuncIntervalAction(
                    () => { _spinsMultiplierProcessor.SetMultiplier(); },
                    true),
                new FuncIntervalAction(
                    () => { _spinsMultiplierProcessor.WinIfNeeded(); },
                    true)
            );

            return action;
        }
    }
}
