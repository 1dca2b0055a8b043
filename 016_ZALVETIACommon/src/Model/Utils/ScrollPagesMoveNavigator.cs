/*
 * Adds page tracking to ScrollMoveNavigator, with each stop index treated as a page. On every
 * scroll event the position is mapped to its nearest stop. When that index changes, the view snaps
 * to it and the scrollable object's page and prev/next button visibility are updated. When a
 * scroll finishes, the view snaps back to the current page's stop.
 */
using ZALVETIA.Common.UserInterface;
using Evtero;
using Evtero.Scene.V2.Widgets;

namespace ZALVETIA.Common.Model.Utils
{
	public class ScrollPagesMoveNavigator : ScrollMoveNavigator
	{
		private int _currentPage;

		private readonly IScrollableObject _scrollableObject;

		public ScrollPagesMoveNavigator(IScrollableObject scrollableObject, ScrollArea scrollArea, Size itemSize, ScrollMoveType moveType = ScrollMoveType.None)
			: base(scrollArea, itemSize, moveType)
		{
			_scrollableObject = scrollableObject;
			_currentPage = 0;
			// Page 0 needs no previous button. The next button keeps whatever visibility it had
			// until the first page change.
			_scrollableObject.SetPrevBtnVisible(false);
			scrollArea.Scroll += UpdatePosition;

			scrollArea.ScrollBehaviour.ScrollFinished += () =>
			{
				// The current page's own stop is its own nearest stop, so this settles exactly on
				// it.
				GoToNearestItemPosition(ItemsPositions[_currentPage]);
			};
		}

		private void UpdatePosition(Vector2D position)
		{
			int newPage = GetNearestItemPosition(position);

			if (_currentPage != newPage)
			{
				_currentPage = newPage;
				// Snaps to the stop nearest the reported position, which is the new page's stop.
				GoToNearestItemPosition(position);
				ChangePage();
			}
		}

		private void ChangePage()
		{
			CheckBtnStatus();
			_scrollableObject.SetPage(_currentPage);
		}

		private void CheckBtnStatus()
		{
			_scrollableObject.SetNextBtnVisible(!IsNextBtnDisable());
			_scrollableObject.SetPrevBtnVisible(!IsPrevBtnDisable());
		}

		private bool IsNextBtnDisable()
		{
			// Next is hidden once the current page is the last stored stop index.
			return _currentPage + 1 >= ItemsPositions.Count;
		}

		private bool IsPrevBtnDisable()
		{
			return _currentPage <= 0;
		}
	}
}
