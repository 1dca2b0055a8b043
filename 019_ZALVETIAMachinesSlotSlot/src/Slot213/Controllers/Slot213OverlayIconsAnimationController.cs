using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot213;
using ZALVETIA.Machines.Slot.Slot.Slot199.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot213.Models;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Controllers
{
    /// <summary>
    /// The overlay rocks' animations: their landing (shown, with the stone's landing sound), their recovery as the game
    /// starts (shown in their state), their updates to a new state (with the stone's sound; a rock in the config's
    /// destroy state blows) and their blow. The sounds must be set before an action with rocks runs.
    /// </summary>
    internal class Slot213OverlayIconsAnimationController
    {
        private readonly Slot199IconsAnimationProvider _animationProvider;
        private readonly Slot213RegularConfig _regularConfig;

        public Slot213OverlayIconsAnimationController(Slot199IconsAnimationProvider animationProvider, Slot213RegularConfig regularConfig)
        {
            _animationProvider = animationProvider;
            _regularConfig = regularConfig;
        }

        public SoundPlayerNode StoneLandingSound { get; set; }

        public SoundPlayerNode StoneSound { get; set; }

        public AbstractIntervalAction GetLandingIconsAction(IList<OverlayIconModelWithState> icons)
        {
            return GetIconsAction(icons, StoneLandingSound, icon => new SequenceInterval(Show(icon), _animationProvider.GetLandingAction(icon.Icon)));
        }

        public AbstractIntervalAction GetRecoveryIconsAction(IList<OverlayIconModelWithState> icons)
        {
            return GetIconsAction(icons, null, icon => new SequenceInterval(Show(icon), _animationProvider.GetStateAction(icon.Icon, icon.State)));
        }

        public AbstractIntervalAction GetUpdateIconsAction(IList<OverlayIconModelWithState> icons)
        {
            return GetIconsAction(icons, StoneSound, icon => icon.State == _regularConfig.DestroyRockState
                ? _animationProvider.GetBlowAction(icon.Icon)
                : _animationProvider.GetStateAction(icon.Icon, icon.State));
        }

        public AbstractIntervalAction GetIconsToBlow(IList<OverlayIconModelWithState> icons)
        {
            return GetIconsAction(icons, StoneSound, icon => _animationProvider.GetBlowAction(icon.Icon));
        }

        /// <summary>The icons' animations together, the sound (where given) as they start; nothing where there is no icon.</summary>
        private static AbstractIntervalAction GetIconsAction(IList<OverlayIconModelWithState> icons, SoundPlayerNode sound,
            System.Func<OverlayIconModelWithState, AbstractIntervalAction> animation)
        {
            if (icons == null || icons.Count == 0)
            {
                return new EmptyIntervalAction();
            }
            var actions = icons.Select(animation).ToList();
            if (sound != null)
            {
                actions.Add(new FuncIntervalAction(() => sound.Play(), true));
            }
            return new ParallelInterval(actions);
        }

        private static AbstractIntervalAction Show(OverlayIconModelWithState icon)
        {
            return new FuncIntervalAction(() => icon.Icon.Visible = true, true);
        }
    }
}
