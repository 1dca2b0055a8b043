/*
 * Runs the star converter tooltip for the chest button on top of an auto-closing tooltip base.
 * Initialize must be called first to store the holder, the parent scene and the star count. The
 * overrides give the base its steps: InitializeSceneAsync creates the tooltip scene and places it
 * in the holder, InitializeDataInTooltip writes the star count, ShowStateAsync shows it, and
 * HideState hides it. The task returned from the show step completes after three seconds.
 */
namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.ChestPopup
{
    using System.Threading.Tasks;
    using ZALVETIA.Common.Model;
    using ZALVETIA.Common.UserInterface.Tooltips.Abstract;
    using JetBrains.Annotations;
    using Evtero.Ext;
    using Evtero.Scene.V3;
    using Slots.Common.Utils;

    public class ChestButtonStarConverterTooltipController : TooltipControllerWithAutoCloseBase<ChestButtonStarConverterTooltipUiControl>
    {
        /// <summary>
        /// Task.Delay takes milliseconds, so this is three seconds.
        /// </summary>
        private const int ShowingTooltipTime = 3000;
        private readonly ICollectiblesControlFactory _collectiblesControlFactory;

        private int _starsAmount;
        private ContainerNode _placeholder;

        protected override bool NeedAutoClose => true;
        
        protected override CloseTooltipType CloseOnTooltipClickType => CloseTooltipType.CloseAndHandleClick;

        public ChestButtonStarConverterTooltipController(
            [NotNull] ICollectiblesControlFactory collectiblesControlFactory)
        {
            _collectiblesControlFactory = collectiblesControlFactory;
        }

        /// <summary>
        /// Must be called before InitializeSceneAsync, which needs _placeholder. ParentScene is a
        /// member of the base controller.
        /// </summary>
        public void Initialize([NotNull] ContainerNode tooltipHolder, [NotNull] ContainerNode parentScene, int starsAmount)
        {
            _placeholder = tooltipHolder;
            ParentScene = parentScene;
            _starsAmount  = starsAmount;
        }

        protected override async Task<ChestButtonStarConverterTooltipUiControl> InitializeSceneAsync()
        {
            var tooltipScene = await
                _collectiblesControlFactory.CreateAndInitializeAsync<ChestButtonStarConverterTooltipUiControl>();
            // Puts the new tooltip scene into the holder that was given to Initialize.
            _placeholder.SetSingleChild(tooltipScene);
            return tooltipScene;
        }

        /// <summary>
        /// Copies the star count stored by Initialize into the tooltip's price text.
        /// </summary>
        protected override void InitializeDataInTooltip(ChestButtonStarConverterTooltipUiControl tooltipScene)
        {
            tooltipScene.StarsAmount = _starsAmount;
        }

        /// <summary>
        /// Sends the show event and returns a 3000 ms delay. That delay is the time the shown state
        /// lasts before the returned task completes.
        /// </summary>
        protected override Task ShowStateAsync(ChestButtonStarConverterTooltipUiControl tooltipScene)
        {
            tooltipScene.ConvertTooltipStates_Show();
            return Task.Delay(ShowingTooltipTime);
        }

        protected override void HideState(ChestButtonStarConverterTooltipUiControl tooltipScene)
        {
            tooltipScene.ConvertTooltipStates_Hide();
        }
    }
}
