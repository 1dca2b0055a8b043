/*
 * Builds the custom anticipation sound table and installs it for both regular and free spins,
 * wrapping each existing sound model in the anticipators sound model. Anticipation sounds are
 * looked up in the sounds scene, one per column of the first engine.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot122
{
    internal class Slot122CustomAnticipatorsReelSoundModelComponent : EnvironmentComponent
    {
        public override void ProcessEnvironment()
        {
            MultiEngineMachineEnvironment gameEnv = MachineEnvironment as MultiEngineMachineEnvironment;

            var anticipators = new Dictionary<int, Dictionary<int, ISoundPlayerWrapper>>();

            var scene = gameEnv.SoundsScene;
            // The progressive stop-click sound is found by node id and shared by both wrappers.
            var reelProgressiveSound = Utils.GetSound(scene.FindById<AbstractNode>("stop_click_progr")).ToSoundWrapper();
            // Only the first configured anticipation icon becomes the outer key of the table.
            int anticipatorIcon = gameEnv.GameConfig.AnticipationConfig.AnticipationIcons[0];
            var columnAnticipator = new Dictionary<int, ISoundPlayerWrapper>();
            // The column count comes from engine 0's parameters only.
            for (int i = 0; i < gameEnv.MultiSlotParams.Params[0].SlotColumns; i++)
            {
                var sound = scene.FindById<AbstractNode>(string.Format("anticipation_scatter_{0}", i));
                // Columns without an "anticipation_scatter_N" node are left out, so those reels
                // fall back to the default anticipation sound.
                if (sound != null)
                {
                    // Takes the first SoundPlayerNode under the found node; First throws if the
                    // node has none.
                    columnAnticipator[i] = sound.FindByType<SoundPlayerNode>().First().ToSoundWrapper();
                }
            }

            anticipators[anticipatorIcon] = columnAnticipator;

            // Both models get the same dictionary and progressive sound, so regular and free spins
            // share them.
            MachineEnvironment.RegularSpinSoundModel = new Slot122AnticipatorsReelSoundModel(MachineEnvironment.RegularSpinSoundModel, anticipators, reelProgressiveSound);
            MachineEnvironment.FreeSpinSoundModel = new Slot122AnticipatorsReelSoundModel(MachineEnvironment.FreeSpinSoundModel, anticipators, reelProgressiveSound);
        }
    }
}
