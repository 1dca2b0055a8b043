using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Minigame.Fluent.Core.Data;

namespace ZALVETIA.Machines.Minigame.Fluent.Core.Engine
{
    /// <summary>
    /// Fluend Engine Interface.
    /// </summary>
    public interface IFluentEngine : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether <see cref="IFluentEngine"/> is in restoration.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this <see cref="IFluentEngine"/> is in restore; otherwise, <c>false</c>.
        /// </value>
        bool IsInRestore { get; }

        /// <summary>
        /// Called when [chocie].
        /// </summary>
        /// <param name="choiceName">Name of the chocie.</param>
        /// <param name="action">The action.</param>
        void OnChoice(string choiceName, Action<Choice> action);

        /// <summary>
        /// Called when [response for chocie].
        /// </summary>
        /// <param name="choiceName">Name of the chocie.</param>
        /// <param name="action">The action.</param>
        void OnResponseFor(string choiceName, Action<ServerResponse> action);

        /// <summary>
        /// Occurs when [on start].
        /// </summary>
        event Action OnStart;

        /// <summary>
        /// Occurs when [on finish].
        /// </summary>
        event Action<FinishResult> OnFinish;

        /// <summary>
        /// Occurs when [on restore].
        /// </summary>
        event Action<IEnumerable<ServerResponse>> OnRestore;

        /// <summary>
        /// Starts this instance.
        /// </summary>
        void Start();

        /// <summary>
        /// Restores the specified responses.
        /// </summary>
        /// <param name="responses">The responses.</param>
        void Restore(IEnumerable<ServerResponse> responses);

        /// <summary>
        /// Finishes the specified finish result.
        /// </summary>
        /// <param name="finishResult">The finish result.</param>
        void Finish(FinishResult finishResult);

        /// <summary>
        /// Preloads the specified scene.
        /// </summary>
        /// <param name="sceneName">Name of the scene.</param>
        void Preload(string sceneName);

        /// <summary>
        /// Changes the scene.
        /// </summary>
        /// <param name="scene">The scene.</param>
        void ChangeScene(string scene);

        /// <summary>
        /// Adds to current scene.
        /// </summary>
        /// <param name="sceneObject">The scene object.</param>
        void AddToCurrentScene(string sceneObject);

        /// <summary>
        /// Changes the state.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="states">The states.</param>
        /// <returns>Timing interface.</returns>
        IOnDoneInvoker ChangeState(string name, params string[] states);

        /// <summary>
        /// Changes the text.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="text">The text.</param>
        /// <returns>Timing interface.</returns>
        IOnDoneInvoker ChangeText(string name, params string[] text);

        /// <summary>
        /// Plays the sound.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="loop">if set to <c>true</c> [loop].</param>
        /// <returns>Timing interface.</returns>
        IOnDoneInvoker PlaySound(string name, bool loop = false);

        /// <summary>
        /// Stops the sound.
        /// </summary>
        /// <param name="name">The name.</param>
        void StopSound(string name);

        /// <summary>
        /// Stops the sounds.
        /// </summary>
        void StopSounds();
        /// <summary>
        /// Activates one choice by name. Unlike the chained calls above, it returns nothing, so no
        /// follow-up action can be attached with Then.
        /// </summary>
        void ActivateSingleChoice(string name);
    }
}
