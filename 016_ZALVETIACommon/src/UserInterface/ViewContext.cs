/*
 * Shows popups and screens over a scene item and returns each one's result when it closes. Each
 * view is wrapped in a fade container that is added to the component manager on the game thread
 * and registered on the navigation stack. The container is removed again in a finally block, and
 * the view's close event is turned into the task being awaited. Two one-slot semaphores set the
 * order: forced popups hold _semaphoreForced for their whole show, while modal popups and screens
 * first wait for it to be free and then hold _semaphore, so only one modal shows at a time. Normal
 * popups take neither semaphore, and V3 content views are adapted through PopupBridge.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Utils;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.ShowingProcessors;
using Evtero;
using Evtero.Components;
using Evtero.Content;
using Evtero.Ext.Scene;
using Evtero.Models;
using Evtero.Scene.V2;
using Evtero.Scene.V2ToV3Migration;
using Evtero.Scene.V3;
using Evtero.Threading;
using Slots.Common;
using Slots.Common.Helpers;
using Slots.Common.Navigation;
using Slots.Common.Scene;
using Slots.Common.Scene.Components;
using Slots.Common.Utils;
using XLog;
namespace ZALVETIA.Common.UserInterface
{
    public abstract class ViewContext : SceneItem, IViewContext
	{
		private static readonly Logger Log = LogManager.Default.GetLogger(typeof(ViewContext).Name);

		/// <summary>
		/// Multiplier on the backdrop fade animated in ShowModalInternal.
		/// </summary>
		private const float Fade = 0.8f;

		/// <summary>
		/// Each fade container is added here when shown and removed in the matching finally block.
		/// </summary>
		private readonly IComponentManager _componentManager;

		/// <summary>
		/// Held while a modal popup or modal screen is showing, so a second one waits until the
		/// first closes.
		/// </summary>
		private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

		/// <summary>
		/// Held for the whole show of a forced popup; every modal entry point waits on it before
		/// taking _semaphore.
		/// </summary>
		private readonly SemaphoreSlim _semaphoreForced = new SemaphoreSlim(1);

		bool IViewContext.IsDisposed => base.IsDisposed;

		protected ViewContext(SlotsGame game, IHierarchicContentManager contentManager, IComponentManager componentManager)
			: base(game, contentManager)
		{
			_componentManager = componentManager;
			RegisterInstance();
		}

		private void RegisterInstance()
		{
		}

		/// <summary>
		/// Subclasses override this to handle back navigation; the base returns false.
		/// </summary>
		public virtual bool OnNavigateBack()
		{
			return false;
		}

		/// <summary>
		/// Takes and at once releases _semaphoreForced, so it completes only when no forced popup
		/// holds it; a cancelled token throws OperationCanceledException while waiting.
		/// </summary>
		public async Task WaitForcedForIdle(CancellationToken cancellationToken)
		{
			await _semaphoreForced.WaitAsync(cancellationToken);
			_semaphoreForced.Release();
		}

		/// <summary>
		/// The same acquire-then-release wait on _semaphore, completing once no modal popup or
		/// screen holds it.
		/// </summary>
		public async Task WaitForIdle(CancellationToken cancellationToken)
		{
			await _semaphore.WaitAsync(cancellationToken);
			_semaphore.Release();
		}

		/// <summary>
		/// Swallows only OperationCanceledException, so a popup ended by its token returns quietly;
		/// other exceptions still propagate.
		/// </summary>
		public async Task ShowModalSafe<T>(IPopup<T> popup, CancellationToken cancellationToken)
		{
			try
			{
				await ShowModal(popup, cancellationToken);
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// Holds _semaphoreForced from before showing until close, so later modals and forced
		/// popups queue behind it; it does not take _semaphore, so it can appear over a modal
		/// already showing. The popup is disposed after the semaphore is released, even if showing
		/// throws.
		/// </summary>
		public async Task<T> ShowModalForced<T>(IPopup<T> popup, CancellationToken cancellationToken = default)
		{
			await _semaphoreForced.WaitAsync(cancellationToken);
			try
			{
				T result = await ShowModalInternal(popup, TaskHelpers.FromEvent(delegate(Action<T> a)
				{
					popup.Close += a;
				}, delegate(Action<T> a)
				{
					popup.Close -= a;
				}, cancellationToken), delegate
				{
					popup.SetShown();
				}, Mode.Forced);
				return result;
			}
			finally
			{
				_semaphoreForced.Release();
				popup.Dispose();
			}
		}

		/// <summary>
		/// Waits for forced popups, then ShowModalWithCancellation reaches the holder overload of
		/// ShowModal, which also holds _semaphore for the show.
		/// </summary>
		public async Task<T> ShowModal<T>(IPopup<T> popup, CancellationToken cancellationToken = default)
		{
			await WaitForcedForIdle(cancellationToken);
			return await ShowModalWithCancellation(popup, cancellationToken);
		}

		/// <summary>
		/// Entry point for any scene object holder: waits until no forced popup is held, then
		/// ShowModalPopup holds _semaphore for the whole show.
		/// </summary>
		public virtual async Task<T> ShowModal<T>(ISceneObjectHolder sceneObjectHolder, Task<T> closeTask, Action addedCallback = null, Mode mode = Mode.Forced)
		{
			await WaitForcedForIdle(CancellationToken.None);
			return await ShowModalPopup(sceneObjectHolder, closeTask, addedCallback, mode);
		}

		/// <summary>
		/// Takes no semaphore, so it can overlap other popups. The close token is attached to the
		/// popup for the show, and the popup is disposed however showing ends. Its default mode is
		/// Normal, unlike the holder overload's Forced.
		/// </summary>
		public async Task<T> ShowNormal<T>(IPopup<T> popup, CancellationToken cancellationToken = default(CancellationToken), Mode mode = Mode.Normal)
		{
			if (popup == this)
			{
				throw new InvalidOperationException("Cannot show popup in itself");
			}
			using (popup.SetCloseToken(cancellationToken))
			{
				T result = default(T);
				try
				{
					result = await ShowNormal(popup, TaskHelpers.FromEvent(delegate(Action<T> a)
					{
						popup.Close += a;
					}, delegate(Action<T> a)
					{
						popup.Close -= a;
					}, cancellationToken), delegate
					{
						popup.SetShown();
					}, mode);
				}
				finally
				{
					popup.Dispose();
				}
				return result;
			}
		}

		/// <summary>
		/// After the forced wait it holds _semaphore, adds the screen under a fade container in
		/// Forced mode and hides this context's own scene object. Cancellation of closeTask is
		/// swallowed. The finally block restores visibility, unregisters, detaches and disposes the
		/// screen on the game thread, then releases _semaphore.
		/// </summary>
		public virtual async Task ShowModalScreen(IScreen screen, Task closeTask)
		{
			await WaitForcedForIdle(CancellationToken.None);
			await _semaphore.WaitAsync();
			FadeSceneObject fadeSceneObject = new FadeSceneObject(screen.SceneObject.Game, 1f);
			screen.SceneObject.Game.Platform.GameThreadEnvironment.Marshal(delegate
			{
				_componentManager.Add(fadeSceneObject, new ComponentOption
				{
					Mode = Mode.Forced
				});
				fadeSceneObject.AddChild(screen.SceneObject);
			});
			Static.NavigationStack.RegisterView(screen, NavigationMode.Forced);
			SceneObject.Hidden = true;
			try
			{
				await closeTask;
			}
			catch (OperationCanceledException)
			{
			}
			finally
			{
				screen.SceneObject.Game.Platform.GameThreadEnvironment.Marshal(delegate
				{
					SceneObject.Hidden = false;
					Static.NavigationStack.UnregisterView(screen);
					fadeSceneObject.RemoveChild(screen.SceneObject);
					_componentManager.Remove(fadeSceneObject);
					screen.Dispose();
				});
				_semaphore.Release();
			}
		}

		/// <summary>
		/// Goes through the holder ShowModal overload, so it waits for forced popups and holds
		/// _semaphore. Cancelling the token calls popup.Close with result, which is still default
		/// because it is only assigned after the show returns.
		/// </summary>
		[Obsolete]
		public async Task<T> ShowModalPopupV3Async<T>(IContentViewWithResult<T> popup, CancellationToken token, INodeShowingProcessorsBuilder builder = null)
		{
			T result = default(T);
			using (token.Register(delegate
			{
				popup.Close(result);
			}))
			{
				PopupBridge<T> bridge = new PopupBridge<T>(popup);
				try
				{
					result = await ShowModal(bridge, TaskHelpers.FromEvent(delegate(Action<T> a)
					{
						popup.OnClosed += a;
					}, delegate(Action<T> a)
					{
						popup.OnClosed -= a;
					}, token), delegate
					{
						popup.Open();
					});
				}
				finally
				{
					// Disposes only the wrapper scene object; the popup itself is not disposed
					// here.
					bridge.Dispose();
				}
				return result;
			}
		}

		/// <summary>
		/// Same flow as ShowModalPopupV3Async but through the holder ShowNormal, so no semaphore is
		/// taken; the mode defaults to Forced for the component and the navigation registration.
		/// </summary>
		public async Task<T> ShowPopupV3Async<T>(IContentViewWithResult<T> popup, CancellationToken token, INodeShowingProcessorsBuilder builder = null)
		{
			T result = default(T);
			using (token.Register(delegate
			{
				popup.Close(result);
			}))
			{
				PopupBridge<T> bridge = new PopupBridge<T>(popup);
				try
				{
					result = await ShowNormal(bridge, TaskHelpers.FromEvent(delegate(Action<T> a)
					{
						popup.OnClosed += a;
					}, delegate(Action<T> a)
					{
						popup.OnClosed -= a;
					}, token), delegate
					{
						popup.Open();
					});
				}
				finally
				{
					bridge.Dispose();
				}
				return result;
			}
		}

		/// <summary>
		/// Screen counterpart for V3 views: waits for forced popups, holds _semaphore, puts
		/// screen.Content under a FadeWidgetNode in Forced mode, opens it and hides this context
		/// until OnClosed fires. A cancelled wait is swallowed and returns default(T). The finally
		/// block releases processors, restores visibility and navigation and removes the fade node;
		/// the screen itself is not disposed here.
		/// </summary>
		public async Task<T> ShowModalScreenV3Async<T>(IContentViewWithResult<T> screen, CancellationToken cancellationToken, INodeShowingProcessorsBuilder builder = null)
		{
			await WaitForcedForIdle(CancellationToken.None);
			await _semaphore.WaitAsync();
			FadeWidgetNode fadeSceneObject = new FadeWidgetNode(screen.Content.Game, 1f);
			// The builder's processors, where one is given, show the screen: its scale, its fade
			// container's fade and the canvas under it (this context), all undone as it closes.
			NodeShowingProcessors processors = builder?.Get();
			screen.Content.Game.Platform.GameThreadEnvironment.Marshal(delegate
			{
				_componentManager.Add(fadeSceneObject, new ComponentOption
				{
					Mode = Mode.Forced
				});
				fadeSceneObject.AddChild(screen.Content);
				processors?.ScaleProcessor.Process(screen.Content);
				processors?.FadeProcessor.Process(fadeSceneObject);
				processors?.CanvasProcessor.Process(SceneObject);
			});
			screen.Open();
			Static.NavigationStack.RegisterView(screen as INavigationBackSupport, NavigationMode.Forced);
			SceneObject.Hidden = true;
			T result = default(T);
			try
			{
				result = await TaskHelpers.FromEvent(delegate(Action<T> a)
				{
					screen.OnClosed += a;
				}, delegate(Action<T> a)
				{
					screen.OnClosed -= a;
				}, cancellationToken);
			}
			catch (OperationCanceledException)
			{
			}
			finally
			{
				screen.Content.Game.Platform.GameThreadEnvironment.Marshal(delegate
				{
					processors?.ReleaseAll();
					SceneObject.Hidden = false;
					Static.NavigationStack.UnregisterView(screen as INavigationBackSupport);
					_componentManager.Remove(fadeSceneObject);
				});
				_semaphore.Release();
			}
			return result;
		}

		/// <summary>
		/// Holds _semaphoreForced for the whole show like ShowModalForced, but shows through
		/// ShowNormal, so _semaphore is not taken; cancellation closes the popup with the default
		/// result.
		/// </summary>
		public async Task<T> ShowForcedV3Async<T>(IContentViewWithResult<T> popup, CancellationToken cancellationToken, INodeShowingProcessorsBuilder builder = null)
		{
			await _semaphoreForced.WaitAsync(cancellationToken);
			try
			{
				T result = default(T);
				using (cancellationToken.Register(delegate
				{
					popup.Close(result);
				}))
				{
					PopupBridge<T> bridge = new PopupBridge<T>(popup);
					try
					{
						result = await ShowNormal(bridge, TaskHelpers.FromEvent(delegate(Action<T> a)
						{
							popup.OnClosed += a;
						}, delegate(Action<T> a)
						{
							popup.OnClosed -= a;
						}, cancellationToken), delegate
						{
							popup.Open();
						});
					}
					finally
					{
						bridge.Dispose();
					}
					return result;
				}
			}
			finally
			{
				_semaphoreForced.Release();
			}
		}

		/// <summary>
		/// Shared core of every popup path. It wraps the object in a fade container tagged with the
		/// mode name and adds it in that mode on the game thread, then runs addedCallback and
		/// animates scale and fade. It registers the holder for back navigation as Forced or Normal
		/// by mode and returns closeTask's result. The finally block unregisters and removes the
		/// container on the game thread, and the animators are disposed once closeTask ends.
		/// </summary>
		private async Task<T> ShowModalInternal<T>(ISceneObjectHolder sceneObjectHolder, Task<T> closeTask, Action addedCallback = null, Mode mode = Mode.Forced)
		{
			SceneObject sceneObject = sceneObjectHolder.SceneObject;
			FadeSceneObject fadeSceneObject = new FadeSceneObject(sceneObject.Game, 1f);
			sceneObject.Game.Platform.GameThreadEnvironment.Marshal(delegate
			{
				fadeSceneObject.Tags = new Dictionary<string, object> { { "Tag", mode.ToString() } };
				_componentManager.Add(fadeSceneObject, new ComponentOption
				{
					Mode = mode
				});
				fadeSceneObject.AddChild(sceneObject);
			});
			// Typically SetShown or Open on the popup being shown.
			if (addedCallback != null)
			{
				addedCallback();
			}
			using (Animator scaleAnimator = new Animator())
			{
				using (Animator fadeAnimator = new Animator())
				{
					// Starts from the current X scale and writes the same value to both axes, so a
					// non-uniform scale becomes uniform.
					float startScale = GetTransformModel(sceneObject).Scale.X;
					scaleAnimator.LinearInterpolation(200f, 0.3f, startScale, delegate(float f)
					{
						GetTransformModel(sceneObject).Scale = new Vector2D(f, f);
					});
					// Each animated value is scaled by Fade: an animated 0.5 sets the container
					// fade to 0.4.
					fadeAnimator.LinearInterpolation(200f, 0.3f, 1f, delegate(float f)
					{
						fadeSceneObject.Fade = Fade * f;
					});
					try
					{
						// The holder is cast with as, so one that does not implement
						// INavigationBackSupport is registered as null.
						Static.NavigationStack.RegisterView(sceneObjectHolder as INavigationBackSupport, (mode == Mode.Forced) ? NavigationMode.Forced : NavigationMode.Normal);
						return await closeTask;
					}
					finally
					{
						sceneObject.Game.Platform.GameThreadEnvironment.Marshal(delegate
						{
							Static.NavigationStack.UnregisterView(sceneObjectHolder as INavigationBackSupport);
							fadeSceneObject.RemoveChild(sceneObject);
							_componentManager.Remove(fadeSceneObject);
						});
					}
				}
			}
		}

		/// <summary>
		/// Attaches the close token, turns the Close event into the result task and shows through
		/// the holder ShowModal overload in Forced mode, disposing the popup afterwards.
		/// </summary>
		private async Task<T> ShowModalWithCancellation<T>(IPopup<T> popup, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (popup == this)
			{
				throw new InvalidOperationException("Cannot show popup in itself");
			}
			using (popup.SetCloseToken(cancellationToken))
			{
				T result = default(T);
				try
				{
					result = await ShowModal(popup, TaskHelpers.FromEvent(delegate(Action<T> a)
					{
						popup.Close += a;
					}, delegate(Action<T> a)
					{
						popup.Close -= a;
					}, cancellationToken), delegate
					{
						popup.SetShown();
					}, Mode.Forced);
				}
				finally
				{
					popup.Dispose();
				}
				return result;
			}
		}

		/// <summary>
		/// Takes _semaphore before showing; ShowModalGenericPopup releases it when the show ends,
		/// so the two must stay paired.
		/// </summary>
		private async Task<T> ShowModalPopup<T>(ISceneObjectHolder sceneObjectHolder, Task<T> closeTask, Action addedCallback = null, Mode mode = Mode.Forced)
		{
			await _semaphore.WaitAsync();
			return await ShowModalGenericPopup(sceneObjectHolder, closeTask, addedCallback, mode);
		}

		/// <summary>
		/// Releasing in finally means a failing or cancelled close task still lets the next modal
		/// proceed.
		/// </summary>
		private async Task<T> ShowModalGenericPopup<T>(ISceneObjectHolder sceneObjectHolder, Task<T> closeTask, Action addedCallback = null, Mode mode = Mode.Forced)
		{
			try
			{
				return await ShowModalInternal(sceneObjectHolder, closeTask, addedCallback, mode);
			}
			finally
			{
				_semaphore.Release();
				Log.Trace("Showing modal screen... Completed. Semaphore released");
			}
		}

		/// <summary>
		/// The base version takes no semaphore and passes straight to ShowModalInternal.
		/// </summary>
		public virtual async Task<T> ShowNormal<T>(ISceneObjectHolder sceneObjectHolder, Task<T> closeTask, Action addedCallback = null, Mode mode = Mode.Forced)
		{
			return await ShowModalInternal(sceneObjectHolder, closeTask, addedCallback, mode);
		}

		/// <summary>
		/// Picks the transform the scale animation acts on. SceneObject2Node is itself a
		/// SceneObject, since PopupBridge stores one as its SceneObject, so it is tested before the
		/// plain SceneObject case to reach the wrapped node's transform. Any other type throws
		/// ArgumentException.
		/// </summary>
		private TransformModel GetTransformModel(GameComponent gameComponent)
		{
			if (gameComponent is SceneObject2Node sceneObject2Node)
			{
				return sceneObject2Node.Node.TransformModel;
			}
			if (gameComponent is Node2SceneObject node2SceneObject)
			{
				return node2SceneObject.SceneObject.TransformModel;
			}
			if (gameComponent is SceneObject sceneObject)
			{
				return sceneObject.TransformModel;
			}
			if (gameComponent is AbstractNode abstractNode)
			{
				return abstractNode.TransformModel;
			}
			throw new ArgumentException($"Can not cast.{gameComponent} in '{"GetTransformModel"}'");
		}

		/// <summary>
		/// Adapts a V3 content view to ISceneObjectHolder by wrapping it in a SceneObject2Node and
		/// forwards back navigation to the view; the view is cast as AbstractNode, so a non-node
		/// view gives the wrapper null.
		/// </summary>
		private class PopupBridge<T> : ISceneObjectHolder, INavigationBackSupport, IDisposable
		{
			private readonly IContentViewWithResult<T> _popup;

			public SceneObject SceneObject { get; }

			public PopupBridge(IContentViewWithResult<T> popup)
			{
				_popup = popup;
				SceneObject = new SceneObject2Node(popup.Content.Game, popup as AbstractNode);
			}

			public bool OnNavigateBack()
			{
				return (_popup as INavigationBackSupport).OnNavigateBack();
			}

			/// <summary>
			/// Disposes the wrapper only; the view stays with the caller.
			/// </summary>
			public void Dispose()
			{
				SceneObject.Dispose();
			}
		}
	}
}
