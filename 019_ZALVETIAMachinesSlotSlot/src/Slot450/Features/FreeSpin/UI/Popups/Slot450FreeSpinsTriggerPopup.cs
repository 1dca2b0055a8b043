/*
 * A popup whose scene is loaded by the id it is given. Once InitializeComponents has found its
 * frames text and start button by their ids, callers set the frames count and listen for the
 * button. They then step the popup through show, idle and hide by posting those events to its
 * node's state machine.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Structures.SeparatePopups.Base;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Helpers;
using Slots.Common.Scene.Resources.Slot;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.UI.Popups
{
    /// <summary>
    /// The free spins' trigger popup: its scene by its id, the frames carried into the free spins, its start
    /// button, and its show, idle and hide states.
    /// </summary>
    [DynamicSlotResource("slot/popups/{0}/scene.object")]
    public class Slot450FreeSpinsTriggerPopup : PopupV3Layout<Evtero.Unit>, ISeparatePopupsFreeSpinsTriggerPopup
    {
        private const string FramesTextId = "frames_text";
        private const string StartButtonId = "start_button";

        private readonly ContainerNode _node;
        private TextBlockRendererNode _framesText;
        private ButtonNode _startButton;

        public Slot450FreeSpinsTriggerPopup(ContainerNode node) : base(node)
        {
            _node = node;
        }

        /// <summary>The start button is pressed (never, where the scene has none).</summary>
        public event Action StartButtonPressed
        {
            // Handlers added while _startButton is still null are dropped without any error; that
            // is before InitializeComponents runs, or on a scene with no start_button, so
            // subscribe only after initialization.
            add { if (_startButton != null) _startButton.Clicked += value; }
            remove { if (_startButton != null) _startButton.Clicked -= value; }
        }

        protected override void InitializeComponents()
        {
            _framesText = _sceneObject.FindById<TextBlockRendererNode>(FramesTextId);
            _startButton = _sceneObject.FindById<ButtonNode>(StartButtonId);
        }

        public void SetFramesCount(int framesCount)
        {
            // Writes the count as plain digits, e.g. 8 shows "8"; without a frames text node the
            // call does nothing.
            if (_framesText != null)
                _framesText.TextRenderer.Text = framesCount.ToString();
        }

        /// <summary>
        /// Each state call posts its event with the token and wraps the returned task with the same
        /// token.
        /// </summary>
        public Task ShowAsync(CancellationToken token) => _node.PostStateMachineEventAsync("show", token).WithCancellation(token);

        public Task IdleAsync(CancellationToken token) => _node.PostStateMachineEventAsync("idle", token).WithCancellation(token);

        public Task HideAsync(CancellationToken token) => _node.PostStateMachineEventAsync("hide", token).WithCancellation(token);
    }
}
