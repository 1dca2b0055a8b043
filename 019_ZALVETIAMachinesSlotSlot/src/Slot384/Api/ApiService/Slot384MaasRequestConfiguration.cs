/*
 * Wires Slot384's four server routes to its service calls, and fills each route's request before
 * it is sent. The route configuration maps, by route name, a request dto to a service call and
 * passes the answer through the common decorators, a start or spin adapt step, an event aggregator
 * message and the common exception handlers into a model type. The dto configuration sets each
 * dto's fields under the same route names, so a route and its dto builder are matched only by
 * their name strings.
 */
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot384.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot384.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot384.Model;
using ZALVETIA.Machines.Slot.Slot.Slot384.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot384.Services;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Api.ApiService
{
    /// <summary>
    /// Slot384's routes (424's form): the start, the spin, the free spin and the choice of a free spins' mode, whose
    /// answers its route providers read into its models (the start's as 424's).
    /// </summary>
    public class Slot384MaasRequestConfiguration : MaasRequestRouteConfiguration
    {
        /// <summary>
        /// Both configurations name the mode route through this constant, so the route and its dto
        /// builder stay keyed to the same string.
        /// </summary>
        public const string SelectFreeSpinModeRoute = "selectFreeSpinMode";

        public Slot384MaasRequestConfiguration(MaasRequestBuilderFactory builderFactory, ISlot384Service slotService) : base(builderFactory)
        {
            // The start takes no dto: the service call is passed as is, its answer typed as 424's
            // start response while the model is Slot384's own.
            Request<Slot384MaasStartGameModel, Slot424MaasStartGameResponse>("start", slotService.StartGameAsync)
                .WithCommonDecorators()
                .WithStartGameAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);

            // The dto's bet and guid, set by the dto configuration below, are the two arguments of
            // the service's spin call.
            Request<Slot384MaasSpinModel, Slot384MaasSpinResponse, Slot424SpinRequestDto>("spin", dto =>
                    slotService.SpinAsync(dto.SpinBet, dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);

            // The free spin sends only a guid; its answer type differs from the spin's, yet it
            // lands in the same spin model through the same spin adapt step.
            Request<Slot384MaasSpinModel, Slot384MaasFreeSpinResponse, Slot424FreeSpinRequestDto>("freeSpin", dto =>
                    slotService.FreeSpinAsync(dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);

            // The chosen mode's id and the guid go to the service; the answer is read into the
            // spin model as well.
            Request<Slot384MaasSpinModel, Slot384MaasSelectFreeSpinModeResponse, Slot384SelectFreeSpinModeRequestDto>(SelectFreeSpinModeRoute, dto =>
                    slotService.SelectFreeSpinModeAsync(dto.FreeSpinsModeId, dto.RequestGuid))
                .WithCommonDecorators()
                .WithSpinAdapt()
                .WithEventAggregatorMessage()
                .WithCommonExceptionsHandlers()
                .BuildAndRegister(this);
        }
    }

    /// <summary>
    /// Each route's request (424's): the spin's bet, a guid each, and the mode the player chose, as its selection
    /// provider keeps it.
    /// </summary>
    public class Slot384MaasRequestDtoConfiguration : MaasRequestDtoConfiguration
    {
        /// <summary>
        /// The lambdas read the feature manager's value and the selection provider's choice each
        /// time a dto is built, not once when this configuration is made.
        /// </summary>
        public Slot384MaasRequestDtoConfiguration(MaasRequestDtoBuilderFactory builderFactory, GameFeatureManager featureManager,
            ISlot384FreeSpinSelectionProvider selectionProvider) : base(builderFactory)
        {
            // Whatever the feature manager holds as its value becomes the spin's bet, which the
            // api sends as the bet token.
            DtoForRoute<Slot424SpinRequestDto>("spin", b => b.Set(dto => dto.SpinBet = featureManager.FeatureValue).SetAutoGuid());
            // A free spin needs no field but its guid.
            DtoForRoute<Slot424FreeSpinRequestDto>("freeSpin", b => b.SetAutoGuid());
            // The mode id is the player's choice as the selection provider holds it at the moment
            // the request is built.
            DtoForRoute<Slot384SelectFreeSpinModeRequestDto>(Slot384MaasRequestConfiguration.SelectFreeSpinModeRoute, b =>
                b.Set(dto => dto.FreeSpinsModeId = selectionProvider.UserSelection).SetAutoGuid());
        }
    }

    /// <summary>The choice of a free spins' mode: the mode's id and the request's guid.</summary>
    public class Slot384SelectFreeSpinModeRequestDto : IGuidRequestDto
    {
        /// <summary>
        /// Set from the selection provider's choice and passed to the service's mode call.
        /// </summary>
        public int FreeSpinsModeId { get; set; }

        public string RequestGuid { get; set; }
    }
}
