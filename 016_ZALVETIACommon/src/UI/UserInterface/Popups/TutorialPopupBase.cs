/*
 * Abstract tutorial popup that hosts a swipe table of pages. Each page view is created by the page
 * factory from the cell's column. Next and previous availability is routed to virtual hooks that
 * are empty here, and subclasses raise the click events through ClickNextButton and
 * ClickPreviousButton. The table exists only after CreateTable, so SetSwipeDuration has to come
 * after it, and Dispose disposes the table only if it was created.
 */
using Evtero;
using Evtero.MVC;
using Evtero.Scene.V3;
using Slots.Common.Models;
using Slots.Common.Scene;
using Slots.Common.Screen;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Widgets.SwipeTable;

namespace ZALVETIA.Common.UI.UserInterface.Popups
{
    public abstract class TutorialPopupBase<TPage, TResult> : PopupV3Base<TResult>, IRewindOneNavigationControl where TPage: ScrollItemUiControl
    {
        /// <summary>
        /// Raised only by ClickNextButton and ClickPreviousButton. They start with no subscribers,
        /// which is why those methods invoke them with ?.
        /// </summary>
        public event System.Action NextClicked;
        public event System.Action PreviousClicked;
        private readonly ScreenManager _screenManager;
        private readonly ITutorialPageFactory _pageFactory;
        private SwipeTable _swipeTable;

        protected TutorialPopupBase(ContainerNode node, ScreenManager screenManager, ITutorialPageFactory pageFactory) : base(node)
        {
            _screenManager = screenManager;
            _pageFactory = pageFactory;
        }

        /// <summary>
        /// Translates the flag into the two virtual hooks, which do nothing unless a subclass
        /// overrides them.
        /// </summary>
        public void SetNextState(bool isEnabled)
        {
            if (isEnabled)
            {
                EnableNextButton();
            }
            else
            {
                DisableNextButton();
            }
        }

        public void SetPreviousState(bool isEnabled)
        {
            if (isEnabled)
            {
                EnablePreviousButton();
            }
            else
            {
                DisablePreviousButton();
            }
        }

        /// <summary>
        /// Uses the cell's column as the page number passed to the factory.
        /// </summary>
        protected ScrollItemUiControl CreateUiControl(Index index)
        {
            return _pageFactory.GetPage<TPage>(index.Column);
        }

        protected void CreateTable<TDataType, TViewType>(IScrollControlsBehavior controlsBehavior, Size itemSize,
            ContainerNode container, int pagesCount)
            where TDataType : class
            where TViewType : IDataView<TDataType>
        {
            // The data type is bound to the view type, and CreateUiControl is registered as that
            // view's factory before the table is built, so the table's pages come from
            // _pageFactory.
            var viewFactory = new DataViewByIndexBinding();
            viewFactory.Bind<TDataType, TViewType>();
            viewFactory.RegisterViewFactory<TViewType>(CreateUiControl);
            _swipeTable = new SwipeTableTutorial(_screenManager, _sceneObject.Game, viewFactory, controlsBehavior, itemSize, pagesCount, false);
            // The table is initialized before its scene view is added to the container.
            _swipeTable.Initialize();
            container.AddChild(_swipeTable.SceneView);
        }

        protected void SetSwipeDuration(int durationInMilliseconds)
        {
            // _swipeTable is null until CreateTable runs, so calling this earlier throws.
            _swipeTable.SetSwipeDuration(durationInMilliseconds);
        }

        /// <summary>
        /// Empty by default, as are the three hooks below. Subclasses override them to change the
        /// button visuals.
        /// </summary>
        protected virtual void EnableNextButton()
        {
        }

        protected virtual void DisableNextButton()
        {
        }

        protected virtual void EnablePreviousButton()
        {
        }

        protected virtual void DisablePreviousButton()
        {
        }

        protected void ClickNextButton()
        {
            NextClicked?.Invoke();
        }

        protected void ClickPreviousButton()
        {
            PreviousClicked?.Invoke();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The ?. covers a popup on which CreateTable was never called.
                _swipeTable?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
