/*
 * Assembles a re-spin slot over several reel engines: engine 0 takes touches and regular spins,
 * and engine 4 is the animation engine whose index goes to the params, reel engine, state machine
 * and helpers. A few instances are made once and shared: the re-spin detector goes to the slot
 * params. The anim reel engine, counter panel and re-spin sounds are added as components in
 * BuildAdditionalComponents and also handed to the free spins animation, so both sides work on the
 * same objects. The config comes from the constructor, not from a loaded custom config.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.CheatArea;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.ReSpins;
using ZALVETIA.Machines.Slot.RespinsSlot;
using ZALVETIA.Machines.Slot.Slot.Slot137;
using ZALVETIA.Machines.Slot.Slot.Slot137.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot137.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot137.Respins;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 137 (in the form of 107's and 212's builders): a regular engine, three
    /// re-spins' row engines and an animation engine that its anim reel engine shows for a win; its free spins' animation
    /// drives the re-spins through its slot switcher, counter panel and sounds.
    /// </summary>
    public class Slot137Builder : MultiEngineComponentsBuilder
    {
        /// <summary>
        /// Protected, so derived builders see the same indices.
        /// </summary>
        protected const int RegularEngineIndex = 0;
        protected const int AnimEngineIndex = 4;

        /// <summary>
        /// Used in this class only by GetSlotParameters.
        /// </summary>
        protected readonly IActivityReSpinDetector RespinDetector = new ReSpinsActivityEngineDetector();
        private Slot137AnimReelEngineComponent _animReelEngine;
        /// <summary>
        /// Made in the constructor because it needs the config's update delay.
        /// </summary>
        private readonly Slot137RespinCounterPanelComponent _counterPanel;
        private readonly Slot137RespinSoundsProviderComponent _respinSounds = new Slot137RespinSoundsProviderComponent();

        /// <summary>
        /// Set once by the protected constructor; the public one passes a new Slot137Config.
        /// </summary>
        protected readonly ISlot137Config SlotConfig;

        /// <summary>137's config is its own class (no custom config is read); the manager is taken as 160's builder hands it on.</summary>
        public Slot137Builder(ISlotConfigManager slotConfigManager) : this(new Slot137Config())
        {
        }

        /// <summary>A machine on 137's (204) hands its own config.</summary>
        protected Slot137Builder(ISlot137Config slotConfig)
        {
            // Must be set before the next line, which reads the delay from it.
            SlotConfig = slotConfig;
            _counterPanel = new Slot137RespinCounterPanelComponent(new Slot137RespinCounterNameConvention(), (int)SlotConfig.RespinCounterUpdateDelay);
        }

        /// <summary>The anim reel engine, made once (178's builder makes its own).</summary>
        protected Slot137AnimReelEngineComponent AnimReelEngine => _animReelEngine ??= CreateAnimReelEngine();

        /// <summary>
        /// Called at most once, through the AnimReelEngine property, whose ??= caches the result;
        /// overriding it changes the engine that both users receive.
        /// </summary>
        protected virtual Slot137AnimReelEngineComponent CreateAnimReelEngine()
        {
            return new Slot137AnimReelEngineComponent(AnimEngineIndex, RegularEngineIndex);
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return PostConstructionFactory.Create(() => new Slot137SlotParams(RespinDetector, AnimEngineIndex));
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new IconModelComponentWithoutRecreation());
        }

        protected override void BuildLineRendererComponent()
        {
            _components.Add(new MultiEngineLineRendererComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new MultiEngineWithAnimEngineComponent(AnimEngineIndex));
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new RespinMultiEngineGameStateMachineComponent(AnimEngineIndex));
        }

        public override void BuildReelsTouchAreaComponent()
        {
            // Touches go to the regular engine, not the animation one.
            _components.Add(new AnimEngineReelsTouchAreaComponent(RegularEngineIndex));
        }

        protected override void BuildGameLogicComponentListener()
        {
            _components.Add(new RespinsAutoSpinAnimationComponent(FooterComponent));
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            // The property creates or returns the cached engine, so this step and the free spins
            // animation share one instance whichever runs first.
            _components.Add(AnimReelEngine);
            _components.Add(_counterPanel);
            _components.Add(_respinSounds);
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
            _components.Add(new Slot137SoundComponent("free_spins_bg", "reels_spin_1", "respin_background"));
        }

        protected override void BuildExperienceComponent()
        {
            _components.Add(new RespinExperienceComponent());
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new Slot137FooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            // Gets the same engine, panel and sounds registered in BuildAdditionalComponents, plus
            // an empty landing-animator list; the helper takes regular then anim index, while the
            // last two arguments are anim then regular.
            _components.Add(new Slot137FreeSpinsAnimationComponent<RespinsStateMachine<SpinResponse>>(AnimReelEngine, new ILandingAnimator[0],
                SlotConfig, new Slot137RespinHelper(RegularEngineIndex, AnimEngineIndex), _counterPanel, _respinSounds, AnimEngineIndex, RegularEngineIndex));
        }
    }
}
