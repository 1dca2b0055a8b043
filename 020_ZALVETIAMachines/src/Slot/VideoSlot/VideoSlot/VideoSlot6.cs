using System;
using ZALVETIA.Machines.Config;
using ZALVETIA.Machines.Content;
using ZALVETIA.Machines.PluginComponents.Slots;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Atlas;
using ZALVETIA.Machines.Slot.VideoSlot.VideoSlot.Assets;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.Utils;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using ZALVETIA.Machines.VideoSlot.VideoSlot.Assets;
using Slots.Common;
using Evtero.Actions;
using Evtero.AudioPlayers;
using Evtero.Content;
using Evtero.Core;
using Evtero.Ext;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using Evtero.Parsers;
using Evtero.Renderer;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Effect.Light;
using Evtero.Core.Animations;
using Evtero.Tweens;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using Slots.Common.Content;
using Slots.Common.DeviceInfo;
using Slots.Common.Helpers;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using Slots.Common.Utils;
using ZALVETIA.Machines.Content.Packages;
using Evtero.FontEngine.TextRenderer.Models.RichTextModel.Alignment;
using Evtero.Input;
using Evtero.Parsers.Slot;
using Evtero.Parsers.Slot.Models.Animation;
using AbstractAnimation = Evtero.Core.Animations.AbstractAnimation;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
    using ZALVETIA.Machines.Content;
	using ZALVETIA.Machines.Minigame;
	using ZALVETIA.Machines.PluginComponents.Slots;
	using ZALVETIA.Machines.Shared;
	using ZALVETIA.Machines.Shared.Atlas;
	using Evtero.Core;
	using Evtero.Content;
	using Evtero.Scene.V2;
	using Evtero.Ext.Utils;
	using Evtero.Actions;
	using Evtero.Ext;
	using ZALVETIA.Machines.Shared.ReelsMachine;
	using Slots.Common.API.Model.Machine;
	using System;
	using ReelsEngine.V2ToV3Migration;
	using Evtero.Renderer;
	using ZALVETIA.Machines.Slot.VideoSlot.VideoSlot.Assets;
	using Evtero.Parsers;
	using SlotResources;
	using ZALVETIA.Machines.Sound;
	using Evtero.Input;
	using Slots.Common.Plugin;
	using Message = ZALVETIA.Machines.VideoSlot.VideoSlot.Assets.Message;
	using ZALVETIA.Machines.Utils;
	using Evtero.Resource.Scene.V2;
	using Evtero.Math;
	using Slots.Common.Machines;

	/// <summary>
	/// Machine 6 has a pick bonus ("PICK A SHUTTER") with its own sound manager for background
	/// music and pick effects.
	/// </summary>
	public class VideoSlot6 : SelectableVideoSlot
	{
        /// <summary>
        /// Scatter id, also used as the cutoff in GetIconUri.
        /// </summary>
        private const int ICON_ID_SCATTER = 1;

		public VideoSlot6(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory)
            : base(game, 6, gameService, userSettings, gameSession, dispatcher, uiFactory, false)
        {
        }

		protected override int ScatterIconId
		{
			get
			{
                return VideoSlot6.ICON_ID_SCATTER;
			}
		}

        protected override global::ZALVETIA.Machines.VideoSlot.VideoSlot.Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
		{
            return new Slot6(game, commonContentManager, this._dispatcher);
        }

        /// <summary>
        /// Empty on purpose: this machine keeps its slot position on iPad.
        /// </summary>
        protected override void FixSlotPositionForIpad(global::ZALVETIA.Machines.VideoSlot.VideoSlot.Slot slot)
        {
        }

		protected override void OnStartScatterProcessing(IScattterAction action)
		{
			// A new sound manager is built from the common package on every scatter start, and its
			// background music plays throughout the pick bonus.
			this.m_scatterSoundManager = BaseSoundManager.Manager(this.m_game, StateType.BackGround, new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", "slot/scatter/sounds"));
			this.m_scatterSoundManager.Play("bg_music");

			base.OnStartScatterProcessing(action);
		}

        /// <summary>
        /// Picks do nothing here. Their sound comes from OnChooseAnimationStarted.
        /// </summary>
        protected override void OnSelectScatterSlot(int selected)
        {
        }

		protected override void OnChooseAnimationStarted()
		{
			// The manager exists only after scatter processing has started.
			if (this.m_scatterSoundManager != null)
			{
				this.m_scatterSoundManager.Play("item");
			}
		}

		/// <summary>
		/// Expects m_scatterSoundManager to have been set by OnStartScatterProcessing. The
		/// background music stops before the finish sound plays.
		/// </summary>
		protected override void ScatterFinished(object sender, ScatterFinishedEventArgs e)
		{
			this.m_scatterSoundManager.Stop("bg_music");
			this.m_scatterSoundManager.Play("scatter_finish");

			base.ScatterFinished(sender, e);
		}

		protected override string GetScatterInfoText()
		{
			return "PICK A SHUTTER";
		}

        public override Uri GetIconUri(int iconId)
        {
            // Ids up to the scatter id are shifted up by one in the image name: 0 gives 1 and 1
            // gives 2, while 5 stays 5. The pattern takes m_subGameId first.
            return new Uri(String.Format(this.m_iconUrlPattern, this.m_subGameId, iconId <= VideoSlot6.ICON_ID_SCATTER ? iconId + 1 : iconId));
        }
    }
}
