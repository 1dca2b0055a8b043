using System.Collections.Generic;
using System.Linq;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot74
{
    /// <summary>
    /// The princess of machine 74: a reel that stops all wild is covered by the big princess, whose animation the
    /// action plan plays before the wins; a spin that the server grants as a respin plays the respin sound instead of
    /// the spin's start sound, until the wins of a spin that is no respin are shown.
    /// </summary>
    public class Slot74PrincessComponent : EnvironmentComponent
    {
        private const string PrincessId = "princess";
        private const string PrincessAnimation = "anim";
        private const string ReSpinSoundId = "respin_sound";

        private ResponseWrapper _responseWrapper;
        private List<IconDescr> _wildIcons;
        private ControlNode _princess;
        private ISoundPlayerWrapper _reSpinSound;

        /// <summary>Whether the server's last answer leaves respins to play (the next spin is one).</summary>
        public bool IsReSpin => _responseWrapper.GetRespinCount() > 0;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _responseWrapper = context.ResponseWrapper;
            _wildIcons = context.SlotParams.WildIcons;
            _princess = context.Scene.FindById<ControlNode>(PrincessId);
            _reSpinSound = Utils.GetSound(context.SoundsScene.FindById<AbstractNode>(ReSpinSoundId)).ToSoundWrapper();
        }

        public void PlayReSpinSound()
        {
            _reSpinSound.Play();
        }

        public void StopReSpinSound()
        {
            _reSpinSound.Stop();
        }

        /// <summary>Whether a reel (viewReels[reel]) stops with wilds in all its cells.</summary>
        public bool IsBigPrincessIconNeed(List<List<int>> viewReels)
        {
            return FullWildReel(viewReels) >= 0;
        }

        /// <summary>The princess moved over the first reel that stops all wild and her animation played.</summary>
        public void RunPrincessAnimation(List<List<int>> viewReels)
        {
            var reel = FullWildReel(viewReels);
            var symbolSize = MachineEnvironment.ReelConfig.SymbolSize;
            _princess.TransformModel.Position = new Evtero.Vector2D(reel * symbolSize.X, _princess.TransformModel.Position.Y);
            _princess.StateMachine.SendEvent(new ParamEvent<string>(PrincessAnimation));
        }

        /// <summary>How long the princess's animation runs (in milliseconds).</summary>
        public float PrincessAnimationDuration()
        {
            return _princess.FindStateDuration(PrincessAnimation);
        }

        private int FullWildReel(List<List<int>> viewReels)
        {
            return viewReels.FindIndex(reel => reel.Count > 0 && reel.All(icon => _wildIcons.Any(wild => wild.IconIndex == icon)));
        }
    }
}
