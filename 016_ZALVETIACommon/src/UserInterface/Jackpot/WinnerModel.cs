/*
 * Builds one ticker entry from JackpotWinnerInfo and animates it leftward. The constructor aligns
 * the name labels vertically and fills the machine name, prize and first name into the item's text
 * templates. It then lays the parts out left to right and sets the item's total width. Run moves
 * the item across the holder and then invokes the callback JackpotWinnerRunner uses to requeue it.
 * Dispose releases the animators Run created and the item.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using ZALVETIA.Common.Model.Jackpot;
using ZALVETIA.Common.Model.Utils;

using Evtero;
using Evtero.Ext;
using Evtero.Renderers;
using Evtero.Scene.V3;
using Evtero.Utils;
using static Evtero.Utils.Tweeners;

using Slots.Common.Images;

namespace ZALVETIA.Common.UserInterface.Jackpot {
	public class WinnerModel : IDisposable{
		private readonly ILoadImageHelper _loadImageHelper;

		private readonly ContainerNode _winnerHolder;
		private readonly JackpotWinnerInfo _winnerInfo;
		/// <summary>
		/// Every Animator created by Run is added here, and Dispose disposes each one.
		/// </summary>
		private readonly List<Animator> _listAnimators = new List<Animator>();

		public JackpotRunningTickerUiControl WinnerItem { get; }

		public Vector2D Position => WinnerItem.TransformModel.Position;

		public float Width => WinnerItem.BoundingRect.Size().Width;


		public WinnerModel(JackpotRunningTickerUiControl winnerItem,
			JackpotWinnerInfo winnerInfo, ContainerNode winnerHolder, ILoadImageHelper loadImageHelper) {
			WinnerItem = winnerItem;
			_winnerInfo = winnerInfo;
			_winnerHolder = winnerHolder;
			_loadImageHelper = loadImageHelper;

			// Both name labels get half of CoinsContainer's Y before layout; only their X changes
			// later in SetWinnerInfo.
			WinnerItem.MachineName.TransformModel.Position
				= new Vector2D(WinnerItem.MachineName.TransformModel.Position.X,
					WinnerItem.CoinsContainer.TransformModel.Position.Y / 2);

			WinnerItem.WinnerName.TransformModel.Position
				= new Vector2D(WinnerItem.WinnerName.TransformModel.Position.X,
					WinnerItem.CoinsContainer.TransformModel.Position.Y / 2);

			SetWinnerInfo();
		}

		public void SetStartPosition(float offsetX) {
			WinnerItem.TransformModel.Position = new Vector2D(offsetX, WinnerItem.TransformModel.Position.Y);
		}

		/// <summary>
		/// The avatar URI is requested for the icon's current size; a null or empty URI leaves the
		/// icon untouched.
		/// </summary>
		public async Task TryToLoadUserImage(CancellationToken token) {
			string url = _winnerInfo.GetAvatarUri(WinnerItem.WinnerIcon.BoundingRect.Size());
			if (string.IsNullOrEmpty(url)) {
				return;
			}
			await _loadImageHelper.LoadImageAsync(WinnerItem.WinnerIcon, url, true, token);
		}
		
		/// <summary>
		/// The labels' current text is used as a format template, so this works once per item:
		/// after the first pass the placeholder has been replaced. Each label's box is then shrunk
		/// or grown to its measured text width.
		/// </summary>
		private void SetWinnerInfo() {
			WinnerItem.MachineName.TextRenderer.Text =
				string.Format(WinnerItem.MachineName.TextRenderer.Text,
					_winnerInfo.MachineName);

			WinnerItem.MachineName.BoundingRect = new Rectangle(new Size(
					(int) WinnerItem.MachineName.TextLineRenderer.TextBounds.Width,
					WinnerItem.MachineName.BoundingRect.Size().Height));

			WinnerItem.CoinsText.TextRenderer.Text = " " + _winnerInfo.Prize.ToCommaSeparatedString() + " ";

			WinnerItem.CoinsText.BoundingRect = new Rectangle(new Size(
				(int)WinnerItem.CoinsText.TextLineRenderer.TextBounds.Width,
				WinnerItem.CoinsText.BoundingRect.Size().Height));

			WinnerItem.WinnerName.TextRenderer.Text =
				string.Format(WinnerItem.WinnerName.TextRenderer.Text,
					_winnerInfo.FirstName);

			WinnerItem.WinnerName.BoundingRect = new Rectangle(new Size(
				(int)WinnerItem.WinnerName.TextLineRenderer.TextBounds.Width,
				WinnerItem.WinnerName.BoundingRect.Size().Height));

			// The parts are chained left to right: coins after the winner name, then the machine
			// name after the coins text. For example, name X=10 width 80 puts coins at 90; coins
			// width 60 puts the machine name at 150; machine width 100 plus icon width 40 gives a
			// total width of 290.
			WinnerItem.CoinsContainer.TransformModel.Position
				= new Vector2D(WinnerItem.WinnerName.TransformModel.Position.X
				               + WinnerItem.WinnerName.BoundingRect.Size().Width,
					WinnerItem.CoinsContainer.TransformModel.Position.Y);

			WinnerItem.MachineName.TransformModel.Position = new Vector2D(WinnerItem.CoinsContainer.TransformModel.Position.X
			                                                              + WinnerItem.CoinsText.BoundingRect.Size().Width,
				WinnerItem.MachineName.TransformModel.Position.Y);

			var totalWidth =
				(int) WinnerItem.MachineName.TransformModel.Position.X + WinnerItem.MachineName.BoundingRect.Size().Width
				       + WinnerItem.WinnerIcon.BoundingRect.Size().Width;

			WinnerItem.BoundingRect = new Rectangle(new Size(totalWidth, 0));
		}

		/// <summary>
		/// This is async void, so callers cannot await it; the callback is the only sign that a
		/// pass finished.
		/// </summary>
		public async void Run(Action<WinnerModel> runnig = null) {

			using (var animator = new Animator()) {
				_listAnimators.Add(animator);
				// The duration is ten times the holder width plus the start X, and the end point
				// is the holder X minus its width. With holder X=0, width 800 and start 900, the
				// item travels 1700 over 17000, so every item moves at the same rate.
				await animator.CustomInterpolationAsync(
					(_winnerHolder.BoundingRect.Size().Width + Position.X) * 10,
					Position.X,
					_winnerHolder.TransformModel.Position.X - _winnerHolder.BoundingRect.Size().Width,
					x => { WinnerItem.TransformModel.Position = new Vector2D(x, WinnerItem.TransformModel.Position.Y); },
					MathHelper.LinearInterpolation,
					Linear.LinearOnUnitInterval);
			}
			runnig?.Invoke(this);
		}

		/// <summary>
		/// Animators are disposed first, then the ticker item if one was given.
		/// </summary>
		public void Dispose() {
			foreach (var animator in _listAnimators) {
				animator.Dispose();
			}
			WinnerItem?.Dispose();
		}
	}
}
