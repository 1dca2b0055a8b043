/*
 * Registers the five server routes of this slot (start, spin, freeSpin, reSpin, miniGame) with the
 * request route configuration. Each route pairs a model type and a response type with a service
 * call, and the same chain of common decorators, event-aggregator message and common exception
 * handlers. The start route uses the start-game adapter, and the four spin-like routes use the
 * spin adapter, all producing Slot451MaasSpinModel. The request DTOs for the last four routes are
 * filled by the matching DTO configuration, which must use the same route names.
 */
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.MiniGame;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using ZALVETIA.Machines.Slot.Slot.Slot451.Services;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api.ApiService
{
    public class Slot451MaasRequestConfiguration : MaasRequestRouteConfiguration
    {
        public Slot451MaasRequestConfiguration(MaasRequestBuilderFactory builderFactory, ISlot451Service slotService) : base(builderFactory)
        {
            // Start has no request DTO, so the service method is passed directly instead of
            // through a lambda.
            Request<Slot451MaasStartGameModel, Slot451MaasStartGameResponse>("start", slotService.StartGameAsync)
                .WithCommonDecorators()
                .WithStartGameAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
            
            // The bet and the request GUID come from the DTO that the DTO configuration builds for
            // "spin".
            Request<Slot451MaasSpinModel, Slot451MaasSpinResponse, Slot451SpinRequestDto>("spin", dto => slotService.SpinAsync(dto.SpinBet, dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
            
            // freeSpin, reSpin and miniGame each have their own response type, but they all go
            // through the spin adapter into the same Slot451MaasSpinModel.
            Request<Slot451MaasSpinModel, Slot451MaasFreeSpinResponse, Slot451FreeSpinRequestDto>("freeSpin", dto => slotService.FreeSpinAsync(dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
            
            Request<Slot451MaasSpinModel, Slot451MaasReSpinResponse, Slot451ReSpinRequestDto>("reSpin", dto => slotService.ReSpinAsync(dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);

            // The choice is sent as the string that the DTO configuration stores in the DTO.
            Request<Slot451MaasSpinModel, Slot451MiniGameResponse, Slot451MiniGameRequestDto>("miniGame", dto => slotService.MiniGameAsync(dto.RequestGuid, dto.choice ))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);

        }
    }
}
