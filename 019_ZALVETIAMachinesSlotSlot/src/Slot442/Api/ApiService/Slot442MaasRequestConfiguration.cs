/*
 * Registers the four request routes "start", "spin", "freeSpin" and "reSpin". Each route is tied
 * to one slot service call and gets the same decorator chain: common decorators, an adapt step, an
 * event aggregator message, common exception handlers, then registration on this configuration.
 * The spin-type routes share one model type and the spin adapter, while start uses the start-game
 * adapter. The route names must match those used in the DTO configuration, which fills the request
 * DTOs these lambdas read.
 */
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using ZALVETIA.Machines.Slot.Slot.Slot442.Services;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.ApiService
{
    public class Slot442MaasRequestConfiguration : MaasRequestRouteConfiguration
    {
        public Slot442MaasRequestConfiguration(
            MaasRequestBuilderFactory builderFactory,
            ISlot442Service slotService)
            : base(builderFactory)
        {
            // The start route has no request DTO, so this two-type overload passes the service
            // method directly.
            Request<Slot442MaasStartGameModel, Slot442MaasStartGameResponse>("start", slotService.StartGameAsync)
                .WithCommonDecorators()
                .WithStartGameAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);

            // Only the spin route passes a bet. It reads SpinBet and RequestGuid from the DTO that
            // the DTO configuration fills for "spin".
            Request<Slot442MaasSpinModel, Slot442MaasSpinResponse, Slot442SpinRequestDto>(
                    "spin",
                    dto => slotService.SpinAsync(dto.SpinBet, dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);

            // Free spins and re-spins send only the request guid and reuse the spin model and spin
            // adapter, each with its own response type.
            Request<Slot442MaasSpinModel, Slot442MaasFreeSpinResponse, Slot442FreeSpinRequestDto>(
                    "freeSpin",
                    dto => slotService.FreeSpinAsync(dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);

            Request<Slot442MaasSpinModel, Slot442MaasReSpinResponse, Slot442ReSpinRequestDto>(
                    "reSpin",
                    dto => slotService.ReSpinAsync(dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
        }
    }
}
