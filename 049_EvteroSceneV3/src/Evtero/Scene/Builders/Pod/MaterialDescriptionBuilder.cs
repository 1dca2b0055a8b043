/*
 * Converts POD materials into material descriptions, one per material in the same order, against
 * one shared texture array. Each description gets four texture names looked up by index, three
 * colors whose alpha is the material opacity, a shininess scaled from the stored value, and a
 * blend description mapped field by field from the POD blend settings. Any blend operation or
 * factor that is not mapped throws, so a single such material stops the whole conversion.
 */
namespace Evtero.Scene.Builders.Pod
{
    using System;
    using Evtero.Graphics.States;
    using Evtero.Resource.Pod;
    using Evtero.Scene.Components;

    public static class MaterialDescriptionBuilder
    {
        #region Methods

        public static MaterialDescription[] BuildDescriptions(Material[] materials, Texture[] textures)
        {
            var materialDescriptions = new MaterialDescription[materials.Length];
            for (var i = 0; i < materialDescriptions.Length; i++)
            {
                materialDescriptions[i] = BuildDescription(materials[i], textures);
            }

            return materialDescriptions;
        }

        public static MaterialDescription BuildDescription(Material material, Texture[] textures)
        {
            MaterialDescription description;
            description = new MaterialDescription();
            // A negative index means no texture and yields an empty name; any other index must lie
            // inside the texture array or the lookup throws.
            description.DiffuseTextureName = TextureName(textures, material.DiffuseTextureIndex);
            description.NormalTextureName = TextureName(textures, material.NormalTextureIndex);
            description.SpecularColorTextureName = TextureName(textures, material.SpecularColorTextureIndex);
            description.ReflectionTextureName = TextureName(textures, material.ReflectionTextureIndex);
            // Diffuse, ambient and specular all take the material opacity as alpha; their RGB
            // values are copied unchanged.
            ToColorF(ref material.DiffuseColor, material.Opacity, out description.Parameters.DiffuseColor);
            ToColorF(ref material.AmbientColor, material.Opacity, out description.Parameters.AmbientColor);
            ToColorF(ref material.SpecularColor, material.Opacity, out description.Parameters.SpecularColor);
            ToBlendDescription(ref material, out description.BlendDescription);
            // The stored value is squared and scaled by 1000; example: 0.5 gives 0.25 * 1000 =
            // 250, and 0.1 gives 10.
            description.Parameters.Shininess = (float)Math.Pow(material.Shininess, 2) * 1000;

            return description;
        }

        private static string TextureName(Texture[] textures, int index)
        {
            if (index < 0)
            {
                return string.Empty;
            }

            return textures[index].Name;
        }

        private static void ToColorF(ref Color3 color3, float alpha, out ColorF color)
        {
            color.R = color3.R;
            color.G = color3.G;
            color.B = color3.B;
            color.A = alpha;
        }

        /// <summary>
        /// Every blend field is converted even when blending is off, so an unmapped operation or
        /// factor still throws for a non-blended material.
        /// </summary>
        private static void ToBlendDescription(ref Material material, out BlendDescription blendDescription)
        {
            // Blending is on only when the Blending bit is set in the material flags.
            blendDescription.Enable = (material.Flags & MaterialFlags.Blending) != 0;
            blendDescription.BlendFunction = ToBlendFunction(material.ColorBlendOperation);
            blendDescription.BlendAlphaFunction = ToBlendFunction(material.AlphaBlendOperation);
            blendDescription.SourceBlendFactor = ToBlendFactor(material.SrcColorBlendFactor);
            blendDescription.SourceAlphaBlendFactor = ToBlendFactor(material.SrcAlphaBlendFactor);
            blendDescription.DestinationBlendFactor = ToBlendFactor(material.DstColorBlendFactor);
            blendDescription.DestinationAlphaBlendFactor = ToBlendFactor(material.DstAlphaBlendFactor);
            // All four color channels are written, whatever the material says.
            blendDescription.ColorWriteMask = ColorWriteMask.RedGreenBlueAlpha;
        }

        private static BlendFunction ToBlendFunction(BlendOperation operation)
        {
            switch (operation)
            {
                // BlendEquationEXT is treated as additive blending; the other listed operations
                // map by name.
                case BlendOperation.BlendEquationEXT:
                    return BlendFunction.Add;

                case BlendOperation.Max:
                    return BlendFunction.Max;

                case BlendOperation.Min:
                    return BlendFunction.Min;

                case BlendOperation.Subtract:
                    return BlendFunction.Subtract;

                case BlendOperation.ReverseSubtract:
                    return BlendFunction.ReverseSubtract;

                // Any operation not listed throws NotSupportedException.
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Maps each listed POD blend value to the factor of the same meaning; any other value
        /// throws NotSupportedException.
        /// </summary>
        private static BlendFactor ToBlendFactor(BlendValue blendValue)
        {
            switch (blendValue)
            {
                case BlendValue.Zero:
                    return BlendFactor.Zero;

                case BlendValue.One:
                    return BlendFactor.One;

                case BlendValue.SrcColor:
                    return BlendFactor.SourceColor;

                case BlendValue.SrcAlpha:
                    return BlendFactor.SourceAlpha;

                case BlendValue.DstAlpha:
                    return BlendFactor.DestinationAlpha;

                case BlendValue.DstColor:
                    return BlendFactor.DestinationColor;

                case BlendValue.OneMinusSrcColor:
                    return BlendFactor.OneMinusSourceColor;

                case BlendValue.OneMinusSrcAlpha:
                    return BlendFactor.OneMinusSourceAlpha;

                case BlendValue.OneMinusDstAlpha:
                    return BlendFactor.OneMinusDestinationAlpha;

                case BlendValue.OneMinusDstColor:
                    return BlendFactor.OneMinusDestinationColor;

                default:
                    throw new NotSupportedException();
            }
        }

        #endregion
    }
}
