/*
 * Stands in for a component that has no container of its own. Every geometric query answers with
 * an empty value, or the point unchanged. It has no children, no clip and no projection, and only
 * IsVisible reads the source.
 */
using System.Collections.Generic;
using AutomationApi.Navigator.Container.CustomAttributes;
using AutomationApi.Navigator.Mapping;
using Evtero;
using Evtero.Components;
using Evtero.Graphics.States;

namespace AutomationApi.Navigator.Container
{
    /// <summary>
    /// A component the factory has no container for: a leaf with no area in the world, visible as
    /// its own flag says.
    /// </summary>
    public class EmptyContainer : GameComponentContainerBase<GameComponent>
    {
        /// <summary>
        /// One shared empty array serves every instance, since nothing ever adds to it.
        /// </summary>
        static readonly IGameComponentContainer[] NoChildren = new IGameComponentContainer[0];

        public EmptyContainer(GameComponent source, IContainerFactory factory, ISceneTypeNameMapping typeNameMapping, IGameComponentContainer parent, ICustomAttributeProvider customAttributeProvider)
            : base(source, factory, typeNameMapping, parent, customAttributeProvider)
        {
        }

        public override Rectangle TouchableArea => Rectangle.Empty;

        public override RasterizerContext RasterizerContext => null;

        public override IReadOnlyList<IGameComponentContainer> GetChildren() => NoChildren;

        /// <summary>
        /// The point passes through unchanged, as if local and world space were the same.
        /// </summary>
        public override Vector2D CalculateLocalToWorld(Vector2D point) => point;

        public override Vector2D[] CalculateCornerPointsInWorld(RectangleF rect) => new Vector2D[0];

        public override RectangleF GetBoundingRectInWorld(RectangleF rectangle) => RectangleF.Empty;

        public override RectangleF GetCornerPoints() => RectangleF.Empty;

        /// <summary>
        /// A null source counts as hidden rather than throwing.
        /// </summary>
        public override bool IsVisible() => _source != null && _source.Visible;

        public override ProjectionState GetProjectionState() => null;
    }
}
