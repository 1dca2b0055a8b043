/*
 * Drives a light-map shader from one LightMapParameters block. Some properties store a derived
 * value there rather than the value they are given. Begin adds the blur bits and the width of the
 * slot 0 texture, then hands the block to the program. Set the properties before Begin, because
 * the block reaches the context only there. Equals compares the block fields it names and the blur
 * radius.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Graphics.Effects
{
    public class LightMap : Effect, ILightMap
    {
        /// <summary>
        /// First define bit of the blur run; BitPos is given the single-bit value 1u &lt;&lt; 13.
        /// </summary>
        private static readonly int StartBit = MathHelper.BitPos(1u << 13);

        private LightMapParameters _parameters;
        private int _blurRadius;
        private Size _size;
        private Vector2D _spotSize;

        public LightMap(RenderSupport renderSupport) : base(renderSupport, 0, 0)
        {
            _parameters.DiffuseColor = ColorF.White;
            _parameters.AmbientColor = ColorF.Black;
            _parameters.BlurMultiplier = 1f;
            _parameters.SpotSize = Vector2D.One;
        }

        public Size Size
        {
            get => _size;
            // Keeps the inverse length in the block in step with the size; the size itself is
            // stored only for the getter.
            set
            {
                _size = value;
                _parameters.InvLength = Vector2D.InvLength(value.Width, value.Height);
            }
        }

        public Vector2D Center
        {
            get => _parameters.Center;
            set => _parameters.Center = value;
        }

        public ColorF DiffuseColor
        {
            get => _parameters.DiffuseColor;
            set => _parameters.DiffuseColor = value;
        }

        public ColorF AmbientColor
        {
            get => _parameters.AmbientColor;
            set => _parameters.AmbientColor = value;
        }

        public int BlurRadius
        {
            get => _blurRadius;
            set => _blurRadius = value;
        }

        public float BlurMultiplier
        {
            get => _parameters.BlurMultiplier;
            set => _parameters.BlurMultiplier = value;
        }

        public Vector2D SpotSize
        {
            get => _spotSize;
            // The block gets reciprocals: a spot size of (2, 4) is stored as (0.5, 0.25). A zero
            // component gives infinity under float division.
            set
            {
                _spotSize = value;
                _parameters.SpotSize = new Vector2D(1f/_spotSize.X, 1f/_spotSize.Y);
            }
        }

        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            // Sets BlurRadius consecutive bits starting at StartBit. A radius of 3 gives (1 << 3)
            // - 1 = 0b111, shifted up; a radius of 0 sets no bits.
            defs |= ((1ul << _blurRadius) - 1ul) << StartBit;
            var texture = context.Textures[0];
            // The hard cast means texture slot 0 must hold a Texture2D here. An empty slot gives
            // an inverse width of 0, as a texture of no width does.
            _parameters.InvWidth = ((Texture2D) texture)?.InverseWidth ?? 0f;
            var program = GetProgram((1 << 3), (texture?.ProgramDefines ?? 2ul) | defs);
            // InvWidth is written before this call, so the block carries the width of the current
            // texture.
            context.SetData(program, ref _parameters);
            return program;
        }

        public override void End(IDeviceContext context)
        {
        }

        public override bool Equals(Effect other)
        {
            LightMap effect = other as LightMap;
            return effect != null &&
                   Vector2D.Equals(ref _parameters.Center, ref effect._parameters.Center) &&
                   Vector2D.Equals(ref _parameters.SpotSize, ref effect._parameters.SpotSize) &&
                   _parameters.InvLength == effect._parameters.InvLength &&
                   ColorF.Equals(ref _parameters.DiffuseColor, ref effect._parameters.DiffuseColor) &&
                   ColorF.Equals(ref _parameters.AmbientColor, ref effect._parameters.AmbientColor) &&
                   _parameters.BlurMultiplier == effect._parameters.BlurMultiplier &&
                   _blurRadius == effect._blurRadius;
        }
    }
}
