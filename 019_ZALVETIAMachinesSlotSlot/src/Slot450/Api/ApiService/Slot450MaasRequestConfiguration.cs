/*
 * Registers four request routes, start, spin, freeSpin and wheel, each bound to a call on
 * ISlot450Service. Each route is wrapped with common decorators, an event aggregator message and
 * common exception handlers. The start route uses start-game adaptation and the other three use
 * spin adaptation. All registration happens in the constructor through BuildAndRegister(this).
 */
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Services;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.ApiService
{
    public class Slot450MaasRequestConfiguration : MaasRequestRouteConfiguration
    {
        public Slot450MaasRequestConfiguration(MaasRequestBuilderFactory builderFactory, ISlot450Service slotService) :
            base(builderFactory)
        {
            Request<Slot450MaasStartGameModel, Slot450MaasStartGameResponse>("start", slotService.StartGameAsync)
                .WithCommonDecorators()
                .WithStartGameAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
            
            // Bet and request guid come from Slot450SpinRequestDto, which the DTO configuration
            // fills for the "spin" route, so the two route names must stay equal.
            Request<Slot450MaasSpinModel, Slot450MaasSpinResponse, Slot450SpinRequestDto>("spin", dto =>
                    slotService.SpinAsync(dto.SpinBet, dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
            
            // Free spins send only the request guid and return their own response type while
            // sharing the spin model.
            Request<Slot450MaasSpinModel, Slot450MaasFreeSpinResponse, Slot450FreeSpinRequestDto>("freeSpin", dto =>
                slotService.FreeSpinAsync(dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
            
            // The wheel route, like start, has no request DTO and passes the service method
            // directly.
            Request<Slot450MaasSpinModel, Slot450WheelResponse>("wheel", slotService.WheelSpinAsync)
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
        }
    }
}
