using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;
using Slots.Common.Helpers;
using Slots.Common.Scene.Resources.Slot;

namespace ZALVETIA.Common.UI.UserInterface.Popups.Jackpot
{
    /// <summary>
    /// A won jackpot's popup: its scene by the jackpot's popup type (mini, major...), its win text, its close button,
    /// and its show, idle and hide states. The scene's path and node names are invented (no file names them).
    /// </summary>
    [DynamicSlotResource("slot/popups/jackpot_{0}/scene.object")]
    public class JackpotPopup : PopupV3Layout<Evtero.Unit>
    {
        private const string WinTextId = "win_text";
        private const string CloseButtonId = "close_button";

        private readonly ContainerNode _node;
        private ButtonNode _closeButton;

        public JackpotPopup(ContainerNode node) : base(node)
        {
            _node = node;
        }

        /// <summary>The jackpot's win (none where the scene has no win text).</summary>
        protected TextRendererNode JackpotWinTextField { get; private set; }

        /// <summary>The close button is pressed (never where the scene has none).</summary>
        public event Action CloseButtonPressed
        {
            add { if (_closeButton != null) _closeButton.Clicked += value; }
            remove { if (_closeButton != null) _closeButton.Clicked -= value; }
        }

        protected override void InitializeComponents()
        {
            JackpotWinTextField = _sceneObject.FindById<TextRendererNode>(WinTextId);
            _closeButton = _sceneObject.FindById<ButtonNode>(CloseButtonId);
        }

        public void SetWin(long winAmount)
        {
            if (JackpotWinTextField != null)
                JackpotWinTextField.TextRenderer.Text = winAmount.ToCommaSeparatedString();
        }

        public Task ShowAsync(CancellationToken token) => _node.PostStateMachineEventAsync("show", token).WithCancellation(token);

        public Task IdleAsync(CancellationToken token) => _node.PostStateMachineEventAsync("idle", token).WithCancellation(token);

        public Task HideAsync(CancellationToken token) => _node.PostStateMachineEventAsync("hide", token).WithCancellation(token);
    }
}
