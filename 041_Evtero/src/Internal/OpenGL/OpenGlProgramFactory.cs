/*
 * Maps integer program type codes to constructors for OpenGL shader programs and builds linked
 * programs from them. The constructor seeds codes 0 to 10, and RegisterProgram can add new codes
 * or replace any existing one. CreateProgram first looks up the creator and builds the program. It
 * then passes an empty string list to the program's Capabilities call. Next it asks the shader
 * source provider for sources by the program's vertex and fragment names and that list, and
 * finally links the program.
 */
using System;
using Evtero.Graphics;
using System.Collections.Generic;

namespace Evtero.Internal.OpenGL
{
    public class OpenGlProgramFactory : IProgramFactory
    {
        /// <summary>
        /// Keyed by type code. Each creator receives the device and the defines bit mask and
        /// returns a program that is not yet linked.
        /// </summary>
        private readonly Dictionary<int, Func<IGraphicsDevice, ulong, AbstractProgram>> _funcs;
        private readonly ShaderSourceProvider _shaderSourceProvider;

        public OpenGlProgramFactory(ShaderSourceProvider provider)
        {
            _shaderSourceProvider = provider;
            _funcs = new Dictionary<int, Func<IGraphicsDevice, ulong, AbstractProgram>>();
            _funcs.Add(0, (gd, defs) => new OpenGl20BaseProgram((OpenGlGraphicsDevice)gd, defs));
            _funcs.Add(1, (gd, defs) => new OpenGl20DefaultProgram((OpenGlGraphicsDevice)gd, defs));
            _funcs.Add(2, (gd, defs) => new BrightnessProgram((OpenGlGraphicsDevice)gd, defs));
            _funcs.Add(3, (gd, defs) => new ContrastProgram((OpenGlGraphicsDevice)gd, defs));
            _funcs.Add(4, (gd, defs) => new SaturationProgram((OpenGlGraphicsDevice)gd, defs));
            _funcs.Add(5, (gd, defs) => new HueProgram((OpenGlGraphicsDevice)gd, defs));
            _funcs.Add(6, (gd, defs) => new BlurProgram((OpenGlGraphicsDevice)gd, defs));
            _funcs.Add(7, (gd, defs) => new OcclusionProgram((OpenGlGraphicsDevice)gd, defs));
            _funcs.Add(8, (gd, defs) => new LightMapProgram((OpenGlGraphicsDevice)gd, defs));
            _funcs.Add(9, (gd, defs) => new OpenGlMultiLight3DProgram((OpenGlGraphicsDevice)gd, defs));
            _funcs.Add(10, (gd, defs) => new SignedDistanceFieldProgram((OpenGlGraphicsDevice)gd, defs));
        }

        public AbstractProgram CreateProgram(IGraphicsDevice device, int type, ulong defines)
        {
            // An unregistered type code returns null rather than throwing. Every creator, built in
            // or registered, must return an OpenGlShaderProgram subclass, or the cast throws
            // before the try block is reached.
            if (_funcs.TryGetValue(type, out var func))
            {
                // Here we still use the cast, as func returns AbstractProgram
                var p = (OpenGlShaderProgram)func(device, defines);
                var defs = new List<string>();
                // If gathering capabilities, fetching sources or linking fails, the half-built
                // program is disposed so its GL objects are released. The bare throw then rethrows
                // the original exception with its stack trace intact.
                try
                {
                    p.Capabilities(defs);
                    var sources = _shaderSourceProvider.GetShaderSources(p.VertexProgramName, p.FragmentProgramName, defs);
                    p.Link(sources);
                }
                catch
                {
                    (p as IDisposable)?.Dispose();
                    throw;
                }
                return p;
            }
            return null;
        }

        public void RegisterProgram(int type, Func<IGraphicsDevice, ulong, AbstractProgram> creator)
        {
            // Uses the indexer rather than Add, so registering an existing code replaces its
            // creator instead of throwing.
            _funcs[type] = creator;
        }
    }
}
