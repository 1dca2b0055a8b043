namespace Minigames.Common
{
    using System;
    using System.Threading.Tasks;
    using ZALVETIA.Machines.Slot.Wheel.SectorContent;
    using Evtero.Ext;
    using Evtero.Scene.V3;

    /// <summary>
    /// A wheel sector's content shown in its node: the content type as the node's state (the template's {0}), the
    /// amount as its text in the game's format; a win plays the node's "win" state, a jackpot win state its
    /// "jackpot_{state}" state. A sector with no node keeps its content only.
    /// </summary>
    public class SectorContentFacade : IWheelSectorContent
    {
        private readonly IWheelSectorContent _content;
        private readonly AbstractTextRendererNode _sectorTextObject;
        private readonly Func<long, string> _format;
        private readonly string _contentTypeStateTemplate;

        public SectorContentFacade(IWheelSectorContent content, ControlNode sectorObject, AbstractTextRendererNode sectorTextObject,
            Func<long, string> format, string contentTypeStateTemplate = "sector_{0}")
        {
            _content = content;
            SectorObject = sectorObject;
            _sectorTextObject = sectorTextObject;
            _format = format;
            _contentTypeStateTemplate = contentTypeStateTemplate;
            ShowContentType();
            ShowWinAmount();
        }

        public int ContentType
        {
            get => _content.ContentType;
            set
            {
                _content.ContentType = value;
                ShowContentType();
            }
        }

        public long WinAmount
        {
            get => _content.WinAmount;
            set
            {
                _content.WinAmount = value;
                ShowWinAmount();
            }
        }

        protected ControlNode SectorObject { get; }

        public Task TriggerWinAsync()
        {
            return SectorObject != null ? SectorObject.PostStateMachineEventAsync("win") : Task.CompletedTask;
        }

        public Task SetJackpotWinStateAsync(int state)
        {
            return SectorObject != null ? SectorObject.PostStateMachineEventAsync($"jackpot_{state}") : Task.CompletedTask;
        }

        private void ShowContentType()
        {
            SectorObject?.PostStateMachineEvent(string.Format(_contentTypeStateTemplate, _content.ContentType));
        }

        private void ShowWinAmount()
        {
            if (_sectorTextObject != null)
            {
                _sectorTextObject.TextRenderer.Text = _format(_content.WinAmount);
            }
        }
    }
}
