/*
 * Wraps the multi-engine spin requestor so that each new spin response is modified before the base
 * class processes it. DoRequest awaits the inner requestor. For a non-null response, it passes the
 * new and current responses to the response modifier and then calls UpdateOnResponseReceived. The
 * modifier runs first, so the update sees the modified response. A null response is returned
 * unchanged and skips both steps.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.ReponseModifiers;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot349.Modifiers
{
	public class Slot394MultiEngineDecoratorSpinRequestor : MultiEngineDecoratorSpinRequestor
	{
		private readonly ISpinRequestor<SpinResponse> _spinRequestor;
		private readonly IResponseProvider<SpinResponse> _responseProvider;
		private readonly IResponseModifier<SpinResponse> _responseModifier;

		public Slot394MultiEngineDecoratorSpinRequestor(
			ISpinRequestor<SpinResponse> spinRequestor,
			IMultiEngineResponseHolder responseHolder,
			IMultiEngineReelMapping reelMapping,
			IMultiReelEngine reelEngines,
			IMultiEngineSlotParams slotParams,
			IResponseProvider<SpinResponse> responseProvider,
			IResponseModifier<SpinResponse> responseModifier,
			int animEngineIndex = -1)
			: base(
				spinRequestor,
				responseHolder,
				reelMapping,
				reelEngines,
				slotParams,
				responseProvider,
				animEngineIndex)
		{
			_spinRequestor = spinRequestor;
			_responseProvider = responseProvider;
			_responseModifier = responseModifier;
		}

		public override async Task<SpinResponse> DoRequest()
		{
			var response = await _spinRequestor.DoRequest();

			if (response != null)
			{
				// Runs before UpdateOnResponseReceived, so the provider's Current here is whatever
				// it held before this update.
				_responseModifier.Modify(response, _responseProvider.Current);
			}

			if (response != null)
			{
				UpdateOnResponseReceived(response);
			}

			return response;
		}
	}
}
