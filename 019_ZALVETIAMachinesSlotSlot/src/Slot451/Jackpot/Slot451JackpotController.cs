/*
 * Turns one jackpot win into a queued popup entry and then starts popup processing.
 * ProcessJackpotAsync looks up the integration id for the named jackpot in the mapping config and
 * builds a JackpotPopupDto from that id, the multiplier, the win amount and the additional
 * multiplier. It puts the DTO on the shared popup queue before it asks the popup processor to
 * process all queued popups. It returns the processor's task without awaiting it.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Popups.Jackpot;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.JackpotId;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Jackpot
{
    public class Slot451JackpotController
    {
        private readonly IJackpotPopupProcessor _jackpotPopupProcessor;
        private readonly JackpotPopupDataQueue _jackpotPopupDataQueue;
        private readonly IJackpotTypeToIntegrationMappingConfig _jackpotTypeToIntegrationMappingConfig;

        public Slot451JackpotController(
            IJackpotPopupProcessor jackpotPopupProcessor,
            JackpotPopupDataQueue jackpotPopupDataQueue,
            IJackpotTypeToIntegrationMappingConfig jackpotTypeToIntegrationMappingConfig
        )
        {
            _jackpotPopupProcessor = jackpotPopupProcessor;
            _jackpotPopupDataQueue = jackpotPopupDataQueue;
            _jackpotTypeToIntegrationMappingConfig = jackpotTypeToIntegrationMappingConfig;
        }

        /// <summary>
        /// The entry is queued before processing starts. Any exception from the mapping lookup or
        /// the queue put is thrown straight to the caller, because the method is not async.
        /// </summary>
        public Task ProcessJackpotAsync(NamedJackpot jackpot, int multiplier, long winAmount, int additionalMultiplier, CancellationToken token)
        {
            _jackpotPopupDataQueue.Put(
                new JackpotPopupDto(
                    _jackpotTypeToIntegrationMappingConfig.TypeToIdMapping[jackpot],
                    multiplier,
                    winAmount,
                    additionalMultiplier
                )
            );

            // The processor's task is handed back unawaited, so failures or cancellation during
            // the popups come out only when the caller awaits the result.
            return _jackpotPopupProcessor.ProcessAllJackpotPopupsAsync(token);
        }
    }
}
