using ZALVETIA.Machines.Slot.CheatArea;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.ReSpins;
using ZALVETIA.Machines.Slot.Scatter;
using ZALVETIA.Machines.Slot.Slot.Slot112;
using ZALVETIA.Machines.Slot.Slot.Slot112.ProgressPanel;
using ZALVETIA.Machines.Slot.Slot.Slot137;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 112 (in the form of 137's builder): its re-spins' state machine with
    /// the silent re-spin, over 137's engines (the regular engine, three re-spins' rows and the animation engine, 4, that
    /// 112's state machine component names); its scatter plays its progress bonus, the mini game the answer names, and
    /// an answer whose evaluation goes on asks the next spin silently.
    /// </summary>
    public class Slot112Builder : MultiEngineComponentsBuilder
    {
        private const int RegularEngineIndex = 0;
        private const int AnimEngineIndex = 4;

        /// <summary>Its one mini game's id and scenes (no file names them: invented).</summary>
        private const int MiniGameId = 1;

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return PostConstructionFactory.Create(() => new Slot137SlotParams(new ReSpinsActivityEngineDetector(), AnimEngineIndex));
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
            _components.Add(new Slot112GameStateMachineComponent());
        }

        public override void BuildReelsTouchAreaComponent()
        {
            _components.Add(new AnimEngineReelsTouchAreaComponent(RegularEngineIndex));
        }

        protected override void BuildGameLogicComponentListener()
        {
            _components.Add(new RespinsAutoSpinAnimationComponent(FooterComponent));
        }

        protected override void BuildExperienceComponent()
        {
            _components.Add(new RespinExperienceComponent());
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new RespinFooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            var progressBonus = new Slot112ProgressBonus(EventAggregator, new Slot112MiniGameParameters("slot/minigame/scene.object",
                (Slot112ScatterMiniGameType)MiniGameId, "slot/popups/jackpot/scene.object", "slot/popups/win/scene.object"));
            progressBonus.WithBonusId(MiniGameId);
            _components.Add(new FreeSpinsOrMinigameScatterComponent(progressBonus));
            _components.Add(new Slot112SilentRespinComponent(progressBonus));
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
        }
    }
}
