using System;
using System.Threading.Tasks;
using Evtero.Events;
using Evtero.Events.Filters;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.Tooltips.Abstract
{
    /// <summary>
    /// How a tap on the parent scene closes a shown tooltip.
    /// </summary>
    public enum CloseTooltipType
    {
        /// <summary>
        /// The tooltip closes and the tap goes on to the scene, as if the tooltip were not there.
        /// </summary>
        CloseAndHandleClick,

        /// <summary>
        /// The tooltip closes and the tap ends there.
        /// </summary>
        Close
    }

    /// <summary>
    /// Where a tooltip stands.
    /// </summary>
    public enum TooltipState
    {
        Hidden,
        Shown
    }

    /// <summary>
    /// Shows a tooltip control: builds its scene the first time, fills it, plays its show state and,
    /// where asked, hides it once that state is over. While it shows, a tap on the parent scene
    /// closes it.
    /// </summary>
    public abstract class TooltipControllerWithAutoCloseBase<T> : IDisposable where T : AbstractNode
    {
        private readonly TapCloseFilter _tapFilter;
        private T _tooltipScene;
        private int _showing;

        protected TooltipControllerWithAutoCloseBase()
        {
            _tapFilter = new TapCloseFilter(this);
        }

        /// <summary>
        /// The scene whose taps close the tooltip.
        /// </summary>
        protected ContainerNode ParentScene { get; set; }

        /// <summary>
        /// Whether the tooltip hides by itself once its show state is over.
        /// </summary>
        protected abstract bool NeedAutoClose { get; }

        protected abstract CloseTooltipType CloseOnTooltipClickType { get; }

        public TooltipState State { get; private set; } = TooltipState.Hidden;

        protected abstract Task<T> InitializeSceneAsync();

        protected virtual void InitializeDataInTooltip(T tooltipScene)
        {
        }

        /// <summary>
        /// Plays the show state; the task ends when the tooltip has been shown long enough.
        /// </summary>
        protected abstract Task ShowStateAsync(T tooltipScene);

        protected abstract void HideState(T tooltipScene);

        public async Task ShowAsync()
        {
            int showing = ++_showing;
            if (_tooltipScene == null || _tooltipScene.IsDisposed)
            {
                _tooltipScene = await InitializeSceneAsync();
            }
            InitializeDataInTooltip(_tooltipScene);
            State = TooltipState.Shown;
            if (ParentScene != null)
            {
                ParentScene.EventFilters.Remove(_tapFilter);
                ParentScene.EventFilters.Add(_tapFilter);
            }
            await ShowStateAsync(_tooltipScene);
            // A later show restarts the time; only the last one closes the tooltip.
            if (NeedAutoClose && showing == _showing && State == TooltipState.Shown)
            {
                Hide();
            }
        }

        public void Hide()
        {
            if (State == TooltipState.Hidden)
            {
                return;
            }
            State = TooltipState.Hidden;
            ParentScene?.EventFilters.Remove(_tapFilter);
            if (_tooltipScene != null && !_tooltipScene.IsDisposed)
            {
                HideState(_tooltipScene);
            }
            OnHide();
        }

        protected virtual void OnHide()
        {
        }

        /// <summary>
        /// Lets the parent scene's taps go and forgets the tooltip's scene; a show still running
        /// no longer closes it.
        /// </summary>
        public void Dispose()
        {
            _showing++;
            State = TooltipState.Hidden;
            ParentScene?.EventFilters.Remove(_tapFilter);
            _tooltipScene = null;
        }

        private sealed class TapCloseFilter : AbstractEventFilter
        {
            private readonly TooltipControllerWithAutoCloseBase<T> _owner;

            public TapCloseFilter(TooltipControllerWithAutoCloseBase<T> owner)
            {
                _owner = owner;
                Active = true;
            }

            public override bool FilterEvent(IEventListener listener, Event e)
            {
                if (!(e is TapEvent))
                {
                    return false;
                }
                _owner.Hide();
                return _owner.CloseOnTooltipClickType == CloseTooltipType.Close;
            }
        }
    }
}
