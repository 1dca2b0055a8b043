/*
 * Runs the wheel-feature panel's holder queue on top of the shared random-feature panel. Holders
 * move in a straight line, each new prize waits a fixed delay before it starts, and every holder's
 * stored index is kept equal to its queue slot. The index is updated after enqueue, after each
 * compress step, on trigger and on refill. Triggering a reel returns the holder in slot reel + 1
 * at once, with no animation, and marks mystery holders ready for the minigame.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Evtero;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Components;
    using Evtero.Ext;

    using ZALVETIA.Machines.Slot.Actions;
    using ZALVETIA.Machines.Slot.EnvironmentComponents;
    using ZALVETIA.Machines.Slot.Components.RandomFeature;
    using ZALVETIA.Machines.Slot.Components.RandomFeature.Holder;
    using ZALVETIA.Machines.Slot.Components.RandomFeature.Panel;

    using Slots.Common.Utils;

    internal class Slot197WheelFeaturePanel : RandomFeaturePanel<IWheelFeatureItem>
    {
        private readonly int _delayBeforeNewPrize;

        private readonly IPrizeStateHelper _stateHelper;

        public Slot197WheelFeaturePanel(
            MachineEnvironment environment,
            ActionLauncher actionLauncher,
            RandomFeatureConfig<IWheelFeatureItem> featureConfig,
            IRandomFeatureHolderFactory<IWheelFeatureItem> holderFactory,
            int delayBeforeNewPrize,
            IPrizeStateHelper stateHelper)
                : base(
                    environment.ReelEngine,
                    environment.SlotScene,
                    actionLauncher,
                    featureConfig,
                    holderFactory)
        {
            _delayBeforeNewPrize = delayBeforeNewPrize;
            _stateHelper = stateHelper;
        }

        protected override IRandomFeaturePanelNameConvention CreateNameConvention()
        {
            return new Slot197FeaturePanelNameConvention();
        }

        /// <summary>
        /// Duration grows with the number of turnovers; a single move of 200 ms over 3 turnovers
        /// gives 600 ms. Each interpolated value is written straight to the holder's scene object.
        /// </summary>
        protected override AbstractIntervalAction GetMovingAction(
            GameComponent source,
            GameComponent target,
            int turnoverCount,
            IRandomFeatureHolder<IWheelFeatureItem> holder)
        {
            var action = new InterpolateIntervalAction<Vector2D>
            {
                InterpolateFunction = Vector2D.LinearInterpolationDelegate,
                DurationInMilliseconds = _featureConfig.SingleMoveDuration * turnoverCount,
                StartValue = source.GetTransformModel().Position,
                EndValue = target.GetTransformModel().Position,
            };

            var movingObject = holder.SceneObject;
            action.ValueChange += value => movingObject.GetTransformModel().Position = value;

            return action;
        }

        protected override IRandomFeatureHolder<IWheelFeatureItem> GetHolder(int cellIndex)
        {
            // The cast throws if the holder factory returns anything other than an
            // ISlot197WheelFeatureHolder.
            var holder = (ISlot197WheelFeatureHolder)base.GetHolder(cellIndex);
            holder.SetIndex(cellIndex);
            return holder;
        }

        protected override AbstractIntervalAction GetElementStartAction(int position, IRandomFeatureHolder<IWheelFeatureItem> holder)
        {
            // The configured delay runs before the base start animation.
            return new SequenceInterval(
                new DelayAction(_delayBeforeNewPrize),
                base.GetElementStartAction(position, holder));
        }

        protected override void EnqueueHolder(IRandomFeatureHolder<IWheelFeatureItem> holder, int index)
        {
            base.EnqueueHolder(holder, index);
            ((ISlot197WheelFeatureHolder)holder).SetIndex(index);
        }

        /// <summary>
        /// The index is set only after the base compress animation ends, using whatever holder sits
        /// at move.Source at that moment.
        /// </summary>
        protected override AbstractIntervalAction GetElementCompressAction(QueuePositionMove move)
        {
            return new SequenceInterval(
               base.GetElementCompressAction(move),
               new FuncIntervalAction(
                   () =>
                   {
                       ((ISlot197WheelFeatureHolder)this.FeatureQueue.Items[move.Source]).SetIndex(move.Target);
                   }));
        }

        public override Task<IRandomFeatureHolder<IWheelFeatureItem>> TriggerAsync(RandomFeatureTriggerInfo<IWheelFeatureItem> info)
        {
            int featureIndex = info.Reel + 1; // 0 item is previous leaving item
            var holder = FeatureQueue.Items[featureIndex];
            var slotHolder = holder as ISlot197WheelFeatureHolder;
            if (slotHolder != null)
            {
                slotHolder.SetIndex(featureIndex);
                if (slotHolder.GetFeatureState() == _stateHelper.MysteryStateId)
                {
                    slotHolder.SetReadyForMiniGame();
                }
            }

            return Task.FromResult(holder);
        }

        /// <summary>
        /// Does not use the passed features. It only re-syncs the indexes of slots 0 to 5, so the
        /// queue must hold at least six items.
        /// </summary>
        public override Task RefillAsync(IList<IWheelFeatureItem> features)
        {
            for (int reelIndex = 0; reelIndex < 6; reelIndex++)
            {
                var holder = this.FeatureQueue.Items[reelIndex] as ISlot197WheelFeatureHolder;
                if (holder != null)
                {
                    holder.SetIndex(reelIndex);
                }
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// After the base pool is built, every queued holder starts with no feature.
        /// </summary>
        protected override void InitializeFeatureHolderPool()
        {
            base.InitializeFeatureHolderPool();
            if (FeatureQueue != null)
            {
                foreach (var holder in FeatureQueue.Items)
                {
                    holder.ChangeFeature(null);
                }
            }
        }

        public override void Release(IRandomFeatureHolder<IWheelFeatureItem> holder)
        {
            // Do nothing
        }
    }
}
