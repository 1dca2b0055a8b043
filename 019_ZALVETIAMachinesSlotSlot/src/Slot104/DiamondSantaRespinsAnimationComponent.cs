/*
 * Wires the Diamond Santa respins animations into the shared respins animation component.
 * Initialize builds the factory from the game environment, the slot parameters, a wild activator
 * and a popup activator. It wraps that factory and a respins context in a builder and registers it
 * with SetAnimation. A one-time handler on the init state restores sticky wilds left from a
 * respins round in progress.
 */
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot104
{
    class DiamondSantaRespinsAnimationComponent : RespinsSlot.RespinsAnimationComponent
    {
        private readonly DiamondSantaSlotParameters _parameters;
        private DiamondSantaAnimationFactory _factory;
        private RespinsSlot.RespinsAnimationContext _context;

        public DiamondSantaRespinsAnimationComponent(DiamondSantaSlotParameters parameters)
        {
            _parameters = parameters;
        }

        public override void Initialize()
        {         
            // The handler is attached before _factory and _context exist, so it depends on
            // InitGame being entered only after Initialize returns.
            _stateMachine.InitGame.Entered += InitGameOnEntered;

            var gameEnvironment = (ReelsEngine.BaseGame.GameEnvironment) LoadContext.GameEnvironment;

            _factory = new DiamondSantaAnimationFactory(
                gameEnvironment.GetActionPlanBuilder<BaseActionPlanBuilder>(),
                _parameters,
                new DiamondSantaRespinsWildActivator(gameEnvironment.ReelEngine),
                new DiamondSantaRespinsAnimationActivator(LoadContext.GameScene as Evtero.Scene.V2.SceneObject),
                MachineEnvironment.EventAggregator);

            _context = new RespinsSlot.RespinsAnimationContext(LoadContext);

            var builder = new DiamondSantaRespinsAnimationBuilder(_factory, _context);
            SetAnimation(builder);
        }

        private void InitGameOnEntered()
        {
            // The handler unsubscribes itself first, so recovery runs at most once.
            _stateMachine.InitGame.Entered -= InitGameOnEntered;

            // Recovery needs both respins still remaining and stored icon positions.
            if (_context.SpinResult.reSpinCount > 0 && _context.SpinResult.restoredIconsIndexes != null)
            {
                _factory.RespinRecovery(_context.SpinResult.restoredIconsIndexes);
                // Clearing the stored positions marks them as consumed, so this check fails on any
                // later pass.
                _context.SpinResult.restoredIconsIndexes = null;
            }
        }
    }
}
