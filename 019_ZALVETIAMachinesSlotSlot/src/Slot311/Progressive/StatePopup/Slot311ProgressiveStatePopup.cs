/*
 * A popup layout that shows one puzzle's state. SetPuzzle jumps straight to a puzzle and its held
 * pieces, UpdatePuzzleAsync animates only the pieces added since, and the bonus call plays the
 * puzzle's win. The popup remembers which puzzle it last showed and how many pieces, so an update
 * animates only the difference. A node the scene lacks is skipped instead of failing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources.Slot;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Progressive.StatePopup
{
    /// <summary>
    /// Slot311's puzzle popup (its scene and node ids invented): the puzzle's node "puzzle" goes to "puzzle_{point}", each piece
    /// held, "piece_{i}" from 0, to "show", and "progress_text" reads "pieces/size"; an update shows the pieces it adds one after
    /// another, a bonus plays the puzzle's "win"; "close_button" asks it closed.
    /// </summary>
    [SlotResource("slot/popups/puzzle/scene.object")]
    public class Slot311ProgressiveStatePopup : PopupV3Layout<Unit>
    {
        private ControlNode _puzzle;
        private BitmapTextNode _progressText;
        private ButtonNode _closeButton;
        /// <summary>
        /// Stays at -1 until SetPuzzle runs, so it differs from any point of 0 or more and the
        /// first update resets the puzzle.
        /// </summary>
        private int _point = -1;
        /// <summary>
        /// The count of pieces already shown; the update loop continues from it.
        /// </summary>
        private int _shown;

        public Slot311ProgressiveStatePopup(ContainerNode node) : base(node)
        {
        }

        public event Action CloseClicked;

        protected override void InitializeComponents()
        {
            _puzzle = _sceneObject.FindById<ControlNode>("puzzle");
            _progressText = _sceneObject.FindById<BitmapTextNode>("progress_text");
            _closeButton = _sceneObject.FindById<ButtonNode>("close_button");
            if (_closeButton != null)
                _closeButton.Clicked += () => CloseClicked?.Invoke();
            base.InitializeComponents();
        }

        public void SetPuzzle(Slot311ProgressiveStatePopupDto data)
        {
            _point = data.CurrentPoint;
            _puzzle?.PostStateMachineEvent($"puzzle_{_point}");
            for (_shown = 0; _shown < data.CurrentProgress; _shown++)
                Piece(_shown)?.PostStateMachineEvent("show");
            SetText(data);
        }

        public async Task UpdatePuzzleAsync(Slot311ProgressiveStatePopupDto data, CancellationToken token)
        {
            // A new puzzle is first reset with no pieces held, because CurrentProgress defaults to
            // 0, so all of its pieces then animate from the first. Example: point 0 is showing 4
            // pieces and the data is point 1 with 2; the popup resets to point 1, then pieces 0
            // and 1 animate.
            if (data.CurrentPoint != _point)
                SetPuzzle(new Slot311ProgressiveStatePopupDto { CurrentPoint = data.CurrentPoint, ProgressSize = data.ProgressSize });
            for (; _shown < data.CurrentProgress; _shown++)
            {
                var piece = Piece(_shown);
                // A piece node the scene lacks is counted as shown without waiting.
                if (piece != null)
                    await piece.PostStateMachineEventAsync("show", token);
            }
            SetText(data);
        }

        public Task UpdatePuzzleWithBonusAsync(CancellationToken token)
        {
            return _puzzle?.PostStateMachineEventAsync("win", token) ?? Task.CompletedTask;
        }

        private ControlNode Piece(int index) => _sceneObject.FindById<ControlNode>($"piece_{index}");

        private void SetText(Slot311ProgressiveStatePopupDto data)
        {
            if (_progressText != null)
                _progressText.TextRenderer.Text = $"{data.CurrentProgress}/{data.ProgressSize}";
        }
    }
}
