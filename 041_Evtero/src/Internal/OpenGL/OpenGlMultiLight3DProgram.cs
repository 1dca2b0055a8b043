/*
 * Feeds the multi-light 3D shader. It looks up one location each for the material colours,
 * shininess, five light positions, the light direction, the eye position and the model matrix, and
 * it fixes three samplers to units 5, 6 and 3. SetData reads a parameter block in two stages and
 * writes only as much as the byte count covers. Capabilities turns define bits into shader macros,
 * so only the lights and maps whose bits are set get compiled in; any uniform compiled out gets
 * location -1.
 */
using System.Collections.Generic;


namespace Evtero.Internal.OpenGL
{
    internal class OpenGlMultiLight3DProgram : OpenGl3DProgram
    {
        /// <summary>
        /// Each location is filled by InitializeUniformLocations and used only by SetData.
        /// </summary>
        private int _diffuseLocation;
        private int _ambientLocation;
        private int _specularLocation;
        private int _shininessLocation;
        private int _lightPosition1Location;
        private int _lightPosition2Location;
        private int _lightPosition3Location;
        private int _lightPosition4Location;
        private int _lightPosition5Location;
        private int _lightDirectionLocation;
        private int _eyePositionLocation;
        private int _modelMatrixLocation;


        public OpenGlMultiLight3DProgram(OpenGlGraphicsDevice device, ulong defines) : base(device, defines)
        {
        }


        /// <summary>
        /// data is a Default3DMultiLightParameters. The model-view effect sends only a
        /// Default3DParameters (shorter, other field order after the MVE part): from such data
        /// only the MVE part is read.
        /// </summary>
        public override unsafe void SetData(System.IntPtr data, int count)
        {
            var p = (Graphics.Default3DMultiLightParameters*)data;
            // count is taken as bytes, so anything shorter than MveParameters writes nothing at
            // all.
            if (count < sizeof(Graphics.MveParameters))
                return;
            // The matrix is passed as 16 floats from the struct's address with no transpose, so
            // Model's memory order must already be what the shader expects.
            OpenTK.Graphics.ES20.GL.UniformMatrix4(_modelMatrixLocation, 1, false, (float*)&p->MveParameters.Model);
            OpenTK.Graphics.ES20.GL.Uniform3(_eyePositionLocation, p->MveParameters.EyePosition.X, p->MveParameters.EyePosition.Y, p->MveParameters.EyePosition.Z);
            if (count < sizeof(Graphics.Default3DMultiLightParameters))
                return;
            // All five positions are written even when fewer POINTLIGHT bits are set; the missing
            // ones have location -1, and GL ignores writes to them.
            OpenTK.Graphics.ES20.GL.Uniform3(_lightPosition1Location, p->Position1.X, p->Position1.Y, p->Position1.Z);
            OpenTK.Graphics.ES20.GL.Uniform3(_lightPosition2Location, p->Position2.X, p->Position2.Y, p->Position2.Z);
            OpenTK.Graphics.ES20.GL.Uniform3(_lightPosition3Location, p->Position3.X, p->Position3.Y, p->Position3.Z);
            OpenTK.Graphics.ES20.GL.Uniform3(_lightPosition4Location, p->Position4.X, p->Position4.Y, p->Position4.Z);
            OpenTK.Graphics.ES20.GL.Uniform3(_lightPosition5Location, p->Position5.X, p->Position5.Y, p->Position5.Z);
            OpenTK.Graphics.ES20.GL.Uniform3(_lightDirectionLocation, p->Direction.X, p->Direction.Y, p->Direction.Z);
            // A pointer into the block reads the material in place instead of copying it out.
            var m = &p->Material;
            OpenTK.Graphics.ES20.GL.Uniform4(_diffuseLocation, m->DiffuseColor.R, m->DiffuseColor.G, m->DiffuseColor.B, m->DiffuseColor.A);
            OpenTK.Graphics.ES20.GL.Uniform4(_ambientLocation, m->AmbientColor.R, m->AmbientColor.G, m->AmbientColor.B, m->AmbientColor.A);
            OpenTK.Graphics.ES20.GL.Uniform4(_specularLocation, m->SpecularColor.R, m->SpecularColor.G, m->SpecularColor.B, m->SpecularColor.A);
            OpenTK.Graphics.ES20.GL.Uniform1(_shininessLocation, m->Shininess);
        }

