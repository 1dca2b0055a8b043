using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Managers.VideoSlot;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot53;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for Slot53 game components
    /// </summary>
    public class Slot53Builder : CommonComponentsBuilder
    {
        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterComponent();
        }

        #region GraphicsSlotParamsFactory

        /// <summary>
        /// Builds GraphicsSlotParams
        /// </summary>
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new DefaultGraphicsSlotParams
            {
                SlotRows = 4,
                // Its layers are of the older scene form (its substitute wild flies in the animated icons' scene object).
                SceneVersion = SceneVersion.V2
            };
        }

        #endregion


        /// <summary>
        /// Builds WildActivator
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
            //Used for know if wilds are positioned at a starting iteration of IconEnumerator
            _components.Add(new Slot53SubstituteWildComponent());
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame,
            GameSession gameSession)
        {
            // The bet manager is created with 10 as its last argument and then initialised from
            // the start game response.
            return PostConstructionFactory.Create<BetManager, StartGameResponse>(() => new BetManager(gameSubTypeId, gameSession, EventAggregator, 10),
                startGame);
        }
        
        public override void BuildIconModelComponent()
        {
            // This game needs the advanced icon model in place of the default one.
            _components.Add(new AdvancedIconModelComponent());
        }
    }
}
