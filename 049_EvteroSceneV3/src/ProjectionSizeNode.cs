/*
 * Stretches the children's bounding rectangles to the current projection size on each update. The
 * Mode flags choose width, height or both, and whether a projection model passed down through
 * customModels overrides the default projection. Each size can first lose the default screen
 * padding and is then multiplied by the scale extracted from this node's world transform. Mode and
 * ApplyDefaultPadding are exposed by name through the property map, with Mode stored as an int.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;

namespace Evtero.Scene.V3 {
  public class ProjectionSizeNode : ContainerNode {
    public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

    public ProjectionSizeMode Mode;

    public bool ApplyDefaultPadding;


    public override PropertyMap GetPropertyMap() { return PropertyMap; }

    protected static PropertyMap RegisterProperties(PropertyMap map)
    {
      map.Register<ProjectionSizeNode, int>(
        "ProjectionSizeMode",
        (o, v) => o.Mode = (ProjectionSizeMode)v,
        o => (int)o.Mode,
        3);

      map.Register<ProjectionSizeNode, bool>(
        "ApplyDefaultPadding",
        (o, v) => { o.ApplyDefaultPadding = v; },
        o => o.ApplyDefaultPadding);

      return AbstractNode.RegisterProperties(map);
    }


    public ProjectionSizeNode(Game game, int capacity = 0)
      : base(game, capacity) {
      Mode = ProjectionSizeMode.All;
    }


    public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
    {
      // The world transform is computed first because the scale extraction below reads it;
      // ParentTransformModel, when set, takes precedence over the passed transform.
      TransformModel.CalculateWorldParams(ParentTransformModel ?? transformModel);

      if(Mode != ProjectionSizeMode.None)
      {
        float width = 0, height = 0;

        ref var projectionPlanes = ref RenderSupport.DefaultProjectionState.Description.Planes;
        // Unless OnlyDefaultProjection is set, a ProjectionModel supplied by an ancestor replaces
        // the default planes; the ref local is rebound, so the default description itself is not
        // written.
        if((Mode & ProjectionSizeMode.OnlyDefaultProjection) == 0)
        {
          var projectionModel = customModels[ProjectionModel.IntType] as ProjectionModel;
          if(projectionModel != null)
            projectionPlanes = ref projectionModel.Description.Planes;
        }
        var scale = default(Vector2D);
        Matrix2D.ExtractInvScale(ref TransformModel.WorldTransform.Transform, out scale);
        if((Mode & ProjectionSizeMode.Width) != 0)
        {
          width = projectionPlanes.Width;
          if(ApplyDefaultPadding)
            width -= (ScreenAlignmentNode.DefaultPadding.X + ScreenAlignmentNode.DefaultPadding.Width);

          // Adding 0.5 before the int cast rounds positive values to the nearest integer: for
          // example, 1279 times 0.5 gives 639.5, plus 0.5 gives 640.0, and the cast stores 640.
          width = width * scale.X + 0.5f;
        }
        if((Mode & ProjectionSizeMode.Height) != 0)
        {
          height = projectionPlanes.Height;
          if(ApplyDefaultPadding)
            height -= (ScreenAlignmentNode.DefaultPadding.Y + ScreenAlignmentNode.DefaultPadding.Height);

          height = height * scale.Y + 0.5f;
        }

        var children = Children;
        for(var i = 0; i < children.Count; ++i)
        {
          // The rectangle is written through a ref, so only the selected dimensions change and the
          // position is kept.
          ref var childRect = ref children[i].BoundingRect;
          if((Mode & ProjectionSizeMode.Width) != 0)
            childRect.Width = (int)width;
          if((Mode & ProjectionSizeMode.Height) != 0)
            childRect.Height = (int)height;
        }
      }

      base.Update(time, transformModel, customModels);
    }
  }
}
