/*
 * End-of-wheel popup that shows the total win and closes from a back button. InitializeComponents
 * finds the text widget and the button by id in the scene node. Closed is redirected to the back
 * button's Clicked event, so clicking the button counts as closing.
 */
using System;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Popup;

public class Slot421WheelEndPopup : Slot421WheelBasePopup
{
    private const string TotalWinTextId = "total_win_text";
    private const string BackButtonId = "back_button";
    private TextBlockRendererNode? _totalWinText;
    private ButtonNode? _backButton;

    public Slot421WheelEndPopup(ContainerNode node) : base(node)
    {
    }

    protected override void InitializeComponents()
    {
        _totalWinText = Node.FindById<TextBlockRendererNode>(TotalWinTextId);
        _backButton = Node.FindById<ButtonNode>(BackButtonId);
    }
    
    /// <summary>
    /// Subscribing is silently dropped when the back button was not found, or when
    /// InitializeComponents has not run yet, so the handler is never called.
    /// </summary>
    public override event Action? Closed
    {
        add
        {
            if (_backButton != null)
            {
                _backButton.Clicked += value;
            }
        }
        remove
        {
            if (_backButton != null)
            {
                _backButton.Clicked -= value;
            }
        }
    }

    /// <summary>
    /// Needs InitializeComponents to have found the total win text first; the number is written
    /// with comma separators.
    /// </summary>
    public void SetTotalWin(long value)
    {
        _totalWinText!.TextRenderer.Text = value.ToCommaSeparatedString();
    }
}
