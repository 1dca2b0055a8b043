/*
 * Registers the machine's four routes: start, spin, free spin and wheel spin. Each goes through
 * the same chain of common decorators, an adapt step, an event-aggregator message and the common
 * exception handlers, then is registered on this configuration. The start uses the start-game
 * adapt to reach its model. The three spin routes share the spin adapt, the spin model and the
 * request DTO, and differ only in the service call.
 */
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Model;
using ZALVETIA.Machines.Slot.Slot.Slot369.Services;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Api.Configurations
{
    /// <summary>
    /// The machine's routes: the start, a spin, a free spin and the wheel's spin (the answers all read into the spin model).
    /// </summary>
    public class Slot369MaasRequestConfiguration : MaasRequestRouteConfiguration
    {
        /// <summary>
        /// Public so the DTO configuration and both route providers compare against one route name;
        /// a next route equal to it marks an open wheel bonus.
        /// </summary>
        public const string WheelSpinRoute = "wheelSpin";

        public Slot369MaasRequestConfiguration(MaasRequestBuilderFactory builderFactory, ISlot369Service slotService) : base(builderFactory)
        {
            Request<Slot369MaasStartGameModel, Slot369MaasStartGameResponse>("start", slotService.StartGameAsync)
                .WithCommonDecorators()
                .WithStartGameAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
            // Only this route reads SpinBet; the free and wheel spins send just the guid.
            Request<Slot369MaasSpinModel, Slot369MaasSpinResponse, Slot369SpinRequestDto>("spin", dto => slotService.SpinAsync(dto.SpinBet, dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
            Request<Slot369MaasSpinModel, Slot369MaasSpinResponse, Slot369SpinRequestDto>("freeSpin", dto => slotService.FreeSpinAsync(dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
            Request<Slot369MaasSpinModel, Slot369MaasSpinResponse, Slot369SpinRequestDto>(WheelSpinRoute, dto => slotService.WheelSpinAsync(dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
        }
    }
}
