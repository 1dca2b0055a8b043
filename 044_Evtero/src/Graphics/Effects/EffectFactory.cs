using System;
using System.Collections.Generic;

namespace Evtero.Graphics.Effects
{
    /// <summary>
    /// Makes an effect for a set of effect interfaces (a mask of EffectRegistrator bits): the
    /// effect of that one interface, or for several the joint effect that covers them all.
    /// </summary>
    public class EffectFactory
    {
        private readonly RenderSupport _renderSupport;
        private readonly Dictionary<uint, Func<RenderSupport, Effect>> _creators;

        public EffectFactory(RenderSupport renderSupport)
        {
            _renderSupport = renderSupport;
            _creators = new Dictionary<uint, Func<RenderSupport, Effect>>
            {
                { NullEffect.InterfaceMask, rs => new NullEffect(rs) },
                { Brightness.InterfaceMask, rs => new Brightness(rs) },
                { Contrast.InterfaceMask, rs => new Contrast(rs) },
                { Saturation.InterfaceMask, rs => new Saturation(rs) },
                { Hue.InterfaceMask, rs => new Hue(rs) },
                { VertexColor.InterfaceMask, rs => new VertexColor(rs) },
                { ColorOffset.InterfaceMask, rs => new ColorOffset(rs) },
                { Mask.InterfaceMask, rs => new Mask(rs) },
                { YuvConversion.InterfaceMask, rs => new YuvConversion(rs) },
                { MultiTexture.InterfaceMask, rs => new MultiTexture(rs) },
                { Blur.InterfaceMask, rs => new Blur(rs) },
                { MultiMask.InterfaceMask, rs => new MultiMask(rs) },
                { SignedDistanceField.InterfaceMask, rs => new SignedDistanceField(rs) },
                { ModelView.InterfaceMask, rs => new ModelView(rs) },
                { DirectionalLight.InterfaceMask, rs => new DirectionalLight(rs) },
                { PointLight.InterfaceMask, rs => new PointLight(rs) },
                { SpotLight.InterfaceMask, rs => new SpotLight(rs) },
                { MultiLight.InterfaceMask, rs => new MultiLight(rs) },
                { ExternalTexture.InterfaceMask, rs => new ExternalTexture(rs) },
                { OesConversion.InterfaceMask, rs => new OesConversion(rs) },
                { Yuv420BiPlanar.InterfaceMask, rs => new Yuv420BiPlanar(rs) },
                { Yuv420BiPlanarConversion.InterfaceMask, rs => new Yuv420BiPlanarConversion(rs) },
                { EdgeMask.InterfaceMask, rs => new EdgeMask(rs) },
                { Displacement.InterfaceMask, rs => new Displacement(rs) },
            };
        }

        /// <summary>
        /// Null for an empty mask or a set of interfaces that no effect covers.
        /// </summary>
        public Effect CreateEffect(uint mask)
        {
            if (mask == 0)
                return null;
            if (_creators.TryGetValue(mask, out var creator))
                return creator(_renderSupport);
            if ((mask & ~Joint.InterfaceMask) == 0)
                return new Joint(_renderSupport, mask);
            if ((mask & ~Joint2.InterfaceMask) == 0)
                return new Joint2(_renderSupport, mask);
            return null;
        }

        /// <summary>
        /// An effect that does what baseEffect does and also the interfaces of mask; baseEffect
        /// itself when it covers them already. The new effect starts with default parameters.
        /// </summary>
        public Effect ComposeEffect(Effect baseEffect, uint mask)
        {
            if (baseEffect == null)
                return CreateEffect(mask);
            uint baseMask = baseEffect.ImplementedInterfacesMask & ~NullEffect.InterfaceMask;
            if ((baseMask | mask) == baseMask)
                return baseEffect;
            return CreateEffect(baseMask | mask);
        }
    }
}
