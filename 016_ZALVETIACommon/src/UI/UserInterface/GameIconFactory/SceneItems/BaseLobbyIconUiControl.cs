/*
 * Builds a machine's lobby icon from a scene template. InitializeComponents finds the holders and
 * texts. Load collects the overlay nodes by name and hides them. SetButton puts the machine's
 * button in. All overlays share one dictionary keyed by node id: IconOverlay values use their enum
 * name, and the lock, lock title, jackpot, jackpot mission and golden nodes use fixed ids. Showing
 * or hiding a name the template lacks does nothing. The lock title can be detached into its own
 * control and moved onto another icon, and download bars are added to the progress holder and
 * registered with the downloading state.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.API.Model.Challenges;
using Slots.Common.API.Model.LobbyService.Games;
using Slots.Common.Screen;
using ZALVETIA.Common.UserInterface.GameIconFactory;
using ZALVETIA.Common.UserInterface.GameIconFactory.SceneItems;
using ZALVETIA.Common.UserInterface.Lobby.Items.BigIcons;

namespace ZALVETIA.Common.UI.UserInterface.GameIconFactory.SceneItems
{
    /// <summary>
    /// A machine's icon in the lobby, built from its template: the machine's button goes into the
    /// template's ButtonHolder, and each overlay is the template's node of the overlay's name
    /// (New, Featured, Lock, Jackpot, ...), shown while the overlay is on. Download bars go into
    /// ProgressHolder.
    /// </summary>
    public abstract class BaseLobbyIconUiControl : UiControl, ILobbyIconUiControlWithImageItem
    {
        /// <summary>
        /// Node ids in the template for overlays that have no IconOverlay value; Load registers
        /// them alongside the enum ones.
        /// </summary>
        private const string Lock = "Lock";
        private const string LockTitle = "LockTitle";
        private const string Jackpot = "Jackpot";
        private const string JackpotMission = "JackpotMission";
        private const string Golden = "Golden";

        /// <summary>
        /// Overlay id to node, holding only ids the template actually has, so HasOverlay and Show
        /// can test membership instead of searching the scene each time.
        /// </summary>
        private readonly Dictionary<string, AbstractNode> _overlays = new Dictionary<string, AbstractNode>();
        protected ContainerNode _buttonHolder;
        protected ContainerNode _backgroundHolder;
        protected ContainerNode _progressHolder;
        protected BitmapTextNode _lockLevelText;
        protected BitmapTextNode _jackpotText;

        protected BaseLobbyIconUiControl(AbstractNode root) : base(root)
        {
        }

        public AbstractNode Node => this;

        public ButtonNode Button { get; private set; }

        public ContainerNode BackgroundHolder => _backgroundHolder;

        /// <summary>
        /// Finds the template's overlays and hides them: an icon starts with none on.
        /// </summary>
        public void Load()
        {
            // Cleared first so that a repeated Load rebuilds the map and drops nodes from an
            // earlier pass.
            _overlays.Clear();
            foreach (IconOverlay overlay in System.Enum.GetValues(typeof(IconOverlay)))
            {
                AddOverlayNode(overlay.ToString());
            }
            foreach (var name in new[] { Lock, LockTitle, Jackpot, JackpotMission, Golden })
            {
                AddOverlayNode(name);
            }
        }

        private void AddOverlayNode(string name)
        {
            // A missing node is skipped, which lets templates carry only the overlays they use.
            var node = _sceneObject.FindById(name);
            if (node != null)
            {
                // Hidden on registration: every registered overlay starts off until an Add call
                // turns it on.
                node.Visible = false;
                _overlays[name] = node;
            }
        }

        /// <summary>
        /// Puts the machine's button into the icon; an icon whose template holds its own button
        /// (control null) keeps that one.
        /// </summary>
        public virtual void SetButton(GameIconUiControl control)
        {
            // With a control, its button is reparented into the holder and becomes this icon's
            // Button; otherwise the template's own "Button" node is used.
            if (control != null)
            {
                _buttonHolder.AddChild(control);
                Button = control.Button;
            }
            else
            {
                Button = _sceneObject.FindById<ButtonNode>("Button");
            }
        }

        /// <summary>
        /// True only when the template has the overlay and it is currently visible, so an overlay
        /// the template lacks reads as off.
        /// </summary>
        public bool HasOverlay(string name) => _overlays.TryGetValue(name, out var node) && node.Visible;

        private void Show(string name, bool show)
        {
            if (_overlays.TryGetValue(name, out var node))
            {
                node.Visible = show;
            }
        }

        public void AddOverlay(IconOverlay overlay) => Show(overlay.ToString(), true);

        public void RemoveOverlay(IconOverlay overlay) => Show(overlay.ToString(), false);

        public Task AddCollectiblesBadgeOverlay(IconOverlay overlay)
        {
            AddOverlay(overlay);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Every challenge type maps to the same Challenge overlay.
        /// </summary>
        public void AddChallengeOverlay(ChallengeType type) => AddOverlay(IconOverlay.Challenge);

        public void AddJackpotOverlay() => Show(Jackpot, true);

        public void RemoveJackpotOverlay() => Show(Jackpot, false);

        public void AddJackpotMissionOverlay() => Show(JackpotMission, true);

        public void RemoveJackpotMissionIconOverlay() => Show(JackpotMission, false);

        public void JackpotUpdate(string pool)
        {
            if (_jackpotText != null)
            {
                _jackpotText.TextRenderer.Text = pool;
            }
        }

        public void AddLockOverlay(string level)
        {
            // The level text is written only if the template has a LockLevelText node; the overlay
            // is shown either way.
            Show(Lock, true);
            if (_lockLevelText != null)
            {
                _lockLevelText.TextRenderer.Text = level;
            }
        }

        /// <summary>
        /// The template's lock title, taken out of this icon so that it can be shown over any.
        /// </summary>
        public ILobbyLockOverlayUiControl CreateLockTitleOverlay()
        {
            // Detached from this icon and removed from the map, so later Show calls for LockTitle
            // here no longer reach it; the returned control owns the node.
            var node = _sceneObject.FindById<ContainerNode>(LockTitle);
            (node.Parent as ContainerNode)?.RemoveChild(node, ComponentRemoveMode.Remove);
            _overlays.Remove(LockTitle);
            node.Visible = true;
            var overlay = new LockTitleOverlayUiControl(node);
            overlay.Initialize();
            return overlay;
        }

        /// <summary>
        /// Moves the lock title over this icon and plays it with the level.
        /// </summary>
        public void AddLockAnimation(ILobbyLockOverlayUiControl lockOverlay, string level)
        {
            (lockOverlay.Node.Parent as ContainerNode)?.RemoveChild(lockOverlay.Node, ComponentRemoveMode.Remove);
            // The node is first detached from whatever icon held it, so one lock overlay can be
            // moved between icons rather than duplicated.
            AddChild(lockOverlay.Node);
            lockOverlay.Show(level);
        }

        public void CreateProgressBar(DownloadingState state, float progress)
        {
            var bar = new ControlNode(Game) { Id = "progress" };
            // Progress scales only the X axis, e.g. 0.5 gives a bar half its full width; Y keeps
            // the default scale.
            bar.TransformModel.Scale = new Vector2D(progress, bar.TransformModel.Scale.Y);
            _progressHolder.AddChild(bar);
            // Registering the bar with the holder lets the downloading state update or remove the
            // bars it tracks later.
            state.ProgressBars.Add(new ProgressBarEntity(_progressHolder, bar));
        }

        public void MakeGolden() => Show(Golden, true);

        protected override void InitializeComponents()
        {
            _buttonHolder = _sceneObject.FindById<ContainerNode>("ButtonHolder");
            // Templates without a BackgroundHolder fall back to the button holder, so backgrounds
            // then sit beside the button.
            _backgroundHolder = _sceneObject.FindById<ContainerNode>("BackgroundHolder") ?? _buttonHolder;
            _progressHolder = _sceneObject.FindById<ContainerNode>("ProgressHolder");
            _lockLevelText = _sceneObject.FindById<BitmapTextNode>("LockLevelText");
            _jackpotText = _sceneObject.FindById<BitmapTextNode>("JackpotText");
            base.InitializeComponents();
        }
    }
}
