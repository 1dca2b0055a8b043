/*
 * Declares a disposable character with a scene node, an awaitable move along a list of control
 * nodes, and a setter for its start position.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Character
{
    public interface ICharacter : IDisposable
    {
        ContainerNode CharacterNode { get; }
        Task MoveAsync(IList<ControlNode> points);
        void InitializeStartPosition(Vector2D startPosition);
    }
}
