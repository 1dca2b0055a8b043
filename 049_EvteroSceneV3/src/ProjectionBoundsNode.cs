/*
 * Anchors a container's children to the default projection. When StickToProjection is set, it
 * shifts the origin by the negated projection-plane offset, and it sizes each child's bounding
 * rectangle to the plane width and height. CalculateModels keeps a private world transform that it
 * hands to the children, while CalculateTransformModel rebuilds the same chain on demand starting
 * from the parent.
 */
using Evtero.Models;

namespace Evtero.Scene.V3 {
  public class ProjectionBoundsNode : ContainerNode {
    /// <summary>
    /// Private transform passed down to the children in CalculateModels in place of the incoming
    /// one; its origin tracks the projection offset.
    /// </summary>
    private readonly TransformModel _transformModel;
    public bool StickToProjection;

    public ProjectionBoundsNode(Game game, int capacity = 0)
      : base(game, capacity)
    {
      _transformModel = new TransformModel();
      StickToProjection = true;
    }


    public override TransformModel CalculateTransformModel()
    {
      // With no parent, the chain starts from identity.
      var parentTransformModel = TransformModel.Identity;
      if(_parent != null)
        parentTransformModel = _parent.CalculateTransformModel();

      // Intermediate transform whose origin cancels the projection's X/Y offset when
      // StickToProjection is set, so planes starting at (-100, -50) give origin (100, 50).
      var orgTransformModel = new TransformModel();
      ref var projectionPlanes = ref RenderSupport.DefaultProjectionState.Description.Planes;
      if(StickToProjection)
        orgTransformModel.Origin = new Vector2D(-projectionPlanes.X, -projectionPlanes.Y);
      orgTransformModel.CalculateWorldParams(parentTransformModel);

      // The node's own TransformModel is applied on top of the projection-offset step, so offsets
      // set on the node stay relative to the projection corner.
      var result = new TransformModel(TransformModel);
      result.CalculateWorldParams(orgTransformModel);

      return result;
    }


    public void UpdateChildrenBoundingRect()
    {
      ref var projectionPlanes = ref RenderSupport.DefaultProjectionState.Description.Planes;
      // Width and height are truncated to int, and the rectangle always starts at (0, 0).
      var bounds = new Rectangle(0, 0, (int)projectionPlanes.Width, (int)projectionPlanes.Height);

      UpdateChildrenBoundingRect(bounds);
    }

    private void UpdateChildrenBoundingRect(Rectangle bounds)
    {
      var children = Children;
      for(var i = 0; i < children.Count; ++i)
        children[i].BoundingRect = bounds;
    }


    public override void CalculateModels(
      TransformModel transformModel, AbstractModel[] customModels)
    {
      ref var projectionPlanes = ref RenderSupport.DefaultProjectionState.Description.Planes;

      var originPosition = Vector2D.Zero;
      if(StickToProjection)
      {
        originPosition.X = -projectionPlanes.X;
        originPosition.Y = -projectionPlanes.Y;
      }
      // The origin is only assigned when it differs from the last computed world origin.
      if(!Vector2D.Equals(ref originPosition, ref _transformModel.WorldTransform.Origin))
        _transformModel.Origin = originPosition;

      _transformModel.CalculateWorldParams(transformModel);

      var bounds = new Rectangle(0, 0, (int)projectionPlanes.Width, (int)projectionPlanes.Height);
      // Children's bounds are refreshed on every model calculation, so a change in projection size
      // reaches them on the next pass.
      UpdateChildrenBoundingRect(bounds);

      // Children receive _transformModel rather than the parent's transform, so their world
      // positions include the projection offset.
      base.CalculateModels(_transformModel, customModels);
    }
  }
}
