/*
 * Six touch events, each matched by a Do method with the same arguments, plus enable flags for
 * touch and pointer and a pointer type.
 */
using Evtero.Platform;
using System;

namespace Evtero.Input
{
    public interface ITouchPanel
    {
        event Action<Touch> Down;

        /// <summary>
        /// Move and Up pass two Touch values, with the down touch first in DoMove and DoUp.
        /// </summary>
        event Action<Touch, Touch> Move;

        event Action<Touch, Touch> Up;

        event Action<Touch> Cancel;

        event Action<Touch> PointerMoved;

        event Action<Touch, Direction, float> WheelChanged;

        Boolean IsEnabled { get; set; }
        
        Boolean IsPointerEnabled { get; set; }

        PointerType PointerType { get; set; }

        void DoDown(Touch down);

        void DoMove(Touch down, Touch move);

        void DoUp(Touch down, Touch up);

        void DoPointerMove(Touch pointerMove);

        void DoWheelChanged(Touch touch, Direction direction, float wheelDelta);

        void DoCancel(Touch cancel);
    }
}
