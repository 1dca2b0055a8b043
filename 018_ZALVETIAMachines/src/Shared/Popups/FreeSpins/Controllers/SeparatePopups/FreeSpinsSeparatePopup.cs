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

namespace ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.SeparatePopups
{
    /// <summary>
    /// A free spins popup of the separate popups' structure (start, re-trigger, end with a win, end with none): its
    /// scene by its id, its free spins and win texts, its button, and its show, idle and hide states.
    /// </summary>
    [DynamicSlotResource("slot/popups/{0}/scene.object")]
    public class FreeSpinsSeparatePopup : PopupV3Layout<Evtero.Unit>
    {
        private const string FreeSpinsTextId = "freespins_text";
        private const string WinTextId = "win_text";
        private const string ButtonId = "start_button";

        private readonly ContainerNode _node;
        private TextBlockRendererNode _freeSpinsText;
        private TextBlockRendererNode _winText;
        private ButtonNode _button;

        public FreeSpinsSeparatePopup(ContainerNode node) : base(node)
        {
            _node = node;
        }

        /// <summary>The popup's button is pressed (none where its scene has no button).</summary>
        public event Action ButtonPressed
        {
            add { if (_button != null) _button.Clicked += value; }
            remove { if (_button != null) _button.Clicked -= value; }
        }

        public bool HasButton => _button != null;

        protected override void InitializeComponents()
        {
            _freeSpinsText = _sceneObject.FindById<TextBlockRendererNode>(FreeSpinsTextId);
            _winText = _sceneObject.FindById<TextBlockRendererNode>(WinTextId);
            _button = _sceneObject.FindById<ButtonNode>(ButtonId);
        }

        public void SetData(int freeSpinsCount, long winAmount)
        {
            if (_freeSpinsText != null)
                _freeSpinsText.TextRenderer.Text = freeSpinsCount.ToString();
            if (_winText != null)
                _winText.TextRenderer.Text = winAmount.ToCommaSeparatedString();
        }

        public Task ShowAsync(CancellationToken token) => _node.PostStateMachineEventAsync("show", token).WithCancellation(token);

        public Task IdleAsync(CancellationToken token) => _node.PostStateMachineEventAsync("idle", token).WithCancellation(token);

        public Task HideAsync(CancellationToken token) => _node.PostStateMachineEventAsync("hide", token).WithCancellation(token);
    }
}
