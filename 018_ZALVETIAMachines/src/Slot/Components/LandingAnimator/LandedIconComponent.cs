using System.Collections.Generic;
using System.Linq;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Components.LandingAnimator
{
    /// <summary>
    /// Makes the named animations of chosen icons playable on the reels: on each of those icons of the slot's icon
    /// models (every engine's and the environment's), the parts of an animation ("anim", the landing the animators play, "anticipation"...)
    /// are gathered into one action under its name, as the reels start an icon's animation by name. An icon that
    /// already holds an action of that name (its icon model gathered it) keeps it.
    /// </summary>
    public class LandedIconComponent : SlotComponent
    {
        private readonly List<int> _iconIds;
        private readonly string[] _animationNames;

        public LandedIconComponent(IEnumerable<int> iconIds, string landingAnimationName, params string[] animationNames)
            : this(iconIds, new[] { landingAnimationName }.Concat(animationNames ?? new string[0]).ToArray())
        {
        }

        public LandedIconComponent(IEnumerable<int> iconIds, string[] animationNames)
        {
            _iconIds = iconIds.Distinct().ToList();
            _animationNames = animationNames.Distinct().ToArray();
        }

        public override void Initialize()
        {
            base.Initialize();
            // The engines' models and the environment's (a multi-engine machine's components read either: 222's swap the latter).
            var iconModels = ((IEnumerable<IIconModel>)(MachineEnvironment as MultiEngineMachineEnvironment)?.MultiIconModels
                ?? new IIconModel[0]).Append(MachineEnvironment.IconModel);
            foreach (var icon in iconModels.Where(model => model != null)
                         .SelectMany(model => _iconIds.Select(iconId => model.Icon(iconId, true, 0)))
                         .Where(icon => icon != null).Distinct())
            {
                foreach (var name in _animationNames.Where(name => !icon.GetActions().ContainsKey(name)))
                {
                    icon.AddAction(name, icon.CollectParallelAction(name));
                }
            }
        }
    }
}
