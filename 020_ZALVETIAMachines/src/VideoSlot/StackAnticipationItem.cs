/*
 * Anticipation for stacked symbols. VerifyResult extends the base decision: anticipation also
 * holds when at least one winning icon was counted and the first anticipation reel comes before
 * the last. It then records, per anticipation reel, whether the anticipation icon is visible, and
 * sets speedUpLastReel only when every reel before the last shows it. Play highlights qualifying
 * reels that display the icon. Each reel that does not qualify is counted, and any such count
 * stops the anticipation.
 */
using System.Collections.Generic;
using System.Linq;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene.V2;


namespace ZALVETIA.Machines.VideoSlot
{
	/// <summary>
	/// Anticipation that works with stacks.
	/// </summary>
	public class StackAnticipationItem : AnticipationItem
	{
		#region private fields

		private bool speedUpLastReel = false;

		/// <summary>
		/// The last reel is the highest anticipation index, not the last in list order.
		/// </summary>
		private int LastReelIndex => AnticipationIndexes.Max();

		Dictionary<int, bool> scatterMap = new Dictionary<int, bool>(3);

		#endregion

		#region Constructor

		public StackAnticipationItem(PluginConfiguration configuration, SlotsGame game,
			IContentManager manager, SceneObject scene, int anticipationKey, int reelsCount = 5, List<AbstractAction> anticipationActions = null)
			: base(configuration, game, manager, scene, anticipationKey, reelsCount, anticipationActions)
		{
		}
		
		#endregion

		#region System

		public override bool VerifyResult(SpinResult result)
		{
			bool isAnt = base.VerifyResult(result);

			if (!isAnt)
			{
				if (winIconCount > 0 && FirstAnticipationReelIndex < LastReelIndex)
				{
					isAnt = true;
				}
			}

			IsAnticipation = isAnt;
			SetSpeedUpLastReelFlag(result);
			return isAnt;
		}

		protected override int GetMinWinnigIconCount()
		{
			return m_anticipationMinIconCount;
		}

		#endregion

		private void SetSpeedUpLastReelFlag(SpinResult result)
		{
			var matrix = result.viewReels;
			// Starts true and is combined by AND with each earlier reel's flag, returning at the
			// first reel without the icon.
			speedUpLastReel = true;
			foreach (var index in AnticipationIndexes)
			{
				var col = new List<int>(AnticipationIndexes.Count);
				// viewReels is indexed as row then reel, so each column is gathered across all
				// icon rows.
				for (var i = 0; i < ZALVETIA.Machines.VideoSlot.VideoSlot.Slot.IconsCount; i++)
				{
					var row = matrix[i];
					col.Add(row[index]);
				}
				scatterMap[index] = col.Any(p =>p == m_currentAnticipationIconId);
			}

			foreach (var index in scatterMap.Keys)
			{
				if (index != LastReelIndex)
				{
					speedUpLastReel &= scatterMap[index];
				}

				if (!speedUpLastReel)
				{
					return;
				}
			}
		}

		public override void Play(int reelIndex, ReelSceneObject reelsSceneObject, int yReelIndex = 1)
		{
			if (!IsAnticipation)
			{
				return;
			}

			var reelMatrix = reelsSceneObject.DisplayedIcons;
			if (ReelShouldBeHighlighted(reelIndex))
			{
				if (reelMatrix.Any(di => di == m_currentAnticipationIconId))
				{
					HighlightReel(reelIndex, yReelIndex);
				}
			}
			else
			{
				failAnticipationReelsCount++;
			}
		}

		private bool ReelShouldBeHighlighted(int reelIndex)
		{
			if (reelIndex < LastReelIndex)
			{
				return true;
			}
			// With a minimum of 3 and two winning icons, the last reel is still highlighted if its
			// column holds the icon.
			if (reelIndex == LastReelIndex
				&& winIconCount > 1	
				&& winIconCount < m_anticipationMinIconCount
				&& scatterMap.ContainsKey(reelIndex)
				&& scatterMap[reelIndex]
			)
			{
				return true;
			}

			// Reels past the last anticipation reel are highlighted only when the minimum icon
			// count is already reached.
			return winIconCount >= m_anticipationMinIconCount;
		}


		public bool GetAnticipationFlagValue(int reelIndex, AnticipationItem anticipationItem)
		{
			return reelIndex == LastReelIndex && speedUpLastReel;
		}

		protected override bool AnticipationShouldBeStopped => failAnticipationReelsCount > 0;

	}
}
