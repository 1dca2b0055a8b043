using System;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Loading
{
    /// <summary>
    /// Provide Loading Screen content
    /// </summary>
    public interface ILoadingScreen : IDisposable
    {
        /// <summary>
        /// Called when loading process was done
        /// </summary>
        void Done();

        /// <summary>
        /// Called multiple times indicating loading progress
        /// </summary>
        /// <param name="value">Progress value</param>
        void Advance(float value);

        /// <summary>
        /// Should return scene which will render loading screen and will be added to root scene.
        /// </summary>
        SceneObject Scene { get; }
    }
}
