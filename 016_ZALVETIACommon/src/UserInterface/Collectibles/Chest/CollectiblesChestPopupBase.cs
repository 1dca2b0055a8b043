/*
 * Base for a popup that shows pages in a swipe table and relays next and previous navigation.
 * CreateTable binds the data type to the view type, builds each view through the page factory,
 * initializes the table, subscribes to its page changes and adds its view to the given container.
 * SetNextState and SetPreviousState dispatch to empty virtual hooks that subclasses override to
 * show button states. ClickNextButton and ClickPreviousButton raise NextClicked and
 * PreviousClicked.
 */
using System;
using Evtero;
using Evtero.MVC;
using Index = Evtero.MVC.Index;
using Evtero.Scene.V3;
using Slots.Common.Models;
using Slots.Common.Scene;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Widgets.SwipeTable;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Collectibles.Chest
{
	public abstract class CollectiblesChestPopupBase<TPage, TResult> : PopupV3Layout<TResult>,
		IRewindOneNavigationControl where TPage : ScrollItemUiControl
	{
		public event Action NextClicked;
		public event Action PreviousClicked;

		private readonly ScreenManager _screenManager;
		private readonly ITutorialPageFactory _pageFactory;
		private SwipeTable _swipeTable;

		protected CollectiblesChestPopupBase(ContainerNode node, ScreenManager screenManager, ITutorialPageFactory pageFactory) : base(node)
		{
			_screenManager = screenManager;
			_pageFactory = pageFactory;
		}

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

		protected ScrollItemUiControl CreateUiControl(Index index)
		{
			// The page is chosen by the index's column alone; the row plays no part.
			return _pageFactory.GetPage<TPage>(index.Column);
		}

		protected void CreateTable<TDataType, TViewType>(IScrollControlsBehavior controlsBehavior,
			Size itemSize, ContainerNode container, int pagesCount)
				where TDataType : class
				where TViewType : IDataView<TDataType>
		{
			var viewBinding = new DataViewByIndexBinding();
			viewBinding.Bind<TDataType, TViewType>();
			viewBinding.RegisterViewFactory<TViewType>(CreateUiControl);

			_swipeTable = new SwipeTable(_sceneObject.Game, viewBinding, controlsBehavior, itemSize, pagesCount, false);
			_swipeTable.Initialize();

			_swipeTable.PageChanged += SwipeTableOnPageChanged;

			container.AddChild(_swipeTable.SceneView);
		}

		/// <summary>
		/// Empty hook, called with the swipe direction whenever the table reports a page change.
		/// </summary>
		protected virtual void SwipeTableOnPageChanged(PageChangedDirection direction)
		{
		}

		/// <summary>
		/// Requires CreateTable first; before that _swipeTable is null and this call throws.
		/// </summary>
		protected void SetSwipeDuration(int durationInMilliseconds)
		{
			_swipeTable.SetSwipeDuration(durationInMilliseconds);
		}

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
			// The null-conditional invoke makes a click with no subscribers a no-op.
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
				// Null-conditional because the table exists only after CreateTable has run.
				_swipeTable?.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
