using Evtero.Components;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.FeatureChecker;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.SlotUi.Footer;
using Slots.Common.SlotUi.Footer.Landscape;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>
    /// Puts the footer under the slot: makes its scene and its model when the slot loads, shows the bet as it changes
    /// and each win, and follows the reels (busy as they accelerate, stoppable as they decelerate, idle once they
    /// have stopped). Made by the components builder
    /// (its services then come from the slot's environment) or by the container with them.
    /// </summary>
    public class FooterComponent : BaseFooterComponent, IListener<SlotEvents.Win>, IListener<BetChanged>,
        IListener<LinesChanged>, IListener<Events.ReelsEvents.Accelerate>, IListener<Events.ReelsEvents.Decelerate>,
        IListener<Events.ReelsEvents.Stop>, IListener<Events.SkipEvents.Enabled>, IListener<Events.SkipEvents.Disabled>
    {
        protected IEventAggregator _eventAggregator;
        protected IUiControlFactory _controlFactory;
        protected readonly IFaceliftFeatureChecker _faceliftFeatureChecker;
        protected IGameSession _gameSession;
        protected readonly IFeaturesChecker _featuresChecker;
        protected readonly ISkinableUnitKeeper _skinableUnitKeeper;
        protected IGraphicsSlotParams _slotParams;
        protected ResponseWrapper _responseWrapper;

        public FooterComponent()
        {
        }

        public FooterComponent(
            IEventAggregator eventAggregator,
            IUiControlFactory controlFactory,
            IFaceliftFeatureChecker faceliftFeatureChecker,
            IGameSession gameSession,
            IFeaturesChecker featuresChecker,
            ISkinableUnitKeeper skinableUnitKeeper,
            IGraphicsSlotParams slotParams)
        {
            _eventAggregator = eventAggregator;
            _controlFactory = controlFactory;
            _faceliftFeatureChecker = faceliftFeatureChecker;
            _gameSession = gameSession;
            _featuresChecker = featuresChecker;
            _skinableUnitKeeper = skinableUnitKeeper;
            _slotParams = slotParams;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _eventAggregator = _eventAggregator ?? context.EventAggregator;
            _controlFactory = _controlFactory ?? MachineEnvironment.UiFactory;
            _gameSession = _gameSession ?? context.GameSession;
            _slotParams = _slotParams ?? context.SlotParams;
            _responseWrapper = context.ResponseWrapper;

            var footerScene = CreateFooterScene();
            _footer = CreateFooter(context, footerScene);
            MachineEnvironment.Footer = _footer;
            if (footerScene.RootComponent != null)
            {
                // On the slot's scene, drawn and updated with it, and on its tickable while the slot is paused.
                context.Scene.AddChild(footerScene.RootComponent);
                context.Tickable.AddChild(footerScene.RootComponent);
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            var betManager = MachineEnvironment.BetManager;
            if (betManager != null)
            {
                _footer.SetBet(betManager.FeatureValue);
                _footer.SetTotalBet(betManager.TotalFeatureValue);
                _footer.SetLinesCount(betManager.LinesCount);
            }
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _eventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            _eventAggregator.RemoveListener(this);
            base.Unsubscribe();
        }

        public override void Unload(LoadContext context)
        {
            if (_footer?.SlotFooter?.RootComponent != null)
            {
                context.Tickable.RemoveChild(_footer.SlotFooter.RootComponent);
                context.Scene.RemoveChild(_footer.SlotFooter.RootComponent, ComponentRemoveMode.Remove);
            }
            _footer?.Dispose();
            base.Unload(context);
        }

        /// <summary>The footer's scene: the landscape footer unless a slot makes another.</summary>
        protected virtual ISlotFooter CreateFooterScene()
        {
            return _controlFactory.CreateAndInitialize<FooterUiControl>(GetPathAttributes(true));
        }

        /// <summary>The footer's model over its scene.</summary>
        protected virtual SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene)
        {
            return PostConstructionFactory.Create(() => new SpinStopFooter(IsAutoSpinsEnabled, _eventAggregator), footerScene);
        }

        /// <summary>The scene path of the slot's footer type, landscape or portrait.</summary>
        protected string GetPathAttributes(bool isLandscape)
        {
            return string.Format(isLandscape ? "Footer/{0}/sceneFooter.object" : "Footer/Portrait/{0}/sceneFooter.object",
                _slotParams?.FooterType ?? FooterType.Simple);
        }

        /// <summary>The footer's scene at that path: the portrait footer's or the landscape one's.</summary>
        protected ISlotFooter GetFooter(string path, bool isPortrait)
        {
            return isPortrait
                ? _controlFactory.CreateAndInitialize<Slots.Common.SlotUi.Footer.Portrait.FooterPortraitUiControl>(path)
                : _controlFactory.CreateAndInitialize<FooterUiControl>(path);
        }

        /// <summary>Whether the slot offers auto spins (read when asked).</summary>
        protected bool IsAutoSpinsEnabled()
        {
            return _responseWrapper != null && _responseWrapper.AutoSpinEnabled;
        }

        public virtual void Handle(SlotEvents.Win message)
        {
            _footer.SetWin(message.Count, message.FreeSpinsAmount);
        }

        public virtual void Handle(BetChanged message)
        {
            _footer.SetBet(message.Count);
            _footer.SetTotalBet(message.TotalBet);
        }

        public virtual void Handle(LinesChanged message)
        {
            _footer.SetLinesCount((int)message.Count);
            _footer.SetTotalBet(message.TotalBet);
        }

        /// <summary>The reels accelerate: the win is cleared (kept in free spins) and the footer is busy.</summary>
        public virtual void Handle(Events.ReelsEvents.Accelerate message)
        {
            if (!_footer.IsFreeSpins)
            {
                _footer.ResetWin();
            }
            _footer.ToBusySpin();
            _footer.OnReelsAccelerate();
        }

        /// <summary>The answer is in and the reels decelerate: they may be stopped.</summary>
        public virtual void Handle(Events.ReelsEvents.Decelerate message)
        {
            _footer.ToBusyStop();
        }

        /// <summary>The reels have stopped: the footer is idle again, unless its idle is skipped for now.</summary>
        public virtual void Handle(Events.ReelsEvents.Stop message)
        {
            if (!SkipIdle)
            {
                _footer.ToIdleSpin();
            }
        }

        /// <summary>
        /// A part's animations may be skipped (117's and 122's progress panels as their icons fly): a press on the stop button
        /// skips them (SkipEvents.Triggered), unless auto spins run, as the free-fall and 94's footers go to skip.
        /// </summary>
        public virtual void Handle(Events.SkipEvents.Enabled message)
        {
            if (!_footer.IsAutoSpins)
            {
                _footer.ToSkip();
            }
        }

        /// <summary>They may be skipped no more: the stop button stops again, as before they might be.</summary>
        public virtual void Handle(Events.SkipEvents.Disabled message)
        {
            _footer.ToBusyStop();
        }

        /// <summary>While set (a feature of the machine runs), the footer does not go idle at a spin's end.</summary>
        protected virtual bool SkipIdle { get; set; }
    }
}
