/*
 * Wraps the scene node of the wheel end popup, looking up its total win text and back button by id
 * and exposing a back button click as the popup's Closed event.
 */
using System;
using ZALVETIA.Machines.Shared.Popups;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Popup
{
    public class Slot450WheelEndPopup : Slot450WheelPopupBase
    {
        private const string TotalWinTextId = "total_win_text";
        private const string BackButtonId = "back_button";

        private BitmapTextNode _totalWinText;
        private ButtonNode _backButton;

        public Slot450WheelEndPopup(ContainerNode node) : base(node)
        {
        }

        protected override void InitializeComponents()
        {
            _totalWinText = _sceneObject.FindById<BitmapTextNode>(TotalWinTextId);
            _backButton = _sceneObject.FindById<ButtonNode>(BackButtonId);
        }

        /// <summary>
        /// Handlers are passed straight to the back button's Clicked, so they only take effect
        /// after InitializeComponents has found the button; while it is null, adding or removing a
        /// handler does nothing.
        /// </summary>
        public override event Action Closed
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

        public void SetTotalWin(long value)
        {
            _totalWinText.TextRenderer.Text = value.ToCommaSeparatedString();
        }
    }
}
