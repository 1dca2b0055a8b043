using System;
using Evtero.Scene.V3;
using Slots.Common.Navigation;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Popups
{
    /// <summary>
    /// Base of the V3 popups: the control is its own content; Open reports the popup shown, and
    /// Close(result) hands the result to OnClosed once.
    /// </summary>
    public abstract class PopupV3Base<T> : UiControl, IPopupV3<T>, INavigationBackSupport, IChangeOrientationSupport
    {
        private bool _closed;

        public event Action OnOpened;

        public event Action<T> OnClosed;

        protected PopupV3Base(AbstractNode node)
            : base(node)
        {
        }

        public ContainerNode Content => this;

        public bool IsOpened { get; private set; }

        /// <summary>
        /// How the popup shows while the device is held upright: turned with it, or kept landscape.
        /// </summary>
        public virtual OrientationInPortrait OrientationInPortrait => OrientationInPortrait.Portrait;

        /// <summary>
        /// The back button closes the popup (with the result's default value).
        /// </summary>
        public virtual bool OnNavigateBack()
        {
            Close();
            return true;
        }

        public virtual void Open()
        {
            _closed = false;
            IsOpened = true;
            OnOpened?.Invoke();
        }

        /// <summary>
        /// Closes with the result's default value.
        /// </summary>
        public virtual void Close()
        {
            Close(default(T));
        }

        public virtual void Close(T result)
        {
            if (_closed)
            {
                return;
            }
            _closed = true;
            IsOpened = false;
            OnClosed?.Invoke(result);
        }
    }

    /// <summary>
    /// A V3 popup whose scene is placed by absolute position.
    /// </summary>
    public abstract class PopupV3<T> : PopupV3Base<T>
    {
        protected PopupV3(AbstractNode node)
            : base(node)
        {
        }
    }
}
