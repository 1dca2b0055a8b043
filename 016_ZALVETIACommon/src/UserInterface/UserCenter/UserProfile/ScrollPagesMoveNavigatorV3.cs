using System;
using Evtero;
using Evtero.Scene.V3.Widgets;
using ZALVETIA.Common.Model.Utils;

namespace ZALVETIA.Common.UserInterface.UserCenter.UserProfile
{
    /// <summary>
    /// Steps the profile's badges strip a page at a time (the move type's count of pages) across its scroll area, and
    /// shows the profile's page and its previous/next buttons for where it stands.
    /// </summary>
    public class ScrollPagesMoveNavigatorV3
    {
        private readonly UserProfileTabContentUiControl _view;
        private readonly ScrollAreaNode _scrollArea;
        private readonly Size _pageSize;
        private readonly int _step;
        private int _page;

        public ScrollPagesMoveNavigatorV3(UserProfileTabContentUiControl view, ScrollAreaNode scrollArea, Size pageSize,
            ScrollMoveType moveType)
        {
            _view = view;
            _scrollArea = scrollArea;
            _pageSize = pageSize;
            _step = Math.Max(1, (int)moveType);
            Show();
        }

        private int LastPage => _pageSize.Width > 0
            ? Math.Max(0, (_scrollArea.ContentSize.Width - _scrollArea.BoundingRect.Width + _pageSize.Width - 1) / _pageSize.Width)
            : 0;

        public void GoToNext() => GoTo(_page + _step);

        public void GoToPrevious() => GoTo(_page - _step);

        private void GoTo(int page)
        {
            _page = Math.Clamp(page, 0, LastPage);
            _scrollArea.ScrollTo(new Vector2D(Math.Min(_page * _pageSize.Width,
                Math.Max(0, _scrollArea.ContentSize.Width - _scrollArea.BoundingRect.Width)), 0));
            Show();
        }

        private void Show()
        {
            _view.SetPage(_page);
            _view.SetPrevBtnVisible(_page > 0);
            _view.SetNextBtnVisible(_page < LastPage);
        }
    }
}
