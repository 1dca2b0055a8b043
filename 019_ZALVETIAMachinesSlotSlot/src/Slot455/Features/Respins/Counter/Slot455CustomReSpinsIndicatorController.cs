/*
 * Implements the respins indicator on a panel node named in config. Showing sets the text from the
 * current spin response's respin count and posts the show state, while hiding posts "default". The
 * extra-spins win plays the configured win state as an awaitable event. The panel lookup is lazy,
 * so the scene is touched only on the first call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Slot.Scene;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
using Evtero.Ext;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.Counter;

public class Slot455CustomReSpinsIndicatorController : ICustomReSpinsIndicatorController
{
    private readonly Slot455CustomReSpinsIndicatorConfig _customReSpinsIndicatorConfig;
    private readonly IResponseProvider<SpinResponse> _responseProvider;
    private readonly Lazy<ControlNode> _rsPanel;

    public Slot455CustomReSpinsIndicatorController(ISlotSceneProvider slotSceneProvider,
        IResponseProvider<SpinResponse> responseProvider,
        Slot455CustomReSpinsIndicatorConfig customReSpinsIndicatorConfig)
    {
        _responseProvider = responseProvider;
        _customReSpinsIndicatorConfig = customReSpinsIndicatorConfig;
        _rsPanel = new Lazy<ControlNode>(() =>
            slotSceneProvider.SlotScene.FindById<ControlNode>(_customReSpinsIndicatorConfig.ReSpinsPanel));
    }

    /// <summary>
    /// isRestore is not read, so showing behaves the same on restore as in normal play.
    /// </summary>
    public void ShowIndicator(bool isRestore)
    {
        UpdateIndicator(_responseProvider.Current.ReSpinCount);
        _rsPanel.Value.PostStateMachineEvent(_customReSpinsIndicatorConfig.ShowRsState);
    }

    public void HideIndicator()
    {
        _rsPanel.Value.PostStateMachineEvent("default");
    }

    public void UpdateIndicator(int value)
    {
        // If the text child is absent, only the text update is skipped; ShowIndicator still posts
        // the show state.
        var textRenderer = _rsPanel.Value.FindById<TextRendererNode>(_customReSpinsIndicatorConfig.TxtReSpins);
        if (textRenderer != null)
        {
            textRenderer.TextLineRenderer.Text = value.ToString();
        }
    }

    public void PlayExtraSpinsWon()
    {
    }

    public Task PlayExtraSpinsWonAsync(CancellationToken token)
    {
        return _rsPanel.Value.PostStateMachineEventAsync(
            _customReSpinsIndicatorConfig.WinRsState,
            token
        );
    }
}
