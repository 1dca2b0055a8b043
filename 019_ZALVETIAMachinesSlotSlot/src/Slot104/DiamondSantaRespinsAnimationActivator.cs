/*
 * Builds timed actions for the respin intro popup and its background music. The constructor finds
 * the "wild_respins" popup and two sound players in the scene, then adds a hidden fade layer just
 * under the popup. ShowRespinInfo keeps that fade visible only while the popup's "show" state
 * runs. The two sound methods swap the reel spin sound for the respin loop and later stop the
 * loop.
 */
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.ReelsSceneObjects;
using Evtero.Ext.Scene;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot104
{
    class DiamondSantaRespinsAnimationActivator
    {
        private readonly SceneObject _info;
        private readonly FadeSceneObject _fade;
        private readonly SoundPlayerSceneObject _respinsSound;
        private readonly SoundPlayerSceneObject _spinSound;

        public DiamondSantaRespinsAnimationActivator(SceneObject scene)
        {
            _info = scene.FindById<SceneObject>("wild_respins");

            _fade = new FadeSceneObject(_info.Game, 0.75f);
            // One draw order below the popup puts the fade over the rest of the scene but under
            // the info panel.
            _fade.DrawOrder = _info.DrawOrder - 1;
            _fade.Visible = false;

            // The fade is added as a sibling of the popup, so both share one parent and its draw
            // ordering.
            _info.Parent.AddChild(_fade);

            // The player is the first child of the found object. The `as` cast gives null if that
            // child is another type, and the `?.` calls below allow for that.
            _respinsSound = scene.FindById<SceneObject>("respin_bg_sound").Children[0] as SoundPlayerSceneObject;
            _spinSound = scene.FindById<SceneObject>("reels_spin_1").Children[0] as SoundPlayerSceneObject;
        }

        public AbstractIntervalAction ShowRespinInfo()
        {
            return new SequenceInterval(
                new FuncIntervalAction(() => _fade.Visible = true, true),
                _info.PostStateMachineEventAndWait("show"),
                new FuncIntervalAction(() => _fade.Visible = false, true));
        }

        public AbstractIntervalAction StartRespinBgSound()
        {
            return new FuncIntervalAction(() =>
            {
                _spinSound?.Parent.PostStateMachineEvent("stop_sound");
                _respinsSound?.Play();
            }, true);
        }

        public AbstractIntervalAction StopRespinBgSound(bool nextSpinWillBeFree)
        {
            return new FuncIntervalAction(() =>
            {
                _respinsSound?.Stop();
            }, true);
        }
    }
}
