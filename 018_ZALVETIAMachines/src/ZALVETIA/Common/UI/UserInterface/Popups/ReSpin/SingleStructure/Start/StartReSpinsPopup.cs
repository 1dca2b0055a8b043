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

namespace ZALVETIA.Common.UI.UserInterface.Popups.ReSpin.SingleStructure.Start
{
    /// <summary>
    /// The re-spins' start popup of the single structure (one scene a machine's mode names): its re-spins text, its
    /// start button, and its show, idle and hide states; its scene by its id, where a machine's own form names none.
    /// </summary>
    [DynamicSlotResource("slot/popups/{0}/scene.object")]
    public class StartReSpinsPopup : PopupV3Layout<Evtero.Unit>
    {
        private const string ReSpinsTextId = "respin_text";
        private const string StartButtonId = "start_button";

        private readonly ContainerNode _node;
        private TextBlockRendererNode _reSpinsText;
        private ButtonNode _startButton;

        public StartReSpinsPopup(ContainerNode node) : base(node)
        {
            _node = node;
        }

        /// <summary>The start button is pressed (never where the scene has none).</summary>
        public event Action StartButtonPressed
        {
            add { if (_startButton != null) _startButton.Clicked += value; }
            remove { if (_startButton != null) _startButton.Clicked -= value; }
        }

        protected override void InitializeComponents()
        {
            _reSpinsText = _sceneObject.FindById<TextBlockRendererNode>(ReSpinsTextId);
            _startButton = _sceneObject.FindById<ButtonNode>(StartButtonId);
        }

        public void SetReSpins(int reSpins)
        {
            if (_reSpinsText != null)
                _reSpinsText.TextRenderer.Text = reSpins.ToString();
        }

        public Task ShowAsync(CancellationToken token) => _node.PostStateMachineEventAsync("show", token).WithCancellation(token);

        public Task IdleAsync(CancellationToken token) => _node.PostStateMachineEventAsync("idle", token).WithCancellation(token);

        public Task HideAsync(CancellationToken token) => _node.PostStateMachineEventAsync("hide", token).WithCancellation(token);
    }
}
