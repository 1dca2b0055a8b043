using System;

namespace ZALVETIA.Common.UI.UserInterface.Contests.Panels.ColumbusStrike
{
    /// <summary>
    /// One bomb icon of the progress bar, driven through its node's states: appearing (animated),
    /// shown at once, or hidden.
    /// </summary>
    public class Bomb
    {
        private readonly Action _appear;
        private readonly Action _show;
        private readonly Action _hide;

        public Bomb(Action appear, Action show, Action hide)
        {
            _appear = appear;
            _show = show;
            _hide = hide;
        }

        public void Appear() => _appear();

        public void Show() => _show();

        public void Hide() => _hide();
    }
}
