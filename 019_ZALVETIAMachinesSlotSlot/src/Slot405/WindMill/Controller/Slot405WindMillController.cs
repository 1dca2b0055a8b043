/*
 * Keeps the Slot369 windmill controller behaviour and overrides only how windmill controls appear
 * at a position. The controls are fetched or placed first, then the windmill icons at that same
 * position are hidden, and only then are the controls shown. As a result the icons disappear only
 * once controls exist to replace them.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Slot.Slot.Slot369.FreeSpins.Character;
using ZALVETIA.Machines.Slot.Slot.Slot369.FreeSpins.Frames.Processor;
using ZALVETIA.Machines.Slot.Slot.Slot369.FreeSpins.Frames.Ui;
using ZALVETIA.Machines.Slot.Slot.Slot369.FreeSpins.Icons;
using ZALVETIA.Machines.Slot.Slot.Slot369.FreeSpins.WindMill.Controller;
using ZALVETIA.Machines.Slot.Slot.Slot369.FreeSpins.WindMill.Data;
using ZALVETIA.Machines.Slot.Slot.Slot369.FreeSpins.WindMill.Icon;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot405.WindMill.Controller
{
    public class Slot405WindMillController : Slot369WindMillController
    {
        public Slot405WindMillController(IReelEngine reelEngine, Slot369WindMillIconProcessor controlProcessor, 
            Slot369FrameItemProcessor frameProcessor, Slot369WindMillHolder windMillHolder, 
            Slot369WindMillTriggerStateProvider dataProvider, Slot369WindMillMoveTargetProvider iconProcessor, 
            IFramePulse pulse, Slot369HideIconsController hideIconsController, Slot369CharcaterController charcaterController) 
            : base(reelEngine, controlProcessor, frameProcessor, windMillHolder, dataProvider, iconProcessor, pulse,
                hideIconsController,
                charcaterController)
        {
        }

        /// <summary>
        /// Both awaits take the same token. If fetching or placing the controls throws, the icons
        /// are not hidden and nothing is shown. Hiding is synchronous, so it completes before the
        /// show animation starts.
        /// </summary>
        protected override async Task ShowWindMillControlsAsync(string position, CancellationToken token)
        {
            var control = await _controlProcessor.GetOrPlaceControlsAsync(position, token);
            _hideIconsController.HideWindMillIcons(position);
            await control.Show(token);
        }
    }
}
