using System;
using ReelsEngine;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents
{
    /// <summary>
    /// The reels' engine: made once the environment holds the icon layers, the icon model, the reels' config and the
    /// icon enumerator, initialized, handed to the environment and updated with the slot; disposed with it.
    /// </summary>
    public abstract class ReelEngineComponentBase : EnvironmentComponent
    {
        protected readonly bool FixFirstLineShift;

        protected ReelEngineComponentBase(bool fixFirstLineShift)
        {
            FixFirstLineShift = fixFirstLineShift;
        }

        protected ReelEngine Engine { get; private set; }

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            Engine = InitializeEngine(CreateReelEngine());
            MachineEnvironment.ReelEngine = Engine;
        }

        protected abstract ReelEngine CreateReelEngine();

        /// <summary>The engine made, initialized once (a component whose maker initializes its engines hands it on as it is).</summary>
        protected virtual ReelEngine InitializeEngine(ReelEngine engine)
        {
            // The engine draws its cells as it is initialized: on the start's view (as the machine's enumerator component
            // leaves it), laid on its enumerator first (the reels game lays it only as it starts, after that).
            var view = MachineEnvironment.ResponseWrapper?.REStartGameResponse?.InitialReels;
            if (view?.Count > 0)
                engine.IconEnumerator.SetInitialReels(view);
            return engine.Initialize();
        }

        public override void Dispose()
        {
            Engine?.Dispose();
            Engine = null;
            base.Dispose();
        }
    }

    /// <summary>The reels' engine of a machine's own engine type, made with the environment's parts.</summary>
    public class ReelEngineComponent<TReelEngine> : ReelEngineComponentBase where TReelEngine : ReelEngine
    {
        public ReelEngineComponent() : this(false)
        {
        }

        public ReelEngineComponent(bool fixFirstLineShift) : base(fixFirstLineShift)
        {
        }

        protected override ReelEngine CreateReelEngine()
        {
            return CreatEngine();
        }

        /// <summary>The engine type's constructor is given the game, the icon layers, the icon model, the reels' config, the enumerator and the first line's shift.</summary>
        public virtual ReelEngine CreatEngine()
        {
            return (TReelEngine)Activator.CreateInstance(typeof(TReelEngine), MachineEnvironment.Game,
                MachineEnvironment.IconRenderObject, MachineEnvironment.AnimIconRenderObject, MachineEnvironment.IconModel,
                MachineEnvironment.ReelConfig, MachineEnvironment.IconEnumerator, FixFirstLineShift);
        }
    }

    /// <summary>The reels engine's own engine.</summary>
    public class ReelEngineComponent : ReelEngineComponent<ReelEngine>
    {
        /// <summary>
        /// The first line shifted: where the engine's entity factory makes the cells (an enumerator that is no symbol
        /// enumerator, as the long icons' are), enumeration index 0, the enumerators' last row, lies on the last visible row
        /// and the spare line above the window, as the symbol enumerator's cells lie (unshifted, the view stood a row low).
        /// </summary>
        public ReelEngineComponent() : base(true)
        {
        }

        public ReelEngineComponent(bool fixFirstLineShift) : base(fixFirstLineShift)
        {
        }
    }
}
