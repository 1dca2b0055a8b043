/*
 * Binds one lobby ticker entry from the scene resource named on the class. InitializeComponents
 * finds the winner row by id, then finds its icon, coin container, machine name and winner name
 * inside it, and finds the coin text inside the coin container. Read-only properties expose these
 * nodes so callers can fill them in. Until InitializeComponents has assigned the fields, every
 * property returns null.
 */
using Evtero.Scene.V3;
using Slots.Common.Scene;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Jackpot
{
    [SceneResource("Jackpot/LobbyTicker/sceneJackpotRunningTicker.object", SceneAspect.OBJECT)]
    public class JackpotRunningTickerUiControl : UiControl
    {
        protected ControlNode _winnerItem;
        protected ControlNode _winnerIcon;
        protected ControlNode _coinsContainer;
        protected BitmapTextNode _machineName;
        protected BitmapTextNode _winnerName;
        protected BitmapTextNode _coinsText;

        /// <summary>
        /// The constructor only wraps the given container node; no scene lookup happens here.
        /// </summary>
        public JackpotRunningTickerUiControl(ContainerNode node)
            : base(node)
        {
        }

        public ControlNode WinnerItem
        {
            get { return _winnerItem; }
        }

        public BitmapTextNode CoinsText
        {
            get { return _coinsText; }
        }

        public BitmapTextNode WinnerName
        {
            get { return _winnerName; }
        }

        public ControlNode CoinsContainer
        {
            get { return _coinsContainer; }
        }

        public ControlNode WinnerIcon
        {
            get { return _winnerIcon; }
        }

        public BitmapTextNode MachineName
        {
            get { return _machineName; }
        }

        protected override void InitializeComponents()
        {
            // Each lookup searches under a node found earlier: the winner row's children under
            // _winnerItem, and CoinsText under _coinsContainer. Keep this order so no parent is
            // used before it is set.
            _winnerItem = _sceneObject.FindById<ControlNode>("WinnerItem");
            _winnerIcon = _winnerItem.FindById<ControlNode>("WinnerIcon");
            _coinsContainer = _winnerItem.FindById<ControlNode>("CoinsContainer");
            _machineName = _winnerItem.FindById<BitmapTextNode>("MachineName");
            _winnerName = _winnerItem.FindById<BitmapTextNode>("WinnerName");
            _coinsText = _coinsContainer.FindById<BitmapTextNode>("CoinsText");

            // Base setup runs after the fields are set, so they already hold their nodes if it
            // reads them.
            base.InitializeComponents();
        }
    }
}
