/*
 * Registers the four server routes of machine 455 with the request builder. Each route names a
 * response type and a service call, then gets the same chain: common decorators, an adapt step, an
 * event aggregator message and common exception handlers. The route strings must match those the
 * request DTO configuration uses to fill each request before it is sent.
 */
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot455.Model;
using ZALVETIA.Machines.Slot.Slot.Slot455.Services;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.ApiService
{
    /// <summary>
    /// The machine's routes (start, spin, free spin, re-spin) on its service, each answer read into its model.
    /// </summary>
    public class Slot455MaasRequestConfiguration : MaasRequestRouteConfiguration
    {
        public Slot455MaasRequestConfiguration(MaasRequestBuilderFactory builderFactory, ISlot455Service slotService) : base(builderFactory)
        {
            // Start takes no request DTO and passes the service method directly. Its answer is
            // adapted as a start game answer, not as a spin.
            Request<Slot455MaasStartGameModel, Slot455MaasStartGameResponse>("start", slotService.StartGameAsync)
                .WithCommonDecorators()
                .WithStartGameAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);

            // The spin route sends the bet and GUID that the DTO configuration set, while free
            // spin and re-spin send only the GUID.
            Request<Slot455MaasSpinModel, Slot455MaasSpinResponse, Slot455SpinRequestDto>("spin", dto => slotService.SpinAsync(dto.SpinBet, dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);

            // Free spin and re-spin answers share the spin model and spin adapt step with paid
            // spins, so all three end in the same model type.
            Request<Slot455MaasSpinModel, Slot455MaasFreeSpinResponse, Slot455FreeSpinRequestDto>("freeSpin", dto => slotService.FreeSpinAsync(dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);

            Request<Slot455MaasSpinModel, Slot455MaasReSpinResponse, Slot455ReSpinRequestDto>("reSpin", dto => slotService.ReSpinAsync(dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
        }
    }
}
