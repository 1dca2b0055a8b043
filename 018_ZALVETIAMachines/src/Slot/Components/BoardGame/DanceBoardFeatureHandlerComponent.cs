/*
 * Base component for one dance board feature, named by the first of its ids. When a
 * FeatureTriggered message carries one of its ids, it sends AddFeatureHandler, waits for the
 * trigger's task, then calls HandleFeatureAsync with the newest spin response. FinishFeatureAsync
 * sends FeatureFinished and hands back its task. A FeatureRestored message for one of its ids
 * calls RestoreFeature. Subclasses call RemoveFeatureHandler themselves, since nothing here does.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Events.FeatureEvents;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    public abstract class DanceBoardFeatureHandlerComponent : ListenerSlotComponent, IListener<DanceBoardEvents.FeatureTriggered>, IListener<DanceBoardEvents.FeatureRestored>
    {
        protected readonly IList<int> FeatureIds;

        /// <summary>
        /// With no ids, no message ever matches, and FinishFeatureAsync and GetFeatureName throw an
        /// InvalidOperationException from First.
        /// </summary>
        public DanceBoardFeatureHandlerComponent(params int[] featureIds)
        {
            FeatureIds = featureIds;
        }

        /// <summary>
        /// async void, so the sender gets no task back and this method returns to it at the first
        /// await.
        /// </summary>
        public virtual async void Handle(DanceBoardEvents.FeatureTriggered message)
        {
            if (FeatureIds.Contains(message.FeatureId))
            {
                AddFeatureHandler();
                await message.Task;

                // LastResponse is read after the wait, so the handler gets the response current at
                // that moment.
                await HandleFeatureAsync(LastResponse);
            }
        }

        protected abstract Task HandleFeatureAsync(SpinResponse response);

        protected Task FinishFeatureAsync(long winAmount)
        {
            // Only the first id is reported, even when the message matched a later one.
            var @event = new DanceBoardEvents.FeatureFinished(FeatureIds.First(), winAmount);
            // Held by a reference of its own while it is sent, as the board's trigger is: it completes once its listeners
            // release theirs (at once where none takes one).
            @event.AddRef();
            MachineEnvironment.EventAggregator.SendMessage(@event);
            @event.Release();
            return @event.Task;
        }

        public void Handle(DanceBoardEvents.FeatureRestored message)
        {
            if (FeatureIds.Contains(message.FeatureId))
                RestoreFeature();
        }

        protected abstract void RestoreFeature();

        protected void AddFeatureHandler()
        {
            MachineEnvironment.EventAggregator.SendMessage(new AddFeatureHandler(GetFeatureName()));
        }

        protected void RemoveFeatureHandler()
        {
            MachineEnvironment.EventAggregator.SendMessage(new RemoveFeatureHandler(GetFeatureName()));
        }

        protected string GetFeatureName()
        {
            // Ids 7 and 8 give "Dance Board Feature 7", and the add and remove messages both use
            // this name, so they pair up.
            return $"Dance Board Feature {FeatureIds.First()}";
        }
    }
}
