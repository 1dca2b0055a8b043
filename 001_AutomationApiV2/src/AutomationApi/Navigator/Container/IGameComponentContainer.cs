using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Graphics.States;

namespace AutomationApi.Navigator.Container
{
    /// <summary>
    /// A node of the game (the game itself, a scene object or another component) as the tests walk
    /// and measure it. Disposing it stops it following its source's children.
    /// </summary>
    public interface IGameComponentContainer : IDisposable
    {
        object Source { get; }

        IGameComponentContainer Parent { get; }

        /// <summary>
        /// The source's id, null where it has none.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// The source's kind by the type name mapping.
        /// </summary>
        string TypeName { get; }

        Rectangle TouchableArea { get; }

        /// <summary>
        /// Set where the source clips what it draws, else null.
        /// </summary>
        RasterizerContext RasterizerContext { get; }

        IReadOnlyList<IGameComponentContainer> GetChildren();

        Vector2D CalculateLocalToWorld(Vector2D point);

        Vector2D[] CalculateCornerPointsInWorld(RectangleF rect);

        RectangleF GetBoundingRectInWorld(RectangleF rectangle);

        /// <summary>
        /// The bounds of the source in world space.
        /// </summary>
        RectangleF GetCornerPoints();

        bool IsVisible();

        /// <summary>
        /// Set where the source draws in a coordinate system of its own, else null.
        /// </summary>
        ProjectionState GetProjectionState();

        /// <summary>
        /// A custom attribute's value, else the source's public member of that name as text; null
        /// when there is neither.
        /// </summary>
        string GetAttribute(string name);
    }
}
