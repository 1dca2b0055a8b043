/*
 * Registers the machine's four routes. Each route binds a name to a service call and shares the
 * same decorators, event-aggregator message and exception handlers. "start" reads its answer into
 * the start model through the start adapter. "spin", "freeSpin" and "reSpin" all read into the one
 * spin model through the spin adapter, so free spins and re-spins share the spin's model. The
 * three spin-like names must match those in the DTO configuration, which fills each request's bet
 * and guid.
 */
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Services;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.ApiService
{
    /// <summary>
    /// The machine's routes (start, spin, free spin, re-spin) on its service, each answer read into its model.
    /// </summary>
    public class Slot409MaasRequestConfiguration : MaasRequestRouteConfiguration
    {
        public Slot409MaasRequestConfiguration(MaasRequestBuilderFactory builderFactory, ISlot409Service slotService) : base(builderFactory)
        {
            Request<Slot409MaasStartGameModel, Slot409MaasStartGameResponse>("start", slotService.StartGameAsync)
                .WithCommonDecorators()
                .WithStartGameAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);

            // Only the spin passes a bet, taken from the request DTO's SpinBet, along with the
            // request guid.
            Request<Slot409MaasSpinModel, Slot409MaasSpinResponse, Slot409SpinRequestDto>("spin", dto => slotService.SpinAsync(dto.SpinBet, dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);

            // A free spin sends only the request guid.
            Request<Slot409MaasSpinModel, Slot409MaasFreeSpinResponse, Slot409FreeSpinRequestDto>("freeSpin", dto => slotService.FreeSpinAsync(dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);

            // A re-spin also sends only the request guid.
            Request<Slot409MaasSpinModel, Slot409MaasReSpinResponse, Slot409ReSpinRequestDto>("reSpin", dto => slotService.ReSpinAsync(dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
        }
    }
}
