using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;
using Slots.Common.Helpers;
using Slots.Common.Scene.Resources.Slot;

namespace ZALVETIA.Common.UI.UserInterface.Popups.ReSpin.SingleStructure.End
{
    /// <summary>
    /// The re-spins' end popup of the single structure, as its start popup is made: its scene by its id, the
    /// re-spins' win and count texts (`win_text`, `respin_text`, invented as the free spins' and the start's), its
    /// button (`start_button`, as the start's), and its show, idle and hide states.
    /// </summary>
    [DynamicSlotResource("slot/popups/{0}/scene.object")]
    public class EndReSpinsPopup : PopupV3Layout<Evtero.Unit>
    {
        private const string WinTextId = "win_text";
        private const string ReSpinsTextId = "respin_text";
        private const string ButtonId = "start_button";

        private readonly ContainerNode _node;
        private TextBlockRendererNode _winText;
        private TextBlockRendererNode _reSpinsText;
        private ButtonNode _button;

        public EndReSpinsPopup(ContainerNode node) : base(node)
        {
            _node = node;
        }

        /// <summary>The button is pressed (never where the scene has none).</summary>
        public event Action ButtonPressed
        {
            add { if (_button != null) _button.Clicked += value; }
            remove { if (_button != null) _button.Clicked -= value; }
        }

        protected override void InitializeComponents()
        {
            _winText = _sceneObject.FindById<TextBlockRendererNode>(WinTextId);
            _reSpinsText = _sceneObject.FindById<TextBlockRendererNode>(ReSpinsTextId);
            _button = _sceneObject.FindById<ButtonNode>(ButtonId);
        }

        public void SetData(double winAmount, int totalReSpins)
        {
            if (_winText != null)
                _winText.TextRenderer.Text = ((long)winAmount).ToCommaSeparatedString();
            if (_reSpinsText != null)
                _reSpinsText.TextRenderer.Text = totalReSpins.ToString();
        }

        public Task ShowAsync(CancellationToken token) => _node.PostStateMachineEventAsync("show", token).WithCancellation(token);

        public Task IdleAsync(CancellationToken token) => _node.PostStateMachineEventAsync("idle", token).WithCancellation(token);

        public Task HideAsync(CancellationToken token) => _node.PostStateMachineEventAsync("hide", token).WithCancellation(token);
    }
}
