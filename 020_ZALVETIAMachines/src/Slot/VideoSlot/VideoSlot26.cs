/*
 * Video slot 26 runs a scatter pick round on top of a selectable scatter base: it supplies Slot26
 * as the reel model, names icon 3 as the scatter, and adds sound to the round. Starting the
 * scatter loads a sound manager from the game's common package and plays background music. Each
 * pick plays a one-shot cue, and finishing stops the music and plays a finish cue before the base
 * runs. The manager can come back null, so every sound call checks it first.
 */
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Evtero;
using Evtero.Content;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using ZALVETIA.Machines.Sound;
using Slots.Common.Machines;
using Slots.Common.DeviceInfo;
using ZALVETIA.Machines.VideoSlot;

namespace ZALVETIA.Machines.Slot.VideoSlot
{
    using Slot = ZALVETIA.Machines.VideoSlot.VideoSlot.Slot;
    public class VideoSlot26 : SelectableVideoSlot
    {
        public VideoSlot26(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory) : base(game, 26, gameService, userSettings, gameSession, dispatcher, uiFactory, true)
        {
        }
      

        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot26(game, commonContentManager, _dispatcher);
        }

        protected override int ScatterIconId
        {
            get
            {
                return 3;
            }
        }

        protected override void OnStartScatterProcessing(IScattterAction action)
        {
            // The sounds come from the common package name plus ".zip", under slot/scatter/sounds.
            var packageInfo = new PackageInfo(this.GetGameCommonPacakgeName() + ".zip" , "slot/scatter/sounds");

            m_scatterSoundManager = BaseSoundManager.Manager(m_game, StateType.Online, packageInfo);

            if (m_scatterSoundManager != null)
            {
                m_scatterSoundManager.Play("bg_music", true, false);
            }

            // Music starts before the base processing runs.
            base.OnStartScatterProcessing(action);
        }



        /// <summary>
        /// The base is not called here, so at this level a pick only plays the scatter cue.
        /// </summary>
        protected override void OnSelectScatterSlot(int selected)
        {
            if (m_scatterSoundManager != null)
            {
                m_scatterSoundManager.Play("scatter", false, false);
            }
        }

        protected override void OnChooseAnimationStarted()
        {
        }

        protected override string GetScatterInfoText()
        {
            return "PICK A GIFT!";
        }

        protected override void ScatterFinished(object sender, ScatterFinishedEventArgs e)
        {
            if (m_scatterSoundManager != null)
            {
                // The music stops before the finish cue so the two do not overlap.
                m_scatterSoundManager.Stop("bg_music");
                m_scatterSoundManager.Play("scatter_finish", true, false);
            }

            base.ScatterFinished(sender, e);
        }

        protected override void FixSlotPositionForIpad(Slot slot)
        {
            if (slot.Scene != null)
            {
                // Adds 40 to Y and keeps X; a slot without a scene is left unchanged.
                slot.Scene.TransformModel.Position = new Vector2D(slot.Scene.TransformModel.Position.X, slot.Scene.TransformModel.Position.Y + 40);
            }
        }

    }
}
