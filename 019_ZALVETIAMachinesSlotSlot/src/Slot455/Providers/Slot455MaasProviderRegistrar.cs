/*
 * Registers this machine's response conversions with a provider factory. Each Register call pairs
 * a source type and a target type with the injected provider that converts between them.
 * Start-game data passes through three steps: the raw response becomes the game model, the model
 * becomes the common start-game response, and that becomes the engine's start-game response. Spin,
 * free-spin and respin responses each convert to the same spin model. Among these registrations,
 * only the spin model has a conversion onward to SpinResponse.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using IProviderFactory = ReelsEngine.BaseGame.ReelNetAPI.IProviderFactory;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.StartGame;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot455.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot455.Providers.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot455.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Providers.StartGame;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Provider;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus;
using ZALVETIA.Machines.Slot.Slot.Slot455.Model;
using ZALVETIA.Machines.Slot.Slot.Slot355.Providers.Sticky;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Providers
{
  public class Slot455MaasProviderRegistrar : IProviderRegistrar
  {
    /// <summary>
    /// The providers are held only so they can be handed to the factory in RegisterProviders; the
    /// registrar never calls them itself.
    /// </summary>
    private readonly Slot455StartGameRouteProvider _startGameRouteProvider;
    private readonly Slot455StartGameResponseProvider _startGameResponseProvider;
    private readonly StartGameResponseProvider _regularStartGameProvider;

    private readonly Slot455MaasSpinRouteProvider _spinRouteProvider;
    private readonly Slot455MaasSpinResponseProvider _spinResponseProvider;
    private readonly Slot455MaasFreeSpinRouteProvider _freeSpinRouteProvider;
    private readonly Slot455MaasReSpinRouteProvider _respinRouteProvider;

    public Slot455MaasProviderRegistrar(
      Slot455StartGameRouteProvider startGameRouteProvider,
      Slot455StartGameResponseProvider startGameResponseProvider,
      StartGameResponseProvider regularStartGameProvider,
      Slot455MaasSpinRouteProvider spinRouteProvider,
      Slot455MaasSpinResponseProvider spinResponseProvider,
      Slot455MaasFreeSpinRouteProvider freeSpinRouteProvider,
      Slot455MaasReSpinRouteProvider respinRouteProvider
    )
    {
      _startGameRouteProvider = startGameRouteProvider;
      _startGameResponseProvider = startGameResponseProvider;
      _regularStartGameProvider = regularStartGameProvider;
      _spinRouteProvider = spinRouteProvider;
      _spinResponseProvider = spinResponseProvider;
      _freeSpinRouteProvider = freeSpinRouteProvider;
      _respinRouteProvider = respinRouteProvider;
    }

    public void RegisterProviders(IProviderFactory providerFactory)
    {
      // The three start-game registrations form a chain in which each target type is the next
      // registration's source type.
      providerFactory.Register<Slot455MaasStartGameResponse, Slot455MaasStartGameModel>(_startGameRouteProvider);
      providerFactory.Register<Slot455MaasStartGameModel, Slots.Common.API.Model.Machine.StartGameResponse>(_startGameResponseProvider);
      providerFactory.Register<Slots.Common.API.Model.Machine.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(_regularStartGameProvider);

      // The spin route provider fills the spin model, and the spin response provider turns that
      // model into the client's SpinResponse.
      providerFactory.Register<Slot455MaasSpinResponse, Slot455MaasSpinModel>(_spinRouteProvider);
      providerFactory.Register<Slot455MaasSpinModel, SpinResponse>(_spinResponseProvider);

      // Free-spin responses produce the same spin model, so the SpinResponse conversion registered
      // above is the one that applies to their results.
      providerFactory.Register<Slot455MaasFreeSpinResponse, Slot455MaasSpinModel>(_freeSpinRouteProvider);

      // Respin responses also map to the spin model and share that same onward conversion.
      providerFactory.Register<Slot455MaasReSpinResponse, Slot455MaasSpinModel>(_respinRouteProvider);
    }
  }
}
