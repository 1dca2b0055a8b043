/*
 * Compiles vertex and fragment shader sources and links them into a GL program that is rebuilt
 * across context loss. Link stores the sources and builds the program immediately when the device
 * is Normal. Otherwise OnContextReady builds it later from the stored sources. Subclasses provide
 * attribute setup before linking, uniform lookups after linking, and the locations of the
 * projection and bias uniforms, which SetProjectionMatrix and SetBias then write. An Id of -1
 * marks that no GL program currently exists.
 */
using Evtero.Exceptions;
using Evtero.Graphics;
using OpenTK.Graphics.ES20;

namespace Evtero.Internal.OpenGL
{
    #region shader

    internal abstract class AbstractOpenGlShader : Disposable
    {
        private int _id;

        /// <summary>
        /// The info log is written whenever it is non-empty, even on success. On a failed compile
        /// the shader object is deleted before throwing, so a failed constructor leaves no shader
        /// behind.
        /// </summary>
        protected AbstractOpenGlShader(string src, ShaderType type)
        {
            _id = GL.CreateShader(type);
            OpenGlHelper.ShaderSource(_id, src);
            GL.CompileShader(_id);

            var log = OpenGlHelper.GetShaderInfoLog(_id);
            if (!string.IsNullOrEmpty(log))
                Dev.Log.Info("Shader compile log:\n{0}", log);

            int code;
            GL.GetShader(_id, ShaderParameter.CompileStatus, out code);
            if (code == 0)
            {
                GL.DeleteShader(_id);
                throw new EvteroFatalException("Failed to create shader, see log");
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Setting _id to -1 makes a second Dispose do nothing.
            if (disposing && _id > -1)
            {
                GL.DeleteShader(_id);
                _id = -1;
            }
        }

        public int Id => _id;
    }

    internal class VertexShader : AbstractOpenGlShader
    {
        public VertexShader(string src) : base(src, ShaderType.VertexShader) { }
    }

    internal class FragmentShader : AbstractOpenGlShader
    {
        public FragmentShader(string src) : base(src, ShaderType.FragmentShader) { }
    }

    #endregion

    public abstract class OpenGlShaderProgram : AbstractProgram
    {
        private string _vertexShaderSource;
        private string _fragmentShaderSource;
        private int _projectionLocation;
        internal int biasLocation;
        /// <summary>
        /// -1 until Initialize creates a program, and -1 again after DeInitialize.
        /// </summary>
        public int Id;

        protected abstract void InitializeAttributeLocations();
        protected abstract void InitializeUniformLocations();
        protected abstract int ProjectionLocation();
        protected abstract int BiasLocation();

        public abstract int VertexElementLocation(int slot, Graphics.VertexLayout.VertexUsage usage);

        #region Constructor/destructor

        protected OpenGlShaderProgram(OpenGlGraphicsDevice device, ulong defines) : base(device, defines)
        {
            Id = -1;
        }

        #endregion

        #region Overrides

        protected override void OnContextReady()
        {
            if (Id == -1)
                Initialize();
        }

        protected override void OnContextLost()
        {
            if (Id != -1)
                DeInitialize();
        }

        /// <summary>
        /// Must run before the program is first built, because Initialize and later OnContextReady
        /// compile from the sources stored here.
        /// </summary>
        public void Link(ShaderSources shaderSources)
        {
            _vertexShaderSource = shaderSources.VertexShaderSource;
            _fragmentShaderSource = shaderSources.FragmentShaderSource;
            if (GraphicsDevice.Status == GraphicsDeviceStatus.Normal && Id == -1)
                Initialize();
        }

        private void Initialize()
        {
            Id = GL.CreateProgram();
            // GL returns 0 when it cannot create a program, so a non-positive id aborts the build.
            if (Id <= 0)
                throw new EvteroFatalException("Failed to create OpenGL program");
            // The shader objects are disposed right after linking. GL keeps a deleted shader alive
            // while it stays attached, so the linked program is unaffected.
            using (var vs = new VertexShader(_vertexShaderSource))
            using (var fs = new FragmentShader(_fragmentShaderSource))
            {
                GL.AttachShader(Id, vs.Id);
                GL.AttachShader(Id, fs.Id);

                // Runs after attaching and before linking, because attribute location bindings
                // take effect only when the program is linked.
                InitializeAttributeLocations();

                GL.LinkProgram(Id);
            }

            var log = OpenGlHelper.GetProgramInfoLog(Id);
            if (!string.IsNullOrEmpty(log))
                Dev.Log.Info("Program link log:\n{0}", log);

            int code;
            GL.GetProgram(Id, ProgramParameter.LinkStatus, out code);
            if (code == 0)
                throw new EvteroFatalException("Failed to link program, see log");

            // The program is made current before the uniform lookups, so any uniform values a
            // subclass sets there go to this program.
            GL.UseProgram(Id);
            InitializeUniformLocations();
            _projectionLocation = ProjectionLocation();
            biasLocation = BiasLocation();
        }

        private void DeInitialize()
        {
            GL.DeleteProgram(Id);
            Id = -1;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Id != -1)
                DeInitialize();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Pins the matrix and passes its memory as one block of 16 floats without transposing.
        /// Matrix4D must therefore be 16 contiguous floats in the order the shader expects. The
        /// value goes to the program currently in use.
        /// </summary>
        public unsafe void SetProjectionMatrix(ref Matrix4D mvp)
        {
            fixed (Matrix4D* p = &mvp)
                GL.UniformMatrix4(_projectionLocation, 1, false, (float*)p);
        }

        /// <summary>
        /// Writes to the bias uniform of the program currently in use, so this program must be
        /// current.
        /// </summary>
        public void SetBias(float bias1, float bias2, float bias3, float bias4)
        {
            GL.Uniform4(biasLocation, bias1, bias2, bias3, bias4);
        }
        #endregion
    }
}
