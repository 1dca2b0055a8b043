/*
 * Adds lighting and material support on top of the 3D program. Capabilities turns bits 11 to 16 of
 * Defines into feature names, and InitializeUniformLocations looks up and caches the lighting and
 * material uniform locations after the base lookups.
 */
using OpenTK.Graphics.ES20;
using System;
using System.Collections.Generic;

namespace Evtero.Internal.OpenGL
{
    /// <summary>
    /// Default 3D Program that support Lights and material.
    /// </summary>
    internal class OpenGlDefault3DProgram : OpenGl3DProgram
    {
        private int _diffuseLocation;
        private int _ambientLocation;
        private int _specularLocation;
        private int _shininessLocation;
        private int _lightPositionLocation;
        private int _lightDirectionLocation;
        private int _eyePositionLocation;
        private int _constantAttLocation;
        private int _linearAttLocation;
        private int _quadAttLocation;
        private int _lightColorLocation;
        private int _spotCutoffLocation;
        private int _spotExpLocation;

        public OpenGlDefault3DProgram(OpenGlGraphicsDevice device, UInt64 defines) : base(device, defines) { }

        public override void Capabilities(List<String> capsList)
        {
            // Own features are added before the base ones. For example, Defines 0x4800 has bits 11
            // and 14 set, which adds "DIRLIGHT" then "SPECULAR".
            if ((Defines & (1 << 11)) != 0) capsList.Add("DIRLIGHT");
            if ((Defines & (1 << 12)) != 0) capsList.Add("POINTLIGHT");
            if ((Defines & (1 << 13)) != 0) capsList.Add("SPOTLIGHT");
            if ((Defines & (1 << 14)) != 0) capsList.Add("SPECULAR");
            if ((Defines & (1 << 15)) != 0) capsList.Add("NORMALMAP");
            if ((Defines & (1 << 16)) != 0) capsList.Add("SPECULARCOLORMAP");
            base.Capabilities(capsList);
        }

        protected override void InitializeUniformLocations()
        {
            // The base locations are set up first, then the lighting locations are added.
            base.InitializeUniformLocations();

            // glUniform writes to the program that is currently in use, so program Id must be
            // bound when this runs; us_1 gets 5 and us_2 gets 6.
            GL.Uniform1(GL.GetUniformLocation(Id, "us_1"), 5);
            GL.Uniform1(GL.GetUniformLocation(Id, "us_2"), 6);

            // GL returns -1 for any name the compiled shader lacks, for example a light uniform
            // left out by Defines, and GL ignores uniform writes to -1.
            _diffuseLocation = GL.GetUniformLocation(Id, "diffuseColor");
            _ambientLocation = GL.GetUniformLocation(Id, "ambientColor");
            _specularLocation = GL.GetUniformLocation(Id, "specularColor");
            _shininessLocation = GL.GetUniformLocation(Id, "shininess");
            _lightPositionLocation = GL.GetUniformLocation(Id, "lightPosition");
            _lightDirectionLocation = GL.GetUniformLocation(Id, "lightDirection");
            _eyePositionLocation = GL.GetUniformLocation(Id, "eyePosition");
            _constantAttLocation = GL.GetUniformLocation(Id, "constantAtt");
            _linearAttLocation = GL.GetUniformLocation(Id, "linearAtt");
            _quadAttLocation = GL.GetUniformLocation(Id, "quadAtt");
            _lightColorLocation = GL.GetUniformLocation(Id, "lightColor");
            _spotCutoffLocation = GL.GetUniformLocation(Id, "spotCutoff");
            _spotExpLocation = GL.GetUniformLocation(Id, "spotExp");
        }
    }
}
