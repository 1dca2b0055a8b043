/*
 * Start-of-wheel popup. InitializeComponents looks up the "spin_count_text" widget by id, and
 * SetCounter writes a counter into it as plain text.
 */
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Popup;

public class Slot421WheelStartPopup : Slot421WheelBasePopup
{
    private const string TotalWinTextId = "spin_count_text";
    private const string StartButtonId = "start_button";
    private TextBlockRendererNode? _totalWinText;
    private ButtonNode? _startButton;

    public Slot421WheelStartPopup(ContainerNode node) : base(node)
    {
    }

    protected override void InitializeComponents()
    {
        _totalWinText = Node.FindById<TextBlockRendererNode>(TotalWinTextId);
    }

    public void SetCounter(int counter)
    {
        // Does nothing where the popup's scene has no counter text.
        if (_totalWinText != null)
        {
            _totalWinText.TextRenderer.Text = counter.ToString();
        }
    }
}
