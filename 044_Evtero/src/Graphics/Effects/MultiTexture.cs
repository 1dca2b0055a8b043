/*
 * Blends up to three extra textures over the slot 0 texture. Begin reads the three texture and
 * function properties, turns them into define bits, binds the extra textures to slots 5 to 7 and
 * fetches program type 1 without uploading any parameters. End clears those slots. Equals compares
 * the functions and the texture references.
 */
using Evtero.Graphics.Effects;
using Evtero.Utils;

namespace Evtero.Graphics.Effects
{
    public class MultiTexture : Effect, IMultiTexture
    {
        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.MultitextureInterface;
        public static readonly int IntType = EffectRegistrator.DefaultEffectRegistrator.MultitextureIntType;

        public MultiTexture(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
        {
            // All three blend functions default to Modulate; a function matters only once its
            // texture is set.
            SecondTextureFunction = TextureFunction.Modulate;
            ThirdTextureFunction = TextureFunction.Modulate;
            FourthTextureFunction = TextureFunction.Modulate;
        }

        public TextureFunction SecondTextureFunction { get; set; }

        public TextureFunction ThirdTextureFunction { get; set; }

        public TextureFunction FourthTextureFunction { get; set; }

        public Texture2D SecondTexture { get; set; }

        public Texture2D ThirdTexture { get; set; }

        public Texture2D FourthTexture { get; set; }

        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            var textures = context.Textures;
            var texture = textures[0];
            defs |= (ulong) (texture?.ProgramDefines ?? 2ul);
            defs |= MultiTexturingDefines(SecondTexture, SecondTextureFunction,
                ThirdTexture, ThirdTextureFunction, FourthTexture, FourthTextureFunction);

            // Slots 5, 6 and 7 hold the second, third and fourth textures; a null texture empties
            // its slot.
            int i = 5;
            textures[i++] = SecondTexture;
            textures[i++] = ThirdTexture;
            textures[i] = FourthTexture;

            return GetProgram((1 << 0), defs);
        }

        public override void End(IDeviceContext context)
        {
            var textures = context.Textures;
            int i = 5;
            textures[i++] = null;
            textures[i++] = null;
            textures[i] = null;
        }

        public override bool Equals(Effect other)
        {
            MultiTexture effect = other as MultiTexture;
            return effect != null
                   && SecondTextureFunction == effect.SecondTextureFunction
                   && ThirdTextureFunction == effect.ThirdTextureFunction
                   && FourthTextureFunction == effect.FourthTextureFunction
                   && SecondTexture == effect.SecondTexture
                   && ThirdTexture == effect.ThirdTexture
                   && FourthTexture == effect.FourthTexture;
        }

        internal static ulong MultiTexturingDefines(Texture2D texture2, TextureFunction textureFunction2,
            Texture2D texture3, TextureFunction textureFunction3, Texture2D texture4,
            TextureFunction textureFunction4)
        {
            // A null texture contributes nothing, whatever its function.
            ulong defs = 0;
            // Each texture that is present sets its own bit, 34, 35 or 36, plus a function bit.
            // Modulate uses the even bit and Add the next odd one: 16/17, 18/19 and 20/21.
            // Example: a second texture with Add and a fourth with Modulate give bits 34, 17, 36
            // and 20.
            if (texture2 != null)
            {
                defs |= 1ul << 34;
                // A function other than Add or Modulate adds no function bit, which leaves only
                // the presence bit.
                switch (textureFunction2)
                {
                    case TextureFunction.Add:
                        defs |= 1ul << 17;
                        break;
                    case TextureFunction.Modulate:
                        defs |= 1ul << 16;
                        break;
                }
            }
            if (texture3 != null)
            {
                defs |= 1ul << 35;
                switch (textureFunction3)
                {
                    case TextureFunction.Add:
                        defs |= 1ul << 19;
                        break;
                    case TextureFunction.Modulate:
                        defs |= 1ul << 18;
                        break;
                }
            }
            if (texture4 != null)
            {
                defs |= 1ul << 36;
                switch (textureFunction4)
                {
                    case TextureFunction.Add:
                        defs |= 1ul << 21;
                        break;
                    case TextureFunction.Modulate:
                        defs |= 1ul << 20;
                        break;
                }
            }
            return defs;
        }
    }
}
