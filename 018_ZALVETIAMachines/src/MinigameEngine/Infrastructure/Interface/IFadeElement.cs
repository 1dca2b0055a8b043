using System;
using Evtero.Components;

namespace MinigameEngine.Infrastructure.Interface
{
    /// <summary>The dimming layer a mini game puts under its popups, of either scene version.</summary>
    public interface IFadeElement : IDisposable
    {
        int DrawOrder { get; set; }

        float Fade { get; set; }

        /// <summary>The layer's scene object or node, to be added under the popup.</summary>
        GameComponent SceneElement { get; }
    }
}
