/*
 * Checks that BigWinComponent, after a spin answered with BIGWIN, publishes an ExtraWinGained
 * event through the event aggregator. It also holds the slot's awaiter open until the event's own
 * awaiter is released. MegaWinComponent runs first and publishes nothing for this win type.
 * Requestor gives the state machine canned spin responses, and Host records the last event it
 * hears.
 */
using System.Threading.Tasks;
using Evtero;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Plugin;
using ZALVETIA.Machines;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace Machines.Tests
{
    public class BigWinPopupTests
    {
        private class Requestor : ISpinRequestor<SpinResponse>
        {
            /// <summary>
            /// The response the next DoRequest returns; set it before each spin.
            /// </summary>
            public SpinResponse Next;

            public Task<SpinResponse> DoRequest() => Task.FromResult(Next);
        }

        private class Host : IListener<ExtraWinEvents.ExtraWinGained>
        {
            public ExtraWinEvents.ExtraWinGained Shown;

            public void Handle(ExtraWinEvents.ExtraWinGained message) => Shown = message;
        }

        private static SpinResponse Response(string winType, long winAmount)
        {
            // A response with an empty FreeSpin and the given win type and amount.
            return new SpinResponse { FreeSpins = new FreeSpin(), WinType = winType, WinAmount = winAmount };
        }

        [Fact]
        public void A_big_win_spin_has_the_host_show_its_big_win_popup_and_the_slot_waits_until_it_closes()
        {
            var aggregator = new EventAggregator();
            var host = new Host();
            aggregator.AddListener(host);
            // Both big win and mega win are enabled, so each component can react to a win.
            var features = new PluginFeatures { IsBigWinEnabled = true, IsMegaWinEnabled = true };
            var context = new LoadContext(null, null, null, new DefaultGraphicsSlotParams(), new ResponseWrapper(features), null, null,
                null, null, null, null, null, null, features, null, default, null, null, null, null, aggregator, null);
            // Gives the environment the context holding the aggregator and the features, then
            // attaches the state machine to it.
            var environment = new MachineEnvironment(context, null, null, null, null, null, null, null);
            var requestor = new Requestor();
            // A manual frame pulse, so nothing advances unless the test drives it.
            var machine = new GameStateMachine<SpinResponse>(new ManualFramePulse(), requestor);
            machine.Initialize();
            environment.AbstractGameStateMachine = machine;
            var megaWin = new MegaWinComponent();
            var bigWin = new BigWinComponent();
            foreach (var component in new ZALVETIA.Machines.Slot.Components.SlotComponent[] { megaWin, bigWin })
            {
                // Each component is given the environment, loaded, and has its state machine set
                // up, in that order.
                component.SetGameEnvironment(environment);
                component.Load(context);
                component.InitializeStateMachine();
            }

            // Starts with no win, then spins with a BIGWIN of 5000.
            machine.DoStart(Response(null, 0));
            requestor.Next = Response("BIGWIN", 5000);
            machine.DoSpin();

            // The slot runs its runners after the reels stop, each holding the awaiter while it runs.
            var awaiter = new Awaiter<bool>();
            // The test holds its own reference, so the awaiter cannot complete while the runners
            // are still being handed out.
            awaiter.AddRef();
            megaWin.Run(awaiter);
            Assert.Null(host.Shown);
            bigWin.Run(awaiter);
            awaiter.Release();

            Assert.Equal(ExtraWinType.BigWin, host.Shown.WinType);
            Assert.Equal(5000, host.Shown.WinAmount);
            // The test's reference is gone, but the big win still holds the awaiter until the
            // event's awaiter is released.
            Assert.False(awaiter.Task.IsCompleted);
            host.Shown.Awaiter.Release();
            Assert.True(awaiter.Task.IsCompleted);
        }
    }
}
