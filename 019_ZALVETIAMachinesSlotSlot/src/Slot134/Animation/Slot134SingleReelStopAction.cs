using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Actions.Stop;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.Animation
{
    /// <summary>
    /// One reel's stop (see its base) for machines whose anticipated icons stand for each other: the anticipation of an
    /// index plays on the row of whichever anticipated icon the reel holds, not only the index's own icon.
    /// </summary>
    public class Slot134SingleReelStopAction : SingleReelStopAction
    {
        public Slot134SingleReelStopAction(ReelEngine engine, int reelId, IList<int> iconsOnReel, int stopDelay, bool showAnticipation,
            IAnticipationConfig config, bool accelerateReel, IReelSoundModel sounds, IReelAnimationActivator anticipatorActivator)
            : base(engine, reelId, iconsOnReel, stopDelay, showAnticipation, config, accelerateReel, sounds, anticipatorActivator)
        {
        }

        protected override IEnumerable<AbstractIntervalAction> ShowAnticipator(int index)
        {
            var iconId = _iconsOnReel.FirstOrDefault(icon => _config.AnticipationIcons.Contains(icon), _config.AnticipationIcons[index]);
            return new List<AbstractIntervalAction>
            {
                new FuncIntervalAction(() =>
                {
                    if (_anticipatorActivator != null && _config.AnticipationReels[index].Contains(_reelId))
                        _anticipatorActivator.Start(_reelId, _iconsOnReel.IndexOf(iconId), iconId, index);
                }, true),
                new PlaySoundAction(_sounds.GetAnticipatorSound(_reelId, index))
            };
        }
    }
}
