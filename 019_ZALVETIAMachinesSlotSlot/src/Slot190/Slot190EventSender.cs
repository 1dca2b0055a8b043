/*
 * Turns each Slot190 spin response into lock-it-link and respin events. Run checks in a fixed
 * order: lock-it-link Start when the feature appears and is not yet active, respin Start when
 * respins begin without the feature, and respin End when the previous response had respins and the
 * current one has none. A matching BonusFinished ends the feature, with the reward summed from
 * lock-it-link rewards plus any stored bonus win. The End handler then sends the truncated win. On
 * the first InitGame entry it restores an active feature and may request bonus recovery.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot190
{
    using System;
    using System.Linq;

    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.Components.LockItLink.Events;
    using ZALVETIA.Machines.Slot.Events;
    using ZALVETIA.Machines.Slot.Slot.Slot190.Events;

    using ReelsEngine;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using static ReelsEngine.EventArgs.ReSpins;

    using Slots.Common;

    internal class Slot190EventSender : ListenerSlotComponent,
        IRunnerComponent,
        IListener<SlotEvents.BonusFinished>,
        IListener<LockItLinkEvents.End>,
        IListener<Slot190Events.BonusFinished>,
        IListener<SlotEvents.BonusCanceled>
    {
        /// <summary>
        /// True while a lock-it-link Start has been sent without its End; SendMessage is the only
        /// writer.
        /// </summary>
        private bool m_IsFeatureActive;
        /// <summary>
        /// Set to whether a BonusCanceled matched the bonus id, so a non-matching one clears it;
        /// carried into the next End event and then cleared.
        /// </summary>
        private bool m_IsEndCanceled;
        private readonly int m_MaxRespinAmount;
        private readonly string m_FeatureType;
        private readonly int m_ReelCount;
        private readonly int m_LineCount;
        private readonly int m_InGameBonusId;
        /// <summary>
        /// Win from a Slot190 BonusFinished event, added to the reward until the End handler clears
        /// it.
        /// </summary>
        private double m_BonusWinAmount;

        private IEventAggregator m_EventAggregator;
        private bool IsFeatureExists
        {
            get
            {
                return CurrentResponse.IsFeatureExists(m_FeatureType);
            }
        }

        private bool IsRespinsOver
        {
            get
            { 
                // Zero or negative counts as over, so a response without respins is also over.
                return CurrentResponse.ReSpinCount <= 0;
            }
        }

        private bool IsPreviousHasRespins
        {
            get
            {
                // With no previous response, respins are treated as not running.
                return PreviousResponse != null && PreviousResponse.ReSpinCount > 0;
            }
        }

        public Slot190EventSender(string featureType, int maxRespinsAmount, int reelCount, int lineCount, int inGameBonusId = 0)
        {
            m_FeatureType = featureType;
            m_MaxRespinAmount = maxRespinsAmount;
            m_ReelCount = reelCount;
            m_LineCount = lineCount;
            m_InGameBonusId = inGameBonusId;
        }

        public override void Initialize()
        {
            base.Initialize();
            m_EventAggregator = MachineEnvironment.EventAggregator;
        }

        public override void Subscribe()
        {
            base.Subscribe();

            GameStateMachine.InitGame.Entered += ConditionalRecovery;
        }

        public override void Unsubscribe()
        {
            GameStateMachine.InitGame.Entered -= ConditionalRecovery;

            base.Unsubscribe();
        }

        private void ConditionalRecovery()
        {
            // Removes itself first, so recovery runs only on the first InitGame entry; the later
            // removal in Unsubscribe then does nothing.
            GameStateMachine.InitGame.Entered -= ConditionalRecovery;

            if (IsFeatureExists)
            {
                // Restores the feature as active before a possible recovery request.
                SendMessage(true);
            }

            ConditionalSendRestoreEvent();
        }

        public void Run(Awaiter<bool> awaiter)
        {
            CheckFeatures(awaiter);
        }

        private void SendMessage(bool value, Awaiter<bool> runAwaiter = null)
        {
            m_IsFeatureActive = value;
            object awaitbleEvent;
            // Uses Run's awaiter when given, otherwise a fresh one; either way, one reference is
            // added for the event being sent.
            Awaiter awaiter = runAwaiter ?? new Awaiter();

            awaiter.AddRef();

            if (m_IsFeatureActive)
            {
                // Start carries the max respin amount, the respins left, whether the minigame is
                // of scatter type and whether the stack fills every cell.
                awaitbleEvent = new LockItLinkEvents.Start(awaiter, m_MaxRespinAmount, CurrentResponse.ReSpinCount, CurrentResponse.IsScatterTypeMinigame(), IsMaxStackSize());
            }
            else
            {
                var rewards = GetReward();
                // The cast drops the fraction: a reward of 12.7 is stored as 12, while the End
                // event keeps 12.7.
                CurrentResponse.WinAmount = (long)rewards;

                awaitbleEvent = new LockItLinkEvents.End(awaiter, 0, 0, rewards, m_IsEndCanceled);
                // The cancel flag applies to a single End event only.
                m_IsEndCanceled = false;
            }
            m_EventAggregator.SendMessage(awaitbleEvent);
        }

        private void CheckFeatures(Awaiter<bool> awaiter)
        {
            // The feature Start is sent before the respin checks, and IsFeatureExists blocks the
            // respin Start when the feature is present.
            ConditionalSendRespinFeatureEvent(awaiter);
            ConditionalSendRespinsStartEvent();
            ConditionalSendRespinsEndEvent();
        }

        private double GetReward()
        {
            return CurrentResponse.GetLockItLink().Sum(i => i.reward) + m_BonusWinAmount;
        }

        private void ConditionalSendRespinFeatureEvent(Awaiter<bool> runAwaiter = null)
        {
            if (IsFeatureExists && !m_IsFeatureActive)
            {
                SendMessage(true, runAwaiter);
            }
        }

        private void ConditionalSendRespinsStartEvent()
        {
            // For example, previous ReSpinCount 0 and current 3 without the feature sends a respin
            // Start; with the feature present, nothing is sent here.
            if (!IsPreviousHasRespins && !IsRespinsOver && !IsFeatureExists)
            {
                m_EventAggregator.SendMessage(new Start(new Awaiter(), 0, 0));
            }
        }

        private void ConditionalSendRespinsEndEvent()
        {
            if (IsPreviousHasRespins && IsRespinsOver)
            {
                m_EventAggregator.SendMessage(new End(m_MaxRespinAmount, 0));
            }
        }

        private void ConditionalSendRestoreEvent()
        {
            // Recovery is requested only for a feature response that is a bonus with no respins
            // left.
            if (IsFeatureExists && CurrentResponse.IsBonus && IsRespinsOver)
            {
                Awaiter awaiter = new Awaiter();
                awaiter.AddRef();

                m_EventAggregator.SendMessage(new LockItLinkEvents.BonusRecovery(awaiter));
            }
        }

        private bool IsMaxStackSize()
        {
            // Counts all positions across lock-it-link items; with 5 reels and 3 lines, the stack
            // is full at 15 positions.
            return CurrentResponse.GetLockItLink().Sum(i => i.positions.Count) == m_ReelCount * m_LineCount;
        }

        public void Handle(SlotEvents.BonusFinished message)
        {
            // Ignored unless the feature is active and the bonus id matches, so a second
            // BonusFinished after End does nothing.
            if (m_IsFeatureActive && message.BonusId == m_InGameBonusId)
            {
                SendMessage(false);
            }
        }

        public void Handle(Slot190Events.BonusFinished message)
        {
            // Stored before forwarding so that GetReward includes it. The forwarded message is
            // default-constructed, so the feature ends only if its default BonusId matches
            // m_InGameBonusId.
            m_BonusWinAmount = message.WinAmount;
            Handle(new SlotEvents.BonusFinished());

            FeatureMessage featureMessage;
            // The STACKED_ICONS feature is removed from the response only after the End event has
            // been sent.
            if (CurrentResponse.TryGetFeature("STACKED_ICONS", out featureMessage))
            {
                CurrentResponse.Features.Remove(featureMessage);
            }
        }

        public void Handle(LockItLinkEvents.End message)
        {
            // Truncation drops the fraction before the win event, so 12.7 becomes 12.
            long rounded = Convert.ToInt64(Math.Truncate(message.WinAmount));
            m_EventAggregator.SendMessage(new SlotEvents.Win(rounded, 0));

            // Clearing here keeps a bonus win from being added to a later feature's reward.
            m_BonusWinAmount = 0;
        }

        public void Handle(SlotEvents.BonusCanceled message)
        {
            m_IsEndCanceled = (message.BonusId == m_InGameBonusId);
        }
    }
}
