/*
 * Provides the footer's button sounds and a footer variant. FooterSoundModel looks up seven sound
 * nodes by id in a scene and restarts the matching one on each call. A member whose wrapper is
 * null is skipped. FooterWithoutLinesNoStateMachineComponent replaces the footer FooterComponent
 * would build with a FooterWithoutLines, created through the post-construction factory.
 */
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common.Machines;
using ReelsEngine.V2ToV3Migration;

using Evtero.Components;
using Evtero;
using Evtero.Content;
using Evtero.Events;

namespace ZALVETIA.Machines.Slot.Footer
{
    public class FooterSoundModel
    {
        private readonly ReelsEngine.V2ToV3Migration.ISoundPlayerWrapper _increase;
        private readonly ReelsEngine.V2ToV3Migration.ISoundPlayerWrapper _decrease;
        private readonly ReelsEngine.V2ToV3Migration.ISoundPlayerWrapper _spin;
        private readonly ReelsEngine.V2ToV3Migration.ISoundPlayerWrapper _stop;
        private readonly ReelsEngine.V2ToV3Migration.ISoundPlayerWrapper _paytable;
        private readonly ReelsEngine.V2ToV3Migration.ISoundPlayerWrapper _startFreeSpins;
        private readonly ReelsEngine.V2ToV3Migration.ISoundPlayerWrapper _autoSpinsMenu;

        /// <summary>
        /// Private, so instances come only from Create.
        /// </summary>
        private FooterSoundModel(ReelsEngine.V2ToV3Migration.ISoundPlayerWrapper increase,
            ReelsEngine.V2ToV3Migration.ISoundPlayerWrapper decrease,
            ReelsEngine.V2ToV3Migration.ISoundPlayerWrapper spin,
            ReelsEngine.V2ToV3Migration.ISoundPlayerWrapper stop,
            ReelsEngine.V2ToV3Migration.ISoundPlayerWrapper paytable,
            ReelsEngine.V2ToV3Migration.ISoundPlayerWrapper startFreeSpins,
            ReelsEngine.V2ToV3Migration.ISoundPlayerWrapper autoSpinsMenu)
        {
            _increase = increase;
            _decrease = decrease;
            _spin = spin;
            _stop = stop;
            _paytable = paytable;
            _startFreeSpins = startFreeSpins;
            _autoSpinsMenu = autoSpinsMenu;
        }

        /// <summary>
        /// Each wrapper comes from a node found by id in the given scene. Which ids exist depends
        /// on that scene, and the play methods check every wrapper for null before use.
        /// </summary>
        public static FooterSoundModel Create(GameComponent scene)
        {
            var increaseSound = ZALVETIA.Machines.Shared.Utils.GetSoundWrapper(scene.FindById<GameComponent>("increase"));
            var decreaseSound = ZALVETIA.Machines.Shared.Utils.GetSoundWrapper(scene.FindById<GameComponent>("decrease"));
            var stopSound = ZALVETIA.Machines.Shared.Utils.GetSoundWrapper(scene.FindById<GameComponent>("stop_click"));
            var spinSound = ZALVETIA.Machines.Shared.Utils.GetSoundWrapper(scene.FindById<GameComponent>("spin_click"));
            var paytableSound = ZALVETIA.Machines.Shared.Utils.GetSoundWrapper(scene.FindById<GameComponent>("paytable_back_to_game"));
            var startFreeSpinsSound = ZALVETIA.Machines.Shared.Utils.GetSoundWrapper(scene.FindById<GameComponent>("free_spins_close"));
            var autoSpinsMenu = ZALVETIA.Machines.Shared.Utils.GetSoundWrapper(scene.FindById<GameComponent>("auto_spins_menu"));

            // Arguments follow the constructor's order, with spin before stop, which differs from
            // the lookup order above.
            return new FooterSoundModel(increaseSound, decreaseSound, spinSound, stopSound, paytableSound,
                startFreeSpinsSound, autoSpinsMenu);
        }

        /// <summary>
        /// Stopping before playing restarts the sound on each press. The same pattern is used by
        /// every play method below, and a null wrapper is simply skipped.
        /// </summary>
        public void Increase()
        {
            if (_increase != null)
            {
                _increase.Stop();
                _increase.Play();
            }
        }

        public void Decrease()
        {
            if (_decrease != null)
            {
                _decrease.Stop();
                _decrease.Play();
            }
        }

        public void AutoSpinsMenu()
        {
            if (_autoSpinsMenu != null)
            {
                _autoSpinsMenu.Stop();
                _autoSpinsMenu.Play();
            }
        }

        public void Spin()
        {
            if (_spin != null)
            {
                _spin.Stop();
                _spin.Play();
            }
        }

        public void Stop()
        {
            if (_stop != null)
            {
                _stop.Stop();
                _stop.Play();
            }
        }

        public void Paytable()
        {
            if (_paytable != null)
            {
                _paytable.Stop();
                _paytable.Play();
            }
        }

        public void StartFreeSpins()
        {
            if (_startFreeSpins != null)
            {
                _startFreeSpins.Stop();
                _startFreeSpins.Play();
            }
        }
    }

    public class FooterWithoutLinesNoStateMachineComponent : FooterComponent
    {
        /// <summary>
        /// Builds FooterWithoutLines with the response's auto-spin flag and the event aggregator.
        /// PostConstructionFactory creates it together with the footer scene, instead of a direct
        /// new.
        /// </summary>
        protected override SpinStopFooter CreateFooter(LoadContext context, Slots.Common.SlotUi.Footer.ISlotFooter footerScene)
        {
            return Factory.PostConstructionFactory.Create(() => new SlotCommon.FooterWithoutLines(context.ResponseWrapper.AutoSpinEnabled, context.EventAggregator), footerScene);
        }
    }
}
