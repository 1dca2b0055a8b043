/*
 * Picks the reel stop animation for scatter spins on a multi-engine slot and replaces the scatter
 * line animation with an empty one. Before choosing, it passes the current and previous responses
 * to the landing animators. It then takes the double-slot stop provider's action when the double
 * free-spin condition holds, and the single-slot one otherwise.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Components
{
	internal class Slot451MultiEngineScatterAnimationComponent : MultiEngineScatterAnimationComponent
	{
		private readonly ISlotActionProvider _singleSlotRegularStopActionProvider;

		private readonly ISlotActionProvider _doubleSlotRegularStopActionProvider;
		private readonly IResponseProvider<SpinResponse> _responseProvider;
		private readonly IList<ILandingAnimator> _landingAnimators;

		private readonly ICondition _isDoubleFreeSpinMode;


		public Slot451MultiEngineScatterAnimationComponent(
			ISlotActionProvider singleSlotRegularStopActionProvider,
			ISlotActionProvider doubleSlotRegularStopActionProvider,
			IConditionProvider conditionProvider, IResponseProvider<SpinResponse> responseProvider,
			IList<ILandingAnimator> landingAnimators)
		{
			_singleSlotRegularStopActionProvider = singleSlotRegularStopActionProvider;
			_doubleSlotRegularStopActionProvider = doubleSlotRegularStopActionProvider;
			_responseProvider = responseProvider;
			_landingAnimators = landingAnimators;
			// Fetches the condition registered as IsDoubleFreeSpinMode and binds it to the
			// response provider, so IsSatisfied needs no response argument.
			_isDoubleFreeSpinMode = conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsDoubleFreeSpinMode").WrapWithProvider(_responseProvider);
		}

		protected override AbstractIntervalAction BuildScatterLineAnimation(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse response)
		{
			// A zero-duration empty action, so scatter wins play no line animation here.
			return new EmptyIntervalAction(0);
		}

		protected override AbstractIntervalAction CreateSlotStopAction(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse response)
		{
			// The response argument is not used. Landing state is computed from the provider's
			// current and previous responses first, and only then is the stop action fetched.
			BaseLandingAnimator.ProcessResponse(_responseProvider.Current, _responseProvider.Previous, _landingAnimators);
			return !_isDoubleFreeSpinMode.IsSatisfied() ? _singleSlotRegularStopActionProvider.GetAction() : _doubleSlotRegularStopActionProvider.GetAction();
		}
	}
}
