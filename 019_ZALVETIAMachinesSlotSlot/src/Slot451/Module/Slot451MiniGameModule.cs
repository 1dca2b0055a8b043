/*
 * Adds the common minigame module, then registers Slot451's minigame worker, restore worker,
 * controller and popup controller, and binds each worker to a state-machine transition: the
 * minigame worker to Stop to MiniGame, the restore worker to InitGame to MiniGame. Workers are
 * looked up by name, so every Named key must match its ForNamed lookup exactly.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module
{
    using Autofac;
    using Autofac.Core;
    using Core.BaseGame.GameStateMachine.Transitions.Infra;
    using Core.BaseGame.GenericStateMachine;
    using MiniGame;
    using Shared.Slot.Components.MiniGame.Module;
    using Shared.Slot.SlotCommon.GameStateMachine.Transitions;
    using Shared.Slot.WorkersInfra.StateMachine;
    using Shared.Slot.WorkersInfra.Workers;

    /// <summary>
    ///     Autofac module for Slot451 minigame
    /// </summary>
    public class Slot451MiniGameModule : Module
    {
        /// <inheritdoc />
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // CommonMiniGameModule is registered from inside this module, so loading this module
            // alone brings in the shared minigame registrations.
            builder.RegisterModule<CommonMiniGameModule>();

            // Workers
            builder.RegisterType<Slot451MiniGameWorker>()
                .Named<IWorker>("MiniGame")
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot451RestoreMiniGameWorker>()
                .Named<IWorker>(Workers.RestoreMiniGame)
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot451MiniGameController>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot451MiniGameSelectionPopupController<Slot451MiniGamePopup>>()
                .ExternallyOwned();

            // ForNamed("MiniGame") must match the literal key given to Slot451MiniGameWorker; the
            // TransitionIndex selects the ConditionalTransition from Stop to MiniGame.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("MiniGame"))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<ConditionalTransition>("Stop", "MiniGame")));

            // Both controllers stay as separate ITransitionController registrations: a collection
            // resolve returns both, while a single resolve returns only this last one.
            builder.RegisterType<WorkerTransitionFixTokenWorkaroundController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.RestoreMiniGame))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<ConditionalTransition>("InitGame", "MiniGame")))
                .InstancePerLifetimeScope();
        }

        private class Workers
        {
            /// <summary>
            /// nameof makes the key the string "RestoreMiniGame", so renaming the constant changes
            /// the registration and the lookup together.
            /// </summary>
            public const string RestoreMiniGame = nameof(RestoreMiniGame);
        }
    }
}
