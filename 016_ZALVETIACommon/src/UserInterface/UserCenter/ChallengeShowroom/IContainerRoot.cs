using System;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.UserCenter.ChallengeShowroom
{
    /// <summary>
    /// Content that a showroom panel holds (a message panel's message) and disposes with itself.
    /// </summary>
    public interface IContainerRoot : IDisposable
    {
        AbstractNode Root { get; }
    }
}
