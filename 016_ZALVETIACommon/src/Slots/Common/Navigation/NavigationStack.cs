using System.Collections.Generic;

namespace Slots.Common.Navigation
{
    /// <summary>
    /// How a view on the navigation stack takes the back button.
    /// </summary>
    public enum NavigationMode
    {
        /// <summary>
        /// The view gets the back button first; where it does not handle it, the views below it do.
        /// </summary>
        Normal,

        /// <summary>
        /// The view alone gets the back button while it shows: the views below it do not.
        /// </summary>
        Forced
    }

    /// <summary>
    /// The views shown one over another that handle the back button, the last shown first.
    /// </summary>
    public class NavigationStack : INavigationStackService
    {
        private readonly object _sync = new object();
        private readonly List<KeyValuePair<INavigationBackSupport, NavigationMode>> _views = new List<KeyValuePair<INavigationBackSupport, NavigationMode>>();

        public void RegisterView(INavigationBackSupport view, NavigationMode mode)
        {
            if (view == null)
            {
                return;
            }
            lock (_sync)
            {
                _views.RemoveAll(v => v.Key == view);
                _views.Add(new KeyValuePair<INavigationBackSupport, NavigationMode>(view, mode));
            }
        }

        public void UnregisterView(INavigationBackSupport view)
        {
            lock (_sync)
            {
                _views.RemoveAll(v => v.Key == view);
            }
        }

        /// <summary>
        /// Hands the back button to the views from the top down until one handles it, stopping at
        /// the first forced view; true when one handled it.
        /// </summary>
        public bool NavigateBack()
        {
            List<KeyValuePair<INavigationBackSupport, NavigationMode>> views;
            lock (_sync)
            {
                views = new List<KeyValuePair<INavigationBackSupport, NavigationMode>>(_views);
            }
            for (int i = views.Count - 1; i >= 0; i--)
            {
                if (views[i].Key.OnNavigateBack())
                {
                    return true;
                }
                if (views[i].Value == NavigationMode.Forced)
                {
                    return false;
                }
            }
            return false;
        }

        public string TopViewName
        {
            get
            {
                lock (_sync)
                {
                    return _views.Count > 0 ? _views[_views.Count - 1].Key.GetType().Name : "-";
                }
            }
        }

        /// <summary>
        /// The views from the top down, each with its mode.
        /// </summary>
        public override string ToString()
        {
            lock (_sync)
            {
                var names = new List<string>();
                for (int i = _views.Count - 1; i >= 0; i--)
                {
                    names.Add($"{_views[i].Key.GetType().Name} ({_views[i].Value})");
                }
                return string.Join(System.Environment.NewLine, names);
            }
        }
    }
}
