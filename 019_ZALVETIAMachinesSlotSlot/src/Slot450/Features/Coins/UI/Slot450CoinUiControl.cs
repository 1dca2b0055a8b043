/*
 * Wraps the coin scene object. Once the scene node is taken from the loaded scene object,
 * initialization caches the price and multiplier text nodes and one child node per orientation
 * key. The other methods either set text or return named animations from the scene node for the
 * caller to run, and none of them runs an animation itself.
 */
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;
using Slots.Common.Utils;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.UI;

[NotUniquePerMoment(25)]
[SlotResource("slot/sticky/coin.object")]
public class Slot450CoinUiControl: UiControl, IMovableIcon
{
    private const string JackpotAnimationTemplate = "static_{0}";
    private const string StaticPrizeAnimationId = "static_prize";

    public AbstractNode Node => this;
    public Point CurrentPosition { get; set; }

    private ControlNode _sceneNode = null!;
    private MultilineBitmapTextNode _priceTextNode = null!;
    private MultilineBitmapTextNode _multiplierTextNode = null!;
    /// <summary>
    /// Keys for _orientationNodes; each key is also the suffix of a child id, so "ne" finds
    /// "coin_ne".
    /// </summary>
    private readonly List<string> _orientations = ["n", "ne", "se", "s", "sw", "nw"];
    private readonly Dictionary<string, ControlNode> _orientationNodes = new();


    public Slot450CoinUiControl(AbstractNode rootNode) : base(rootNode)
    {
    }

    public AbstractIntervalAction JumpAction()
    {
        return _sceneNode.GetAnimation("jump");
    }

    public void EnableCoinOrientation(string orientation)
    {
        // Only the six keys in _orientations are present, so any other string makes the indexer
        // throw KeyNotFoundException.
        _orientationNodes[orientation].PostStateMachineEvent("show");
    }

    public void SetCoinPrice(long price)
    {
        _priceTextNode.TextRenderer.Text = price.ToShortenedStringDefaultSlotValues();
    }

    public void SetCoinMultiplier(int multiplier)
    {
        // A multiplier of 1 clears the label, while 3 shows "X3".
        _multiplierTextNode.TextRenderer.Text = multiplier != 1 ? $"X{multiplier}" : string.Empty;
    }

    public AbstractIntervalAction ShowCoinAward()
    {
        return _sceneNode.GetAnimation("show_prize");
    }

    public AbstractIntervalAction WinCoinPrizeAction()
    {
        return _sceneNode.GetAnimation("win_prize");
    }

    /// <summary>
    /// The animation id is built from jackpotType, so a jackpotType of "a" looks up "win_a". The
    /// show, hide and static variants follow the same pattern, each with its own prefix.
    /// </summary>
    public AbstractIntervalAction WinCoinJackpotAction(string jackpotType)
    {
        return _sceneNode.GetAnimation($"win_{jackpotType}");
    }

    public AbstractIntervalAction ShowCoinJackpotAward(string jackpotType)
    {
        return _sceneNode.GetAnimation($"show_{jackpotType}");
    }
    
    public AbstractIntervalAction HideCoinAward()
    {
        return _sceneNode.GetAnimation($"hide_prize");
    }
    
    public AbstractIntervalAction HideCoinJackpotAward(string jackpotType)
    {
        return _sceneNode.GetAnimation($"hide_{jackpotType}");
    }

    protected override void OnInitialize()
    {
        _priceTextNode = _sceneNode.FindById<MultilineBitmapTextNode>("coin_txt");
        _multiplierTextNode = _sceneNode.FindById<MultilineBitmapTextNode>("multiplier_txt");
        foreach (var orientation in _orientations)
        {
            // Dictionary.Add throws on a key that is already present, so this loop relies on
            // OnInitialize running only once per instance.
            _orientationNodes.Add(orientation, _sceneNode.FindById<ControlNode>("coin_"+orientation));
        }
        base.OnInitialize();

    }

    protected override void InitializeComponents()
    {
        base.InitializeComponents();
        // The as cast yields null when the scene object is not a ControlNode, and the
        // null-forgiving operator only silences the nullability warning. OnInitialize reads
        // _sceneNode, so it depends on this having run first.
        _sceneNode = (_sceneObject as ControlNode)!;
    }

    public AbstractIntervalAction ShowStaticCoinAward()
    {
        return _sceneNode.GetAnimation(StaticPrizeAnimationId);
    }

    public AbstractIntervalAction ShowStaticCoinJackpotAward(string jackpotType)
    {
        return _sceneNode.GetAnimation(string.Format(JackpotAnimationTemplate, jackpotType));        
    }
}
