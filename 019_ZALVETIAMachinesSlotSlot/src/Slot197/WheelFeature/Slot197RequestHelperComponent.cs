/*
 * Fetches the machine's current game state from the server for the wheel feature, one request at a
 * time. The call is retried while it fails under the machine's cancellation token. The result is
 * converted to the reels-engine start-game model, announced through StateReceived and stored in
 * the response wrapper. Failures are logged or swallowed, so callers receive null instead of an
 * exception and must check for it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature
{
    internal class Slot197RequestHelperComponent : SlotComponent, IStateRequestHelper
    {
        private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(nameof(Slot197RequestHelperComponent));
        /// <summary>
        /// A count of one makes concurrent GetStateAsync calls queue; the release in finally means
        /// an exception cannot leave it held.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        public event Action<SpinResponse> StateReceived;

        public virtual async Task<SpinResponse> GetStateAsync()
        {
            SpinResponse response = null;

            await _semaphore.WaitAsync();
            try
            {
                var starGameResponse = await MachineEnvironment.RequestFacade.CallAndRepeatWhileFails(async () =>
                    await MachineEnvironment.GameService.StateAsync(MachineEnvironment.GameInfo.gameSubTypeId),
                    MachineEnvironment.CancellationTokenSource.Token);

                var starGameResponseReMessage =
                    MachineEnvironment.ResponseConverter.Convert<Slots.Common.API.Model.Machine.StartGameResponse,
                        StartGameResponse>(starGameResponse);
                
                response = starGameResponseReMessage.SpinResponse;

                // Listeners run before the wrapper is updated, so inside a handler the wrapper
                // still holds the previous start-game response.
                StateReceived?.Invoke(response);
                MachineEnvironment.ResponseWrapper.SetREStartGameResponse(starGameResponseReMessage);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Log.Error("Unable to get start game response: " + e.Message);
            }
            finally
            {
                _semaphore.Release();
            }

            // This also logs when cancellation or an error left the response null.
            if (response?.Features == null)
            {
                Log.Error("Server doesn't provide feature data!");
            }

            return response;
        }
    }
}
