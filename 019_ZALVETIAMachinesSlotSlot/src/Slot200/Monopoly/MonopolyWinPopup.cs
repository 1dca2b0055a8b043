/*
 * Base popup that shows a coin amount and has a close button. A caller must call PostInitialize
 * before SetPrize, because PostInitialize finds the button and text nodes. Closing unsubscribes
 * the click handler, closes the layout and completes ShowCompletionSource with false, which is the
 * task the board popup awaits before disposing this one.
 */
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Machines.Slot.Slot.Slot200.Monopoly
{
    public abstract class MonopolyWinPopup : PopupV3Layout<Evtero.Unit>
    {
        public TaskCompletionSource<bool> ShowCompletionSource { get; }
        private ButtonNode _closeBtn;
        private BitmapTextNode _winText;

        public MonopolyWinPopup(ContainerNode node) : base(node)
        {
            ShowCompletionSource = new TaskCompletionSource<bool>();
        }

        public virtual void PostInitialize()
        {
            _closeBtn = FindById<ButtonNode>("close_btn");
            _closeBtn.Clicked += ClosePopup;

            _winText = FindById<BitmapTextNode>("coins_text");
        }

        public void SetPrize(double value)
        {
            _winText.TextRenderer.Text = value.ToCommaSeparatedString();
        }

        private void ClosePopup()
        {
            _closeBtn.Clicked -= ClosePopup;
            Close();
            // TrySetResult does not throw if the task was already completed.
            ShowCompletionSource.TrySetResult(false);
        }
    }
}
