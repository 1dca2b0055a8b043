using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    /// <summary>
    /// A board feature whose outcome the spin does not carry: once its trigger has been awaited, the game's state is
    /// asked of the server again and the feature takes what it needs of it onto the last response before it is handled.
    /// </summary>
    public abstract class StateRequiredDanceBoardFeatureHandlerComponent : DanceBoardFeatureHandlerComponent
    {
        protected readonly IStateRequestHelper StateRequestHelper;

        protected StateRequiredDanceBoardFeatureHandlerComponent(IStateRequestHelper stateRequestHelper, params int[] featureIds)
            : base(featureIds)
        {
            StateRequestHelper = stateRequestHelper;
        }

        public override async void Handle(DanceBoardEvents.FeatureTriggered message)
        {
            if (!FeatureIds.Contains(message.FeatureId))
            {
                return;
            }

            AddFeatureHandler();
            await message.Task;

            // A state the server could not give leaves the last response as it is.
            var state = await StateRequestHelper.GetStateAsync();
            if (state != null)
            {
                ApplyStateResponse(state);
            }

            await HandleFeatureAsync(LastResponse);
        }

        /// <summary>Takes the fields the feature reads from the game's state onto the last response.</summary>
        protected abstract void ApplyStateResponse(SpinResponse stateResponse);
    }
}
