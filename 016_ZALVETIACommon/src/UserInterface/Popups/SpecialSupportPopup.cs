using Evtero.Scene.V3;
using ZALVETIA.Common.Model.CustomerSupport;

namespace ZALVETIA.Common.UserInterface.Popups
{
    /// <summary>
    /// A V3 popup with a hidden item that sends the application's logs to the customer support:
    /// each popup names its item (SubscribeOnSendLogItemClick hooks OnSendLogItemClick to it).
    /// </summary>
    public abstract class SpecialSupportPopup<T> : PopupV3<T>
    {
        private readonly ILogSenderWithPopup _logSender;

        protected SpecialSupportPopup(AbstractNode node, ILogSenderWithPopup logSender)
            : base(node)
        {
            _logSender = logSender;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            SubscribeOnSendLogItemClick();
        }

        protected abstract void SubscribeOnSendLogItemClick();

        protected async void OnSendLogItemClick()
        {
            if (_logSender != null)
            {
                await _logSender.SendLogsAsync();
            }
        }
    }
}
