/*
 * Extends the game-state footer with an overlay panel, which is created in CreateFooter and
 * initialized when the game scene loads. The footer's root is hidden when a free spin reports the
 * magic-orb flag and shown again when free spins end. Subscribe and Unsubscribe attach and detach
 * these handlers on the free-spin provider.
 */
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Shared;
using Evtero.Components;
using Slots.Common.SlotUi.Footer;
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
  internal class HalloweenFooterComponent : FooterWithGameStateMachine
  {
    private readonly HalloweenFreeSpinStateProvider _freeSpinStateProvider;
    private FooterWithOverlayPanel _footerWithOverlayPanel;

    public HalloweenFooterComponent(HalloweenFreeSpinStateProvider freeSpinStateProvider)
    {
      _freeSpinStateProvider = freeSpinStateProvider;
    }

    protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene)
    {
      // The panel is kept in a field so OnGameSceneLoaded can initialize it, which means
      // CreateFooter must run before the scene-loaded callback.
      _footerWithOverlayPanel = PostConstructionFactory.Create(() =>
        new FooterWithOverlayPanel(context.ResponseWrapper.AutoSpinEnabled, context.EventAggregator, "freespins_text", "total_bonus_win"), footerScene);
      return _footerWithOverlayPanel;
    }

    public override void Load(LoadContext context)
    {
      base.Load(context);
      _responseWrapper = context.ResponseWrapper;
    }

    public override void OnGameSceneLoaded(Evtero.Components.GameComponent scene)
    {
      _footerWithOverlayPanel.Initialize(scene);
    }

    public override void Subscribe()
    {
      base.Subscribe();
      _freeSpinStateProvider.EndFreeSpin += OnEndFreeSpin;
      _freeSpinStateProvider.FreeSpin += OnFreeSpin;
    }

    /// <summary>
    /// Free spins without the magic-orb flag leave the footer visible.
    /// </summary>
    private void OnFreeSpin(bool isMagicOrb)
    {
      if (isMagicOrb)
      {
        Footer.SlotFooter.RootComponent.SetVisibility(false);
      }
    }

    private void OnEndFreeSpin()
    {
      Footer.SlotFooter.RootComponent.SetVisibility(true);
    }

    public override void Unsubscribe()
    {
      // Handlers are detached before base.Unsubscribe, the reverse of the order in Subscribe.
      _freeSpinStateProvider.EndFreeSpin -= OnEndFreeSpin;
      _freeSpinStateProvider.FreeSpin -= OnFreeSpin;
      base.Unsubscribe();
    }
  }
}
