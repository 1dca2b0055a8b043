using System;
using System.Collections.Generic;
using Evtero.Scene.V3;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;
using ZALVETIA.Common.UserInterface.Tooltips.Abstract;
using Slots.Common.Screen;

namespace ZALVETIA.Common.Model.Challenges.Chase
{
	/// <summary>
	/// Represents the chase tooltip controller.
	/// </summary>
	/// <typeparam name="T">
	/// Type of UI tooltip control.
    /// </typeparam>
    public class ChallengeChaseTooltipController<T> : TooltipControllerWithAutoCloseBase<T> where T : ChallengeChaseTooltipUiControlBase
    {
		/// <summary>
		/// The <see cref="_controlFactory"/> field.
		/// </summary>
        readonly private IUiControlFactory _controlFactory;

		/// <summary>
		/// The <see cref="_tooltipHolder"/> field.
		/// </summary>
        private ContainerNode _tooltipHolder;

		/// <summary>
		/// The <see cref="_needAutoClose"/> field.
		/// </summary>
        private bool _needAutoClose = true;

		/// <summary>
		/// The <see cref="_lastScoresData"/> field.
		/// </summary>
        private IList<ChallengeScoresData> _lastScoresData;

		/// <summary>
		/// The <see cref="_basePath"/> field.
		/// </summary>
        private string _basePath;

		/// <summary>
		/// Occurs when the tooltip is hidden.
		/// </summary>
		public event Action OnTooltipHide;

		/// <inheritdoc/>
        protected override bool NeedAutoClose
        {
            // Controlled by Initialize and true by default, so tooltips close on their own unless
            // told otherwise.
            get { return _needAutoClose; }
        }

		/// <inheritdoc/>
		protected override CloseTooltipType CloseOnTooltipClickType
        {
            // Clicking the tooltip both closes it and passes the click on.
            get { return CloseTooltipType.CloseAndHandleClick; }
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="ZALVETIA.Common.Model.Challenges.Chase.ChallengeChaseTooltipController{T}"/> class.
		/// </summary>
		/// <param name="controlFactory">Control factory.</param>
        public ChallengeChaseTooltipController(IUiControlFactory controlFactory)
        {
            _controlFactory = controlFactory;
        }

		/// <summary>
		/// Initialize the specified parentScene, tooltipHolder and needAutoClose.
		/// </summary>
		/// <param name="parentScene">Parent scene.</param>
		/// <param name="tooltipHolder">Tooltip holder.</param>
		/// <param name="needAutoClose">Need auto close.</param>
        public void Initialize(ControlNode parentScene, ContainerNode tooltipHolder, bool needAutoClose = true)
        {
            // Initialize must run before the first show, because InitializeSceneAsync adds the
            // scene to _tooltipHolder.
            ParentScene = parentScene;
            _tooltipHolder = tooltipHolder;
            _needAutoClose = needAutoClose;
        }

		/// <summary>
		/// Initializes the scene async.
		/// </summary>
		/// <returns>The scene async.</returns>
		protected async override System.Threading.Tasks.Task<T> InitializeSceneAsync()
        {
            // SetBasePath must be called before the scene is first created, because the factory
            // loads the control from _basePath.
            T scene = await _controlFactory.CreateAndInitializeAsync<T>(_basePath);
            _tooltipHolder.AddChild(scene);
            return scene;
        }

		/// <summary>
		/// Sets the base path.
		/// </summary>
		/// <param name="basePath">Base path.</param>
        public void SetBasePath(string basePath)
        {
            // Changing the path affects only scenes created after the call.
            _basePath = basePath;
        }

		/// <summary>
		/// Show the specified scoresData.
		/// </summary>
		/// <param name="scoresData">Scores data.</param>
        public void Show(IList<ChallengeScoresData> scoresData)
        {
            // The data is stored first, because ShowStateAsync reads _lastScoresData once the show
            // starts.
            _lastScoresData = scoresData;
            // The returned task is not awaited, so Show returns before the tooltip is visible and
            // errors do not reach the caller.
            ShowAsync();
        }

		/// <summary>
		/// Hide this instance.
		/// </summary>
        protected override void OnHide()
        {
            // The base hide logic runs before subscribers are notified.
            base.OnHide();
            if (OnTooltipHide != null)
            {
                OnTooltipHide();
            }
        }

		/// <summary>
		/// Shows the state async.
		/// </summary>
		/// <returns>The state async.</returns>
		/// <param name="tooltipScene">Tooltip scene.</param>
        protected override System.Threading.Tasks.Task ShowStateAsync(T tooltipScene)
        {
            // Shows whatever data was passed to the most recent Show call.
            return tooltipScene.ShowAsync(_lastScoresData);
        }

		/// <summary>
		/// Hide the specified tooltipScene.
		/// </summary>
		/// <param name="tooltipScene">Tooltip scene.</param>
        protected override void HideState(T tooltipScene)
        {
            tooltipScene.Hide();
        }
	}
}
