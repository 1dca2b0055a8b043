/*
 * Declares the view context that shows popups, screens and scene object holders, with each show
 * call awaitable. The IPopup<T> overloads take a popup directly, while the holder overloads take a
 * close task supplied by the caller. The V3 family takes IContentViewWithResult<T> and an optional
 * showing-processors builder. ShowModalSnapshotPopupV3Async has a default body that forwards its
 * three arguments unchanged to ShowModalPopupV3Async, so implementers get that behavior unless
 * they override it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.ShowingProcessors;
using Slots.Common.Navigation;
using Slots.Common.Scene;
using Slots.Common.Scene.Components;

namespace ZALVETIA.Common.UserInterface
{
    public interface IViewContext : ISceneItem, ISceneObjectHolder
    {
        bool IsDisposed { get; }

        Task WaitForIdle(CancellationToken cancellationToken);

        /// <summary>
        /// Unlike ShowModal, it returns a plain Task rather than the popup's result, and it
        /// requires a cancellation token.
        /// </summary>
        Task ShowModalSafe<T>(IPopup<T> popup, CancellationToken cancellationToken);

        /// <summary>
        /// The default new CancellationToken() equals CancellationToken.None, a token that cannot
        /// be canceled.
        /// </summary>
        Task<T> ShowModalForced<T>(IPopup<T> popup, CancellationToken cancellationToken = new CancellationToken());

        Task<T> ShowModal<T>(IPopup<T> popup, CancellationToken cancellationToken = new CancellationToken());

        Task<T> ShowNormal<T>(IPopup<T> popup, CancellationToken cancellationToken = new CancellationToken(),
            Mode mode = Mode.Normal);

        /// <summary>
        /// Takes the close task from the caller and returns a Task&lt;T&gt;; mode defaults to Modal
        /// here but to Normal on the matching ShowNormal overload.
        /// </summary>
        Task<T> ShowModal<T>(ISceneObjectHolder sceneObjectHolder, Task<T> closeTask, Action addedCallback = null,
            Mode mode = Mode.Modal);

        Task<T> ShowNormal<T>(ISceneObjectHolder sceneObjectHolder, Task<T> closeTask, Action addedCallback = null,
            Mode mode = Mode.Normal);

        Task ShowModalScreen(IScreen screen, Task closeTask);

        Task<T> ShowModalPopupV3Async<T>(IContentViewWithResult<T> popup, CancellationToken cancellationToken,
            INodeShowingProcessorsBuilder builder = null);

        Task<T> ShowPopupV3Async<T>(IContentViewWithResult<T> popup, CancellationToken cancellationToken,
            INodeShowingProcessorsBuilder builder = null);

        /// <summary>
        /// A modal popup over a still picture of what it covers, as the machines' wheels and choices show theirs: the
        /// renderer's picture is the engine's; here it is the modal popup over the screen as it stands.
        /// </summary>
        Task<T> ShowModalSnapshotPopupV3Async<T>(IContentViewWithResult<T> popup, CancellationToken cancellationToken,
            INodeShowingProcessorsBuilder builder = null) => ShowModalPopupV3Async(popup, cancellationToken, builder);

        Task<T> ShowModalScreenV3Async<T>(IContentViewWithResult<T> popup, CancellationToken cancellationToken,
            INodeShowingProcessorsBuilder builder = null);

        Task<T> ShowForcedV3Async<T>(IContentViewWithResult<T> popup, CancellationToken cancellationToken,
            INodeShowingProcessorsBuilder builder = null);
    }
}