        public override string VertexProgramName => "VertexShader3DMultiLight.glsl";
        public override string FragmentProgramName => "PixelShader3DMultiLight.glsl";

        public override void Capabilities(List<string> capsList)
        {
            base.Capabilities(capsList);

            // Bits 19 to 23 enable point lights one to five, one bit each, so any mix of lights
            // can be chosen.
            if ((Defines & (1ul << 19)) != 0)
                capsList.Add("POINTLIGHT1");
            if ((Defines & (1ul << 20)) != 0)
                capsList.Add("POINTLIGHT2");
            if ((Defines & (1ul << 21)) != 0)
                capsList.Add("POINTLIGHT3");
            if ((Defines & (1ul << 22)) != 0)
                capsList.Add("POINTLIGHT4");
            if ((Defines & (1ul << 23)) != 0)
                capsList.Add("POINTLIGHT5");

            // Bit 17 adds NORMALMAP, 16 adds SPECULAR, 18 adds SPECULARCOLORMAP, 25 adds
            // REFLECTIONMAP and 26 adds DIRECTIONLIGHT; bits 13 to 15 add the three material
            // colour macros.
            if ((Defines & (1ul << 17)) != 0)
                capsList.Add("NORMALMAP");

            if ((Defines & (1ul << 16)) != 0)
                capsList.Add("SPECULAR");

            if ((Defines & (1ul << 13)) != 0)
                capsList.Add("DIFFUSECOLOR");
            if ((Defines & (1ul << 14)) != 0)
                capsList.Add("SPECULARCOLOR");
            if ((Defines & (1ul << 15)) != 0)
                capsList.Add("AMBIENTCOLOR");

            if ((Defines & (1ul << 18)) != 0)
                capsList.Add("SPECULARCOLORMAP");

            if ((Defines & (1ul << 25)) != 0)
                capsList.Add("REFLECTIONMAP");

            if ((Defines & (1ul << 26)) != 0)
                capsList.Add("DIRECTIONLIGHT");
        }


        protected override void InitializeUniformLocations()
        {
            base.InitializeUniformLocations();


            // Textures for us_1, us_2 and us_A must be bound to units 5, 6 and 3, matching the
            // values set here: the multi-light effect puts the normal map in slot 5, the specular
            // colour map in 6 and the reflection cube map in 3, and the sources read them so.
            var envMapLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "us_1");
            // Uniform1 acts on the program in use, so Id must be bound while these sampler units
            // are set.
            OpenTK.Graphics.ES20.GL.Uniform1(envMapLocation, 5);

            var reflMapLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "us_2");
            OpenTK.Graphics.ES20.GL.Uniform1(reflMapLocation, 6);

            var normMapLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "us_A");
            OpenTK.Graphics.ES20.GL.Uniform1(normMapLocation, 3);

            // The colour and shininess locations are looked up even when their bits are off; they
            // are then -1, and SetData's writes to them do nothing.
            _diffuseLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "diffuseColor");
            _ambientLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "ambientColor");
            _specularLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "specularColor");
            _shininessLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "shininess");
            _lightPosition1Location = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "lightPosition1");
            _lightPosition2Location = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "lightPosition2");
            _lightPosition3Location = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "lightPosition3");
            _lightPosition4Location = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "lightPosition4");
            _lightPosition5Location = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "lightPosition5");
            _lightDirectionLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "lightDirection");
            _eyePositionLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "eyePosition");
            // The model matrix uniform is named model4 in the shader source; renaming it on either
            // side leaves the location at -1 and the matrix unset.
            _modelMatrixLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "model4");
        }
    }
}
