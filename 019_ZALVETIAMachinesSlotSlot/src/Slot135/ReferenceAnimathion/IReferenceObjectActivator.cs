/*
 * Works a referenced game component through a movable reference renderer: Initialize takes the
 * object, renderer, an offset and scene version, Start takes start and end positions and an int
 * duration, Stop a start position.
 */
using ZALVETIA.Machines.Shared.Slot.Common.ReferenceObjects;
using Evtero;
using Evtero.Components;
using ContentSystem.Scenes;

namespace ZALVETIA.Machines.Slot.Slot.Slot135.ReferenceAnimathion
{
    internal interface IReferenceObjectActivator
    {
        void Initialize(GameComponent referencedObject, IMovableReferenceRenderer render, Vector2D offset, SceneVersion version);

        void Start(Vector2D startPosition, Vector2D endPosition, int duration);

        void Stop(Vector2D startPosition);

        void Deinitialize();
    }
}
