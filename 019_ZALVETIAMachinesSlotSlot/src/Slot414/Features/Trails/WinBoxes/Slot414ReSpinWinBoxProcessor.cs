/*
 * Manages the two re-spin win boxes: showing them for a re-spin mode, adding left and right prize
 * totals into their labels, and hiding and resetting them. ShowWinBoxAsync positions the shared
 * parent node, then runs the show routine for the mode from a table built by the constructor.
 * AddAmountsAsync adds to the running totals, refreshes both labels, plays a sound and waits
 * briefly, and GetTotalWin reads the sum. The totals carry over between calls and return to zero
 * only after Hide.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ReelsEngine.V2ToV3Migration;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Helpers;
using Slots.Common.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Features.Trails.WinBoxes
{
    public class Slot414ReSpinWinBoxProcessor : ISlot414ReSpinWinBoxProcessor
    {
        private const string WinBoxesParentId = "winboxes";
        private const string LeftWinBoxId = "winbox_left";
        private const string TxtLeftId = "txt_winbox_left";
        private const string TxtRightId = "txt_winbox_right";
        private const string RightWinBoxId = "winbox_right";
        private const string ShowId = "intro";
        private const string AddAmountSoundId = "winbox";

        private readonly Lazy<ControlNode> _winBoxes;
        private readonly Lazy<ControlNode> _leftWinBox;
        private readonly Lazy<TextRendererNode> _txtWinBoxLeft;
        private readonly Lazy<TextRendererNode> _txtWinBoxRight;
        private readonly Lazy<ControlNode> _rightWinBox;
        private readonly IFramePulse _framePulse;

        /// <summary>
        /// These are running sums added by AddAmountsAsync and zeroed only by Hide.
        /// </summary>
        private long _totalLeftValue;
        private long _totalRightValue;

        /// <summary>
        /// The table is built once in the constructor, and any mode without an entry shows no box.
        /// </summary>
        private Dictionary<Slot367RespinMode, Func<CancellationToken, Task>> _tasksByRespinMode;
        private readonly Lazy<SoundPlayerNode> _addAmountSound;

        public Slot414ReSpinWinBoxProcessor(
            ISlotSceneProvider slotScene,
            IFramePulse framePulse)
        {
            _framePulse = framePulse;
            _winBoxes = new Lazy<ControlNode>(() => slotScene.SlotScene.FindById<ControlNode>(WinBoxesParentId));
            _leftWinBox = new Lazy<ControlNode>(() => slotScene.SlotScene.FindById<ControlNode>(LeftWinBoxId));
            _txtWinBoxLeft = new Lazy<TextRendererNode>(() => slotScene.SlotScene.FindById<TextRendererNode>(TxtLeftId));
            _rightWinBox = new Lazy<ControlNode>(() => slotScene.SlotScene.FindById<ControlNode>(RightWinBoxId));
            _txtWinBoxRight = new Lazy<TextRendererNode>(() => slotScene.SlotScene.FindById<TextRendererNode>(TxtRightId));
            // The sound node is found in the sound scene, not the slot scene.
            _addAmountSound = new Lazy<SoundPlayerNode>(() => slotScene.SoundScene.FindById<ControlNode>(AddAmountSoundId).ExtractSound());
            InitializeTasks();
        }

        public Task ShowWinBoxAsync(bool isFreeSpin, Slot367RespinMode reSpinMode, CancellationToken token)
        {
            // The position event is sent before the mode lookup, so it is posted even for a mode
            // that shows no box.
            _winBoxes.Value.PostStateMachineEvent(isFreeSpin ? "pos_1" : "pos_2");

            // Any mode other than BothLions, RightLion and LeftLion returns an already completed
            // task.
            if (_tasksByRespinMode.ContainsKey(reSpinMode))
            {
                return _tasksByRespinMode[reSpinMode](token);
            }

            return Task.CompletedTask;
        }

        public void Hide()
        {
            _winBoxes.Value.PostStateMachineEvent("hide");
            _leftWinBox.Value.PostStateMachineEvent("hide");
            _rightWinBox.Value.PostStateMachineEvent("hide");
            _totalLeftValue = 0;
            _totalRightValue = 0;
            // Hide blanks only the left label; the right label is blanked when ShowRightAsync next
            // runs.
            _txtWinBoxLeft.Value.TextRenderer.Text = string.Empty;
        }

        public Task AddAmountsAsync(CancellationToken token, long leftAmount = 0, long rightAmount = 0)
        {
            // Both sides are updated on every call, so a zero amount still rewrites its label and
            // the sound always plays; for example, AddAmountsAsync(token, 250) after a left total
            // of 100 shows the formatted 350 and leaves the right total unchanged.
            AddLeftAmount(leftAmount);
            AddRightAmount(rightAmount);
            Shared.Utils.PlaySound(_addAmountSound.Value);
            
            // The returned task completes after a GameTimer wait of 100 driven by the frame pulse,
            // tied to the same token.
            return GameTimer.Wait(100, _framePulse, token).WithCancellation(token);
        }

        public long GetTotalWin()
        {
            // This is the sum of both sides since the last Hide.
            return _totalLeftValue + _totalRightValue;
        }

        private void AddLeftAmount(long value)
        {
            _totalLeftValue += value;
            // The label shows the accumulated total, not the amount just added.
            _txtWinBoxLeft.Value.TextRenderer.Text = FormatPrize(_totalLeftValue);
        }

        private void InitializeTasks()
        {
            _tasksByRespinMode = new Dictionary<Slot367RespinMode, Func<CancellationToken, Task>>
            {
                { Slot367RespinMode.BothLions, ShowBoth },
                { Slot367RespinMode.RightLion, ShowRightAsync },
                { Slot367RespinMode.LeftLion, ShowLeftAsync },
            };
        }

        private void AddRightAmount(long value)
        {
            _totalRightValue += value;
            _txtWinBoxRight.Value.TextRenderer.Text = FormatPrize(_totalRightValue);
        }

        private string FormatPrize(long value)
        {
            return value.ToShortenedString();
        }

        private Task ShowBoth(CancellationToken token)
        {
            // Both intros start together, and the task completes when both have finished.
            return Task.WhenAll(ShowRightAsync(token), ShowLeftAsync(token));
        }

        private Task ShowRightAsync(CancellationToken token)
        {
            // The label is blanked before the intro so an earlier total is not shown while the box
            // appears.
            _txtWinBoxRight.Value.TextRenderer.Text = string.Empty;
            return _rightWinBox.Value.PostStateMachineEventAsync(ShowId, token).WithCancellation(token);
        }

        private Task ShowLeftAsync(CancellationToken token)
        {
            _txtWinBoxLeft.Value.TextRenderer.Text = string.Empty;
            return _leftWinBox.Value.PostStateMachineEventAsync(ShowId, token).WithCancellation(token);
        }
    }
}
