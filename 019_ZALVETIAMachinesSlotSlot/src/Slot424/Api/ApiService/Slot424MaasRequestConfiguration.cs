/*
 * Registers the game's four request routes: start, spin, freeSpin and reSpin. Each route is bound
 * to a call on the slot service and gets the same chain of decorators, adaptation,
 * event-aggregator message and exception handlers before it is registered on this configuration.
 * The route names must match the ones the DTO configuration fills in.
 */
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Services;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api.ApiService;

public class Slot424MaasRequestConfiguration : MaasRequestRouteConfiguration
{
    public Slot424MaasRequestConfiguration(MaasRequestBuilderFactory builderFactory, ISlot424Service slotService) : base(builderFactory)
    {
        // Only the start route uses the start-game adaptation and has no request DTO.
        Request<Slot424MaasStartGameModel, Slot424MaasStartGameResponse>("start", slotService.StartGameAsync)
            .WithCommonDecorators()
            .WithStartGameAdapt()
            .WithEventAggregatorMessage()
            .WithCommonExceptionsHandlers()
            .BuildAndRegister(this);

        // Spin forwards the DTO's bet and request guid to the service.
        Request<Slot424MaasSpinModel, Slot424MaasSpinResponse, Slot424SpinRequestDto>("spin", dto => 
            slotService.SpinAsync(dto.SpinBet, dto.RequestGuid))
            .WithCommonDecorators()
            .WithSpinAdapt()
            .WithEventAggregatorMessage()
            .WithCommonExceptionsHandlers()
            .BuildAndRegister(this);

        // Free spin and re-spin send only the request guid, but like spin they produce the spin
        // model through the spin adaptation.
        Request<Slot424MaasSpinModel, Slot424MaasFreeSpinResponse, Slot424FreeSpinRequestDto>("freeSpin", dto =>
                slotService.FreeSpinAsync(dto.RequestGuid))
            .WithCommonDecorators()
            .WithSpinAdapt()
            .WithEventAggregatorMessage()
            .WithCommonExceptionsHandlers()
            .BuildAndRegister(this);

        Request<Slot424MaasSpinModel, Slot424MaasReSpinResponse, Slot424ReSpinRequestDto>("reSpin", dto =>
                slotService.ReSpinAsync(dto.RequestGuid))
            .WithCommonDecorators()
            .WithSpinAdapt()
            .WithEventAggregatorMessage()
            .WithCommonExceptionsHandlers()
            .BuildAndRegister(this);
    }
}
