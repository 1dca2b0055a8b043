namespace Evtero.Scene.Components
{
    /// <summary>
    /// This structure is used to describe a material.
    /// It provides ways to reference textures by name and binding by numbers.
    /// </summary>
    public struct MaterialDescription
    {
        #region Constants

        /// <summary>
        /// The default material description.
        /// </summary>
        public readonly static MaterialDescription Default;

        #endregion

        #region Fields

        /// <summary>
        /// The diffuse texture name
        /// </summary>
        public string DiffuseTextureName;

        /// <summary>
        /// The normal texture name
        /// </summary>
        public string NormalTextureName;

        /// <summary>
        /// The specular color texture name
        /// </summary>
        public string SpecularColorTextureName;

        /// <summary>
        /// The reflection texture name
        /// </summary>
        public string ReflectionTextureName;

        /// <summary>
        /// The blend description
        /// </summary>
        public Evtero.Graphics.States.BlendDescription BlendDescription;
        /// <summary>
        /// The sampler description
        /// </summary>
        public Evtero.Graphics.States.SamplerDescription SamplerDescription;

        /// <summary>
        /// The material parameters
        /// </summary>
        public Evtero.Graphics.MaterialParameters Parameters;

        #endregion


        #region Constructor

        /// <summary>
        /// Initializes the <see cref="MaterialDescription" /> class.
        /// </summary>
        static MaterialDescription() { }

        #endregion
    }
}
