/*
 * Scrolls a queue of WinnerModel items through a holder container as a ticker. Each winner is
 * added after the current last child and animated. When its pass ends, the winner calls Run back,
 * which moves it to the end of the queue again. UpdateWinners replaces the list. If winners are
 * already scrolling, each is removed and disposed as its pass ends, and the new list starts once
 * the last one is gone. Dispose stops further rescheduling.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Evtero;
using Evtero.Components;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.Jackpot {
	public class JackpotWinnerRunner : IDisposable {
		private readonly ContainerNode _winnersHolder;
		private readonly List<WinnerModel> _runningWinners = new List<WinnerModel>();
		/// <summary>
		/// Stores the caller's list itself, not a copy, so later changes to that list affect the
		/// next RunWinners.
		/// </summary>
		private List<WinnerModel> _newWinners = new List<WinnerModel>();

		private float _offsetX;
		private bool _needToClearRunningWinners = false;

		public bool IsDisposed { get; private set; } = false;
		public Action<int> AllWinnerRunning;

		public JackpotWinnerRunner(ContainerNode holder) {
			_winnersHolder = holder;
		}

		public void UpdateWinners(List<WinnerModel> winners) {
			_newWinners = winners;

			if (_runningWinners.Count == 0) {
				RunWinners();
				return;
			}
			_needToClearRunningWinners = true;
		}

		private void RunWinners() {
			foreach (var winner in _newWinners) {
				Run(winner);
				_runningWinners.Add(winner);
			}
		}

		private void AddWinner(WinnerModel wObj) {
			CalculateOffset();
			wObj.SetStartPosition(_offsetX);
			_winnersHolder.AddChild(wObj.WinnerItem);
		}

		/// <summary>
		/// A new item starts at the right end of the queue but never inside the visible width. For
		/// example, with holder width 800, a last child at X=600 with width 300 gives 900, while a
		/// last child at X=100 with width 300 gives 400, which is raised to 800.
		/// </summary>
		private void CalculateOffset() {
			if (!_winnersHolder.Children.Any()) {
				_offsetX = _winnersHolder.BoundingRect.Size().Width;
				return;
			}
			var lastChild = _winnersHolder.Children[ _winnersHolder.Children.Count - 1];
			_offsetX = lastChild.TransformModel.Position.X + lastChild.BoundingRect.Size().Width;

			if (_offsetX < _winnersHolder.BoundingRect.Size().Width ) {
				_offsetX = _winnersHolder.BoundingRect.Size().Width;
			}
		}

		/// <summary>
		/// When a clear is pending, each finishing winner is removed and disposed instead of
		/// rescheduled. The flag is reset before RunWinners so the new winners are not removed in
		/// turn.
		/// </summary>
		private void Run(WinnerModel winner) {
			if (IsDisposed) {
				return;
			}

			if (_needToClearRunningWinners && _runningWinners.Contains(winner)) {
				_runningWinners.Remove(winner);
				_winnersHolder.RemoveChild(winner.WinnerItem, ComponentRemoveMode.Dispose);
				if (_runningWinners.Count == 0) {
					_needToClearRunningWinners = false;
					RunWinners();
				}
				return;
			}

			// The item is taken out, kept alive, and then added back at the end of the queue.
			_winnersHolder.RemoveChild(winner.WinnerItem, ComponentRemoveMode.Remove);
			AddWinner(winner);
			winner.Run(Run);
		}

		public void Dispose() {
			IsDisposed = true;
		}
	}
}
