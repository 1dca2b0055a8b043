/*
 * Represents one sticky icon instance loaded from the sticky icons scene resource, exposing the
 * position and id that the movable-icon contract needs. After component initialization it can
 * switch the root node to a scatter-specific state. It can also write a value into the multiplier
 * or free-spins label and return the task of that sub-node's "play" event.
 */
using System.Threading;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using System.Threading.Tasks;
using Slots.Common.Helpers;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.StickyIcons;

[DynamicSlotResource("slot/sticky_icons/scene.object")]
public class Slot455StickyIcon : UiControl, IMovableIcon
{
    /// <summary>
    /// Template for scatter state ids; for example, state "mult" produces "mult_scatter".
    /// </summary>
    private const string ScatterStateId = "{0}_scatter";
    private const string MultiplierId = "multi";
    private const string FreeSpinsId = "fs";
    private const string TxtMultiplierId = "txt_multiplier";
    private const string TxtFreeSpinsId = "txt_freespins";

    private ControlNode _rootNode = null!;
    private ControlNode _multiplierNode = null!;
    private ControlNode _freeSpinsNode = null!;
    private TextRendererNode _freeSpinsTxtNode = null!;
    private TextRendererNode _multiplierTxtNode = null!;

    public AbstractNode Node => this;
    
    public Point CurrentPosition { get; set; }
    
    public int IconId { get; set; }

    public Slot455StickyIcon(AbstractNode rootNode) : base(rootNode)
    {
    }

    protected override void InitializeComponents()
    {
        base.InitializeComponents();

        _rootNode = (ControlNode)_sceneObject;
        _multiplierNode = _rootNode.FindById<ControlNode>(MultiplierId);
        _freeSpinsNode = _rootNode.FindById<ControlNode>(FreeSpinsId);
        // Unlike the fly UI, these label lookups search the whole root rather than the multi and
        // fs sub-nodes.
        _freeSpinsTxtNode = _rootNode.FindById<TextRendererNode>(TxtFreeSpinsId);
        _multiplierTxtNode = _rootNode.FindById<TextRendererNode>(TxtMultiplierId);
    }

    public void SetScatterState(string state, bool animated = true)
    {
        var stateId = string.Format(ScatterStateId, state);

        // The state is posted only if a child node with the composed id exists; unknown states are
        // ignored without error.
        var stateNode = _rootNode?.FindById<ControlNode>(stateId);
        if (stateNode == null || _rootNode == null)
        {
            return;
        }

        // When not animated, "default" is posted instead of the scatter state, but the existence
        // check above still applies.
        _rootNode.PostStateMachineEvent(animated ? stateId : "default");
    }

    public Task ShowMultiplierAsync(string value, CancellationToken token)
        => UpdateUiStateAsync(value, _multiplierTxtNode, _multiplierNode, token);

    public Task ShowFreeSpinsAsync(string value, CancellationToken token)
        => UpdateUiStateAsync(value, _freeSpinsTxtNode, _freeSpinsNode, token);

    private Task UpdateUiStateAsync(string value, TextRendererNode textNode, ControlNode playNode,
        CancellationToken token)
    {
        textNode.TextLineRenderer.Text = value;
        return playNode.PostStateMachineEventAsync("play", token).WithCancellation(token);
    }
}
