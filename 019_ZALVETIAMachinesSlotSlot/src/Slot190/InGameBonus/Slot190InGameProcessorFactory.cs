/*
 * Creates Slot190's in-game bonus processors. Each Create call builds a new processor from the
 * machine environment's services, the given start parameters, a new ActionLauncher driven by the
 * game's frame pulse, and the win effect, overlay and delay values fixed at construction. Every
 * processor receives the same OnceDisposableAwaiter. The BonusRecovery handler resets that shared
 * instance with the awaiter carried by the event, so recovery reaches the processors through this
 * object rather than through Create.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot190.InGameBonus
{
    using Evtero.Components;

    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.ReelNetAPI;

    using Slots.Common;
    using Slots.Common.Machines;
    using Slots.Common.Utils;

    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.Components.LockItLink;
    using ZALVETIA.Machines.Slot.Components.LockItLink.Events;
    using ZALVETIA.Machines.Slot.Components.LockItLink.Rect;
    using ZALVETIA.Machines.Slot.Components.InGameBonus;
    using ZALVETIA.Machines.Slot.Components.ReelsEffects;
    using ZALVETIA.Machines.Slot.SlotCommon;

    internal class Slot190InGameProcessorFactory : ListenerSlotComponent,
        IInGameProcessorFactory<IRectStackItemAnimationController, long>,
        IListener<LockItLinkEvents.BonusRecovery>
    {
        private readonly OnceDisposableAwaiter m_RecoveryAwaiter = new OnceDisposableAwaiter();
        private readonly Slot190FakeReelSelector m_FakeReelSelector;
        private readonly IReelsEffect m_WinEffect;
        private readonly int m_WinEffectOverlay;
        private readonly int m_BonusWinDelay;

        public Slot190InGameProcessorFactory(Slot190FakeReelSelector fakeReelSelector, IReelsEffect winEffect, int winEffectOverlay, int bonusWinDelay)
        {
            m_FakeReelSelector = fakeReelSelector;
            m_WinEffect = winEffect;
            m_WinEffectOverlay = winEffectOverlay;
            m_BonusWinDelay = bonusWinDelay;
        }

        public IInGameBonusProcessor<IRectStackItemAnimationController, long> Create(MinigameStartParams startParams)
        {
            return new Slot190InGameBonusProcessor(MachineEnvironment.RequestFacade, MachineEnvironment.GameService, 
                MachineEnvironment.EventAggregator, startParams,
                MachineEnvironment.CancellationTokenSource.Token, 
                m_FakeReelSelector, new ActionLauncher(((Evtero.Game)MachineEnvironment.SlotsGame).FramePulse,
                MachineEnvironment.CancellationTokenSource), m_WinEffect,
                m_WinEffectOverlay, m_BonusWinDelay, m_RecoveryAwaiter);
        }

        public void Handle(LockItLinkEvents.BonusRecovery message)
        {
            m_RecoveryAwaiter.Reset(message.Awaiter);
        }
    }
}
