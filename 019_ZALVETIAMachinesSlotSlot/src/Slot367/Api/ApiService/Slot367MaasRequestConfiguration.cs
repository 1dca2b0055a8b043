/*
 * Registers the machine's four server routes, each through the same chain: common decorators, an
 * adaptation step, an event-aggregator message and common exception handlers, then registration on
 * this configuration. The start handler takes no request. The three spin routes take a
 * Slot367SpinRequestDto, whose fields the DTO configuration fills per route name.
 */
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot367.Services;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Api.ApiService
{
    /// <summary>
    /// The machine's routes (as 424's): the start, adapted to the engine's start, and the spin, free spin and re-spin,
    /// each read into the spin model and adapted to the engine's spin.
    /// </summary>
    public class Slot367MaasRequestConfiguration : MaasRequestRouteConfiguration
    {
        public Slot367MaasRequestConfiguration(MaasRequestBuilderFactory builderFactory, ISlot367Service slotService) : base(builderFactory)
        {
            // Only the start route uses the start-game adaptation; the spin routes use the spin
            // adaptation.
            Request<Slot367MaasStartGameModel, Slot367MaasStartGameResponse>("start", slotService.StartGameAsync)
                .WithCommonDecorators()
                .WithStartGameAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);

            // Only the paid spin sends the bet from its request. The name "spin" is also the key
            // under which the DTO configuration sets SpinBet.
            Request<Slot367MaasSpinModel, Slot367MaasSpinResponse, Slot367SpinRequestDto>("spin", dto =>
                    slotService.SpinAsync(dto.SpinBet, dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);

            // This route and the re-spin route differ from the spin only in the service call, and
            // they send the request guid alone.
            Request<Slot367MaasSpinModel, Slot367MaasSpinResponse, Slot367SpinRequestDto>("freeSpin", dto =>
                    slotService.FreeSpinAsync(dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);

            Request<Slot367MaasSpinModel, Slot367MaasSpinResponse, Slot367SpinRequestDto>("reSpin", dto =>
                    slotService.ReSpinAsync(dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
        }
    }
}
