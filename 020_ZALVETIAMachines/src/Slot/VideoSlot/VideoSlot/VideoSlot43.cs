/*
 * Machine 43 plugin that supplies its own slot and loading screen and adjusts how free spins are
 * handled. When free spins come without a scatter, it shows the free spins popup directly instead
 * of running the base scatter flow. If free spins are already running, it also updates the popup's
 * counter text and stops the free spins sound. That sound is lowered to 0.25 volume while win
 * lines animate and set back to 1 when a win line animation stops. The winning-icon lookup skips
 * the two wild ids.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Content;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Slots.Common;
using Evtero.Actions;
using Evtero.AudioPlayers;
using Evtero.Content;
using Evtero.Ext;
using Evtero.Ext.Utils;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using Slots.Common.DeviceInfo;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using Slots.Common.Utils;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
	using ZALVETIA.Machines.Content;
	using ZALVETIA.Machines.Minigame;
	using ZALVETIA.Machines.Shared;
	using Evtero.Content;
	using Evtero.Scene.V2;
	using Evtero.Ext.Utils;
	using Evtero.Actions;
	using Evtero.Ext;
	using Slots.Common.Utils;
	using Slots.Common.API.Model.Machine;
	using System.Collections.Generic;
	using System;
	using System.Linq;
	using Evtero.AudioPlayers;
	using ReelsEngine.V2ToV3Migration;

	public class VideoSlot43 : VideoSlotPlugin
	{
		/// <summary>
		/// Icon id of the expandable wild; any reel column that contains it is skipped when picking
		/// the winning icon.
		/// </summary>
		private const int ExpandapleWildId = 2;

		private const int ExpandableHammerWildId = 14;

		public VideoSlot43(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory)
			: base(game, 43, gameService, userSettings, gameSession, dispatcher, uiFactory, true)
		{
		}

		public override void CreateLoadingScreen()
		{
			var contentProvider = this.m_game.GetContentProvider(this.GetPackageName());
			this.m_loadingScreen = new LoadingScreenV2(m_game, contentProvider);
		}

		protected override global::ZALVETIA.Machines.VideoSlot.VideoSlot.Slot CreateSlot(SlotsGame game, Evtero.Content.IContentManager commonContentManager)
		{
			return new Slot43(game, commonContentManager, this._dispatcher);
		}

		protected override void OnStartScatter(IScattterAction action)
		{
			if (global::ZALVETIA.Machines.VideoSlot.SpinResultHelper.IsFreeSpinsWithoutScatter(this, this.m_spinResult))
			{
				// Uses the "freespins_more" popup when free spins are already running, otherwise
				// "freespins".
				this.ShowFreeSpinIntroPopup(action, false, this.AreFreeSpinsRunning() ? "freespins_more" : "freespins");

				if (this.AreFreeSpinsRunning() && this.m_freeSpinsIntroPopupScene != null)
				{
					var infoText = this.m_freeSpinsIntroPopupScene.FindById<BitmapTextSceneObject>("win_more_freespins");
					if (infoText != null)
					{
						infoText.TextRenderer.Text = this.GetFreeSpinsCounter();
					}

					if (this.m_freeSpinsSound != null)
					{
						this.m_freeSpinsSound.Stop();
					}
				}

				// Returns without calling the base, so the base scatter handling does not run for
				// free spins without a scatter.
				return;
			}

			base.OnStartScatter(action);
		}

		/// <summary>
		/// Returns the first icon id on the line that is not one of the two wilds and whose whole
		/// reel column holds no id 2 wild; if none qualifies, it falls back to winIconInTheRow.
		/// Positions are row * ReelsCount + reel, so with a ReelsCount of 5, position 7 is reel 2,
		/// row 1.
		/// </summary>
		protected override int FindIndexOfIcon(WinLineResult line, int winIconInTheRow)
		{
			foreach (int iconPosition in line.icons)
			{
				int reelIndex = iconPosition % global::ZALVETIA.Machines.VideoSlot.VideoSlot.Slot.ReelsCount;
				int iconsCount = iconPosition / global::ZALVETIA.Machines.VideoSlot.VideoSlot.Slot.ReelsCount;

				var reelIcons = this.m_spinResult.viewReels.Select(p => p[reelIndex]).ToList();
				int iconIndex = this.m_spinResult.viewReels[iconsCount][reelIndex];
				var wildIcons = new[] { ExpandapleWildId, ExpandableHammerWildId };
				if (!wildIcons.Contains(iconIndex) && reelIcons.All(p => p != ExpandapleWildId))
				{
					return iconIndex;
				}
			}

			return winIconInTheRow;
		}

		protected override void OnBeforeLinesAnimation(IBeforeLinesAnimationAction action)
		{
			if (this.AreFreeSpinsRunning() && this.m_freeSpinsSound != null && HasWinLines(this.m_spinResult))
			{
				this.m_freeSpinsSound.Volume = 0.25f;
			}

			base.OnBeforeLinesAnimation(action);
		}

		protected override void OnWinLineAnimationStoped(int[] icons, List<int> resultWinLineIcons, List<List<int>> viewReels)
		{
			if (this.m_freeSpinsSound != null)
			{
				this.m_freeSpinsSound.Volume = 1;
			}

			base.OnWinLineAnimationStoped(icons, resultWinLineIcons, viewReels);
		}

		protected override void PlayFreeSpinsSound()
		{
			this.CreateAndPlayFreeSpinsSound();
		}
	}
}
