/*
 * Wraps the fly object scene resource, which has two labelled sub-nodes: one for a multiplier and
 * one for free spins. Showing either one writes the text into that sub-node's label, posts "play"
 * to it and posts "default" to the other, so only one plays at a time.
 */
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.EndReSpinsFlyElements;

[DynamicSlotResource("slot/sticky_icons/fly.object")]
public class Slot455FlyUi : UiControl
{
    private const string MultiplierId = "multiplier_text";
    private const string FreeSpinsId = "fs_text";
    private const string TxtMultiplierId = "txt_multiplier";
    private const string TxtFreeSpinsId = "txt_freespins";

    private ControlNode _multiplierNode = null!;
    private ControlNode _freeSpinsNode = null!;
    private TextRendererNode _freeSpinsTxtNode = null!;
    private TextRendererNode _multiplierTxtNode = null!;

    public Slot455FlyUi(AbstractNode rootNode) : base(rootNode)
    {
    }

    protected override void InitializeComponents()
    {
        base.InitializeComponents();

        // The label lookups below search inside these sub-nodes, so the sub-nodes must be resolved
        // first.
        _multiplierNode = _sceneObject.FindById<ControlNode>(MultiplierId);
        _freeSpinsNode = _sceneObject.FindById<ControlNode>(FreeSpinsId);
        _freeSpinsTxtNode = _freeSpinsNode.FindById<TextRendererNode>(TxtFreeSpinsId);
        _multiplierTxtNode = _multiplierNode.FindById<TextRendererNode>(TxtMultiplierId);
    }

    public void ShowMultiplier(string value)
    {
        UpdateUiState(value, _multiplierTxtNode, _multiplierNode, _freeSpinsNode);
    }

    public void ShowFreeSpins(string value)
    {
        UpdateUiState(value, _freeSpinsTxtNode, _freeSpinsNode, _multiplierNode);
    }

    /// <summary>
    /// For example, ShowFreeSpins("5") sets the free-spins label to 5, posts "play" to the
    /// free-spins sub-node and posts "default" to the multiplier sub-node.
    /// </summary>
    private void UpdateUiState(string value, TextRendererNode textNode, ControlNode playNode, ControlNode defaultNode)
    {
        textNode.TextLineRenderer.Text = value;

        playNode.PostStateMachineEvent("play");
        defaultNode.PostStateMachineEvent("default");
    }
}
