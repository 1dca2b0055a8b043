/*
 * Builds the program variant for lit drawing from two sources and uploads one parameter block for
 * it. The light setters collect define bits in _defines, and SetView clears them, so it must be
 * called first for each setup. Begin adds the material's define bits and texture bindings, then
 * fetches program type 9 for the combined defines. End unbinds the texture slots.
 */
namespace Evtero.Graphics.Effects {
    public partial class MultiLight : Effect, IMultiLight {
        /// <summary>
        /// The read-only statics are set here, before the first instance exists, because the base
        /// constructor needs these registrator numbers.
        /// </summary>
        static MultiLight() {
            InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.MultiLightInterface;
            IntType = EffectRegistrator.DefaultEffectRegistrator.MultiLightIntType;
        }

        /// <summary>
        /// Prepares the multi-light effect to begin.
        /// </summary>
        /// <param name="context">the device context that will be used for the
        /// begin technique call</param>
        /// <param name="defines">additional program defines for this specific
        /// call. if you know all defines you want at the beginning just
        /// set them using <see cref="DefaultProgramParams"/> instead</param>
        /// <returns>program whose method <see cref="AbstractProgram.Apply"/>
        /// should be called and<see cref="IDeviceContext.DrawPrimitives"/>
        /// method called before doing something else</returns>
        public override AbstractProgram Begin(IDeviceContext context, ulong defines) {
            // The caller's defines are joined with the light bits gathered by the setters since
            // the last SetView.
            defines |= _defines;
            Material material = _material;
            // Without a material, no texture slots are touched and only the light and caller bits
            // choose the program.
            if (material != null) {
                Texture2D diffuse = material.DiffuseTexture;
                if (diffuse != null)
                    defines |= diffuse.ProgramDefines;
                if (!ColorF.Equals(ref _parameters.Material.DiffuseColor, ref ColorF.White))
                    defines |= 0x2000;
                // The white test and the specular texture test are nested here, so they add
                // nothing while the specular colour is black.
                if (!ColorF.Equals(ref _parameters.Material.SpecularColor, ref ColorF.Black)) {
                    defines |= 0x10000;
                    if (!ColorF.Equals(ref _parameters.Material.SpecularColor, ref ColorF.White))
                        defines |= 0x4000;
                    if (material.SpecularColorTexture != null)
                        defines |= 0x40000;
                }
                if (!ColorF.Equals(ref _parameters.Material.AmbientColor, ref ColorF.Black))
                    defines |= 0x8000;
                if (material.NormalTexture != null)
                    defines |= 0x20000;
                if (material.ReflectionTexture != null)
                    defines |= 0x3000000;
                // Slots are assigned even when the material's texture is null, which clears
                // whatever an earlier draw left bound there.
                Texture[] textures = context.Textures;
                textures[0] = diffuse;  // Diffuse
                textures[5] = material.NormalTexture; // Normal
                textures[6] = material.SpecularColorTexture; // Specular
                textures[3] = material.ReflectionTexture; // Reflection
            }
            // Programs are shared per type and defines, so each distinct bit combination gets its
            // own program.
            AbstractProgram program = GetProgram(9, defines);
            context.SetData(program, ref _parameters);
            return program;
        }

        public override void End(IDeviceContext context) {
            context.Textures[0] = null;
            context.Textures[5] = null;
            context.Textures[6] = null;
        }

        public override bool Equals(Effect other) {
            MultiLight fastEff = other as MultiLight;
            return (fastEff != null) && (fastEff == this);
        }

        public void SetView(ref Vector3D cameraPos, ref ColorF ambientColor) {
            // Resetting to 0 drops every light set before this call, so a SetPoint made before
            // SetView is lost.
            _defines = 0;
            _parameters.MveParameters.EyePosition = cameraPos;
            _parameters.Material.AmbientColor = ambientColor;
        }
        /// <summary>
        /// Each setter ORs in its own bit, so a repeat call only overwrites the position. For
        /// example, SetView, then SetPoint1, then SetDirection leaves _defines = 0x80000 |
        /// 0x4000000 = 0x4080000.
        /// </summary>
        public void SetPoint1(ref Vector3D position) {
            _defines |= 0x80000u;
            _parameters.Position1 = position;
        }
        public void SetPoint2(ref Vector3D position) {
            _defines |= 0x100000u;
            _parameters.Position2 = position;
        }
        public void SetPoint3(ref Vector3D position) {
            _defines |= 0x200000u;
            _parameters.Position3 = position;
        }
        public void SetPoint4(ref Vector3D position) {
            _defines |= 0x400000u;
            _parameters.Position4 = position;
        }
        public void SetPoint5(ref Vector3D position) {
            _defines |= 0x800000u;
            _parameters.Position5 = position;
        }
        public void SetDirection(ref Vector3D direction) {
            _defines |= 0x4000000u;
            _parameters.Direction = direction;
        }
    }
}
