/*
 * Declares the machine's three MAAS routes and builds the request bodies its two spin routes send.
 * The route configuration maps "start", "spin" and "freeSpin" to calls on Slot408MaasApi, each
 * through the same chain of common decorators, adaptation, event aggregator message and exception
 * handlers. The DTO configuration fills Slot408SpinRequestDto for the same route names with a bet
 * and an automatic guid. The two classes are keyed by identical route strings, so renaming a route
 * means changing it in both.
 */
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot408.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot408.Model;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.Api
{
    /// <summary>The machine's routes: its start, and its spins and free spins answered as spins.</summary>
    public class Slot408MaasRequestConfiguration : MaasRequestRouteConfiguration
    {
        /// <summary>
        /// The order of the builder calls below is the order of each route's decorators; every
        /// route ends in BuildAndRegister(this) so it is added to this configuration.
        /// </summary>
        public Slot408MaasRequestConfiguration(MaasRequestBuilderFactory builderFactory, Slot408MaasApi api) : base(builderFactory)
        {
            // The start route takes no body, so it uses the two-type form and passes the API
            // method group directly; only this route is adapted as a game start.
            Request<Slot408MaasStartGameModel, Slot408MaasStartGameResponse>("start", api.StartGameAsync)
                .WithCommonDecorators()
                .WithStartGameAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
            // The spin route reads both the bet and the guid from the body that the DTO
            // configuration built for "spin".
            Request<Slot408MaasSpinModel, Slot408MaasSpinResponse, Slot408SpinRequestDto>("spin", dto => api.SpinAsync(dto.SpinBet, dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
            // The free spin reuses the spin's model, response and spin adaptation, so its answer
            // is handled like a regular spin; only the guid is taken from the body.
            Request<Slot408MaasSpinModel, Slot408MaasSpinResponse, Slot408SpinRequestDto>("freeSpin", dto => api.FreeSpinAsync(dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
        }
    }

    /// <summary>The spin's body at the game's bet, and the free spin's with its guid only.</summary>
    public class Slot408MaasRequestDtoConfiguration : MaasRequestDtoConfiguration
    {
        public Slot408MaasRequestDtoConfiguration(MaasRequestDtoBuilderFactory builderFactory, GameFeatureManager featureManager) : base(builderFactory)
        {
            // FeatureValue is read inside the setter lambda each time it runs, not copied once
            // when this constructor runs.
            DtoForRoute<Slot408SpinRequestDto>("spin", b => b.Set(dto => dto.SpinBet = featureManager.FeatureValue).SetAutoGuid());
            // No bet is set here; the free spin route's lambda reads only RequestGuid.
            DtoForRoute<Slot408SpinRequestDto>("freeSpin", b => b.SetAutoGuid());
        }
    }
}
