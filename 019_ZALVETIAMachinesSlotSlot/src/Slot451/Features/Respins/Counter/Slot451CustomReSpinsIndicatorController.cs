using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Slot.Scene;
using ReelsEngine.V2ToV3Migration;
using Evtero.Ext;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Counter;

/// <summary>
/// The re-spins' counter (the re-spins' start provider counts it down as each re-spin
/// starts), as 455's: its panel shown with the answer's re-spins left, its text updated, its win state played. The
/// machine's config names no panel, so its node ids and states are invented.
/// </summary>
public class Slot451CustomReSpinsIndicatorController : ICustomReSpinsIndicatorController
{
    private const string ReSpinsPanel = "respins_panel";
    private const string ReSpinsText = "respins_txt";
    private const string ShowState = "show";
    private const string WinState = "win";
    private const string DefaultState = "default";

    private readonly IResponseProvider<SpinResponse> _responseProvider;
    private readonly Lazy<ControlNode> _panel;

    public Slot451CustomReSpinsIndicatorController(ISlotSceneProvider slotSceneProvider, IResponseProvider<SpinResponse> responseProvider)
    {
        _responseProvider = responseProvider;
        _panel = new Lazy<ControlNode>(() => slotSceneProvider.SlotScene.FindById<ControlNode>(ReSpinsPanel));
    }

    public void ShowIndicator(bool isRestore)
    {
        UpdateIndicator(_responseProvider.Current.ReSpinCount);
        _panel.Value?.PostStateMachineEvent(ShowState);
    }

    public void HideIndicator()
    {
        _panel.Value?.PostStateMachineEvent(DefaultState);
    }

    public void UpdateIndicator(int value)
    {
        var text = _panel.Value?.FindById<TextRendererNode>(ReSpinsText);
        if (text != null)
        {
            text.TextLineRenderer.Text = value.ToString();
        }
    }

    public void PlayExtraSpinsWon()
    {
        _panel.Value?.PostStateMachineEvent(WinState);
    }

    public Task PlayExtraSpinsWonAsync(CancellationToken token)
    {
        return _panel.Value == null ? Task.CompletedTask : _panel.Value.PostStateMachineEventAsync(WinState, token);
    }
}
