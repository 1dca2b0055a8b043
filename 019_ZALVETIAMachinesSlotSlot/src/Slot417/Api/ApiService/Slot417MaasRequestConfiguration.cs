/*
 * Registers this slot's four server routes (start, spin, freeSpin and reSpin). Each one maps a
 * model to a response by calling the matching ISlot417Service method. Every route is built with
 * the same chain: common decorators, an adapter, an event aggregator message and common exception
 * handlers, then BuildAndRegister with this configuration. The spin, freeSpin and reSpin route
 * names match the keys in Slot417MaasRequestDtoConfiguration, which fills the request DTO that
 * each lambda reads.
 */
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using ZALVETIA.Machines.Slot.Slot.Slot417.Services;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Api.ApiService
{
    public class Slot417MaasRequestConfiguration : MaasRequestRouteConfiguration
    {
        public Slot417MaasRequestConfiguration(
            MaasRequestBuilderFactory builderFactory,
            ISlot417Service slotService) : base(builderFactory)
        {
            // Start takes no request DTO and uses its own start-game adapter, while the other
            // three routes share WithSpinAdapt and Slot417MaasSpinModel.
            Request<Slot417MaasStartGameModel, Slot417MaasStartGameResponse>(
                    "start", slotService.StartGameAsync).WithCommonDecorators().WithStartGameAdapt()
                .WithEventAggregatorMessage().WithCommonExceptionsHandlers().BuildAndRegister(this);
            
            Request<Slot417MaasSpinModel, Slot417MaasSpinResponse, Slot417SpinRequestDto>("spin", dto => slotService.SpinAsync(dto.SpinBet, dto.RequestGuid))
                .WithCommonDecorators().WithSpinAdapt()
                .WithEventAggregatorMessage().WithCommonExceptionsHandlers().BuildAndRegister(this);

            Request<Slot417MaasSpinModel, Slot417MaasFreeSpinResponse, Slot417FreeSpinRequestDto>("freeSpin", dto => slotService.FreeSpinAsync(dto.RequestGuid))
                .WithCommonDecorators().WithSpinAdapt()
                .WithEventAggregatorMessage().WithCommonExceptionsHandlers().BuildAndRegister(this);

            Request<Slot417MaasSpinModel, Slot417MaasReSpinResponse, Slot417ReSpinRequestDto>("reSpin", dto => slotService.ReSpinAsync(dto.RequestGuid))
                .WithCommonDecorators().WithSpinAdapt()
                .WithEventAggregatorMessage().WithCommonExceptionsHandlers().BuildAndRegister(this);
        }
    }
}
