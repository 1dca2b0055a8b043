/*
 * Declares a disposable score item with a scene node and an int score setter.
 */
using System;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.Challenges
{
    public interface IChallengeEventScoreItem : IDisposable
    {
        AbstractNode EventScoreNode { get; }

        void SetEventScoreValue(int value);
    }
}
