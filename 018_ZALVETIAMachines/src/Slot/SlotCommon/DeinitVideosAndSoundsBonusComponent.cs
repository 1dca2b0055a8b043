/*
 * Turns icon videos and icon sounds off while a bonus plays and back on afterwards. Initialize
 * collects the video components and sound wrappers of icons 0 through _iconsCount, one list each.
 * Entering the bonus or bonus recovery deinitializes them. Leaving the bonus, or the
 * bonus-recovery-to-init transition, initializes them again. Handlers are attached in Subscribe
 * and detached in Deinitialize, which also walks the same collected instances each time.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Evtero.Components;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    internal class DeinitVideosAndSoundsBonusComponent : EnvironmentComponent
    {
        private List<GameComponent> _videos;
        private List<ISoundPlayerWrapper> _sounds;
        /// <summary>
        /// Inclusive upper bound: with 10, icons 0 to 10 are collected, eleven in all.
        /// </summary>
        private int _iconsCount;

        public DeinitVideosAndSoundsBonusComponent(int iconsCount)
        {
            _iconsCount = iconsCount;
            _videos = new List<GameComponent>();
            _sounds = new List<ISoundPlayerWrapper>();
        }

        public override void Initialize()
        {
            base.Initialize();
            InitVideosList();
            InitSoundsList();
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.Bonus.ParamedEntered += Bonus_ParamedEntered;
            GameStateMachine.Bonus.ParamedExited += Bonus_ParamedExited;
            GameStateMachine.BonusRecovery.Entered += BonusRecoveryEntered;

            GameStateMachine.BonusRecoveryToInit.Triggered += BonusRecoveryToInitTriggered;
        }

        public override void Deinitialize()
        {
            GameStateMachine.Bonus.ParamedEntered -= Bonus_ParamedEntered;
            GameStateMachine.Bonus.ParamedExited -= Bonus_ParamedExited;
            GameStateMachine.BonusRecovery.Entered -= BonusRecoveryEntered;
            GameStateMachine.BonusRecoveryToInit.Triggered -= BonusRecoveryToInitTriggered;
            base.Deinitialize();
        }

        private void BonusRecoveryToInitTriggered(Evtero.Events.Event obj)
        {
            InitVideos();
            InitSounds();
        }

        private void BonusRecoveryEntered()
        {
            DeinitVideos();
            DeinitSounds();
        }

        private void Bonus_ParamedExited(SpinResponse current, SpinResponse previous)
        {
            InitVideos();
            InitSounds();
        }

        private void Bonus_ParamedEntered(SpinResponse current, SpinResponse previous)
        {
            DeinitVideos();
            DeinitSounds();
        }

        /// <summary>
        /// Virtual so subclasses can choose which icons' videos get toggled.
        /// </summary>
        protected virtual void InitVideosList()
        {
            var iconModel = MachineEnvironment.IconModel;
            for (int i = 0; i < _iconsCount + 1; i++)
            {
                AddIcon(iconModel, i);
            }
        }

        protected virtual void InitSoundsList()
        {
            var im = MachineEnvironment.IconModel;
            for (int i = 0; i < _iconsCount + 1; i++)
            {
                // Icons without a sound are skipped, so the list holds only non-null wrappers.
                var sound = im.GetIconSound(i);
                if(sound != null)
                    _sounds.Add(sound);
            }
        }

        private void AddIcon(IIconModel iconModel, int iconIndex)
        {
            // Icons missing from the model add nothing.
            var icon = iconModel.Icon(iconIndex, true);
            if (icon == null)
                return;

            // Every GameComponent FindByType returns is toggled, not only the top-level icon
            // object.
            var videos = icon.FindByType<GameComponent>();
            _videos.AddRange(videos);
        }

        /// <summary>
        /// Initializes before activating and showing; DeinitVideos reverses this by hiding,
        /// deactivating, then deinitializing.
        /// </summary>
        private void InitVideos()
        {
            foreach (var video in _videos)
            {
                video.Initialize();
                video.Active = true;
                video.Visible = true;
            }
        }

        /// <summary>
        /// The sound wrapper's Root is what gets initialized and activated; DeinitSounds
        /// deactivates before deinitializing.
        /// </summary>
        private void InitSounds()
        {
            foreach (var video in _sounds)
            {
                video.Root.Initialize();
                video.Root.Active = true;
            }
        }

        private void DeinitVideos()
        {
            foreach (var video in _videos)
            {
                video.Visible = false;
                video.Active = false;
                video.Deinitialize();
            }
        }

        private void DeinitSounds()
        {
            foreach (var fsmScheme in _sounds)
            {
                fsmScheme.Root.Active = false;
                fsmScheme.Root.Deinitialize();
            }
        }
    }
}
