/*
 * Turns a list of effect interface ids into one mask by OR-ing the table entry for each id, then
 * asks the factory for an effect with that combined mask.
 */
using Evtero.Graphics.Effects;
using Evtero.Utils;

namespace Evtero.Scene.Builders.V3
{
    public class EffectBuilder
    {
        /// <summary>
        /// Index is the interface id from scene data; the zero entries add no bits, and ids outside
        /// 0 to 14 throw IndexOutOfRangeException.
        /// </summary>
        private static uint[] CreateEffectTypes()
        {
            return new uint[]
            {
                NullEffect.InterfaceMask,
                Brightness.InterfaceMask,
                Contrast.InterfaceMask,
                Saturation.InterfaceMask,
                Hue.InterfaceMask,
                YuvConversion.InterfaceMask,
                VertexColor.InterfaceMask,
                ColorOffset.InterfaceMask,
                Mask.InterfaceMask,
                MultiTexture.InterfaceMask,
                Blur.InterfaceMask,
                0,
                MultiMask.InterfaceMask,
                SignedDistanceField.InterfaceMask,
                0
            };
        }

        private static readonly uint[] EffectInterfaceTypes = CreateEffectTypes();

        private readonly EffectFactory _effectFactory;

        public EffectBuilder(EffectFactory effectFactory)
        {
            _effectFactory = effectFactory;
        }

        public Effect BuildEffect(UnsafeArray<int> interfaces)
        {
            uint mask = 0;
            for (int i = 0; i < interfaces.Length; i++)
            {
                // Example: ids [1, 3] give Brightness.InterfaceMask | Saturation.InterfaceMask; an
                // empty list passes mask 0.
                mask |= EffectInterfaceTypes[interfaces[i]];
            }

            return _effectFactory.CreateEffect(mask);
        }
    }
}
