using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.RespinsSlot;
using Evtero.Fsm;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
	internal class Slot200StickyIconComponent : MultiEngineStickyIconComponent, IRunnerComponent
	{
		private const int ReelsCount = 5;

		private readonly IStikyIconAnimator _animator;

		private RespinsStateMachine<SpinResponse> _respinsStateMachine;

		private readonly List<int> _stickIndexes = new List<int>();

		// The wilds that the stop's landings stick once their delay has passed.
		private Task _sticking = Task.CompletedTask;

		public Slot200StickyIconComponent(IStikyIconAnimator animator)
			: base(new int[0])
		{
			_animator = animator;
		}

		public override void Subscribe()
		{
			_respinsStateMachine = (RespinsStateMachine<SpinResponse>)GameStateMachine;
			// Once entered: the engines switcher, built after it, has raised the tall wild's scene the recovered wilds go in.
			_respinsStateMachine.RespinsRecovery.Entered += OnRespinsRecovery;
			foreach (int respinsEngineIndex in Slot200Constants.RespinsEngines)
			{
				// The index is copied into a local so each handler keeps its own engine.
				int engineIndex = respinsEngineIndex;
				base.MultiEnviroment.MultiReelEngines.ReelEngines[respinsEngineIndex].ReelStoped += delegate (int reelIndex)
				{
					OnReelStoped(engineIndex, reelIndex);
				};
			}
		}

		private void OnReelStoped(int engineIndex, int reelIndex)
		{
			// Respin engine N shows row N-1 of the main view reels, so the line is derived from
			// the engine index.
			int line = engineIndex - 1;
			int value = base.CurrentResponse.ViewReels[reelIndex][line];
			int previousValue = base.PreviousResponse.ViewReels[reelIndex][line];
			// Only a wild that newly appears outside the middle reel sticks. Reel 2 is handled by
			// the tall-symbol replacement.
			if (reelIndex != 2 && value != previousValue && value == 2)
			{
				_sticking = Task.WhenAll(_sticking, StickAfterLandingAsync(reelIndex, line));
			}
		}

		private async Task StickAfterLandingAsync(int reelIndex, int line)
		{
			// The delay lets the landing finish before the stick animation (on the game's clock, as the landing plays).
			await Evtero.GameTimer.Wait(750, base.MachineEnvironment.SlotScene.Game.FramePulse);
			_animator.StickWild(reelIndex, line);
		}

		public override void Unsubscribe()
		{
			_respinsStateMachine.RespinsRecovery.Entered -= OnRespinsRecovery;
		}

		public override void Deinitialize()
		{
			_stickIndexes.Clear();
			base.MultiEnviroment.ReelEngine.EntitiesEngine.RemoveAllStickyIconEntities();
			base.Deinitialize();
		}

		/// <summary>
		/// Once respins end (ReSpinCount 0), the tracked indexes are cleared for the next round. The runners after it
		/// (the re-spins' end among them) wait until the wilds that the stop landed are stuck.
		/// </summary>
		public async void Run(Awaiter<bool> awaiter)
		{
			if (_stickIndexes.Any() && base.CurrentResponse.ReSpinCount == 0)
			{
				ClearSticked();
			}

			awaiter.AddRef();
			await _sticking;
			awaiter.Release();
		}

		private void UpdateStickySmallWilds(List<int> restoredIconsIndexes)
		{
			foreach (int item in restoredIconsIndexes)
			{
				// Duplicates are skipped, so each cell is stuck once per respin round.
				if (!_stickIndexes.Contains(item) && !IsTallIconReel(item) && IsWild(item))
				{
					StickIcon(item);
				}
			}
		}

		private void StickIcon(int index)
		{
			GetReelAndLine(index, out var reel, out var line);
			_stickIndexes.Add(index);
			_animator.StickWild(reel, line);
		}

		private bool IsTallIconReel(int index)
		{
			GetReelAndLine(index, out var reel, out var _);
			return reel == 2;
		}

		private bool IsWild(int index)
		{
			GetReelAndLine(index, out var reel, out var line);
			return base.CurrentResponse.ViewReels[reel][line] == 2;
		}

		/// <summary>
		/// The index is row-major over 5 reels. For example, index 7 gives reel 2, line 1.
		/// </summary>
		private void GetReelAndLine(int index, out int reel, out int line)
		{
			reel = index % 5;
			line = index / 5;
		}

		private void ClearSticked()
		{
			_stickIndexes.Clear();
		}

		/// <summary>
		/// On recovery, server sticky indexes restore the wilds, since no ReelStoped events replay
		/// them.
		/// </summary>
		private void OnRespinsRecovery()
		{
			List<int> stickyIndexes = base.CurrentResponse.StickyIndexes;
			if (stickyIndexes != null && stickyIndexes.Any())
			{
				UpdateStickySmallWilds(base.CurrentResponse.StickyIndexes);
			}
		}
	}
}
