/*
 * Builds EmotionParticle effects from particle resources stored in a package. Each layer's emitter
 * may name a sprite sheet, a colour mask image and a turbulence map. Every asset that is named is
 * loaded through the given content manager, and the layer is then built from the emitter, its
 * keyframes, those assets and the layer's flags, capacity and indices. The asynchronous builder
 * follows the same steps, awaiting each load in turn, and a null resource yields null.
 */
using System.Threading.Tasks;
using Evtero.Graphics;
using Evtero.Particles.Emotion;
using Evtero.Resource;
using Evtero.Resource.Package;
using Evtero.Resource.Particles;
using Evtero.Sprite;
using Evtero.Images;

namespace Evtero.Content;

public class PackageParticlesReader : IPackageTypeReader<EmotionParticle>
{
    public EmotionParticle ReadType(
        ResourceInfo info,
        Package package,
        PackageContentManager manager)
    {
        // Dependencies are loaded through Support.ContentManager, the hierarchy-aware manager, so
        // a sprite or image may come from another manager in the hierarchy.
        return BuildType(package.ReadResource<ParticlesResource>(info.Name), manager.Support.ContentManager);
    }

    public Task<EmotionParticle> ReadTypeAsync(
        ResourceInfo info,
        Package package,
        PackageContentManager manager)
    {
        return BuildTypeAsync(package.ReadResource<ParticlesResource>(info.Name), manager.Support.ContentManager);
    }

    public object ReadObject(ResourceInfo info, Package package, PackageContentManager manager)
    {
        return ReadType(info, package, manager);
    }

    public async Task<object> ReadObjectAsync(
        ResourceInfo info,
        Package package,
        PackageContentManager manager)
    {
        return await ReadTypeAsync(info, package, manager);
    }

    /// <summary>
    /// Static and accepting any IContentManager, so it can build from a resource however it was
    /// obtained, not only from a package.
    /// </summary>
    public static EmotionParticle BuildType(ParticlesResource resource, IContentManager manager)
    {
        if (resource != null)
        {
            var layerResources = resource.Layers;

            // One output layer per resource layer, in the same order; an empty Layers array gives
            // an effect with no layers.
            var layers = new EmotionParticleLayer[layerResources.Length];

            for (var i = 0; i < layerResources.Length; i++)
            {
                var layerResource = layerResources[i];
                SpriteFrameSheet sprite = null;
                Image image = null;
                Image turbulence = null;
                // A null or empty name means the layer has no such asset, and that argument stays
                // null in the built layer.
                if (!string.IsNullOrEmpty(layerResource.EmitterResource.SpriteName))
                {
                    sprite = manager.Load<SpriteFrameSheet>(layerResource.EmitterResource.SpriteName);
                }
                if (!string.IsNullOrEmpty(layerResource.EmitterResource.ColorMaskName))
                {
                    // The colour mask asks for Color as the preferred surface format; the
                    // turbulence map below is loaded by name alone, with no options.
                    var option = ImageOption.DefaultImageOption;
                    option.PrefferedFormat = SurfaceFormat.Color;
                    // Wrapping the name in an ImageResourceInfo is how the preferred format
                    // reaches the image loader; a bare name would carry no options.
                    var info = new ImageResourceInfo(typeof(Image), layerResource.EmitterResource.ColorMaskName, option);

                    image = manager.Load<Image>(info);
                }
                if (!string.IsNullOrEmpty(layerResource.EmitterResource.TurbulenceMapName))
                {
                    turbulence = manager.Load<Image>(layerResource.EmitterResource.TurbulenceMapName);
                }
                var layer = new EmotionParticleLayer(layerResource.EmitterResource, layerResource.KeyFrames, sprite, image, turbulence, layerResource.ParticlesFlags, layerResource.Capacity, layerResource.BirthIndex, layerResource.DeathIndex);
                layers[i] = layer;
            }

            return new EmotionParticle(layers);
        }

        return null;
    }

    public static async Task<EmotionParticle> BuildTypeAsync(ParticlesResource resource, IContentManager manager)
    {
        if (resource != null)
        {
            var layerResources = resource.Layers;

            var layers = new EmotionParticleLayer[layerResources.Length];

            // Loads are awaited one after another, asset by asset and layer by layer, so the total
            // time is the sum of all the loads.
            for (var i = 0; i < layerResources.Length; i++)
            {
                var layerResource = layerResources[i];
                SpriteFrameSheet sprite = null;
                Image image = null;
                Image turbulence = null;
                if (!string.IsNullOrEmpty(layerResource.EmitterResource.SpriteName))
                {
                    sprite = await manager.LoadAsync<SpriteFrameSheet>(layerResource.EmitterResource.SpriteName);
                }
                if (!string.IsNullOrEmpty(layerResource.EmitterResource.ColorMaskName))
                {
                    var option = ImageOption.DefaultImageOption;
                    option.PrefferedFormat = SurfaceFormat.Color;
                    var info = new ImageResourceInfo(typeof(Image), layerResource.EmitterResource.ColorMaskName, option);

                    image = await manager.LoadAsync<Image>(info);
                }
                if (!string.IsNullOrEmpty(layerResource.EmitterResource.TurbulenceMapName))
                {
                    turbulence = await manager.LoadAsync<Image>(layerResource.EmitterResource.TurbulenceMapName);
                }
                var layer = new EmotionParticleLayer(layerResource.EmitterResource, layerResource.KeyFrames, sprite, image, turbulence, layerResource.ParticlesFlags, layerResource.Capacity, layerResource.BirthIndex, layerResource.DeathIndex);
                layers[i] = layer;
            }

            return new EmotionParticle(layers);
        }

        return await Task.FromResult<EmotionParticle>(null);
    }
}
