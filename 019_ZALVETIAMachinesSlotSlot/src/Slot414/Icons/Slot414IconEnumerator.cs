/*
 * Icon enumerator that rewrites icons before passing them to the default enumerator. Empty cells
 * in win tapes are filled. During respins, the first wild icon is also turned into the respin cash
 * icon. Initial reels are overwritten entirely with random high icons.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot367.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using Evtero.Ext.Utils;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Icons
{
	public class Slot414IconEnumerator : DefaultIconEnumerator
	{
		private readonly Slot414MainConfig _config;

		private readonly Slot367IconsConfig _iconsConfig;

		private readonly IResponseCondition<SpinResponse> _reSpinCondition;

		private readonly IResponseProvider<SpinResponse> _responseProvider;

		public Slot414IconEnumerator(
			Slot414MainConfig config,
			Slot367IconsConfig iconsConfig,
			int reelCount,
			int lineCount,
			IConditionProvider conditionProvider,
			IResponseProvider<SpinResponse> responseProvider)
			: base(reelCount, lineCount)
		{
			_config = config;
			_iconsConfig = iconsConfig;
			_responseProvider = responseProvider;
			_reSpinCondition = conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsReSpins");
		}

		public override void SetWinTapes(int reel, IEnumerable<int> tapes)
		{
			// ToArray makes a copy, so the replacement writes in place without changing the
			// caller's sequence.
			int[] icons = tapes.ToArray();
			ReplaceEmptySpaces(icons);

			base.SetWinTapes(reel, icons);
		}

		public override void SetInitialReels(List<List<int>> initialReels)
		{
			List<List<int>> modifiedReels = ConvertToHighIcons(initialReels);
			base.SetInitialReels(modifiedReels);
		}

		private void ReplaceEmptySpaces(IList<int> icons)
		{
			// Respin state is evaluated once, from the current and previous responses, and applies
			// to every cell.
			bool reSpin = _reSpinCondition.IsSatisfied(_responseProvider.Current, _responseProvider.Previous);
			for (int i = 0; i < icons.Count; i++)
			{
				if (icons[i] == _config.Icons.EmptyIconId)
				{
					icons[i] = reSpin ? _config.Icons.RespinEmptyIconId : _config.Icons.HighIcons.RandomElement();
				}

				// This check runs after the empty-cell replacement. A cell just set to
				// RespinEmptyIconId also becomes cash if that id equals the first wild.
				// WildIcons[0] is read only when reSpin is true.
				if (reSpin && icons[i] == _config.Icons.WildIcons[0])
				{
					icons[i] = _config.Icons.RespinCashIconId;
				}
			}
		}

		private List<List<int>> ConvertToHighIcons(List<List<int>> reels)
		{
			// Writes into the passed lists, so the caller's lists change in place and the same
			// object is returned.
			reels.For(delegate(List<List<int>> initialReels, int reel, int line)
			{
				initialReels[reel][line] = _iconsConfig.HighIcons.RandomElement();
			});

			return reels;
		}
	}
}
