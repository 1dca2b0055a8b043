using System.Collections.Generic;
using System.Linq;
using AutomationApi.Navigator.Mapping;
using Evtero;
using Evtero.Graphics.States;

namespace AutomationApi.Navigator.Container
{
    /// <summary>
    /// The game as the root of the tree: it spans the whole default coordinate system and its
    /// children are the game's components as they are when asked for.
    /// </summary>
    public class GameContainer : GameComponentContainerBase<Game>
    {
        public GameContainer(Game source, IContainerFactory factory, ISceneTypeNameMapping typeNameMapping)
            : base(source, factory, typeNameMapping, null, null)
        {
        }

        public override string Id => null;

        public override Rectangle TouchableArea => Rectangle.Empty;

        public override RasterizerContext RasterizerContext => null;

        /// <summary>
        /// The game has no add or remove events, so the children are built anew on each call.
        /// </summary>
        public override IReadOnlyList<IGameComponentContainer> GetChildren()
        {
            Dispose();
            Children = _source.Children.Select(child => Factory.CreateGameComponentContainer(child, this)).ToList();

            return Children;
        }

        public override Vector2D CalculateLocalToWorld(Vector2D point) => point;

        public override Vector2D[] CalculateCornerPointsInWorld(RectangleF rect)
        {
            return new[]
            {
                new Vector2D(rect.X, rect.Y),
                new Vector2D(rect.X + rect.Width, rect.Y),
                new Vector2D(rect.X + rect.Width, rect.Y + rect.Height),
                new Vector2D(rect.X, rect.Y + rect.Height),
            };
        }

        public override RectangleF GetBoundingRectInWorld(RectangleF rectangle) => rectangle;

        public override RectangleF GetCornerPoints()
        {
            var projection = GetProjectionState();

            return projection != null ? projection.Description.Planes : RectangleF.Empty;
        }

        public override bool IsVisible() => true;

        public override ProjectionState GetProjectionState() => _source.RenderSupport?.DefaultProjectionState;
    }
}
