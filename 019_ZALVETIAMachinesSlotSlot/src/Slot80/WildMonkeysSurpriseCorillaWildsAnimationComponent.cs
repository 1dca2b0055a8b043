/*
 * Starts the surprise gorilla wilds animation outside free spins when the response has win lines
 * and a visible reel shows a surprise icon. Load creates the animation and Initialize passes it
 * the reels game. Run holds the awaiter while the animation plays, so the caller waits for it to
 * finish.
 */
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using System;
using System.Linq;
using ReelsEngine.BaseGame.Config;
using Evtero.Entities;
using ReelsEngine.EntityTools;
using ReelsEngine.Components;
using ReelsEngine.Systems;
using ReelsEngine.Lines;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
	internal class WildMonkeysSurpriseCorillaWildsAnimationComponent : SlotComponent, IRunnerComponent
	{
		private BaseReelsGame _reelsGame;
		private WildMonkeysSurpriseCorillaWildsAnimation _animation;
		private readonly FooterComponent _footerComponent;

		public WildMonkeysSurpriseCorillaWildsAnimationComponent(FooterComponent footerComponent) : base()
		{
			_footerComponent = footerComponent;
		}

		public override void Load(LoadContext context)
		{
			_reelsGame = context.ReelsGame;
			_animation = new WildMonkeysSurpriseCorillaWildsAnimation(context);
		}
		public override void Initialize()
		{
			_animation.Initialize(_reelsGame);
			SetGameEnvironment(MachineEnvironment);
		}
		public async void Run(Awaiter<bool> awaiter)
		{
			// Free spins, no win lines or no surprise icon skip the feature without touching the
			// awaiter.
			if (_footerComponent.Footer.IsFreeSpins || CurrentResponse.WinLines.Count == 0 ||
				!ContainsSurpriseWild(CurrentResponse))
			{
				return;
			}

			awaiter.AddRef();
			await _animation.StartAnimation(CurrentResponse);
			awaiter.Release();
		}

		/// <summary>
		/// Scans every reel and row and stops at the first match; it uses the same test as the
		/// substitution branch in GetTransformActions, so a true result means at least one icon
		/// will transform.
		/// </summary>
		bool ContainsSurpriseWild(SpinResponse response)
		{
			for (int reelIndex = 0; reelIndex < response.ViewReels.Count; reelIndex++)
			{
				for (int lineIndex = 0; lineIndex < response.ViewReels[reelIndex].Count; lineIndex++)
				{
					int iconIndex = response.ViewReels[reelIndex][lineIndex];

					if (WildMonkeysConstants.SURPRISE_ICONS_INDEXES.Contains(iconIndex))
					{
						return true;
					}
				}
			}

			return false;
		}

		public override void Dispose()
		{
			// The null-conditional lets Dispose run even if Load never created the animation.
			_animation?.Dispose();

			base.Dispose();
		}
	}
}
