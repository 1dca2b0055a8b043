/*
 * Builds the animation that sends every scatter icon on the reels to the bowls. For each scatter
 * it reads that reel's icon count from the current spin response, converts the reel and line into
 * a flat view position, and asks the animation controller for the matching fly animation. The
 * trail sound runs beside all flights, and the bowls' hit action follows once the last flight
 * ends.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.BowlProgression;
using ZALVETIA.Machines.Slot.Slot.Slot409.ScatLogic;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Sounds;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Scat
{
    public class Slot424ScatController
    {
        private readonly Slot424ScatAnimationController _animationController;
        private readonly ISlotIconsDataProvider _iconsDataProvider;
        private readonly IResponseProvider<Slot424MaasSpinModel> _responseProvider;
        private readonly BowlsController _bowlsController;
        private readonly Slot424SoundController _soundController;

        public Slot424ScatController(Slot424ScatAnimationController animationController, ISlotIconsDataProvider iconsDataProvider,
            IResponseProvider<Slot424MaasSpinModel> responseProvider, BowlsController bowlsController,
            Slot424SoundController soundController)
        {
            _animationController = animationController;
            _iconsDataProvider = iconsDataProvider;
            _responseProvider = responseProvider;
            _bowlsController = bowlsController;
            _soundController = soundController;
        }

        public AbstractIntervalAction GetFlyAction()
        {
            IList<IconIndex> scatIcons = _iconsDataProvider.GetIcons();
            if (scatIcons.IsNullOrEmpty())
            {
                // With no scatters the method returns a zero-length action, so callers can
                // sequence the result unconditionally.
                return new EmptyIntervalAction(0);
            }

            var flySequenceActions = new List<AbstractIntervalAction>();
            foreach (var scat in scatIcons)
            {
                // The reel's icon count selects which holder's item set is used, because the
                // animation controller keys its items by reel height.
                var iconsOnReel = _responseProvider.Current.WaysCountInfoModel.IconsCountByReelPosition[scat.Reel];
                var viewReelPosition = _responseProvider.Current.ViewReels.GetPosition(scat.Reel, scat.Line);
                flySequenceActions.Add(_animationController.GetFlyAnimation(iconsOnReel, viewReelPosition));
            }

            // The sound fires once at the start, while the series waits for every flight to finish
            // before the hit.
            return new ParallelInterval(new FuncIntervalAction(_soundController.PlayTrailSound),
                new SeriesAction(new ParallelInterval(flySequenceActions), _bowlsController.GetHitAction()));
        }
    }
}
