/*
 * Declares a disposable holder that exposes a container node, marked never null, for an image.
 */
using System;
using JetBrains.Annotations;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.Factory
{
    public interface IImageContainer : IDisposable
    {
        [NotNull]
        ContainerNode ImageHolder { get; }
    }
}
