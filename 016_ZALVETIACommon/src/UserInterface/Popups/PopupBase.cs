using System;
using Evtero;
using Evtero.Content;
using Evtero.Scene.V2;
using Slots.Common;
using XLog;

namespace ZALVETIA.Common.UserInterface.Popups
{
    /// <summary>
    /// Base of the V2 popups: a view context (popups show over it) with a scene loaded by
    /// LoadScene. Initialize loads the scene, finds its nodes (InitializeComponents), places it
    /// (CenterPopup) and lets the popup finish (OnInitialized); SetShown reports it shown.
    /// </summary>
    public abstract class Popup : ViewContext, IPopup
    {
        protected static readonly Logger Log = LogManager.Default.GetLogger(nameof(Popup));

        /// <summary>
        /// The logger of the popup's own class.
        /// </summary>
        protected readonly Logger _log;

        /// <summary>
        /// The root the popup is shown with; the loaded scene sits in it.
        /// </summary>
        protected SceneObject _scene;

        /// <summary>
        /// The loaded scene, whose nodes the popup looks up.
        /// </summary>
        protected SceneObject _sceneObject;

        /// <summary>
        /// Set by the popups that handle their show state themselves; OnShow calls it there.
        /// </summary>
        public Action Show;

        public event Action Showed;

        protected Popup(SlotsGame game, IHierarchicContentManager contentManager)
            : base(game, contentManager, null)
        {
            _log = LogManager.Default.GetLogger(GetType().Name);
        }

        /// <summary>
        /// The name of the scene resource the popup loads.
        /// </summary>
        protected string SceneName { get; set; }

        public override SceneObject SceneObject => _scene ?? _sceneObject;

        public void Initialize()
        {
            LoadScene();
            InitializeComponents();
            CenterPopup();
            OnInitialized();
        }

        protected virtual void LoadScene()
        {
        }

        protected virtual void InitializeComponents()
        {
        }

        protected virtual void CenterPopup(bool force = false)
        {
        }

        /// <summary>
        /// On a portrait screen, a popup whose scene is wider than the screen is scaled down about
        /// its origin (where CenterPopup put it) to the screen's width.
        /// </summary>
        protected void CenterForPortrait(SceneObject sceneObject)
        {
            RectangleF screen = Game.DeviceScreen.LobbyCoordinateSystem;
            float width = _sceneObject.Size.Width;
            if (screen.Height <= screen.Width || width <= screen.Width)
            {
                return;
            }
            float scale = screen.Width / width;
            sceneObject.TransformModel.Scale = new Vector2D(scale, scale);
        }

        protected virtual void OnInitialized()
        {
        }

        public virtual void OnShow()
        {
        }

        public void SetShown()
        {
            OnShow();
            Showed?.Invoke();
        }

        /// <summary>
        /// The popup's close button (and back navigation) was used.
        /// </summary>
        protected virtual void OnClosePopupClicked()
        {
        }
    }
}
