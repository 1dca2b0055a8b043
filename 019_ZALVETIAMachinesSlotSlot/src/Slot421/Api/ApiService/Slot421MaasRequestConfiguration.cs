/*
 * Registers four request routes on this configuration when it is constructed: "start", "spin",
 * "freeSpin" and "wheel". Each route binds a model type and a response type to one method of the
 * injected slot service. Spin and freeSpin also bind a request DTO type. Every route then runs the
 * same builder chain: common decorators, an adapt step, an event aggregator message and common
 * exception handlers. It ends with BuildAndRegister(this), which adds the route to this instance.
 */
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Services;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.ApiService
{
    public class Slot421MaasRequestConfiguration : MaasRequestRouteConfiguration
    {
        public Slot421MaasRequestConfiguration(MaasRequestBuilderFactory builderFactory,
            ISlot421Service slotService) : base(builderFactory)
        {
            Request<Slot421MaasStartGameModel, Slot421MaasStartGameResponse>("start",
                    slotService.StartGameAsync)
                .WithCommonDecorators()
                .WithStartGameAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
            // Only spin and freeSpin take a third type argument, and their lambdas read the call
            // arguments from that request DTO; start and wheel pass the service method group
            // directly.
            Request<Slot421MaasSpinModel, Slot421MaasSpinResponse, Slot421SpinRequestDto>("spin",
                    dto => slotService.SpinAsync( dto.SpinBet, dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
            // The free-spin route reuses the spin model type and the spin adapt step, and forwards
            // only the DTO's request GUID.
            Request<Slot421MaasSpinModel, Slot421MaasFreeSpinResponse, Slot421FreeSpinRequestDto>(
                    "freeSpin",
                    dto => slotService.FreeSpinAsync(dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
            
            // The wheel route is adapted as a spin too, but is registered without a request DTO
            // type.
            Request<Slot421MaasSpinModel, Slot421MaasWheelSpinResponse>(
                    "wheel",
                    slotService.WheelSpinAsync)
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
        }
    }
}
