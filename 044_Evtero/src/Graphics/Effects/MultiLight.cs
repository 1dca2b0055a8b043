/*
 * Sets up a multi-light 3D shader from one parameter block and a define mask. SetView resets the
 * light defines and stores the eye position and ambient color. Each SetPoint or SetDirection call
 * adds one light bit and its vector, SetModel stores the model matrix, and SetMaterial copies the
 * material colors. Begin adds define bits driven by the material, binds the material textures,
 * fetches program type 9 and uploads the block. End clears slots 0, 5 and 6.
 */
namespace Evtero.Graphics.Effects
{
    public class MultiLight : Effect, IMultiLight, IEffect3D
    {
        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.MultiLightInterface;
        public static readonly int IntType = EffectRegistrator.DefaultEffectRegistrator.MultiLightIntType;

        private Material _material;
        private Default3DMultiLightParameters _parameters;
        /// <summary>
        /// Light-enable bits 19 to 23 and 26. The setters add them, and only SetView clears them.
        /// </summary>
        private uint _defines;

        public MultiLight(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
        {
        }

        public override AbstractProgram Begin(IDeviceContext context, ulong defines)
        {
            defines |= _defines;
            if (_material != null)
            {
                if (_material.DiffuseTexture != null)
                    defines |= _material.DiffuseTexture.ProgramDefines;
                // Bit 13 marks a diffuse color other than white. Bit 16 marks a specular color
                // other than black, with bit 14 added when that color is also not white and bit 18
                // for a specular texture.
                if (!ColorF.Equals(ref _parameters.Material.DiffuseColor, ref ColorF.White))
                    defines |= 1ul << 13;
                if (!ColorF.Equals(ref _parameters.Material.SpecularColor, ref ColorF.Black))
                {
                    defines |= 1ul << 16;
                    if (!ColorF.Equals(ref _parameters.Material.SpecularColor, ref ColorF.White))
                        defines |= 1ul << 14;
                    if (_material.SpecularColorTexture != null)
                        defines |= 1ul << 18;
                }
                if (!ColorF.Equals(ref _parameters.Material.AmbientColor, ref ColorF.Black)) defines |= 1ul << 15;
                if (_material.NormalTexture != null) defines |= 1ul << 17;
                // A reflection texture sets bits 24 and 25 together.
                if (_material.ReflectionTexture != null)
                    defines |= (1ul << 24) | (1ul << 25);

                var textures = context.Textures;
                // Slots are assigned even when a texture is null, so a missing map empties its
                // slot.
                textures[0] = _material.DiffuseTexture;
                textures[5] = _material.NormalTexture;
                textures[6] = _material.SpecularColorTexture;
                textures[3] = _material.ReflectionTexture;
            }
            AbstractProgram program = GetProgram(9, defines);
            context.SetData(program, ref _parameters);
            return program;
        }

        public override void End(IDeviceContext context)
        {
            var textures = context.Textures;
            textures[0] = null;
            textures[5] = null;
            textures[6] = null;
        }

        public override bool Equals(Effect other)
        {
            // True only when other is this same instance.
            return other is MultiLight && other == this;
        }

        public void SetMaterial(Material material)
        {
            // A null material throws here, because its Parameters are read on the following lines.
            _material = material;
            _parameters.Material.DiffuseColor = _material.Parameters.DiffuseColor;
            _parameters.Material.SpecularColor = _material.Parameters.SpecularColor;
            _parameters.Material.Shininess = _material.Parameters.Shininess;
            // Multiplies the material's ambient color by the ambient already in the block, which
            // SetView stored, so SetView must come first. A second SetMaterial call without
            // SetView compounds the product.
            ColorF.Multiply(ref material.Parameters.AmbientColor, ref _parameters.Material.AmbientColor,
                out _parameters.Material.AmbientColor);
        }

        public void SetModel(ref Matrix4D model)
        {
            _parameters.MveParameters.Model = model;
        }

        public void SetView(ref Vector3D cameraPos, ref ColorF ambientColor)
        {
            // Clears every light bit, so the lights must be set again after each SetView.
            _defines = 0;
            _parameters.MveParameters.EyePosition = cameraPos;
            _parameters.Material.AmbientColor = ambientColor;
        }

        public void SetPoint1(ref Vector3D position)
        {
            _defines |= 1u << 19;
            _parameters.Position1 = position;
        }

        public void SetPoint2(ref Vector3D position)
        {
            _defines |= 1u << 20;
            _parameters.Position2 = position;
        }

        public void SetPoint3(ref Vector3D position)
        {
            _defines |= 1u << 21;
            _parameters.Position3 = position;
        }

        public void SetPoint4(ref Vector3D position)
        {
            _defines |= 1u << 22;
            _parameters.Position4 = position;
        }

        public void SetPoint5(ref Vector3D position)
        {
            _defines |= 1u << 23;
            _parameters.Position5 = position;
        }

        public void SetDirection(ref Vector3D direction)
        {
            _defines |= 1u << 26;
            _parameters.Direction = direction;
        }
    }
}
