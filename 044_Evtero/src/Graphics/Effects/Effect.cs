using System;

namespace Evtero.Graphics.Effects
{
    /// <summary>
    /// A way of drawing: Begin picks the program variant for the current context (its textures and
    /// the layout's defines) and uploads the effect's parameters, End clears what Begin bound.
    /// Batches stay together while their effects are Equal.
    /// </summary>
    public abstract class Effect : IEquatable<Effect>
    {
        public readonly RenderSupport RenderSupport;

        /// <summary>
        /// The effect's class number from EffectRegistrator (indexes per-class tables).
        /// </summary>
        public readonly int IntType;

        /// <summary>
        /// One EffectRegistrator interface bit for each effect interface this effect carries out.
        /// </summary>
        public readonly uint ImplementedInterfacesMask;

        protected Effect(RenderSupport renderSupport, int intType, uint implementedInterfacesMask)
        {
            RenderSupport = renderSupport;
            IntType = intType;
            ImplementedInterfacesMask = implementedInterfacesMask;
        }

        public abstract AbstractProgram Begin(IDeviceContext context, ulong defines);

        public abstract void End(IDeviceContext context);

        public abstract bool Equals(Effect other);

        public override bool Equals(object obj) => obj is Effect other && Equals(other);

        public override int GetHashCode() => IntType;

        /// <summary>
        /// The program of the given type and defines, made once and then shared.
        /// </summary>
        protected AbstractProgram GetProgram(int type, ulong defines)
        {
            return RenderSupport.ProgramManager.GetResource(type, defines);
        }
    }
}
