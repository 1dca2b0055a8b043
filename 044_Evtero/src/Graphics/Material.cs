/*
 * Describes surface appearance. MaterialParameters holds the lighting colours and shininess,
 * MaterialDescription names the textures and states a material is made from, and Material holds
 * the resolved textures and states. Material takes one reference on each of its four textures when
 * built and releases them when disposed, so a texture shared between materials is counted once per
 * holder.
 */
using Evtero.Graphics.States;
using Evtero.Utils;

namespace Evtero.Graphics {
    public struct MaterialParameters {
        public ColorF AmbientColor;
        public ColorF DiffuseColor;
        public ColorF SpecularColor;
        public float Shininess;

        /// <summary>
        /// All three colours are black and shininess is 0.
        /// </summary>
        public static readonly MaterialParameters Default = new MaterialParameters {
            AmbientColor = ColorF.Black,
            DiffuseColor = ColorF.Black,
            SpecularColor = ColorF.Black,
            Shininess = 0.0f
        };
    }

    public struct MaterialDescription {
        public string DiffuseTextureName;
        public string NormalTextureName;
        public string SpecularColorTextureName;
        public string ReflectionTextureName;

        public BlendDescription BlendDescription;

        public SamplerDescription SamplerDescription;

        public MaterialParameters Parameters;

        /// <summary>
        /// It has no initializer, so every field keeps its type's default and the four texture
        /// names are null.
        /// </summary>
        public static readonly MaterialDescription Default;
    }

    public class Material : Disposable {
        public readonly Texture2D DiffuseTexture;
        public readonly Texture2D NormalTexture;
        public readonly Texture2D SpecularColorTexture;
        public readonly TextureCube ReflectionTexture;

        public readonly BlendState BlendState;
        public readonly SamplerState SamplerState;
        public MaterialParameters Parameters;

        public Material(Texture2D diffuseTexture, Texture2D normalTexture,
            Texture2D specularColorTexture, TextureCube reflectionTexture, BlendState blendState,
            SamplerState samplerState, MaterialParameters parameters) {
            DiffuseTexture = diffuseTexture;
            NormalTexture = normalTexture;
            SpecularColorTexture = specularColorTexture;
            ReflectionTexture = reflectionTexture;

            SamplerState = samplerState;
            BlendState = blendState;
            Parameters = parameters;

            // These references are matched one to one by the releases in Dispose; the blend and
            // sampler states are stored without taking a reference.
            DiffuseTexture.AddReference();
            NormalTexture.AddReference();
            SpecularColorTexture.AddReference();
            ReflectionTexture.AddReference();
        }

        protected override void Dispose(bool disposing) {
            // Textures are released only on explicit disposal, not on a call with disposing set to
            // false.
            if (disposing) {
                DiffuseTexture.Release();
                NormalTexture.Release();
                SpecularColorTexture.Release();
                ReflectionTexture.Release();
            }
        }
    }
}
